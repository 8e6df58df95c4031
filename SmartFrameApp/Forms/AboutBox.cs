/*
 * Runs one form in three modes, chosen by the ShowAs setters before the form loads: a registration
 * dialog, a startup splash with a progress bar, or a plain about box. In registration mode, Load
 * shows the six request-code words as 8-digit hex. The user can send those words through
 * CodeRequestForm and the clipboard, then type or paste six access-code words, which btnOK_Click
 * parses back into the array exposed by RegisterAccessCode. In startup mode, a caller drives
 * UpdateStartUpStatus while its own work runs on the UI thread. TransparentLabel draws its text
 * over whatever its parent has painted beneath it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Globalization;
using SmartFrame.App.Properties;

namespace SmartFrame.App.Forms
{
    public partial class AboutBox : Form
    {
        /// <summary>
        /// Static, so every AboutBox instance shows the same logo bitmap object.
        /// </summary>
        private static Bitmap logo_large_bitmap = SmartFrame.App.Properties.Resources.Logo_Large;

        /// <summary>
        /// Holds six words that Load shows as hex; RegisterRequestCode replaces the whole array, so
        /// a caller must supply at least six entries before the form loads.
        /// </summary>
        private uint[] registerRequestCode = new uint[6];

        /// <summary>
        /// Filled by btnOK_Click; the getter returns this same array, so a caller reads the parsed
        /// values after the dialog closes.
        /// </summary>
        private uint[] registerAccessCode = new uint[6];

        public AboutBox()
        {
            InitializeComponent();

            // Chained assignments give the logo area and its containers the brand colour, which
            // then flows on to the remaining panels and the progress bar.
            pictureBox1.BackColor = flowLayoutPanel1.BackColor = panel1.BackColor = Brand.LogoBackground;
            progStartupBar.BackColor = pnlStartup.BackColor = pnlRegistration.BackColor = pictureBox1.BackColor;
        }

        public string VersionText
        {
            get { return lblVersion.Text; }
            set { lblVersion.Text = value; }
        }

        /// <summary>
        /// Read only in AboutBox_Load, so it must be set before the form is shown; if both modes
        /// are set, registration wins.
        /// </summary>
        public bool ShowAsRegistrationDialog
        {
            set
            {
                this.showAsRegistrationDialog = value;
            }
        }

        public bool ShowAsStartUpDialog
        {
            set
            {
                this.showAsStartUpDialog = value;
            }
        }

        private bool showAsRegistrationDialog;

        private bool showAsStartUpDialog;

        /// <summary>
        /// The bar keeps its default 0 to 100 range, so values outside it are ignored rather than
        /// passed on to the control.
        /// </summary>
        public void UpdateStartUpStatus(int percentage, string stateString)
        {
            if (percentage == 5)
            {
                lblVersion.Invalidate();
                lblCopyright.Invalidate();
                this.Refresh();
            }

            if (percentage >= 0 && percentage <= 100)
            {
                progStartupBar.Value = percentage;
                progStartupBar.Invalidate();
            }
            // An empty string keeps the previous status text, so a caller can move the bar alone
            // by passing string.Empty.
            if (stateString != string.Empty)
            {
                lblStartUpStatus.Text = stateString;
            }

            // Pumps pending window messages so the new bar value and text appear while the caller
            // keeps the UI thread busy.
            Application.DoEvents();
        }

        private void AboutBox_Load(object sender, EventArgs e)
        {

            // Any failure while applying brand colours is swallowed, leaving the colours set by
            // the designer and the constructor.
            try
            {
                this.pictureBox1.Image = logo_large_bitmap;

                var backgroundColor = Brand.LogoBackground;
                this.BackColor = backgroundColor;
                this.pictureBox1.BackColor = backgroundColor;
                this.pnlRegistration.BackColor = backgroundColor;
                this.pnlStartup.BackColor = backgroundColor;
                this.lblStartUpStatus.BackColor = backgroundColor;
                this.lblRegistrationRequestCode.BackColor = backgroundColor;
                this.lblRegistrationAccessCode.BackColor = backgroundColor;
                this.progStartupBar.BackColor = backgroundColor;
            }
            catch (Exception) { }

            // Both panels start hidden and at most one is shown again below; the flow layout then
            // closes the gap left by the hidden panel.
            pnlRegistration.Visible = false;
            pnlStartup.Visible = false;


            btnCopyRequestCode.Visible = showAsRegistrationDialog;
            btnPasteAccessCode.Visible = showAsRegistrationDialog;

            if (this.showAsRegistrationDialog)
            {
                this.pnlRegistration.Visible = true;

                this.lblRegistrationRequestCode.Text = Properties.Resources.stringRegistrationRequestCode;
                this.lblRegistrationAccessCode.Text = Properties.Resources.stringRegistrationAccessCode;
                this.btnCopyRequestCode.Text = Properties.Resources.btnCopyRequestCode;
                this.btnPasteAccessCode.Text = Properties.Resources.btnPasteAccessCode;

                // X8 gives fixed-width uppercase hex, e.g. 255 becomes "000000FF", which fits the
                // boxes' MaxLength of 8.
                this.txtRequestCode0.Text = registerRequestCode[0].ToString("X8");
                this.txtRequestCode1.Text = registerRequestCode[1].ToString("X8");
                this.txtRequestCode2.Text = registerRequestCode[2].ToString("X8");
                this.txtRequestCode3.Text = registerRequestCode[3].ToString("X8");
                this.txtRequestCode4.Text = registerRequestCode[4].ToString("X8");
                this.txtRequestCode5.Text = registerRequestCode[5].ToString("X8");

                this.Text = Properties.Resources.stringRegistration;

                this.btnOK.Text = Properties.Resources.btnRegister;
                this.btnCancel.Text = Properties.Resources.Cancel;
            }
            else if (this.showAsStartUpDialog)
            {
                this.pnlStartup.Visible = true;
                this.Text = Properties.Resources.title_StartUpDialog;
            }
            else
            {
                this.Text = Properties.Resources.title_AboutBox;
            }

            this.lblVersion.BringToFront();

            string name = Brand.Translate("Traffic UI");
            // Builds the header as the translated name, a bar, and the enum name of the current
            // protection switch.
            string forced = name + " | " + Enum.GetName(typeof(Manager.Helper.ProtectionHelper.ProtectionSwitches), 
                                                    Manager.Helper.ProtectionHelper.Instance.ProtectionSwitch);

            // The " (US)" suffix is added only when the switch is full_registry and the US
            // registration flag is also set.
            if (Manager.Helper.ProtectionHelper.Instance.ProtectionSwitch == Manager.Helper.ProtectionHelper.ProtectionSwitches.full_registry && Manager.Helper.ProtectionHelper.Instance.isRegisteredUS)
            {
                forced += " (US)";
            }

            lblApp.Text =  forced;

            lblVersion.Text = "v " + Assembly.GetEntryAssembly().GetName().Version.ToString();
            lblCopyright.Text = "Copyright © 2009-2025";
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Switching TopMost on and then off brings a modal dialog to the front without leaving
            // it always on top.
            if (this.Modal)
            {
                this.TopMost = true;
                this.TopMost = false;
            }
        }

        public uint[] RegisterRequestCode
        {
            set
            {
                this.registerRequestCode = value;
            }
        }

        public uint[] RegisterAccessCode
        {
            get
            {
                return this.registerAccessCode;
            }
        }

        /// <summary>
        /// Each box is parsed as hex without a "0x" prefix, e.g. "000000ff" gives 255. Parsing
        /// stops at the first empty, non-hex or too-large entry; boxes already parsed keep their
        /// new values and the exception message is shown.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                registerAccessCode[0] = uint.Parse(txtRegistrationAccess0.Text,
                                                   System.Globalization.NumberStyles.HexNumber);
                registerAccessCode[1] = uint.Parse(txtRegistrationAccess1.Text,
                                                   System.Globalization.NumberStyles.HexNumber);
                registerAccessCode[2] = uint.Parse(txtRegistrationAccess2.Text,
                                                   System.Globalization.NumberStyles.HexNumber);
                registerAccessCode[3] = uint.Parse(txtRegistrationAccess3.Text,
                                                   System.Globalization.NumberStyles.HexNumber);
                registerAccessCode[4] = uint.Parse(txtRegistrationAccess4.Text,
                                                   System.Globalization.NumberStyles.HexNumber);
                registerAccessCode[5] = uint.Parse(txtRegistrationAccess5.Text,
                                                   System.Globalization.NumberStyles.HexNumber);

               
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        private void AboutBox_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void btnCopyRequestCode_Click(object sender, EventArgs e)
        {
            // The six request words are joined with single spaces; this same string goes into the
            // message body and onto the clipboard.
            string strRequestCode = txtRequestCode0.Text + " " +
                                    txtRequestCode1.Text + " " +
                                    txtRequestCode2.Text + " " +
                                    txtRequestCode3.Text + " " +
                                    txtRequestCode4.Text + " " +
                                    txtRequestCode5.Text;

            string protectorName, emailPart;
            protectorName = Brand.Translate("Branetor");

            emailPart = Brand.RegisterMailAddress;

            // Fills the intro resource with the translated protector name, the support group and
            // the registration mail address, in that order.
            string strMessageIntro = string.Format(Properties.Resources.str_RequestRegistrationIntro, protectorName, 
                                                                                                    Brand.TMSupportGroup, emailPart);

            string strMessageBody = string.Format(Properties.Resources.str_RequestRegistrationBody, strRequestCode, 
                                                                                                    protectorName);

            // The request form is shown modally and disposed before the clipboard copy is tried.
            var form = new Forms.CodeRequestForm(strMessageIntro, strMessageBody, emailPart);
            var result = form.ShowDialog();
            form.Dispose();

            try
            {
                // Clipboard errors are ignored, because the code has already been shown in the
                // request form.
                Clipboard.SetText(strRequestCode);
            }
            catch { }
        }

        private void btnPasteAccessCode_Click(object sender, EventArgs e)
        {
            try
            {               
                string accessCode = Clipboard.GetText();

                // Spaces and line breaks become dashes before splitting, e.g. "0A1B2C3D
                // 11223344\r\nAABBCCDD" splits into three tokens.
                accessCode = accessCode.Replace(" ", "-");
                accessCode = accessCode.Replace("\n", "-");
                accessCode = accessCode.Replace("\r", "-");
          
                // RemoveEmptyEntries drops the empty pieces left by runs of separators such as
                // "\r\n" or ", ".
                var result = accessCode.Split(new char[] { '\n', '\r', ' ', '\t', '-', ',', ';' },
                                              StringSplitOptions.RemoveEmptyEntries);

                // Tokens fill the boxes in order; tokens past the sixth are ignored, and boxes
                // with no token keep their text. Text set here is not cut to MaxLength, so a long
                // token is only rejected later by btnOK_Click.
                if (result.Length > 0)
                {
                    txtRegistrationAccess0.Text = result[0];
                }
                if (result.Length > 1)
                {
                    txtRegistrationAccess1.Text = result[1];
                }
                if (result.Length > 2)
                {
                    txtRegistrationAccess2.Text = result[2];
                }
                if (result.Length > 3)
                {
                    txtRegistrationAccess3.Text = result[3];
                }
                if (result.Length > 4)
                {
                    txtRegistrationAccess4.Text = result[4];
                }
                if (result.Length > 5)
                {
                    txtRegistrationAccess5.Text = result[5];
                }
            }
            catch (Exception) { 
            }
        }
    }

    /// <summary>
    /// A control that paints its text directly over the area its parent has drawn, with no
    /// background of its own.
    /// </summary>
    public class TransparentLabel : Control
    {
        /// <summary>
        /// Used until a caller sets Text; this property hides Control.Text, so only code that
        /// refers to the control as TransparentLabel uses this field.
        /// </summary>
        private string text = "Version: ";

        /// <summary>
        /// Left empty so the control never fills its own background.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }


        private bool bPaintOnce;
        /// <summary>
        /// Works in two passes. On the first pass the control hides itself, has the parent repaint
        /// that rectangle, and shows itself again, which brings on a second paint. The second pass
        /// draws the text over the fresh parent pixels and resets the flag for the next cycle.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!this.bPaintOnce)
            {
                this.bPaintOnce = true;

                this.Visible = false;
                this.Parent.Invalidate(this.Bounds);
                this.Parent.Update();
                this.Visible = true;
            }
            else
            {
                this.bPaintOnce = false;



                Graphics g = e.Graphics;

                // The text is always drawn in 7-point Verdana at offset (1, 1), so a Font set on
                // the control does not change the drawn text.
                Font font = new Font("Verdana", (float)7, FontStyle.Regular);
                SolidBrush brush = new SolidBrush(this.ForeColor);
                g.DrawString(this.text, font, brush, 1, 1);
                g.Dispose();
            }
        }


    }


}
