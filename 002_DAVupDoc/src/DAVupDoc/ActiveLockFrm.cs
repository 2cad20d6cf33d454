/*
 * Shows a fixed dialog built around the axActiveLock1 ActiveX control. On load it copies the
 * control's SoftwareCode into a read-only box and reports 15 minus UsedDays as the days left.
 * Register assigns the typed key to LiberationKey and closes the form only if RegisteredUser then
 * reads true. Evaluate also closes the form, and both Evaluate and closing the window end the
 * application once that count is zero or below.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DAVupDoc
{
	public class ActiveLockFrm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.TextBox txtTime;
		private System.Windows.Forms.TextBox txtRemaining;
        public System.Windows.Forms.TextBox txtCode;
        public System.Windows.Forms.TextBox txtKey;
		public Axactivelock1884.AxActiveLock axActiveLock1;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Set just before Application.Exit in ActiveLockFrm_Closing and never cleared, so a later
		/// Closing on the same form skips the exit call.
		/// </summary>
		private bool bExiting = false;

		public ActiveLockFrm()
		{
			InitializeComponent();
		}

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActiveLockFrm));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtCode = new System.Windows.Forms.TextBox();
            this.txtKey = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.txtTime = new System.Windows.Forms.TextBox();
            this.txtRemaining = new System.Windows.Forms.TextBox();
            this.axActiveLock1 = new Axactivelock1884.AxActiveLock();
            ((System.ComponentModel.ISupportInitialize)(this.axActiveLock1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 120);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 23);
            this.label1.TabIndex = 0;
            this.label1.Text = "Software code:";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(12, 164);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(100, 23);
            this.label2.TabIndex = 1;
            this.label2.Text = "Liberation Key:";
            // 
            // txtCode
            // 
            this.txtCode.Location = new System.Drawing.Point(112, 120);
            this.txtCode.Name = "txtCode";
            this.txtCode.ReadOnly = true;
            this.txtCode.Size = new System.Drawing.Size(168, 20);
            this.txtCode.TabIndex = 1;
            // 
            // txtKey
            // 
            this.txtKey.Location = new System.Drawing.Point(112, 164);
            this.txtKey.Name = "txtKey";
            this.txtKey.Size = new System.Drawing.Size(168, 20);
            this.txtKey.TabIndex = 2;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(68, 196);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 3;
            this.button1.Text = "Register";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(164, 196);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 4;
            this.button2.Text = "Evaluate";
            this.button2.Click += new System.EventHandler(this.button2_Click);
            this.button2.Validating += new System.ComponentModel.CancelEventHandler(this.button2_Validating);
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.SystemColors.Control;
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox1.Location = new System.Drawing.Point(16, 12);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(260, 36);
            this.textBox1.TabIndex = 7;
            this.textBox1.Text = "Register your copy of DAVupDoc using the Liberation Key provided by the Contoso" +
                ", Inc.";
            // 
            // txtTime
            // 
            this.txtTime.BackColor = System.Drawing.SystemColors.Control;
            this.txtTime.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtTime.Location = new System.Drawing.Point(16, 52);
            this.txtTime.Multiline = true;
            this.txtTime.Name = "txtTime";
            this.txtTime.Size = new System.Drawing.Size(260, 16);
            this.txtTime.TabIndex = 8;
            this.txtTime.Text = "DAVupDoc will run in evaluation mode for  days.";
            // 
            // txtRemaining
            // 
            this.txtRemaining.BackColor = System.Drawing.SystemColors.Control;
            this.txtRemaining.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtRemaining.Location = new System.Drawing.Point(16, 72);
            this.txtRemaining.Multiline = true;
            this.txtRemaining.Name = "txtRemaining";
            this.txtRemaining.Size = new System.Drawing.Size(260, 32);
            this.txtRemaining.TabIndex = 10;
            // 
            // axActiveLock1
            // 
            this.axActiveLock1.Enabled = true;
            this.axActiveLock1.Location = new System.Drawing.Point(20, 192);
            this.axActiveLock1.Name = "axActiveLock1";
            this.axActiveLock1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axActiveLock1.OcxState")));
            this.axActiveLock1.Size = new System.Drawing.Size(32, 31);
            this.axActiveLock1.TabIndex = 11;
            // 
            // ActiveLockFrm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(292, 231);
            this.Controls.Add(this.axActiveLock1);
            this.Controls.Add(this.txtRemaining);
            this.Controls.Add(this.txtTime);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.txtKey);
            this.Controls.Add(this.txtCode);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ActiveLockFrm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Register DAVupDoc - Contoso, Inc.";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.ActiveLockFrm_Closing);
            this.Load += new System.EventHandler(this.ActiveLockFrm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.axActiveLock1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

		

		private void ActiveLockFrm_Load(object sender, System.EventArgs e)
		{
			txtCode.Text = axActiveLock1.SoftwareCode;
			// Example: UsedDays 12 gives 3 days left; 15 or more gives zero or a negative count,
			// which this text shows as it is.
			int iRemaining = 15 - axActiveLock1.UsedDays;
			txtRemaining.Text = "Your " + "evaluation period has " + iRemaining.ToString() + " days left! Please register."; 
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			txtCode.Text = axActiveLock1.SoftwareCode;
			int iRemaining = 15 - axActiveLock1.UsedDays;
			if (iRemaining <= 0)
			{
				MessageBox.Show(null, "Your evaluation period has ended. Please register.", "DAVupDoc", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				// Application.Exit returns to this method, so the Dispose below still runs after
				// it.
				Application.Exit();
			}
			Dispose();			
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			if(txtKey.Text.Equals(""))
			{
				MessageBox.Show(null, "Liberation Key cannot be empty string!","DAVupDoc - Contoso",MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			axActiveLock1.LiberationKey = txtKey.Text;
			// RegisteredUser is read only after the key has been assigned; a wrong key leaves the
			// form open for another try.
			if(!axActiveLock1.RegisteredUser)
			{
				MessageBox.Show(null, "Invalid liberation key entered!","DAVupDoc - Contoso",MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
				else
				{
					MessageBox.Show(null, "Thank you for registering!", "DAVupDoc - Contoso", MessageBoxButtons.OK, MessageBoxIcon.Information);
					Dispose();
				}
		}

		private void button2_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{

		}

		private void ActiveLockFrm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			txtCode.Text = axActiveLock1.SoftwareCode;
			int iRemaining = 15 - axActiveLock1.UsedDays;
			// Application.Exit closes this form, which raises Closing again: exit only once.
			if (iRemaining <= 0 && !bExiting)
			{
				bExiting = true;
				Application.Exit();
			}
		}
	}
}
