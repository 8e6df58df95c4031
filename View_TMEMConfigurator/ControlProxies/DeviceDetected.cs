/*
 * Two Direct3D text drawables for the configurator view. UnknownSerialsBoxDrawable shows a hint
 * and a list of serial numbers held as keys in two dictionaries. It uses two text objects and a
 * background box, creates them on the first draw and refreshes them whenever isDirty is set.
 * GenericTextDrawable places one text-with-background label per entry of the parallel Positions
 * and Txt arrays, centered horizontally on its point. Both store their Direct3D objects in the
 * renderer under themselves and fetch them back with renderer.get on later draws.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using SmartFrame.Generic;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces;
using System;
using System.Windows;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SEC = SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    public class UnknownSerialsBoxDrawable : DX3DPrimitive, IDrawable, IDrawingDrawable
    {
        #region Statics and Constants
        /// <summary>
        /// Formats a value as 0x followed by eight upper-case hex digits, e.g. 6699 becomes
        /// 0x00001A2B.
        /// </summary>
        private static string hexFormat = "0x{0:X8}";

        #endregion

        #region Public Properties
        /// <summary>
        /// getMessage lists these keys in enumeration order; changing the dictionaries' contents
        /// does not set isDirty, so the box only changes on its next dirty update.
        /// </summary>
        public System.Collections.Generic.Dictionary<uint, int> UnknownSerials
        {
            get;
            set;
        }
        public System.Collections.Generic.Dictionary<uint, int> UnknownTMIBSerials
        {
            get;
            set;
        }

        private bool offsetBox = false;
        /// <summary>
        /// Setting this always marks the box dirty, even when the value is unchanged; when true,
        /// all three objects are moved down.
        /// </summary>
        public bool OffsetBox {
            get {
                return offsetBox;
            }
            set {
                offsetBox = value;
                isDirty = true;
            }
        }
        #endregion

        public UnknownSerialsBoxDrawable() : base()
        {
            UnknownSerials = new System.Collections.Generic.Dictionary<uint, int>();
            UnknownTMIBSerials = new System.Collections.Generic.Dictionary<uint, int>();
        }

        #region IDrawable Members

        public override void initDX3D(IDX3DRenderer renderer)
        {
            base.initDX3D(renderer);
        }

        public override void deInitDX3D(IDX3DRenderer renderer)
        {
            base.deInitDX3D(renderer);
        }

        /// <summary>
        /// The first draw after initialization creates the three objects and fills them; later
        /// draws refresh them only while isDirty is set.
        /// </summary>
        public override void draw(IDX3DRenderer renderer)
        {

            if (!DX3DInitialized || null == renderer)
            {
                return;
            }
            if (renderer.hasAny(this))
            {
                //updating existing components only
                if (isDirty)
                {
                    updateUnknownSerialsDX3D(renderer);
                    isDirty = false;
                }
            }
            else
            {
                DX3DText oTextTitle = new DX3DText();
                DX3DText oTextMessages = new DX3DText();
                DX3DTextWithBackground oMessageBackground = new DX3DTextWithBackground();

                try
                {
                    #region create new
                    // create text
                    oTextMessages.Text = string.Empty;
                    // Both text objects start empty; updateUnknownSerialsDX3D fills their text and
                    // positions by list index.
                    oTextMessages.Color = global::SmartFrame.Modules.View.TMEMConfigurator.Helper.EMCONSTS.PROXY_TEXT_COLOR_ERROR;

                    oTextTitle.Text = string.Empty;
                    oTextTitle.Color = global::SmartFrame.Modules.View.TMEMConfigurator.Helper.EMCONSTS.PROXY_TEXT_COLOR_DEFAULT;
                    oTextTitle.Position = new System.Drawing.Point(0, 25);

                    //create message background
                    oMessageBackground.Center = new Vector3(0.0f, 0.0f, 0.0f);
                    oMessageBackground.Color = global::SmartFrame.Modules.View.TMEMConfigurator.Helper.EMCONSTS.PROXY_TEXT_BACKGROUND_COLOR_TRANSPARENT_100;
                    oMessageBackground.Position = new Vector3(0.0f, 0.0f, 0.0f);
                    // Each box gets its own black background texture; the background's text color
                    // is transparent, so it carries the combined text without showing it.
                    oMessageBackground.Texture = new Microsoft.DirectX.Direct3D.Texture(renderer.DX3Ddevice, SEC.BackgroundBlack, Usage.None, Pool.Managed);
                    oMessageBackground.Sprite = new Microsoft.DirectX.Direct3D.Sprite(renderer.DX3Ddevice);
                    oMessageBackground.Text = string.Empty;
                    oMessageBackground.TextColor = System.Drawing.Color.Transparent;

                    // store the drawing object in the renderer
                    renderer.update(this, new System.Collections.Generic.List<IDX3DObject>() { oTextMessages, oTextTitle, oMessageBackground });
                    #endregion

                    //Update texts and text backgrounds
                    updateUnknownSerialsDX3D(renderer);
                }
                catch
                {
                    // remove the object from the queue
                    renderer.remove(this, oMessageBackground);
                    renderer.remove(this, oTextMessages);
                    renderer.remove(this, oTextTitle);
                }
            }
        }

        /// <summary>
        /// Rewrites the stored objects from getMessage. Any exception ends the update silently, and
        /// objects already changed keep their new values.
        /// </summary>
        private void updateUnknownSerialsDX3D(IDX3DRenderer renderer)
        {
            try
            {
                if (renderer == null)
                {
                    return;
                }

                // let's only do this if we find the proper object
                System.Collections.Generic.List<IDX3DObject> objects = renderer.get(this);

                // Indexes follow the order stored in draw: index 0 gets the hint, index 1 the
                // serial list and index 2 the background. With fewer than three stored objects
                // nothing changes.
                if (objects != null && objects.Count >= 3)
                {
                    string backgroundText = string.Empty;
                    string messageText = getMessage();

                    if ((objects[0] as DX3DText) is DX3DText oTextTitle)
                    {
                        // With OffsetBox the y positions scale by the renderer's pixel factor,
                        // e.g. 125 at 1.25 gives 156 and 150 at 1.25 gives 187.5, which
                        // Convert.ToInt32 rounds to 188. Without it they stay at 5 and 30; the
                        // background's 120 is not scaled.
                        oTextTitle.Position = (OffsetBox) ?
                            new System.Drawing.Point(5, Convert.ToInt32(125 * (renderer as IDpiScaling).DpiScalingToPixel)) :
                            new System.Drawing.Point(5, 5);

                        // The topology hint, followed by a blank line, appears only when at least
                        // one unknown serial is listed.
                        string messageHint = (!messageText.Equals(string.Empty)) ? SEC.str_ConnectionProxy_CheckTopology + System.Environment.NewLine + System.Environment.NewLine : string.Empty;
                        oTextTitle.Text = messageHint;
                        backgroundText += messageHint;
                    }

                    if ((objects[1] as DX3DText) is DX3DText oTextMessages)
                    {
                        oTextMessages.Text = messageText;
                        oTextMessages.Position = (OffsetBox) ?
                            new System.Drawing.Point(5, Convert.ToInt32(150 * (renderer as IDpiScaling).DpiScalingToPixel)) :
                            new System.Drawing.Point(5, 30);
                        backgroundText += messageText;
                    }

                    if ((objects[2] as DX3DTextWithBackground) is DX3DTextWithBackground oMessageBackground)
                    {
                        // The background's text is the hint plus the list, the same text the two
                        // text objects show together.
                        oMessageBackground.Text = backgroundText;
                        oMessageBackground.Position = (OffsetBox) ?
                            new Vector3(0.0f, 120.0f, 0.0f) :
                            new Vector3(0.0f, 0.0f, 0.0f);
                    }
                }
            }
            catch { }
        }

        #endregion

        #region IDrawingDrawable Members

        public void draw(System.Windows.Media.DrawingContext dc)
        {
        }

        #endregion

        #region IDX3DRenderer Draw
        public void draw(System.Drawing.Graphics graphics)
        {
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Builds one section per non-empty dictionary: a header, one line per key, then two
        /// newlines. One unknown serial 6699 gives the header, a newline, another newline,
        /// 0x00001A2B and two final newlines. With both dictionaries empty it returns an empty
        /// string, which also suppresses the hint.
        /// </summary>
        private string getMessage()
        {
            string messageText = string.Empty;

            if (UnknownSerials.Count > 0)
            {
                messageText += SEC.str_ConnectionProxy_UnkownSerialsFound + System.Environment.NewLine;
                foreach (uint uiSerial in UnknownSerials.Keys)
                {
                    // The int cast keeps the bits, so X8 prints the same eight digits as the
                    // unsigned value, e.g. 0xFFFFFFFF stays FFFFFFFF.
                    int intSerial = (int)uiSerial;
                    messageText += System.Environment.NewLine + string.Format(hexFormat, intSerial);
                }
                messageText += System.Environment.NewLine + System.Environment.NewLine;
            }
            if (UnknownTMIBSerials.Count > 0)
            {
                messageText += SEC.str_ConnectionProxy_UnkownTMIBSerialsFound + System.Environment.NewLine;
                foreach (uint uiSerial in UnknownTMIBSerials.Keys)
                {
                    int intSerial = (int)uiSerial;
                    messageText += System.Environment.NewLine + string.Format(hexFormat, intSerial);
                }
                messageText += System.Environment.NewLine + System.Environment.NewLine;
            }

            return messageText;
        }
        #endregion
    }

    /// <summary>
    /// Txt[i] is drawn around Positions[i]; draw reads Txt for every index of Positions, so Txt
    /// must be at least as long.
    /// </summary>
    public class GenericTextDrawable : DX3DPrimitive, IDrawable, IDrawingDrawable
    {
        #region Public Properties
        public System.Windows.Point[] Positions
        {
            get; set;
        }
        public string[] Txt
        {
            get; set;
        }
        #endregion

        public GenericTextDrawable() : this(new Point[] { }, new string[] { }) { }
        public GenericTextDrawable(Point[] pos, string[] txt) : base() { Positions = pos; Txt = txt; }

        #region IDrawable Members

        public override void initDX3D(IDX3DRenderer renderer)
        {
            base.initDX3D(renderer);
        }

        public override void deInitDX3D(IDX3DRenderer renderer)
        {
            base.deInitDX3D(renderer);
        }

        /// <summary>
        /// The first draw creates one labeled background per position, places it and stores it.
        /// Afterwards a dirty flag only re-places the labels and refreshes their fonts; the texts
        /// set at creation stay.
        /// </summary>
        public override void draw(IDX3DRenderer renderer)
        {

            if (!DX3DInitialized || renderer == null)
            {
                return;
            }
            if (renderer.hasAny(this))
            {
                //updating existing components only
                if (isDirty)
                {
                    System.Collections.Generic.List<IDX3DObject> backs = renderer.get(this);

                    if (backs != null && backs.Count > 0)
                    {
                        updateText(backs, renderer as IDpiScaling);
                    }
                    isDirty = false;
                }
            }
            else
            {
                // If creating any object fails, including when Txt is shorter than Positions, the
                // exception is swallowed before renderer.update, so nothing is stored for this
                // drawable.
                try
                {
                    System.Collections.Generic.List<IDX3DObject> backs = new System.Collections.Generic.List<IDX3DObject>();

                    for (int i = 0; i < Positions.Length; i++)
                    {
                        DX3DTextWithBackground oBackground = new DX3DTextWithBackground();

                        oBackground.Center = new Vector3(0.0f, 0.0f, 0.0f);
                        oBackground.Color = global::SmartFrame.Modules.View.TMEMConfigurator.Helper.EMCONSTS.PROXY_TEXT_BACKGROUND_COLOR_TRANSPARENT_100;
                        oBackground.Texture = new Microsoft.DirectX.Direct3D.Texture(renderer.DX3Ddevice, SEC.BackgroundBlack, Usage.None, Pool.Managed);
                        oBackground.Sprite = new Microsoft.DirectX.Direct3D.Sprite(renderer.DX3Ddevice);
                        oBackground.Text = Txt[i];
                        oBackground.TextColor = System.Drawing.Color.Black;

                        // store the drawing object in the renderer
                        backs.Add(oBackground);
                    }

                    updateText(backs, renderer as IDpiScaling);

                    renderer.update(this, backs);
                }
                catch { }
            }
        }


        /// <summary>
        /// Centers each label on its point by estimating its width as 0.8 times the font size per
        /// character. A font size of 10 and text ABCD give 8 × 4 = 32, so X is Positions[i].X − 16;
        /// Z is fixed at 1000.
        /// </summary>
        private void updateText(System.Collections.Generic.List<IDX3DObject> iList, IDpiScaling dpiScaling)
        {
            for (int i = 0; i < Positions.Length && i < iList.Count; i++)
            {
                if ((iList[i] as DX3DTextWithBackground) is DX3DTextWithBackground oText)
                {
                    System.Drawing.Font font = oText.Prototype ?? EMCONSTS.PROXY_FONT_DEFAULT;
                    double fontSize = font.Size * 0.8;

                    double positionX = Positions[i].X - (fontSize * Txt[i].Length) / 2;
                    oText.Position = new Vector3((float)positionX, (float)Positions[i].Y, 1000);

                    float size = font.Size;

                    // The font is rebuilt only when it is missing or differs by more than 2 points
                    // from the prototype size, which avoids creating a new Font on every update.
                    if (oText.Font == null || 2.0f < Math.Abs(oText.Font.Size - size))
                    {
                        oText.Font = new System.Drawing.Font(font.FontFamily, size, font.Style);
                    }
                }
            }
        }

        #endregion

        #region IDrawingDrawable Members

        public void draw(System.Windows.Media.DrawingContext dc)
        {
        }

        #endregion

        #region IDX3DRenderer Draw
        public void draw(System.Drawing.Graphics graphics)
        {
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// True when there is at least one position and a text for each.
        /// </summary>
        private bool DataValid
        {
            get
            {
                return Positions.Length > 0 && Positions.Length <= Txt.Length;
            }
        }
        #endregion
    }
}
