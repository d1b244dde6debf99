/*
 * A small calculator window: hex bytes typed in the box are parsed, passed to CRC2726.MakeCRC, and
 * its text result is shown in a read-only box.
 */
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System;

namespace EC2726
{
	public class frmCRC : Form
	{
		private IContainer components;

		private Label lblData;

		private TextBox txtData;

		private Button btnCalc;

		private Label lblResult;

		private TextBox txtResult;

		public frmCRC()
		{
			this.InitializeComponent();
		}

		private void btnCalc_Click(object sender, EventArgs e)
		{
			// An empty box throws in MakeCRC, text that is not hex bytes in HexToByte.
			try
			{
				this.txtResult.Text = CRC2726.MakeCRC(MultiConverting.HexToByte(this.txtData.Text));
			}
			catch
			{
				this.txtResult.Text = "";
				// The old result is cleared first, so a failed input never leaves a sum that
				// belongs to earlier bytes.
				MessageBox.Show("Введите байты в шестнадцатеричном виде, например 72 75 00", "Калькулятор КС");
			}
		}

		private void frmCRC_FormClosed(object sender, FormClosedEventArgs e)
		{
			// The menu may open the calculator again.
			Global.flagOpenCrc = false;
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
		/// Pressing Enter runs the calculation, since btnCalc is set as the accept button.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblData = new Label();
			this.txtData = new TextBox();
			this.btnCalc = new Button();
			this.lblResult = new Label();
			this.txtResult = new TextBox();
			base.SuspendLayout();
			this.lblData.Location = new Point(12, 15);
			this.lblData.Name = "lblData";
			this.lblData.Size = new Size(90, 21);
			this.lblData.TabIndex = 0;
			this.lblData.Text = "Байты (hex):";
			this.txtData.Location = new Point(108, 12);
			this.txtData.Name = "txtData";
			this.txtData.Size = new Size(220, 20);
			this.txtData.TabIndex = 1;
			this.btnCalc.BackColor = Color.Black;
			this.btnCalc.ForeColor = Color.White;
			this.btnCalc.Location = new Point(108, 44);
			this.btnCalc.Name = "btnCalc";
			this.btnCalc.Size = new Size(100, 28);
			this.btnCalc.TabIndex = 2;
			this.btnCalc.Text = "Рассчитать";
			this.btnCalc.UseVisualStyleBackColor = false;
			this.btnCalc.Click += this.btnCalc_Click;
			this.lblResult.Location = new Point(12, 87);
			this.lblResult.Name = "lblResult";
			this.lblResult.Size = new Size(90, 21);
			this.lblResult.TabIndex = 3;
			this.lblResult.Text = "КС (hex):";
			this.txtResult.Location = new Point(108, 84);
			this.txtResult.Name = "txtResult";
			this.txtResult.ReadOnly = true;
			this.txtResult.Size = new Size(100, 20);
			this.txtResult.TabIndex = 4;
			base.AcceptButton = this.btnCalc;
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = Color.DarkKhaki;
			base.ClientSize = new Size(340, 118);
			base.Controls.Add(this.txtResult);
			base.Controls.Add(this.lblResult);
			base.Controls.Add(this.btnCalc);
			base.Controls.Add(this.txtData);
			base.Controls.Add(this.lblData);
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.Name = "frmCRC";
			this.ShowIcon = false;
			base.StartPosition = FormStartPosition.Manual;
			this.Text = "Калькулятор КС";
			base.FormClosed += this.frmCRC_FormClosed;
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
