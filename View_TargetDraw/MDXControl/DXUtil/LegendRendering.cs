/*
 * Lays out and draws on-screen legends for a Direct3D view: a value color scale and an object
 * class list with symbols. The setup methods fill caller-owned lists of LegendSprite textures and
 * LegendText labels. Legends stack leftward from the right edge through the shared oclWidth
 * counter, which BeginSetup resets. RenderLegend then draws those lists with the shared sprite and
 * font. The sprite and font are device resources: OnDeviceLost releases them, and OnDeviceReset or
 * OnDPIChanged recreates them. Static CalculateColorByValue maps a value to a color, and adds a
 * per-colormap alpha gradient for AlphaGradientValueLegendSettings with fixed limits.
 */
using System;
using SmartFrame.App.Settings.Module.View;
using System.Drawing;
using System.Collections.Generic;
using Microsoft.DirectX.Direct3D;
using SmartFrame.App.Manager;
using static SmartFrame.Modules.View.TargetDraw.TargetToDraw;
using SmartFrame.Generic.Interfaces.DX3D;
using SmartFrame.Generic.Util;


namespace SmartFrame.Modules.View.TargetDraw.MDXControl.DXUtil
{
    /// <summary>
    /// Instances come only from Create, which requires a DirectXBase control for DPI scaling, font
    /// creation and control size.
    /// </summary>
    public class LegendRendering
    {
        //fonts
        private static System.Drawing.Font legendFontTemplate = new System.Drawing.Font("Tahoma", 9f, System.Drawing.FontStyle.Regular);

        /// <summary>
        /// Device and hosting control are fixed at construction; every texture built by the setup
        /// methods is created on this device.
        /// </summary>
        protected readonly Device device;
        protected readonly SmartFrame.Generic.DX3D.DirectXBase control;
        /// <summary>
        /// Sprite batch for the legend textures; it is null from OnDeviceLost until the next
        /// OnDeviceReset, and RenderLegend skips drawing while it is null.
        /// </summary>
        protected Sprite legendSprite;
        /// <summary>
        /// Created from the template by the control; null after OnDeviceLost or disposeFont until
        /// SetupFont runs with a usable device.
        /// </summary>
        protected Microsoft.DirectX.Direct3D.Font legendFont;

        /// <summary>
        /// Width in pixels already used, since BeginSetup, by legends laid out from the right edge
        /// of the control. Each setup call adds its own width, so the next legend sits to its left.
        /// </summary>
        protected int oclWidth;
        /// <summary>
        /// Count of legends laid out since BeginSetup; it is only incremented here.
        /// </summary>
        protected int nrLegendsDrawn;

        protected const int ReservedHeight = 40; //reserved space at top for control (sliders etc...)
        /// <summary>
        /// Base column width and row height in pixels at a DPI scale of 1. Every use multiplies by
        /// control.DpiScalingToPixel and rounds, so at scale 1.5 a row is 30 px high.
        /// </summary>
        protected const int SubdivWidth = 70;
        protected const int SubdivHeight = 20;

        /// <summary>
        /// Recreates the sprite only when it was released and the device is usable, then the font.
        /// Calling SetupFont also covers a font lost without a sprite loss.
        /// </summary>
        public void OnDeviceReset()
        {
            if (legendSprite == null || legendSprite.Disposed)
            {
                if (null != device && !device.Disposed)
                {
                    legendSprite = new Sprite(device);
                }
            }
            SetupFont(); //jump to fontSetup, in case the font is lost

        }

        /// <summary>
        /// Releases the font and sprite and nulls both, which makes RenderLegend a no-op until
        /// OnDeviceReset rebuilds them. The legend textures held in the callers' lists are not
        /// touched here.
        /// </summary>
        public void OnDeviceLost()
        {
            disposeFont();
            if (legendSprite != null && !legendSprite.Disposed)
            {
                // Same order as disposeFont: OnLostDevice first, then Dispose.
                legendSprite.OnLostDevice();
                legendSprite.Dispose();
            }
            legendSprite = null;
        }

        /// <summary>
        /// A DPI change needs a fresh font built from the template. Disposing first is required
        /// because SetupFont only creates a font when none is live.
        /// </summary>
        public void OnDPIChanged()
        {
            disposeFont();
            SetupFont();
        }

        /// <summary>
        /// Returns null for any control that is not a DirectXBase, so callers must check the result
        /// before use.
        /// </summary>
        public static LegendRendering Create(Device device, System.Windows.Forms.Control control)
        {
            if (!(control is SmartFrame.Generic.DX3D.DirectXBase))
                return null;

            return new LegendRendering(device, (SmartFrame.Generic.DX3D.DirectXBase)control);
        }

        private LegendRendering(Device device, SmartFrame.Generic.DX3D.DirectXBase control)
        {
            this.control = control;
            this.device = device;
        }

