/*
 * Tells an unregistered user the recording limits and lets them choose: Enter picks Continue, and
 * the caller reads OK to go on or Abort to quit.
 */
namespace StreamRecord
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Start-up dialog of an unregistered copy: Continue gives DialogResult.OK, Quit gives
	/// DialogResult.Abort.
	/// </summary>
	public class SplashNoReg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.Button continueButton;
		private System.Windows.Forms.Button quitButton;

		public SplashNoReg()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.messageLabel = new System.Windows.Forms.Label();
			this.continueButton = new System.Windows.Forms.Button();
			this.quitButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// messageLabel
			// 
			this.messageLabel.Location = new System.Drawing.Point(16, 16);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new System.Drawing.Size(328, 64);
			this.messageLabel.TabIndex = 0;
			this.messageLabel.Text = "This copy of StreamChopper is unregistered. It records at most 2 stations, and each recording stops after 3 songs. Use Help > Register... to enter your code.";
			// 
			// continueButton
			// 
			this.continueButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.continueButton.Location = new System.Drawing.Point(168, 88);
			this.continueButton.Name = "continueButton";
			this.continueButton.Size = new System.Drawing.Size(80, 23);
			this.continueButton.TabIndex = 1;
			this.continueButton.Text = "Continue";
			// 
			// quitButton
			// 
			this.quitButton.DialogResult = System.Windows.Forms.DialogResult.Abort;
			this.quitButton.Location = new System.Drawing.Point(264, 88);
			this.quitButton.Name = "quitButton";
			this.quitButton.Size = new System.Drawing.Size(80, 23);
			this.quitButton.TabIndex = 2;
			this.quitButton.Text = "Quit";
			// 
			// SplashNoReg
			// 
			this.AcceptButton = this.continueButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(360, 124);
			this.Controls.Add(this.quitButton);
			this.Controls.Add(this.continueButton);
			this.Controls.Add(this.messageLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SplashNoReg";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Unregistered";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
