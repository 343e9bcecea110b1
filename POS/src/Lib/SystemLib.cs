/*
 * Runs the shutdown tool directly, with no shell or console window, to power off after zero
 * seconds.
 */
using System.Diagnostics;

namespace POS.Lib
{
    public static class SystemLib
    {
        /// <summary>
        /// Shuts Windows down now.
        /// </summary>
        public static void PowerOff()
        {
            Process.Start(new ProcessStartInfo("shutdown", "/s /t 0") { CreateNoWindow = true, UseShellExecute = false });
        }
    }
}