        /// <summary>
        /// Does nothing while the device is missing or disposed, and keeps an existing live font,
        /// so repeated calls create at most one font.
        /// </summary>
        private void SetupFont()
        {
            if (null == device || device.Disposed)
                return;

            if (legendFont == null || legendFont.Disposed)
                legendFont = control?.getDX3DFont(legendFontTemplate) ?? null;
        }

        private void disposeFont()
        {
            if (legendFont != null && !legendFont.Disposed)
            {
                legendFont.OnLostDevice();
                legendFont.Dispose();
            }
            legendFont = null;
        }

        /// <summary>
        /// Draws all legend sprites in one sprite batch, tinted Gainsboro, then every label with
        /// the font, so text lands on top of the boxes. Text is white when RGBSum is below 150 and
        /// black otherwise. For example, a row color of (100, 20, 10) sums to 130 and gets white
        /// text, while header rows with RGBSum 255 get black. An exception ends the rest of this
        /// call without being passed on.
        /// </summary>
        public void RenderLegend(List<LegendSprite> sprites, List<LegendText> texts)
        {
            // Nothing is drawn between a device loss and the next reset.
            if (legendFont == null || legendSprite == null)
                return;

            try
            {
                legendSprite.Begin(SpriteFlags.None);
                foreach (LegendSprite sprite in sprites)
                    legendSprite.Draw2D(sprite.Texture, new Point(0, 0), 0,
                        sprite.Position,
                        Color.Gainsboro);
                legendSprite.End();
   
                foreach (LegendText txt in texts)
                    legendFont.DrawText(null, txt.Text, txt.Position, txt.RGBSum < 150 ? Color.White : Color.Black);
            }
            catch { }
        }

        /// <summary>
        /// Call once before laying out a round of legends. Resetting oclWidth makes the first
        /// legend start again at the right edge.
        /// </summary>
        public void BeginSetup()
        {
            oclWidth = 0;
            nrLegendsDrawn = 0;
        }


        /// <summary>
        /// Builds a value legend: a background texture, two header rows holding legendString1 and
        /// legendString2, then NrLegendSubDivs colored rows with value labels, running from
        /// LowLimit at the top to HighLimit at the bottom. The lists are emptied and their old
        /// textures disposed first, so afterwards they hold only this legend. The configured limits
        /// are used; UpdateLegendTexts can relabel the rows later.
        /// </summary>
        public void SetupLegendRendering(ValueLegendSettings legendSettings, List<LegendSprite> legendSprites, List<LegendText> legendTexts, string legendString1, string legendString2)
        {
            if (device == null || legendSettings == null || legendSprites == null || legendTexts == null)
                return;
            // With fewer than two subdivisions the step divisor below would be zero or negative,
            // so no legend is built and the lists keep their previous content.
            if(legendSettings.NrLegendSubDivs < 2)
                return;


            // The lists own these textures, so they are disposed here before the entries are
            // dropped.
            foreach (LegendSprite legendSprite in legendSprites) //release obsolete textures
            {
                if (legendSprite.Texture != null && !legendSprite.Texture.Disposed)
                    legendSprite.Texture.Dispose();
            }
            legendSprites.Clear();
            legendTexts.Clear();

            //values adjusted to current dpi
            int reservedHeight = (int)System.Math.Round(ReservedHeight * control.DpiScalingToPixel);
            int subdivXPos = (int)System.Math.Round(SubdivWidth * control.DpiScalingToPixel);
            int subdivYPos = (int)System.Math.Round(SubdivHeight * control.DpiScalingToPixel);
            int textXOffset = (int)System.Math.Round(4 * control.DpiScalingToPixel);
            int textYOffset = (int)System.Math.Round(2 * control.DpiScalingToPixel);

            //legend x-position is after other now drawn legends
            int xpos = control.ClientRectangle.Width - (oclWidth + subdivXPos) - 2;
            int ypos = reservedHeight;
            oclWidth += subdivXPos;

            // Two header rows plus one row per subdivision; at scale 1 with 5 subdivisions this is
            // 20 * 7 = 140 px.
            int height = subdivYPos * (2 + legendSettings.NrLegendSubDivs);

            LegendSprite lsp = new LegendSprite();
            // L8 background covering the whole legend. The rows drawn over it are inset by 1 px,
            // so it shows as a frame around them.
            lsp.Texture = new Texture(device, subdivXPos, height, 1, Usage.None, Format.L8, Pool.Managed);
            lsp.Position = new Point(xpos, ypos);
            legendSprites.Add(lsp);

            // The row bitmap is 2 px smaller than a cell in each direction, and at a +1 offset it
            // leaves a 1 px frame on every side. The same bitmap is repainted and turned into a
            // new texture for every row.
            Bitmap bitmapLegend = new Bitmap(subdivXPos - 2, subdivYPos - 2);
            for (int x = 0; x < bitmapLegend.Width; x++)
            {
                for (int y = 0; y < bitmapLegend.Height; y++)
                {
                    bitmapLegend.SetPixel(x, y, Color.White);
                }
            }
            //add Legend for this data type
            //draw header
            LegendSprite lspHeader = new LegendSprite();
            lspHeader.Texture = new Texture(device, bitmapLegend, Usage.None, Pool.Managed);
            lspHeader.Position = new Point(xpos + 1, ypos + 1);
            legendSprites.Add(lspHeader);
            LegendText ltxtHeader = new LegendText();
            ltxtHeader.Position = new Point(xpos + textXOffset, ypos + textYOffset);
            ltxtHeader.Text = legendString1;
            // 255 is not below 150, so header text is drawn black on the white row.
            ltxtHeader.RGBSum = 255;
            legendTexts.Add(ltxtHeader);
            ypos += subdivYPos;
            //second header
            LegendSprite lspHeader2 = new LegendSprite();
            lspHeader2.Texture = new Texture(device, bitmapLegend, Usage.None, Pool.Managed);
            lspHeader2.Position = new Point(xpos + 1, ypos + 1);
            legendSprites.Add(lspHeader2);
            LegendText ltxtHeader2 = new LegendText();
            ltxtHeader2.Position = new Point(xpos + textXOffset, ypos + textYOffset);
            ltxtHeader2.Text = legendString2;
            ltxtHeader2.RGBSum = 255;
            legendTexts.Add(ltxtHeader2);
            ypos += subdivYPos;

            //case color by responses
            float step = (legendSettings.HighLimit - legendSettings.LowLimit) / (legendSettings.NrLegendSubDivs - 1);
            for (int j = 0; j < legendSettings.NrLegendSubDivs; j++)
            {
                float value = legendSettings.LowLimit + j * step;
                // Goes through the two-limit overload with the configured limits. For
                // AlphaGradientValueLegendSettings with fixed limits, the row color therefore also
                // carries the gradient alpha.
                Color valueColor = CalculateColorByValue(legendSettings, Color.Gray, value);
                for (int x = 0; x < bitmapLegend.Width; x++)
                {
                    for (int y = 0; y < bitmapLegend.Height; y++)
                    {
                        bitmapLegend.SetPixel(x, y, valueColor);
                    }
                }
                //draw legend for this data type
                LegendSprite lsp1 = new LegendSprite();
                lsp1.Texture = new Texture(device, bitmapLegend, Usage.None, Pool.Managed);
                lsp1.Position = new Point(xpos + 1, ypos + 1);
                legendSprites.Add(lsp1);
                LegendText ltxt = new LegendText();
                ltxt.Position = new Point(xpos + textXOffset, ypos + textYOffset);
				ltxt.Text = GetLegendText(value, legendSettings.LogScale);
                // The channel sum decides the label color in RenderLegend: pure blue (0, 0, 255)
                // sums to 255 and gets black text, while dark red (128, 0, 0) sums to 128 and gets
                // white.
                ltxt.RGBSum = valueColor.B + valueColor.G + valueColor.R;
                legendTexts.Add(ltxt);
                ypos += subdivYPos;
            }

            //increase counter for next legend
            nrLegendsDrawn++;
        }

