/*
 * Base for all modules. Each one builds its menu item list in the constructor and can create its
 * settings object by reflection. InitModule subscribes to settings changes so a change of
 * "Invisible" refreshes the menus, and Dispose removes that handler again. Parameter commands go
 * through HandleSFCommand_Parameter to the Get or Set handler. Each handler returns a string that
 * is empty on success and holds an error text otherwise, or a tuple. The finally block turns that
 * result into the command's Results list.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using SmartFrame.App.Manager;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module;

namespace SmartFrame.App.Module
{
	public abstract class SmartFrameModule : ISettingsFactory, ISFCommandPublisher, IIdentifier, ISFCommandSubscriber, IDisposable
	{
		/// <summary>
		/// Filled by CreateMenuItemList during construction.
		/// </summary>
		protected List<ToolStripMenuItem> tsmiList;

		/// <summary>
		/// State of a module, used as index of its menu items.
		/// </summary>
		public enum statusState
		{
			WAITING_FOR_INPUT,
		}

		public abstract object Settings { get; set; }

		public List<ToolStripMenuItem> TSMIList
		{
			get
			{
				return tsmiList;
			}
			set
			{
				tsmiList = value;
			}
		}

		public ResourceManager RM { get; set; }

		public SmartFrameModule()
		{
			// Runs before derived constructor bodies, so overrides must not rely on state those
			// bodies set.
			CreateMenuItemList();
		}

		protected abstract void CreateMenuItemList();

		/// <summary>
		/// A new instance of the module's settings class: the ModuleSettings class of the module's
		/// assembly named after the module (HW_CANRS232: CANRS232Settings), else the only one there.
		/// </summary>
		public virtual object CreateSettings()
		{
			Type[] types;
			try
			{
				types = GetType().Assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException exc)
			{
				// Continue with the types that did load; the ones that failed appear as null
				// entries.
				types = exc.Types;
			}
			List<Type> settingsTypes = new List<Type>();
			foreach (Type type in types)
			{
				if (ModuleManager.IsCreatable(type, typeof(ModuleSettings)) && type.GetConstructor(Type.EmptyTypes) != null)
				{
					settingsTypes.Add(type);
				}
			}
			// IndexOf returns -1 without an underscore, so the whole type name is used: "Camera"
			// gives "CameraSettings". Only the first underscore splits, so "A_B_C" gives
			// "B_CSettings".
			string name = GetType().Name.Substring(GetType().Name.IndexOf('_') + 1) + "Settings";
			// No name match and zero or several candidates yield null, so the module gets no
			// settings.
			Type settingsType = settingsTypes.Find(t => t.Name == name) ?? (settingsTypes.Count == 1 ? settingsTypes[0] : null);
			return settingsType == null ? null : Activator.CreateInstance(settingsType);
		}

		public virtual bool InitModulePrerequisite()
		{
			return true;
		}

		public virtual bool InitModule()
		{
			// The cast throws if Settings is not a ModuleSettings. Dispose removes the same
			// handler.
			if (Settings != null)
			{
				((ModuleSettings)Settings).PropertyChanged += settings_InvisiblePropertyChanged;
			}
			return true;
		}

		protected virtual void settings_InvisiblePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Invisible")
			{
				ModuleManager.Instance.UpdateMenus();
			}
		}

		public virtual void Dispose()
		{
			if (Settings != null)
			{
				((ModuleSettings)Settings).PropertyChanged -= settings_InvisiblePropertyChanged;
			}
		}

		public virtual int ID => GetHashCode();

		public virtual SyncAwnserType Notify(ISFCommandPublisher sender, SFCommandMessage message)
		{
			// By default a module gives no answer to published commands.
			return SyncAwnserType.NoAwnser;
		}

		protected virtual void HandleSFCommand_Parameter(SFCommand sfCommand)
		{
			// An empty string stands for success and any other string is an error text.
			object result = string.Empty;
			try
			{
				// The return still runs the finally block, so the error is written to Results.
				if (!(sfCommand.Parameters[0] is SMSModuleParameterDef.Op))
				{
					result = string.Format(SFCommand.SFResult_InvalidParameter, 0);
					return;
				}
				// An Op other than Get or Set leaves the empty result, which is reported as
				// success.
				switch ((SMSModuleParameterDef.Op)sfCommand.Parameters[0])
				{
				case SMSModuleParameterDef.Op.Get:
					result = HandleSFCommand_GetParameter(sfCommand);
					break;
				case SMSModuleParameterDef.Op.Set:
					result = HandleSFCommand_SetParameter(sfCommand);
					break;
				}
			}
			catch
			{
				// Any exception becomes the same "unknown" parameter error, for example an empty
				// Parameters list.
				result = string.Format(SFCommand.SFResult_InvalidParameter, SFCommand.SFResult_InvalidParameter_Unknown);
			}
			finally
			{
				sfCommand.Results.Clear();
				// Success means a non-string result or an empty string. For example "" gives true
				// with result "", and an error text gives false with that text.
				bool success = !(result is string) || string.IsNullOrEmpty(result as string);
				// Tuples carry their own success flag and are unpacked item by item instead.
				if (result is Tuple<bool, object>)
				{
					Tuple<bool, object> pairResult = result as Tuple<bool, object>;
					sfCommand.Results.Add(pairResult.Item1);
					sfCommand.Results.Add(pairResult.Item2);
				}
				else if (result is Tuple<bool, string, object>)
				{
					Tuple<bool, string, object> tripleResult = result as Tuple<bool, string, object>;
					sfCommand.Results.Add(tripleResult.Item1);
					sfCommand.Results.Add(tripleResult.Item2);
					sfCommand.Results.Add(tripleResult.Item3);
				}
				else
				{
					sfCommand.Results.Add(success);
					sfCommand.Results.Add(result);
				}
			}
		}

		protected virtual object HandleSFCommand_GetParameter(SFCommand sfCommand)
		{
			// Needs the Op plus a key or a Type at index 1.
			if (sfCommand.Parameters.Count < 2)
			{
				return string.Format(SFCommand.SFResult_InvalidParameterCount, sfCommand.Parameters.Count);
			}
			if (!(Settings is BaseSettings baseSettings))
			{
				return SFCommand.SFResult_InvalidSettings;
			}
			string settingsKey = sfCommand.Parameters[1] as string;
			if (settingsKey != null)
			{
				// This reserved key returns the whole settings object instead of one entry.
				if ("SMSModuleParameterOpModuleSettings".Equals(settingsKey))
				{
					return new Tuple<bool, object>(true, baseSettings);
				}
				if (!baseSettings.SettingsList.ContainsKey(settingsKey))
				{
					return string.Format(SFCommand.SFResult_InvalidParameter, settingsKey);
				}
				return new Tuple<bool, object>(true, baseSettings.SettingsList[settingsKey]);
			}
			// A Type matches the settings class itself, or exactly one entry whose runtime type is
			// exactly that Type. Two matches give the index 1 error. A null entry value makes
			// GetType throw, and the caller reports that as unknown.
			if (sfCommand.Parameters[1] is Type type)
			{
				if (type.Equals(baseSettings.GetType()))
				{
					return new Tuple<bool, object>(true, baseSettings);
				}
				foreach (KeyValuePair<string, object> settings in baseSettings.SettingsList)
				{
					if (type.Equals(settings.Value.GetType()))
					{
						if (settingsKey != null)
						{
							return string.Format(SFCommand.SFResult_InvalidParameter, 1);
						}
						settingsKey = settings.Key;
					}
				}
				if (settingsKey != null)
				{
					return new Tuple<bool, object>(true, baseSettings.SettingsList[settingsKey]);
				}
			}
			return string.Format(SFCommand.SFResult_InvalidParameter, 1);
		}

		protected virtual object HandleSFCommand_SetParameter(SFCommand sfCommand)
		{
			// Needs the Op, the key and the new value.
			if (sfCommand.Parameters.Count < 3)
			{
				return string.Format(SFCommand.SFResult_InvalidParameterCount, sfCommand.Parameters.Count);
			}
			if (!(sfCommand.Parameters[1] is string settingsKey))
			{
				return string.Format(SFCommand.SFResult_InvalidParameter, 1);
			}
			if (Settings == null)
			{
				// Without settings only the reserved key works, and the value is taken without a
				// type check.
				if ("SMSModuleParameterOpModuleSettings".Equals(settingsKey))
				{
					Settings = sfCommand.Parameters[2];
					return string.Empty;
				}
				return SFCommand.SFResult_InvalidSettings;
			}
			if ("SMSModuleParameterOpModuleSettings".Equals(settingsKey))
			{
				// A replacement must have exactly the current runtime type, and a null value
				// throws in GetType.
				if (sfCommand.Parameters[2].GetType().Equals(Settings.GetType()))
				{
					Settings = sfCommand.Parameters[2];
					return string.Empty;
				}
				return string.Format(SFCommand.SFResult_InvalidParameter, 2);
			}
			if (!(Settings is BaseSettings baseSettings))
			{
				return SFCommand.SFResult_InvalidSettings;
			}
			if (!baseSettings.SettingsList.ContainsKey(settingsKey))
			{
				return string.Format(SFCommand.SFResult_InvalidParameter, settingsKey);
			}
			// object.Equals copes with nulls, and an equal value does not go through set.
			if (!object.Equals(baseSettings.SettingsList[settingsKey], sfCommand.Parameters[2]))
			{
				baseSettings.set(settingsKey, sfCommand.Parameters[2]);
			}
			return string.Empty;
		}
	}
}
