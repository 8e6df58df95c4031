using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using SmartFrame.Modules;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Module.View;
using SmartFrame.App.Settings;
using SmartFrame.App.View;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.View.DebugRecorder.Properties;

namespace SmartFrame
{
  namespace Modules
  {
    namespace View
    {
      namespace DebugRecorder
      {
        /// <summary>
        /// Module is designed to work in the SmartFrame UI.
        /// Hosts the debug recorder form and provides an output for debug commands.
        /// </summary>
        public class View_DebugRecorder : ViewModule
        {
          #region MemberVariables
          private DebugRecorderSettings settings;
          private TDataSource<SFCommand> commandOutput = new TDataSource<SFCommand>(); // Debug-Commands, we can recive from the Debug-Recorder
          #endregion

          /// <summary>
          /// The module always hosts its own new DebugRecorderForm; callers cannot pass a different
          /// form.
          /// </summary>
          public View_DebugRecorder() // constructor
            : base( new DebugRecorderForm() )
          {
          }

          #region SmartFrameModuleMethods
          public override object Settings
          {
            get => settings;
            set
            {
              // Detach from the previous settings object first, so replacing the settings never
              // leaves the old object calling back into this module.
              if ( settings != null )
              {
                settings.PropertyChanged -= settings_PropertyChanged;
              }

              // A value that is not a DebugRecorderSettings leaves settings null, so no handler is
              // attached and the getter then returns null.
              settings = value as DebugRecorderSettings;

              if ( settings != null )
              {
                settings.PropertyChanged += settings_PropertyChanged;
              }
            }
          }

          public override void CreateDataInterfaces()
          {
            // The command source is created with the field, so repeated calls would add the same
            // instance to dataInterfaces more than once.
            base.dataInterfaces.Add( commandOutput ); // create the module's data interfaces for outgoing debug commands
          }

          protected override void CreateMenuItemList() // create the menu items as list and create and set up the service using that list
          {
            this.tsmiList = new List<ToolStripMenuItem>();
            ToolStripMenuItem tsmi = new ToolStripMenuItem();
            // The single menu entry carries its display options in Tag; it is given no text here.
            tsmi.Tag = new MenuItemHandling( MenuSwitch.Tools, MenuSwitch.NoSubMenu, 0 );
            this.tsmiList.Add( tsmi );
          }
          #endregion

          protected override void UpdateUI( Object sender, DataEventArgs e )
          {
          }

          private void settings_PropertyChanged( object sender, PropertyChangedEventArgs e )
          {
          }
        }
      }
    }
  }
}
