/*
 * Declares an internal contract that raises CommoditieChanged with a sender and the commodity
 * list.
 */
using POS.Data.Entity;
using System.Collections.Generic;

namespace POS.Core.Order
{
    interface IOrder
    {
        /// <summary>
        /// 菜品变化
        /// </summary>
        event System.Action<object, List<Commoditie>> CommoditieChanged;
    }
}
