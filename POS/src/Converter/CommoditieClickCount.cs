/*
 * Turns a commodity code into the quantity already in the current order for that code, counting
 * only entries whose source is speck.
 */
using POS.Windows.Converter;
using System;
using System.Windows;

namespace POS.Converter
{
    class CommoditieClickCount : BaseValueConverter<CommoditieClickCount>
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int count = 0;

            if (value == null) return count;

            // A null code or no matching entry yields 0.
            count = Core.Order.OrderManager.GetCommoditie().Find(x => x.CDR_NO == value.ToString() && x.Type == Data.Entity.CommoditieSource.speck)?.Number ?? 0;

            return count;

        }
    }
}
