// Stand-in for the DataReceived event of System.IO.Ports.SerialPort under Mono, written for this program's
// tests and tries. Mono's SerialPort never raises DataReceived (Windows raises it on a thread of its own
// when bytes wait), so code that reads in its DataReceived handler, as POS.Core D3Serial does, hears nothing.
// Start raises it as Windows would: every 20 ms, while the port that port() gives is open and has bytes
// waiting. On Windows it does nothing.
using System;
using System.IO.Ports;
using System.Reflection;
using System.Threading;

namespace D3Reader
{
    public static class DataReceivedPump
    {
        private static readonly bool OnMono = Type.GetType("Mono.Runtime") != null;

        /// <summary>Raises DataReceived on port() until disposed.</summary>
        public static IDisposable Start(Func<SerialPort> port)
        {
            var stop = new CancellationTokenSource();
            if (!OnMono)
                return stop;
            var raise = typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.NonPublic | BindingFlags.Instance,
                null, new[] { typeof(SerialDataReceivedEventArgs) }, null);
            var args = Activator.CreateInstance(typeof(SerialDataReceivedEventArgs), BindingFlags.NonPublic | BindingFlags.Instance,
                null, new object[] { SerialData.Chars }, null);
            new Thread(() =>
            {
                while (!stop.IsCancellationRequested)
                {
                    try
                    {
                        SerialPort serial = port();
                        if (serial != null && serial.IsOpen && serial.BytesToRead > 0)
                            raise.Invoke(serial, new[] { args });
                    }
                    catch (Exception)
                    {
                    }
                    Thread.Sleep(20);
                }
            }) { IsBackground = true, Name = "DataReceivedPump" }.Start();
            return stop;
        }
    }
}
