using System;
using System.Windows.Forms;
using Xunit;

namespace EC2726.Tests
{
    public class ToolTests
    {
        [Fact]
        public void ClockSetInTheDialogComesBackInTheShortReport()
        {
            using (Line line = new Line())
                Ui.Run(() =>
                {
                    frmMain main = Ui.ShowMain();
                    Ui.Connect(main, line.ProgramEnd);
                    DateTime set = new DateTime(2027, 3, 5, 9, 7, 5);
                    // The date dialog is modal, so its handler is queued before the menu click and
                    // runs from the timer inside the dialog's own message loop.
                    Ui.WhenShown("frmDateTime", f =>
                    {
                        Ui.Get<DateTimePicker>(f, "dtpDate").Value = set;
                        Ui.Get<DateTimePicker>(f, "dtpTime").Value = set;
                        Ui.Click(f, "btnWrite");
                    });
                    Ui.Click(main, "времядатаToolStripMenuItem");

                    string text = Ui.Report(main, "GetDataLite");
                    // Only the first seven characters of the long time are compared, so a time
                    // written as 09:07:05 is matched as 09:07:0 and the last seconds digit is left
                    // out.
                    Assert.Contains("Дата и время создания: " + set.ToLongTimeString().Substring(0, 7), text);
                    Assert.Contains(set.ToLongDateString() + "\n", text);
                });
        }

        [Theory]
        [InlineData("testindStripMenuItem", 0x01)]
        [InlineData("secondsToolStripMenuItem", 0x04)]
        [InlineData("timersStripMenuItem", 0x02)]
        public void ModeItemSwitchesTheMeterAndBack(string item, byte mode)
        {
            using (Line line = new Line())
                Ui.Run(() =>
                {
                    frmMain main = Ui.ShowMain();
                    Ui.Connect(main, line.ProgramEnd);
                    // The same item sets the mode, and a second click returns it to 0. WaitFor
                    // pumps messages while the meter thread answers.
                    Ui.Click(main, item);
                    Ui.WaitFor(() => line.Meter.Mode == mode);
                    Ui.Click(main, item);
                    Ui.WaitFor(() => line.Meter.Mode == 0);
                });
        }

        [Fact]
        public void TerminalSendsTheTypedFrameAndRefusesOtherText()
        {
            using (Line line = new Line())
                Ui.Run(() =>
                {
                    frmMain main = Ui.ShowMain();
                    Ui.Connect(main, line.ProgramEnd);
                    string shown = null, message = null;
                    Ui.WhenShown("frmTerminal", f =>
                    {
                        TextBox input = Ui.Get<TextBox>(f, "inText");
                        input.Text = "74 0G";
                        // The bad frame opens a modal message box, so its reader has to be set up
                        // before the click.
                        Ui.WhenMessage(text => message = text);
                        Ui.Click(f, "btnSend");
                        input.Text = "740175";
                        Ui.Click(f, "btnSend");
                        shown = ((frmTerminal)f).outText.Text;
                        f.Close();
                    });
                    Ui.Click(main, "терминалToolStripMenuItem");

                    Assert.StartsWith("Кадр вводится шестнадцатеричными байтами", message);
                    Assert.Equal("-->>  740175\n", shown);
                    // The meter writes its log on its own thread, so the log is polled rather than
                    // read once.
                    Ui.WaitFor(() => line.Printed.Contains("<< 740175  "));
                });
        }

        static frmCRC OpenCalculator(frmMain main)
        {
            Ui.Click(main, "калькуляторКСToolStripMenuItem");
            // The form is looked up by name after the click returns, which works only while the
            // calculator stays open.
            return (frmCRC)Application.OpenForms["frmCRC"];
        }

        static string Calculate(frmCRC calculator, string bytes)
        {
            Ui.Get<TextBox>(calculator, "txtData").Text = bytes;
            Ui.Click(calculator, "btnCalc");
            return Ui.Get<TextBox>(calculator, "txtResult").Text;
        }

        [Fact]
        public void CalculatorGivesTheCheckByte()
        {
            Ui.Run(() => Assert.Equal("7", Calculate(OpenCalculator(Ui.ShowMain()), "72 75 00")));
        }

        [Fact]
        public void CalculatorRefusesAnEmptyBox()
        {
            Ui.Run(() =>
            {
                string message = null;
                Ui.WhenMessage(text => message = text);
                Assert.Equal("", Calculate(OpenCalculator(Ui.ShowMain()), ""));
                Assert.StartsWith("Введите байты в шестнадцатеричном виде", message);
            });
        }

        [Fact]
        public void CalculatorOpensOnceAtATimeAndAgainAfterClosing()
        {
            Ui.Run(() =>
            {
                frmMain main = Ui.ShowMain();
                frmCRC first = OpenCalculator(main);
                string message = null;
                Ui.WhenMessage(text => message = text);
                Ui.Click(main, "калькуляторКСToolStripMenuItem");
                Assert.Equal("Калькулятор контрольной суммы уже запущен!", message);
                first.Close();
                // Closing the form has to clear this shared flag before the next click can open a
                // fresh calculator.
                Assert.False(Global.flagOpenCrc);
                Assert.NotNull(OpenCalculator(main));
            });
        }
    }
}
