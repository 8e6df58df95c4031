/*
 * Checks that shown texts come from resources. A dialog's control texts must survive its Load
 * handler unchanged. Unit types must show spaced names while keeping their underscored unit names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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
        [Fact]
        public void TheStartMonitoringDialogShowsItsDesignerTextsNotKeyNames()
        {
            using (StartMonitoringDialog dialog = new StartMonitoringDialog())
            {
                // The dialog itself comes first, then every nested control, depth first through
                // All.
                Control[] controls = new Control[] { dialog }.Concat(All(dialog)).ToArray();
                string[] designer = controls.Select(c => c.Text).ToArray();
                // Runs the private Load handler by reflection with the dialog as sender; the texts
                // captured before must equal those after.
                typeof(StartMonitoringDialog).GetMethod("StartMonitoringDialog_Load", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, new object[] { dialog, EventArgs.Empty });
                // Line endings are normalised so that \r\n and \n count as equal.
                Assert.Equal(designer.Select(t => t.Replace("\r\n", "\n")), controls.Select(c => c.Text.Replace("\r\n", "\n")));
            }
        }

        [Fact]
        public void AComHubAndATMIBV3AreShownAndKeptUnderTheirOwnNames()
        {
            var converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(UnitType));
            Assert.Equal(new[] { "COM HUB", "TMIB V3" }, new[] { UnitType.COM_HUB, UnitType.TMIB_V3 }.Select(t => converter.ConvertToString(t)));
            // The unit's Name keeps the underscores that the type converter replaces with spaces.
            Assert.Equal(new[] { "COM_HUB", "TMIB_V3" }, new[] { UnitType.COM_HUB, UnitType.TMIB_V3 }.Select(t => Unit.getUnit(t).Name));
            Assert.False(Unit.IsFamilyComHub(UnitType.TMIB_V3));
        }

        static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
    }
}
