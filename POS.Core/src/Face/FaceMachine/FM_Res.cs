/*
 * Defines the JSON bodies read from the face machine: a heartbeat, and a payment verification
 * carrying the person's card, number and phone.
 */
namespace POS.Core.Face.FaceMachine
{
    public class FM_Res_Heart
    {
        public string beartbeta { get; set; }
    }

    public class FM_Res_Pay
    {
        /// <summary>
        /// 校验支付
        /// </summary>
        public string method { get; set; }

        public string card_id { get; set; }

        public string person_no { get; set; }
        
        public string person_phone { get; set; }
    }
}
