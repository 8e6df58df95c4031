using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;

using SmartFrame.App.View;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.RALBETOCommand;
using SmartFrame.WPF.Controls;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace SmartFrame
{
  namespace Modules
  {
    namespace View
    {
      namespace DebugRecorder
      {
        public partial class DebugRecorderForm : SmartFrameForm
        {
          #region PrivateMemberVariables
          public CommandEventHandler CommandEvent;
          #endregion Variables

          public DebugRecorderForm()
          {
            InitializeComponent();
          }

          /// <summary>
          /// Reacts on events, thrown by debug recorder.
          /// Forwards the event information to any listener which subscribed!
          /// </summary>
          /// <param name="source">Object which sent the message.</param>
          /// <param name="e">CommandEventArgs, comprising Command, State, Destination</param>
          private void OnDataRecorderCommand(Object source, CommandEventArgs e)
          {
            if (this.CommandEvent != null)
            {
              CommandEvent(source, e); // forward the CommandEventArgs to a subscriber!
            }
          }

          #region Destructors
          protected override void Dispose( bool disposing )

          {
            if ( this.elementHost1 == null )
            {
              base.Dispose( disposing );
              return;
            }

            // detach event handler for any child framework element
            FrameworkElement childFrameworkElement = this.elementHost1.Child as FrameworkElement;

            if ( childFrameworkElement != null )
            {
              SizeChangedEventHandler del = Delegate.CreateDelegate( typeof( SizeChangedEventHandler ), this.elementHost1, "childFrameworkElement_SizeChanged" ) as SizeChangedEventHandler;
              childFrameworkElement.SizeChanged -= del;
            }

            // remove parent to release reference to any managed WPF object
            this.elementHost1.Child = null;

            if ( disposing )
            {
              if ( this.debugRecorderWPF != null )
              {
                this.debugRecorderWPF.Dispose();
              }

              if ( components != null )
              {
                components.Dispose();
              }
            }

            base.Dispose( disposing );
            this.elementHost1.Dispose();
            this.elementHost1.Parent = null;
            this.elementHost1 = null;
          }
          #endregion

          #region WindowsFormDesigner
          private void InitializeComponent()
          {
            this.elementHost1 = new CustomElementHost();
            this.debugRecorderWPF = new ControllerWPF();
            this.SuspendLayout();
            this.elementHost1.Dock = DockStyle.Fill;
            this.elementHost1.Location = new Point( 0, 0 );
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new Size( 292, 266 );
            this.elementHost1.TabIndex = 1;
            this.elementHost1.TabStop = false;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.Child = this.debugRecorderWPF;
            this.AutoScaleDimensions = new SizeF( 6F, 13F );
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size( 292, 266 );
            this.Controls.Add( this.elementHost1 );
            this.Name = "DebugRecorderForm";
            this.Text = Properties.Resources.DebugRecorder;
            this.ResumeLayout( false );
          }

          private IContainer components;
          private ControllerWPF debugRecorderWPF;
          private CustomElementHost elementHost1;
          #endregion
        }
      }
    }
  }
}
