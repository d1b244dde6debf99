/*
 * Dialog that picks the serial port name: it starts from Global.PortName and, on OK, writes the
 * box's text back there.
 */
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;
using System;

namespace EC2726
{
	public class frmSerialPortOptions : Form
	{
		private IContainer components;

		private Label lblPortName;

		private ComboBox cmbPortName;

		private Button btnOK;

		public frmSerialPortOptions()
		{
			this.InitializeComponent();
			// The list holds the ports the system knows; a port that is not listed can be typed.
			this.cmbPortName.Items.AddRange(SerialPort.GetPortNames());
			this.cmbPortName.Text = Global.PortName;
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// Whatever is in the box is stored, even empty or unlisted text; closing the window
			// another way leaves Global.PortName unchanged and the result not OK.
			Global.PortName = this.cmbPortName.Text;
			base.DialogResult = DialogResult.OK;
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
			this.lblPortName = new Label();
			this.cmbPortName = new ComboBox();
			this.btnOK = new Button();
			base.SuspendLayout();
			this.lblPortName.Location = new Point(12, 15);
			this.lblPortName.Name = "lblPortName";
			this.lblPortName.Size = new Size(80, 21);
			this.lblPortName.TabIndex = 0;
			this.lblPortName.Text = "COM-порт:";
			this.cmbPortName.DropDownStyle = ComboBoxStyle.DropDown;
			this.cmbPortName.Location = new Point(98, 12);
			this.cmbPortName.Name = "cmbPortName";
			this.cmbPortName.Size = new Size(174, 21);
			this.cmbPortName.TabIndex = 1;
			this.btnOK.BackColor = Color.Black;
			this.btnOK.ForeColor = Color.White;
			this.btnOK.Location = new Point(98, 48);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new Size(90, 28);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "ОК";
			this.btnOK.UseVisualStyleBackColor = false;
			this.btnOK.Click += this.btnOK_Click;
			base.AcceptButton = this.btnOK;
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = Color.DarkKhaki;
			base.ClientSize = new Size(284, 88);
			base.Controls.Add(this.btnOK);
			base.Controls.Add(this.cmbPortName);
			base.Controls.Add(this.lblPortName);
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "frmSerialPortOptions";
			this.ShowIcon = false;
			base.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Связь";
			base.ResumeLayout(false);
		}
	}
}
