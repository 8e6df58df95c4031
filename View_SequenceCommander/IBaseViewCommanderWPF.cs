/*
 * Declares the contracts between a commander view and its back ends. The view interface covers
 * info, warning and error reporting, item lookup, purge and ensure, new-command creation, property
 * notification, and access to a command connector, a sequence connector and the IsTMC flag. Each
 * connector sends, lists, fetches, updates and removes named commands or sequences.
 */
using System;
using System.Collections.Generic;
using SmartFrame.App;
using SmartFrame.App.Settings;
using System.ComponentModel;
using System.Windows.Controls;
using System.Collections;
using SmartFrame.Util;
using System.Windows;
using SmartFrame.Generic;
using SmartFrame.App.Settings.Module.DataPro;
using SmartFrame.Modules.View.SMSCommand;

namespace SmartFrame.Modules.View.SequenceCommander
   {
   public interface IBaseViewCommanderWPF : INotifyPropertyChanged
      {
         void ResetInfo();
         void Warning(string info);
         void ErrorInfo(string info);
         void ToggleButton_Click(object sender);
         SequenceCommanderEditItem findItem(string name, bool exact);
         bool Purge(string name);
         int commandsCount();
         /// <summary>
         /// cmd defaults to null, so callers may pass only a name.
         /// </summary>
         SMSCommand.SMSCommand getNewCommand(string name, SMSCommand.SMSCommand cmd = null);
         SequenceCommanderEditItem Ensure(SMSCommand.SMSCommand cmd);
         SequenceCommanderEditItem Ensure(SMSCommandSequence seq);
         void NotifyPropertyChanged(object sender, string info);
         ICommanderCommandConnector CommandMaster { get; }
         ICommanderSequenciesConnector SequenceMaster { get; }
         Boolean IsTMC { get; }
      }

   public interface ISettingsHolder
      {
         Object Settings { get; set; }
      }

   /// <summary>
   /// Both connectors inherit ISettingsHolder, so each exposes an untyped Settings object alongside
   /// its named operations.
   /// </summary>
   public interface ICommanderCommandConnector : ISettingsHolder
      {
      /// <summary>
      /// newTO is optional and defaults to null.
      /// </summary>
      bool sendNamedCommand(Object o, SMSCommandTarget target, SMSRWModeForCommander rwMode, Object ParValue, int? newTO = null);
      System.Collections.Generic.IList<string> getCommandList();
      SMSCommand.SMSCommand getNamedCommand(string name);
      bool updateNamedCommand(SMSCommand.SMSCommand cmd, bool isNew);
      bool removeNamedCommand(string name);
      }

   public interface ICommanderSequenciesConnector : ISettingsHolder
      {
      /// <summary>
      /// Unlike sendNamedCommand, this takes a List of parameter values instead of a single value.
      /// </summary>
      bool sendNamedSequence(Object o, SMSCommandTarget target, SMSRWModeForCommander rwMode, List<object> ParValues, int? newTO = null);
      System.Collections.Generic.IList<string> getSequenceList();
      SMSCommandSequence getNamedSequence(string name);
      bool updateNamedSequence(SMSCommandSequence seq, bool isNew);
      bool removeNamedSequence(string name);
      }
   }
