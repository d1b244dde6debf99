/*
 * Terminal window: a typed hex frame is checked, then written as text to Global.SPort2726, while
 * the public log box is filled from outside this class.
 */
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System;

namespace EC2726
{
	public class frmTerminal : Form
	{
		private IContainer components;

		public RichTextBox outText;

		private TextBox inText;

		private Button btnSend;

		public frmTerminal()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Sends the typed hex frame as the menu items send theirs, so MyComPort shows it in outText.
		/// </summary>
		private void btnSend_Click(object sender, EventArgs e)
		{
			try
			{
				// Parsing only checks the text and the bytes are dropped; an odd length such as
				// 5A0 fails, while an empty box passes.
				MultiConverting.HexToByte(this.inText.Text);
			}
			catch
			{
				MessageBox.Show("Кадр вводится шестнадцатеричными байтами, например 5A015B", "Терминал");
				return;
			}
			if (Global.SPort2726 != null)
			{
				Global.SPort2726.SetPortReceiveMode(1);
				Global.SPort2726.WriteToPort(this.inText.Text);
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

		private void InitializeComponent()
		{
			this.outText = new RichTextBox();
			this.inText = new TextBox();
			this.btnSend = new Button();
			base.SuspendLayout();
			this.outText.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.outText.BackColor = Color.LightGray;
			this.outText.BorderStyle = BorderStyle.FixedSingle;
			this.outText.Font = new Font("Courier New", 9f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.outText.Location = new Point(12, 12);
			this.outText.Name = "outText";
			this.outText.ReadOnly = true;
			this.outText.Size = new Size(476, 300);
			this.outText.TabIndex = 0;
			this.outText.Text = "";
			this.inText.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.inText.Font = new Font("Courier New", 9f, FontStyle.Regular, GraphicsUnit.Point, 204);
			this.inText.Location = new Point(12, 324);
			this.inText.Name = "inText";
			this.inText.Size = new Size(370, 21);
			this.inText.TabIndex = 1;
			this.btnSend.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.btnSend.BackColor = Color.Black;
			this.btnSend.ForeColor = Color.White;
			this.btnSend.Location = new Point(388, 320);
			this.btnSend.Name = "btnSend";
			this.btnSend.Size = new Size(100, 28);
			this.btnSend.TabIndex = 2;
			this.btnSend.Text = "Отправить";
			this.btnSend.UseVisualStyleBackColor = false;
			this.btnSend.Click += this.btnSend_Click;
			base.AcceptButton = this.btnSend;
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = Color.DarkKhaki;
			base.ClientSize = new Size(500, 360);
			base.Controls.Add(this.btnSend);
			base.Controls.Add(this.inText);
			base.Controls.Add(this.outText);
			base.Name = "frmTerminal";
			this.ShowIcon = false;
			base.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Терминал";
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
