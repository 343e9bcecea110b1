/*
 * Static holders shared across the process for the current user, configuration records, discount
 * settings, and lists of faces, members and mealtimes. Each property stays null until some caller
 * assigns it, and every reader sees the same instance.
 */
using POS.Data.DB;
using POS.Data.Entity;
using System.Collections.Generic;

namespace POS.Data.Cache
{
    public class DataCache
    {
        public static tf_userinfo tf_Userinfo { get; set; }
        public static tf_meter_config_record tf_Meter_Config_Record { get; set; }
        public static tf_store_record StoreConfig { get; set; }
        public static tf_discount_record Discount { get; set; }
        public static ConfigCould ConfigCould { get; set; }

        public static List<tf_face> FaceList { get; set; }
        public static List<tf_memberinfo> MemberList { get; set; }

        public static List<tf_mealtimes> MealtimeList { get; set; }
    }
}
