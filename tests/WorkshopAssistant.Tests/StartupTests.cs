/*
 * Checks that a fresh app start shows the main screen with its menu, its toolbar and the feature
 * buttons in their disabled state.
 */
using Xunit;

namespace lansavik.WorkshopAssistant.Tests
{
    public class StartupTests
    {
        [Fact]
        public void AppStartsOnTheMainScreenWithItsMenuAndToolbar()
        {
            var sScreen = AppFixture.Start();
            string strScreen = sScreen.Render();

            Assert.Contains("(MainView)", strScreen);
            // The toolbar items are rendered in one line, joined with " | ".
            Assert.Contains("Settings | Sync Now", strScreen);
            Assert.Contains("Sync status:", strScreen);
            Assert.Contains("Drawing Viewer", strScreen);
            Assert.Contains("Job Assistant", strScreen);
            // The licence stand-in refuses, so the feature buttons show their disabled look.
            Assert.Contains("MainMenuDrawingViewerDisabled.png", strScreen);
            Assert.Contains("MainMenuJobAssistantDisabled.png", strScreen);
        }
    }
}
