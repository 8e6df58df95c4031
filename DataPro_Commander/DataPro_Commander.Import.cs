/*
 * Reads one file chosen by its extension into the settings' named commands and sequences. A .scf
 * file is deserialized as a whole, and its commands and sequences replace any of the same name. A
 * .interface file is parsed, and each content pattern is looked up under its folder and imported
 * again with that interface passed as ifc. Parameter, status and command files are parsed against
 * ifc. Every exception ends as an error text instead of propagating.
 */
namespace SmartFrame.Modules.DataPro.Commander
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization.Formatters.Binary;
    using SmartFrame.App.Manager;
    using SmartFrame.App.Module.IO;
    using static SmartFrame.Basic.SMSInterfaceUtils;

    public partial class DataPro_Commander
    {
        /// <summary>
        /// Imports named commands and sequences from a file written by ExportTo (.scf), or creates named commands
        /// from interface definitions (.interface with its content, .param, .status, .command).
        /// ifc is the interface the content file belongs to (null for a file imported on its own).
        /// Returns an empty string on success, else the reason.
        /// </summary>
        internal object ImportFrom(string path, InterfaceDefinition ifc)
        {
            try
            {
                // Lower-casing lets ".SCF" and ".Interface" match the cases below.
                switch (Path.GetExtension(path).ToLowerInvariant())
                {
                    case scfExt:
                        SMSCommandExchange imported;
                        using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            // Gives null when the stream holds another type, which the check below
                            // reports as invalid.
                            imported = new BinaryFormatter().Deserialize(fs) as SMSCommandExchange;
                        }
                        if (imported == null)
                        {
                            return string.Format(SFCommand.SFResult_InvalidParameter, 1);
                        }
                        // A missing list is treated as empty, so a file with only sequences still
                        // imports.
                        foreach (var cmd in imported.Commands ?? Enumerable.Empty<SmartFrame.Modules.View.SMSCommand.SMSCommand>())
                        {
                            // The indexer replaces a command that already has this name instead of
                            // throwing.
                            this.settings.NamedCommands[cmd.CommandName] = cmd;
                        }
                        foreach (var seq in imported.Sequences ?? Enumerable.Empty<SmartFrame.App.Settings.Module.DataPro.SMSCommandSequence>())
                        {
                            this.settings.NamedSequences[seq.SequenceName] = seq;
                        }
                        return string.Empty;
                    case ".interface":
                        var definition = InterfaceParse(GetDefinitions(path));
                        if (definition == null)
                        {
                            return Properties.Resources.err_InvalidInterfaceFormat + ": " + path;
                        }
                        foreach (string pattern in definition.Content)
                        {
                            // Searches every subfolder of the interface file's folder, and only
                            // the first match of each pattern is imported.
                            var files = Directory.GetFiles(Path.GetDirectoryName(path), pattern, SearchOption.AllDirectories);
                            // Skips the interface file itself, so that it is not imported again
                            // from within its own import.
                            if (files.Any() && !files[0].Equals(path))
                            {
                                this.ImportFrom(files[0], definition);
                            }
                        }
                        return string.Empty;
                    case ".param":
                    case ".status":
                        this.ParamParse(ifc, GetDefinitions(path));
                        return string.Empty;
                    case ".command":
                        foreach (CommandDefinition commandDefinition in Parse<CommandDefinition>(ifc, commandParse, "commands", GetDefinitions(path)))
                        {
                            var command = this.CreateCommand(commandDefinition);
                            // The last argument is true only when no command of this name exists
                            // yet.
                            this.addNamedCommand(string.Empty, 0, command, !this.settings.NamedCommands.ContainsKey(command.CommandName));
                        }
                        return string.Empty;
                    default:
                        // Any other extension gives the invalid-parameter text.
                        return string.Format(SFCommand.SFResult_InvalidParameter, 1);
                }
            }
            catch (Exception e)
            {
                // The path is filled into the loading-error text, which also carries the
                // exception's message.
                return string.Format(SmartFrame.App.Properties.Resources.err_LoadingFile + ": " + e.Message, path);
            }
        }
    }
}
