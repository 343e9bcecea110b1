/*
 * Looks up one card by its IC_ID. A null result means the card number matched either no row or
 * more than one row.
 */
using POS.Data.DB;
using System.Collections.Generic;
using System.Linq;

namespace POS.Business
{
    public class CardDbm : DbBaseManager
    {
        public static tf_cardinfo QueryCard(string CardNo)
        {
            string strWhere = $"select * from tf_cardinfo where IC_ID = '{SqlEscape(CardNo)}'";
            List<tf_cardinfo> res = Query<tf_cardinfo>(strWhere);

            if (res.Count == 1)
                return res[0];
            return null;
        }
    }
}
