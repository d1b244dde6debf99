/*
 * A Windows Forms front end for a device reached over a serial port that is held in
 * Global.SPort2726. The port menu items are enabled in a fixed cycle: first the port settings
 * dialog, then opening the port (which enables every control that needs the port), then closing
 * it. Each of the two report buttons starts backgroundWorker1. Its DoWork runs cfg.GetCnfg off the
 * UI thread, and RunWorkerCompleted writes cfg's fields into richTextBox1 as a formatted report.
 * That text can be loaded from or saved to RTF or plain-text files. It can also be printed through
 * mypdoc, whose PrintPage handler pages through stringPrintText using the StartPage, NumPages and
 * PageNumber fields that the print menu handler sets before calling Print.
 */
using System.Windows.Forms;
using System.Drawing.Printing;
using System.ComponentModel;
using System.Drawing;
using System;
using System.IO;
using System.Text;

namespace EC2726
{
	public class frmMain : Form
	{
		/// <summary>
		/// Text still waiting to be printed. Each PrintPage call cuts the characters it drew or
		/// skipped off the front, and the last page of a job reloads it with the whole box text.
		/// </summary>
		private string stringPrintText;

		/// <summary>
		/// First page number that is actually drawn. Earlier pages are measured and dropped but not
		/// drawn, so a page range still starts at the right text.
		/// </summary>
		private int StartPage;

		/// <summary>
		/// Count of pages to draw, starting at StartPage. For all pages or a selection this is the
		/// dialog's MaximumPage.
		/// </summary>
		private int NumPages;

		/// <summary>
		/// 1-based number of the page being laid out. It also counts skipped pages and is set to 1
		/// before every Print.
		/// </summary>
		private int PageNumber;

		private IContainer components;
		
		private MenuStrip menuStrip1;
		
		private ToolStripMenuItem файлToolStripMenuItem;

		private ToolStripMenuItem инструментыToolStripMenuItem;

		private ToolStripMenuItem настройкиToolStripMenuItem;

		private ToolStripMenuItem cOMпортToolStripMenuItem;

		private ToolStripMenuItem терминалToolStripMenuItem;

		private ToolStripMenuItem открытьToolStripMenuItem;

		private ToolStripMenuItem сохранитьToolStripMenuItem;

		private ToolStripMenuItem выходToolStripMenuItem;

		private ToolStripMenuItem помощьToolStripMenuItem;

		private ToolStripMenuItem оПрограммеToolStripMenuItem;

		private ToolStripMenuItem toolStripMenuItem2;

		private ToolStripMenuItem калькуляторКСToolStripMenuItem;

		private ToolStripMenuItem времядатаToolStripMenuItem;

		private ToolStripMenuItem secondsToolStripMenuItem;

		private ToolStripMenuItem timersStripMenuItem;

		private ToolStripMenuItem testindStripMenuItem;

		private Button GetData;

		private OpenFileDialog openFileDialog1;

		private RichTextBox richTextBox1;

		private SaveFileDialog saveFileDialog1;

		public ProgressBar progressBar1;

		public Label lblStatus;

		private ToolStripMenuItem toolStripMenuItemPrinting;

		private PrintDialog myprintdlg = new PrintDialog();

		private PrintDocument mypdoc = new PrintDocument();

		public BackgroundWorker backgroundWorker1;

		private ToolStripMenuItem открытьПортToolStripMenuItem;

		private ToolStripMenuItem закрытьПортToolStripMenuItem;

		private Button GetDataLite;

		/// <summary>
		/// Filled by GetCnfg on the worker thread and read on the UI thread in RunWorkerCompleted.
		/// The same instance is reused for every read.
		/// </summary>
		private Config2726 cfg = new Config2726();

		public frmMain()
		{
			this.InitializeComponent();
			this.myprintdlg.AllowSelection = true;
			this.myprintdlg.AllowSomePages = true;
			// Binding the document makes the printer and range chosen in the dialog the settings
			// mypdoc prints with.
			this.myprintdlg.Document = this.mypdoc;
			this.myprintdlg.PrinterSettings.FromPage = 1;
			// ToPage starts at MaximumPage, so the "some pages" range first covers everything.
			this.myprintdlg.PrinterSettings.ToPage = this.myprintdlg.PrinterSettings.MaximumPage;
			this.mypdoc.PrintPage += this.mypdoc_PrintPage;
		}

