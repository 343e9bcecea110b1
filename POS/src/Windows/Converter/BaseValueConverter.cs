/*
 * Abstract bases for one-way WPF value converters: a subclass supplies only Convert, and
 * ConvertBack throws NotSupportedException unless it is overridden. The generic base is also a
 * markup extension, so XAML can name the converter inline, and each closed type hands out one
 * shared instance of T, built on first use.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace POS.Windows.Converter
{
    /// <summary>
    /// A one-way converter.
    /// </summary>
    public abstract class BaseValueConverter : IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A one-way converter that XAML can use directly as a markup extension, {local:T}.
    /// </summary>
    public abstract class BaseValueConverter<T> : MarkupExtension, IValueConverter where T : class, new()
    {
        /// <summary>
        /// There is one of these per closed generic type, since it is static, and it stays unset
        /// until ProvideValue first runs.
        /// </summary>
        private static T converter;

        public override object ProvideValue(IServiceProvider serviceProvider) => converter ?? (converter = new T());

        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
