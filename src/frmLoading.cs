using System.Drawing;
using System.Windows.Forms;

namespace Delete.UIControls
{
	/// <summary>
	/// The modal "loading" box shown while a search runs; SearchFinished hides it.
	/// </summary>
	public class frmLoading : Form
	{
		public frmLoading()
		{
			Label lblLoading = new Label();
			lblLoading.Text = "Searching, please wait...";
			lblLoading.TextAlign = ContentAlignment.MiddleCenter;
			lblLoading.Dock = DockStyle.Fill;
			this.Controls.Add(lblLoading);
			this.Text = "Loading";
			this.ClientSize = new Size(260, 70);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.ControlBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
		}
	}
}
