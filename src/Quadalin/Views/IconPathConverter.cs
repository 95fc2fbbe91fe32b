using System;
using System.Globalization;
using System.Windows.Data;

using Quadalin.Attributes;
using Quadalin.ControlLibrary;

namespace Quadalin.Views
{
    /// <summary>
    /// Shows an icon path as the icon a dock item would show for it.
    /// </summary>
    [Author("Quadalin Developers", Version = 1.0)]
    public sealed class IconPathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Item.LoadIcon(value as Uri, null);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
