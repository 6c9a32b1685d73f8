/*
 * Tests GalraTia.Slider against its inner TrackBar, read from the trackBar field. Model values set
 * the track range and position, and a user move writes the identifier back and runs On change. An
 * identifier that cannot be updated disables the bar, and CheckProperties rejects a minimum equal
 * to the maximum.
 */
using System.Windows.Forms;
using Xunit;
using AimmsNetContainer;

namespace Tests.GalraTia
{
    public class SliderTests
    {
        [Fact]
        public void ModelSetsTrackBarAndUserChangeIsWrittenBack()
        {
            var slider = new ControlFixture<global::GalraTia.Slider>("Minimum value", 30, "Maximum value", 20, "Identifier", 99, "On change", "Recompute");
            slider.Refresh();
            TrackBar trackBar = slider.Inner<TrackBar>("trackBar");
            // The minimum of 30 and maximum of 20 are swapped to 20..30, and the identifier's 99
            // is clamped to 30.
            Assert.Equal(new[] { 20, 30, 30 }, new[] { trackBar.Minimum, trackBar.Maximum, trackBar.Value });
            Assert.True(trackBar.Enabled);

            // Setting Value acts as a user move within 20..30.
            trackBar.Value = 25;
            Assert.Equal(new[] { "Identifier = 25", "Run On change: Recompute", "NotifyObjectDataChange" }, slider.Reports);
            // The container's stored value is 25 too, not only the reported line.
            Assert.Equal(25, ((IAimmsNetSimpleProperty)slider.Container["Identifier"]).get_Value(0));
        }

        [Fact]
        public void IdentifierThatIsNotUpdatableDisablesTheSlider()
        {
            var slider = new ControlFixture<global::GalraTia.Slider>("Identifier", 3);
            ((HostSimpleProperty)slider.Container["Identifier"]).IsUpdatable = false;
            // IsUpdatable is changed before Refresh, which is when the slider reads it.
            slider.Refresh();
            Assert.False(slider.Inner<TrackBar>("trackBar").Enabled);
        }

        [Fact]
        public void CheckPropertiesRefusesEqualMinimumAndMaximum()
        {
            var slider = new ControlFixture<global::GalraTia.Slider>("Minimum value", 5, "Maximum value", 5);
            int location;
            // Offset 1 from the tab 2000 marks this check.
            Assert.Equal("You should specify different values for the minimum and the maximum value", slider.Check(2000, out location));
            Assert.Equal(2001, location);
            slider.Set("Maximum value", 6);
            Assert.Null(slider.Check(2000, out location));
        }
    }
}
