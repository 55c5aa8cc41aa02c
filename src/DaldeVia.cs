using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

namespace MineBex
{
	/// <summary>
	/// Property page shown in the Outlook options dialog.
	/// </summary>
	public class DaldeVia : System.Windows.Forms.UserControl, Outlook.PropertyPage
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button button1;

		private Outlook.PropertyPageSite ppSite;

		private System.ComponentModel.Container components = null;

		private bool isDirty = false;

		public DaldeVia()
		{
			// Visual styles are switched on before any controls are created, so the System flat
			// style buttons take on the themed look.
			Application.EnableVisualStyles();
			Application.DoEvents();

			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}


		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.button1 = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();

			//
			//  Create content for the Security Overview tab
			//
			this.groupBox1.Controls.Add(this.button1);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Location = new System.Drawing.Point(24, 32);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(216, 240);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "groupBox1";


			// 		
			//  Add a Button
			//
			this.button1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button1.Location = new System.Drawing.Point(32, 96);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(144, 40);
			this.button1.TabIndex = 0;
			this.button1.Text = "Dirrty";
			this.button1.Click += new System.EventHandler(this.button1_Click);
	
			//
			//  Page Properties
			//
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(groupBox1);
			this.Name = "DaldeVia";
			this.Size = new System.Drawing.Size(248, 280);
			this.Load += new System.EventHandler(this.DaldeVia_Load);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion Component Designer generated code



		#region PropertyPage()
		/// <summary>
		/// DispId -518 is the standard caption dispatch ID, which lets Outlook read this property
		/// as the page title.
		/// </summary>
		[DispId( -518 )]
		public string Caption
		{
			// Property page caption, used for the left pane tree
			get
			{
				return "IxleTro";
			}
		}


		public bool Dirty
		{
			// True if any part of the page is different from how it was originally
			get 
			{
				return isDirty;
			}
		}
		public void GetPageInfo(ref string HelpFile, ref int HelpContext)
		{
			// Help file and context ID, not used
		}
		/// <summary>
		/// Applies the changes; the page then reports none, so Outlook disables its Apply button.
		/// </summary>
		public void Apply()
		{
			MessageBox.Show("Hello World");
			isDirty = false;
		}
		#endregion PropertyPage()

		/// <summary>
		/// Each click flips the dirty state, so two clicks leave the page reporting no change and
		/// the Apply button goes back to disabled.
		/// </summary>
		private void button1_Click(object sender, System.EventArgs e)
		{
			if (this.isDirty)
			{
					isDirty = false;
			}
			else
			{
					isDirty = true;
			}
			// The site must be told after every change, since Outlook reads Dirty again only when
			// OnStatusChange is called; ppSite is null until Load has run.
			ppSite.OnStatusChange(); // Allow Apply button to become active
		}

		/// <summary>
		/// The page site is fetched here rather than in the constructor, because the OLE client
		/// site exists only once the control has been hosted and loaded.
		/// </summary>
		private void DaldeVia_Load(object sender, System.EventArgs e)
		{

			// This opens an internal interface so we can call OnStatusChange()

			// get the type of the Object class
			Type objType = typeof(System.Object);

			// get the assembly location
			// use regex to find and replace mscorlib for System.Windows.Forms
			String staticFile = System.Text.RegularExpressions.Regex.Replace
				(objType.Assembly.CodeBase, "mscorlib.dll", "System.Windows.Forms.dll");
           
			// use regex to strip out the file:/// prefix
			staticFile = System.Text.RegularExpressions.Regex.Replace(staticFile, "file:///", "");

			// convert the static file into the fully qualified assembly name
			staticFile = System.Reflection.AssemblyName.GetAssemblyName(staticFile).FullName;

			// get type of a private object in the Windows.Forms assembly
			Type privateObject = Type.GetType(System.Reflection.Assembly.CreateQualifiedName
				(staticFile, "System.Windows.Forms.UnsafeNativeMethods") );

			// pull out a nested type in our private object
			Type type = privateObject.GetNestedType("IOleObject");

			// bind the methodinfo for the GetClientSite method
			System.Reflection.MethodInfo methInfo;
			// GetClientSite is invoked on this control through the nested IOleObject interface
			// type, so the call works only while Outlook hosts the page as an OLE object.
			methInfo = type.GetMethod("GetClientSite");

			// call it
			object result = methInfo.Invoke(this, null);


			// the result is the ole propertypage site... set the result to 
			// our Outlook propertypage site. Now we can use OnStatusChange().
			this.ppSite = (Outlook.PropertyPageSite) result;

		}
	}
}
