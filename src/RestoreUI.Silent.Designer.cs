using System;
using System.Windows.Forms;

namespace Delete.UIControls
{
	partial class RestoreUI : System.Windows.Forms.UserControl
	{
        private void InitializeControls()
        {
            this.ftp1 = new Dart.PowerTCP.Ftp.Ftp();
            this.tmrRestore = new System.Windows.Forms.Timer();

            // 
            // ftp1
            // 
            this.ftp1.ClientDataPort = "";
            this.ftp1.Connection.DoEvents = false;
            this.ftp1.Editor = this.ftp1;
            this.ftp1.Password = "";
            this.ftp1.Server = "";
            this.ftp1.Username = "";
            // 
            // tmrRestore
            // 
            this.tmrRestore.Tick += new System.EventHandler(this.tmrRestore_Tick);
        }

    } //end of root class
} //end of root namespace
