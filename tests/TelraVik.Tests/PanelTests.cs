using Eto.Forms;
using Rhino.UI;
using Xunit;

namespace TelraVik.Tests
{
    /// <summary>
    /// The panel job: telraVik toggles the registered panel, and its buttons run their commands
    /// </summary>
    public class PanelTests
    {
        [Fact]
        public void TelraVikTogglesThePanelAndAButtonRunsItsCommand()
        {
            using var host = new TelraVikHost();

            Assert.Contains("TelraVik panel shown", host.Run("_telraVik"));
            Assert.True(Panels.IsPanelVisible(TelraVikPanelHost.PanelId));

            var panel = (Container)Panels.GetPanel(TelraVikPanelHost.PanelId);
            var buttons = panel.Children.OfType<Button>().ToList();
            Assert.Equal(13, buttons.Count);

            // Reset Display runs straight through on an empty document.
            buttons.Single(b => b.Text == "Reset Display").PerformClick();
            Assert.Contains("Executing command: telraVikResetDisplay", host.Output);
            Assert.Contains("Reset view to perspective", host.Output);

            Assert.Contains("TelraVik panel hidden", host.Run("_telraVik"));
            Assert.False(Panels.IsPanelVisible(TelraVikPanelHost.PanelId));
        }
    }
}
