/*
 * Extends the DWM frame into a WPF window's client area, first scaling device-independent margins
 * to the screen's DPI.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace SmartFrame.WPF
{
    public class NonClientRegionAPI
    {
        public struct MARGINS
        {
            /// <summary>
            /// Field order matches the native MARGINS layout passed to
            /// DwmExtendFrameIntoClientArea.
            /// </summary>
            public int cxLeftWidth;
            public int cxRightWidth;
            public int cyTopHeight;
            public int cyBottomHeight;

            public MARGINS(int lW, int rW, int tH, int bH)
            {
                cxLeftWidth = lW;
                cxRightWidth = rW;
                cyTopHeight = tH;
                cyBottomHeight = bH;
            }
        }

        [DllImport("DwmApi.dll")]
        static extern int DwmExtendFrameIntoClientArea(IntPtr hwnd, ref MARGINS pMarInset);

        public static bool ExtendFrameIntoClientArea(Window win, ref MARGINS pMarInset)
        {
            IntPtr hwnd = new WindowInteropHelper(win).Handle;
            HwndSource hwndSrc = HwndSource.FromHwnd(hwnd);
            hwndSrc.CompositionTarget.BackgroundColor = Color.FromArgb(255, 255, 255, 255);
            // In case the application is running in a HighDPI setting
            System.Drawing.Graphics gr = System.Drawing.Graphics.FromHwnd(hwnd);
            const float refDPI = 96.0f; // the value predicted by WPF; not the actual Windows setting
            // At 144 DPI the factor is 1.5, so a top margin of 10 becomes 15 pixels;
            // Convert.ToInt32 rounds halves to even.
            float factX = gr.DpiX / refDPI;
            float factY = gr.DpiY / refDPI;
            // The margins are changed in place, so the caller's struct holds pixel values
            // afterwards.
            pMarInset.cxLeftWidth = Convert.ToInt32(pMarInset.cxLeftWidth * factX);
            pMarInset.cxRightWidth = Convert.ToInt32(pMarInset.cxRightWidth * factX);
            pMarInset.cyTopHeight = Convert.ToInt32(pMarInset.cyTopHeight * factY);
            pMarInset.cyBottomHeight = Convert.ToInt32(pMarInset.cyBottomHeight * factY);

            // The native call returns an HRESULT, and any non-negative value counts as success.
            return DwmExtendFrameIntoClientArea(hwndSrc.Handle, ref pMarInset) >= 0;
        }
    }
}
