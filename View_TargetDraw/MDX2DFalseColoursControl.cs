/*
 * Renders a 2D grid of values as a false-colour image on a Direct3D device inside a WinForms
 * control. Over the image it draws axis ticks, target symbols, a value legend and a hover label.
 * SetUpRects turns either jagged uint rows or one z-slice of a 3D float array into scaled values
 * (localValues) and coloured texels. Render then stretches that texture over the client area,
 * leaving a right and bottom margin, and draws everything else on top. The pixel-to-cell mapping
 * in RenderTargets, the mouse handlers and the axis code all rest on the same state:
 * xStart/xEnd/yStart/yEnd, xEndDiff, the texture size and the CenterToZero/DisplayFlipY flags.
 * Device-bound objects are released under renderLock when the device is lost and are recreated
 * lazily. SetUpRects does nothing until a device reset has created the legend renderer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using Font = Microsoft.DirectX.Direct3D.Font;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces.DX3D;
using SmartFrame.App.Manager;
using SmartFrame.Modules.DataPro.UMRR.Helper;
using SmartFrame.Modules.View.TargetDraw.MDXControl.DXUtil;
using SmartFrame.Modules.View.TargetDraw.MDXControl;
using SmartFrame.App.Forms.Controller;

namespace SmartFrame.Modules.View.TargetDraw
{
    public class MDX2DFalseColoursControl : DirectXBase
    {
        /// <summary>
        /// Height in pixels of the bottom strip kept free of the image, where the x-axis ticks and
        /// labels go.
        /// </summary>
        private const int YFREEZONE = 20;
        /// <summary>
        /// Width in pixels of the right strip kept free of the image, holding the y-axis ticks,
        /// axis titles, legend and target-type key.
        /// </summary>
        private const int XFREEZONE = 100;

        #region private vars

        /// <summary>
        /// Created lazily in RenderRects and reused by UpdateLabel for the label background;
        /// released and nulled on device loss.
        /// </summary>
        private Sprite sprite = null;

        /// <summary>
        /// Holds one A8R8G8B8 texel per grid cell. Its level-0 width and height define the cell
        /// grid that every pixel-to-cell conversion divides by.
        /// </summary>
        private Texture texture = null;

        /// <summary>
        /// Whole-pixel cell size, computed in SetUpRects from the full client size rather than the
        /// plot area, and returned by GetRectSize.
        /// </summary>
        private float sizeRectX = 0.0f;

        private float sizeRectY = 0.0f;
        /// <summary>
        /// Direct3D fonts created on first Render and disposed on device loss; text draws axis
        /// titles, textAxis the tick labels, textToolTip the hover label and the type key.
        /// </summary>
        private Font text = null;
        private Font textAxis = null;
        private Font textToolTip = null;

        /// <summary>
        /// Builds and draws the value legend. It is created on device reset, and while it is null
        /// SetUpRects and legend drawing do nothing.
        /// </summary>
        private LegendRendering legendRendering = null;

        /// <summary>
        /// Stored by SetupLegendRendering even when no renderer exists yet. SetUpRects reads scale,
        /// limits and colours from it, so it must be assigned before SetUpRects reaches them.
        /// </summary>
        private SmartFrame.App.Settings.Module.View.ValueLegendSettings legendSettings;

        /// <summary>
        /// Half the row length from the last SetUpRects pass with CenterToZero on; SetXAxisScale
        /// subtracts it from tick labels.
        /// </summary>
        private int xHalfWidthForCenterToZero;
        /// <summary>
        /// Scaled cell values in display row order (row 0 is the top of the image), sized [height,
        /// width] of the visible window; read back by the mouse handlers and the label.
        /// </summary>
        private float[,] localValues = null;
        private int xStart;
        private int xEnd;
        /// <summary>
        /// Source row length minus xEnd. Because width is xEnd - xStart + 1, the recurring
        /// expression (localValues.GetLength(1) + xStart + xEndDiff - 1) equals the full source row
        /// length; for a 256-bin row, halving it gives 128.
        /// </summary>
        private int xEndDiff;
        private int yStart;
        private int yEnd;

        /// <summary>
        /// Last mouse position and the cell under it, stored by MouseMove for UpdateLabel to draw
        /// during the next Render.
        /// </summary>
        private int actMouseX;
        private int actMouseY;
        private int actIndexX;
        private int actIndexY;
        private string actTTText = null;

        /// <summary>
        /// Set on mouse move and cleared on mouse leave; UpdateLabel draws nothing while it is
        /// false.
        /// </summary>
        private bool boDrawLabel = false;
        /// <summary>
        /// White 110 x 40 background for the hover label, built once and turned into a fresh
        /// texture on every label draw.
        /// </summary>
        private Bitmap bitmap = null;

        /// <summary>
        /// Shared by target and axis drawing; each of them creates a new Line, ends it and disposes
        /// it within its own call.
        /// </summary>
        private Line line = null;

        /// <summary>
        /// lastList is a copy of the targets handed to the last RenderTargets pass and is
        /// hit-tested by GetTooltipTargetText; tList is the caller's list reference as given to
        /// SetTargetList.
        /// </summary>
        private List<Target> lastList = new List<Target>(), tList = null;

        /// <summary>
        /// Filled by the legend renderer. RenderLegends rebuilds both lists when either one is
        /// empty, which is the state device loss leaves them in.
        /// </summary>
        private List<LegendSprite> legendSprites = new List<LegendSprite>();
        private List<LegendText> legendTexts = new List<LegendText>();

        /// <summary>
        /// Null when the parent form is not an MDX2DFalseColoursForm, so every reader below has to
        /// tolerate a missing value.
        /// </summary>
        private SmartFrame.App.Settings.Module.View.MDX2DFalseColoursFormSettings Settings
        {
            get
            {
                return (ParentForm as MDX2DFalseColoursForm)?.Settings;
            }
        }

        private Dictionary<Target.Types, TargetSymbol.Settings> SymbolSettings
        {
            get
            {
                return Settings?.TargetsSymbolSettings;
            }
        }
        /// <summary>
        /// Returns the configured symbol for the type, or a new default Settings when there is no
        /// settings object or no entry for that type.
        /// </summary>
        private TargetSymbol.Settings getDefSymbol(Target.Types type)
        {
            if (!(SymbolSettings?.ContainsKey(type) ?? false)) 
            { 
            return new TargetSymbol.Settings(); 
            }
            return SymbolSettings[type];
        }

        #endregion private vars

        #region public vars

        /// <summary>
        /// When false, RenderRects switches the sampler to point filtering so every cell shows as a
        /// hard-edged block when stretched; when true, the sampler states are left as the device
        /// has them.
        /// </summary>
        public bool InterpolatePoints { get; set; }

        /// <summary>
        /// Rotates each row by half its length so the source's middle bin sits at the left and
        /// source bin 0 lands mid-image. With a 256-bin row and xStart 0, display column 0 shows
        /// bin 128 and column 128 shows bin 0.
        /// </summary>
        public bool CenterToZero { get; set; }

        /// <summary>
        /// Stores rows bottom-up, so the first visible source row appears at the bottom of the
        /// image. Target positions, tooltips and y-axis labels mirror to match.
        /// </summary>
        public bool DisplayFlipY { get; set; }

        #endregion public vars

        /// <summary>
        /// Index 0 is the x-axis title and index 1 the y-axis title; both are set by
        /// SetAxisProperties.
        /// </summary>
        private string[] axisText = new string[] { "", "" };
        private string plotType = "";

        /// <summary>
        /// Reused end points for each tick mark.
        /// </summary>
        private Vector2 Point1 = new Vector2();
        private Vector2 Point2 = new Vector2();

        /// <summary>
        /// Stored and returned through the resolution accessors only; nothing in the drawing reads
        /// them.
        /// </summary>
        private float yResolution = 1.0f;
        private float xResolution = 1.0f;

        public MDX2DFalseColoursControl()
            : base()
        {
            InitializeComponent();
            // Installs identity scaling (start 0, delta 1) so tooltips show raw indices until a
            // caller overrides them.
            SetToolTipDefaultValues();
        }

        /// <summary>
        /// After base closing, runs the device-lost handler to free textures, sprite, fonts and
        /// legend objects.
        /// </summary>
        public void OnClosing()
        {
            base.OnClosing();
            device_DeviceLost(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs under renderLock, the same lock as the lost handler. The legend renderer is created
        /// here only once the base is Initialized and a device exists, and an existing one is told
        /// to reset.
        /// </summary>
        protected override void device_DeviceReset(object sender, EventArgs e)
        {
            lock (renderLock)
            {
                base.device_DeviceReset(sender, e);

                if (legendRendering == null && Initialized && device != null)
                {
                    legendRendering = LegendRendering.Create(device, this);
                }

                legendRendering?.OnDeviceReset();
            }
        }

        /// <summary>
        /// Lets the legend renderer react to the new DPI, then rebuilds the legend and repaints.
        /// This dereferences Settings, so the parent must be an MDX2DFalseColoursForm.
        /// </summary>
        protected override void device_DPiChanged(Object sender, EventArgs e)
        {
            base.device_DPiChanged(sender, e);
            legendRendering?.OnDPIChanged();
            SetupLegendRendering(this.Settings.LegendSettings, true);
        }

        /// <summary>
        /// Every device-bound object is disposed if still alive and then nulled, so the lazy checks
        /// in Render, RenderRects and SetUpRects recreate it. A null texture makes drawing skip the
        /// image, targets and axes until SetUpRects runs again.
        /// </summary>
        protected override void device_DeviceLost(object sender, EventArgs e)
        {
            lock (renderLock)
            {
                base.device_DeviceLost(sender, e);

                if (legendRendering != null)
                {
                    legendRendering.OnDeviceLost();
                    legendRendering = null;
                }

                // Sprite textures are owned here and must be disposed before the list is cleared;
                // the empty list is what makes RenderLegends rebuild it.
                for (int i = 0; i < legendSprites.Count; i++)
                {
                    if (legendSprites[i].Texture != null && !legendSprites[i].Texture.Disposed)
                    {
                        legendSprites[i].Texture.Dispose();
                    }
                }
                legendSprites.Clear();

                if (texture != null && !texture.Disposed)
                {
                    texture.Dispose();
                }
                texture = null;

                if (sprite != null && !sprite.Disposed)
                {
                    sprite.OnLostDevice();
                    sprite.Dispose();
                }
                sprite = null;

                if (text != null && !text.Disposed)
                {
                    text.Dispose();
                }
                text = null;

                if (textAxis != null && !textAxis.Disposed)
                {
                    textAxis.Dispose();
                }
                textAxis = null;

                if(textToolTip != null && !textToolTip.Disposed)
                {
                        textToolTip.Dispose();
                }
                textToolTip = null;

            }
        }

        /// <summary>
        /// Releases device resources through the lost handler before disposing the device itself,
        /// so nothing device-bound outlives it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                device_DeviceLost(this, new EventArgs());

                if (device != null && !device.Disposed)
                {
                    device.Dispose();
                }
                device = null;
            }

            base.Dispose(disposing);
        }

        #region user-defined functions

        /// <summary>
        /// The image is drawn first, then axes, targets, legend and titles on top of it, and the
        /// hover label last so it covers everything. InitializeGraphics may leave the device null,
        /// and in that case nothing is drawn.
        /// </summary>
        protected override void Render()
        {
            if (device == null)
            {
                InitializeGraphics();
            }

            if (device == null)
            {
                return;
            }

            // Fonts depend on the device and are nulled on device loss, so each one is rebuilt on
            // the first Render after that.
            if (text == null)
            {
                System.Drawing.Font pFont = new System.Drawing.Font("Arial", 10, System.Drawing.FontStyle.Bold);
                text = new Font(device, pFont);
            }

            if (textAxis == null)
            {
                System.Drawing.Font pFont = new System.Drawing.Font("Arial", 8);
                textAxis = new Font(device, pFont);
            }

            
            if (textToolTip == null)
            {
                System.Drawing.Font pFont = new System.Drawing.Font("Arial", 8);
                textToolTip = new Font(device, pFont);
            }
            

            RenderRects();

            SetXAxisScale(xStart, xEnd);
            SetYAxisScale(yStart, yEnd);

            RenderTargets();

            RenderLegends();

            UpdateAxisText();

            UpdateLabel();
        }

        /// <summary>
        /// Cell size in pixels is the plot area divided by the texture size. For an 800-pixel plot
        /// width and a 200-column texture, deltaX is 4, so BinPos 10 with xStart 0 is centred at
        /// 10*4+2 = 42. The pass needs texture, because the cell size comes from it.
        /// </summary>
        private void RenderTargets()
        {
            if (tList != null && texture != null)
            {
                line = new Line(device);
                SurfaceDescription desc = texture.GetLevelDescription(0);
                float deltaX = (float)(ClientRectangle.Width - XFREEZONE) / (float)desc.Width;
                float deltaY = (float)(ClientRectangle.Height - YFREEZONE) / (float)desc.Height;

                line.Begin();
                foreach (Target target in tList)
                {

                    float yPos = 0.0f;
                    // Mirrors the cell centre inside the plot height so targets line up with rows
                    // stored bottom-up.
                    if (DisplayFlipY)
                    {
                        yPos = ClientRectangle.Height - YFREEZONE - ((target.RangeGate - yStart) * deltaY + (deltaY / 2));
                    }
                    else
                    {
                        yPos = (target.RangeGate - yStart) * deltaY + (deltaY / 2);
                    }
                    float xPos = 0.0f;
                    // The inner expression is the source row length, so bins at or past its half
                    // are moved down by a whole row length and then shifted up by half. With 256
                    // bins and xStart 0, BinPos 200 gives -56, then 72, the column where
                    // SetUpRects put bin 200; BinPos 10 gives column 138.
                    if (CenterToZero)
                    {
                        int tmpPos = target.BinPos;
                        if (tmpPos >= (localValues.GetLength(1) + xStart + xEndDiff - 1) / 2)
                        {
                            tmpPos -= (localValues.GetLength(1) + xStart + xEndDiff - 1);
                        }
                        xPos = (tmpPos - xStart + (localValues.GetLength(1) + xStart + xEndDiff - 1) / 2) * deltaX + (deltaX / 2);
                    }
                    else
                    {
                        xPos = (target.BinPos - xStart) * deltaX + (deltaX / 2);
                    }
                    // Only centres strictly inside the plot area are drawn, so no symbol spills
                    // into the axis margins.
                    if (xPos < ClientRectangle.Width - XFREEZONE && xPos > 0)
                    {
                        if (yPos < ClientRectangle.Height - YFREEZONE && yPos > 0)
                        {
                            TargetSymbol.Settings symbol = null;
                            double rotation = 0;
                            double scaleY = 1;

                            // Plot targets carry their own symbol, rotation and vertical extent;
                            // other targets fall back to the per-type default with no rotation.
                            if (target is PlotTarget pTarget)
                            {
                                symbol = pTarget.Settings;
                                rotation = pTarget.Angle;
                                scaleY = pTarget.ExtentYFactor;
                            }
                            if (symbol == null)
                            {
                                symbol = getDefSymbol(target.Type);
                            }
                            TargetSymbol.Draw(line, new Vector2(xPos, yPos), symbol, rotation, scaleY);
                        }
                    }
                }

                // Draws a key of the active target types in the right margin. It starts below the
                // legend texts, with 15 pixels between entries and the name 10 pixels right of
                // each symbol.
                if (Settings?.getActiveTypes() is List<Target.Types> activeTypes)
                {
                    Vector2 vector = new Vector2(ClientRectangle.Width - 90, YFREEZONE + legendTexts.Count * YFREEZONE + 40);
                    System.Drawing.Point point = new System.Drawing.Point((int)vector.X + 10, (int)vector.Y - 5);
                    foreach (Target.Types key in activeTypes)
                    {
                        TargetSymbol.Draw(line, vector, getDefSymbol(key));
                        textToolTip.DrawText(null, Target.getName(key), point, System.Drawing.Color.Black);
                        vector.Y += 15;
                        point.Y += 15;
                    }

                }
                // The line is ended and disposed within this pass. The drawn list is then copied,
                // so hit-testing uses exactly what was last drawn even if the caller later changes
                // its list.
                line.End();

                if (line != null && !line.Disposed)
                {
                    line.Dispose();
                }

                lastList.Clear();
                lastList.AddRange(tList);
            }
        }

        private static void DrawStar(Line line, float xPos, float yPos, System.Drawing.Color color)
        {
            TargetSymbol.Star(line, new Vector2(xPos, yPos), 6, color);
        }

        /// <summary>
        /// Convenience overload that always requests a repaint.
        /// </summary>
        public void SetupLegendRendering(App.Settings.Module.View.ValueLegendSettings legendSettings)
        {
            SetupLegendRendering(legendSettings, true);
        }

        /// <summary>
        /// The settings are kept even when the renderer is missing, so the legend can be built once
        /// it exists. BeginSetup is called before the sprite and text lists are refilled.
        /// </summary>
        public void SetupLegendRendering(SmartFrame.App.Settings.Module.View.ValueLegendSettings legendSettings, bool invalidate)
        {
            this.legendSettings = legendSettings;

            if (legendRendering == null)
            {
                return;
            }
            legendRendering.BeginSetup();

            

            legendRendering.SetupLegendRendering(legendSettings, legendSprites, legendTexts, "Spec", "Value");

            

            if (invalidate)
            {
                Invalidate();
            }
        }
        /// <summary>
        /// An empty sprite or text list means device-bound legend parts were lost. They are rebuilt
        /// here with invalidate false, so rendering does not queue yet another repaint.
        /// </summary>
        protected void RenderLegends()
        {
            if (legendRendering == null)
            {
                return;
            }

            if (legendSprites.Count == 0 || legendTexts.Count == 0) //we have to recreate the sprites and texts
            {
                SetupLegendRendering(legendSettings, false);
            }

            legendRendering.RenderLegend(legendSprites, legendTexts);
        }

        /// <summary>
        /// Stretches the whole texture from the origin into the client area minus both margins.
        /// Does nothing until SetUpRects has created a texture.
        /// </summary>
        private void RenderRects()
        {
            if (texture == null)
            {
                return;
            }

            if (sprite == null)
            {
                sprite = new Sprite(device);
            }

            sprite.Begin(SpriteFlags.None);

            if (!InterpolatePoints)
            {

                device.SamplerState[0].MagFilter = TextureFilter.Point;
                device.SamplerState[0].MinFilter = TextureFilter.Point;
                device.SamplerState[0].MipFilter = TextureFilter.Point;

            }

            SurfaceDescription desc = texture.GetLevelDescription(0);
            sprite.Draw2D(texture, new System.Drawing.Rectangle(0, 0, desc.Width, desc.Height), new SizeF(ClientRectangle.Width - XFREEZONE, ClientRectangle.Height - YFREEZONE), new System.Drawing.Point(), 0.0f, new System.Drawing.Point(0, 0), System.Drawing.Color.Transparent);

            sprite.End();
        }

        /// <summary>
        /// Rows come from values[row][col] when values is given; otherwise they come from
        /// data[z,row,col]. XStart..XEnd and YStart..YEnd are inclusive source indices. The pass
        /// scales every visible cell, stores it in localValues, updates the legend texts and
        /// colours the texture through the legend's colour map.
        /// </summary>
        public void SetUpRects(int XStart, int XEnd, int YStart, int YEnd, List<List<uint>> values, int z, float[, ,] data, bool autoScaleLowLimit, bool autoScaleHighLimit)
        {
            if (device == null || legendRendering == null)
            {
                return;
            }

            try
            {
                xStart = XStart;
                yStart = YStart;
                yEnd = YEnd;
                xEnd = XEnd;
                // Inclusive bounds, so XStart 0 and XEnd 99 give 100 columns; empty or inverted
                // ranges stop here after the bounds have been stored.
                int width = XEnd - XStart + 1;
                int height = YEnd - YStart + 1;
                if (width <= 0 || height <= 0)
                {
                    return;
                }

                // The texture is rebuilt whenever the visible window size changes, because one
                // texel stands for one cell.
                if (texture == null || texture.Disposed)
                {
                    texture = new Texture(device, width, height, 1, Usage.None, Format.A8R8G8B8, Pool.Managed);
                }
                SurfaceDescription desc = texture.GetLevelDescription(0);
                if (desc.Height != height || desc.Width != width)
                {
                    texture.Dispose();
                    texture = new Texture(device, width, height, 1, Usage.None, Format.A8R8G8B8, Pool.Managed);
                }

                if (localValues == null || localValues.GetLength(0) != height || localValues.GetLength(1) != width)
                {
                    localValues = new float[height, width];
                }

                // xEndDiff comes from the first row of values, or from the x length of data; the
                // bounds of data are also kept for the range check below.
                int xLength = 0, yLength = 0, zLength = 0;
                if (values != null)
                {
                    xEndDiff = values[0].Count - XEnd;
                }
                else if (data != null)
                {
                    xLength = data.GetLength(2);
                    yLength = data.GetLength(1);
                    zLength = data.GetLength(0);
                    xEndDiff =  xLength - XEnd;
                }

                // Start at the opposite extremes so the first value seen replaces them. When
                // auto-scaling is off they stay at these extremes and are still handed to the
                // legend.
                float minVal = float.MaxValue;
                float maxVal = float.MinValue;
                float val = 0;

                // Needs legendSettings to be set, since all scaling and colour inputs are read
                // from it.
                bool boIsLogScale = legendSettings.LogScale;
                float factor = legendSettings.LogFactor;
                float minLogVal = legendSettings.LogMinValue;
                float lowLimit = legendSettings.LowLimit;
                float highLimit = legendSettings.HighLimit;
                Color lowColor = legendSettings.ColorLowLimit;
                Color midColor = legendSettings.ColorMidValue;
                Color highColor = legendSettings.ColorHighLimit;
                byte alpha = legendSettings.AlphaValue;
                HelperMethods.ColorMaps colorMap = legendSettings.ColorMap;

                // Stops before the texture is locked when the colour map can't be prepared or the
                // limits are inverted.
                if (HelperMethods.Instance.CheckAndInitializeColorMap(colorMap) == false || highLimit < lowLimit)
                {
                    return;
                }
                int x = 0, r = 0;

                // Both branches give yStart + y, because height is yEnd - yStart + 1. The flip
                // happens only where the value is stored below.
                for (int y = 0; y < height; y++)
                {
                    if (DisplayFlipY)
                    {
                        r = yEnd - (height - 1 - y);
                    }
                    else
                    {
                        r = yStart + y;
                    }
                    for (x = 0; x < width; x++)
                    {
                        int xVal = xStart + x;
                        // Rotates the column by half the current row length. With a 256-bin row,
                        // display column 0 reads bin 128 and column 130 reads bin 2.
                        if (CenterToZero)
                        {
                            xHalfWidthForCenterToZero = 0;
                            if (values != null)
                            {
                                xHalfWidthForCenterToZero = values[r].Count / 2;
                            }
                            else if (data != null)
                            {
                                xHalfWidthForCenterToZero = data.GetLength(2) / 2;
                            }
                            if (xVal < xHalfWidthForCenterToZero)
                            {
                                xVal += xHalfWidthForCenterToZero;
                            }
                            else
                            {
                                xVal -= xHalfWidthForCenterToZero;
                            }
                        }

                        if (values != null)
                        {
                            // Log scale stores factor * log10(value). Factor 10 and value 1000
                            // give 30. Zero cannot go through the logarithm, so it maps to
                            // LogMinValue.
                            if (boIsLogScale)
                            {
                                if (values[r][xVal] <= 0)
                                {
                                    val = minLogVal;
                                }
                                else
                                {
                                    val = factor * (float)Math.Log10(values[r][xVal]);
                                }
                            }
                            else
                            {
                                val = values[r][xVal];
                            }
                        }
                        else if (data != null)
                        {
                            // Reads from the 3D array only when z, row and column are all inside
                            // its bounds.
                            if (z >= 0 && z < zLength &&
                                r >= 0 && r < yLength &&
                                xVal < xLength && xVal >= 0)
                            {
                                if (boIsLogScale)
                                {
                                    if (data[z, r, xVal] <= 0)
                                    {
                                        val = minLogVal;
                                    }
                                    else
                                    {
                                        val = factor * (float)Math.Log10(data[z, r, xVal]);
                                    }
                                }
                                else
                                {
                                    val = data[z, r, xVal];
                                }
                            }
                        }

                        // A flipped display stores the first source row at the bottom row of
                        // localValues, matching the texture row it colours.
                        localValues[DisplayFlipY ? height - 1 - y : y, x] = val;

                        // Extremes are tracked only for the limits being auto-scaled.
                        if (autoScaleHighLimit && val > maxVal)
                        {
                            maxVal = val;
                        }
                        if (autoScaleLowLimit && val < minVal)
                        {
                            minVal = val;
                        }

                    }
                }
                //update legend
                legendRendering.UpdateLegendTexts(legendTexts, legendSettings, minVal, maxVal, 2);


                // Auto-scaled limits replace the configured ones for this colouring pass only;
                // legendSettings itself is not changed.
                if (autoScaleLowLimit)
                {
                    lowLimit = minVal;
                }
                if (autoScaleHighLimit)
                {
                    highLimit = maxVal;
                }

                // The level-0 surface is mapped as [height, width] ints, one ARGB int per A8R8G8B8
                // texel. Errors inside are logged, and the unlock below runs whether or not
                // colouring succeeded.
                int[,] cs = (int[,])texture.LockRectangle(typeof(int), 0, LockFlags.None, new int[] { height, width });
                try
                {
                    int dummyColor = System.Drawing.Color.Gray.ToArgb();
                    int actColor = dummyColor;
                    for (r = 0; r < height; r++)
                    {
                        for (x = 0; x < width; x++)
                        {

                            if (values != null || data != null)
                            {
                                // The colour is picked from the map by the value's position
                                // between the limits, with the legend's alpha applied. When
                                // neither source was given, the cell is grey.
                                actColor = HelperMethods.Instance.GetColorOfMap(colorMap, localValues[r, x], lowLimit, highLimit, alpha).ToArgb();
                            }
                            else
                            {
                                actColor = dummyColor;
                            }

                            cs[r, x] = actColor;
                        }
                    }
                }
                catch (Exception e)
                {
                    ErrorManager.Instance.HandleException(e, SwitchLevel.Verbose);
                }
                texture.UnlockRectangle(0);

                // Integer division of the full client size: an 800-pixel width over 300 columns
                // gives 2, not 2.67.
                sizeRectX = ((ClientRectangle.Width - 0) / (width));
                sizeRectY = ((ClientRectangle.Height - 0) / (height));

            }
            catch (Exception e)
            {
                ErrorManager.Instance.HandleException(e, SwitchLevel.Verbose);
            }
        }

        public void GetRectSize(out System.Drawing.Size size)
        {
            size = new System.Drawing.Size((int)sizeRectX, (int)sizeRectY);
        }

        #endregion user-defined functions

        #region overrides

        /// <summary>
        /// Rebuilds and repaints the legend for the new size, but only when the client area is
        /// non-empty.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (ClientRectangle.Height > 0 && ClientRectangle.Width > 0)
            {
                SetupLegendRendering(legendSettings);
            }
        }

        #endregion overrides

        /// <summary>
        /// Converts the cursor to a cell index by rounding (pixel - half cell) / cell; with 4-pixel
        /// cells, x 42 gives cell 10. The flag is set first, so the label keeps drawing at the last
        /// valid cell when the cursor is outside the grid.
        /// </summary>
        private void MDX2DFalseColoursControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (texture == null || localValues == null)
            {
                return;
            }

            boDrawLabel = true;

            SurfaceDescription desc = texture.GetLevelDescription(0);
            float deltaX = (float)(ClientRectangle.Width - XFREEZONE) / (float)desc.Width;
            float deltaY = (float)(ClientRectangle.Height - YFREEZONE) / (float)desc.Height;

            int xIndex = (int)Math.Round(((e.X - deltaX / 2) / deltaX));
            int yIndex = (int)Math.Round(((e.Y - deltaY / 2) / deltaY));
            if (yIndex < 0 || xIndex < 0 || localValues.GetLength(0) <= yIndex || localValues.GetLength(1) <= xIndex)
            {
                return;
            }

            actIndexY = yIndex;
            actIndexX = xIndex;

            float val = localValues[yIndex, xIndex];

            // Turns the visible column into a source bin. With CenterToZero the half row length is
            // subtracted, so the tooltip shows a signed offset: cell 10 of a 256-bin row gives
            // -118.
            xIndex = xStart + xIndex;
            if (CenterToZero)
            {
                xIndex -= (localValues.GetLength(1) + xStart + xEndDiff - 1) / 2;
            }

            // With DisplayFlipY the row is recomputed from the mirrored pixel position, so the
            // tooltip counts from the bottom.
            int viewYIndex = DisplayFlipY ? (int)Math.Round((ClientRectangle.Height - YFREEZONE - (e.Y + deltaY / 2)) / deltaY) : yIndex;
            // The tooltip is updated only while the controller is neither monitoring nor
            // replaying.
            if (!SmartFrame.App.Forms.Controller.Controller.Instance.Monitoring
             && !SmartFrame.App.Forms.Controller.Controller.Instance.Replaying)
            {
                // Holding the left button asks for target text first; cell text is used when the
                // handler is missing or returns nothing.
                string newToolTipText = e.Button == MouseButtons.Left ? GetTooltipTargetText(e.X, e.Y, deltaX, deltaY) : string.Empty;

                if (string.IsNullOrEmpty(newToolTipText))
                {
                    {
                        string valDesc = "Value" + (legendSettings.LogScale ? " [dB]: " : ": ");
                        newToolTipText = GetTooltipText(yStart, viewYIndex, xIndex, valDesc + val.ToString());
                    }
                }

                // The tooltip is set only when its text changes, so repeated moves within the same
                // cell leave it alone.
                if (actTTText == null || !actTTText.Equals(newToolTipText))
                {
                    toolTip1.SetToolTip(this, newToolTipText);
                    actTTText = newToolTipText;
                }
                
            }

            actMouseX = e.X;
            actMouseY = e.Y;
        }

        /// <summary>
        /// Stops the hover label and clears the tooltip.
        /// </summary>
        private void MDX2DFalseColoursControl_MouseLeave(object sender, EventArgs e)
        {
            boDrawLabel = false;

            string newToolTipText = "";
            toolTip1.SetToolTip(this, newToolTipText);
        }

        /// <summary>
        /// Draws the hover text from the last MouseMove position. It returns quietly when there is
        /// nothing to show, the stored cell no longer fits the grid, or the cursor is in a margin.
        /// </summary>
        private void UpdateLabel()
        {
            if (!boDrawLabel)
            {
                return;
            }

            if (texture == null || localValues == null)
            {
                return;
            }
            if (localValues.GetLength(0) <= actIndexY || localValues.GetLength(1) <= actIndexX)
            {
                return;
            }

            if (ClientRectangle.Height - (YFREEZONE + 1) <= actMouseY || ClientRectangle.Width - XFREEZONE - 1 <= actMouseX)
            {
                return;
            }

            string valueType = "Value" + (legendSettings.LogScale ? " [dB]: " : ": ");
            float val = localValues[actIndexY, actIndexX];

            int tXPos = 0, tYPos = 0;
            int xIndex = xStart + actIndexX;
            if (CenterToZero)
            {
                xIndex -= (localValues.GetLength(1) + xStart + xEndDiff - 1) / 2;
            }

            // Converts the stored row into a bottom-up index when flipped, so the label counts
            // rows the same way as the flipped axis.
            int viewYIndex = DisplayFlipY ? localValues.GetLength(0) - 1 - actIndexY : actIndexY;
            string tooltip = GetTooltipText(yStart, viewYIndex, xIndex, valueType + val.ToString());

            // The label normally sits YFREEZONE pixels below the cursor. Near the bottom it moves
            // 30 pixels above; near the right edge it moves XFREEZONE pixels left. A cursor
            // exactly on a threshold takes the last branch.
            if (actMouseY < ClientRectangle.Height - YFREEZONE - 30 && actMouseX < ClientRectangle.Width - XFREEZONE - 50)
            {
                tXPos = actMouseX;
                tYPos = actMouseY + YFREEZONE;
            }
            else if (actMouseY > ClientRectangle.Height - YFREEZONE - 30 && actMouseX < ClientRectangle.Width - XFREEZONE - 50)
            {
                tXPos = actMouseX;
                tYPos = actMouseY - 30;
            }
            else if (actMouseY < ClientRectangle.Height - YFREEZONE - 30 && actMouseX > ClientRectangle.Width - XFREEZONE - 50)
            {
                tXPos = actMouseX - XFREEZONE;
                tYPos = actMouseY;
            }
            else
            {
                tXPos = actMouseX - XFREEZONE;
                tYPos = actMouseY - 30;
            }

            if (bitmap == null)
            {
                bitmap = new Bitmap(110, 40);
                for (int x = 0; x < bitmap.Width; x++)
                {
                    for (int y = 0; y < bitmap.Height; y++)
                    {
                        bitmap.SetPixel(x, y, System.Drawing.Color.White);
                    }
                }
            }
            // A texture is made from the white bitmap on every draw and disposed after the text is
            // drawn.
            Texture texBol = new Texture(device, bitmap, Usage.None, Pool.Managed);
            sprite.Begin(SpriteFlags.None);
            sprite.Draw2D(texBol, new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), new SizeF(bitmap.Width, bitmap.Height), new System.Drawing.Point(), 0, new System.Drawing.Point(tXPos, tYPos), System.Drawing.Color.Transparent);
            sprite.End();

            textToolTip.DrawText(null, tooltip, new System.Drawing.Point(tXPos, tYPos), System.Drawing.Color.Black);

            if (texBol != null && !texBol.Disposed)
            {
                texBol.Dispose();
            }
        }

        /// <summary>
        /// Receives a pointer pseudo-target (type -1) first, then the drawn targets under the
        /// cursor, plus half the row length when CenterToZero is on, otherwise 0.
        /// </summary>
        public delegate string TooltipTargetTextEventHandler(object sender, List<Target> targets, int CenterBase);
        public event TooltipTargetTextEventHandler TooltipTargetTextEvent;

        /// <summary>
        /// Receives x and y already converted with the start/delta properties and truncated to int,
        /// plus the preformatted value text.
        /// </summary>
        public delegate string TooltipTextEventHandler(object sender, int x, int y, string strValue);
        public event TooltipTextEventHandler TooltipTextEvent;

        /// <summary>
        /// Prefixes and linear scaling used for the default tooltip; a displayed coordinate is
        /// start + delta * index.
        /// </summary>
        public string ToolTipTextYValue { get; set; }

        public string ToolTipTextXValue { get; set; }

        public float YStartValue { get; set; }

        public float YDeltaValue { get; set; }

        public float XStartValue { get; set; }

        public float XDeltaValue { get; set; }

        private void SetToolTipDefaultValues()
        {
            ToolTipTextYValue = "RangeGate: ";
            ToolTipTextXValue = "Bin: ";
            YStartValue = 0;
            YDeltaValue = 1;
            XStartValue = 0;
            XDeltaValue = 1;
        }

        /// <summary>
        /// Returns empty when nobody handles target text. Otherwise it builds a target at the
        /// cursor and adds every last-drawn target whose symbol box contains the cursor.
        /// </summary>
        private string GetTooltipTargetText(int mX, int mY, float xStepWidth, float yStepWidth)
        {
            if (TooltipTargetTextEvent == null)
            {
                return string.Empty;
            }

            List<Target> targets = new List<Target>();

            // Equals half the source row length, the same base that RenderTargets and SetUpRects
            // use for CenterToZero.
            int centerBase = (localValues.GetLength(1) + xStart + xEndDiff - 1) / 2;
            Target pointerTarget = new Target() { Type = (Target.Types)(-1) };
            // Steps of 0.01 pixels or less are skipped, which avoids dividing by a zero-sized
            // cell.
            if (0.01 < yStepWidth)
            {
                float yView = DisplayFlipY ? ClientRectangle.Height - YFREEZONE - mY : mY;
                pointerTarget.RangeGate = yStart + (int)Math.Round(((yView - yStepWidth / 2.0f) / yStepWidth));
            }
            if (0.01 < xStepWidth)
            {
                // Undoes the centring rotation. With 256 bins, cell 138 gives bin 10, while cell
                // 72 gives -56, which wraps to 200. A result of exactly 0 also wraps, to 256.
                if (CenterToZero)
                {
                    float pos = xStart + (int)Math.Round(((mX - xStepWidth / 2.0f) / xStepWidth) - centerBase);
                    if(pos <= 0)
                    {
                        pos += 2 * centerBase;
                    }
                    pointerTarget.BinPos = (int)pos;
                }
                else
                {
                    pointerTarget.BinPos = xStart + (int)Math.Round(((mX - xStepWidth / 2.0f) / xStepWidth));
                }
            }

            targets.Add(pointerTarget);

            foreach (Target t in lastList)
            {
                float yPos = (t.RangeGate - yStart) * yStepWidth + yStepWidth / 2;
                if (DisplayFlipY)
                {
                    yPos = ClientRectangle.Height - YFREEZONE - yPos;
                }
                float xPos = 0.0f;
                if (CenterToZero)
                {
                    int tmpPos = t.BinPos;
                    // Uses the same rotation as RenderTargets, so hit-testing compares against the
                    // same pixel centres that were drawn.
                    if (tmpPos >= centerBase)
                    {
                        tmpPos -= 2 * centerBase;
                    }
                    xPos = (tmpPos - xStart + centerBase) * xStepWidth + xStepWidth / 2;
                }
                else
                {
                    xPos = (t.BinPos - xStart) * xStepWidth + xStepWidth / 2;
                }

                // The symbol size is a half-width for the hit box; a type with no configured
                // symbol uses the default Settings.
                int size = getDefSymbol(t.Type)?.size ?? 6;

                if (xPos < ClientRectangle.Width - XFREEZONE && xPos > 0)
                {
                    if (yPos < ClientRectangle.Height - YFREEZONE && yPos > 0)
                    {
                        if (Math.Abs(xPos - mX) < size && Math.Abs(yPos - mY) < size)
                        {
                            Target.AddExclusiveTarget(targets, t);
                        }
                    }
                }
            }

            return TooltipTargetTextEvent(this, targets, CenterToZero ? centerBase : 0);
        }

        /// <summary>
        /// The y index is offset by the window start before scaling. With YStartValue 0,
        /// YDeltaValue 0.5, yStart 10 and index 4, the y value is 7. Without a handler, a
        /// three-line y/x/value text is built.
        /// </summary>
        private string GetTooltipText(int yStart, int yValueIndex, int xValueIndex, string valueString)
        {
            if (TooltipTextEvent != null)
            {
                return TooltipTextEvent(this, (int)(XStartValue + (XDeltaValue * xValueIndex)), (int)(YStartValue + (YDeltaValue * ((yStart) + yValueIndex))), valueString);
            }
            else
            {
                return ToolTipTextYValue + (YStartValue + (YDeltaValue * ((yStart) + yValueIndex))).ToString() + "\n" + ToolTipTextXValue + (XStartValue + (XDeltaValue * xValueIndex)).ToString() + "\n" + valueString;
            }
        }

        /// <summary>
        /// Stores the axis titles and uses them as tooltip prefixes. A repaint is requested only
        /// once a device exists.
        /// </summary>
        public void SetAxisProperties(string plotType, string xAxis, string yAxis)
        {
            axisText[0] = xAxis;
            axisText[1] = yAxis;
            this.plotType = plotType;
            ToolTipTextYValue = yAxis + ": ";
            ToolTipTextXValue = xAxis + ": ";

            if (device != null)
            {
                Invalidate();
            }
        }

        /// <summary>
        /// The y title goes at the top of the right margin and the x title in the bottom-right
        /// corner below the plot.
        /// </summary>
        private void UpdateAxisText()
        {
            text.DrawText(null, axisText[1], ClientRectangle.Width - XFREEZONE + 15, 1, System.Drawing.Color.Black);
            text.DrawText(null, axisText[0], ClientRectangle.Width - XFREEZONE, ClientRectangle.Height - YFREEZONE + 5, System.Drawing.Color.Black);
        }

        /// <summary>
        /// Lets callers format tick labels; isVertical tells which axis is asking, and X is the
        /// source index being labelled.
        /// </summary>
        public delegate string AxisScaleTextEventHandler(object sender, bool isVertical, int X);
        public event AxisScaleTextEventHandler AxisScaleTextEvent;

        /// <summary>
        /// Draws a tick every stepWidth cells across the plot width, including the right edge. Step
        /// is 10, 5 for spans under 100 and 1 for spans under 10. Errors are swallowed so axis
        /// problems don't abort the frame.
        /// </summary>
        private void SetXAxisScale(int XStart, int XEnd)
        {
            try
            {
                if (texture == null)
                {
                    return;
                }
                SurfaceDescription desc = texture.GetLevelDescription(0);
                float deltaX = (float)(ClientRectangle.Width - XFREEZONE) / (float)(desc.Width);
                if (deltaX == 0)
                {
                    return;
                }
                int stepWidth = 10;

                if (XEnd - XStart < XFREEZONE)
                {
                    stepWidth = 5;
                }
                if (XEnd - XStart < 10)
                {
                    stepWidth = 1;
                }
                line = null;
                try
                {
                    line = new Line(device);
                    line.Begin();
                    for (int x = 0; deltaX * x <= (ClientRectangle.Width - XFREEZONE); x++)
                    {
                        if (x % stepWidth == 0)
                        {
                            Point1.X = (deltaX) * x;
                            Point1.Y = ClientRectangle.Height - YFREEZONE + 5;

                            Point2.X = (deltaX) * x;
                            Point2.Y = ClientRectangle.Height - YFREEZONE - 5;

                            line.Draw(new Vector2[] { Point1, Point2 }, System.Drawing.Color.Black);

                            string strVal;
                            // Labels use the source column and subtract the half row length from
                            // the last SetUpRects when CenterToZero is on.
                            int val = x + XStart - (CenterToZero ? xHalfWidthForCenterToZero : 0);
                            if (AxisScaleTextEvent != null)
                            {
                                strVal = AxisScaleTextEvent.Invoke(this, false, val);
                            }
                            else
                            {
                                strVal = val.ToString();
                            }
                            textAxis.DrawText(null, strVal, (int)Point1.X, (int)Point1.Y, System.Drawing.Color.Black);
                        }
                    }
                }
                finally
                {
                    // Ends and disposes the line even if drawing threw halfway.
                    if (line != null)
                    {
                        line.End();
                        if (!line.Disposed)
                        {
                            line.Dispose();
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Same tick scheme down the right margin, using the absolute row span so inverted bounds
        /// still choose a step.
        /// </summary>
        private void SetYAxisScale(int YStart, int YEnd)
        {
            try
            {
                if (texture == null)
                {
                    return;
                }
                SurfaceDescription desc = texture.GetLevelDescription(0);
                float deltaY = (float)(ClientRectangle.Height - YFREEZONE) / (float)(desc.Height);
                if (deltaY == 0)
                {
                    return;
                }
                int stepWidth = 10;
                if (Math.Abs(YEnd - YStart) < XFREEZONE)
                {
                    stepWidth = 5;
                }
                if (Math.Abs(YEnd - YStart) < 10)
                {
                    stepWidth = 1;
                }
                line = null;
                try
                {
                    line = new Line(device);
                    line.Begin();

                    for (int y = 0; deltaY * y <= (ClientRectangle.Height - YFREEZONE); y++)
                    {
                        if (y % stepWidth == 0)
                        {
                            Point1.X = ClientRectangle.Width - XFREEZONE + 5;
                            Point1.Y = (deltaY) * y;

                            Point2.X = ClientRectangle.Width - XFREEZONE - 5;
                            Point2.Y = (deltaY) * y;

                            line.Draw(new Vector2[] { Point1, Point2 }, System.Drawing.Color.Black);
                            if (AxisScaleTextEvent != null)
                            {
                                // Flipped labels count down from YEnd + 1: with YEnd 19, the top
                                // tick reads 20. Unflipped labels read YStart + y.
                                textAxis.DrawText(null, AxisScaleTextEvent.Invoke(this, true, DisplayFlipY ? YEnd + 1 - y : y + YStart), (int)Point1.X, (int)Point1.Y, System.Drawing.Color.Black);
                            }
                            else
                            {
                                textAxis.DrawText(null, (DisplayFlipY ? YEnd + 1 - y : y + YStart).ToString(), (int)Point1.X, (int)Point1.Y, System.Drawing.Color.Black);
                            }
                            
                        }
                    }
                }
                finally
                {
                    if (line != null)
                    {
                        line.End();
                        if (!line.Disposed)
                        {
                            line.Dispose();
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Keeps the caller's list reference; it is drawn and copied into lastList on the next
        /// Render.
        /// </summary>
        public void SetTargetList(List<Target> targetList)
        {
            tList = targetList;
        }

        public void SetYResolution(float YResolution)
        {
            yResolution = YResolution;
        }

        public float GetYResolution()
        {
            return yResolution;
        }

        public void SetXResolution(float XResolution)
        {
            xResolution = XResolution;
        }

        public float GetXResolution()
        {
            return xResolution;
        }

        #region Component Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;
        /// <summary>
        /// Owned by components, so it is disposed along with it.
        /// </summary>
        private ToolTip toolTip1;

        /// <summary>
        /// Creates the tooltip and wires the mouse move and leave handlers that drive the hover
        /// label and tooltip text.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // MDX2DFalseColoursControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "MDX2DFalseColoursControl";
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MDX2DFalseColoursControl_MouseMove);
            this.MouseLeave += new System.EventHandler(this.MDX2DFalseColoursControl_MouseLeave);
            this.ResumeLayout(false);

        }

        #endregion Component Designer generated code
    }
}
