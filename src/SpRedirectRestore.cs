using System;
using System.Windows.Forms;

namespace Delete.UIControls
{
	/// <summary>
	/// Asks for the new SharePoint server (site and SQL instance with its login) when its contents
	/// are not to go back to the original location. OK stores them in Manager for the new-server
	/// restore; Cancel sets bCancalled.
	/// </summary>
	public class SpRedirectRestore : Form
	{
		public bool bCancalled = true;
		private TextBox txtSite = new TextBox();
		private TextBox txtInstance = new TextBox();
		private TextBox txtUser = new TextBox();
		private TextBox txtPass = new TextBox();

		public SpRedirectRestore()
		{
			string[] sLabels = { "Site URL:", "SQL Instance:", "SQL User:", "SQL Password:" };
			TextBox[] tBoxes = { txtSite, txtInstance, txtUser, txtPass };
			for (int i = 0; i < tBoxes.Length; i++)
			{
				Label lbl = new Label();
				lbl.Text = sLabels[i];
				lbl.SetBounds(10, 12 + i * 30, 90, 20);
				tBoxes[i].SetBounds(105, 10 + i * 30, 220, 20);
				this.Controls.Add(lbl);
				this.Controls.Add(tBoxes[i]);
			}
			txtPass.UseSystemPasswordChar = true;
			Button btnOK = new Button();
			Button btnCancel = new Button();
			btnOK.SetBounds(165, 135, 75, 25);
			btnCancel.SetBounds(250, 135, 75, 25);
			btnOK.Text = "OK";
			btnCancel.Text = "Cancel";
			btnOK.DialogResult = DialogResult.OK;
			btnCancel.DialogResult = DialogResult.Cancel;
			btnOK.Click += new EventHandler(btnOK_Click);
			this.Controls.Add(btnOK);
			this.Controls.Add(btnCancel);
			this.AcceptButton = btnOK;
			this.CancelButton = btnCancel;
			this.Text = "SharePoint Restore - New Server";
			this.ClientSize = new System.Drawing.Size(335, 170);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.StartPosition = FormStartPosition.CenterScreen;
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			Manager.SPRestoreSite = txtSite.Text;
			Manager.SPSQLInstance = txtInstance.Text;
			Manager.SPSQLUsername = txtUser.Text;
			Manager.SPSQLPassword = txtPass.Text;
			Manager.SPNewRestore = true;
			bCancalled = false;
		}
	}
}