		/// <summary>
		/// Picks a format by magnitude: below 0.001 scientific notation, below 1 three decimals,
		/// below 10 one decimal, otherwise none; negatives mirror this. Examples: 0.0005 gives
		/// 5e-04, 0.5 gives 0.500, 7.24 gives 7.2, 42.6 gives 43, and -0.5 gives -0.500. Zero
		/// matches no sign test and falls to the last branch as 0. With logScale, dB is appended,
		/// as in 3.0dB. Formatting follows the current culture, so the decimal separator can vary.
		/// </summary>
		private string GetLegendText(float value, bool logScale)
		{
			string s = string.Empty;
            if (value > 0 && value < 0.001)
                s = value.ToString("0.##e-00");
            else if (value > 0 && value < 1)
                s = value.ToString("F3");
            else if (value > 0 && value < 10)
                s = value.ToString("F1");
            else if (value > 0)
                s = value.ToString("F0");
            else if (value < 0 && value > -0.001)
                s = value.ToString("0.##e-00");
            else if (value < 0 && value > -1)
                s = value.ToString("F3");
            else if (value < 0 && value > -10)
                s = value.ToString("F1");
            else
                s = value.ToString("F0");

            if (logScale)
                s += "dB";
			
			return s;
		}


        /// <summary>
        /// Rewrites only the value labels of an existing value legend; row colors and textures stay
        /// as they were built. headerOffset is the number of header entries before the first value
        /// label, which is 2 for lists filled by SetupLegendRendering. The loop stops at the end of
        /// the list instead of failing when the list holds fewer labels.
        /// </summary>
        public void UpdateLegendTexts(List<LegendText> legendTexts, ValueLegendSettings legendSettings, float minFloat, float maxFloat, int headerOffset)
        {
            // Same guard as in SetupLegendRendering against a zero divisor.
            if (legendSettings.NrLegendSubDivs < 2)
                return;

            // Autoscaled sides take the data range passed in. For example, minFloat -10 and
            // maxFloat 30 with 5 subdivisions give a step of 10 and labels -10, 0, 10, 20 and 30.
            float lowLimit = legendSettings.AutoScaleLowLimit ? minFloat : legendSettings.LowLimit;
            float highLimit = legendSettings.AutoScaleHighLimit ? maxFloat : legendSettings.HighLimit;
            float step = (highLimit - lowLimit) / (legendSettings.NrLegendSubDivs - 1);

            for (int j = 0; j < legendSettings.NrLegendSubDivs; j++)
            {
                float value = lowLimit + j * step;
                if (legendTexts.Count <= j + headerOffset)
                    break;
                legendTexts[j + headerOffset].Text = GetLegendText(value, legendSettings.LogScale);
            }
        }

