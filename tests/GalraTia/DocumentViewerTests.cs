using System.Windows.Forms;
using Xunit;

namespace Tests.GalraTia
{
    public class DocumentViewerTests
    {
        // Mono's WebBrowser has no engine: it never navigates, so only the settings that reach it are observable.
        [Fact]
        public void SettingsReachTheBrowserWhenChanged()
        {
            var viewer = new ControlFixture<global::GalraTia.DocumentViewer>("Document URL", "http://localhost/index.html",
                "Allow Navigation", "No", "Enable Browser Context Menu", "No", "Enable Scrollbars", "No");
            viewer.Refresh();
            WebBrowser browser = viewer.Inner<WebBrowser>("m_Browser");
            Assert.Equal(new[] { true, true, false, false }, new[] { browser.Visible, browser.AllowNavigation, browser.IsWebBrowserContextMenuEnabled, browser.ScrollBarsEnabled });

            // Unchanged settings are not applied again on the next refresh; changed ones are.
            browser.ScrollBarsEnabled = true;
            viewer.Set("Enable Browser Context Menu", "Yes");
            viewer.Refresh();
            Assert.Equal(new[] { true, true }, new[] { browser.IsWebBrowserContextMenuEnabled, browser.ScrollBarsEnabled });
        }
    }
}
