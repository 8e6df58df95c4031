/*
 * Parses a specification file from a byte buffer and fills in the base class's hooks. Version
 * problems and exceptions are reported through ErrorManager, channel names are passed through
 * brand translation, and names are given a numeral prefix per interface. Create is the only way to
 * get an instance because the constructor is private, and it returns null when parsing fails.
 */
using System;
using SmartFrame.Modules.DataPro.Interpretation.Properties;
using SmartFrame.App.Manager;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Generic.TypeConverters;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    public class NORVOLINFile : SmartFrame.Basic.CANSpec.NORVOLINFile
    {
        public static NORVOLINFile Create(byte[] buffer, bool useExactVersionOnly)
        {
              var file = new NORVOLINFile(buffer);
              if (!file.parseBuffer(useExactVersionOnly))
              {
                  return null;
              }

              return file;
        }

        private NORVOLINFile(byte[] buffer)
              : base(buffer)
        {
        }

        protected override bool CheckVersion(bool useExactVersionOnly)
        {
              var versionStatus = base.GetVersionStatus();
              // A negative status is treated as unsupported and rejected with an error.
              if (0 > versionStatus)
              {
                  ErrorManager.Instance.HandleError(string.Format(Resources.str_UnsupportedCANSpec,
                      Version,
                      2000,
                      2100),
                      SwitchLevel.Error);
                  return false;
              }
              else if (0 < versionStatus)
              {
                  // A positive status is reported. It is an error that rejects the file when only
                  // the exact version is allowed, and otherwise a warning that still lets parsing
                  // go on.
                  ErrorManager.Instance.HandleError(
                      string.Format(Resources.str_FutureCANSpec, Version, 2018),
                      useExactVersionOnly ? SwitchLevel.Error : SwitchLevel.Warning);
                  if (useExactVersionOnly)
                  {
                      return false;
                  }
              }

              return true;
        }

        protected override void HandleException(Exception ex)
        {
              ErrorManager.Exception(ex, SwitchLevel.Error);
        }

        protected override string AdjustChannelName(string name)
        {
              return SmartFrame.App.Properties.Brand.Translate(name);
        }

        protected override string AdjustNameForIfc(string name, int ifcID)
        {
              // Interface IDs of zero or less keep the name unchanged.
              if (0 >= ifcID)
              {
                  return name;
              }

              var prefix = RomanNumeralConverter.GetRomanNumeralPrefix("_", ifcID);
              // The check stops the prefix from being added twice when a name already has it.
              if (!name.StartsWith(prefix))
              {
                  return prefix + name;
              }

              return name;
        }
    }
}
