using System;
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
    }
}
