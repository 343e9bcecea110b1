using System;

namespace POS.Common.ExecuteTool
{
    /// <summary>
    /// It may run again once the given seconds have passed since the last Clear.
    /// </summary>
    public class IntervalExecute
    {
        private readonly double seconds;
        private DateTime last = DateTime.MinValue;

        public IntervalExecute(double seconds)
        {
            this.seconds = seconds;
        }

        public bool IsCanExe => (DateTime.Now - last).TotalSeconds >= seconds;

        /// <summary>
        /// Starts the interval again from now.
        /// </summary>
        public void Clear()
        {
            last = DateTime.Now;
        }

        /// <summary>
        /// Lets it run at once.
        /// </summary>
        public void Reset()
        {
            last = DateTime.MinValue;
        }
    }
}
