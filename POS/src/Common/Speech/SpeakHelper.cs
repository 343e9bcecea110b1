using System.Speech.Synthesis;
using System.Threading;
using System.Threading.Tasks;

namespace POS.Common.Speech
{
    /// <summary>
    /// Speaks tips aloud with the system's voice.
    /// </summary>
    public static class SpeakHelper
    {
        private static readonly SpeechSynthesizer Synthesizer = new SpeechSynthesizer();
        private static CancellationTokenSource loop;

        /// <summary>
        /// Speaks the text once, stopping what was being said.
        /// </summary>
        public static void PlayAsync(string text)
        {
            Stop();
            Synthesizer.SpeakAsync(text);
        }

        /// <summary>
        /// Speaks the text again and again until Stop.
        /// </summary>
        public static void PlayLoop(string text)
        {
            Stop();
            var token = (loop = new CancellationTokenSource()).Token;
            Task.Run(() =>
            {
                while (!token.IsCancellationRequested)
                {
                    Synthesizer.Speak(text);
                    token.WaitHandle.WaitOne(1000);
                }
            });
        }

        public static void Stop()
        {
            loop?.Cancel();
            Synthesizer.SpeakAsyncCancelAll();
        }
    }
}
