/*
 * Builds a fixed-size prompt in code from a label, one text box, and OK and Cancel buttons. Enter
 * and Escape are mapped to the two buttons.
 */
using System;
using System.Windows.Forms;

namespace Delete.UIControls
{
	/// <summary>
	/// A prompt with one text box, for Manager.InputBox. InputResponse holds the text when OK
	/// closes it, and the default value otherwise.
	/// </summary>
	public class InputBoxDialog : Form
	{
		private Label lblPrompt = new Label();
		private TextBox txtInput = new TextBox();
		private string sResponse;

		public InputBoxDialog()
		{
			Button btnOK = new Button();
			Button btnCancel = new Button();
			lblPrompt.SetBounds(10, 10, 300, 40);
			txtInput.SetBounds(10, 55, 300, 20);
			btnOK.SetBounds(150, 85, 75, 25);
			btnCancel.SetBounds(235, 85, 75, 25);
			btnOK.Text = "OK";
			btnCancel.Text = "Cancel";
			// Because DialogResult is set on the buttons, the form closes with that result when it
			// is shown with ShowDialog, with no close call in code.
			btnOK.DialogResult = DialogResult.OK;
			btnCancel.DialogResult = DialogResult.Cancel;
			btnOK.Click += new EventHandler(btnOK_Click);
			this.Controls.AddRange(new Control[] { lblPrompt, txtInput, btnOK, btnCancel });
			this.AcceptButton = btnOK;
			this.CancelButton = btnCancel;
			this.ClientSize = new System.Drawing.Size(320, 120);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.StartPosition = FormStartPosition.CenterScreen;
		}

		public string FormPrompt
		{
			get { return lblPrompt.Text; }
			set { lblPrompt.Text = value; }
		}

		public string FormCaption
		{
			get { return this.Text; }
			set { this.Text = value; }
		}

		public string DefaultValue
		{
			get { return txtInput.Text; }
			// The value is also copied into sResponse. If DefaultValue is never set, a cancelled
			// prompt returns null.
			set { txtInput.Text = value; sResponse = value; }
		}

		public string InputResponse
		{
			get { return sResponse; }
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// Enter reaches this handler too, because btnOK is the AcceptButton, so pressing Enter
			// also captures the typed text.
			sResponse = txtInput.Text;
		}
	}
}