		/// <summary>
		/// Called once per printed page. It sizes a text column, skips pages before StartPage,
		/// draws the remaining text, cuts off what fitted, and draws the page number in the strip
		/// left above the column.
		/// </summary>
		private void mypdoc_PrintPage(object sender, PrintPageEventArgs e)
		{
			Graphics grfx = e.Graphics;
			Font fnt = this.richTextBox1.Font;
			float fHeight = fnt.GetHeight(grfx);
			StringFormat strfmt = new StringFormat();
			RectangleF rectBounds;
			// When the clip X is not negative, the margin rectangle is shifted left and up by half
			// the gap between the page and the visible area. For example, page width 850, visible
			// width 800 and margin left 100 give a left edge of 75.
			if (grfx.VisibleClipBounds.X < 0f)
			{
				rectBounds = e.MarginBounds;
			}
			else
			{
				rectBounds = new RectangleF(e.MarginBounds.Left - (e.PageBounds.Width - grfx.VisibleClipBounds.Width) / 2f, e.MarginBounds.Top - (e.PageBounds.Height - grfx.VisibleClipBounds.Height) / 2f, e.MarginBounds.Width, e.MarginBounds.Height);
			}
			// Shrinks top and bottom by two line heights each. For example, a height of 900 with
			// fHeight 15 gives an 840-high column, floored to 56 lines.
			RectangleF rectColumn = RectangleF.Inflate(rectBounds, 0f, -2f * fHeight);
			int linesPerPage = (int)Math.Floor(rectColumn.Height / fHeight);
			// Cutting the height to whole lines keeps a partial line from being drawn, so the
			// characters counted as printed match what shows.
			rectColumn.Height = linesPerPage * fHeight;
			if (this.richTextBox1.WordWrap)
			{
				strfmt.Trimming = StringTrimming.Word;
			}
			else
			{
				// Without word wrap, each text line stays one printed line and is cut with an
				// ellipsis. That lets SymbolsInLines count a page simply by newlines.
				strfmt.Trimming = StringTrimming.EllipsisCharacter;
				strfmt.FormatFlags |= StringFormatFlags.NoWrap;
			}
			// With StartPage 3, pages 1 and 2 are measured and removed, and PageNumber ends at 3.
			// The loop also stops early if the text runs out.
			while (this.PageNumber < this.StartPage && this.stringPrintText.Length > 0)
			{
				int charsSkipped;
				if (this.richTextBox1.WordWrap)
				{
					int linesSkipped;
					grfx.MeasureString(this.stringPrintText, fnt, rectColumn.Size, strfmt, out charsSkipped, out linesSkipped);
				}
				else
				{
					charsSkipped = this.SymbolsInLines(this.stringPrintText, linesPerPage);
				}
				this.stringPrintText = this.stringPrintText.Substring(charsSkipped);
				this.PageNumber++;
			}
			if (this.stringPrintText.Length == 0)
			{
				// Nothing is left to draw (empty text, or fewer pages than StartPage), so the job
				// is cancelled.
				e.Cancel = true;
				return;
			}
			grfx.DrawString(this.stringPrintText, fnt, Brushes.Black, rectColumn, strfmt);
			int charsOnPage;
			if (this.richTextBox1.WordWrap)
			{
				int linesOnPage;
				// MeasureString with the same column size and format reports how many characters
				// fitted, so the next page begins exactly after them.
				grfx.MeasureString(this.stringPrintText, fnt, rectColumn.Size, strfmt, out charsOnPage, out linesOnPage);
			}
			else
			{
				charsOnPage = this.SymbolsInLines(this.stringPrintText, linesPerPage);
			}
			this.stringPrintText = this.stringPrintText.Substring(charsOnPage);
			// A fresh StringFormat keeps the Far alignment off the column text. The number goes
			// right-aligned at the top of rectBounds, inside the strip freed by Inflate.
			strfmt = new StringFormat();
			strfmt.Alignment = StringAlignment.Far;
			grfx.DrawString("Страница" + this.PageNumber, fnt, Brushes.Black, rectBounds, strfmt);
			this.PageNumber++;
			// With StartPage 2 and NumPages 2, pages 2 and 3 are drawn. After page 3, PageNumber
			// is 4, which equals 2 + 2, so printing stops.
			e.HasMorePages = (this.stringPrintText.Length > 0 && this.PageNumber < this.StartPage + this.NumPages);
			if (!e.HasMorePages)
			{
				// Restores the whole-text defaults once the job ends.
				this.stringPrintText = this.richTextBox1.Text;
				this.StartPage = 1;
				this.NumPages = this.myprintdlg.PrinterSettings.MaximumPage;
				this.PageNumber = 1;
			}
		}

		/// <summary>
		/// Returns the count of characters through the NumLines-th '\n', including it. For
		/// "ab\ncd\nef" with 2 lines, Start goes 3 then 6, leaving "ef". When a newline is missing,
		/// IndexOf gives -1, Start becomes 0, and the whole length is returned; NumLines 0 returns
		/// 0.
		/// </summary>
		private int SymbolsInLines(string stringPrintText, int NumLines)
		{
			int Start = 0;
			for (int count = 0; count < NumLines; count++)
			{
				Start = 1 + stringPrintText.IndexOf('\n', Start);
				if (Start == 0)
				{
					return stringPrintText.Length;
				}
			}
			return Start;
		}

		private void выходToolStripMenuItem_Click_1(object sender, EventArgs e)
		{
			Application.Exit();
		}
		
		/// <summary>
		/// Switches every control that needs an open port. It is called with false on load and
		/// after a close or a failed open, and with true after OpenPort succeeds.
		/// </summary>
		public void MakeEnable(bool state)
		{
			this.GetDataLite.Enabled = state;
			this.GetData.Enabled = state;
			this.терминалToolStripMenuItem.Enabled = state;
			this.времядатаToolStripMenuItem.Enabled = state;
			this.testindStripMenuItem.Enabled = state;
			this.secondsToolStripMenuItem.Enabled = state;
			this.timersStripMenuItem.Enabled = state;
		}

		private void frmMain_Load(object sender, EventArgs e)
		{
			// At start only the port settings item is usable, so the settings dialog must come
			// before the port can be opened.
			this.закрытьПортToolStripMenuItem.Enabled = false;
			this.открытьПортToolStripMenuItem.Enabled = false;
			this.cOMпортToolStripMenuItem.Enabled = true;
			this.MakeEnable(false);
		}

		private void терминалToolStripMenuItem_Click(object sender, EventArgs e)
		{
			frmTerminal frmTerm = new frmTerminal();
			frmTerm.ShowDialog();
		}

		private void toolStripMenuItem2_Click(object sender, EventArgs e)
		{
		}

		private void калькуляторКСToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The flag allows only one frmCRC at a time. It is set before the modeless Show, and
			// this handler never clears it.
			if (!Global.flagOpenCrc)
			{
				Global.flagOpenCrc = true;
				frmCRC frmCrcCalc = new frmCRC();
				frmCrcCalc.Location = new Point(this.Location.X + this.Size.Width / 2 - frmCrcCalc.Size.Width / 2, this.Location.Y + this.Size.Height / 2 - frmCrcCalc.Size.Height / 2);
				frmCrcCalc.Show();
				return;
			}
			MessageBox.Show("Калькулятор контрольной суммы уже запущен!", "Калькулятор КС", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}

