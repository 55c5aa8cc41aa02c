/*
 * Asks the user whether to start shredding and shows either a count-based text or a
 * caller-supplied text above a fixed question. The answer comes back through the form's
 * DialogResult: OK for Yes, Cancel for No or Escape.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace MineBex
{
	/// <summary>
	/// Summary description for SITDoShredDialog.
	/// </summary>
	public class SITDoShredDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox picQuestion;
		private System.Windows.Forms.PictureBox picTop;
		private System.Windows.Forms.Label lblMain;
		private System.Windows.Forms.Label lblQuestion;
		private System.Windows.Forms.PictureBox picLine;
		private System.Windows.Forms.Button btnYes;
		private System.Windows.Forms.Button btnNo;
		/// <summary>
		/// Number shown in the default text; -1 leaves the number out.
		/// </summary>
		private int iEmails = 0;
		/// <summary>
		/// Caller text that replaces the default explanation; the empty string selects the default.
		/// </summary>
		private string message = "";

		private System.ComponentModel.Container components = null;

		public SITDoShredDialog(int iEmails)
		{
			this.iEmails = iEmails;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		public SITDoShredDialog(string message)
		{
			this.message = message;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Release the resources used by the current instance of the SITDoShredDialog class.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SITDoShredDialog));
			this.btnYes = new System.Windows.Forms.Button();
			this.btnNo = new System.Windows.Forms.Button();
			this.picQuestion = new System.Windows.Forms.PictureBox();
			this.picTop = new System.Windows.Forms.PictureBox();
			this.lblMain = new System.Windows.Forms.Label();
			this.lblQuestion = new System.Windows.Forms.Label();
			this.picLine = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// btnYes
			// 
			this.btnYes.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnYes.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnYes.Location = new System.Drawing.Point(140, 196);
			this.btnYes.Name = "btnYes";
			this.btnYes.TabIndex = 0;
			this.btnYes.Text = "Yes";
			this.btnYes.Click += new System.EventHandler(this.btnYes_Click);
			// 
			// btnNo
			// 
			this.btnNo.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnNo.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnNo.Location = new System.Drawing.Point(224, 196);
			this.btnNo.Name = "btnNo";
			this.btnNo.TabIndex = 1;
			this.btnNo.Text = "No";
			// 
			// picQuestion
			// 
			this.picQuestion.Image = ((System.Drawing.Image)(resources.GetObject("picQuestion.Image")));
			this.picQuestion.Location = new System.Drawing.Point(24, 52);
			this.picQuestion.Name = "picQuestion";
			this.picQuestion.Size = new System.Drawing.Size(32, 32);
			this.picQuestion.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.picQuestion.TabIndex = 3;
			this.picQuestion.TabStop = false;
			// 
			// picTop
			// 
			this.picTop.Image = ((System.Drawing.Image)(resources.GetObject("picTop.Image")));
			this.picTop.Location = new System.Drawing.Point(0, 0);
			this.picTop.Name = "picTop";
			this.picTop.Size = new System.Drawing.Size(447, 32);
			this.picTop.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.picTop.TabIndex = 4;
			this.picTop.TabStop = false;
			// 
			// lblMain
			// 
			this.lblMain.Location = new System.Drawing.Point(64, 52);
			this.lblMain.Name = "lblMain";
			this.lblMain.Size = new System.Drawing.Size(374, 76);
			this.lblMain.TabIndex = 5;
			this.lblMain.Text = "There are e-mails in the IxleTro Shredder folder. For your privacy, these and all " +
				"other deleted e-mails left behind will permanently be shredded. This operation m" +
				"ay take several minutes.";
			// 
			// lblQuestion
			// 
			this.lblQuestion.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblQuestion.Location = new System.Drawing.Point(64, 130);
			this.lblQuestion.Name = "lblQuestion";
			this.lblQuestion.Size = new System.Drawing.Size(340, 34);
			this.lblQuestion.TabIndex = 6;
			this.lblQuestion.Text = "Do you want to start the shredding procedure now?";
			// 
			// picLine
			// 
			this.picLine.Image = ((System.Drawing.Image)(resources.GetObject("picLine.Image")));
			this.picLine.Location = new System.Drawing.Point(20, 184);
			this.picLine.Name = "picLine";
			this.picLine.Size = new System.Drawing.Size(403, 2);
			this.picLine.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.picLine.TabIndex = 7;
			this.picLine.TabStop = false;
			// 
			// SITDoShredDialog
			// 
			this.AcceptButton = this.btnYes;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(246)), ((System.Byte)(247)), ((System.Byte)(250)));
			this.CancelButton = this.btnNo;
			this.ClientSize = new System.Drawing.Size(447, 234);
			this.ControlBox = false;
			this.Controls.Add(this.picLine);
			this.Controls.Add(this.lblQuestion);
			this.Controls.Add(this.lblMain);
			this.Controls.Add(this.picTop);
			this.Controls.Add(this.picQuestion);
			this.Controls.Add(this.btnNo);
			this.Controls.Add(this.btnYes);
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(455, 268);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(455, 268);
			this.Name = "SITDoShredDialog";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "IxleTro E-mail Shredder";
			this.Load += new System.EventHandler(this.SITDoShredDialog_Load);
			this.ResumeLayout(false);

		}
		#endregion
  
		/// <summary>
		/// The designer gives btnYes DialogResult.Cancel, which the button applies before raising
		/// Click; this handler then overrides it with OK, so Yes closes the dialog with OK.
		/// </summary>
		private void btnYes_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Replaces the designer's placeholder text once, at load. Example: iEmails 3 gives "There
		/// are 3 e-mails in the ..."; -1 gives "There are e-mails in the ...".
		/// </summary>
		private void SITDoShredDialog_Load(object sender, System.EventArgs e)
		{
			if(message.Equals(""))
			{
				string text = "There are ";
				if(iEmails!=-1)
				{
					text +=iEmails.ToString()+" ";
				}
				text +="e-mails in the IxleTro Shredder folder. You can permanently erase these e-mails and all other deleted history in your Outlook file. This operation may take several minutes to complete depending on the size of your files.";
				lblMain.Text = text;
			}
			else
			{
				lblMain.Text = message;
			}
		}
	}
}
