/*
 * Counts occurrences on a long counter kept consistent across threads by Interlocked calls, and
 * reports when the count reaches a fixed threshold until Reset zeroes it.
 */
namespace POS.Common.ExecuteTool
{
    /// <summary>
    /// Counts occurrences; it may run once the count reaches the given number.
    /// </summary>
    public class FrequencyExecute
    {
        private readonly int number;
        private long nowNum;

        public FrequencyExecute() : this(int.MaxValue) { }

        public FrequencyExecute(int number)
        {
            this.number = number;
        }

        public long NowNum => System.Threading.Interlocked.Read(ref nowNum);

        /// <summary>
        /// With number 20, this stays false after nineteen Accumulation(1) calls and turns true on
        /// the twentieth.
        /// </summary>
        public bool IsCanExe => NowNum >= number;

        public bool CanExe() => IsCanExe;

        public void Accumulation(int count = 1)
        {
            System.Threading.Interlocked.Add(ref nowNum, count);
        }

        public void Reset()
        {
            System.Threading.Interlocked.Exchange(ref nowNum, 0);
        }
    }
}
