using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using SmartFrame.App.Forms.Helper;
using Xunit;

namespace SmartFrame.Tests.SmartFrameApp
{
    /// <summary>
    /// The texts the program and its modules show come from their resources.
    /// </summary>
    [Collection("App")]
    public class ResourceTextTests
    {
        // Keys whose first or last part names the kind of text: title_, str, lbl, tsmi, mnuItem_, err_, wrn_, …Val.
        static readonly Regex KindKey = new Regex(@"^(?:(?:title|str|string|err|error|wrn|warn|desc|disp|cat|enum|inf|info|msg|hdr|caption|mnuItem|btn)_|(?:lbl|tsmi|tsi|btn|chk|col|grp|str|string|title|err|error|wrn|inf|msg|txt|hdr|cap)[A-Z0-9])|(?:Val|TTip|TSMI\d*)$");

        static string Letters(string text) => Regex.Replace(text, "[^a-z0-9]", "", RegexOptions.IgnoreCase).ToLowerInvariant();

        [Fact]
        public void NoTextReadsAsItsKeyNameAndTheStartMonitoringDialogKeepsItsDesignerTexts()
        {
            List<string> keyNames = new List<string>();
            string bin = Path.GetDirectoryName(typeof(StartMonitoringDialog).Assembly.Location);
            foreach (string file in Directory.GetFiles(bin, "*.dll").Concat(Directory.GetFiles(bin, "*.exe")).Where(f => File.Exists(Path.ChangeExtension(f, ".pdb"))))
            {
                Assembly assembly = Assembly.LoadFrom(file);
                foreach (string name in assembly.GetManifestResourceNames().Where(n => n.EndsWith("Properties.Resources.resources")))
                {
                    ResourceManager resources = new ResourceManager(name.Substring(0, name.Length - ".resources".Length), assembly);
                    using (ResourceSet set = resources.GetResourceSet(System.Globalization.CultureInfo.InvariantCulture, true, false))
                    {
                        foreach (DictionaryEntry entry in set)
                        {
                            string key = (string)entry.Key;
                            if (entry.Value is string text && Regex.IsMatch(text, "^[A-Za-z0-9 ]+$") && KindKey.IsMatch(key) && Letters(text) == Letters(key))
                            {
                                keyNames.Add(name + ": " + key + " = " + text);
                            }
                        }
                    }
                }
            }
            Assert.Empty(keyNames);

            using (StartMonitoringDialog dialog = new StartMonitoringDialog())
            {
                Control[] controls = new Control[] { dialog }.Concat(All(dialog)).ToArray();
                string[] designer = controls.Select(c => c.Text).ToArray();
                typeof(StartMonitoringDialog).GetMethod("StartMonitoringDialog_Load", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, new object[] { dialog, EventArgs.Empty });
                Assert.Equal(designer.Select(t => t.Replace("\r\n", "\n")), controls.Select(c => c.Text.Replace("\r\n", "\n")));
            }
        }

        static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
    }
}
