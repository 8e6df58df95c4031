/*
 * Covers two things in the statistics viewer. One is how an SQL export frame turns seconds plus a
 * binary fraction into a UTC time. The other is how count results settings from older desktops are
 * rebuilt when only the column list was saved.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SmartFrame.Modules.View.TMStatisticViewer.Settings;
using SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls.SQLExportControl;
using Xunit;

namespace SmartFrame.Tests.View_TMStatisticViewer
{
    /// <summary>
    /// The SQL export's frame time and the count results settings of older desktops.
    /// </summary>
    public class TMStatisticViewerSettingsTests
    {
        [Fact]
        public void SqlFrameTimeIsUnixSecondsPlusBinaryFraction()
        {
            Frame frame = new Frame();
            // 86400 s is one day after the Unix epoch, and 0x80000000 out of 2^32 is half a
            // second, which gives 1970-01-02 00:00:00.500 UTC.
            frame.SetDateTime(86400, 0x80000000);

            Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, 500, DateTimeKind.Utc), frame.DateTime);
            Assert.Equal(DateTimeKind.Utc, frame.DateTime.Kind);
        }

        [Fact]
        public void OlderCountResultsSettingsGetFreshExportAndIntervalMessagesOn()
        {
            // Saved before auto export and interval messages existed: only the column list.
            SerializationInfo info = new SerializationInfo(typeof(CountResultsViewerSettings), new FormatterConverter());
            // Only the column list is added; every other value is missing from the info.
            info.AddValue("ColumnSettingsList", new List<ColumnSettings> { new ColumnSettings("UMRR ID") });

            // The serialization constructor is called directly, as a formatter would call it.
            CountResultsViewerSettings s = new CountResultsViewerSettings(info, new StreamingContext(StreamingContextStates.All));

            Assert.Single(s.ColumnSettingsList);
            // The missing values come back as defaults: auto export off, an empty folder and
            // interval messages on.
            Assert.False(s.AutoExportSettings.Active);
            Assert.Equal(string.Empty, s.AutoExportSettings.StoringFolder);
            Assert.True(s.activateIntervallMessages);
        }
    }
}
