using System;
using System.Globalization;
using System.Windows.Data;

using Quadalin.Attributes;

namespace Quadalin.Views
{
    /// <summary>
    /// True when the bound value equals the parameter; checking the control sets the value back
    /// to the parameter. Binds a choice among enum values to radio buttons and check boxes.
    /// </summary>
    [Author("Quadalin Developers", Version = 1.0)]
    public sealed class EqualityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, true) ? parameter : Binding.DoNothing;
        }
    }
}
