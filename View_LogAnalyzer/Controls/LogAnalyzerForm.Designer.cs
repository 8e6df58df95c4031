using SmartFrame.App.Properties;
using SmartFrame.App.View;
using SmartFrame.WPF.Controls;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms.Integration;

namespace SmartFrame.Modules.View.LogAnalyzer.Controls
{
    public class LogAnalyzerForm : SmartFrameForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        private CustomElementHost customElementHost1;
        private LogAnalyzerWPF logAnalyzerWPF1;

        public LogAnalyzerWPF LogAnalyzer { get => logAnalyzerWPF1; }

        public LogAnalyzerForm()
        {
            InitializeComponent();

            Text = Brand.Translate(Properties.Resources.ModuleName);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            logAnalyzerWPF1.UdateSorting();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (customElementHost1.Child is FrameworkElement fw)
                {
                    SizeChangedEventHandler eventref = (SizeChangedEventHandler)Delegate.CreateDelegate(typeof(SizeChangedEventHandler), customElementHost1, "childFrameworkElement_SizeChanged");
                    fw.SizeChanged -= eventref;
                }

                if (disposing)
                {
                    logAnalyzerWPF1?.Dispose();
                    components?.Dispose();

                    if (!customElementHost1.IsDisposed)
                    {
                        customElementHost1.Child = null;
                        customElementHost1.Parent = null;
                        customElementHost1.Dispose();
                    }
                    customElementHost1 = null;
                }

                base.Dispose(disposing);
            }
            catch
            { 
            }
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            customElementHost1 = new CustomElementHost();
            logAnalyzerWPF1 = new LogAnalyzerWPF();
            SuspendLayout();
            // 
            // customElementHost1
            // 
            customElementHost1.Dock = System.Windows.Forms.DockStyle.Fill;
            customElementHost1.Location = new System.Drawing.Point(0, 0);
            customElementHost1.Name = "customElementHost1";
            customElementHost1.Size = new System.Drawing.Size(292, 266);
            customElementHost1.TabIndex = 1;
            customElementHost1.TabStop = false;
            customElementHost1.Text = "customElementHost1";
            customElementHost1.Child = logAnalyzerWPF1;
            // 
            // LogAnalyzerForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(292, 266);
            Controls.Add(customElementHost1);
            Name = "LogAnalyzerForm";
            Text = "LogAnalyzerForm";
            ResumeLayout(false);
        }

        #endregion Component Designer generated code
    }
}
