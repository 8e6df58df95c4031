/*
 * Contract for an object holding a SequenceCommanderEditItem and reporting validity of instance,
 * command and sequence.
 */
using System;
using SmartFrame.Modules.View.SMSCommand;


namespace SmartFrame.Modules.View.SequenceCommander.Controls
   {
   public interface IInstanceHolder
      {
      SequenceCommanderEditItem Instance { get; set; }
      Boolean ValidInstance { get; }
      Boolean ValidCommand { get; }
      Boolean ValidSequence { get; }
      }
   }
