/*
 * Collects a registration code in a dialog whose text box is public so the caller can read it
 * after OK, and validates codes with a static checksum that needs no dialog.
 */
namespace StreamRecord
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Asks for the registration code. Revamp reads textBox1 after OK and checks it with checkCode.
	/// </summary>
	public class RegisterDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label codeLabel;
		/// <summary>
		/// Public so the caller can read the typed code once ShowDialog returns.
		/// </summary>
		public System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;

		public RegisterDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// A code is four groups of four letters or digits joined by '-'. The last group is a
		/// checksum over the first three, in base 36.
		/// </summary>
		public static bool checkCode(string code)
		{
			string digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
			// Trimming and uppercasing first means lower-case letters and surrounding spaces still
			// match; an empty string splits into one group and is rejected.
			string[] groups = code.Trim().ToUpper().Split('-');
			if(groups.Length!=4)
				return false;

			int sum = 0;
			for(int i=0;i<3;i++)
			{
				if(groups[i].Length!=4)
					return false;
				foreach(char c in groups[i])
				{
					if(digits.IndexOf(c)<0)
						return false;
					// Each character adds its digit value plus one, so '0' still changes the sum,
					// after the running sum is multiplied by 37; the modulus is 36^4, so the sum
					// always fits four base-36 digits.
					sum = (sum*37+digits.IndexOf(c)+1)%1679616;
				}
			}

			string check = "";
			for(int i=0;i<4;i++)
			{
				// The lowest digit is taken first and prepended, so the check reads most
				// significant first and is always four characters, e.g. sum 37 gives "0011".
				check = digits[sum%36]+check;
				sum /= 36;
			}
			return groups[3]==check;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.codeLabel = new System.Windows.Forms.Label();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// codeLabel
			// 
			this.codeLabel.Location = new System.Drawing.Point(16, 16);
			this.codeLabel.Name = "codeLabel";
			this.codeLabel.Size = new System.Drawing.Size(248, 16);
			this.codeLabel.TabIndex = 0;
			this.codeLabel.Text = "Registration code:";
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(16, 36);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(248, 20);
			this.textBox1.TabIndex = 1;
			this.textBox1.Text = "";
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(104, 68);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 2;
			this.okButton.Text = "OK";
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(189, 68);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "Cancel";
			// 
			// RegisterDialog
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(280, 104);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.codeLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RegisterDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Register StreamChopper";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
