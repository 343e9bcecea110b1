/*
 * Face-machine messages: HeartRes adds nothing to ReqBase, and PayFaceRes presets method to
 * pay/face.
 */
namespace Fenvitia.Machine
{
    public class HeartRes : ReqBase
    {
    }

    public class PayFaceRes : ReqBase
    {
        public PayFaceRes()
        {
            method = "pay/face";
        }

        public string person_no { get; set; }
    }

}
