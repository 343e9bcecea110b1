using System.Runtime.InteropServices;

namespace POS.Lib
{
    public class Win32API
    {
        private const uint KEYEVENTF_KEYUP = 0x0002;

        [DllImport("user32.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, System.UIntPtr dwExtraInfo);

        /// <summary>
        /// Presses and releases the key of the virtual-key code, as the keyboard would.
        /// </summary>
        public void SendKey(int virtualKey)
        {
            keybd_event((byte)virtualKey, 0, 0, System.UIntPtr.Zero);
            keybd_event((byte)virtualKey, 0, KEYEVENTF_KEYUP, System.UIntPtr.Zero);
        }
    }
}
