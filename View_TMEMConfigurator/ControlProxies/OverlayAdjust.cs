/*
 * Lets the user fit a background image overlay to the world view by dragging the two handles of a
 * scale ribbon. Each handle keeps an anchor in image pixel coordinates, and UpdateControls maps it
 * from image to world to screen through the scale, rotation and translation transforms. A
 * double-click locks or unlocks a handle. Dragging a handle that getHotSpot reports as locked
 * makes UpdateOverlaySettings solve a new scale, rotation and offset that put both anchors under
 * their world points, and writes them to the overlay settings. Reset, which the constructor also
 * runs, rebuilds the transforms and anchors from the settings.
 */
using Microsoft.DirectX.Direct3D;
using SmartFrame.Basic;

using SmartFrame.Generic.ControlProxies;
using System;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Generic.Interfaces;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
	public class OverlayAdjust : BaseProxy
	{
		/// <summary>
		/// Drawable wrapper around scaleRibbonControl; it is what is added to or removed from
		/// drawables, and the hit tests and hot spots come from it.
		/// </summary>
		protected DrawableProxy scaleRibbon;
		protected ScaleRibbon scaleRibbonControl = new ScaleRibbon();
		/// <summary>
		/// Handle anchors in image pixel coordinates; because they are fixed to the image, the
		/// handles follow it across pans and zooms.
		/// </summary>
		protected Point ImageRefP1;
		protected Point ImageRefP2;
		/// <summary>
		/// Lock flags per handle: true shows the handle as Fixed, and dragging it then moves the
		/// image instead of sliding over it.
		/// </summary>
		protected bool ImageP1;
		protected bool ImageP2;
		protected Size ImageSize;
		/// <summary>
		/// Image-to-world parts, applied as scale, then rotation, then translation; a null part is
		/// skipped, which acts as identity.
		/// </summary>
		private System.Windows.Media.Transform ImageTranslation;
		private System.Windows.Media.Transform ImageRotation;
		private System.Windows.Media.Transform ImageScale;

		public override bool Visible
		{
			get
			{
				return base.Visible;
			}
			set
			{
				// The drawable and its DirectX setup are added and removed together, so the ribbon
				// is drawn only while visible.
				if (null != scaleRibbon)
				{
					if (value)
					{
						if (DX3DInitialized)
						{
							scaleRibbon.initDX3D(TMEMControl);
						}
						drawables.Add(scaleRibbon);
					}
					else
					{
						if (DX3DInitialized)
						{
							scaleRibbon.deInitDX3D(TMEMControl);
						}
						drawables.Remove(scaleRibbon);
					}
				}
				base.Visible = value;
			}
		}
		public OverlayAdjust(MDXTMEMControl master)
			: base(master)
		{
			scaleRibbon = new DrawableProxy(scaleRibbonControl);
			Reset(null);
		}
		protected override void Dispose(bool disposing)
		{
			scaleRibbonControl = null;
			base.Dispose(disposing);
		}
		public void Reset(string ImageFile)
		{
			// Handles start 256 screen pixels apart, centred on the control; on an 800×600 control
			// they sit at (272,300) and (528,300).
			scaleRibbonControl.p1.point = new Point(TMEMControl.Width / 2.0 - 128, TMEMControl.Height / 2.0);
			scaleRibbonControl.p2.point = new Point(TMEMControl.Width / 2.0 + 128, TMEMControl.Height / 2.0);
			scaleRibbonControl.isDirty = true;
			ImageP2 = ImageP1 = false;
			// -1 means no drag; HandleMouseDown starts one only while this is negative.
			movingHotSpot = -1;
			ImageSize = new Size();
			Visible = false;

			ImageTranslation = null;
			ImageRotation = null;
			ImageScale = null;

			if (!String.IsNullOrEmpty(ImageFile))
			{
				var sFN = FileUtil.GetAbsolutePath(ImageFile);
				if (File.Exists(sFN))
				{
					try
					{
						// Only the image dimensions are read; any load failure is swallowed and
						// leaves the size empty, which hides the overlay below.
						var II = TextureLoader.ImageInformationFromFile(sFN);
						ImageSize = new Size(II.Width, II.Height);
					}
					catch
					{
					}
				}

				if (ImageSize.Width < 1 || ImageSize.Height < 1)
				{
					Visible = false;
					return;
				}

				// The total rotation in degrees is the view orientation plus the stored overlay
				// orientation; UpdateOverlaySettings stores its angle minus the view part, so this
				// sum holds.
				ImageRotation = new System.Windows.Media.RotateTransform(BaseAngle.Rad2Deg(TMEMControl.CurrentViewOrientationAngle) + TMEMControl.Settings.TISF.Location.Overlay.Orientation);
				ImageTranslation = new System.Windows.Media.TranslateTransform(TMEMControl.Settings.TISF.Location.Overlay.Position.X, TMEMControl.Settings.TISF.Location.Overlay.Position.Y);

				// Scale is world units per image pixel, the inverse of ppm: ppm 20 gives 0.05, and
				// ppm at or below 0.0001 falls back to 10000 without dividing.
				var dScale = 10000.0;
				if (TMEMControl.Settings.TISF.Location.Overlay.ppm > (1 / dScale))
				{
					dScale = (1 / TMEMControl.Settings.TISF.Location.Overlay.ppm);
				}
				ImageScale = new System.Windows.Media.ScaleTransform(dScale, dScale);

				// Anchors are taken under the freshly placed handles, so the ribbon starts where
				// Reset put it.
				ImageRefP1 = WorldToImage(TMEMControl.ScreenToWorld(scaleRibbonControl.p1.point));
				ImageRefP2 = WorldToImage(TMEMControl.ScreenToWorld(scaleRibbonControl.p2.point));
				Visible = true;
			}
		}

		protected override void UpdateControls()
		{
			if (TMEMControl?.Settings?.TISF == null)
				return;

			scaleRibbonControl.p1.state = ImageP1 ? ControlPoint.States.Fixed : ControlPoint.States.Normal;
			// The screen position is recomputed from the image anchor each time; it must run
			// before a hit test so the test matches what was drawn.
			scaleRibbonControl.p1.point = TMEMControl.WorldToScreen(ImageToWorld(ImageRefP1));

			scaleRibbonControl.p2.state = ImageP2 ? ControlPoint.States.Fixed : ControlPoint.States.Normal;
			scaleRibbonControl.p2.point = TMEMControl.WorldToScreen(ImageToWorld(ImageRefP2));

			scaleRibbonControl.isDirty = true;
		}
		public override bool HandleMouseMove(MouseEventArgs e)
		{
			// Only 1 or 2 mark an active drag.
			if (0 < movingHotSpot)
			{
				var pt = new Point(e.X, e.Y);
				if (1 == movingHotSpot)
				{
					var p1 = TMEMControl.ScreenToWorld(pt);

					// Unlocked handle: only its image anchor moves and the image stays put.
					if (!ImageP1)
					{
						ImageRefP1 = WorldToImage(p1);
					}
					else
					{
						// Locked handle: the other handle's world target is its current position,
						// shifted by the same delta when it is unlocked (a pure translation); with
						// both locked, the image rotates and scales about the other handle.
						var p2 = ImageToWorld(ImageRefP2);
						if (!ImageP2)
						{
							p2 += p1 - ImageToWorld(ImageRefP1);
						}
						UpdateOverlaySettings(ImageRefP1, p1, ImageRefP2, p2);
					}
				}
				else
				{
					var p2 = TMEMControl.ScreenToWorld(pt);

					if (!ImageP2)
					{
						ImageRefP2 = WorldToImage(p2);
					}
					else
					{
						var p1 = ImageToWorld(ImageRefP1);
						if (!ImageP1)
						{
							p1 += p2 - ImageToWorld(ImageRefP2);
						}
						UpdateOverlaySettings(ImageRefP1, p1, ImageRefP2, p2);
					}
				}

				UpdateControls();
				TMEMControl.Invalidate();
				return true;
			}
			return false;
		}
		public override bool HandleMouseDown(MouseEventArgs e)
		{
			// Rejects a second press during a drag and any button other than the left.
			if ((0 <= movingHotSpot) ||
				(MouseButtons.Left != e.Button))
			{
				return false;
			}

			var pt = new Point(e.X, e.Y);
			UpdateControls();
			var nHotSpot = scaleRibbon.getHit(pt, TMEMControl);
			if (0 > nHotSpot)
			{
				return false;
			}
			else if (0 == nHotSpot)
			{
				// A hit on the ribbon body (0) picks handle 2 only when handle 1 is locked and 2
				// is not; otherwise it picks handle 1.
				nHotSpot = (ImageP1 && (!ImageP2)) ? 2 : 1;
			}

			bool bLocked;
			var ptHot = scaleRibbon.getHotSpot(nHotSpot, out bLocked, TMEMControl);
			// Either point can start a drag. A locked point moves the image, and an unlocked one slides over it.
			if (bLocked)
			{
				// Snapping the cursor onto the handle makes the first move start from its exact
				// position.
				SetCursorPos(ptHot);
				movingHotSpot = nHotSpot;
				orgPosition = ptHot;
				return true;
			}
			else
			{
				return false;
			}
		}
		public override bool HandleMouseDoubleClick(MouseEventArgs e)
		{
			if (MouseButtons.Left == e.Button)
			{
				var pt = new Point(e.X, e.Y);
				UpdateControls();
				var nHotSpot = scaleRibbon.getHit(pt, TMEMControl);
				// Misses and hits on the ribbon body (0) toggle nothing.
				if (0 >= nHotSpot)
				{
					return false;
				}

				if (1 == nHotSpot)
				{
					ImageP1 = !ImageP1;
				}
				else
				{
					ImageP2 = !ImageP2;
				}

				UpdateControls();
				TMEMControl.Invalidate();
				return true;
			}
			return false;
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="pW1"></param>
		/// <param name="pI1"></param>
		/// <param name="pW2"></param>
		/// <param name="pI2"></param>
		protected void UpdateOverlaySettings(Point pI1, Point pW1, Point pI2, Point pW2)
		{
			var dVec = pW2 - pW1;
			var dVecImg = pI2 - pI1;
			var dlen = dVec.Length;
			var dlenImg = dVecImg.Length;

			// Segments shorter than one unit would give a degenerate angle or scale, so the
			// settings stay unchanged.
			if (dlen < 1 || dlenImg < 1)
			{
				return;
			}
			// Cleared so that ImageToWorld below applies only scale and rotation when it locates
			// the image midpoint.
			ImageTranslation = null;

			// Example: an image segment 200 pixels long over a world segment 10 long stores ppm 20
			// and scale 0.05.
			TMEMControl.Settings.TISF.Location.Overlay.ppm = dlenImg / dlen;
			ImageScale = new System.Windows.Media.ScaleTransform(dlen / dlenImg, dlen / dlenImg);

			// Signed angle in degrees that turns the image vector onto the world vector.
			var nOrientation = Vector.AngleBetween(dVecImg, dVec);
			TMEMControl.Settings.TISF.Location.Overlay.Orientation = (float)(nOrientation - BaseAngle.Rad2Deg(TMEMControl.CurrentViewOrientationAngle));
			ImageRotation = new System.Windows.Media.RotateTransform(
				BaseAngle.Rad2Deg(TMEMControl.CurrentViewOrientationAngle) + TMEMControl.Settings.TISF.Location.Overlay.Orientation);

			// Matching the segment midpoints after scale and rotation fixes the offset; because
			// the transform is a similarity, both anchors then land on pW1 and pW2.
			var refImage = pI1 + (dVecImg / 2.0);
			var refWorld = pW1 + (dVec / 2.0);
			refImage = ImageToWorld(refImage);

			dVec = refWorld - refImage;
			TMEMControl.Settings.TISF.Location.Overlay.Position = new System.Drawing.PointF((float)dVec.X, (float)dVec.Y);
			ImageTranslation = new System.Windows.Media.TranslateTransform(TMEMControl.Settings.TISF.Location.Overlay.Position.X, TMEMControl.Settings.TISF.Location.Overlay.Position.Y);

			// Passes the background image settings and the updated overlay values to Synchronize.
			TMEMConfigurator.TISF.TISFSettings.Synchronize(((TargetDrawSettings)TMEMControl.Settings).BackGroundImageSettings, TMEMControl.Settings.TISF.Location.Overlay);
		}
		/// <summary>
		/// Undoes ImageToWorld by applying the inverse translation, rotation and scale in that
		/// reverse order.
		/// </summary>
		private Point WorldToImage(System.Windows.Point pos)
		{
			Point ret = new Point(pos.X, pos.Y);
			if (null != ImageTranslation)
				ret = ImageTranslation.Inverse.Transform(ret);
			if (null != ImageRotation)
				ret = ImageRotation.Inverse.Transform(ret);
			if (null != ImageScale)
				ret = ImageScale.Inverse.Transform(ret);
			return ret;
		}
		private Point ImageToWorld(System.Windows.Point pos)
		{
			Point ret = new Point(pos.X, pos.Y);
			if (null != ImageScale)
				ret = ImageScale.Transform(ret);
			if (null != ImageRotation)
				ret = ImageRotation.Transform(ret);
			if (null != ImageTranslation)
				ret = ImageTranslation.Transform(ret);
			return ret;
		}
	}
}
