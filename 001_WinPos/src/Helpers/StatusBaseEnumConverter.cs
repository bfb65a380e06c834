using System;
using System.Globalization;
using System.Windows.Data;

namespace WinPos.Helpers
{
    /// <summary>
    /// Base of the one-way converters that show a status enum; a status is never converted back.
    /// </summary>
    public abstract class StatusBaseEnumConverter : IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
