using Xunit;
using AimmsNetContainer;

namespace Tests.GalraTia
{
    public class SmokeTests
    {
        [Fact]
        public void Slider()
        {
            var container = new HostContainer();
            var slider = new global::GalraTia.Slider();
            slider.CreatePropertyTree(container);
            container["Minimum value"].Set(20);
            container["Maximum value"].Set(30);
            container["Identifier"].Set(99);
            container.NotifyNewData(slider, 0);
        }
    }
}
