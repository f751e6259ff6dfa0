/*
 * Takes the ID typed into the dialog, trims it and has LicenseServer.Confirm check it; only an
 * accepted ID is written to the current user's registry, after which the dialog closes with
 * DialogResult.OK. ValidLicense reads the stored value back and asks the server again on every
 * call, so a stored ID counts only while the server still confirms it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using Norralio.Licensing;

namespace PowerSpeech
{
	/// <summary>
	/// Asks for the licence ID and has the vendor's licence server confirm it. A confirmed ID is
	/// kept under HKEY_CURRENT_USER\Software\Norralio\PowerSpeech.
	/// </summary>
	public class frmLicense : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox tbLicenseID;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Relative to HKEY_CURRENT_USER: ValidLicense opens it read-only and gives false when it
		/// is absent, while btnOK_Click creates it if needed before setting the value named by
		/// reg_name.
		/// </summary>
		private string reg_key = "Software\\Norralio\\PowerSpeech";
		private string reg_name = "LicenseID";

		public frmLicense()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.tbLicenseID = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(320, 20);
			this.label1.TabIndex = 0;
			this.label1.Text = "Please enter your Power Speech license ID:";
			// 
			// tbLicenseID
			// 
			this.tbLicenseID.Location = new System.Drawing.Point(16, 40);
			this.tbLicenseID.Name = "tbLicenseID";
			this.tbLicenseID.Size = new System.Drawing.Size(320, 20);
			this.tbLicenseID.TabIndex = 1;
			this.tbLicenseID.Text = "";
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(176, 72);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(261, 72);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			// 
			// frmLicense
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(352, 109);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.tbLicenseID);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmLicense";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Power Speech License";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// True only when a stored licence ID is confirmed by the licence server.
		/// </summary>
		public bool ValidLicense()
		{
			RegistryKey key = Registry.CurrentUser.OpenSubKey(reg_key);
			if (key == null) return false;
			string license_id = (string)key.GetValue(reg_name);
			key.Close();
			return license_id != null && LicenseServer.Confirm(license_id);
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			string license_id = tbLicenseID.Text.Trim();
			// A refused ID is reported and nothing is written, so the dialog stays open for
			// another try.
			if (!LicenseServer.Confirm(license_id))
			{
				MessageBox.Show("The license ID " + license_id + " is not valid.", "Power Speech License");
				return;
			}
			RegistryKey key = Registry.CurrentUser.CreateSubKey(reg_key);
			key.SetValue(reg_name, license_id);
			key.Close();
			this.DialogResult = DialogResult.OK;
			Close();
		}
	}
}
