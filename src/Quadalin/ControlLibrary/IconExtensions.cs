namespace Quadalin.ControlLibrary
{
    using System;
    using System.Drawing;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media.Imaging;
    using Quadalin.Attributes;

    [Author("Quadalin Developers", Version = 1.0)]
    public static class IconExtensions
    {
        /// <summary>
        /// Copies a Win32 icon into a frozen WPF bitmap.
        /// </summary>
        public static BitmapSource ConvertIconToBitmapSource(this Icon icon)
        {
            if (icon == null)
            {
                throw new ArgumentNullException("icon", "icon is null");
            }

            var source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            source.Freeze();
            return source;
        }
    }
}
