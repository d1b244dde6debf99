/*
 * Drives the main window's file and exit menu items: a report is saved and read back in both
 * formats, a cancelled open keeps the text, printing is followed page by page through a preview,
 * and exit disposes the window.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace EC2726.Tests
{
    public class FileTests
    {
        /// <summary>Answers the file dialog that the menu item opens with a path.</summary>
        static void Choose(frmMain main, string dialog, string item, string path)
        {
            FileDialog files = Ui.Get<FileDialog>(main, dialog);
            // The dialog's answer is arranged before the click that opens it: the path goes into
            // its name box and its open/save button is pressed.
            Ui.WhenShown("DialogForm", f =>
            {
                Ui.Get<ComboBox>(files, "fileNameComboBox").Text = path;
                Ui.Get<Button>(files, "openSaveButton").PerformClick();
            });
            Ui.Click(main, item);
        }

        [Theory]
        [InlineData(".rtf", true)]
        [InlineData(".txt", false)]
        public void SavedReportOpensAgain(string extension, bool rich)
        {
            // A fresh name in the temp folder keeps runs from reusing or overwriting a file.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
            Ui.Run(() =>
            {
                frmMain main = Ui.ShowMain();
                RichTextBox box = Ui.Get<RichTextBox>(main, "richTextBox1");
                box.Text = "ОТЧЕТ СЧЕТЧИКА ЕС2726\nТариф 1: 5000";
                Choose(main, "saveFileDialog1", "сохранитьToolStripMenuItem", path);
                // An .rtf file must begin with the RTF header {\rtf, and a .txt file must not.
                Assert.Equal(rich, File.ReadAllText(path).StartsWith("{\\rtf"));

                box.Clear();
                Choose(main, "openFileDialog1", "открытьToolStripMenuItem", path);
                // Trailing newlines are dropped before comparing, so a line end added by the round
                // trip does not fail the test.
                Assert.Equal("ОТЧЕТ СЧЕТЧИКА ЕС2726\nТариф 1: 5000", box.Text.TrimEnd('\n'));
            });
            File.Delete(path);
        }

        [Fact]
        public void CancelledOpenKeepsTheReport()
        {
            Ui.Run(() =>
            {
                frmMain main = Ui.ShowMain();
                RichTextBox box = Ui.Get<RichTextBox>(main, "richTextBox1");
                box.Text = "Тариф 1: 5000";
                FileDialog files = Ui.Get<FileDialog>(main, "openFileDialog1");
                // Pressing cancel must leave the box's text as it was.
                Ui.WhenShown("DialogForm", f => Ui.Get<Button>(files, "cancelButton").PerformClick());
                Ui.Click(main, "открытьToolStripMenuItem");
                Assert.Equal("Тариф 1: 5000", box.Text);
            });
        }

        [Fact]
        public void PrintingSplitsByLinesSkipsToTheRangeAndStartsOverAfterwards()
        {
            Ui.Run(() =>
            {
                frmMain main = Ui.ShowMain();
                RichTextBox box = Ui.Get<RichTextBox>(main, "richTextBox1");
                // Without word wrap, each text line is one printed line, so pages split at whole
                // lines.
                box.WordWrap = false;
                box.Text = string.Join("\n", Enumerable.Range(1, 300).Select(i => "строка " + i));
                PrintDocument document = Ui.Get<PrintDocument>(main, "mypdoc");
                // The preview controller renders pages without a printer.
                document.PrintController = new PreviewPrintController();
                List<string> left = new List<string>();
                // Each page records the text still left to print at that point.
                document.PrintPage += (s, e) => left.Add(Ui.Get<string>(main, "stringPrintText"));
                Func<int, int, List<string>> print = (start, count) =>
                {
                    // As Печать sets it up for the range chosen in the dialog.
                    left.Clear();
                    Ui.Set(main, "stringPrintText", box.Text);
                    Ui.Set(main, "StartPage", start);
                    Ui.Set(main, "NumPages", count);
                    Ui.Set(main, "PageNumber", 1);
                    document.Print();
                    return left;
                };

                List<string> all = print(1, 9999);
                int perPage = int.Parse(all[0].Split(' ', '\n')[1]) - 1;
                Assert.Equal((300 + perPage - 1) / perPage, all.Count);
                Assert.StartsWith("строка " + (2 * perPage + 1) + "\n", all[1]);
                // After the last page the whole text is back, ready for the next print.
                Assert.Equal(box.Text, all[all.Count - 1]);

                List<string> range = print(2, 2);
                Assert.Equal(2, range.Count);
                Assert.StartsWith("строка " + (2 * perPage + 1) + "\n", range[0]);
                Assert.Equal(box.Text, range[1]);
                Assert.Equal(1, Ui.Get<int>(main, "PageNumber"));
            });
        }

        [Fact]
        public void ExitClosesTheProgram()
        {
            Ui.Run(() =>
            {
                frmMain main = Ui.ShowMain();
                Ui.Click(main, "выходToolStripMenuItem");
                Ui.WaitFor(() => main.IsDisposed);
                // Takes the quit message that Application.Exit leaves, so later tests' loops run.
                Application.DoEvents();
            });
        }
    }
}
