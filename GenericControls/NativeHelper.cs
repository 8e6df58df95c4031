/*
 * Helpers that turn a GDI+ bitmap or an image path into a WPF BitmapSource and show it in an Image
 * control. ToBitmapSource returns null on failure. SetBitmapSource catches any exception from
 * decoding or assignment.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;


namespace SmartFrame.WPF.Controls
{
    public static class NativeHelper
    {
        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteObject(IntPtr hObject);

        public static BitmapSource ToBitmapSource(this System.Drawing.Bitmap source)
        {
            // GetHbitmap creates a GDI handle the managed Bitmap does not own, so the finally
            // block deletes it once the BitmapSource is built, on success or failure.
            IntPtr ip = source.GetHbitmap();
            try
            {
                return Imaging.CreateBitmapSourceFromHBitmap(ip, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            catch
            {
            }
            finally
            {
                DeleteObject(ip);
            }
            return null;
        }

        public static void SetBitmapSource(object source, Image image)
        {

            try
            {
                if (source is System.Drawing.Bitmap)
                {
                    image.Source = (source as System.Drawing.Bitmap).ToBitmapSource();
                }
                else if(source is string)
                {
                    // RelativeOrAbsolute lets the string be either an absolute URI or a relative
                    // one.
                    Uri path = new Uri(source as string, UriKind.RelativeOrAbsolute);
                    BitmapDecoder b = null;
                    // Decoders are tried in order: icon, then PNG, then JPEG. Each throws
                    // FileFormatException when the data is not its format, which moves on to the
                    // next. Only the first frame is shown, so a multi-image icon displays its
                    // first image.
                    try
                    {
                        b = new IconBitmapDecoder(path, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                    }
                    catch (FileFormatException)
                    {
                        try
                        {
                            b = new PngBitmapDecoder(path, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                        }
                        catch (FileFormatException)
                        {
                            b = new JpegBitmapDecoder(path,
                                    BitmapCreateOptions.PreservePixelFormat,
                                    BitmapCacheOption.Default); ;
                        }
                    }
                    image.Source = b.Frames[0];
                }
            }
            catch
            {
            }
        }

    }

}