        /// <summary>
        /// Passes the configured limits as the temporary ones, so colors match those of a legend
        /// built by SetupLegendRendering.
        /// </summary>
        public static Color CalculateColorByValue(ValueLegendSettings legendSettings, Color defaultColor, float value)
        {
            return CalculateColorByValue(legendSettings, defaultColor, value, legendSettings.LowLimit, legendSettings.HighLimit);
        }

        /// <summary>
        /// lowLimit and highLimit replace a configured limit only on the sides flagged as
        /// autoscaled; a fixed side always uses the value stored in the settings.
        /// </summary>
        public static Color CalculateColorByValue(ValueLegendSettings legendSettings, Color defaultColor, float value, float lowLimit, float highLimit)
        {
            //overloaded method to store origial settings, but calculate values with
            //temporary limits (if limits are set to autoscale)
            if (legendSettings.AutoScaleLowLimit && legendSettings.AutoScaleHighLimit)
                return HelperMethods.CalculateColorByValue(lowLimit, highLimit, legendSettings.ColorLowLimit, legendSettings.ColorMidValue, legendSettings.ColorHighLimit,
                    value, defaultColor, legendSettings.AlphaValue, legendSettings.ColorMap);
            else if (legendSettings.AutoScaleLowLimit)
                return HelperMethods.CalculateColorByValue(lowLimit, legendSettings.HighLimit, legendSettings.ColorLowLimit, legendSettings.ColorMidValue, legendSettings.ColorHighLimit,
                    value, defaultColor, legendSettings.AlphaValue, legendSettings.ColorMap);
            else if (legendSettings.AutoScaleHighLimit)
                return HelperMethods.CalculateColorByValue(legendSettings.LowLimit, highLimit, legendSettings.ColorLowLimit, legendSettings.ColorMidValue, legendSettings.ColorHighLimit,
                    value, defaultColor, legendSettings.AlphaValue, legendSettings.ColorMap);

            Color colorToReturn = HelperMethods.CalculateColorByValue(legendSettings.LowLimit, legendSettings.HighLimit, legendSettings.ColorLowLimit,
                  legendSettings.ColorMidValue, legendSettings.ColorHighLimit, value, defaultColor, legendSettings.AlphaValue, legendSettings.ColorMap);
            // if AlphaGradientValueLegendSettings
            if (legendSettings is AlphaGradientValueLegendSettings)
            {
                colorToReturn = CalculateAlphaValueByGradient(legendSettings as AlphaGradientValueLegendSettings, colorToReturn);
            }

            return colorToReturn;
        }

