/*
 * Face data access on the shared context: tf_face rows are read, inserted and deleted, and
 * tf_face_database rows are read in full or filtered to those needing SDK work. Reads go through
 * the base GetAll and Query with their missing-column retry, and Insert and Delete take the shared
 * write lock.
 */
using NLog;
using POS.Common.Extensions;
using POS.Data.DB;
using System.Collections.Generic;
using System.Data.SQLite;

namespace POS.Business
{
    public class FaceDBM : DbBaseManager
    {
        /// <summary>
        /// 获取所有
        /// </summary>
        /// <returns></returns>
        public static List<tf_face> GetAll()
        {
            return DbBaseManager.GetAll<tf_face>();
        }

        /// <summary>
        /// 插入
        /// </summary>
        /// <returns></returns>
        public static long Insert(tf_face face)
        {
            return DbBaseManager.Insert(face);
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <returns></returns>
        public static bool Delete(tf_face face)
        {
            return DbBaseManager.Delete(face);
        }
        /// <summary>
        /// 获取所有
        /// </summary>
        /// <returns></returns>
        public static List<tf_face_database> GetFaceAll()
        {
            return DbBaseManager.GetAll<tf_face_database>();
        }

        /// <summary>
        /// 获取所有未同步到SDK的人脸
        /// </summary>
        /// <returns></returns>
        public static List<tf_face_database> GetFaceAllNoSDK()
        {
            // A face is picked when it changed after its tf_face copy or has no SDK_Face. That
            // includes having no tf_face row at all, since the LEFT JOIN then leaves SDK_Face
            // NULL.
            string strWhere = $"SELECT fs.*,f.* FROM tf_face_database as fs Left JOIN tf_face as f ON fs.SEQNO == f.SEQNO WHERE fs.UPDATETIME > f.UPDATETIME OR f.SDK_Face is NULL";
            return Query<tf_face_database>(strWhere);
        }
    }
}
