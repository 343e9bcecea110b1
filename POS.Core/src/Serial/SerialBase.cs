/*
 * Base for serial card readers: it owns a SerialPort for the named port and routes its
 * DataReceived event to the subclass handler. It offers reading of the waiting bytes and sending
 * that opens the port on demand.
 */
using System.IO.Ports;
using System.Text;

namespace POS.Core.Serial
{
    abstract class SerialBase
    {
        public SerialBase(string ComName)
        {
            // This replaces the port made by the field initializer, which runs before the
            // constructor body.
            Serial = new SerialPort(ComName);
            Serial.DataReceived += SP_DataReceived;
        }

        public SerialPort Serial = new SerialPort();

        public bool IsOpen { get { return Serial.IsOpen; } }

        public enum FindFlag
        {
            Normal = 0,
            NotFound = 1,
            FoundIt = 2,
            Readed = 3
        }


        public abstract void SP_DataReceived(object sender, SerialDataReceivedEventArgs e);

        public virtual void Open()
        {
            Serial.Open();
        }
        public virtual void Close()
        {
            Serial.Close();
        }

        public byte[] Read()
        {
            // The buffer takes the waiting byte count, capped at ReadBufferSize, so with nothing
            // waiting an empty array comes back.
            byte[] data = new byte[Serial.BytesToRead < Serial.ReadBufferSize ? Serial.BytesToRead : Serial.ReadBufferSize];

            Serial.Read(data, 0, data.Length);
            return data;
        }

        #region [ 发送数据]

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="data"></param>
        public void Send(string data)
        {
            byte[] buffer= System.Text.UTF8Encoding.UTF8.GetBytes(data);
            Send(buffer);
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="buffer"></param>
        public void Send(byte[] buffer)
        {
            // Because a closed port is opened here, a send can reopen a port that Close has shut;
            // D3Serial guards against this with its lock.
            if (!Serial.IsOpen)
            {
                Serial.Open();
            }

            if (Serial.IsOpen)
            {
                Serial.Write(buffer, 0, buffer.Length);
            }
        }
        #endregion
    }
}
