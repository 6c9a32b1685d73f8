/*
 * Tests GalraTia.MonthView against its inner MonthCalendar, read from the m_MonthCalendar field.
 * The model's begin and end dates set the selection, and the allowed dates set MinDate and
 * MaxDate. A selection the limits refuse leaves the calendar unchanged. A user selection writes
 * both dates back and runs On change. CheckProperties gives its messages in a fixed order, each at
 * its own offset from the tab.
 */
using System;
using System.Windows.Forms;
using Xunit;
using AimmsNetContainer;

namespace Tests.GalraTia
{
    public class MonthViewTests
    {
        [Fact]
        public void ModelSelectsRangeAndUserSelectionIsWrittenBack()
        {
            var view = new ControlFixture<global::GalraTia.MonthView>("Begin date", new DateTime(2024, 5, 6), "End date", new DateTime(2024, 5, 8),
                "Max. number of dates", 3, "First date allowed", new DateTime(2024, 5, 1), "Last date allowed", new DateTime(2024, 5, 31), "On change", "Book");
            view.Refresh();
            MonthCalendar calendar = view.Inner<MonthCalendar>("m_MonthCalendar");
            // 6 to 8 May counts as three days, which is exactly the maximum of 3, so it is
            // accepted.
            Assert.Equal(new[] { new DateTime(2024, 5, 6), new DateTime(2024, 5, 8), new DateTime(2024, 5, 1), new DateTime(2024, 5, 31) },
                new[] { calendar.SelectionStart, calendar.SelectionEnd, calendar.MinDate, calendar.MaxDate });

            // More days than allowed, or a day before the first allowed one, leaves the selection as it was.
            view.Set("End date", new DateTime(2024, 5, 9));
            // 6 to 9 May is four days, one more than Max. number of dates.
            view.Refresh();
            view.Set("Begin date", new DateTime(2024, 4, 30), "End date", new DateTime(2024, 4, 30));
            // 30 April lies before the first allowed date, 1 May.
            view.Refresh();
            Assert.Equal(new[] { new DateTime(2024, 5, 6), new DateTime(2024, 5, 8) }, new[] { calendar.SelectionStart, calendar.SelectionEnd });

            calendar.SelectionRange = new SelectionRange(new DateTime(2024, 5, 10), new DateTime(2024, 5, 11));
            // OnDateSelected is non-public, so it is invoked with the calendar's new range as the
            // user's pick would be.
            view.Invoke("OnDateSelected", calendar, new DateRangeEventArgs(calendar.SelectionStart, calendar.SelectionEnd));
            // Begin is written before End, then On change runs; unlike the picker, no
            // NotifyObjectDataChange line follows.
            Assert.Equal(new[] { "Begin date = 2024-05-10 00:00:00", "End date = 2024-05-11 00:00:00", "Run On change: Book" }, view.Reports);

            // The allowed dates move past the old ones.
            view.Set("First date allowed", new DateTime(2024, 6, 1), "Last date allowed", new DateTime(2024, 6, 30), "Begin date", new DateTime(2024, 6, 3), "End date", new DateTime(2024, 6, 5));
            // The old 10–11 May selection is outside the new June limits, yet both the limits and
            // the new selection apply in one refresh.
            view.Refresh();
            Assert.Equal(new[] { new DateTime(2024, 6, 3), new DateTime(2024, 6, 5), new DateTime(2024, 6, 1), new DateTime(2024, 6, 30) },
                new[] { calendar.SelectionStart, calendar.SelectionEnd, calendar.MinDate, calendar.MaxDate });
        }

        [Fact]
        public void CheckPropertiesGivesItsMessages()
        {
            var view = new ControlFixture<global::GalraTia.MonthView>("Begin date", new DateTime(2024, 5, 6), "Max. number of dates", 2,
                "First date allowed", new DateTime(2024, 5, 9), "Last date allowed", new DateTime(2024, 5, 1));
            // The cast to HostSimpleProperty makes IsUpdatable settable.
            HostSimpleProperty begin = (HostSimpleProperty)view.Container["Begin date"];
            int location;
            begin.IsUpdatable = false;
            Assert.Equal("The identifier specified for 'Begin date' should be updatable.", view.Check(2000, out location));
            // Each failed check reports the tab 2000 plus its own offset: 1 for updatable, 2 for
            // End date, 3 for date order.
            Assert.Equal(2001, location);
            begin.IsUpdatable = true;
            // Max. number of dates is 2 and End date is unset, so this check fails next.
            Assert.Equal("If \"Max. number selections allowed\" is greater than 1, you must specify the \"End date\" property", view.Check(2000, out location));
            Assert.Equal(2002, location);
            view.Set("End date", new DateTime(2024, 5, 7));
            // With End date given, the next failure is 9 May as the first allowed date and 1 May
            // as the last.
            Assert.Equal("First date allowed should lie before last date allowed.", view.Check(2000, out location));
            Assert.Equal(2003, location);
            view.Set("Last date allowed", new DateTime(2024, 5, 31));
            Assert.Null(view.Check(2000, out location));
        }
    }
}
