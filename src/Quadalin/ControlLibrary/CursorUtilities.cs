namespace Quadalin.ControlLibrary
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows.Input;
    using System.Windows.Interop;
    using Microsoft.Win32.SafeHandles;
    using Quadalin.Attributes;

    [Author("Quadalin Developers", Version = 1.0)]
    public static class CursorUtilities
    {
        /// <summary>
        /// Makes a cursor of the bitmap with its hot spot at (xHotSpot, yHotSpot).
        /// </summary>
        public static Cursor CreateCursor(Bitmap bitmap, int xHotSpot, int yHotSpot)
        {
            if (bitmap == null)
            {
                throw new ArgumentNullException("bitmap", "bitmap is null");
            }

            var hIcon = bitmap.GetHicon();
            IconInfo info;
            try
            {
                GetIconInfo(hIcon, out info);
            }
            finally
            {
                DestroyIcon(hIcon);
            }

            info.IsIcon = false;
            info.XHotspot = xHotSpot;
            info.YHotspot = yHotSpot;
            var hCursor = CreateIconIndirect(ref info);
            DeleteObject(info.MaskBitmap);
            DeleteObject(info.ColorBitmap);
            return CursorInteropHelper.Create(new SafeCursorHandle(hCursor));
        }

        private sealed class SafeCursorHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            public SafeCursorHandle(IntPtr handle)
                : base(true)
            {
                SetHandle(handle);
            }

            protected override bool ReleaseHandle()
            {
                return DestroyCursor(handle);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct IconInfo
        {
            public bool IsIcon;
            public int XHotspot;
            public int YHotspot;
            public IntPtr MaskBitmap;
            public IntPtr ColorBitmap;
        }

        [DllImport("user32.dll")]
        private static extern bool GetIconInfo(IntPtr hIcon, out IconInfo info);

        [DllImport("user32.dll")]
        private static extern IntPtr CreateIconIndirect(ref IconInfo info);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("user32.dll")]
        private static extern bool DestroyCursor(IntPtr hCursor);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);
    }
}
