/*
 * Shows a device's connection state as one Direct3D sprite placed relative to a point on the view.
 * initDX3D loads the icon textures onto the renderer's device, then draw creates the sprite on its
 * first call and stores it in the renderer under this object. Later draw calls rebuild the
 * sprite's texture, position and color only while isDirty is set. isDirty is raised by changes to
 * Wrapper, Position or Displacement, by any PropertyChanged event of the current wrapper, and by
 * Master_DPIChanged, so the sprite follows the device without being rebuilt every frame. Dispose
 * releases the textures and detaches from the wrapper's events.
 */
using Microsoft.DirectX.Direct3D;
using SmartFrame.Generic;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.Interfaces.DX3D;
using System;
using System.ComponentModel;
using System.Windows;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.AutoDetect;
using System.Windows.Media;
using EMP = SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    public class ConnectionStatusDrawable : DX3DPrimitive, IDrawable, IDrawingDrawable, IDisposable
    {
        #region Private Variables

        private static System.Drawing.Size IMAGE_SIZE = new System.Drawing.Size(32, 32);


        /// <summary>
        /// Icon textures, created in initDX3D on the renderer's Direct3D device and released in
        /// Dispose; updateConnectionDX3d assigns one of them to the sprite according to the device
        /// state.
        /// </summary>
        private Microsoft.DirectX.Direct3D.Texture textureConnected;
        private Microsoft.DirectX.Direct3D.Texture textureError;
        private Microsoft.DirectX.Direct3D.Texture textureOpen;
        private Microsoft.DirectX.Direct3D.Texture textureInitialized;
        private const int IMAGE_OFFSET_X = -45;
        private const int IMAGE_OFFSET_Y = -15;
        /// <summary>
        /// Current icon offset; it starts at the unscaled constants and is replaced by a DPI-scaled
        /// copy on each DPI change.
        /// </summary>
        private System.Windows.Point imgOffset = new System.Windows.Point(IMAGE_OFFSET_X, IMAGE_OFFSET_Y);

        /// <summary>
        /// Device whose state the icon shows; while it is null, updateConnectionDX3d leaves the
        /// sprite untouched.
        /// </summary>
        private DetectedDevice wrapper;

        private Point position;
        private Vector displacement;

        #endregion

        #region Public Properties
        public DetectedDevice Wrapper
        {
            get
            {
                return wrapper;
            }

            // Unsubscribes from the old device before storing the new one, so a device that is no
            // longer shown stops marking this icon dirty; assigning the same device again
            // unsubscribes and resubscribes it, leaving a single subscription.
            set
            {
                if (wrapper != null)
                {
                    //deregister
                    wrapper.PropertyChanged -= OnWrapperPropertyValueChanged;
                }

                wrapper = value;

                if (wrapper != null)
                {
                    //register
                    wrapper.PropertyChanged += OnWrapperPropertyValueChanged;
                }

                isDirty = true;
            }
        }

        public Point Position
        {
            get
            {
                return position;
            }

            set
            {
                // An equal value returns early, so an unchanged position does not force a sprite
                // update on the next draw.
                if (position.Equals(value))
                {
                    return;
                }

                position = value;
                isDirty = true;
            }
        }

        public Vector Displacement
        {
            get
            {
                return displacement;
            }

            set
            {
                if (displacement.Equals(value))
                {
                    return;
                }

                displacement = value;
                isDirty = true;
            }
        }

        /// <summary>
        /// Anchor point of the icon: Position shifted by Displacement, e.g. (100, 50) + (10, 0) =
        /// (110, 50).
        /// </summary>
        public Point DisplacedPosition
        {
            get
            {
                return Position + Displacement;
            }
        }

        #endregion

        public ConnectionStatusDrawable() : base()
        {
        }

        /// <summary>
        /// Copies the wrapper's state onto the sprite stored in the renderer for this object. An
        /// IsDead error flag takes precedence and shows the error texture; otherwise IsAlive
        /// chooses between the connected and open textures. Any exception is swallowed, so a failed
        /// update leaves the sprite as it was.
        /// </summary>
        private void updateConnectionDX3d(IDX3DRenderer renderer)
        {
            if (renderer == null || wrapper == null)
            {
                return;
            }

            try
            {
                // Renderers that don't implement IDpiScaling use a factor of 1.0.
                double DpiScaling = (renderer as IDpiScaling)?.DpiScalingToUnit ?? 1.0;
                System.Collections.Generic.List<IDX3DObject> objects = renderer.get(this);

                if (objects != null && objects.Count > 0)
                {
                    // Only the first stored object is used, matching the single sprite created in
                    // draw.
                    DX3DSprite oSprite = objects[0] as DX3DSprite;

                    if (oSprite != null)
                    {
                        if (wrapper.ErrorStates.HasFlag(DeviceErrorStates.IsDead))
                        {
                            oSprite.Texture = textureError;
                        }
                        else
                        {
                            oSprite.Texture = wrapper.IsAlive ? textureConnected : textureOpen;
                        }

                        // The sprite sits at DisplacedPosition plus imgOffset; with (110, 50) and
                        // the unscaled offset (-45, -15) that is (65, 35), which is then converted
                        // with the renderer's DPI factor.
                        oSprite.Position = SmartFrame.Generic.Interfaces.DX3D.Util.getVector(new Point(DisplacedPosition.X + imgOffset.X, DisplacedPosition.Y + imgOffset.Y), 0.0, DpiScaling);
                        // An inactive device keeps its texture but is drawn with the transparent
                        // color, which hides it.
                        oSprite.Color = wrapper.IsActive ? EMCONSTS.PROXY_SPRITE_COLOR_KEEPORIGINAL : EMCONSTS.PROXY_SPRITE_COLOR_TRANSPARENT_0;
                    }
                }
            }
            catch
            {

            }
        }

        #region IDrawable Members

        /// <summary>
        /// Each texture is created only if it is missing or disposed, so repeated calls reuse
        /// textures that are still live; all textures are loaded before base.initDX3D runs.
        /// </summary>
        public override void initDX3D(IDX3DRenderer renderer)
        {
            if (textureConnected == null || textureConnected.Disposed)
            {
                textureConnected = new Microsoft.DirectX.Direct3D.Texture(renderer.DX3Ddevice, EMP.Connected, Microsoft.DirectX.Direct3D.Usage.None, Microsoft.DirectX.Direct3D.Pool.Managed);
            }
            if (textureError == null || textureError.Disposed)
            {
                textureError = new Microsoft.DirectX.Direct3D.Texture(renderer.DX3Ddevice, EMP.Error, Microsoft.DirectX.Direct3D.Usage.None, Microsoft.DirectX.Direct3D.Pool.Managed);
            }
            if (textureOpen == null || textureOpen.Disposed)
            {
                textureOpen = new Microsoft.DirectX.Direct3D.Texture(renderer.DX3Ddevice, EMP.Open, Microsoft.DirectX.Direct3D.Usage.None, Microsoft.DirectX.Direct3D.Pool.Managed);
            }
            if (textureInitialized == null || textureInitialized.Disposed)
            {
                textureInitialized = new Microsoft.DirectX.Direct3D.Texture(renderer.DX3Ddevice, EMP.Open, Microsoft.DirectX.Direct3D.Usage.None, Microsoft.DirectX.Direct3D.Pool.Managed);
            }

            base.initDX3D(renderer);
        }

        public override void deInitDX3D(IDX3DRenderer renderer)
        {
            base.deInitDX3D(renderer);
        }

        /// <summary>
        /// Does nothing before initialization or without a renderer; otherwise it creates the
        /// sprite on the first call and afterwards refreshes it only while isDirty is set.
        /// </summary>
        public override void draw(IDX3DRenderer renderer)
        {

            if (!DX3DInitialized || null == renderer)
            {
                return;
            }

            // get the storage for the component
            if (renderer.hasAny(this))
            {
                // update the existing objects
                if (isDirty)
                {
                    updateConnectionDX3d(renderer);
                    isDirty = false;
                }
            }
            else
            {
                // create the appropriate drawing objects
                DX3DSprite oSprite = new DX3DSprite();

                try
                {
                    // create sprite
                    oSprite.Texture = textureError;
                    // The sprite starts with the error texture at the origin; the
                    // updateConnectionDX3d call right after replaces texture, position and color
                    // from the wrapper.
                    oSprite.Sprite = new Microsoft.DirectX.Direct3D.Sprite(renderer.DX3Ddevice);
                    oSprite.Center = new Microsoft.DirectX.Vector3(0.0f, 0.0f, 0.0f);
                    oSprite.Position = new Microsoft.DirectX.Vector3(0.0f, 0.0f, 0.0f);
                    oSprite.Color = EMCONSTS.PROXY_SPRITE_COLOR_KEEPORIGINAL;

                    // store the drawing object in the renderer
                    renderer.update(this, new System.Collections.Generic.List<IDX3DObject>() { oSprite });

                    updateConnectionDX3d(renderer);
                }
                catch
                {
                    // If building or storing the sprite fails, the sprite is removed from the
                    // renderer again.
                    renderer.remove(this, oSprite);
                }
            }
        }

        #endregion

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// Textures are released only when disposing is true and only once, guarded by
        /// disposedValue; detaching from the wrapper's PropertyChanged runs on every call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (textureConnected != null && textureConnected.Disposed == false)
                    {
                        textureConnected.Dispose();
                    }
                    if (textureError != null && textureError.Disposed == false)
                    {
                        textureError.Dispose();
                    }
                    if (textureOpen != null && textureOpen.Disposed == false)
                    {
                        textureOpen.Dispose();
                    }
                    if (textureInitialized != null && textureInitialized.Disposed == false)
                    {
                        textureInitialized.Dispose();
                    }
                }

                disposedValue = true;
            }

            if (wrapper != null)
            {
                //deregister
                wrapper.PropertyChanged -= OnWrapperPropertyValueChanged;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        #region IDrawingDrawable Members

        public void draw(DrawingContext dc)
        {
        }

        #endregion

        #region IDX3DRenderer Draw
        public void draw(System.Drawing.Graphics graphics)
        {
        }
        #endregion

        #region Private Methods

        private void OnWrapperPropertyValueChanged(object sender, PropertyChangedEventArgs e)
        {
            isDirty = true;
        }


        #endregion

        #region DPI

        /// <summary>
        /// Rescales the icon offset by the pixel factor, e.g. 1.5 turns (-45, -15) into (-67.5,
        /// -22.5), and marks the sprite for update; a null argument is ignored.
        /// </summary>
        internal void Master_DPIChanged(IDpiScaling dpiScaling)
        {
            if (dpiScaling == null)
            {
                return;
            }

            imgOffset = new System.Windows.Point(
                IMAGE_OFFSET_X * dpiScaling.DpiScalingToPixel,
                IMAGE_OFFSET_Y * dpiScaling.DpiScalingToPixel);

            isDirty = true;
        }

        #endregion
    }
}
