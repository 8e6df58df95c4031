/*
 * Draws a unit marker as two Direct3D sprites: a colored dot centered on Position, and an icon
 * chosen by UnitType placed up and left of it. TMIBDrawable's setters mark it dirty. Its draw
 * creates and registers the sprites on the first call and afterwards refreshes them only when
 * dirty. Hit testing is passed to an internal SimpleDot. The proxy keeps its TranslateTransform in
 * step with the drawable's Position and rescales the icon offset when the DPI changes.
 */
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.Interfaces.DX3D;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Drawing;
using Microsoft.DirectX.Direct3D;
using Point = System.Windows.Point;
using Brush = System.Drawing.Brush;
using Microsoft.DirectX;
using System.Drawing.Imaging;
using DX3DLine = SmartFrame.Generic.DX3D.DX3DLine;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    public class TMIBDrawable : DX3DPrimitive, IDrawable, IDrawingDrawable, IHitTest
    {
        /// <summary>
        /// These offsets are unscaled values added to Position to give the icon's top-left corner.
        /// imgOffset starts from them and is replaced with scaled values by Master_DPIChanged.
        /// </summary>
        internal const double imgOffsetX = -24.0;
        internal const double imgOffsetY = -55.0;

        internal Point imgOffset = new Point(imgOffsetX, imgOffsetY);

        #region Properties

        /// <summary>
        /// The brush is stored on the SimpleDot. Only a SolidBrush's color reaches the sprite; any
        /// other brush makes the dot DarkGray.
        /// </summary>
        public Brush Color
        {
            get
            {
                return Dot.Brush;
            }
            set
            {
                Dot.Brush = value;
                isDirty = true;
            }
        }

        private Point position;

        public Point Position
        {
            get
            {
                return this.position;
            }
            set
            {
                // Assigning an equal point leaves the drawable clean, so an unchanged position
                // does not trigger a sprite update.
                if (position.Equals(value))
                    return;

                this.position = value;
                isDirty = true;
            }
        }

        private SimpleDot Dot { get; set; }

        private ImageControl Image { get; set; }

        /// <summary>
        /// This flag is kept apart from isDirty so that the icon texture is rebuilt only when the
        /// type changes, not on every move or recolor.
        /// </summary>
        private bool IsUnitTypeDirty { get; set; }

        private UnitType unitType = UnitType.Unknown;
        public UnitType UnitType
        {
            get
            {
                return unitType;
            }
            set
            {
                if (value == unitType)
                {
                    return;
                }

                unitType = value;
                IsUnitTypeDirty = true;
                isDirty = true;
            }
        }

        #endregion

        #region Constructor

        public TMIBDrawable(Brush color, UnitType type)
        {
            Dot = new SimpleDot(7, color, new Point(0, 0));
            Image = new ImageControl(GetBitmap(type));
            Image.Position = new System.Drawing.Point(0, 0);

            // UnitType is set last. Because its backing field starts at Unknown, any other type
            // marks the drawable dirty here.
            UnitType = type;
        }

        private bool isVisible = true;
        public bool IsVisible
        {
            get
            {
                return isVisible;
            }

            set
            {
                if (isVisible == value)
                {
                    return;
                }

                isVisible = value;
                isDirty = true;
            }
        }

        #endregion

        #region Methods

        public override void draw(IDX3DRenderer renderer)
        {
            if (!DX3DInitialized || renderer == null)
                return;

            if (renderer.hasAny(this))
            {
                // Existing sprites are touched only when a setter has marked the drawable dirty.
                if (isDirty)
                {
                    updateTMIBDrawableDX3D(renderer);
                    isDirty = false;
                }
                return;
            }

            SmartFrame.Generic.DX3D.DX3DSprite dotCircle = new DX3DSprite();
            SmartFrame.Generic.DX3D.DX3DSprite icon = new DX3DSprite();
            try
            {
                dotCircle.Sprite = new Sprite(renderer.DX3Ddevice);
                dotCircle.Texture = new Texture(renderer.DX3Ddevice, Resources.WhiteDot14, Usage.None, Pool.Managed);
                dotCircle.Size = Resources.WhiteDot14.Size;
                dotCircle.Center = new Vector3(0f, 0f, 0f);
                dotCircle.Color = System.Drawing.Color.DarkGray;

                // The icon is always a third of TMIB_front's size, whatever the type, and the
                // chosen bitmap is scaled to it. For example, 150x120 becomes 50x40, using integer
                // division.
                System.Drawing.Size size = Resources.TMIB_front.Size;
                size.Width = size.Width / 3;
                size.Height = size.Height / 3;
                icon.Sprite = new Sprite(renderer.DX3Ddevice);
                icon.Texture = new Texture(renderer.DX3Ddevice, new System.Drawing.Bitmap(GetBitmap(UnitType), size), Usage.None, Pool.Managed);
                // The texture was just built from the current type, so a pending type change is
                // already applied.
                IsUnitTypeDirty = false;
                icon.Size = size;
                icon.Center = new Vector3(0f, 0f, 0f);
                icon.Color = EMCONSTS.PROXY_SPRITE_COLOR_KEEPORIGINAL;

                renderer.update(this, new List<IDX3DObject>() { dotCircle, icon });
                updateTMIBDrawableDX3D(renderer);
            }
            catch
            {
                // On failure the dot sprite is disposed and the exception is swallowed.
                dotCircle.Dispose();
                return;
            }
        }

        private void updateTMIBDrawableDX3D(IDX3DRenderer renderer)
        {
            if (renderer == null)
                return;

            List<IDX3DObject> objects = renderer.get(this);
            // At least two registered objects are required: index 0 is the dot and index 1 is the
            // icon.
            if (objects != null && objects.Count > 1)
            {
                Transform transformer = (renderer as IDpiScaling)?.ToUnit;

                SmartFrame.Generic.DX3D.DX3DSprite dotCircle = objects[0] as SmartFrame.Generic.DX3D.DX3DSprite;
                if (dotCircle != null)
                {
                    // Both offsets use the sprite's width, so the dot is centered on Position when
                    // its texture is square.
                    Point posFinal = new Point(Position.X - (dotCircle.Size.Width / 2), Position.Y - (dotCircle.Size.Width / 2));
                    if (transformer != null)
                    {
                        posFinal = transformer.Transform(posFinal);
                    }
                    dotCircle.Position = new Vector3((float)posFinal.X, (float)posFinal.Y, 0);


                    SolidBrush sBrush = Color as SolidBrush;
                    // Hidden markers keep their registered sprites and are drawn fully transparent
                    // instead of being removed.
                    if (IsVisible)
                    {
                        dotCircle.Color = sBrush != null ? sBrush.Color : System.Drawing.Color.DarkGray;
                    }
                    else
                    {
                        dotCircle.Color = EMCONSTS.PROXY_SPRITE_COLOR_TRANSPARENT_0;
                    }
                }

                SmartFrame.Generic.DX3D.DX3DSprite icon = objects[1] as SmartFrame.Generic.DX3D.DX3DSprite;
                if (icon != null)
                {
                    if (IsUnitTypeDirty)
                    {
                        // A type change rebuilds the texture from the bitmap scaled to the sprite
                        // size, so the icon stays at a third of its size.
                        icon.Texture = new Texture(renderer.DX3Ddevice, new System.Drawing.Bitmap(GetBitmap(UnitType), icon.Size), Usage.None, Pool.Managed);
                        IsUnitTypeDirty = false;
                    }

                    // For example, Position (100,200) with the unscaled offset gives (76,145)
                    // before the ToUnit transform.
                    Point posFinal = new Point(Position.X + imgOffset.X, Position.Y + imgOffset.Y);
                    if (transformer != null)
                    {
                        posFinal = transformer.Transform(posFinal);
                    }
                    icon.Position = new Vector3((float)posFinal.X, (float)posFinal.Y, 0);
                    icon.Color = IsVisible ? EMCONSTS.PROXY_SPRITE_COLOR_KEEPORIGINAL : EMCONSTS.PROXY_SPRITE_COLOR_TRANSPARENT_0;
                }
            }
        }

        public void draw(DrawingContext dc) { }

        public void draw(Graphics graphics) { }

        public int getHit(Point At, IDpiScaling dpiScaling)
        {
            return this.Dot.getHit(At, dpiScaling);
        }

        public int getNextHit(Point At, IDpiScaling dpiScaling)
        {
            return this.Dot.getNextHit(At, dpiScaling);
        }

        public double getDistanceTo(Point At, int HitCode, IDpiScaling dpiScaling)
        {
            return this.Dot.getDistanceTo(At, HitCode, dpiScaling);
        }

        public Point getHotSpot(int HitCode, out bool succeeded, IDpiScaling dpiScaling)
        {
            return this.Dot.getHotSpot(HitCode, out succeeded, dpiScaling);
        }

        private static Bitmap GetBitmap(UnitType type)
        {
            switch(type)
            {
                // The MOXA port type gets its own bitmap. Every other type, including Unknown,
                // gets TMIB_front.
                case UnitType.TCPOnCell_MOXAnPort6210:
                    return Resources.MOXA_48x48;
                case UnitType.TCPOnCell_REST:
                default:
                    return Resources.TMIB_front;
            }
        }

        #endregion
    }

    public class TMIBDrawableProxy : DrawableProxy
    {
        #region Properties

        public int Key { get; set; }

        public List<int> Connection { get; set; }

        public List<int> Sensors { get; set; }

        public Point Position
        {
            get
            {
                // The getter reads the translation, while the setter compares against the
                // drawable's own position. Both must be updated together, as the setter does, to
                // stay consistent.
                return new Point(this.Translation.X, this.Translation.Y);
            }
            set
            {
                if(this.TMIB.Position.Equals(value))
                    return;
                this.TMIB.Position = value;
                this.Translation.X = value.X;
                this.Translation.Y = value.Y;
                isDirty = true;
            }
        }

        public bool IsVisible
        {
            get
            {
                return TMIB.IsVisible;
            }
            set
            {
                TMIB.IsVisible = value;
            }
        }

        public TMIBDrawable TMIB
        {
            get
            {
                return (TMIBDrawable)this.Stub;
            }
            set
            {
                this.Stub = value;
            }
        }

        #endregion

        #region Contructors

        public TMIBDrawableProxy(Brush color, UnitType type) :this(new TMIBDrawable(color, type))
        {
        }

        public TMIBDrawableProxy(TMIBDrawable stub) : base(stub)
        {
            // The Translation must exist before Position is read or set, because both use it.
            this.Translation = new TranslateTransform();
            isDirty = true;
            Sensors = new List<int>();
            Connection = new List<int>();
            this.Key = -1;
        }

        #endregion

        internal void Master_DPIChanged(IDpiScaling dpiScaling)
        {
            // The offset is recomputed from the constants, so repeated DPI changes do not
            // compound. For example, a scale of 1.5 gives (-36, -82.5). The new offset takes
            // effect the next time the drawable updates its sprites.
            TMIB.imgOffset = new Point(TMIBDrawable.imgOffsetX * dpiScaling.DpiScalingToPixel, TMIBDrawable.imgOffsetY * dpiScaling.DpiScalingToPixel);
            isDirty = true;
        }
    }
}
