using POS.Business;
using POS.Data.DB;
using POS.Data.Entity;
using POS.Data.Response;
using POS.Web.Contract;
using System.Collections.Generic;

namespace POS.Core
{
    public class FaceManager
    {
        #region 人脸库管理
        /// <summary>
        /// 获取所有人脸
        /// </summary>
        /// <returns>会员结果列表</returns>
        public static List<tf_face> GetGaceAll()
        {
            return FaceDBM.GetAll();
        }
        #endregion 人脸库管理

        #region 会员管理
        /// <summary>
        /// 会员信息比对
        /// </summary>
        /// <returns>会员结果列表</returns>
        public static tf_memberinfo GetMember(string miid)
        {
            return MemberDBM.FindForMIID(miid);
        }

        /// <summary>
        /// 会员信息获取
        /// </summary>
        /// <returns>会员结果列表</returns>
        public static Member GetMemberComplete(string miid)
        {
            var member = GetMember(miid);
            // A member id with no record gives null, as GetMember does.
            if (member == null) return null;
            return new Member { MI_ID = member.MI_ID, MI_Name = member.MI_NAME, MI_TYPE = member.MI_TYPE };
        }
        #endregion 会员管理
    }
}