        /// <summary>
        /// Estimates where a color lies along its colormap from its channels, then interpolates
        /// alpha linearly through four stops: AlphaStartValue, AlphaMidValue1, AlphaMidValue2 and
        /// AlphaEndValue. Each map has its own channel tests and bands. A map with no rule here
        /// gets AlphaEndValue, and a color that matches none of its map's tests keeps alpha 0. RGB
        /// is copied unchanged into the result.
        /// </summary>
        private static Color CalculateAlphaValueByGradient(AlphaGradientValueLegendSettings alphaGradientValueLegendSettings, Color color)
        {
            byte alphaValue = 0;
            switch (alphaGradientValueLegendSettings.ColorMap)
            {
                // Tests run in order. No blue gives the start alpha. Any red blends from
                // AlphaMidValue1 at R 0 toward AlphaStartValue at R 255. No red but some green
                // blends between AlphaMidValue2 and AlphaMidValue1. Blue above 131 blends toward
                // AlphaEndValue. A color with only blue, at or below 131, matches nothing and
                // keeps alpha 0.
                case HelperMethods.ColorMaps.Red:
                    if (color.B == 0)
                    {
                        alphaValue = alphaGradientValueLegendSettings.AlphaStartValue;
                    }
                    else if (color.R > 0)
                    {
                        // Example: AlphaStartValue 255, AlphaMidValue1 55 and R 128 give 55 + 200
                        // * 128 / 255 ≈ 155.4, which is cast to 155.
                        alphaValue = (byte)(alphaGradientValueLegendSettings.AlphaMidValue1 + ((alphaGradientValueLegendSettings.AlphaStartValue - alphaGradientValueLegendSettings.AlphaMidValue1) * (float)color.R) / 255);
                    }
                    else if (color.R == 0 && color.G > 0)
                    {
                        alphaValue = (byte)(alphaGradientValueLegendSettings.AlphaMidValue2 + ((alphaGradientValueLegendSettings.AlphaMidValue1 - alphaGradientValueLegendSettings.AlphaMidValue2) * (float)color.G / 255));
                    }
                    else if (color.B > 131)
                    {
                        alphaValue = (byte)(alphaGradientValueLegendSettings.AlphaEndValue + ((alphaGradientValueLegendSettings.AlphaMidValue2 - alphaGradientValueLegendSettings.AlphaEndValue) * ((float)(color.B - 131)) / 124));
                    }
                    break;
                // Only blue is read. A value of 0 gives the start alpha, and the bands 1 to 85, 86
                // to 170 and 171 to 255 each blend between neighbouring stops, reaching
                // AlphaEndValue at B 255.
                case HelperMethods.ColorMaps.Heat:
                    if (color.B == 0)
                    {
                        alphaValue = alphaGradientValueLegendSettings.AlphaStartValue;
                    }
                    else if (color.B < 86)
                    {
                        // Example: AlphaStartValue 200, AlphaMidValue1 100 and B 42 give 100 + 100
                        // * 43 / 85 ≈ 150.6, which is cast to 150.
                        alphaValue = (byte)(alphaGradientValueLegendSettings.AlphaMidValue1 + ((alphaGradientValueLegendSettings.AlphaStartValue - alphaGradientValueLegendSettings.AlphaMidValue1) * (float)(85 - color.B)) / 85);
                    }
                    else if (color.B < 171)
                    {
                        alphaValue = (byte)(alphaGradientValueLegendSettings.AlphaMidValue2 + ((alphaGradientValueLegendSettings.AlphaMidValue1 - alphaGradientValueLegendSettings.AlphaMidValue2) * (float)(171 - color.B) / 86));
                    }
                    else if (color.B <= 255)
                    {
                        alphaValue = (byte)(alphaGradientValueLegendSettings.AlphaEndValue + ((alphaGradientValueLegendSettings.AlphaMidValue2 - alphaGradientValueLegendSettings.AlphaEndValue) * (float)(255 - color.B) / 85));
                    }
                    break;
                // Runs the other way on blue: 255 gives the start alpha, and falling blue moves
                // through AlphaMidValue1 and AlphaMidValue2 toward AlphaEndValue near B 1. B 0
                // matches no branch and keeps alpha 0.
                case HelperMethods.ColorMaps.IRSB:
                    if (color.B >= 255)
                    {
                        alphaValue = alphaGradientValueLegendSettings.AlphaStartValue;
                    }
                    else if (color.B > 171)
                    {
                        alphaValue = (byte)(alphaGradientValueLegendSettings.AlphaMidValue1 + ((alphaGradientValueLegendSettings.AlphaStartValue - alphaGradientValueLegendSettings.AlphaMidValue1) * (float)(color.B - 171) / 85));
                    }
                    else if (color.B > 85)
                    {
                        alphaValue = (byte)(alphaGradientValueLegendSettings.AlphaMidValue2 + ((alphaGradientValueLegendSettings.AlphaMidValue1 - alphaGradientValueLegendSettings.AlphaMidValue2) * (float)(color.B - 85) / 86));
                    }
                    else if (color.B > 0)
                    {
                        alphaValue = (byte)(alphaGradientValueLegendSettings.AlphaEndValue + ((alphaGradientValueLegendSettings.AlphaMidValue2 - alphaGradientValueLegendSettings.AlphaEndValue) * (float)(color.B) / 85));
                    }

                    break;
                default:
                    alphaValue = alphaGradientValueLegendSettings.AlphaEndValue;
                    break;
            }

            return Color.FromArgb(alphaValue, (int)color.R, (int)color.G, (int)color.B);
        }

