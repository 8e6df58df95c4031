/*
 * Windows Forms control base that owns a Direct3D device, creates it for the best windowed adapter
 * setting it finds, and draws each paint through its own swap chain. Creation (InitializeView,
 * InitializeGraphics, GetBestSettings, FindBestWindowedMode) fills the shared PresentParameters
 * pp, and PostResize then sizes the back buffer, swap chain, render target and depth surface to
 * the control. OnPaint recovers a lost or reset device, runs Render and RenderSecond in two scenes
 * under renderLock, presents, and then lets Render(PaintEventArgs) draw with GDI+. PreResize must
 * run before PostResize. Fonts are cached per device and dropped when the device is lost.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using DirectXManager = Microsoft.DirectX.Direct3D.Manager;
using DirectXFont = Microsoft.DirectX.Direct3D.Font;

using FrameDX3D = SmartFrame.Generic.Interfaces.DX3D.IControlDX3D;
using SmartFrame.App.Manager;
using SmartFrame.Generic.Interfaces;

namespace SmartFrame.Generic.DX3D
{
    /// <summary>
    /// This class is for 3d-playing in frame. It creates the 3d-parameter and setup the preparation
    /// of the 3d graphic components etc.
    /// </summary>
    public abstract class DirectXBase : UserControl, IDpiScaling
    {

        /// <summary>
        /// Font cache nested by device, font family, style and pixel size rounded to two decimals;
        /// getFont fills it and device_DeviceLost empties it.
        /// </summary>
        private Dictionary<Device, Dictionary<System.Drawing.FontFamily, Dictionary<FontStyle, Dictionary <double, DirectXFont>>>> dxDeviceFonts = null;
        /// <summary>
        /// Returns the cache level for one device, creating the outer dictionary and the device's
        /// entry on first use, so callers can index it without checks.
        /// </summary>
        Dictionary<System.Drawing.FontFamily, Dictionary<FontStyle, Dictionary<double, DirectXFont>>> dxFonts(Device device)
        {
            if (dxDeviceFonts == null)
            {
                dxDeviceFonts = new Dictionary<Device, Dictionary<System.Drawing.FontFamily, Dictionary<FontStyle, Dictionary<double, DirectXFont>>>>();
            }
            if (!dxDeviceFonts.ContainsKey(device))
            {
                dxDeviceFonts[device] = new Dictionary<System.Drawing.FontFamily, Dictionary<FontStyle, Dictionary<double, DirectXFont>>>();
            }
            return dxDeviceFonts[device];
        }

        /// <summary>
        /// Second device created on this control next to device, with its own PresentParameters in
        /// videoOverlayPP.
        /// </summary>
        protected Device videoOverlayDevice = null;

        public Color BackgroundColor { get; set; } = Color.Black;
        protected Device device = null;
        protected SwapChain swapChain = null;
        protected Surface renderTarget = null;
        protected Surface renderZBuffer = null;
        /// <summary>
        /// Shared present settings: FindBestWindowedMode fills formats and flags,
        /// InitializeGraphics and OnPaint set the size to the primary screen, and PostResize sets
        /// the control size before each Reset.
        /// </summary>
        protected PresentParameters pp = new PresentParameters();
        protected PresentParameters videoOverlayPP = new PresentParameters();
        /// <summary>
        /// This bool is true if device create.
        /// </summary>
        public bool Initialized { get { return initialized; } }
        /// <summary>
        /// Set when a device is created and cleared only by OnClosing; OnPaint tries reset recovery
        /// only while it is true.
        /// </summary>
        protected bool initialized = false;
        /// <summary>
        /// Held around Render and RenderSecond in OnPaint, so code that takes the same lock waits
        /// until a scene's drawing is done.
        /// </summary>
        protected object renderLock = new object();
        /// <summary>
        /// Time of the last reported creation failure; it starts at construction time.
        /// </summary>
        private DateTime lastInitErrorTimestamp = DateTime.UtcNow;
        protected abstract void Render();
        /// <summary>
        /// This is for creating a DPI sensitive DX3D-font.
        /// </summary>
        /// <param name="fontTemplate">The template of the font.</param>
        /// <returns>return it.</returns>
        public Microsoft.DirectX.Direct3D.Font getDX3DFont(System.Drawing.Font fontTemplate = null)
        {
            // Creates a new Direct3D font on device at every call without caching; getFont is the
            // caching path. A null template gives the default font from getDPIFont.
            return new Microsoft.DirectX.Direct3D.Font(device, getDPIFont(fontTemplate));
        }

        public System.Drawing.Font getDPIFont(System.Drawing.Font fontTemplate)
        {
            // Sizes are scaled by DpiScalingToPixel divided by AppScalingFactor. Example: with
            // DpiScalingToPixel 1.5 and AppScalingFactor 1.25, a 10 point template becomes 12 and
            // the default 8 point Tahoma bold becomes 9.6.
            if (fontTemplate == null)
            {
                return new System.Drawing.Font("Tahoma", Convert.ToSingle(8 * this.DpiScalingToPixel/this.AppScalingFactor), System.Drawing.FontStyle.Bold) ;
            }
            return new System.Drawing.Font(
                fontTemplate.FontFamily,
                Convert.ToSingle(fontTemplate.Size * DpiScalingToPixel / this.AppScalingFactor),
                fontTemplate.Style);
        }
        public Microsoft.DirectX.Direct3D.Font getFont(System.Drawing.Font fontTemplate)
        {
            // Returns null without a template or device, and also when anything in the lookup or
            // in font creation throws.
            if (fontTemplate == null || null == device)
            {
                return null;
            }
            try
            {
                var Fonts = dxFonts(device);
                if (!Fonts.ContainsKey(fontTemplate.FontFamily))
                {
                    Fonts[fontTemplate.FontFamily] = new Dictionary<FontStyle, Dictionary<double, DirectXFont>>();
                }
                var fontFamily = Fonts[fontTemplate.FontFamily];

                if (!fontFamily.ContainsKey(fontTemplate.Style))
                {
                    fontFamily[fontTemplate.Style] = new Dictionary<double, DirectXFont>();
                }
                var fontsInFamily = fontFamily[fontTemplate.Style];

                // The cache key is the template size times DpiScalingToPixel, rounded to two
                // decimals: 9.333 at a scale of 1.5 gives 14.0. AppScalingFactor is not part of
                // the key, and the cached font is built by getDX3DFont on the current device.
                double size = Math.Round( fontTemplate.Size * DpiScalingToPixel,2);
                if (!fontsInFamily.ContainsKey(size))
                {
                    fontsInFamily[size] = getDX3DFont(fontTemplate);
                }
                return fontsInFamily[size];

            }
            catch
            {
            }
            return null;
        }
        /// <summary>
        /// This method prepares the resize.
        /// </summary>
        protected virtual void PreResize()
        {
            // Releases the depth surface, the back buffer surface and the swap chain and clears
            // the fields, so a second call finds nothing to release. Direct3D 9 requires such
            // default-pool resources to be released before Device.Reset, so PostResize must follow
            // this call.
            if (null != renderZBuffer)
            {
                renderZBuffer.Dispose();
            }
            renderZBuffer = null;

            if (null != renderTarget)
            {
                renderTarget.Dispose();
            }
            renderTarget = null;

            if (null != swapChain)
            {
                swapChain.Dispose();
            }
            swapChain = null;
        }
        /// <summary>
        /// This method post the resize.
        /// </summary>
        /// <param name="Width"> new width.</param>
        /// <param name="Height">new height.</param>
        protected virtual void PostResize(int Width, int Height)
        {
            // Sizes below 100 are raised to 100 in each dimension, so 40 by 300 becomes 100 by
            // 300, and both the back buffer and the depth surface use the raised size.
            if (Width < 100)
            {
                Width = 100;
            }
            if (Height < 100)
            {
                Height = 100;
            }

            pp.BackBufferWidth = Width;
            pp.BackBufferHeight = Height;

            // Reset applies the new back buffer size to the device. The swap chain, its back
            // buffer as render target and a matching depth surface are then created from the same
            // pp, with pp's multisample type and quality 0.
            device.Reset(new PresentParameters[] { pp });

            swapChain = new SwapChain(device, pp);
            renderTarget = swapChain.GetBackBuffer(0, BackBufferType.Mono);
            renderZBuffer = device.CreateDepthStencilSurface(
                Width,
                Height,
                pp.AutoDepthStencilFormat,
                pp.MultiSample,
                0,
                false);

            // Camera setup runs last so derived classes see the new sizes; the parameterless
            // overload passes redraw true.
            this.SetUpCameraPosition();
        }
        /// <summary>
        /// This is for set the camera position.
        /// </summary>
        protected virtual void SetUpCameraPosition()
        {
            SetUpCameraPosition(true);
        }
        /// <summary>
        /// This is for set the camera position with invalidation.
        /// </summary>
        /// <param name="redraw">If true, it redraw the frame.</param>
        protected virtual void SetUpCameraPosition(bool redraw)
        {
            // Nothing to do here
        }

        /// <summary>
        /// Chosen by FindBestWindowedMode and read by InitializeGraphics; it is cleared only in
        /// Dispose, so a later search starts from the previous choice.
        /// </summary>
        private DeviceCombo bestDeviceCombo = null;
        /// <summary>
        /// This is for initialize the graphics.
        /// </summary>
        /// <returns>Return true if initialize it is ok.</returns>
        public virtual bool InitializeGraphics()
        {
            try
            {
                // An existing device is torn down first: its cached fonts are released through
                // device_DeviceLost, the reset handler is removed, and the device is disposed.
                if (device != null)
                {
                    Console.WriteLine("InitializeGraphics with Device");
                    this.device_DeviceLost(this, EventArgs.Empty);
                    this.device.DeviceReset -= new EventHandler(this.device_DeviceReset);
                    if (!device.Disposed)
                    {
                        device.Dispose();
                    }
                    device = null;
                }

                if (this.GetBestSettings())
                {
                    // Tries each vertex processing type in the order the chosen combo lists them
                    // and returns on the first one that creates a device; unknown types are
                    // skipped.
                    foreach (VertexProcessingType VertexProcessingType in bestDeviceCombo.VertexProcessingTypeList)
                    {
                        CreateFlags createFlags = 0;

                        if (VertexProcessingType == VertexProcessingType.Software)
                        {
                            createFlags = CreateFlags.SoftwareVertexProcessing;
                        }
                        else if (VertexProcessingType == VertexProcessingType.Mixed)
                        {
                            createFlags = CreateFlags.MixedVertexProcessing;
                        }
                        else if (VertexProcessingType == VertexProcessingType.Hardware)
                        {
                            createFlags = CreateFlags.HardwareVertexProcessing;
                        }
                        else if (VertexProcessingType == VertexProcessingType.PureHardware)
                        {
                            // PureHardware adds PureDevice to hardware vertex processing.
                            createFlags = CreateFlags.HardwareVertexProcessing | CreateFlags.PureDevice;
                        }
                        else
                        {
                            continue; // do not know,what to do
                        }
                        try
                        {
                            // Devices start with a back buffer as large as the primary screen;
                            // InitializeView then calls PostResize to shrink it to the control.
                            this.pp.BackBufferWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
                            this.pp.BackBufferHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

                            // FpuPreserve keeps Direct3D from switching the floating point unit to
                            // single precision, so double arithmetic elsewhere in the process
                            // keeps its precision.
                            device = new Device(
                                0,
                                DeviceType.Hardware,
                                this,
                                createFlags | CreateFlags.FpuPreserve,
                                new PresentParameters[] { this.pp });

                            // The overlay device is created with its own PresentParameters object
                            // cloned from pp.
                            videoOverlayPP = (pp.Clone() as PresentParameters);
                            videoOverlayDevice = new Device(
                                0,
                                DeviceType.Hardware,
                                this,
                                createFlags | CreateFlags.FpuPreserve,
                                new PresentParameters[] { this.videoOverlayPP });

                            this.device.DeviceReset += new EventHandler(this.device_DeviceReset);
                            videoOverlayDevice.DeviceReset += videoOverlayDevice_DeviceReset;

                            this.initialized = true;

                            // A successful creation after more than one counted failure is
                            // reported once as information, and the count is reset.
                            if (errorsPerSecond > 1)
                            {
                                ErrorManager.Instance.HandleError("It was an error occurred while creating HW-Device. Now it has been created correctly." + errorsPerSecond.ToString() + "errors in the last minute.", SwitchLevel.Info);
                                errorsPerSecond = 0;
                            }

                            return true;
                        }
                        catch (Exception ex)
                        {
                            // A reference (software rasterizer) device with the same pp is tried
                            // only when software vertex processing failed. On this path only
                            // device is replaced; neither the overlay device nor the reset handler
                            // is set up.
                            if (createFlags == CreateFlags.SoftwareVertexProcessing)
                            {
                                try
                                {
                                    device = new Device(
                                        0,
                                        DeviceType.Reference,
                                        this,
                                        CreateFlags.SoftwareVertexProcessing | CreateFlags.FpuPreserve,
                                        new PresentParameters[] { this.pp });
                                    if (device == null)
                                    {
                                        ErrorManager.Instance.HandleException(ex, SwitchLevel.StopError);
                                        return false;
                                    }
                                    // Failure reports are limited. A report is made only when the
                                    // last one was on the same UTC day and the TimeSpan built from
                                    // the hour, minute and second differences has a Minutes
                                    // component above zero; otherwise only the counter grows.
                                    // Example: last 10:05:50 and now 10:07:00 give TimeSpan(0, 2,
                                    // -50), which is 70 seconds with Minutes 1, so a report is
                                    // made; now 10:06:10 gives 20 seconds and is only counted.
                                    if (lastInitErrorTimestamp.Date == DateTime.UtcNow.Date
                                        && new TimeSpan(
                                            DateTime.UtcNow.Hour - lastInitErrorTimestamp.Hour,
                                            DateTime.UtcNow.Minute - lastInitErrorTimestamp.Minute,
                                            DateTime.UtcNow.Second - lastInitErrorTimestamp.Second).Minutes > 0)
                                    {
                                        ErrorManager.Instance.HandleError("Could not create HW-Device. Is Hardware accelartion deactivated? (CreateFlags:" + createFlags.ToString() + "). " + errorsPerSecond.ToString() + " errors in the last minute.", SwitchLevel.Info);
                                        errorsPerSecond = 0;
                                        this.lastInitErrorTimestamp = DateTime.UtcNow; 
                                    }
                                    else
                                    {
                                        errorsPerSecond++;
                                    }
                                    this.initialized = true;

                                    return true;
                                }
                                catch (Exception ex1)
                                {
                                    ErrorManager.Instance.HandleException(ex1, SwitchLevel.Info);
                                }
                            }
                        }
                    }

                    // Reached when no vertex processing type gave a device; the failure is
                    // reported or counted under the same time rule as the reference path.
                    if (lastInitErrorTimestamp.Date == DateTime.UtcNow.Date
                                        && new TimeSpan(
                                            DateTime.UtcNow.Hour - lastInitErrorTimestamp.Hour,
                                            DateTime.UtcNow.Minute - lastInitErrorTimestamp.Minute,
                                            DateTime.UtcNow.Second - lastInitErrorTimestamp.Second).Minutes > 0)
                    {
                        ErrorManager.Instance.HandleError("Could not create HW-Device. Is Hardware accelartion deactivated? " + errorsPerSecond.ToString() + " errors in the last minute.", SwitchLevel.Info);
                        errorsPerSecond = 0;
                        this.lastInitErrorTimestamp = DateTime.UtcNow;
                    }
                    else
                    {
                        errorsPerSecond++;
                    }
                }
                // False also when GetBestSettings finds no combo; any exception is reported as
                // information and also gives false.
                return false;
            }
            catch (Exception ex)
            {
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Info);
            }
            return false;
        }
        /// <summary>
        /// Action after the resize of the device.
        /// </summary>
        /// <param name="sender">Notifier</param>
        /// <param name="e">Args</param>
        protected virtual void videoOverlayDevice_DeviceReset(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Action after the resize of the device.
        /// </summary>
        /// <param name="sender">Notifier</param>
        /// <param name="e">Args</param>
        protected virtual void device_DeviceReset(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Action after the device is lost.
        /// </summary>
        /// <param name="sender">Notifier</param>
        /// <param name="e">Args</param>
        protected virtual void device_DeviceLost(object sender, EventArgs e)
        {
            // Releases every cached font of every device: each font gets OnLostDevice and Dispose
            // with errors ignored, then each level is cleared so getFont builds new fonts
            // afterwards. The device keys stay in dxDeviceFonts with empty entries.
            if (dxDeviceFonts != null)
            {
                foreach (var devfonts in dxDeviceFonts.Values)
                {
                    foreach(System.Drawing.FontFamily familyStyle in devfonts.Keys) 
                    {
                        var fontfamily = devfonts[familyStyle];
                        if (fontfamily != null)
                        {
                            if (fontfamily.Any())
                            {
                                var keys = fontfamily.Keys;
                                foreach (var style in keys)
                                {
                                    var StyledFontsFamily = fontfamily[style];
                                    if (StyledFontsFamily != null)
                                    {
                                        if (StyledFontsFamily.Any())
                                        {
                                            foreach (var key in StyledFontsFamily.Keys)
                                            {
                                                try
                                                {
                                                    StyledFontsFamily[key]?.OnLostDevice();
                                                    StyledFontsFamily[key]?.Dispose();
                                                }
                                                catch { }
                                            }
                                            StyledFontsFamily.Clear();
                                        }
                                    }
                                }
                                fontfamily.Clear();
                            }
                        }
                    }
                    devfonts.Clear();
                }
            }
        }
        /// <summary>
        /// Action after the DPI has changed.
        /// </summary>
        /// <param name="sender">Notifier</param>
        /// <param name="e">Args</param>
        protected virtual void device_DPiChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Lists adapters, devices and their combos each time Enumerate runs; it is set to null in
        /// Dispose.
        /// </summary>
        private D3DEnumeration enumerationSettings = new D3DEnumeration();
        /// <summary>
        /// Get the best settings optinal width the enumeration settings.
        /// </summary>
        /// <returns>Return true if get the best settings.</returns>
        private bool GetBestSettings()
        {
            //get the settings settings
            this.enumerationSettings.Enumerate();

            bool result = false;
            // Hardware devices are searched first; the second search over every device type runs
            // only when the first returns false. Enumeration runs again on each call.
            if (this.FindBestWindowedMode(true, false) || this.FindBestWindowedMode(false, false))
            {
                result = true;
            }
            return result;
        }
        /// <summary>
        /// If the application user is really change the size of the window.
        /// Use this for set the parameter.
        /// </summary>
        /// <param name="doesRequireHardware">If it has a hardware</param>
        /// <param name="doesRequireReference">It requires a reference?</param>
        /// <returns>Return true if there is a best window.</returns>
        public bool FindBestWindowedMode(bool doesRequireHardware, bool doesRequireReference)
        {
            try
            {
                //get the the display mode
                DisplayMode Mode = DirectXManager.Adapters[0].CurrentDisplayMode;
                // Only windowed combos whose adapter format matches the current display format of
                // adapter 0 are considered.
                bool bestFound = false;
                //first look for a hardware HAL device type adapter format that supports the
                //requested backbuffer format
                foreach (GraphicsAdapterInfo adapter in enumerationSettings.AdapterInfoList)
                {
                    foreach (GraphicsDeviceInfo device in adapter.DeviceInfoList)
                    {
                        //get the type of the device
                        if (doesRequireHardware && device.DevType != DeviceType.Hardware)
                        {
                            continue;
                        }

                        if (doesRequireReference && device.DevType != DeviceType.Reference)
                        {
                            continue;
                        }

                        foreach (DeviceCombo combo in device.DeviceComboList)
                        {
                            // True when the combo renders to the same format the adapter displays,
                            // which is the case that ends the search for a hardware device.
                            bool AdapterFormatBackuffer = combo.BackBufferFormat == combo.AdapterFormat;
                            //run through the combo and see if it is windowed and our adapter format

                            if (combo.IsWindowed && combo.AdapterFormat == Mode.Format)
                            {
                                // A combo becomes the choice when there is none yet, when the
                                // current choice is not a hardware device but this device is, or
                                // when this combo is hardware with matching formats; a hardware
                                // device with matching formats ends all three loops.
                                if (bestDeviceCombo == null ||
                                    (bestDeviceCombo.DevType != DeviceType.Hardware && device.DevType == DeviceType.Hardware) ||
                                    (combo.DevType == DeviceType.Hardware && AdapterFormatBackuffer))
                                {
                                    bestDeviceCombo = combo;
                                    if (device.DevType == DeviceType.Hardware && AdapterFormatBackuffer)
                                    {
                                        //All is Good, we are done
                                        bestFound = true;
                                        break; //Out of all loops
                                    }
                                }
                            }
                        }
                        if (bestFound)
                        {
                            break;
                        }
                    }
                    if (bestFound)
                    {
                        break;
                    }
                }
                if (bestDeviceCombo == null)
                {
                    return false; // no good device combo found to use
                }

                //got a device combo now setup the presentparams
                pp.Windowed = true;
                // pp gets windowed mode, one back buffer, the combo's first multisample type with
                // quality 0, discarded swap content, the combo's back buffer format and the best
                // depth format; any exception here or above returns false.
                pp.BackBufferCount = 1;
                pp.MultiSample = (MultiSampleType)bestDeviceCombo.MultiSampleTypeList[0];
                pp.MultiSampleQuality = 0;
                pp.SwapEffect = SwapEffect.Discard;
                pp.EnableAutoDepthStencil = enumerationSettings.AppUsesDepthBuffer;
                pp.AutoDepthStencilFormat = this.findBestDepthStencilFormat(bestDeviceCombo.DepthStencilFormatList);
                pp.PresentFlag = PresentFlag.None;
                pp.FullScreenRefreshRateInHz = 0; // if it is a fullscreen
                // present immediately, without waiting for the vertical retrace
                pp.PresentationInterval = PresentInterval.Immediate;
                pp.BackBufferFormat = bestDeviceCombo.BackBufferFormat;
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Find the best depth stencil format.
        /// </summary>
        /// <param name="formatList"></param>
        /// <returns></returns>
        private DepthFormat findBestDepthStencilFormat(System.Collections.ArrayList formatList)
        {
            //need to find one that works
            List<DepthFormat> depthFormats = new List<DepthFormat>(new DepthFormat[] 
                {
                    DepthFormat.D24X8,
                    DepthFormat.D24X4S4,
                    DepthFormat.D24S8,
                    DepthFormat.D32,
                    DepthFormat.D32SingleLockable,
                    DepthFormat.D24SingleS8,
                    DepthFormat.D16Lockable,
                    DepthFormat.D15S1,
                    DepthFormat.D16,
                    DepthFormat.L16,
                });
            // Walks the preference list in order and returns the first entry the device supports,
            // so list position decides: supported {D16, D24S8} gives D24S8. With no match the
            // first supported format is used, and an empty list throws, which FindBestWindowedMode
            // turns into false.
            for (int i = 0; i < depthFormats.Count; i++)
            {
                foreach (DepthFormat format in formatList)
                {
                    if (format.Equals(depthFormats[i]))
                    {
                        return format;
                    }
                }
            }
            //for some reason didn't find it, so use first in list
            return (
                DepthFormat)formatList[0];
        }
        /// <summary>
        /// Render the next if the first is finished.
        /// </summary>
        protected virtual void RenderSecond()
        {
        }
        /// <summary>
        /// Normal render method.
        /// </summary>
        /// <param name="e">Args</param>
        protected virtual void Render(PaintEventArgs e)
        {
        }
        /// <summary>
        /// Zero when painting may proceed. A normal paint raises it and the finally block lowers it
        /// back to zero. A failed paint leaves it at 1, and each following paint only increments it
        /// until it passes 20 and is reset, so the 20 paints after an error are skipped and the
        /// 21st draws again.
        /// </summary>
        int inOnPaintOrDelayOnError = 0;
        /// <summary>
        /// This is for paint the component
        /// </summary>
        /// <param name="e">Args</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (inOnPaintOrDelayOnError > 0)
            {
                if (20 < ++inOnPaintOrDelayOnError)
                {
                    inOnPaintOrDelayOnError = 0;
                }
                return;
            }
            try
            {
                // When DPICalc reports a DPI change, the device is reset with the current pp and
                // device_DPiChanged is raised instead of drawing in this paint.
                if (this.dpiAdapter?.CheckUpdate() ?? false)
                {
                    inOnPaintOrDelayOnError++; // balanced by the decrement in the finally block
                    device.Reset(new PresentParameters[] { pp });
                    device_DPiChanged(this, new EventArgs());
                }
                else
                {
                    inOnPaintOrDelayOnError++; // make sure, there will be no loop due to OnPaint call in catch block
                    // CheckCooperativeLevel fails when the device is lost or needs a reset. Only a
                    // device that can be reset is rebuilt, first at primary screen size and then
                    // at control size through PostResize.
                    if (device != null && !device.CheckCooperativeLevel(out int result) && this.Initialized)
                    {
                        if (result == -2005530519) //Direct3DError.DeviceNotReset
                        {
                            this.PreResize();
                            this.pp.BackBufferWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
                            this.pp.BackBufferHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

                            device.Reset(new PresentParameters[] { pp });
                            PostResize(this.Width, this.Height);
                        }
                        else
                        {
                            // A device that is still lost only has its fonts released; drawing
                            // waits for a later paint.
                            device_DeviceLost(this, EventArgs.Empty);
                            return; // do not call OnPaint again!
                        }
                    }
                    // Without a device the area is filled black and creation is attempted; drawing
                    // starts with a later paint.
                    if (device == null)
                    {
                        //Draw background
                        e.Graphics.FillRectangle(Brushes.Black, new Rectangle(0, 0, this.Width, this.Height));
                        InitializeView();
                        return;
                    }

                    // Nothing is drawn while the parent form is minimized or the control is
                    // hidden.
                    if ((this.ParentForm != null && this.ParentForm.WindowState == FormWindowState.Minimized)
                        || !this.Visible
                        )
                    {
                        return;
                    }

                    // configure ZBuffer, colors, etc.
                    device.SetRenderTarget(0, renderTarget);
                    // The swap chain's back buffer and the matching depth surface from PostResize
                    // are bound on every paint, since drawing targets them rather than the
                    // device's own back buffer.
                    device.DepthStencilSurface = renderZBuffer;
                    // Clear the backbuffer to the background color
                    device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, BackgroundColor, 1.0f, 0);

                    // Begin the scene
                    device.BeginScene();

                    // Render runs in its own scene and RenderSecond in a second scene after it, so
                    // the second pass draws over the first. An exception in either is swallowed so
                    // EndScene is still reached.
                    lock (this.renderLock)
                    {
                        try
                        {
                            this.Render(); // just for 3d
                        }
                        catch
                        {
                        }
                    }

                    // End the scene
                    device.EndScene();

                    device.BeginScene();
                    lock (this.renderLock)
                    {
                        try
                        {
                            this.RenderSecond(); //for 3d later -> on top
                        }
                        catch
                        {
                        }



                    }

                    device.EndScene();
                    // The swap chain presents its back buffer; GDI+ drawing by
                    // Render(PaintEventArgs) follows after the present.
                    this.swapChain.Present();

                    try // errors while drawing on top of the 3d scene are ignored
                    {
                        e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
                        e.Graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        this.Render(e);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
                // Any failure triggers the same release, reset and resize as a device that needs a
                // reset, with errors in this recovery ignored.
                try
                {
                    PreResize();
                    this.pp.BackBufferWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
                    this.pp.BackBufferHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

                    device.Reset(new PresentParameters[] { pp });
                    PostResize(this.Width, this.Height);
                }
                catch
                {
                }
                // After the finally block's decrement this leaves the counter at 1, which starts
                // the pause of 20 paints.
                inOnPaintOrDelayOnError++;
            }
            finally
            {
                inOnPaintOrDelayOnError--;
            }
        }
        /// <summary>
        /// This is for preventing to rendering the background.
        /// </summary>
        /// <param name="e">Args</param>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Do nothing here
        }

        /// <summary>
        /// This is for get the dpi scale from DPICalc.
        /// </summary>
        public double DpiScalingToPixel { get => dpiAdapter?.DpiScalingToPixel ?? 1; }
        /// <summary>
        /// This is for get the dpi scale converter from DPICalc.
        /// </summary>
        public double DpiScalingToUnit { get => dpiAdapter?.DpiScalingToUnit ?? 1; }
        /// <summary>
        /// THis is for get the app scale factor
        /// </summary>
        public double AppScalingFactor { get => dpiAdapter?.AppScalingFactor ?? 1; }

        /// <summary>
        /// This is for get the transform from unit to pixel from DPICalc.
        /// </summary>
        public System.Windows.Media.Transform ToPixel { get => this.dpiAdapter?.ToPixel ?? System.Windows.Media.Transform.Identity; }
        /// <summary>
        /// This is for get the transform from pixel to unit.
        /// </summary>
        public System.Windows.Media.Transform ToUnit { get => this.dpiAdapter?.ToUnit ?? System.Windows.Media.Transform.Identity; }

        /// <summary>
        /// This is for initialize the view.
        /// </summary>
        public virtual void InitializeView()
        {
            // Skipped while the parent form is minimized; a later paint without a device tries
            // again.
            if ((this.Parent is Form form) && form.WindowState == FormWindowState.Minimized) return;

            // After creation the back buffer is shrunk from screen size to the control, and
            // device_DeviceReset is called directly so derived classes can prepare their
            // resources.
            if (this.InitializeGraphics())
            {
                this.PostResize(this.Width, this.Height);
                this.device_DeviceReset(this, new EventArgs());
            }
        }

        /// <summary>
        /// This is for Resize
        /// </summary>
        /// <param name="e">Args</param>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            try
            {
                // Resizing needs an existing device and a nonempty client area; PreResize must
                // come before PostResize, and any error is ignored.
                if (device != null)
                {
                    if (this.ClientRectangle.Height > 0 && this.ClientRectangle.Width > 0)
                    {
                        this.PreResize();

                        this.PostResize(this.ClientRectangle.Width, this.ClientRectangle.Height);
                        this.Invalidate();
                    }
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Counts creation failures since the last report; it is reset when a report is written or
        /// when a device is created after failures.
        /// </summary>
        private int errorsPerSecond = 0;
        /// <summary>
        /// It has closed.
        /// </summary>
        protected void OnClosing()
        {
            // Only clears the flag, which stops OnPaint from trying reset recovery; the devices
            // stay allocated until Dispose.
            this.initialized = false;
        }
        /// <summary>
        /// This is dispose.
        /// </summary>
        /// <param name="disposing">Disposing</param>
        protected override void Dispose(bool disposing)
        {
            // Releases the overlay device and then the main device, removing each reset handler
            // first. It then releases the swap chain and surfaces through PreResize and drops the
            // settings objects.
            if (disposing)
            {
                this.enumerationSettings = null;

                if (videoOverlayDevice != null && !videoOverlayDevice.Disposed)
                {
                    videoOverlayDevice.DeviceReset -= new System.EventHandler(this.videoOverlayDevice_DeviceReset);
                    videoOverlayDevice.Dispose();
                    videoOverlayDevice = null;
                }


                if (device != null && !device.Disposed)
                {
                    device.DeviceReset -= new EventHandler(this.device_DeviceReset);
                    device.Dispose();
                    device = null;
                }

                PreResize();
                this.bestDeviceCombo = null;
                this.pp = null;
                this.videoOverlayPP = null;

                if (components != null) { components.Dispose(); }
            }

            base.Dispose(disposing);
        }

        private IContainer components = null;
        /// <summary>
        /// This is for initalize all other components
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
        /// <summary>
        /// Supplies the DPI values and transforms behind the scaling properties and the DPI change
        /// check in OnPaint; while it is null every property falls back to 1 or identity.
        /// </summary>
        protected DPICalc dpiAdapter;

        /// <summary>
        /// The control starts at 600 by 600. dpiAdapter is created last, so until then the scaling
        /// properties report 1 and identity transforms.
        /// </summary>
        public DirectXBase()
        {
            this.InitializeComponent();
            this.ClientSize = new Size(600, 600);
            dpiAdapter = new DPICalc(this);

        }
    }
}
