using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SmartFrame.Tests
{
    /// <summary>
    /// Answers the next open-file dialog of the calling thread as a user does under Mono: types the
    /// file name into the dialog's name box and presses Open. Forms that earlier tests left open
    /// are passed over.
    /// </summary>
    static class FileDialogs
    {
        public static void TypeAndOpen(string fileName)
        {
            List<Form> open = Application.OpenForms.Cast<Form>().ToList();
            var timer = new Timer { Interval = 100 };
            bool seen = false;
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && !open.Contains(f));
                if (dialog == null)
                    return;
                // The tick that finds the dialog may come while it is still being shown, and an
                // answer then never closes it: it is answered on the next tick.
                if (!seen)
                {
                    seen = true;
                    return;
                }
                timer.Dispose();
                // The first box lists the filter, the second takes the name.
                All(dialog).OfType<ComboBox>().ElementAt(1).Text = fileName;
                All(dialog).OfType<Button>().Single(b => b.Text == "Open").PerformClick();
            };
            timer.Start();
        }

        static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
    }
}
