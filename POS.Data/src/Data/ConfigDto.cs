using POS.Data;

namespace POS.Data
{
    /// <summary>
    /// Identifies a cashier terminal by number and MAC.
    /// </summary>
    public class ConfigDto: IRequestDto
    {
        /// <summary>
        /// 收银机编号
        /// </summary>
        public string machineNo { get; set; }
        /// <summary>
        /// 收银机设备mac
        /// </summary>
        public string mac { get; set; }
    }
}