        /// <summary>
        /// Builds the object class legend: a background texture, optionally two header rows
        /// ("Plots" or "Objects", then "Classes"), and one row per active class with its symbol and
        /// an ID:Name label such as 3:Car. Like SetupLegendRendering, it first empties the lists
        /// and disposes their textures, so missing classes or drawing settings leave the legend
        /// empty. Rows follow the dictionary's enumeration of the active classes.
        /// </summary>
        public void SetupObjectClassLegend(TargetDrawSettings settings, List<LegendSprite> objectClassLegendSprites, List<LegendText> objectClassLegendTexts, Color background)
        {
            Dictionary<int, ObjectClassDrawing> activeClasses = settings.getActiveClasses();
            ObjectClassDrawingSettings ocdSettings = settings.ObjectClassDrawingSettings;
            // Headers are shown for every app level except PrSensor; without them the legend also
            // moves to the left edge.
            bool drawOClHeader = SettingsManager.Instance.AppSettings.ModuleManagerSettings.AppLevel != SmartFrame.App.Settings.Module.App.SFAppType.PrSensor;

            foreach (LegendSprite legendSprite in objectClassLegendSprites) //release obsolete textures
            {
                if (legendSprite.Texture != null && !legendSprite.Texture.Disposed)
                    legendSprite.Texture.Dispose();
            }
            objectClassLegendSprites.Clear();
            objectClassLegendTexts.Clear();

            //missing instance or global settings
            if (activeClasses == null || ocdSettings == null)
                return;

            //values adjusted to current dpi
            int reservedHeight = (int)System.Math.Round(ReservedHeight * control.DpiScalingToPixel);
            int subdivXPos = (int)System.Math.Round(SubdivWidth * control.DpiScalingToPixel);
            int subdivYPos = (int)System.Math.Round(SubdivHeight * control.DpiScalingToPixel);
            int nrOClLegendWidth = (int)System.Math.Round((ocdSettings.LegendWidth) * control.DpiScalingToPixel);
            int legendTextLeftDist = (int)System.Math.Round((4) * control.DpiScalingToPixel);
            int legendTextTopDist = (int)System.Math.Round((2) * control.DpiScalingToPixel);
            // Example at scale 1: after one 70 px value legend, a 120 px legend on an 800 px wide
            // control makes oclWidth 190 and xpos 610.
            oclWidth += nrOClLegendWidth;
            // Uses the total accumulated width of all legends laid out so far, including this one.
            int xpos = control.Width - oclWidth;
            if (!drawOClHeader) xpos = 0;
            int ypos = reservedHeight;

            // One row per active class, plus two header rows when headers are shown. With no
            // classes and no headers the height is 0 and nothing is built.
            int height = subdivYPos * (activeClasses.Count+(drawOClHeader? 2:0));
            if (height <= 0)
                return;
            LegendSprite lspOClBackgr = new LegendSprite();
            lspOClBackgr.Texture = new Texture(device, nrOClLegendWidth, height, 1, Usage.None, Format.L8, Pool.Managed);
            lspOClBackgr.Position = new Point(xpos, ypos);
            objectClassLegendSprites.Add(lspOClBackgr);
            // draw all legends at first just in white
            Bitmap bitmapLegend = new Bitmap(nrOClLegendWidth - 2, subdivYPos - 2);
            for (int x = 0; x < bitmapLegend.Width; x++)
            {
                for (int y = 0; y < bitmapLegend.Height; y++)
                {
                    bitmapLegend.SetPixel(x, y, Color.White);
                }
            }

            if (drawOClHeader)
            {
                LegendSprite lspHeader = new LegendSprite();
                lspHeader.Texture = new Texture(device, bitmapLegend, Usage.None, Pool.Managed);
                lspHeader.Position = new Point(xpos + 1, ypos + 1);
                objectClassLegendSprites.Add(lspHeader);
                LegendText ltxtHeader = new LegendText();
                ltxtHeader.Position = new Point(xpos + legendTextLeftDist, ypos + legendTextTopDist);
				if (SettingsManager.Instance.AppSettings.ModuleManagerSettings.AppLevel == SmartFrame.App.Settings.Module.App.SFAppType.DrTrack) {
					ltxtHeader.Text="Plots";
				} else {
					ltxtHeader.Text = "Objects";
				}
                objectClassLegendTexts.Add(ltxtHeader);
                ypos += subdivYPos;

                LegendSprite lspClassHeader = new LegendSprite();
                lspClassHeader.Texture = new Texture(device, bitmapLegend, Usage.None, Pool.Managed);
                lspClassHeader.Position = new Point(xpos + 1, ypos + 1);
                objectClassLegendSprites.Add(lspClassHeader);
                LegendText ltxtClassHeader = new LegendText();
                ltxtClassHeader.Position = new Point(xpos + legendTextLeftDist, ypos + legendTextTopDist);
                ltxtClassHeader.Text = "Classes";
                objectClassLegendTexts.Add(ltxtClassHeader);
                ypos += subdivYPos;
            }

            // Measures a sample string with the GDI template font to get a row text height, then
            // scales it by DPI.
            var drawingsize = System.Windows.Forms.TextRenderer.MeasureText("Wjgh", legendFontTemplate); 
            int fontHeight = (int)System.Math.Round((drawingsize.Height) * control.DpiScalingToPixel);

            // temporary workaround to recalculate symbolWidth. Since it is calculated inside the loop, the values from the first
            // class' symbol is used for the width of all symbols. This way, all symbols would have the same width
            int symbolWidth = (int)System.Math.Round(SubdivHeight * control.DpiScalingToPixel);
            // A first pass finds the widest symbol, so every row uses one width and all labels
            // line up. Each class contributes its image width scaled by DPI plus 4, or 16 scaled
            // plus 4 without an image, and one row height is the minimum. At scale 1.5, images 16
            // and 32 px wide give 28 and 52, so symbolWidth is 52.
            foreach (ObjectClassDrawing dsp in activeClasses.Values)
            {
                symbolWidth = (int)System.Math.Max(symbolWidth, (int)System.Math.Round((getBitmap(dsp.Symbol)?.Width ?? 16) * control.DpiScalingToPixel) + 4 /* 2px padding on each side*/);
            }
            foreach (ObjectClassDrawing dsp in activeClasses.Values)
            {
                // draws symbol
                DrawSymbol(ref bitmapLegend, dsp, background, symbolWidth);

                // sets to texture/sprites
                LegendSprite lspR = new LegendSprite();
                // Each class gets its own texture, made from the bitmap just repainted by
                // DrawSymbol.
                lspR.Texture = new Texture(device, bitmapLegend, Usage.None, Pool.Managed);
                lspR.Position = new Point(xpos + 1, ypos + 1);
                objectClassLegendSprites.Add(lspR);
                //draw legend text for this data type
                LegendText ltxtR = new LegendText();
                ltxtR.Text = string.Format("{0}:{1}", dsp.ClassID, dsp.ClassName);
                // Centres the label when the font exists: at scale 1, a 20 px row and a measured
                // text height of 14 give (20 - 14) / 2 = 3. Without the font, a fixed 2 is used.
                int fontWrapperLegend = (null == legendFont) ? 2 : (subdivYPos - fontHeight) / 2;
                ltxtR.Position = new Point(xpos + symbolWidth, ypos + fontWrapperLegend); // the legend text is vertucally centered where possible
                objectClassLegendTexts.Add(ltxtR);
                ypos += subdivYPos;
            }
            //increase counter for next legend - may be needed when more than one OCL is present
            nrLegendsDrawn++;
        }
        /// <summary>
        /// Maps each vehicle and pedestrian shape to its image resource. Geometric shapes such as
        /// Box, Sphere, Ring, Triangle and Diamond get null, and callers fall back to a 16 px
        /// default or a drawn shape.
        /// </summary>
        private System.Drawing.Bitmap getBitmap(MeshShapes symbol)
        {
            switch (symbol)
            {
                case TargetToDraw.MeshShapes.Car:
                    return SmartFrame.WPF.Controls.Properties.Resources.imgCar;
                case TargetToDraw.MeshShapes.Bus:
                    return SmartFrame.WPF.Controls.Properties.Resources.imgBus;
                case TargetToDraw.MeshShapes.Bike:
                    return SmartFrame.WPF.Controls.Properties.Resources.imgBicycle;
                case TargetToDraw.MeshShapes.Pedestrian:
                    return SmartFrame.WPF.Controls.Properties.Resources.imgPedestrian;
                case TargetToDraw.MeshShapes.Pickup:
                    return SmartFrame.WPF.Controls.Properties.Resources.imgPickup;
                case TargetToDraw.MeshShapes.Artic:
                    return SmartFrame.WPF.Controls.Properties.Resources.imgArticTruck;
                case TargetToDraw.MeshShapes.Motorcycle:
                    return SmartFrame.WPF.Controls.Properties.Resources.imgMotorcycle;
                case TargetToDraw.MeshShapes.CarTrailer:
                    return SmartFrame.WPF.Controls.Properties.Resources.imgCarWithTrailer;
                case TargetToDraw.MeshShapes.Truck:
                    return SmartFrame.WPF.Controls.Properties.Resources.imgTruck;
                case TargetToDraw.MeshShapes.LongTruck:
                    return SmartFrame.WPF.Controls.Properties.Resources.imgLongTruck;
                case TargetToDraw.MeshShapes.ShortTruck:
                    return SmartFrame.WPF.Controls.Properties.Resources.imgShortTruck;
                case TargetToDraw.MeshShapes.SUV:
                    return SmartFrame.WPF.Controls.Properties.Resources.imgSUV;
                case TargetToDraw.MeshShapes.TruckTrailer:
                    return SmartFrame.WPF.Controls.Properties.Resources.imgTruckWithTrailer;
                case TargetToDraw.MeshShapes.Van:
                    return SmartFrame.WPF.Controls.Properties.Resources.imgVan;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Paints one class symbol into the first MaxWidth columns of the row bitmap, over all of
        /// its rows, and returns the symbol height, or 0 if drawing throws. Columns up to MaxWidth
        /// - 2 start as the background color and the last as white, leaving a 1 px white gap before
        /// the label. The shape is drawn 2 px in from the left and centred vertically.
        /// </summary>
        private int DrawSymbol(ref Bitmap bitmap, ObjectClassDrawing ocd, Color background, int MaxWidth)
        {
            // Size for drawn shapes and for image shapes whose resource is missing: 16 px at scale
            // 1, 24 px at 1.5.
            int symbolSize = (int)System.Math.Round(16 * control.DpiScalingToPixel);
            Bitmap sourceBitmap = getBitmap(ocd.Symbol);

            try
            {
                // The scaled copy replaces sourceBitmap, and this copy is what the finally block
                // disposes.
                if(sourceBitmap != null)
                    sourceBitmap = new Bitmap(sourceBitmap,
                                              (int)System.Math.Round(sourceBitmap.Width * control.DpiScalingToPixel),
                                              (int)System.Math.Round(sourceBitmap.Height* control.DpiScalingToPixel));
                int height = sourceBitmap?.Height ?? symbolSize;
                int width = sourceBitmap?.Width ?? symbolSize;

                int yOffset = 0;
                for (int x = 0; x < MaxWidth; x++)
                {
                    int x2 = x - 2;
                    for (int y = 0; y < bitmap.Height; y++)
                    {
                        // Centres the symbol vertically: with an 18 px row bitmap and a 16 px
                        // symbol, y2 = y - 1, so the symbol covers rows 1 to 16.
                        int y2 = y - (bitmap.Height - height) / 2;
                        Color valueColor = (x <= MaxWidth - 2) ? background : Color.White;
                        switch (ocd.Symbol)
                        {
                            case MeshShapes.Box:
                                if (x2 > 0 && x < width && y2 > 0 && y2 < height)
                                    valueColor = ocd.Color;
                                break;
                            case MeshShapes.Sphere:
                            default:
                                if (x2 >= 0 && y2 >= 0)
                                {
                                    int xOffset = x2 - width / 2;
                                    yOffset = y2 - height / 2;
                                    // Circle of radius height / 2 around (width / 2, height / 2)
                                    // in symbol coordinates, using integer division; a 16 px
                                    // symbol gets radius 8.
                                    if (System.Math.Sqrt(xOffset * xOffset + yOffset * yOffset) < height / 2)
                                    {
                                        valueColor = ocd.Color;
                                    }
                                }
                                break;
                            case MeshShapes.Ring:
                                if (x2 >= 0 && y2 >= 0)
                                {
                                    int xOffset = x2 - width / 2;
                                    yOffset = y2 - height / 2;
                                    double arg = System.Math.Sqrt(xOffset * xOffset + yOffset * yOffset);
                                    // Keeps only distances between a quarter and a half of the
                                    // height, both exclusive: 4 to 8 px for a 16 px symbol.
                                    if (arg < height / 2 && arg > height / 4)
                                    {
                                        valueColor = ocd.Color;
                                    }
                                }
                                break;
                            case MeshShapes.Triangle:
                                {
                                    int sideLength = 6;
                                    // With side 6 this is (int)Math.Sqrt(36 - 9) = 5, and 5 / 2 =
                                    // 2 rows are trimmed at top and bottom. Rows then widen by one
                                    // pixel on each side per row, apex up: for width 16 and y2 =
                                    // 5, yOffset is 2 and x2 runs from 7 to 9.
                                    int heightOfTriangle = (int)System.Math.Sqrt(sideLength * sideLength - (sideLength * sideLength) / 4);
                                    if (y2 >= (heightOfTriangle / 2) && y2 < (height - heightOfTriangle / 2))
                                    {
                                        yOffset = y2 - heightOfTriangle / 2 - 1;
                                        if (x2 > width / 2 - yOffset && x2 < width / 2 + yOffset)
                                        {
                                            valueColor = ocd.Color;
                                        }
                                    }
                                    break;
                                }
                            case MeshShapes.Diamond:
                                // The row width shrinks with distance from the middle row. For
                                // height 16, row y2 = 8 spans x2 0 to 14, and row y2 = 2 spans 6
                                // to 8.
                                if (x2 > System.Math.Abs(height / 2 - y2) - 1 && x2 < (height - System.Math.Abs(height / 2 - y2) - 1))
                                {
                                    valueColor = ocd.Color;
                                }
                                break;
                            case MeshShapes.Car:
                            case MeshShapes.Bus:
                            case MeshShapes.Pedestrian:
                            case MeshShapes.Bike:
                            case MeshShapes.Pickup:
                            case MeshShapes.Artic:
                            case MeshShapes.Motorcycle:
                            case MeshShapes.CarTrailer:
                            case MeshShapes.Truck:
                            case MeshShapes.LongTruck:
                            case MeshShapes.ShortTruck:
                            case MeshShapes.SUV:
                            case MeshShapes.TruckTrailer:
                            case MeshShapes.Van:
                                // When the image resource is missing, the goto below sends these
                                // shapes to the circle branch.
                                if (sourceBitmap != null)
                                {
                                    if (x2 >= 0 && y2 >= 0 && x2 < width && y2 < height)
                                    {
                                       
                                        // Only the image pixel's alpha is used. It is passed to
                                        // ColorUtil.LERP as a 0 to 1 factor between the background
                                        // and the class color; the pixel's RGB is ignored.
                                        valueColor = sourceBitmap.GetPixel(x2, y2);
                                        valueColor = ColorUtil.LERP(background, ocd.Color, ((double)valueColor.A) / 255d, false);

                                    }

                                    break;
                                }

                                // if no symbol bimap just use the default circle info
                                goto default;

                        }
                        bitmap.SetPixel(x, y, valueColor);
                    }
                }
                return height;
            }
            catch { }
            finally
            {
                // Runs on success and on failure, releasing the scaled copy.
                sourceBitmap?.Dispose();
            }

            return 0;

        }



    }
}
