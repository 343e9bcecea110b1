/*
 * A serial reader whose received-data handler leaves incoming bytes unread and does nothing.
 */
using DeCard.D8.Enum;

namespace POS.Core.Serial
{
    class D8Serial : SerialBase
    {
        public D8Serial(string ComName) : base(ComName)
        {

        }

        public override void SP_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
        }
    }
}
