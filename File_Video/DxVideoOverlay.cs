/*
 * Hosts a DirectShow VMR-9 renderer in windowless mode inside a WinForms control and places
 * overlay images on the video. CreateVideoMixingRenderer releases any earlier renderer and builds
 * a new one. It then sets the stream count and windowless mode, binds the clipping window and
 * keeps the mixer-bitmap interface. AddHandlers hooks paint, resize, move and display-change
 * events, which forward to the windowless control while EnableHandlers is true. Update draws from
 * a VideoOverlayHelper: in DirectX mode it hands the helper's surface to the mixer as an alpha
 * bitmap, and in NonDirectXMode it rebuilds LastBitmap under LastBitmapLock.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DirectShowLib;
using System.Runtime.InteropServices;
using Microsoft.DirectX.Direct3D;
using Microsoft.Win32;
using SmartFrame.Modules.View.TargetDraw;

namespace SmartFrame.Modules.File.Video
{
	public class DxVideoOverlay
	{
		public bool VideoOverlayEnabled { get; set; }
		
		/// <summary>
		/// Passed to SetNumberOfStreams; a value of 0 skips windowless setup, so windowlessCtrl
		/// stays null and every event handler returns early.
		/// </summary>
		private int NbOfStreams = 1;
		/// <summary>
		/// With a single stream this selects letterboxing, and it also decides whether Resize and
		/// Move handlers are attached.
		/// </summary>
		private bool isOnlyOneInWindow = true;
		private IBaseFilter vmr9;
		private IVMRMixerBitmap9 mixerBitmap;
		private IVMRWindowlessControl9 windowlessCtrl;
		private System.Windows.Forms.Control window;
		string _module;
		private System.Windows.Forms.Control _handlerWindow;
		/// <summary>
		/// Reused across Update calls; only the fields set there reach the mixer.
		/// </summary>
		private VMR9AlphaBitmap alphaBmp;
		
		/// <summary>
        /// Creates a new instance of the DxVideoOverlay class.
        /// </summary>
		public DxVideoOverlay()
		{
			NonDirectXMode = false;
		}
		
		/// <summary>
		/// Starts as Transparent, so the first helper color that differs from it triggers
		/// SetColorKey.
		/// </summary>
		System.Drawing.Color clearColor = Color.Transparent;
		Microsoft.DirectX.GraphicsStream lastGraphicsStream;
		object lastBitmapLock = new object();
		/// <summary>
		/// Caches the runtime type name on first read.
		/// </summary>
		string module {
			get {
				if (_module == null)
				{
					_module = GetType().Name;
				}
	            return _module;
	        }
	    }
		
		public IBaseFilter VMR
		{
			get
			{
				return vmr9;
			}
		}

        /// <summary>
        /// Creates an instance of the Video Mixing Renderer 9 filter; its window is set later by
        /// SetVideoWindow.
        /// </summary>
        public void CreateVideoMixingRenderer(out IBaseFilter vmr)
        {
			CreateVideoMixingRenderer(out vmr, true, 1, null);
        }

        /// <summary>
        /// Creates an instance of the Video Mixing Renderer 9 filter.
        /// </summary>
        /// <param name="vmr">Outs the IBaseFilter interface on the VMR-9 filter.</param>
        public void CreateVideoMixingRenderer(out IBaseFilter vmr, System.Windows.Forms.Control hostingWindow)
        {
			CreateVideoMixingRenderer(out vmr, true, 1, hostingWindow);
        }
		
		/// <summary>
        /// Creates an instance of the Video Mixing Renderer 9 filter.
        /// </summary>
        /// <param name="vmr">Outs the IBaseFilter interface on the VMR-9 filter.</param>
        public void CreateVideoMixingRenderer(out IBaseFilter vmr, int NbOfStreams, System.Windows.Forms.Control hostingWindow)
        {
			CreateVideoMixingRenderer(out vmr, true, NbOfStreams, hostingWindow);
        }
		
		/// <summary>
        /// Creates an instance of the Video Mixing Renderer9 filter.
        /// </summary>
        /// <param name="vmr">Outs the IBaseFilter interface on the VMR-9 filter.</param>
        public void CreateVideoMixingRenderer(out IBaseFilter vmr, bool OnePerWindow, System.Windows.Forms.Control hostingWindow)
        {
			CreateVideoMixingRenderer(out vmr, OnePerWindow, 1, hostingWindow);
        }
		
		/// <summary>
		/// The order matters: the old COM objects are released first, and the stream count and
		/// one-per-window flag must be set before configuration and aspect choice. For example,
		/// onlyOne true with 1 stream gives LetterBox, while 2 streams give None. The resize call
		/// does nothing unless EnableHandlers is already true.
		/// </summary>
		private void CreateVideoMixingRenderer(out IBaseFilter vmr, bool onlyOne, int nbStreams, System.Windows.Forms.Control hostingWindow)
        {
			DisposeVMR();
			
			NbOfStreams = nbStreams;
			isOnlyOneInWindow = onlyOne;
			
			vmr9 = (IBaseFilter) new VideoMixingRenderer9();
			ConfigureVMR9InWindowlessMode();
			SetVideoWindow(hostingWindow, (isOnlyOneInWindow && 1 == NbOfStreams) ? VMR9AspectRatioMode.LetterBox : VMR9AspectRatioMode.None);
			MainForm_ResizeMove(null, null);
            // Unlike the configuration step, this cast is not guarded, so a failure propagates to
            // the caller.
            mixerBitmap = (IVMRMixerBitmap9)vmr9;

            vmr = vmr9;
        }
		
		/// <summary>
		/// Gets the native video size through the ref arguments and returns a full-frame normalized
		/// rectangle (0..1). If there is no windowless control or a call throws, it returns an
		/// all-zero rectangle and leaves the sizes unchanged.
		/// </summary>
		NormalizedRect GetDestRectangle(ref int videoWidth, ref int videoHeight)
		{
			int x;
			int y;
			int arx;
			int ary;
			
			NormalizedRect rRez = new NormalizedRect();
			
			if (windowlessCtrl == null)
			{
				return rRez;
			}
			try
			{
				int hr;
				hr = windowlessCtrl.GetNativeVideoSize(out x, out y, out arx, out ary);
				DsError.ThrowExceptionForHR( hr );
				DsRect arDontCare = new DsRect();
				DsRect outRect = new DsRect();
				windowlessCtrl.GetVideoPosition(arDontCare, outRect);
				rRez.top = 0f;
				rRez.left = 0f;
				rRez.bottom = 1f;
				rRez.right = 1f;
				videoWidth = x;
				videoHeight = y;
			}
			catch
			{}
			return rRez;
		}

		/// <summary>
	    /// Disposes of all DirectShow interfaces
	    /// </summary>
        public void Dispose()
        {
			RemoveHandlers();
			DisposeVMR();
		}
			
        /// <summary>
        /// Each reference is nulled after release, so repeated calls do nothing further.
        /// </summary>
        public void DisposeVMR()
        {
			if (vmr9 != null)
            {
                Marshal.ReleaseComObject(vmr9);
                vmr9 = null;
            }
			if (windowlessCtrl != null)
            {
                Marshal.ReleaseComObject(windowlessCtrl);
                windowlessCtrl = null;
            }
        }
		
		/// <summary>
		/// windowlessCtrl is assigned only after both configuration calls succeed, so a failure
		/// leaves it null and later handlers become no-ops.
		/// </summary>
		private void ConfigureVMR9InWindowlessMode()
        {
			if (0 == NbOfStreams)
			{
				return;
			}
			try
			{
            	IVMRFilterConfig9 filterConfig = (IVMRFilterConfig9)vmr9;
	            DsError.ThrowExceptionForHR(filterConfig.SetNumberOfStreams(NbOfStreams));

	            DsError.ThrowExceptionForHR(filterConfig.SetRenderingMode(VMR9Mode.Windowless));
				
	            windowlessCtrl = (IVMRWindowlessControl9)vmr9;
			}
			catch
			{}
        }
		
		public void SetVideoWindow(System.Windows.Forms.Control ownerControl)
		{
			SetVideoWindow(ownerControl, VMR9AspectRatioMode.LetterBox);
		}
		
		/// <summary>
		/// The control is stored even without a windowless control, because the non-DirectX path
		/// and the handlers read it; clipping and aspect are applied only when both exist.
		/// </summary>
		public void SetVideoWindow(System.Windows.Forms.Control ownerControl, VMR9AspectRatioMode arMode)
		{
			window = ownerControl;
			
			if (windowlessCtrl != null && window != null)
            {
				try
				{
		            DsError.ThrowExceptionForHR(windowlessCtrl.SetVideoClippingWindow(this.window.Handle));
		            DsError.ThrowExceptionForHR(windowlessCtrl.SetAspectRatioMode(arMode));
				}
				catch
				{}
            }
		}


		/// <summary>
		/// Detaches from any earlier window first, so only one window is hooked at a time. It then
		/// enables handlers and sizes the video at once; the resize reads the stored window field,
		/// not this parameter.
		/// </summary>
		public void AddHandlers(System.Windows.Forms.Control window)
		{
			if (window == null)
			{
				return;
			}
			if (_handlerWindow != null)
			{
				RemoveHandlers();
			}
			
			window.Paint += new System.Windows.Forms.PaintEventHandler(this.MainForm_Paint);
			if (isOnlyOneInWindow)
			{
				window.Resize += new System.EventHandler(MainForm_ResizeMove);
				window.Move += new System.EventHandler(MainForm_ResizeMove);
			}
			SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);
			
			_handlerWindow = window;
			EnableHandlers = true;
			MainForm_ResizeMove(window, null);
		}
		
		/// <summary>
		/// New delegate instances unsubscribe the earlier ones because delegates compare by target
		/// and method. EnableHandlers is left unchanged.
		/// </summary>
		public void RemoveHandlers()
		{
			if (_handlerWindow == null)
			{
				return;
			}
			_handlerWindow.Paint -= new System.Windows.Forms.PaintEventHandler(this.MainForm_Paint);
			if (isOnlyOneInWindow)
			{
				_handlerWindow.Resize -= new System.EventHandler(MainForm_ResizeMove);
				_handlerWindow.Move -= new System.EventHandler(MainForm_ResizeMove);
			}
			SystemEvents.DisplaySettingsChanged -= new EventHandler(SystemEvents_DisplaySettingsChanged);
			_handlerWindow = null;
		}
		
		public bool EnableHandlers { get; set; }
		
		private void MainForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
			if (!EnableHandlers)
			{
				return;
			}
	        if (windowlessCtrl == null || window == null)
	        {
	            return;
	        }

	        // GetHdc locks the Graphics until ReleaseHdc, and the empty catch lets the release run
	        // even when RepaintVideo throws.
	        IntPtr hdc = e.Graphics.GetHdc();
			try
				{
		    		windowlessCtrl.RepaintVideo(window.Handle, hdc);
				}
			catch
			{}
			e.Graphics.ReleaseHdc(hdc);
    	}
		
		/// <summary>
        /// Resizes the video.
        /// </summary>
        private void MainForm_ResizeMove(object sender, System.EventArgs e)
        {
			if (!EnableHandlers)
			{
				return;
			}
	        if (windowlessCtrl == null || window == null)
	        {
	            return;
	        }
			try
			{
	    		// A null source rectangle uses the whole video frame, stretched into the current
	    		// client area.
	    		windowlessCtrl.SetVideoPosition(null, DsRect.FromRectangle(window.ClientRectangle));
			}
			catch
			{}
		}
		
		private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
			if (!EnableHandlers)
			{
				return;
			}
	        if (windowlessCtrl == null || window == null)
	        {
	            return;
	        }
			try
			{
	    		// Tells the renderer that the display mode changed.
	    		windowlessCtrl.DisplayModeChanged();
			}
			catch
			{}
		}
		
        /// <summary>
        /// The destination and native size are set before RaiseForceNewRenderingUpdate so the
        /// helper can render at video size. A bitmap is pushed only if the helper reports Updated.
        /// </summary>
        internal void Update(VideoOverlayHelper videoOverlayHelper)
        {
			if (videoOverlayHelper == null)
			{
				return;
			}
			
			if (NonDirectXMode)
			{
				UpdateNonDirectXMode(videoOverlayHelper);
				return;
			}
			
			int videoHeight = 0;
			int videoWidth = 0;
			try
			{
				alphaBmp.rDest = GetDestRectangle(ref videoWidth, ref videoHeight);
				videoOverlayHelper.VideoSize = new System.Drawing.Size(videoWidth, videoHeight);
				videoOverlayHelper.RaiseForceNewRenderingUpdate(this);
				if (videoOverlayHelper.Updated)
				{
					// EntireDDS uses the whole surface given in pDDS, SrcColorKey makes ClearColor
					// pixels transparent, and fAlpha 1.0 draws the rest opaque.
					alphaBmp.dwFlags = VMR9AlphaBitmapFlags.EntireDDS | VMR9AlphaBitmapFlags.SrcColorKey;
					alphaBmp.pDDS = videoOverlayHelper.UnmanagedSurface;
		            alphaBmp.fAlpha = 1.0f;
		            alphaBmp.clrSrcKey = System.Drawing.ColorTranslator.ToWin32(videoOverlayHelper.ClearColor);
					IVMRMixerControl9 pinMixerControl = vmr9 as IVMRMixerControl9;
		            if (null != pinMixerControl)
		            {
		            	// Replaces the normalized full-frame rectangle with the mixer's output
		            	// rectangle for stream 0 when that interface is available.
		            	pinMixerControl.GetOutputRect(0, out alphaBmp.rDest);
		            }
					mixerBitmap.SetAlphaBitmap(ref alphaBmp);
					// Reset only after SetAlphaBitmap returns; an exception leaves Updated true,
					// so the next call tries again.
					videoOverlayHelper.Updated = false;
				}
			}
			catch
			{}
		}
		
		public void NonDXModeSetHostingWindow(System.Windows.Forms.Control hostingWindow)
		{
			window = hostingWindow;
		}
		
		/// <summary>
		/// Uses the hosting window's size instead of the native video size, and needs
		/// NonDXModeSetHostingWindow or SetVideoWindow called first.
		/// </summary>
		private void UpdateNonDirectXMode(VideoOverlayHelper videoOverlayHelper)
		{
			if (window == null)
			{
				return;
			}
			videoOverlayHelper.VideoSize = new System.Drawing.Size(window.Width, window.Height);
			videoOverlayHelper.RaiseForceNewRenderingUpdate(this);
			if (videoOverlayHelper.Updated)
			{
				// A GDI+ Bitmap made from a stream needs that stream open for its lifetime. The
				// stream is therefore kept in a field and replaced together with the bitmap under
				// the shared lock.
				lock (LastBitmapLock)
				{
					if (lastGraphicsStream != null)
					{
						lastGraphicsStream.Close();
						lastGraphicsStream.Dispose();
						lastGraphicsStream = null;
					}
					lastGraphicsStream = SurfaceLoader.SaveToStream(ImageFileFormat.Bmp, videoOverlayHelper.DestTarget);
					if (LastBitmap !=  null)
					{
						LastBitmap.Dispose();
						LastBitmap = null;
					}
					LastBitmap = new System.Drawing.Bitmap(lastGraphicsStream);
				}
				if (ImageAttributes == null)
				{
					ImageAttributes = new System.Drawing.Imaging.ImageAttributes();
				}
				// The color key is reset only when the helper's color changes; otherwise the
				// existing ImageAttributes stays as it is.
				if (clearColor != videoOverlayHelper.ClearColor)
				{
					clearColor = videoOverlayHelper.ClearColor;
					ImageAttributes.SetColorKey(clearColor, clearColor);
				}
				videoOverlayHelper.Updated = false;
			}
		}
		
		public System.Drawing.Bitmap LastBitmap { get; set; }
		public System.Drawing.Imaging.ImageAttributes ImageAttributes { get; set; }
		public bool NonDirectXMode { get; set; }

		/// <summary>
		/// Settable, so callers can share one lock object for reading LastBitmap while Update
		/// replaces it.
		/// </summary>
		public object LastBitmapLock {
			get { return lastBitmapLock; }
			set { lastBitmapLock = value; }
		}
	}
}
