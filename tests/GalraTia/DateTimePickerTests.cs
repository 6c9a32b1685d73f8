/*
 * Tests GalraTia.DateTimePicker through ControlFixture, reading the inner WinForms picker from its
 * m_DateTimePicker field. The tests cover how format properties become the picker's CustomFormat,
 * how the identifier is clamped to the allowed dates and written back, how a user change is
 * written back with its On change run, how Tab is passed to the host, and the custom format
 * validator's messages.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using AimmsNetContainer;
using Picker = System.Windows.Forms.DateTimePicker;

namespace Tests.GalraTia
{
    public class DateTimePickerTests
    {
        [Fact]
        public void FormatsAreTranslatedIntoThePickersFormat()
        {
            var picker = new ControlFixture<global::GalraTia.DateTimePicker>("Day/month name", "Monday/January", "Monday/January format", "Monday, January 3, 2000",
                "Show time component", "Yes", "Hour format", "AM/PM", "Show seconds", "Yes");
            picker.Refresh();
            Picker inner = picker.Inner<Picker>("m_DateTimePicker");
            // In the .NET format the comma and colons are quoted literals, and the AM/PM hour
            // format with seconds gives h, ss and tt.
            Assert.Equal("dddd',' MMMM d',' yyyy h':'mm':'ss tt", inner.CustomFormat);

            picker.Set("Use predefined date/time format", "No", "Custom date/time format", "%c%y%m%d %Aw|AllAbbrWeekdays| %sH:%M");
            picker.Refresh();
            // Traced from the assertion: %c%y gives yyyy, %m gives MM, %d gives dd, the
            // abbreviated weekday set gives ddd, %sH gives H and %M gives mm.
            Assert.Equal("yyyyMMdd ddd H:mm", inner.CustomFormat);

            picker.Set("Custom date/time format", "%c%y-%m-%x");
            picker.Refresh();
            // A format that fails to translate still sets CustomFormat, so that the picker shows
            // the words Illegal format instead of a date.
            Assert.Equal("Ille'g'al for'm'a't'", inner.CustomFormat);
            int location;
            Assert.Equal("Illegal character in format string at position 9: near 'x'", picker.Check(1000, out location));
            // The location is the tab value 1000 that was passed, plus this property's offset of
            // 25.
            Assert.Equal(1025, location);
        }

        [Fact]
        public void ValueIsKeptWithinAllowedDatesAndUserChangeIsWrittenBack()
        {
            var picker = new ControlFixture<global::GalraTia.DateTimePicker>("Identifier", new DateTime(2024, 5, 6),
                "First date allowed", new DateTime(2024, 6, 1), "Last date allowed", new DateTime(2024, 12, 31), "On change", "Plan");
            picker.Refresh();
            Picker inner = picker.Inner<Picker>("m_DateTimePicker");
            // The identifier's 6 May lies before the first allowed date, so the value is raised to
            // 1 June.
            Assert.Equal(new[] { new DateTime(2024, 6, 1), new DateTime(2024, 6, 1), new DateTime(2024, 12, 31) }, new[] { inner.Value, inner.MinDate, inner.MaxDate });
            // The clamped 1 June is written back to the identifier during the refresh, giving the
            // only report.
            Assert.Equal(new[] { "Identifier = 2024-06-01 00:00:00" }, picker.Reports);

            picker.Reports.Clear();
            // Setting Value on the inner picker acts as a user change, with three reports in
            // order: the identifier write, the On change run, then NotifyObjectDataChange.
            inner.Value = new DateTime(2024, 7, 1);
            Assert.Equal(new[] { "Identifier = 2024-07-01 00:00:00", "Run On change: Plan", "NotifyObjectDataChange" }, picker.Reports);
        }

        [Fact]
        public void TabOnThePickerIsReportedToTheHost()
        {
            var picker = new ControlFixture<global::GalraTia.DateTimePicker>();
            Picker inner = picker.Inner<Picker>("m_DateTimePicker");
            // OnPreviewKeyDown is protected on Control, so it is called through reflection to act
            // as a Shift+Tab key press.
            typeof(Control).GetMethod("OnPreviewKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(inner, new object[] { new PreviewKeyDownEventArgs(Keys.Tab | Keys.Shift) });
            Assert.Equal(new[] { "NotifyKeyPress 9 1" }, picker.Reports);
        }

        [Theory]
        [InlineData("%c%y%m%d", null)]
        [InlineData("%sd/%sm/%sy", null)]
        [InlineData("%Am|AllMonths|%d", null)]
        [InlineData("%H:%M:%S %p", null)]
        [InlineData("", "The empty string is not allowed as the date format string.")]
        [InlineData("%c%yX%m", "Illegal character(s) in format string at position 5: near 'X%m'")]
        [InlineData("%sdX", "Illegal character(s) in format string at position 4: near 'X'")]
        [InlineData("%Am|AllMonths|Q", "Illegal character(s) in format string at position 15: near 'Q'")]
        [InlineData("%d-%d", "Only one instance of specifier '%d' allowed in format string")]
        [InlineData("%c%y-%c%y", "Only one instance of specifier '%c%y' allowed in format string")]
        [InlineData("%cm", "'%c' must be followed by '%y' in format string")]
        [InlineData("%sx", "After '%s', one of the characters \"d m h y H M S\" is expected. Position 2: near 'x'")]
        [InlineData("%Am|AllMonths|%Aw|AllWeekdays|%Am|AllAbbrMonths|", "Only 1 instance of specifier '%Am' allowed in format string")]
        [InlineData("%Aw|Days|", "Illegal set-identifier after '%A' in format string at position 3: near '|Days|'")]
        [InlineData("%d-%A", "Illegal set-identifier after '%A' in format string at position 6: near ''")]
        public void CustomFormatValidator(string format, string message)
        {
            // Predefined format is off so the custom one is checked; a null message means the
            // format is accepted. Positions count from 1: in %c%yX%m the X is the fifth character,
            // and in %d-%A position 6 lies past the end, so the near text is empty.
            var picker = new ControlFixture<global::GalraTia.DateTimePicker>("Use predefined date/time format", "No", "Custom date/time format", format);
            int location;
            Assert.Equal(message, picker.Check(1000, out location));
        }
    }
}
