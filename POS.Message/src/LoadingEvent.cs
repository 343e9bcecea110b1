/*
 * Declares Prism pub-sub events for passing a QR code string, a string-keyed dictionary message, a
 * payloadless exit signal, and loading-indicator text and visibility between components that don't
 * reference each other.
 */
using System.Collections.Generic;

namespace POS.Message
{
    public class LoadingEventArgs
    {
        public string Msg { get; set; }
        /// <summary>
        /// Defaults to false, so new args mean hidden unless set.
        /// </summary>
        public bool IsShow { get; set; } = false;
    }
    public class QRCodeEvent : Prism.Events.PubSubEvent<string>
    {
        public QRCodeEvent()
        {

        }
    }

    public class MessageEvent : Prism.Events.PubSubEvent<Dictionary<string, string>>
    {

        public MessageEvent()
        {

        }
    }

    public class ExitEvent : Prism.Events.PubSubEvent
    {
        public ExitEvent()
        {

        }
    }


    public class LoadingEvent : Prism.Events.PubSubEvent<LoadingEventArgs>
    {
        public LoadingEvent()
        {

        }
    }
}
