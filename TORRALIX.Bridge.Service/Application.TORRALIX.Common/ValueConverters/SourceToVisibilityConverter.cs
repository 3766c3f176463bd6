/*
 * WPF binding converter that hides an element when the bound value is a Uri and shows it for
 * anything else; converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Application.TORRALIX.Common.ValueConverters
{
    public class SourceToVisibilityConverter : IValueConverter
    {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Null fails the Uri pattern, so a null source falls through to Visible.
            if (value is Uri source)
            {
                return value != null ? Visibility.Hidden : Visibility.Visible;
            }
            return Visibility.Visible;
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture) =>
                throw new NotSupportedException();
    }
}
