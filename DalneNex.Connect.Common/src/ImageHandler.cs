using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace DalneNex.Connect.Common
{
    public class ImageHandler
    {
        //WPF can't show Bitmaps direct. It needs BitmapSource so it has to be done this way
        public static ImageSource ToImageSource(Bitmap bitmap)
        {
            // GetHbitmap creates a GDI bitmap owned by the caller. The BitmapSource keeps its own
            // copy, so the handle can be freed right after.
            IntPtr ip = bitmap.GetHbitmap();
            ImageSource bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ip, IntPtr.Zero, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

            //To prevent memory leaks. 
            if (!DeleteObject(ip))
            {
                // Without arguments, Win32Exception picks up the last Win32 error, which
                // SetLastError on the import preserves.
                throw new Win32Exception();
            }           
            return bitmapSource;
        }

        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern bool DeleteObject(IntPtr hObject);
    }
}