		private void timersStripMenuItem_Click(object sender, EventArgs e)
		{
			// CheckOnClick has already flipped Checked before Click runs, so Checked is the new
			// state. Turning one mode on only clears the other two check marks and sends no off
			// command for them. With no port, the mark still flips but nothing is sent.
			this.lblStatus.Text = "";
			if (Global.SPort2726 != null)
			{
				// Every mode command first switches the port to receive mode 1; GetData_Click
				// switches it back to 0.
				Global.SPort2726.SetPortReceiveMode(1);
				if (this.timersStripMenuItem.Checked)
				{
					this.secondsToolStripMenuItem.Checked = false;
					this.testindStripMenuItem.Checked = false;
					Protocol_EC2726.DoTimerMetka(true);
					return;
				}
				Protocol_EC2726.DoTimerMetka(false);
			}
		}

		private void secondsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.lblStatus.Text = "";
			if (Global.SPort2726 != null)
			{
				Global.SPort2726.SetPortReceiveMode(1);
				if (this.secondsToolStripMenuItem.Checked)
				{
					this.timersStripMenuItem.Checked = false;
					this.testindStripMenuItem.Checked = false;
					Protocol_EC2726.DoShowSec(true);
					return;
				}
				Protocol_EC2726.DoShowSec(false);
			}
		}

		private void testindStripMenuItem_Click(object sender, EventArgs e)
		{
			this.lblStatus.Text = "";
			if (Global.SPort2726 != null)
			{
				Global.SPort2726.SetPortReceiveMode(1);
				if (this.testindStripMenuItem.Checked)
				{
					this.timersStripMenuItem.Checked = false;
					this.secondsToolStripMenuItem.Checked = false;
					Protocol_EC2726.DoStartTest(true);
					return;
				}
				Protocol_EC2726.DoStartTest(false);
			}
		}

