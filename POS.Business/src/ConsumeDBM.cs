/*
 * Reads and writes card payments, orders and order details through static helpers that build SQL
 * text and hand it to the base class's Query, Execute, GetAll, Insert and Delete. Rows carry an
 * ISM_STATUS flag. The …Off queries fetch rows still at 0, and SetIsmStatus moves an order, its
 * card rows and its detail rows to '1' together by COR_ID. Quoted string arguments pass through
 * EscapeSql first. The card and detail inserts and UpdateAcc call themselves again whenever
 * DbExceptionExecute accepts the error message, and return 0 otherwise.
 */
using Dapper.Contrib.Extensions;
using NLog;
using POS.Common;
using POS.Common.Extensions;
using POS.Data.Entity;
using POS.Data.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace POS.Business
{
    public class ConsumeDBM : DbBaseManager

    {
        /// <summary>
        /// Doubles each single quote so the value fits inside a quoted SQL literal, e.g. A'1
        /// becomes A''1. Null stays null, and concatenation turns it into an empty literal, so the
        /// query then searches COR_ID = ''.
        /// </summary>
        private static string EscapeSql(string value) => value?.Replace("'", "''");

        #region 统计

        /// <summary>
        /// The lower bound is dtDay.Date and the upper bound is dtDay itself, both inclusive. A
        /// dtDay at 14:30 therefore counts card records per MT_ID from 00:00 of that day up to
        /// 14:30.
        /// </summary>
        public static List<OneMealsStatisticsModel> GetOneMealsStatistics(DateTime dtDay)
        {
            var strSQL = "SELECT MT_ID,COUNT(*) as SUM FROM tf_consume_card_record WHERE CREATETIME >= '" +
                         BaseObject.DateFormat(dtDay.Date) + "' AND CREATETIME <= '" + BaseObject.DateFormat(dtDay) +
                         "' GROUP BY MT_ID;";
            return Query<OneMealsStatisticsModel>(strSQL);
        }

        #endregion

        #region 折扣

        /// <summary>
        /// 获取当前折扣
        /// </summary>
        /// <returns></returns>
        public static tf_discount_record GetDiscount()
        {
            var strSQL = "select * from tf_discount_record where DISCOUNT_STATUS='1'";
            var result = Query<tf_discount_record>(strSQL);
            // Only the first row with DISCOUNT_STATUS '1' is used, and null comes back when there
            // is none.
            return result.Count > 0 ? result[0] : null;
        }
        #endregion

        public static List<tf_consume_order_record> GetConsumeOrderOff()
        {
            // Orders not yet flagged by SetIsmStatus.
            var strSQL = "SELECT * FROM tf_consume_order_record WHERE ISM_STATUS = 0";
            return Query<tf_consume_order_record>(strSQL);
        }

        public static List<tf_consume_order_record> GetConsumeOrder(string COR_ID)
        {
            var strSQL = "SELECT * from tf_consume_order_record WHERE COR_ID = '" + EscapeSql(COR_ID) + "'";
            return Query<tf_consume_order_record>(strSQL);
        }

        public static List<tf_consume_card_record> GetConsumeCard() => GetAll<tf_consume_card_record>();


        public static List<tf_consume_card_record> GetConsumeCard(DateTime dtStart, DateTime dtEnd)
        {
            var strSQL = "SELECT * from tf_consume_card_record WHERE CREATETIME >= '" +
                         dtStart.GetMinDate().ToDefaultString() + "' AND CREATETIME <= '" +
                         dtEnd.GetMaxDate().ToDefaultString() + "'";
            return Query<tf_consume_card_record>(strSQL);
        }

        public static List<tf_consume_card_record> GetConsumeCard(string COR_ID)
        {
            var strSQL = "SELECT * from tf_consume_card_record WHERE COR_ID = '" + EscapeSql(COR_ID) + "'";
            return Query<tf_consume_card_record>(strSQL);
        }

        public static List<tf_consume_card_record> GetConsumeCardOff()
        {
            // Card records still at ISM_STATUS 0, leaving out those whose CCR_STATUS is '2'.
            var strSQL = "SELECT * FROM tf_consume_card_record WHERE ISM_STATUS = 0 AND CCR_STATUS != '2'";
            return Query<tf_consume_card_record>(strSQL);
        }

        public static List<tf_consume_details_record> GetConsumeDetail(DateTime dtStart, DateTime dtEnd)
        {
            // The WHERE test on ccr.CCR_STATUS drops details that have no matching card record, so
            // the LEFT JOIN acts as an inner join. A detail is returned once per card record
            // sharing its COR_ID, and the range is checked on the detail's own CREATETIME.
            var strSQL = "SELECT cdr.* FROM tf_consume_details_record cdr LEFT JOIN tf_consume_card_record ccr ON cdr.COR_ID = ccr.COR_ID WHERE ccr.CCR_STATUS = '1' AND cdr.CREATETIME >= '" +
                         dtStart.GetMinDate().ToDefaultString() + "' AND cdr.CREATETIME <= '" +
                         dtEnd.GetMaxDate().ToDefaultString() + "'";
            return Query<tf_consume_details_record>(strSQL);
        }

        public static List<tf_consume_details_record> GetConsumeDetail(string COR_ID)
        {
            var strSQL = "SELECT * from tf_consume_details_record WHERE COR_ID = '" + EscapeSql(COR_ID) + "'";
            return Query<tf_consume_details_record>(strSQL);
        }

        /// <summary>
        ///     修改统计状态
        /// </summary>
        /// <param name="COR_ID"></param>
        /// <returns></returns>
        public static int SetIsmStatus(string COR_ID)
        {
            // The three updates go out as one batch string, so a single Execute call flags the
            // order, its card rows and its detail rows. The result is whatever Execute reports for
            // the batch.
            var strSQL = new StringBuilder();
            strSQL.Append("UPDATE tf_consume_order_record SET ISM_STATUS = '1' WHERE COR_ID = '" + EscapeSql(COR_ID) + "';");
            strSQL.Append("UPDATE tf_consume_card_record SET ISM_STATUS = '1' WHERE COR_ID = '" + EscapeSql(COR_ID) + "';");
            strSQL.Append("UPDATE tf_consume_details_record SET ISM_STATUS = '1' WHERE COR_ID = '" + EscapeSql(COR_ID) + "';");
            return Execute(strSQL.ToString());
        }



        public static int AddConsumeCard(Data.Request.ConsumeCard card)
        {
            try
            {
                var data = card.ToDictionary();
                var sql = GetInsert("tf_consume_card_record", data);
                return Execute(sql);
            }
            catch (Exception e)
            {
                var logger = LogManager.GetCurrentClassLogger();
                logger.Error(e.Message);
                // When DbExceptionExecute returns true, the same card is inserted again by
                // recursion, and each further failure logs and asks again. Otherwise 0 tells the
                // caller it failed.
                if (DbExceptionExecute(e.Message))
                     return AddConsumeCard(card);
                else
                    return 0;
             
            }

        }

        /// <summary>
        /// Unlike the card and detail inserts, nothing is caught here, so a failed insert reaches
        /// the caller as an exception.
        /// </summary>
        public static int AddConsumeOrder(Data.Request.ConsumeOrder order)
        {
            var data = order.ToDictionary();
            var sql = GetInsert("tf_consume_order_record", data);
            return Execute(sql);
        }

        public static int AddConsumeDetails(List<Data.Request.ConsumeDetail> details)
        {
            try
            {
                var sql = "";

                foreach (var detail in details)
                {
                    var data = detail.ToDictionary();
                    // Each detail's INSERT text is appended, so the whole list goes out in one
                    // Execute call. An empty list sends an empty string.
                    sql += GetInsert("tf_consume_details_record", data);
                }

                return Execute(sql);
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().Error(e.Message);
                if (DbExceptionExecute(e.Message))
                    return AddConsumeDetails(details);
                else
                    return 0;    
            }


        }


        /// <summary>
        /// 批量插入原账号信息
        /// </summary>
        /// <param name="Accounts"></param>
        /// <returns></returns>
        public static long UpdateAcc(List<tf_member_account_record> Accounts)
        {
            try
            {
                // Rows for these accounts are deleted before the same list is inserted, in one
                // transaction, so the call replaces them and a failed insert keeps the old rows. A
                // retry repeats both steps.
                lock (db_lock)
                using (var conn = DBContext.SqlDapper.GetDbConnection())
                {
                    var trans = conn.BeginTransaction();
                    conn.Delete(Accounts);
                    var result = conn.Insert(Accounts);
                    trans.Commit();
                    return result;
                }
            }
            catch (Exception e)
            {
                if (DbExceptionExecute(e.Message))
                    return UpdateAcc(Accounts);
                else
                    return 0;

            }
        }

    }
}
