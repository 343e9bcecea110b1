/*
 * Shows an element only while the bound payment state equals the state named in the converter
 * parameter, and collapses it otherwise.
 */
using POS.Core.Pay;
using POS.Windows.Converter;
using POS.Windows.Extensions;
using System;
using System.Windows;

namespace POS.Converter
{
    public class PayStateToVisConverter : BaseValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Enum.Parse accepts a member name or its number. A null value or parameter, or text
            // naming no PayState, throws and is caught, which gives Collapsed.
            try
            {
                PayState state = (PayState)Enum.Parse(typeof(PayState), value.ToString());
                PayState parm = (PayState)Enum.Parse(typeof(PayState), parameter.ToString());
                if (state == parm)
                {
                    return Visibility.Visible;
                }
            }
            catch (Exception)
            {
            }
            return Visibility.Collapsed;
        }
    }
}
