/*
 * Shows a borderless, taskbar-less title window that a 50 ms timer fades from transparent to
 * opaque and then holds before closing it. The caller sees only DialogResult.OK when it ends.
 */
namespace StreamRecord
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Start-up splash of a registered copy. It fades in and closes itself with DialogResult.OK.
	/// </summary>
	public class Splash : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label titleLabel;
		private System.Windows.Forms.Timer fadeTimer;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Ticks counted after the form is fully opaque; 20 ticks at 50 ms is about one second.
		/// </summary>
		private int shownTicks = 0;

		public Splash()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The container owns the fade timer, so disposing it also disposes the timer.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.titleLabel = new System.Windows.Forms.Label();
			this.fadeTimer = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// titleLabel
			// 
			this.titleLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.titleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.titleLabel.Name = "titleLabel";
			this.titleLabel.TabIndex = 0;
			this.titleLabel.Text = "StreamChopper";
			this.titleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// fadeTimer
			// 
			this.fadeTimer.Enabled = true;
			this.fadeTimer.Interval = 50;
			this.fadeTimer.Tick += new System.EventHandler(this.fadeTimer_Tick);
			// 
			// Splash
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(320, 120);
			this.Controls.Add(this.titleLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "Splash";
			this.Opacity = 0;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "StreamChopper";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Fades in over a second, then stays for a second more.
		/// </summary>
		private void fadeTimer_Tick(object sender, System.EventArgs e)
		{
			if(this.Opacity<1)
			{
				// Raising opacity by 0.05 per 50 ms tick takes 20 ticks, about one second, from 0
				// to fully opaque.
				this.Opacity += 0.05;
			}
			else if(++this.shownTicks>=20)
			{
				this.fadeTimer.Stop();
				// Setting DialogResult ends the modal ShowDialog, so the splash closes without any
				// button.
				this.DialogResult = DialogResult.OK;
			}
		}
	}
}
