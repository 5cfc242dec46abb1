using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace FenviVan.Tests
{
    public class AutoTests
    {
        static readonly string[] Days = { "Mo", "Tu", "We", "Th", "Fr", "Sa", "Su" };

        static void ClearSchedule(FenviVanForm form)
        {
            for (int poll = 1; poll <= 4; poll++)
            {
                foreach (var day in Days)
                {
                    FormHelper.Get<CheckBox>(form, "cbPoll" + poll + day).Checked = false;
                }
            }
        }

        [Fact]
        public void NextPollIsLaterTodayOrNextWeekOrNone()
        {
            FormHelper.Run(form =>
            {
                ClearSchedule(form);
                Assert.Equal(0, (int)FormHelper.Call(form, "epochOfNextPoll"));

                var now = DateTime.Now;
                var today = Days[((int)now.DayOfWeek + 6) % 7];
                var later = now.Date + new TimeSpan(now.Hour, now.Minute, 0) + TimeSpan.FromMinutes(2);
                FormHelper.Get<DateTimePicker>(form, "dateTimePoll2").Value = later;
                FormHelper.Get<CheckBox>(form, "cbPoll2" + today).Checked = true;
                if (later.Date == now.Date)
                {
                    Assert.Equal(epochTime.DateTimeToEpoch(later), (int)FormHelper.Call(form, "epochOfNextPoll"));
                }

                ClearSchedule(form);
                FormHelper.Get<DateTimePicker>(form, "dateTimePoll1").Value = now.Date;
                FormHelper.Get<CheckBox>(form, "cbPoll1Mo").Checked = true;
                Assert.Equal(epochTime.WeekStartEpoch(now) + 7 * 24 * 3600, (int)FormHelper.Call(form, "epochOfNextPoll"));
            });
        }
    
        /// <summary>
        /// Auto mode on these docks (one IP a line), logs into a fresh folder; returns the folder.
        /// </summary>
        static string AutoSetup(FenviVanForm form, int port, int discoveryPort, params string[] docks)
        {
            var logs = DockTests.EthernetMode(form, port);
            FormHelper.Get<NumericUpDown>(form, "discoveryPort").Value = discoveryPort;
            FormHelper.Get<TextBox>(form, "autoDockPollSelection").Text = string.Join(Environment.NewLine, docks);
            ClearSchedule(form);
            return logs;
        }

        static string State(FenviVanForm form)
        {
            return FormHelper.Get<object>(form, "autoStateCompleted").ToString();
        }

        [Fact]
        public void RoundReadsEveryDockParsesSleepsAndStartsAgain()
        {
            using (var dock1 = DockTests.Dock("DockDrive1"))
            using (var dock2 = DockTests.Dock("DockDrive2", "127.0.0.2", dock1.Port))
            {
                FormHelper.Run(form =>
                {
                    var logs = AutoSetup(form, dock1.Port, dock1.DiscoveryPort, "127.0.0.1", "127.0.0.2");
                    var now = DateTime.Now;
                    var poll = FormHelper.Get<DateTimePicker>(form, "dateTimePoll1");
                    poll.Value = now.Date + new TimeSpan(now.Hour, now.Minute, 0) + TimeSpan.FromMinutes(3);
                    FormHelper.Get<CheckBox>(form, "cbPoll1" + Days[((int)now.DayOfWeek + 6) % 7]).Checked = true;

                    FormHelper.Get<Button>(form, "autoButton").PerformClick();
                    Assert.True(FormHelper.Pump(() => State(form) == "sleep", 60000), "no sleep: " + State(form));
                    Assert.True(File.Exists(Path.Combine(logs, "TS12345678.csv")));
                    Assert.Equal(2, Directory.GetFiles(logs, "TS*.csv").Length);
                    Assert.False(File.Exists(Path.Combine(logs, "ClipDock_.csv")));
                    Assert.True(File.Exists(Path.Combine(logs, "Report.html")));
                    Assert.Contains("next update in", FormHelper.Get<Control>(form, "resultBar").Text);

                    var end = FormHelper.Get<int>(form, "autoTimerEnd");
                    poll.Value = poll.Value.AddMinutes(2);
                    Assert.True(FormHelper.Pump(() => FormHelper.Get<int>(form, "autoTimerEnd") == end + 120, 5000));

                    // A manual parse while auto mode sleeps starts no round and leaves the sleep timer on.
                    File.Delete(Path.Combine(logs, "Report.html"));
                    FormHelper.Get<Button>(form, "parseLogsButton").PerformClick();
                    Assert.True(FormHelper.Pump(() => FormHelper.Get<Button>(form, "parseLogsButton").Enabled, 60000));
                    Assert.True(File.Exists(Path.Combine(logs, "Report.html")));
                    Assert.Equal("idle", State(form));
                    Assert.True(FormHelper.Get<Timer>(form, "autoTimer").Enabled);

                    FormHelper.Set(form, "autoTimerEnd", epochTime.now());
                    Assert.True(FormHelper.Pump(() => State(form) != "sleep", 5000));
                    Assert.True(FormHelper.Pump(() => State(form) == "sleep", 60000), "second round: " + State(form));
                    Assert.True((bool)FormHelper.Call(form, "AutoModeIsActive"));
                });
            }
        }

        [Fact]
        public void WithoutScheduleOneRoundSkipsADeadDockAndEnds()
        {
            using (var dock = DockTests.Dock("DockDrive1"))
            {
                FormHelper.Run(form =>
                {
                    var logs = AutoSetup(form, dock.Port, dock.DiscoveryPort, "127.0.0.3", "127.0.0.1");
                    FormHelper.Get<Button>(form, "autoButton").PerformClick();
                    Assert.True(FormHelper.Pump(() => !(bool)FormHelper.Call(form, "AutoModeIsActive"), 60000), "still in auto: " + State(form));
                    Assert.True(File.Exists(Path.Combine(logs, "TS12345678.csv")));
                    Assert.True(File.Exists(Path.Combine(logs, "Report.html")));
                    Assert.True(FormHelper.Get<Button>(form, "readButton").Enabled);
                    Assert.True(FormHelper.Get<RadioButton>(form, "rbOpModeIR").Enabled);
                });
            }
        }

        [Fact]
        public void SettingsComeBackAndAutoStartsOnStartup()
        {
            var saved = Path.Combine(FormHelper.Home, "FenviVan", "FenviVan.cfg");
            using (var dock = DockTests.Dock("DockDrive1"))
            {
                try
                {
                    FormHelper.Run(form =>
                    {
                        AutoSetup(form, dock.Port, dock.DiscoveryPort, "127.0.0.1");
                        FormHelper.Get<NumericUpDown>(form, "autoNotCalIn").Value = 42;
                        FormHelper.Get<CheckBox>(form, "cbStartAutoOnStartup").Checked = true;
                        form.Close();
                    });
                    FormHelper.Run(form =>
                    {
                        Assert.Equal(42, FormHelper.Get<NumericUpDown>(form, "autoNotCalIn").Value);
                        Assert.Equal("127.0.0.1", FormHelper.Get<TextBox>(form, "autoDockPollSelection").Text);
                        Assert.True(FormHelper.Pump(() => (bool)FormHelper.Call(form, "AutoModeIsActive"), 10000));
                        Assert.True(FormHelper.Get<RadioButton>(form, "rbOpModeEthernetDock").Checked);
                        Assert.True(FormHelper.Pump(() => !(bool)FormHelper.Call(form, "AutoModeIsActive"), 60000));
                    });
                }
                finally
                {
                    File.Delete(saved);
                }
            }
        }
    }
}
