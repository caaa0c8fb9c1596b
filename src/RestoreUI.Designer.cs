namespace Delete.UIControls
{
    partial class RestoreUI
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && (components != null))
                {
                    components.Dispose();
                }
                base.Dispose(disposing);
            }
            catch (System.Exception)
            {

            }
        }

        #region Component Designer generated code

        private System.Windows.Forms.SplitContainer HorzsplitContainer;
        private System.Windows.Forms.SplitContainer VersplitContainer;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel lblStatus;
        private System.Windows.Forms.TableLayoutPanel tableLayoutLeft;
        private System.Windows.Forms.ImageList imlList;
        private System.Windows.Forms.TableLayoutPanel tableLayoutRight;
        private System.Windows.Forms.TableLayoutPanel tableLayoutRightBottom;
        private System.Windows.Forms.Label lblDFilesSelected;
        private System.Windows.Forms.Label lblFilesSelected;
        private System.Windows.Forms.Label lblDBytesSelected;
        private System.Windows.Forms.TreeView tvwSelection;
        private System.Windows.Forms.TableLayoutPanel tableLayoutLeftBottom;
        private System.Windows.Forms.Label lblSearch;
        private System.Windows.Forms.Label lblbackupset;
        private System.Windows.Forms.Label lblDate;
        private System.Windows.Forms.Label lblDtFrom;
        private System.Windows.Forms.Label lblDtTo;
        private System.Windows.Forms.TextBox txtSearchString;
        private System.Windows.Forms.ComboBox cmbBackupset;
        private System.Windows.Forms.ComboBox cmbDate;
        private System.Windows.Forms.DateTimePicker dtpFrom;
        private System.Windows.Forms.DateTimePicker dtpTo;
        private System.Windows.Forms.Timer tmrRestore;
        private System.Windows.Forms.ToolStripStatusLabel lblRedirect;
        private System.Windows.Forms.FolderBrowserDialog fldrRestore;
        private System.Windows.Forms.ToolStripStatusLabel lblRedirectAction;
        private System.Windows.Forms.Button btnRestore;
        private System.Windows.Forms.Label lblDBytesSelected2;
        private System.Windows.Forms.TabControl tabProgress;
        private System.Windows.Forms.TabPage tabFileProgress;
        private System.Windows.Forms.TabPage tabRestoreProgress;
        private System.Windows.Forms.TabPage tabErrorProgress;
        private GlacialComponents.Controls.GlacialList ProgressGLList;
        private System.Windows.Forms.CheckBox chkLatest;
        private GlacialComponents.Controls.GlacialList RProgressGLList;
        private GlacialComponents.Controls.GlacialList EProgressGLList;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Label lblBytesSelected;
        private System.Windows.Forms.Button btnList;
        private System.Windows.Forms.Label lblBytesSelected2;
        private System.Windows.Forms.Button btnSearch;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnChange;
        private System.Windows.Forms.Label txtRedirectLocation;
        private System.Windows.Forms.Label label2;
        private Dart.PowerTCP.Ftp.Ftp ftp1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label lblParentNode;
        private System.Windows.Forms.Label lblCurrentSet;
        private System.Windows.Forms.Button btnApply;
        private System.Windows.Forms.ComboBox cmbBackupLocation;
        private System.Windows.Forms.Label lblBackupLocation;
        private System.Data.OleDb.OleDbConnection oleDB;
        private System.Data.SqlClient.SqlConnection sqlConn;

        #endregion
    }
}
