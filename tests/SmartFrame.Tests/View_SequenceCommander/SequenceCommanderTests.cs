/*
 * Checks the sequence commander's view base on top of the CAN sender test fixture, which starts
 * the view with its commander. The first test works on the named command store through the view's
 * methods and reads refusals from the form's notes. The second test needs no running view: it
 * passes a nested list of send answers to the static UpdateNamedResult and checks the status kept
 * for each name and for the sum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.DataPro;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.SequenceCommander;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Tests.View_CANSender;
using Xunit;
using static SmartFrame.Modules.DataPro.Commander.DataPro_Commander;

namespace SmartFrame.Tests.View_SequenceCommander
{
    /// <summary>
    /// The sequence commander's view base below its WPF screen, joined to DataPro_Commander as in
    /// the CAN sender tests, and the folding of the commander's send answers into the results the
    /// lists show.
    /// </summary>
    [Collection("App")]
    public class SequenceCommanderTests : IDisposable
    {
        /// <summary>
        /// Owns the running view and commander; this class's Dispose passes on to it.
        /// </summary>
        readonly CANSenderTests app = new CANSenderTests();

        public void Dispose() => app.Dispose();

        /// <summary>
        /// Builds a read-only integer command; only its name and parameter number vary, and the CAN
        /// and device fields keep the "$CAN" and "$SENSORID" placeholders.
        /// </summary>
        static SMSCommand Read(string name, string parameter) =>
            new SMSCommand { CommandName = name, CANNumber = "$CAN", DeviceNumber = "$SENSORID", ParAction = "300", ParNumber = parameter, ParValue = "0", Format = DataTypes.Int, ParReadWrite = ReadWriteModes.ReadOnly };

        [Fact]
        public void NamedCommandsAreKeptInTheCommanderAndRefusalsReachTheForm()
        {
            var view = app.Start();
            Assert.True(view.updateNamedCommand(Read("Gain", "7"), true));
            // Adding "Gain" again with the flag set is refused, and the refusal appears as the
            // form's last note.
            Assert.False(view.updateNamedCommand(Read("Gain", "8"), true));
            Assert.Equal("SendQueryError", view.Form.Notes.Last().Item2);

            var gain = view.getNamedCommand("Gain");
            gain.ParNumber = "9";
            // A command taken from the store and changed is accepted with the flag cleared, and
            // the new parameter number is stored.
            Assert.True(view.updateNamedCommand(gain, false));
            Assert.Equal("9", view.getNamedCommand("Gain").ParNumber);
            Assert.Null(view.getNamedCommand("Offset"));

            Assert.True(view.removeNamedCommand("Gain"));
            Assert.DoesNotContain("Gain", view.getCommandList());
            // A second removal of the same name returns false.
            Assert.False(view.removeNamedCommand("Gain"));
            Assert.True(view.breakBatch());
        }

        [Fact]
        public void SendAnswersAreFoldedPerNameAndIntoTheirSum()
        {
            // Each answer is a name, a read/write mode and a payload. The payload is a number
            // pair, a text, null, or a nested list that groups answers under one name.
            var responses = new List<Tuple<string, ReadWriteModes, object>>
            {
                Tuple.Create("Gain", ReadWriteModes.ReadOnly, (object)new Tuple<long, object>(1, 5)),
                Tuple.Create("Both", ReadWriteModes.ReadOnly, (object)new List<Tuple<string, ReadWriteModes, object>>
                {
                    Tuple.Create("Offset", ReadWriteModes.ReadOnly, (object)"no device"),
                    Tuple.Create("Reset", ReadWriteModes.Write, (object)null),
                    Tuple.Create("Range", ReadWriteModes.ReadOnly, (object)new Tuple<long, object>(2, null)),
                }),
            };
            var results = new Dictionary<string, NamedResult>();

            var sum = Modules.View.SequenceCommander.View_SequenceCommander.UpdateNamedResult(results, responses);

            // The pair (1, 5) counts as success, and its info reads "Gain = 5". The text answer
            // and the pair (2, null) count as failures, while a write answered with null counts as
            // success.
            Assert.Equal(ResultStatus.Succeeded, results["Gain"].Result.Status);
            Assert.Equal("Gain = 5", results["Gain"].Result.Info);
            Assert.Equal(ResultStatus.Failed, results["Offset"].Result.Status);
            Assert.Equal(ResultStatus.Succeeded, results["Reset"].Result.Status);
            Assert.Equal(ResultStatus.Failed, results["Range"].Result.Status);
            // The group mixes successes and failures, so it gets Warning; the sum gets Warning too
            // and keeps the failure text.
            Assert.Equal(ResultStatus.Warning, results["Both"].Result.Status);
            Assert.Equal(ResultStatus.Warning, sum.Result.Status);
            Assert.Contains("no device", sum.Result.Info);
            // A name with no entry in the results comes back as NotHandled.
            Assert.Equal(ResultStatus.NotHandled, Modules.View.SequenceCommander.View_SequenceCommander.GetResult("Other", results).Result.Status);
        }
    }
}
