/*
 * Lets the user pick a date and a time, builds one meter write frame for each with MakeFrame, and
 * hands both to Protocol_EC2726.DoSetTimeDate before closing.
 */
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System;

namespace EC2726
{
	public class frmDateTime : Form
	{
		private IContainer components;

		private Label lblDate;

		private DateTimePicker dtpDate;

		private Label lblTime;

		private DateTimePicker dtpTime;

		private Button btnWrite;

		public frmDateTime()
		{
			this.InitializeComponent();
			this.dtpDate.Value = DateTime.Now;
			// Both pickers start at the same moment; only the date part of the first and the time
			// part of the second are used.
			this.dtpTime.Value = this.dtpDate.Value;
		}

		/// <summary>
		/// A write frame mirrors the meter's reply to 74 01 or 74 00: 77, the type (01 date, 00
		/// time), three BCD values, 00 and the XOR of the six bytes before it.
		/// </summary>
		private static string MakeFrame(byte type, int first, int second, int third)
		{
			byte[] tempCommand = new byte[7];
			tempCommand[0] = 0x77;
			tempCommand[1] = type;
			// Printing a value in decimal and reading it as hex gives its BCD byte: 26 gives 0x26.
			tempCommand[2] = Convert.ToByte(first.ToString(), 16);
			tempCommand[3] = Convert.ToByte(second.ToString(), 16);
			tempCommand[4] = Convert.ToByte(third.ToString(), 16);
			for (int i = 0; i < 6; i++)
			{
				// Byte 5 stays 0 and byte 6 starts at 0, so byte 6 ends as the XOR of bytes 0 to
				// 5: 13 Dec 2026 gives 77 01 13 12 26 00 51.
				tempCommand[6] = (byte)(tempCommand[6] ^ tempCommand[i]);
			}
			return MultiConverting.ByteToHex(tempCommand);
		}

		private void btnWrite_Click(object sender, EventArgs e)
		{
			DateTime date = this.dtpDate.Value;
			DateTime time = this.dtpTime.Value;
			string newDate2726 = MakeFrame(0x01, date.Day, date.Month, date.Year % 100);
			// Time goes second, minute, hour; the date keeps only the last two year digits, so
			// 2026 gives 26.
			string newTime2726 = MakeFrame(0x00, time.Second, time.Minute, time.Hour);
			// The replies are read from the port, so the receive handler must not take them.
			Global.SPort2726.SetPortReceiveMode(0);
			Protocol_EC2726.DoSetTimeDate(newTime2726, newDate2726);
			base.Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.lblDate = new Label();
			this.dtpDate = new DateTimePicker();
			this.lblTime = new Label();
			this.dtpTime = new DateTimePicker();
			this.btnWrite = new Button();
			base.SuspendLayout();
			this.lblDate.Location = new Point(12, 15);
			this.lblDate.Name = "lblDate";
			this.lblDate.Size = new Size(60, 21);
			this.lblDate.TabIndex = 0;
			this.lblDate.Text = "Дата:";
			this.dtpDate.Format = DateTimePickerFormat.Short;
			this.dtpDate.Location = new Point(78, 12);
			this.dtpDate.Name = "dtpDate";
			this.dtpDate.Size = new Size(150, 20);
			this.dtpDate.TabIndex = 1;
			this.lblTime.Location = new Point(12, 45);
			this.lblTime.Name = "lblTime";
			this.lblTime.Size = new Size(60, 21);
			this.lblTime.TabIndex = 2;
			this.lblTime.Text = "Время:";
			this.dtpTime.Format = DateTimePickerFormat.Time;
			this.dtpTime.Location = new Point(78, 42);
			this.dtpTime.Name = "dtpTime";
			this.dtpTime.ShowUpDown = true;
			this.dtpTime.Size = new Size(150, 20);
			this.dtpTime.TabIndex = 3;
			this.btnWrite.BackColor = Color.Black;
			this.btnWrite.ForeColor = Color.White;
			this.btnWrite.Location = new Point(78, 76);
			this.btnWrite.Name = "btnWrite";
			this.btnWrite.Size = new Size(100, 28);
			this.btnWrite.TabIndex = 4;
			this.btnWrite.Text = "Записать";
			this.btnWrite.UseVisualStyleBackColor = false;
			this.btnWrite.Click += this.btnWrite_Click;
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = Color.DarkKhaki;
			base.ClientSize = new Size(244, 116);
			base.Controls.Add(this.btnWrite);
			base.Controls.Add(this.dtpTime);
			base.Controls.Add(this.lblTime);
			base.Controls.Add(this.dtpDate);
			base.Controls.Add(this.lblDate);
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "frmDateTime";
			this.Text = "Время/дата";
			base.ResumeLayout(false);
		}
	}
}