		private void времядатаToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.lblStatus.Text = "";
			frmDateTime frmDtTm = new frmDateTime();
			frmDtTm.Owner = this;
			frmDtTm.ShowIcon = false;
			// Manual start position is needed for the computed centre Location to take effect.
			frmDtTm.StartPosition = FormStartPosition.Manual;
			frmDtTm.Location = new Point(this.Location.X + this.Size.Width / 2 - frmDtTm.Size.Width / 2, this.Location.Y + this.Size.Height / 2 - frmDtTm.Size.Height / 2);
			frmDtTm.ShowDialog();
		}

		public void func1()
		{
			int i = 1;
			i++;
		}

		/// <summary>
		/// Shared by both report buttons. The sender's Name picks argument 1 (full report with
		/// journals) or 0 (short report). Both buttons are disabled so RunWorkerAsync is not called
		/// while the worker is busy, which would throw; the success path of RunWorkerCompleted
		/// enables them again.
		/// </summary>
		private void GetData_Click(object sender, EventArgs e)
		{
			Button tmp = sender as Button;
			if (Global.SPort2726 != null)
			{
				this.lblStatus.Text = "Обмен со счетчиком...";
				Global.SPort2726.ClearPort();
				Global.SPort2726.SetPortReceiveMode(0);
				this.GetData.Enabled = false;
				this.GetDataLite.Enabled = false;
				this.richTextBox1.Clear();
				if (tmp.Name == "GetData")
				{
					this.backgroundWorker1.RunWorkerAsync(1);
					return;
				}
				this.backgroundWorker1.RunWorkerAsync(0);
			}
		}

		private void открытьToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.openFileDialog1.Filter = "RTF (*.rtf)|*.rtf|TXT (*.txt)|*.txt";
			this.openFileDialog1.InitialDirectory = Application.StartupPath;
			if (this.openFileDialog1.ShowDialog() == DialogResult.OK)
			{
				this.richTextBox1.Clear();
				string path = this.openFileDialog1.FileName;
				// GetFileType picks the stream type by extension, so a .txt file is loaded as
				// plain text even if it holds RTF.
				this.richTextBox1.LoadFile(path, this.GetFileType(path));
				this.saveFileDialog1.FileName = path;
			}
		}

		private void сохранитьToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The default name is a fixed prefix plus the short date. Dots become underscores, so
			// a date like day.month.year gives day_month_year and no dot is taken as an extension.
			string filename = "ЕС2726 " + DateTime.Now.ToShortDateString();
			this.saveFileDialog1.FileName = filename.Replace('.', '_');
			this.saveFileDialog1.Filter = "RTF (*.rtf)|*.rtf|TXT (*.txt)|*.txt";
			if (this.saveFileDialog1.ShowDialog() == DialogResult.OK)
			{
				string path = this.saveFileDialog1.FileName;
				// Mono's SaveFile writes every format as ASCII, so the file is written here: plain
				// text in the system encoding, rich text with Mono's broken escapes mended.
				if (this.GetFileType(path) == RichTextBoxStreamType.PlainText)
				{
					File.WriteAllText(path, this.richTextBox1.Text, Encoding.Default);
				}
				else
				{
					File.WriteAllText(path, MendRtfEscapes(this.richTextBox1.Rtf, this.richTextBox1.Text), Encoding.ASCII);
				}
				// Marks the box as matching the written file.
				this.richTextBox1.Modified = false;
			}
		}

		/// <summary>
		/// Mono writes a character above 0xFF into RTF as \' and its whole hex code, which no reader
		/// takes back. Each such escape, found in the order of the text's characters, becomes \uN?.
		/// RTF from other writers has no such escape and stays as it is.
		/// </summary>
		private static string MendRtfEscapes(string rtf, string text)
		{
			int pos = 0;
			foreach (char c in text)
			{
				// "X" gives uppercase hex without padding, so the character 0x416 is sought as
				// \'416.
				string escape = "\\'" + ((int)c).ToString("X");
				int found = (c > 0xFF) ? rtf.IndexOf(escape, pos, StringComparison.Ordinal) : -1;
				if (found >= 0)
				{
					rtf = rtf.Remove(found, escape.Length).Insert(found, "\\u" + (short)c + "?");
					pos = found;
				}
			}
			return rtf;
		}

		private RichTextBoxStreamType GetFileType(string path)
		{
			// Only a .rtf extension, in any case, means rich text. Any other extension, or none,
			// means plain text.
			if (Path.GetExtension(path).ToUpper() != ".RTF")
			{
				return RichTextBoxStreamType.PlainText;
			}
			return RichTextBoxStreamType.RichText;
		}

		private void toolStripMenuItemPrinting_Click(object sender, EventArgs e)
		{
			// Selection printing is offered only while text is selected.
			this.myprintdlg.AllowSelection = (this.richTextBox1.SelectionLength > 0);
			if (this.myprintdlg.ShowDialog() == DialogResult.OK)
			{
				this.mypdoc.DocumentName = base.Text;
				switch (this.myprintdlg.PrinterSettings.PrintRange)
				{
					case PrintRange.AllPages:
						this.stringPrintText = this.richTextBox1.Text;
						this.StartPage = 1;
						this.NumPages = this.myprintdlg.PrinterSettings.MaximumPage;
						break;
					case PrintRange.Selection:
						this.stringPrintText = this.richTextBox1.SelectedText;
						this.StartPage = 1;
						this.NumPages = this.myprintdlg.PrinterSettings.MaximumPage;
						break;
					case PrintRange.SomePages:
						this.stringPrintText = this.richTextBox1.Text;
						this.StartPage = this.myprintdlg.PrinterSettings.FromPage;
						// From 2 to 4 gives StartPage 2 and NumPages 3.
						this.NumPages = this.myprintdlg.PrinterSettings.ToPage - this.StartPage + 1;
						break;
				}
				this.PageNumber = 1;
				// Print raises PrintPage repeatedly, as long as the handler sets HasMorePages.
				this.mypdoc.Print();
			}
		}

		private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
		{
			// Runs on the worker thread. The argument is the 1 or 0 passed by GetData_Click.
			BackgroundWorker worker = sender as BackgroundWorker;
			int jurnalFlag = (int)e.Argument;
			Global.flagError = false;
			// Exceptions are caught here and recorded in Global.portError and Global.flagError
			// rather than reaching e.Error. That is why RunWorkerCompleted checks flagError first.
			try
			{
				this.cfg.GetCnfg(worker, jurnalFlag);
			}
			catch (TimeoutException)
			{
				Global.portError = "Ошибка связи со счетчиком!";
				Global.flagError = true;
			}
			catch (Exception)
			{
				Global.portError = "Связь со счетчиком прервана! " + this.progressBar1.Value.ToString();
				Global.flagError = true;
			}
			// Result is set even after an exception, so RunWorkerCompleted can always unbox it.
			e.Result = jurnalFlag;
		}

		/// <summary>
		/// Runs on the UI thread. A recorded error resets the buttons and the progress bar and
		/// stops; otherwise the report is appended to the just-cleared box. The title uses font1
		/// (16 pt), section headers use font2 (14), labels use font3, and values use font4 (12,
		/// dark blue).
		/// </summary>
		private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			int jurnalFlag = (int)e.Result;
			if (Global.flagError)
			{
				this.lblStatus.Text = Global.portError;
				this.GetData.Enabled = true;
				this.GetDataLite.Enabled = true;
				this.progressBar1.Value = 0;
				return;
			}
			if (e.Cancelled)
			{
				MessageBox.Show("Operation was canceled");
				return;
			}
			if (e.Error != null)
			{
				string msg = string.Format("An error occurred: {0}", e.Error.Message);
				MessageBox.Show(msg);
				return;
			}
			Font font1 = new Font(this.richTextBox1.SelectionFont.FontFamily, 16f, FontStyle.Bold);
			Font font2 = new Font(this.richTextBox1.SelectionFont.FontFamily, 14f, FontStyle.Bold);
			Font font3 = new Font(this.richTextBox1.SelectionFont.FontFamily, 12f, FontStyle.Bold);
			Font font4 = new Font(this.richTextBox1.SelectionFont.FontFamily, 12f, FontStyle.Bold);
			this.richTextBox1.Font = font4;
			this.richTextBox1.ForeColor = Color.DarkRed;
			this.richTextBox1.SelectionAlignment = HorizontalAlignment.Center;
			this.richTextBox1.SelectionFont = font1;
			this.richTextBox1.AppendText("ОТЧЕТ СЧЕТЧИКА ЕС2726" + Environment.NewLine + Environment.NewLine);
			this.richTextBox1.SelectionAlignment = HorizontalAlignment.Left;
			this.richTextBox1.SelectionFont = font3;
			this.richTextBox1.AppendText("Дата и время создания: ");
			this.richTextBox1.SelectionFont = font4;
			this.richTextBox1.SelectionColor = Color.DarkBlue;
			this.richTextBox1.AppendText(this.cfg.Dt.ToLongTimeString() + "  " + this.cfg.Dt.ToLongDateString() + Environment.NewLine);
			this.richTextBox1.SelectionFont = font3;
			this.richTextBox1.AppendText("Заводской номер: ");
			this.richTextBox1.SelectionFont = font4;
			this.richTextBox1.SelectionColor = Color.DarkBlue;
			this.richTextBox1.AppendText(this.cfg.Id.ToString() + Environment.NewLine);
			this.richTextBox1.SelectionFont = font3;
			this.richTextBox1.AppendText("Идентификатор конфигурации счетчика: ");
			this.richTextBox1.SelectionFont = font4;
			this.richTextBox1.SelectionColor = Color.DarkBlue;
			this.richTextBox1.AppendText(this.cfg.CfgID.ToString() + Environment.NewLine);
			this.richTextBox1.SelectionFont = font3;
			this.richTextBox1.AppendText("Версия ПЗУ: ");
			this.richTextBox1.SelectionFont = font4;
			this.richTextBox1.SelectionColor = Color.DarkBlue;
			// FlashID is shown divided by ten, so 23 appears as 2.3.
			this.richTextBox1.AppendText((this.cfg.FlashID / 10.0).ToString() + Environment.NewLine);
			this.richTextBox1.SelectionFont = font3;
			this.richTextBox1.AppendText("Коэффициент коррекции таймера: ");
			this.richTextBox1.SelectionFont = font4;
			this.richTextBox1.SelectionColor = Color.DarkBlue;
			this.richTextBox1.AppendText(this.cfg.Tc.ToString() + Environment.NewLine);
			this.richTextBox1.SelectionFont = font2;
			this.richTextBox1.AppendText(Environment.NewLine + "Текущие накопления электроэнергия нарастающим итогом, кВт/ч" + Environment.NewLine);
			this.richTextBox1.SelectionFont = font3;
			for (int i = 1; i < 5; i++)
			{
				this.richTextBox1.AppendText("Тариф " + i.ToString() + ": ");
				this.richTextBox1.SelectionFont = font4;
				this.richTextBox1.SelectionColor = Color.DarkBlue;
				// totalEnergy holds hex strings; index 1 to 4 are the four tariffs and index 0 is
				// the total. Each is parsed base 16 and divided by 1000, so "3E8" gives 1000 and
				// then 1.
				int result = Convert.ToInt32(this.cfg.totalEnergy[i], 16);
				this.richTextBox1.AppendText(((float)result / 1000f).ToString() + Environment.NewLine);
			}
			this.richTextBox1.AppendText("Нар. итогом: ");
			this.richTextBox1.SelectionFont = font4;
			this.richTextBox1.SelectionColor = Color.DarkBlue;
			int resultT = Convert.ToInt32(this.cfg.totalEnergy[0], 16);
			this.richTextBox1.AppendText(((float)resultT / 1000f).ToString() + Environment.NewLine);
			// The journal sections appear only in the full report and read fixed counts: 16
			// months, 8 entries in each of the three journals, 32 holidays and 32 LCD steps. The
			// cfg arrays must be at least that long.
			if (jurnalFlag == 1)
			{
				this.richTextBox1.SelectionFont = font2;
				this.richTextBox1.AppendText(Environment.NewLine + "Накопления энергии за предыдущие месяцы, кВт/ч" + Environment.NewLine);
				this.richTextBox1.SelectionFont = font3;
				for (int i = 0; i < 16; i++)
				{
					this.richTextBox1.AppendText((i + 1).ToString() + ": ");
					this.richTextBox1.SelectionFont = font4;
					this.richTextBox1.SelectionColor = Color.DarkBlue;
					this.richTextBox1.AppendText(this.cfg.energyLastMonth[i] + Environment.NewLine);
				}
				this.richTextBox1.SelectionFont = font2;
				this.richTextBox1.AppendText(Environment.NewLine + "Журнал включений питания" + Environment.NewLine);
				this.richTextBox1.SelectionFont = font3;
				for (int i = 0; i < 8; i++)
				{
					this.richTextBox1.AppendText((i + 1).ToString() + ": ");
					this.richTextBox1.SelectionFont = font4;
					this.richTextBox1.SelectionColor = Color.DarkBlue;
					this.richTextBox1.AppendText(this.cfg.jOn[i] + Environment.NewLine);
				}
				this.richTextBox1.SelectionFont = font2;
				this.richTextBox1.AppendText(Environment.NewLine + "Журнал выключений питания" + Environment.NewLine);
				this.richTextBox1.SelectionFont = font3;
				for (int i = 0; i < 8; i++)
				{
					this.richTextBox1.AppendText((i + 1).ToString() + ": ");
					this.richTextBox1.SelectionFont = font4;
					this.richTextBox1.SelectionColor = Color.DarkBlue;
					this.richTextBox1.AppendText(this.cfg.jOff[i] + Environment.NewLine);
				}
				this.richTextBox1.SelectionFont = font2;
				this.richTextBox1.AppendText(Environment.NewLine + "Журнал обращений к счетчику" + Environment.NewLine);
				this.richTextBox1.SelectionFont = font3;
				for (int i = 0; i < 8; i++)
				{
					this.richTextBox1.AppendText((i + 1).ToString() + ": ");
					this.richTextBox1.SelectionFont = font4;
					this.richTextBox1.SelectionColor = Color.DarkBlue;
					this.richTextBox1.AppendText(this.cfg.jConnect[i] + Environment.NewLine);
				}
				this.richTextBox1.SelectionFont = font2;
				this.richTextBox1.AppendText(Environment.NewLine + "Праздничные даты" + Environment.NewLine);
				this.richTextBox1.SelectionFont = font3;
				for (int i = 0; i < 32; i++)
				{
					this.richTextBox1.AppendText((i + 1).ToString() + ": ");
					this.richTextBox1.SelectionFont = font4;
					this.richTextBox1.SelectionColor = Color.DarkBlue;
					this.richTextBox1.AppendText(this.cfg.holidays[i] + Environment.NewLine);
				}
				this.richTextBox1.SelectionFont = font2;
				this.richTextBox1.AppendText(Environment.NewLine + "Алгоритм работы ЖКИ" + Environment.NewLine);
				this.richTextBox1.SelectionFont = font3;
				for (int i = 0; i < 32; i++)
				{
					this.richTextBox1.AppendText((i + 1).ToString() + ": ");
					this.richTextBox1.SelectionFont = font4;
					this.richTextBox1.SelectionColor = Color.DarkBlue;
					this.richTextBox1.AppendText(this.cfg.stateLCD[i] + ", " + this.cfg.timeLCD[i] + " секунд" + Environment.NewLine);
				}
			}
			this.GetData.Enabled = true;
			this.GetDataLite.Enabled = true;
			// The progress bar is set to full only when the report was written.
			this.progressBar1.Value = 100;
			this.lblStatus.Text = "";
		}

		private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Runs on the UI thread. The value must lie within the bar's range (0 to 100 by
			// default), or the setter throws.
			this.progressBar1.Value = e.ProgressPercentage;
		}

		private void cOMпортToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// After the settings dialog closes, any existing port is cleared and closed, and only
			// "open port" is enabled. The next open therefore builds a new MyComPort.
			new frmSerialPortOptions
			{
				Owner = this
			}.ShowDialog();
			this.открытьПортToolStripMenuItem.Enabled = true;
			this.cOMпортToolStripMenuItem.Enabled = false;
			this.закрытьПортToolStripMenuItem.Enabled = false;
			if (Global.SPort2726 != null)
			{
				Global.SPort2726.ClearPort();
				Global.SPort2726.ClosePort();
			}
		}

		private void открытьПортToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.открытьПортToolStripMenuItem.Enabled = false;
			this.cOMпортToolStripMenuItem.Enabled = false;
			this.закрытьПортToolStripMenuItem.Enabled = true;
			this.lblStatus.Text = "";
			try
			{
				// Creation, InitPort, receive mode 0 and OpenPort run in this order. Any exception
				// returns the menu to the settings-only state.
				Global.SPort2726 = new MyComPort();
				Global.SPort2726.InitPort();
				Global.SPort2726.SetPortReceiveMode(0);
				Global.SPort2726.OpenPort();
				this.MakeEnable(true);
			}
			catch
			{
				this.cOMпортToolStripMenuItem.Enabled = true;
				this.открытьПортToolStripMenuItem.Enabled = false;
				this.закрытьПортToolStripMenuItem.Enabled = false;
				this.MakeEnable(false);
				MessageBox.Show("Ошибка открытия COM-порта", "Внимание!");
			}
		}

		private void закрытьПортToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.lblStatus.Text = "";
			this.закрытьПортToolStripMenuItem.Enabled = false;
			this.открытьПортToolStripMenuItem.Enabled = false;
			this.cOMпортToolStripMenuItem.Enabled = true;
			try
			{
				// The menu items are switched before the close is tried, so they change even if
				// closing fails.
				Global.SPort2726.ClearPort();
				Global.SPort2726.ClosePort();
				this.MakeEnable(false);
			}
			catch
			{
				MessageBox.Show("Ошибка закрытия COM-порта", "Внимание!");
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Both report buttons are wired to GetData_Click, and their Name values must stay
		/// "GetData" and "GetDataLite" because that handler compares the Name. The worker is set to
		/// report progress and to allow cancellation.
		/// </summary>
		private void InitializeComponent()
		{
			this.menuStrip1 = new MenuStrip();
			this.файлToolStripMenuItem = new ToolStripMenuItem();
			this.открытьToolStripMenuItem = new ToolStripMenuItem();
			this.сохранитьToolStripMenuItem = new ToolStripMenuItem();
			this.toolStripMenuItemPrinting = new ToolStripMenuItem();
			this.выходToolStripMenuItem = new ToolStripMenuItem();
			this.toolStripMenuItem2 = new ToolStripMenuItem();
			this.времядатаToolStripMenuItem = new ToolStripMenuItem();
			this.testindStripMenuItem = new ToolStripMenuItem();
			this.secondsToolStripMenuItem = new ToolStripMenuItem();
			this.timersStripMenuItem = new ToolStripMenuItem();
			this.инструментыToolStripMenuItem = new ToolStripMenuItem();
			this.терминалToolStripMenuItem = new ToolStripMenuItem();
			this.калькуляторКСToolStripMenuItem = new ToolStripMenuItem();
			this.настройкиToolStripMenuItem = new ToolStripMenuItem();
			this.cOMпортToolStripMenuItem = new ToolStripMenuItem();
			this.открытьПортToolStripMenuItem = new ToolStripMenuItem();
			this.закрытьПортToolStripMenuItem = new ToolStripMenuItem();
			this.помощьToolStripMenuItem = new ToolStripMenuItem();
			this.оПрограммеToolStripMenuItem = new ToolStripMenuItem();
			this.GetData = new Button();
			this.openFileDialog1 = new OpenFileDialog();
			this.richTextBox1 = new RichTextBox();
			this.saveFileDialog1 = new SaveFileDialog();
			this.progressBar1 = new ProgressBar();
			this.lblStatus = new Label();
			this.backgroundWorker1 = new BackgroundWorker();
			this.GetDataLite = new Button();
			this.menuStrip1.SuspendLayout();
			base.SuspendLayout();
			this.menuStrip1.BackColor = Color.Black;
			this.menuStrip1.Items.AddRange(new ToolStripItem[]
			{
				this.файлToolStripMenuItem,
				this.toolStripMenuItem2,
				this.инструментыToolStripMenuItem,
				this.настройкиToolStripMenuItem,
				this.помощьToolStripMenuItem
			});
			this.menuStrip1.Location = new Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Size = new Size(732, 24);
			this.menuStrip1.TabIndex = 3;
			this.menuStrip1.Text = "menuStrip1";
			this.файлToolStripMenuItem.BackColor = Color.Black;
			this.файлToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[]
			{
				this.открытьToolStripMenuItem,
				this.сохранитьToolStripMenuItem,
				this.toolStripMenuItemPrinting,
				this.выходToolStripMenuItem
			});
			this.файлToolStripMenuItem.ForeColor = Color.White;
			this.файлToolStripMenuItem.Name = "файлToolStripMenuItem";
			this.файлToolStripMenuItem.Size = new Size(45, 20);
			this.файлToolStripMenuItem.Text = "&Файл";
			this.открытьToolStripMenuItem.BackColor = Color.Black;
			this.открытьToolStripMenuItem.ForeColor = Color.White;
			this.открытьToolStripMenuItem.Name = "открытьToolStripMenuItem";
			this.открытьToolStripMenuItem.Size = new Size(140, 22);
			this.открытьToolStripMenuItem.Text = "Открыть";
			this.открытьToolStripMenuItem.Click += this.открытьToolStripMenuItem_Click;
			this.сохранитьToolStripMenuItem.BackColor = Color.Black;
			this.сохранитьToolStripMenuItem.ForeColor = Color.White;
			this.сохранитьToolStripMenuItem.Name = "сохранитьToolStripMenuItem";
			this.сохранитьToolStripMenuItem.Size = new Size(140, 22);
			this.сохранитьToolStripMenuItem.Text = "Сохранить";
			this.сохранитьToolStripMenuItem.Click += this.сохранитьToolStripMenuItem_Click;
			this.toolStripMenuItemPrinting.BackColor = Color.Black;
			this.toolStripMenuItemPrinting.ForeColor = Color.White;
			this.toolStripMenuItemPrinting.Name = "toolStripMenuItemPrinting";
			this.toolStripMenuItemPrinting.Size = new Size(140, 22);
			this.toolStripMenuItemPrinting.Text = "&Печать";
			this.toolStripMenuItemPrinting.Click += this.toolStripMenuItemPrinting_Click;
			this.выходToolStripMenuItem.BackColor = Color.Black;
			this.выходToolStripMenuItem.ForeColor = Color.White;
			this.выходToolStripMenuItem.Name = "выходToolStripMenuItem";
			this.выходToolStripMenuItem.Size = new Size(140, 22);
			this.выходToolStripMenuItem.Text = "&Выход";
			this.выходToolStripMenuItem.Click += this.выходToolStripMenuItem_Click_1;
			this.toolStripMenuItem2.BackColor = Color.Black;
			this.toolStripMenuItem2.DropDownItems.AddRange(new ToolStripItem[]
			{
				this.времядатаToolStripMenuItem,
				this.testindStripMenuItem,
				this.secondsToolStripMenuItem,
				this.timersStripMenuItem
			});
			this.toolStripMenuItem2.ForeColor = Color.White;
			this.toolStripMenuItem2.Name = "toolStripMenuItem2";
			this.toolStripMenuItem2.Size = new Size(104, 20);
			this.toolStripMenuItem2.Text = "Р&едактирование";
			this.toolStripMenuItem2.Click += this.toolStripMenuItem2_Click;
			this.времядатаToolStripMenuItem.BackColor = Color.Black;
			this.времядатаToolStripMenuItem.ForeColor = Color.White;
			this.времядатаToolStripMenuItem.Name = "времядатаToolStripMenuItem";
			this.времядатаToolStripMenuItem.Size = new Size(194, 22);
			this.времядатаToolStripMenuItem.Text = "&Время/дата";
			this.времядатаToolStripMenuItem.Click += this.времядатаToolStripMenuItem_Click;
			this.testindStripMenuItem.BackColor = Color.Black;
			this.testindStripMenuItem.CheckOnClick = true;
			this.testindStripMenuItem.ForeColor = Color.White;
			this.testindStripMenuItem.Name = "testindStripMenuItem";
			this.testindStripMenuItem.Size = new Size(194, 22);
			this.testindStripMenuItem.Text = "&Тест индикации";
			this.testindStripMenuItem.Click += this.testindStripMenuItem_Click;
			this.secondsToolStripMenuItem.BackColor = Color.Black;
			this.secondsToolStripMenuItem.BackgroundImageLayout = ImageLayout.None;
			this.secondsToolStripMenuItem.CheckOnClick = true;
			this.secondsToolStripMenuItem.ForeColor = Color.White;
			this.secondsToolStripMenuItem.Name = "secondsToolStripMenuItem";
			this.secondsToolStripMenuItem.Size = new Size(194, 22);
			this.secondsToolStripMenuItem.Text = "&Отображение секунд";
			this.secondsToolStripMenuItem.Click += this.secondsToolStripMenuItem_Click;
			this.timersStripMenuItem.BackColor = Color.Black;
			this.timersStripMenuItem.BackgroundImageLayout = ImageLayout.None;
			this.timersStripMenuItem.CheckOnClick = true;
			this.timersStripMenuItem.ForeColor = Color.White;
			this.timersStripMenuItem.Name = "timersStripMenuItem";
			this.timersStripMenuItem.Size = new Size(194, 22);
			this.timersStripMenuItem.Text = "&Метки таймера";
			this.timersStripMenuItem.Click += this.timersStripMenuItem_Click;
			this.инструментыToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[]
			{
				this.терминалToolStripMenuItem,
				this.калькуляторКСToolStripMenuItem
			});
			this.инструментыToolStripMenuItem.ForeColor = Color.White;
			this.инструментыToolStripMenuItem.Name = "инструментыToolStripMenuItem";
			this.инструментыToolStripMenuItem.Size = new Size(87, 20);
			this.инструментыToolStripMenuItem.Text = "&Инструменты";
			this.терминалToolStripMenuItem.BackColor = Color.Black;
			this.терминалToolStripMenuItem.ForeColor = Color.White;
			this.терминалToolStripMenuItem.Name = "терминалToolStripMenuItem";
			this.терминалToolStripMenuItem.Size = new Size(169, 22);
			this.терминалToolStripMenuItem.Text = "Терминал";
			this.терминалToolStripMenuItem.Click += this.терминалToolStripMenuItem_Click;
			this.калькуляторКСToolStripMenuItem.BackColor = Color.Black;
			this.калькуляторКСToolStripMenuItem.ForeColor = Color.White;
			this.калькуляторКСToolStripMenuItem.Name = "калькуляторКСToolStripMenuItem";
			this.калькуляторКСToolStripMenuItem.Size = new Size(169, 22);
			this.калькуляторКСToolStripMenuItem.Text = "Калькулятор КС";
			this.калькуляторКСToolStripMenuItem.Click += this.калькуляторКСToolStripMenuItem_Click;
			this.настройкиToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[]
			{
				this.cOMпортToolStripMenuItem,
				this.открытьПортToolStripMenuItem,
				this.закрытьПортToolStripMenuItem
			});
			this.настройкиToolStripMenuItem.ForeColor = Color.White;
			this.настройкиToolStripMenuItem.Name = "настройкиToolStripMenuItem";
			this.настройкиToolStripMenuItem.Size = new Size(73, 20);
			this.настройкиToolStripMenuItem.Text = "&Настройки";
			this.cOMпортToolStripMenuItem.BackColor = Color.Black;
			this.cOMпортToolStripMenuItem.ForeColor = Color.White;
			this.cOMпортToolStripMenuItem.Name = "cOMпортToolStripMenuItem";
			this.cOMпортToolStripMenuItem.Size = new Size(158, 22);
			this.cOMпортToolStripMenuItem.Text = "Связь";
			this.cOMпортToolStripMenuItem.Click += this.cOMпортToolStripMenuItem_Click;
			this.открытьПортToolStripMenuItem.BackColor = Color.Black;
			this.открытьПортToolStripMenuItem.ForeColor = Color.White;
			this.открытьПортToolStripMenuItem.Name = "открытьПортToolStripMenuItem";
			this.открытьПортToolStripMenuItem.Size = new Size(158, 22);
			this.открытьПортToolStripMenuItem.Text = "Открыть порт";
			this.открытьПортToolStripMenuItem.Click += this.открытьПортToolStripMenuItem_Click;
			this.закрытьПортToolStripMenuItem.BackColor = Color.Black;
			this.закрытьПортToolStripMenuItem.ForeColor = Color.White;
			this.закрытьПортToolStripMenuItem.Name = "закрытьПортToolStripMenuItem";
			this.закрытьПортToolStripMenuItem.Size = new Size(158, 22);
			this.закрытьПортToolStripMenuItem.Text = "Закрыть порт";
			this.закрытьПортToolStripMenuItem.Click += this.закрытьПортToolStripMenuItem_Click;
			this.помощьToolStripMenuItem.BackColor = Color.Black;
			this.помощьToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[]
			{
				this.оПрограммеToolStripMenuItem
			});
			this.помощьToolStripMenuItem.ForeColor = Color.White;
			this.помощьToolStripMenuItem.Name = "помощьToolStripMenuItem";
			this.помощьToolStripMenuItem.Size = new Size(59, 20);
			this.помощьToolStripMenuItem.Text = "&Помощь";
			this.оПрограммеToolStripMenuItem.BackColor = Color.Black;
			this.оПрограммеToolStripMenuItem.ForeColor = Color.White;
			this.оПрограммеToolStripMenuItem.Name = "оПрограммеToolStripMenuItem";
			this.оПрограммеToolStripMenuItem.Size = new Size(152, 22);
			this.оПрограммеToolStripMenuItem.Text = "&О программе";
			this.GetData.Anchor = AnchorStyles.Bottom;
			this.GetData.BackColor = Color.Black;
			this.GetData.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Bold, GraphicsUnit.Point, 204);
			this.GetData.ForeColor = Color.White;
			this.GetData.Location = new Point(186, 467);
			this.GetData.Name = "GetData";
			this.GetData.Size = new Size(175, 42);
			this.GetData.TabIndex = 6;
			this.GetData.Text = "Считать полный отчет";
			this.GetData.UseVisualStyleBackColor = false;
			this.GetData.Click += this.GetData_Click;
			this.openFileDialog1.FileName = "openFileDialog1";
			this.richTextBox1.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.richTextBox1.BackColor = Color.LightGray;
			this.richTextBox1.BorderStyle = BorderStyle.FixedSingle;
			this.richTextBox1.Font = new Font("Arial", 9f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.richTextBox1.Location = new Point(12, 41);
			this.richTextBox1.Name = "richTextBox1";
			this.richTextBox1.Size = new Size(706, 410);
			this.richTextBox1.TabIndex = 7;
			this.richTextBox1.Text = "";
			this.progressBar1.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.progressBar1.Location = new Point(12, 520);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new Size(706, 21);
			this.progressBar1.TabIndex = 8;
			this.lblStatus.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.lblStatus.BackColor = Color.Black;
			this.lblStatus.ForeColor = Color.White;
			this.lblStatus.Location = new Point(0, 550);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new Size(732, 23);
			this.lblStatus.TabIndex = 9;
			this.lblStatus.TextAlign = ContentAlignment.MiddleCenter;
			this.backgroundWorker1.WorkerReportsProgress = true;
			this.backgroundWorker1.WorkerSupportsCancellation = true;
			this.backgroundWorker1.DoWork += this.backgroundWorker1_DoWork;
			this.backgroundWorker1.RunWorkerCompleted += this.backgroundWorker1_RunWorkerCompleted;
			this.backgroundWorker1.ProgressChanged += this.backgroundWorker1_ProgressChanged;
			this.GetDataLite.Anchor = AnchorStyles.Bottom;
			this.GetDataLite.BackColor = Color.Black;
			this.GetDataLite.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Bold, GraphicsUnit.Point, 204);
			this.GetDataLite.ForeColor = Color.White;
			this.GetDataLite.Location = new Point(417, 467);
			this.GetDataLite.Name = "GetDataLite";
			this.GetDataLite.Size = new Size(175, 42);
			this.GetDataLite.TabIndex = 6;
			this.GetDataLite.Text = "Считать краткий отчет";
			this.GetDataLite.UseVisualStyleBackColor = false;
			this.GetDataLite.Click += this.GetData_Click;
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = Color.DarkKhaki;
			base.ClientSize = new Size(732, 575);
			base.Controls.Add(this.lblStatus);
			base.Controls.Add(this.progressBar1);
			base.Controls.Add(this.richTextBox1);
			base.Controls.Add(this.GetDataLite);
			base.Controls.Add(this.GetData);
			base.Controls.Add(this.menuStrip1);
			base.MainMenuStrip = this.menuStrip1;
			base.Name = "frmMain";
			this.ShowIcon = false;
			base.SizeGripStyle = SizeGripStyle.Hide;
			base.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Интерфейсная программа для счетчика ЕС2726";
			base.Load += this.frmMain_Load;
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
