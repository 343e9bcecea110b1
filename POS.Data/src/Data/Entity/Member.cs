/*
 * Builds the member shown on screen from a tf_memberinfo row.
 */
using POS.Data.DB;

namespace POS.Data.Entity
{
    /// <summary>
    /// A member as the screen shows it.
    /// </summary>
    public class Member
    {
        public string MI_ID { get; set; }
        public string MI_NO { get; set; }
        public string MI_Name { get; set; }
        public string MI_TYPE { get; set; }
        public string HeadImg { get; set; }
        /// <summary>
        /// 余额
        /// </summary>
        public double Surplus { get; set; }

        /// <summary>
        /// Copies only the ID, number, name and type. HeadImg stays null and Surplus stays 0, so a
        /// caller that shows them must set them afterwards.
        /// </summary>
        public static Member Parse(tf_memberinfo member)
        {
            return new Member { MI_ID = member.MI_ID, MI_NO = member.MI_NO, MI_Name = member.MI_NAME, MI_TYPE = member.MI_TYPE };
        }
    }
}
