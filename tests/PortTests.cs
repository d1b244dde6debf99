/*
 * Checks which menu items and buttons of the main window are enabled as a serial port is chosen,
 * opened, closed or fails to open.
 */
using System.Windows.Forms;
using Xunit;

namespace EC2726.Tests
{
    public class PortTests
    {
        static bool Enabled(frmMain main, string field)
        {
            return Ui.Get<ToolStripItem>(main, field).Enabled;
        }

        [Fact]
        public void StartShowsOnlyLinkSettingsEnabled()
        {
            Ui.Run(() =>
            {
                frmMain main = Ui.ShowMain();
                // At start only the link settings item is enabled; opening, closing and both read
                // buttons are not.
                Assert.True(Enabled(main, "cOMпортToolStripMenuItem"));
                Assert.False(Enabled(main, "открытьПортToolStripMenuItem"));
                Assert.False(Enabled(main, "закрытьПортToolStripMenuItem"));
                Assert.False(Ui.Get<Button>(main, "GetData").Enabled);
                Assert.False(Ui.Get<Button>(main, "GetDataLite").Enabled);
            });
        }

        [Fact]
        public void ChosenPortOpensAndClosesWithTheMeterControls()
        {
            using (Line line = new Line())
                Ui.Run(() =>
                {
                    frmMain main = Ui.ShowMain();
                    Ui.Connect(main, line.ProgramEnd);
                    // Connecting stores the chosen port name in Global.PortName, and the read
                    // button, terminal and close-port items turn on.
                    Assert.Equal(line.ProgramEnd, Global.PortName);
                    Assert.True(Ui.Get<Button>(main, "GetData").Enabled);
                    Assert.True(Enabled(main, "терминалToolStripMenuItem"));
                    Assert.True(Enabled(main, "закрытьПортToolStripMenuItem"));

                    Ui.Click(main, "закрытьПортToolStripMenuItem");
                    // Closing the port turns the meter controls off again and keeps the link
                    // settings item available.
                    Assert.False(Ui.Get<Button>(main, "GetDataLite").Enabled);
                    Assert.False(Enabled(main, "времядатаToolStripMenuItem"));
                    Assert.True(Enabled(main, "cOMпортToolStripMenuItem"));
                });
        }

        [Fact]
        public void PortThatCannotOpenLeavesOnlyLinkSettings()
        {
            Ui.Run(() =>
            {
                frmMain main = Ui.ShowMain();
                string message = null;
                // The message text is captured so the test can compare it.
                Ui.WhenMessage(text => message = text);
                // No serial port has this path, so opening must fail.
                Ui.Connect(main, "/nonexistent/port");
                Assert.Equal("Ошибка открытия COM-порта", message);
                // After the failure the menu is back to its starting state.
                Assert.True(Enabled(main, "cOMпортToolStripMenuItem"));
                Assert.False(Enabled(main, "открытьПортToolStripMenuItem"));
                Assert.False(Enabled(main, "закрытьПортToolStripMenuItem"));
                Assert.False(Ui.Get<Button>(main, "GetData").Enabled);
            });
        }
    }
}
