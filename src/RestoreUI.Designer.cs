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

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.HorzsplitContainer = new System.Windows.Forms.SplitContainer();
            this.VersplitContainer = new System.Windows.Forms.SplitContainer();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.lblStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblRedirect = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblRedirectAction = new System.Windows.Forms.ToolStripStatusLabel();
            this.tableLayoutLeft = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutLeftBottom = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutRight = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutRightBottom = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.imlList = new System.Windows.Forms.ImageList(this.components);
            this.tvwSelection = new System.Windows.Forms.TreeView();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lblSearch = new System.Windows.Forms.Label();
            this.lblbackupset = new System.Windows.Forms.Label();
            this.lblBackupLocation = new System.Windows.Forms.Label();
            this.lblDate = new System.Windows.Forms.Label();
            this.lblDtFrom = new System.Windows.Forms.Label();
            this.lblDtTo = new System.Windows.Forms.Label();
            this.lblCurrentSet = new System.Windows.Forms.Label();
            this.lblParentNode = new System.Windows.Forms.Label();
            this.lblDFilesSelected = new System.Windows.Forms.Label();
            this.lblFilesSelected = new System.Windows.Forms.Label();
            this.lblDBytesSelected = new System.Windows.Forms.Label();
            this.lblBytesSelected = new System.Windows.Forms.Label();
            this.lblDBytesSelected2 = new System.Windows.Forms.Label();
            this.lblBytesSelected2 = new System.Windows.Forms.Label();
            this.txtRedirectLocation = new System.Windows.Forms.Label();
            this.txtSearchString = new System.Windows.Forms.TextBox();
            this.cmbBackupset = new System.Windows.Forms.ComboBox();
            this.cmbBackupLocation = new System.Windows.Forms.ComboBox();
            this.cmbDate = new System.Windows.Forms.ComboBox();
            this.dtpFrom = new System.Windows.Forms.DateTimePicker();
            this.dtpTo = new System.Windows.Forms.DateTimePicker();
            this.chkLatest = new System.Windows.Forms.CheckBox();
            this.btnSearch = new System.Windows.Forms.Button();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnList = new System.Windows.Forms.Button();
            this.btnChange = new System.Windows.Forms.Button();
            this.btnApply = new System.Windows.Forms.Button();
            this.btnRestore = new System.Windows.Forms.Button();
            this.tabProgress = new System.Windows.Forms.TabControl();
            this.tabFileProgress = new System.Windows.Forms.TabPage();
            this.tabRestoreProgress = new System.Windows.Forms.TabPage();
            this.tabErrorProgress = new System.Windows.Forms.TabPage();
            this.ProgressGLList = new GlacialComponents.Controls.GlacialList();
            this.RProgressGLList = new GlacialComponents.Controls.GlacialList();
            this.EProgressGLList = new GlacialComponents.Controls.GlacialList();
            this.tmrRestore = new System.Windows.Forms.Timer(this.components);
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.fldrRestore = new System.Windows.Forms.FolderBrowserDialog();
            this.ftp1 = new Dart.PowerTCP.Ftp.Ftp();
            this.oleDB = new System.Data.OleDb.OleDbConnection();
            this.sqlConn = new System.Data.SqlClient.SqlConnection();
            this.HorzsplitContainer.Panel1.SuspendLayout();
            this.HorzsplitContainer.Panel2.SuspendLayout();
            this.HorzsplitContainer.SuspendLayout();
            this.VersplitContainer.Panel1.SuspendLayout();
            this.VersplitContainer.Panel2.SuspendLayout();
            this.VersplitContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // HorzsplitContainer
            // 
            this.HorzsplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.HorzsplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.HorzsplitContainer.Panel1.Controls.Add(this.VersplitContainer);
            this.HorzsplitContainer.Panel2.Controls.Add(this.tabProgress);
            this.HorzsplitContainer.Size = new System.Drawing.Size(760, 520);
            this.HorzsplitContainer.SplitterDistance = 360;
            // 
            // VersplitContainer
            // 
            this.VersplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.VersplitContainer.Size = new System.Drawing.Size(760, 360);
            this.VersplitContainer.Panel1.Controls.Add(this.tableLayoutLeft);
            this.VersplitContainer.Panel2.Controls.Add(this.tableLayoutRight);
            this.VersplitContainer.SplitterDistance = 300;
            this.VersplitContainer.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.VersplitContainer_SplitterMoved);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.lblStatus, this.lblRedirect, this.lblRedirectAction });
            this.lblStatus.Spring = true;
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblRedirect.Click += new System.EventHandler(this.lblRedirect_Click);
            this.lblRedirectAction.IsLink = true;
            this.lblRedirectAction.Click += new System.EventHandler(this.lblRedirectAction_Click);
            // 
            // tableLayoutLeft
            // 
            this.tableLayoutLeft.ColumnCount = 1;
            this.tableLayoutLeft.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutLeft.Controls.Add(this.label2, 0, 0);
            this.tableLayoutLeft.Controls.Add(this.tableLayoutLeftBottom, 0, 1);
            this.tableLayoutLeft.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutLeft.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.label2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label2.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
            this.label2.Text = "Select files to Delete";
            // 
            // tableLayoutLeftBottom
            // 
            this.tableLayoutLeftBottom.ColumnCount = 2;
            this.tableLayoutLeftBottom.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutLeftBottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 140F));
            this.tableLayoutLeftBottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutLeftBottom.Controls.Add(this.lblSearch, 0, 0);
            this.tableLayoutLeftBottom.Controls.Add(this.txtSearchString, 1, 0);
            this.tableLayoutLeftBottom.Controls.Add(this.lblbackupset, 0, 1);
            this.tableLayoutLeftBottom.Controls.Add(this.cmbBackupset, 1, 1);
            this.tableLayoutLeftBottom.Controls.Add(this.lblBackupLocation, 0, 2);
            this.tableLayoutLeftBottom.Controls.Add(this.cmbBackupLocation, 1, 2);
            this.tableLayoutLeftBottom.Controls.Add(this.lblDate, 0, 3);
            this.tableLayoutLeftBottom.Controls.Add(this.cmbDate, 1, 3);
            this.tableLayoutLeftBottom.Controls.Add(this.lblDtFrom, 0, 4);
            this.tableLayoutLeftBottom.Controls.Add(this.dtpFrom, 1, 4);
            this.tableLayoutLeftBottom.Controls.Add(this.lblDtTo, 0, 5);
            this.tableLayoutLeftBottom.Controls.Add(this.dtpTo, 1, 5);
            this.tableLayoutLeftBottom.Controls.Add(this.chkLatest, 1, 6);
            this.tableLayoutLeftBottom.Controls.Add(this.btnAdd, 0, 7);
            this.tableLayoutLeftBottom.Controls.Add(this.btnSearch, 1, 7);
            this.tableLayoutLeftBottom.Paint += new System.Windows.Forms.PaintEventHandler(this.tableLayoutLeftBottom_Paint);
            this.lblSearch.AutoSize = true;
            this.lblSearch.Text = "All or part of filename:";
            this.lblbackupset.Text = "Backup Set:";
            this.lblBackupLocation.Text = "Backup Location:";
            this.lblDate.Text = "Date Search:";
            this.lblDtFrom.Text = "Date From:";
            this.lblDtFrom.Visible = false;
            this.lblDtTo.Text = "Date To:";
            this.lblDtTo.Visible = false;
            this.txtSearchString.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cmbBackupset.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cmbBackupLocation.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cmbDate.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cmbDate.SelectedIndexChanged += new System.EventHandler(this.cmbDate_SelectedIndexChanged);
            this.dtpFrom.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpFrom.Visible = false;
            this.dtpTo.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpTo.Visible = false;
            this.chkLatest.AutoSize = true;
            this.chkLatest.Checked = true;
            this.chkLatest.Text = "Only Most Recent Version";
            this.btnAdd.AutoSize = true;
            this.btnAdd.Text = "Clear Search";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            this.btnSearch.AutoSize = true;
            this.btnSearch.Text = "Search";
            this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
            // 
            // tableLayoutRight
            // 
            this.tableLayoutRight.ColumnCount = 1;
            this.tableLayoutRight.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutRight.Controls.Add(this.tableLayoutPanel1, 0, 0);
            this.tableLayoutRight.Controls.Add(this.tvwSelection, 0, 1);
            this.tableLayoutRight.Controls.Add(this.tableLayoutRightBottom, 0, 2);
            this.tableLayoutRight.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 26F));
            this.tableLayoutRight.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutRight.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 150F));
            this.tableLayoutRight.Paint += new System.Windows.Forms.PaintEventHandler(this.tableLayoutRight_Paint);
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Controls.Add(this.lblCurrentSet, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblParentNode, 1, 0);
            this.lblCurrentSet.AutoSize = true;
            this.lblCurrentSet.Text = "Current Set:";
            this.lblParentNode.AutoSize = true;
            this.lblParentNode.Text = "(none)";
            // 
            // tvwSelection
            // 
            this.tvwSelection.CheckBoxes = true;
            this.tvwSelection.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvwSelection.ImageList = this.imlList;
            this.tvwSelection.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tvwSelection_AfterCheck);
            this.tvwSelection.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvwSelection_AfterSelect);
            // 
            // imlList (blank placeholder images for the icon indexes 0 to 14)
            // 
            for (int iImage = 0; iImage <= 14; iImage++)
            {
                this.imlList.Images.Add(new System.Drawing.Bitmap(16, 16));
            }
            // 
            // tableLayoutRightBottom
            // 
            this.tableLayoutRightBottom.ColumnCount = 2;
            this.tableLayoutRightBottom.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutRightBottom.Controls.Add(this.lblDFilesSelected, 0, 0);
            this.tableLayoutRightBottom.Controls.Add(this.lblFilesSelected, 1, 0);
            this.tableLayoutRightBottom.Controls.Add(this.lblDBytesSelected, 0, 1);
            this.tableLayoutRightBottom.Controls.Add(this.lblBytesSelected, 1, 1);
            this.tableLayoutRightBottom.Controls.Add(this.lblDBytesSelected2, 0, 2);
            this.tableLayoutRightBottom.Controls.Add(this.lblBytesSelected2, 1, 2);
            this.tableLayoutRightBottom.Controls.Add(this.label1, 0, 3);
            this.tableLayoutRightBottom.Controls.Add(this.txtRedirectLocation, 1, 3);
            this.tableLayoutRightBottom.Controls.Add(this.btnChange, 0, 4);
            this.tableLayoutRightBottom.Controls.Add(this.btnApply, 1, 4);
            this.tableLayoutRightBottom.Controls.Add(this.btnList, 0, 5);
            this.tableLayoutRightBottom.Controls.Add(this.btnRestore, 1, 5);
            this.lblDFilesSelected.AutoSize = true;
            this.lblDFilesSelected.Text = "Files selected for Delete : ";
            this.lblFilesSelected.AutoSize = true;
            this.lblDBytesSelected.AutoSize = true;
            this.lblDBytesSelected.Text = "Bytes selected for Delete : ";
            this.lblBytesSelected.AutoSize = true;
            this.lblDBytesSelected2.AutoSize = true;
            this.lblBytesSelected2.AutoSize = true;
            this.label1.AutoSize = true;
            this.label1.Text = "Delete Location:";
            this.txtRedirectLocation.AutoSize = true;
            this.btnChange.AutoSize = true;
            this.btnChange.Text = "Change Location";
            this.btnChange.Click += new System.EventHandler(this.btnChange_Click);
            this.btnList.AutoSize = true;
            this.btnList.Text = "Clear Search";
            this.btnList.Click += new System.EventHandler(this.btnList_Click);
            this.btnApply.AutoSize = true;
            this.btnApply.Text = "Apply";
            this.btnApply.Visible = false;
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            this.btnRestore.AutoSize = true;
            this.btnRestore.Text = "Start Delete";
            this.btnRestore.Click += new System.EventHandler(this.btnRestore_Click);
            this.toolTip1.SetToolTip(this.btnRestore, "Click to start deleting files.");
            // 
            // tabProgress
            // 
            this.tabProgress.Controls.Add(this.tabFileProgress);
            this.tabProgress.Controls.Add(this.tabRestoreProgress);
            this.tabProgress.Controls.Add(this.tabErrorProgress);
            this.tabProgress.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabFileProgress.Controls.Add(this.ProgressGLList);
            this.tabFileProgress.Text = "File Progress";
            this.tabRestoreProgress.Controls.Add(this.RProgressGLList);
            this.tabRestoreProgress.Text = "Delete Progress";
            this.tabErrorProgress.Controls.Add(this.EProgressGLList);
            this.tabErrorProgress.Text = "Errors";
            this.ProgressGLList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ProgressGLList.Click += new System.EventHandler(this.ProgressGLList_Click);
            this.RProgressGLList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.EProgressGLList.Dock = System.Windows.Forms.DockStyle.Fill;
            // 
            // tmrRestore
            // 
            this.tmrRestore.Interval = 100;
            this.tmrRestore.Tick += new System.EventHandler(this.tmrRestore_Tick);
            // 
            // RestoreUI
            // 
            this.Controls.Add(this.HorzsplitContainer);
            this.Controls.Add(this.statusStrip1);
            this.Name = "RestoreUI";
            this.Size = new System.Drawing.Size(760, 542);
            this.HorzsplitContainer.Panel1.ResumeLayout(false);
            this.HorzsplitContainer.Panel2.ResumeLayout(false);
            this.HorzsplitContainer.ResumeLayout(false);
            this.VersplitContainer.Panel1.ResumeLayout(false);
            this.VersplitContainer.Panel2.ResumeLayout(false);
            this.VersplitContainer.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }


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
