using System;

namespace POS.Data.Entity
{
    /// <summary>
    /// One line of the order.
    /// </summary>
    public class Commoditie : ICloneable
    {
        public Commoditie(CommoditieSource type)
        {
            Type = type;
        }

        /// <summary>
        /// Lines of the same commodity, norm, point of sale and source merge into one.
        /// </summary>
        public string ID => $"{Type}_{CDR_NO}_{N_ID}_{TEPS_ID}";
        /// <summary>
        /// 商品编号
        /// </summary>
        public string CDR_NO { get; set; }
        public string TradeName { get; set; }
        public double UnitPrice { get; set; }
        public double UnitPriceMember { get; set; }
        public int Number { get; set; } = 1;
        /// <summary>
        /// 0荤菜 1素菜 3其他 4主食 5单品; lines priced by hand are 3, so they count in no set meal.
        /// </summary>
        public int FoodType { get; set; } = 3;
        public double Subtotal => UnitPrice * Number;
        public double SubtotalMember => UnitPriceMember * Number;
        /// <summary>
        /// 规格
        /// </summary>
        public string N_ID { get; set; }
        /// <summary>
        /// 档口
        /// </summary>
        public string TEPS_ID { get; set; }
        public string TEPS_NAME { get; set; }
        public CommoditieSource Type { get; set; }
        public bool State { get; set; }

        public object Clone() => MemberwiseClone();
    }
}
