/*
 * Maps a status value to an indicator-light Color for binding.
 */
using POS.Core;
using POS.Core.Pay;
using POS.Model;
using POS.Windows.Converter;
using System;
using System.Windows;
using System.Windows.Media;

namespace POS.Converter
{
    /// <summary>
    /// 状态指示灯颜色转换器
    /// </summary>
    public class CCR_STATUSConverter : BaseValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return System.Windows.Media.Colors.Black;

            // Compares the text form, so the integer 1 and the string "1" both give Green. A value
            // of 2 gives Red, and 0, null or any other value gives Black.
            switch (value.ToString())
            {
                case "0":
                    return System.Windows.Media.Colors.Black;
                case "1":
                    return System.Windows.Media.Colors.Green;
                case "2":
                    return System.Windows.Media.Colors.Red;
                default:
                    return System.Windows.Media.Colors.Black;
            }
        }
    }
}
