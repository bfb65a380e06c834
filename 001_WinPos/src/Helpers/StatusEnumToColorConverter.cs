/*
 * Maps a printer status to one of two brushes set from XAML, for use in bindings.
 */
using System;
using System.Globalization;
using System.Windows.Media;
using WinPos.Model.Enum;

namespace WinPos.Helpers
{
    public sealed class StatusEnumToColorConverter : StatusBaseEnumConverter
    {
        public SolidColorBrush Normal { get; set; }

        public SolidColorBrush Error { get; set; }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and any value that is not a PrinterStatus show the Error brush.
            if (!(value is PrinterStatus))
            {
                return Error;
            }

            var status = (PrinterStatus)value;
            // Only Error and Stop give the Error brush; every other status gives Normal.
            return (status == PrinterStatus.Error || status == PrinterStatus.Stop) ? Error : Normal;
        }
    }
}
