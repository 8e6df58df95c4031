/*
 * Defines a list item for the sequence editor whose visibility overrides decide which parts of a
 * row appear. Mode, fixed and remove controls always show, while free, value and run read/write
 * controls stay collapsed. The CAN and device fields appear only when both ShowTargetLine and the
 * master dialog's IsTMC are true. The constructor adds nothing beyond the base.
 */
using SmartFrame.Modules.View.SequenceCommander;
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
   public class SequenceEditorSequenceItem : SMSCommandListItem
      {
         public SequenceEditorSequenceItem() : base()
            {
 
            }
         
         override public Visibility CANVisibility
            {
            get 
               {
               // Both conditions must hold; with ShowTargetLine true but IsTMC false the field
               // stays collapsed. The empty setter ignores assignments, so the value is always
               // recomputed.
               return ShowTargetLine && MasterDialog.IsTMC ? Visibility.Visible : Visibility.Collapsed; 
               }
            set 
               { 
               } 
            }
         override public Visibility DevVisibility
            {
            get
               {
               // Uses the same condition as CANVisibility, so the CAN and device fields always
               // show or hide together.
               return ShowTargetLine && MasterDialog.IsTMC ? Visibility.Visible : Visibility.Collapsed;
               }
            set
               {
               }
            }
         
         override public Visibility ModeVisibility { get { return Visibility.Visible; } }

         override public Visibility FixedVisibility { get { return Visibility.Visible; } }

         override public Visibility Free { get { return Visibility.Collapsed; } }

         override public Visibility ValueVisibility { get { return Visibility.Collapsed; } }

         override public Visibility RemoveVisibility { get { return Visibility.Visible; } }

         override public Visibility RunRWVisibility { get { return Visibility.Collapsed; } }

      }
   }
