/*
 * Defines a list item for sending that shows fixed fields and owns a ready-made edit item. The
 * constructor hides the name, top separator and dirty marker. It then builds a sequence item aimed
 * at the "$CAN"/"$SENSORID" target in read-only mode. Init adds a subscription to the master
 * dialog's property changes, and the visibility overrides fix which parts of the row appear.
 */
using SmartFrame.Modules.View.SequenceCommander;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using SmartFrame.App;
using SmartFrame.Util;
using SmartFrame.Generic;
using SmartFrame.WPF.Controls;
using SmartFrame.App.Settings.Module.DataPro;
using SmartFrame.Modules.View.SMSCommand;
using System.Windows.Media.Animation;

namespace SmartFrame.Modules.View.SequenceCommander.Controls
   {
   public class SendItem : SMSCommandListItem
      {
         public SendItem()
            : base()
            {
               CmdNameShadow.Visibility = CmdName.Visibility = Visibility.Collapsed;
               TopSeparator.Visibility = Visibility.Collapsed;
               StatusDirty.Visibility = Visibility.Collapsed;
               // The item starts with its own edit item, so it has a target and read/write mode
               // from construction onward.
               instance = new SequenceCommanderEditItem();
               instance.Item = new SMSSequenceItem
            {
               Target = new SMSCommandTarget("$CAN", "$SENSORID"),
               RWMode = new SMSRWModeForCommander(false, ReadWriteModes.ReadOnly)
            };
            }

         public override void Init(SequenceCommanderEditItem item, SequenceCommanderWPF MasterDialog)
            {
            // Base initialisation runs first; afterwards the item subscribes to PropertyChanged on
            // the dialog passed in, so it reacts to that dialog's notifications.
            base.Init(item, MasterDialog);
         
            (MasterDialog as SequenceCommanderWPF).PropertyChanged += new PropertyChangedEventHandler(MasterDialog_PropertyChanged);
            }
         



         /// <summary>
         /// The CAN field is always visible on a send item, unlike the sequence editor item where
         /// it depends on ShowTargetLine and IsTMC.
         /// </summary>
         public override Visibility CANVisibility
            {
            get 
               { 
               return Visibility.Visible; 
               }
            }
         /// <summary>
         /// Visible only when the master dialog reports IsTMC; the setter discards assignments, so
         /// the value is always computed from the dialog.
         /// </summary>
         public override Visibility DevVisibility
            {
            get 
               {
               return MasterDialog.IsTMC ? Visibility.Visible : Visibility.Collapsed;
               }
            set 
               { 
               } 
            }
         override public Visibility RunVisibility { get { return Visibility.Visible; } }

         override public Visibility RunRWVisibility {  get {return Visibility.Visible;  } }
         
         override public Visibility Free { get { return Visibility.Collapsed; } }

         override public Visibility ValueVisibility { get { return Visibility.Collapsed; } }

         override public Visibility StatusVisibility { get { return Visibility.Collapsed; } }

      }
   }
