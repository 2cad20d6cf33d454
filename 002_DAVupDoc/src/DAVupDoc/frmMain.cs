/*
 * Main window that stages a document list and its metadata in a per-user .mdb database over ODBC
 * and turns it into upload work. Validation clears the tables, stores each data-file cell as a
 * file/field/value row, adds template settings and mappings, joins them per file, and fills file
 * lists, hierarchy rows and expanded expressions. The Generate button, enabled only after
 * error-free validation, reads that state to write one loader script per file for an external
 * loader, or one XML batch sent as a .zip to an intake directory. The log opened by validation
 * closes when generation ends.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Data.Odbc;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Reflection;
using CFDSIntakeLib;

namespace DAVupDoc
{
	/// <summary>
	/// Runs interactively or in batch mode; batch mode adds console progress lines, but validation
	/// and generation errors are still shown in message boxes.
	/// </summary>
	public class frmMain : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem menuItem8;
        private System.Windows.Forms.MenuItem menuItem9;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		/// <summary>
		/// The validate and generate methods read their file paths from these public text boxes at
		/// each call, so the boxes must hold the current template and data file before either runs.
		/// </summary>
		public System.Windows.Forms.TextBox txtTemplateFile;
		public System.Windows.Forms.TextBox txtDataFile;
		private System.Windows.Forms.Button cmdGenerate;
		private System.Windows.Forms.Button cmdRun;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox txtPreview;
        private System.Windows.Forms.Button cmdTemplateFile;
		private System.Windows.Forms.Button cmdDataFile;
		private System.Windows.Forms.Button cmdValidate;
        private System.Windows.Forms.MenuItem menuItem12;
        private System.Windows.Forms.MenuItem menuItem10;
        private System.Windows.Forms.MenuItem menuItem11;
		IContainer components;
		
		/// <summary>
		/// Path of the cached tree listing in the app-data folder, set by InitializeDocuShareTree
		/// and handed to the hierarchy validator dialog after a failed check.
		/// </summary>
		String strTreeFile;
		/// <summary>
		/// Shared template reader: each method creates it from the template path, copies out the
		/// settings it needs and disposes it again, so it is null between uses.
		/// </summary>
		frmTemplate f = null;
		
		/// <summary>
		/// Whether the template defines hierarchy levels 2 to 5; set by LoadConfigurationInfo and
		/// used by the hierarchy code to skip the queries for levels the template leaves empty.
		/// </summary>
		bool useFileBy2 = false;
		bool useFileBy3 = false;
		bool useFileBy4 = false;
		bool useFileBy5 = false;
		
		/// <summary>
		/// Set from the constructor; in batch mode progress also goes to the console, the batch
		/// type decides bUseCIM, and a missing intake directory ends the application.
		/// </summary>
		bool bBatchMode = false;
		/// <summary>
		/// Log path derived from the data file by cmdValidate_Click and the validate methods, e.g.
		/// D:\in\orders.csv gives D:\in\logs\orders.csv.log.
		/// </summary>
		String sLogFile = "";
        /// <summary>
        /// Name of the property that receives the deletion date; when empty no deletion attribute
        /// is written, whatever the deletion years say.
        /// </summary>
        String strDeleteProperty = "";
        /// <summary>
        /// Dates preformatted by LoadConfigurationInfo: MM/dd/yyyy for content intake, otherwise a
        /// UTC yyyy-MM-ddTHH:mm:ssZ string; an empty string leaves the attribute out of every
        /// script or XML document.
        /// </summary>
        String strExpirationDate = "";
        String strDeletionDate = "";
        /// <summary>
        /// Batch type from the command line; only the values batch and cim change bUseCIM in
        /// cmdValidate_Click, any other value leaves it as it was.
        /// </summary>
        String sBatchType = "";
		/// <summary>
		/// Per-user copy of the staging database; the constructor creates it from the bundled file
		/// on first run.
		/// </summary>
		String strDatabaseFile;
		
		/// <summary>
		/// Template path recorded by loadCIMConfiguration.
		/// </summary>
		String sConfigFile = "";
		/// <summary>
		/// Per-user folder holding the database copy, the cached tree listing and the temporary
		/// collection-creation script.
		/// </summary>
		String appDataPath;
		
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
		
		private System.Windows.Forms.Label lblLoadPath;
		public System.Windows.Forms.TextBox txtLoadPath;
		private System.Windows.Forms.Button cmdView;
		private System.Windows.Forms.Button cmdShowPreview;
		private System.Windows.Forms.Button button1;
		
		String strConn;
		/// <summary>
		/// Path of the external loader executable, taken from the template's LoaderPath; ProcessDSX
		/// checks that it exists before running scripts and ExecuteDSX starts it once per script.
		/// </summary>
		String strDSAXESSLOADER;
		
		bool bActivated;
		/// <summary>
		/// Set by validation and script writing when a file, tree node or copy is missing; it keeps
		/// Generate disabled after validation, makes ProcessDSX discard scripts instead of loading
		/// them, and is exposed through errorsFound.
		/// </summary>
		bool bErrorsFound;
        /// <summary>
        /// Set by ValidateHierarchy when a level has no matching tree node; ValidateData then opens
        /// the hierarchy validator dialog. It does not set bErrorsFound.
        /// </summary>
        bool bHierarchyErrors;
		/// <summary>
		/// Connection and command shared by the validate methods, opened and closed around each
		/// validation; the generate methods open their own connection instead.
		/// </summary>
		OdbcConnection con;
		OdbcCommand cmd;
        /// <summary>
        /// Tree control holding the server's collection tree; hierarchy values are resolved to its
        /// nodes, and a node's Tag is what the scripts use to change into that collection.
        /// </summary>
        DocuShareLib.DocuShareTree dst = new DocuShareLib.DocuShareTree();
		/// <summary>
		/// Combo boxes used only as in-memory lists and never added to the form. Both receive the
		/// same distinct file names in the same order; index i names script i, and cmbFilesLoad[i]
		/// is later replaced with the path of the temp copy that is uploaded.
		/// </summary>
		ComboBox cmbFilesDSX = new ComboBox();
        ComboBox cmbFilesLoad = new ComboBox();
		/// <summary>
		/// When true the first character of the level-1 value adds a top collection above level 1,
		/// e.g. a level-1 value North sits under a collection N.
		/// </summary>
		bool bSubCollections;
		String strMainCollectionID;
		String strDefaultCollectionID;
		/// <summary>
		/// Temp folder, the template's TempDir plus DAVupDocTemp, created by LoadConfigurationInfo;
		/// it receives the scripts, the upload copies and the intake package.
		/// </summary>
		String strTempDirectory;
		
        /// <summary>
        /// Cleared at the start of each generate method and set at its end, also when no script was
        /// written; an early failure returns with it still false.
        /// </summary>
        public bool bProcessComplete = false;
		/// <summary>
		/// Read from the template; the index selects the data column whose value keys every
		/// [Customer Data] row stored for one line.
		/// </summary>
		public String strFileNameProperty = "";
		public int iFileNamePropertyIndex;
        /// <summary>
        /// Overwritten by WriteDSXHeader from the HierarchyRequired setting; when false
        /// GenerateDSX2 skips the check for gaps between levels.
        /// </summary>
        bool bHierarchyRequired = true;
        /// <summary>
        /// Pause in milliseconds before each loader run, converted from the template's load delay.
        /// </summary>
        int iDelay;

        private System.Windows.Forms.StatusBar statusBar1;
        /// <summary>
        /// Open only between openLogFile and closeLogFile; WriteLogMessage writes to the writer
        /// whenever it is set.
        /// </summary>
        FileStream logFileStream;
        StreamWriter logWriter;
        /// <summary>
        /// The choice between tree, search and intake paths, and whether to load, create
        /// collections or delete temp files, is read from these boxes at each call.
        /// </summary>
        public CheckBox chkLoad;
        public CheckBox chkCreateFiles;
        public CheckBox chkCreateHierarchy;
        public CheckBox chkDeleteTempFiles;
        public CheckBox chkUseTree;
        /// <summary>
        /// Content-intake settings copied from the template by loadCIMConfiguration and written
        /// into the XML batch by ProcessCIM and WriteCIMFileInfo.
        /// </summary>
        String sContentIntakeName = "";
        String sContentIntakeTargetDirectory = "";
        String sCustomPermissionType = "";
        /// <summary>
        /// -1 means unset; only values above 0 add a max_versions attribute to scripts and XML
        /// documents.
        /// </summary>
        int iMaxVersions = -1;
        String sPermissionType = "";
        String sProducerEmail = "";
        String sProducerName = "";
        String sProducerPhone = "";
        bool bUseCSV = false;
        /// <summary>
        /// bUseCIM is set by cmdValidate_Click and checked by cmdGenerate_Click;
        /// loadCIMConfiguration does not change it.
        /// </summary>
        bool bUseCIM = false;
        /// <summary>
        /// When bUseCustomObject is set, uploads are put with type=&lt;sCustomObject&gt; and
        /// properties go to &lt;sCustomObject&gt;-%DSHandle%; the intake XML always wraps
        /// attributes in an element named after sCustomObject, Document by default.
        /// </summary>
        bool bUseCustomObject = false;
        String sCustomObject = "Document";
		
        private Button cmdClearPreview;
        public CheckBox chkUseContentIntake;
		

		/// <summary>
		/// Prepares the per-user database copy before the form is built, so an empty ProductName or
		/// a missing bundled database stops construction with an ApplicationException.
		/// </summary>
		public frmMain(bool cmdLineMode, String batchType)
		{
			bBatchMode = cmdLineMode;
			sBatchType = batchType;

            // The per-user folder path ends in ProductName, so construction refuses to run with an
            // empty one.
            if ((Application.ProductName == null) || (Application.ProductName.Length == 0))
            {
                throw new ApplicationException("Build error: ProductName is empty");
            }
            appDataPath = Path.Combine(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.ApplicationData),
                "RalraVio",
                Application.ProductName);

            // CreateDirectory also creates any missing parent folders of the per-user path.
            if (!Directory.Exists(appDataPath))
            {
                Directory.CreateDirectory(appDataPath);
            }

            strDatabaseFile = Path.Combine(appDataPath, "DAVupDoc.mdb");
            // The bundled database is copied only when no per-user copy exists; an existing copy
            // is kept with whatever its tables hold, and validation empties them anyway.
            if (!File.Exists(strDatabaseFile))
            {
                String path = Path.Combine(Application.StartupPath,"DAVupDoc.mdb");
                if (!File.Exists(path))
                {
                    throw new ApplicationException(
                        "Example database not found in installation directory: " + path);
                }
                File.Copy(path, strDatabaseFile);
            }
			InitializeComponent();
			// The tree control covers the preview area; cmdView and cmdShowPreview switch between
			// showing the tree and showing the preview text.
			dst.Location = new Point(14, 207);
			dst.Name = "docushareTree";
			dst.Size = new Size(500, 244);
			dst.TabIndex = 20;
			this.Controls.Add(dst);

			//ensure that the window is in the upper left corner of the screen so it looks 
			//consistent across different resolutions.
			this.Top = 0;
			this.Left = 0;
            
			// One spring panel fills the bar; SetStatusMessage writes to Panels[0], so this must
			// run before the first status message.
			statusBar1.Panels.Add("");
			statusBar1.Panels[0].AutoSize = StatusBarPanelAutoSize.Spring;

			// ODBC connection string for the Access driver pointing at the per-user copy; the
			// generate methods build their own connections from the same string.
			strConn = "Driver={Microsoft Access Driver (*.mdb)};Dbq=" + strDatabaseFile;
			con = new OdbcConnection(strConn);
			cmd = new OdbcCommand();
			cmd.Connection = con;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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
        /// <summary>
        /// Read-only view of bErrorsFound for code outside the form.
        /// </summary>
        public bool errorsFound
        {
            get
            {
                return bErrorsFound;
            }
        }

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DAVupDoc.frmMain));
            this.mainMenu1 = new System.Windows.Forms.MainMenu(this.components);
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItem12 = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuItem9 = new System.Windows.Forms.MenuItem();
            this.menuItem10 = new System.Windows.Forms.MenuItem();
            this.menuItem11 = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.menuItem8 = new System.Windows.Forms.MenuItem();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.txtTemplateFile = new System.Windows.Forms.TextBox();
            this.txtDataFile = new System.Windows.Forms.TextBox();
            this.cmdGenerate = new System.Windows.Forms.Button();
            this.cmdRun = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.txtPreview = new System.Windows.Forms.TextBox();
            this.cmdTemplateFile = new System.Windows.Forms.Button();
            this.cmdDataFile = new System.Windows.Forms.Button();
            this.cmdValidate = new System.Windows.Forms.Button();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.statusBar1 = new System.Windows.Forms.StatusBar();
            this.chkLoad = new System.Windows.Forms.CheckBox();
            this.lblLoadPath = new System.Windows.Forms.Label();
            this.txtLoadPath = new System.Windows.Forms.TextBox();
            this.chkCreateFiles = new System.Windows.Forms.CheckBox();
            this.cmdView = new System.Windows.Forms.Button();
            this.cmdShowPreview = new System.Windows.Forms.Button();
            this.chkCreateHierarchy = new System.Windows.Forms.CheckBox();
            this.button1 = new System.Windows.Forms.Button();
            this.chkDeleteTempFiles = new System.Windows.Forms.CheckBox();
            this.chkUseTree = new System.Windows.Forms.CheckBox();
            this.chkUseContentIntake = new System.Windows.Forms.CheckBox();
            this.cmdClearPreview = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem1,
            this.menuItem3,
            this.menuItem4,
            this.menuItem10,
            this.menuItem5});
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 0;
            this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem2});
            this.menuItem1.Text = "&File";
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 0;
            this.menuItem2.Text = "E&xit";
            this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 1;
            this.menuItem3.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem12});
            this.menuItem3.Text = "&Template";
            this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
            // 
            // menuItem12
            // 
            this.menuItem12.Index = 0;
            this.menuItem12.Text = "Template &Editor...";
            this.menuItem12.Click += new System.EventHandler(this.menuItem12_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 2;
            this.menuItem4.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem9});
            this.menuItem4.Text = "&Database";
            // 
            // menuItem9
            // 
            this.menuItem9.Index = 0;
            this.menuItem9.Text = "&View Database Fields";
            this.menuItem9.Click += new System.EventHandler(this.menuItem9_Click);
            // 
            // menuItem10
            // 
            this.menuItem10.Index = 3;
            this.menuItem10.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem11});
            this.menuItem10.Text = "Content Intake";
            this.menuItem10.Visible = false;
            // 
            // menuItem11
            // 
            this.menuItem11.Index = 0;
            this.menuItem11.Text = "Configure";
            this.menuItem11.Click += new System.EventHandler(this.menuItem11_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 4;
            this.menuItem5.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem6,
            this.menuItem7,
            this.menuItem8});
            this.menuItem5.Text = "&Help";
            // 
            // menuItem6
            // 
            this.menuItem6.Index = 0;
            this.menuItem6.Text = "Co&ntent";
            this.menuItem6.Click += new System.EventHandler(this.menuItem6_Click);
            // 
            // menuItem7
            // 
            this.menuItem7.Index = 1;
            this.menuItem7.Text = "-";
            // 
            // menuItem8
            // 
            this.menuItem8.Index = 2;
            this.menuItem8.Text = "&About";
            this.menuItem8.Click += new System.EventHandler(this.menuItem8_Click);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(10, 13);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(104, 16);
            this.label2.TabIndex = 1;
            this.label2.Text = "Template File:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(10, 41);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(104, 16);
            this.label3.TabIndex = 2;
            this.label3.Text = "Data File:";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtTemplateFile
            // 
            this.txtTemplateFile.Location = new System.Drawing.Point(120, 12);
            this.txtTemplateFile.Name = "txtTemplateFile";
            this.txtTemplateFile.Size = new System.Drawing.Size(363, 20);
            this.txtTemplateFile.TabIndex = 4;
            // 
            // txtDataFile
            // 
            this.txtDataFile.Location = new System.Drawing.Point(120, 38);
            this.txtDataFile.Name = "txtDataFile";
            this.txtDataFile.Size = new System.Drawing.Size(363, 20);
            this.txtDataFile.TabIndex = 5;
            this.txtDataFile.TextChanged += new System.EventHandler(this.txtDataFile_TextChanged);
            // 
            // cmdGenerate
            // 
            this.cmdGenerate.Enabled = false;
            this.cmdGenerate.Image = ((System.Drawing.Image)(resources.GetObject("cmdGenerate.Image")));
            this.cmdGenerate.Location = new System.Drawing.Point(150, 122);
            this.cmdGenerate.Name = "cmdGenerate";
            this.cmdGenerate.Size = new System.Drawing.Size(96, 48);
            this.cmdGenerate.TabIndex = 6;
            this.cmdGenerate.Click += new System.EventHandler(this.cmdGenerate_Click);
            // 
            // cmdRun
            // 
            this.cmdRun.Image = ((System.Drawing.Image)(resources.GetObject("cmdRun.Image")));
            this.cmdRun.Location = new System.Drawing.Point(34, 122);
            this.cmdRun.Name = "cmdRun";
            this.cmdRun.Size = new System.Drawing.Size(96, 48);
            this.cmdRun.TabIndex = 7;
            this.cmdRun.Visible = false;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(14, 211);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(120, 16);
            this.label4.TabIndex = 8;
            this.label4.Text = "Preview Command:";
            // 
            // txtPreview
            // 
            this.txtPreview.Location = new System.Drawing.Point(14, 231);
            this.txtPreview.Multiline = true;
            this.txtPreview.Name = "txtPreview";
            this.txtPreview.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtPreview.Size = new System.Drawing.Size(500, 220);
            this.txtPreview.TabIndex = 9;
            // 
            // cmdTemplateFile
            // 
            this.cmdTemplateFile.Image = ((System.Drawing.Image)(resources.GetObject("cmdTemplateFile.Image")));
            this.cmdTemplateFile.Location = new System.Drawing.Point(491, 12);
            this.cmdTemplateFile.Name = "cmdTemplateFile";
            this.cmdTemplateFile.Size = new System.Drawing.Size(24, 20);
            this.cmdTemplateFile.TabIndex = 11;
            this.cmdTemplateFile.Click += new System.EventHandler(this.cmdTemplateFile_Click);
            // 
            // cmdDataFile
            // 
            this.cmdDataFile.Image = ((System.Drawing.Image)(resources.GetObject("cmdDataFile.Image")));
            this.cmdDataFile.Location = new System.Drawing.Point(491, 37);
            this.cmdDataFile.Name = "cmdDataFile";
            this.cmdDataFile.Size = new System.Drawing.Size(24, 20);
            this.cmdDataFile.TabIndex = 12;
            this.cmdDataFile.Click += new System.EventHandler(this.cmdDataFile_Click);
            // 
            // cmdValidate
            // 
            this.cmdValidate.Image = ((System.Drawing.Image)(resources.GetObject("cmdValidate.Image")));
            this.cmdValidate.Location = new System.Drawing.Point(34, 122);
            this.cmdValidate.Name = "cmdValidate";
            this.cmdValidate.Size = new System.Drawing.Size(96, 48);
            this.cmdValidate.TabIndex = 13;
            this.cmdValidate.Click += new System.EventHandler(this.cmdValidate_Click);
            // 
            // statusBar1
            // 
            this.statusBar1.Location = new System.Drawing.Point(0, 464);
            this.statusBar1.Name = "statusBar1";
            this.statusBar1.ShowPanels = true;
            this.statusBar1.Size = new System.Drawing.Size(527, 22);
            this.statusBar1.TabIndex = 14;
            // 
            // chkLoad
            // 
            this.chkLoad.Location = new System.Drawing.Point(283, 139);
            this.chkLoad.Name = "chkLoad";
            this.chkLoad.Size = new System.Drawing.Size(132, 16);
            this.chkLoad.TabIndex = 15;
            this.chkLoad.Tag = "Load data files to Docushare after validation/generation.";
            this.chkLoad.Text = "Upload Files Now";
            // 
            // lblLoadPath
            // 
            this.lblLoadPath.Location = new System.Drawing.Point(14, 67);
            this.lblLoadPath.Name = "lblLoadPath";
            this.lblLoadPath.Size = new System.Drawing.Size(100, 16);
            this.lblLoadPath.TabIndex = 16;
            this.lblLoadPath.Text = "File Load Path:";
            this.lblLoadPath.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtLoadPath
            // 
            this.txtLoadPath.Enabled = false;
            this.txtLoadPath.Location = new System.Drawing.Point(120, 64);
            this.txtLoadPath.Multiline = true;
            this.txtLoadPath.Name = "txtLoadPath";
            this.txtLoadPath.Size = new System.Drawing.Size(363, 40);
            this.txtLoadPath.TabIndex = 17;
            // 
            // chkCreateFiles
            // 
            this.chkCreateFiles.Checked = true;
            this.chkCreateFiles.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkCreateFiles.Location = new System.Drawing.Point(407, 139);
            this.chkCreateFiles.Name = "chkCreateFiles";
            this.chkCreateFiles.Size = new System.Drawing.Size(112, 16);
            this.chkCreateFiles.TabIndex = 20;
            this.chkCreateFiles.Tag = "";
            this.chkCreateFiles.Text = "Create Load Files";
            this.chkCreateFiles.Visible = false;
            // 
            // cmdView
            // 
            this.cmdView.Image = ((System.Drawing.Image)(resources.GetObject("cmdView.Image")));
            this.cmdView.Location = new System.Drawing.Point(415, 189);
            this.cmdView.Name = "cmdView";
            this.cmdView.Size = new System.Drawing.Size(92, 20);
            this.cmdView.TabIndex = 21;
            this.cmdView.Click += new System.EventHandler(this.cmdView_Click);
            // 
            // cmdShowPreview
            // 
            this.cmdShowPreview.Image = ((System.Drawing.Image)(resources.GetObject("cmdShowPreview.Image")));
            this.cmdShowPreview.Location = new System.Drawing.Point(415, 189);
            this.cmdShowPreview.Name = "cmdShowPreview";
            this.cmdShowPreview.Size = new System.Drawing.Size(92, 20);
            this.cmdShowPreview.TabIndex = 22;
            this.cmdShowPreview.Click += new System.EventHandler(this.cmdShowPreview_Click);
            // 
            // chkCreateHierarchy
            // 
            this.chkCreateHierarchy.Location = new System.Drawing.Point(283, 159);
            this.chkCreateHierarchy.Name = "chkCreateHierarchy";
            this.chkCreateHierarchy.Size = new System.Drawing.Size(132, 16);
            this.chkCreateHierarchy.TabIndex = 23;
            this.chkCreateHierarchy.Tag = "Load data files to Docushare after validation/generation.";
            this.chkCreateHierarchy.Text = "Create Collections";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(435, 159);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(72, 24);
            this.button1.TabIndex = 24;
            this.button1.Text = "Load Tree";
            this.button1.Visible = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // chkDeleteTempFiles
            // 
            this.chkDeleteTempFiles.Checked = true;
            this.chkDeleteTempFiles.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkDeleteTempFiles.Location = new System.Drawing.Point(283, 179);
            this.chkDeleteTempFiles.Name = "chkDeleteTempFiles";
            this.chkDeleteTempFiles.Size = new System.Drawing.Size(132, 16);
            this.chkDeleteTempFiles.TabIndex = 25;
            this.chkDeleteTempFiles.Tag = "";
            this.chkDeleteTempFiles.Text = "Delete Temp Files";
            // 
            // chkUseTree
            // 
            this.chkUseTree.Location = new System.Drawing.Point(283, 199);
            this.chkUseTree.Name = "chkUseTree";
            this.chkUseTree.Size = new System.Drawing.Size(132, 16);
            this.chkUseTree.TabIndex = 26;
            this.chkUseTree.Tag = "";
            this.chkUseTree.Text = "Use Docushare Tree";
            // 
            // chkUseContentIntake
            // 
            this.chkUseContentIntake.Location = new System.Drawing.Point(261, 117);
            this.chkUseContentIntake.Name = "chkUseContentIntake";
            this.chkUseContentIntake.Size = new System.Drawing.Size(201, 16);
            this.chkUseContentIntake.TabIndex = 27;
            this.chkUseContentIntake.Tag = "Use Docushare Content Intake (v6.0 or higher only)";
            this.chkUseContentIntake.Text = "Use Docushare Content Intake";
            this.chkUseContentIntake.CheckedChanged += new System.EventHandler(this.chkUseContentIntake_CheckedChanged);
            // 
            // cmdClearPreview
            // 
            this.cmdClearPreview.Location = new System.Drawing.Point(150, 206);
            this.cmdClearPreview.Name = "cmdClearPreview";
            this.cmdClearPreview.Size = new System.Drawing.Size(92, 22);
            this.cmdClearPreview.TabIndex = 28;
            this.cmdClearPreview.Text = "Clear preview";
            this.cmdClearPreview.Click += new System.EventHandler(this.cmdClearPreview_Click);
            // 
            // frmMain
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(527, 486);
            this.Controls.Add(this.cmdClearPreview);
            this.Controls.Add(this.chkUseContentIntake);
            this.Controls.Add(this.chkUseTree);
            this.Controls.Add(this.chkDeleteTempFiles);
            this.Controls.Add(this.chkCreateFiles);
            this.Controls.Add(this.txtLoadPath);
            this.Controls.Add(this.txtDataFile);
            this.Controls.Add(this.txtTemplateFile);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.chkCreateHierarchy);
            this.Controls.Add(this.cmdView);
            this.Controls.Add(this.cmdGenerate);
            this.Controls.Add(this.lblLoadPath);
            this.Controls.Add(this.chkLoad);
            this.Controls.Add(this.statusBar1);
            this.Controls.Add(this.cmdValidate);
            this.Controls.Add(this.cmdDataFile);
            this.Controls.Add(this.cmdTemplateFile);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.cmdRun);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cmdShowPreview);
            this.Controls.Add(this.txtPreview);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Menu = this.mainMenu1;
            this.Name = "frmMain";
            this.Text = "DAVupDoc- RalraVio, Inc.";
            this.Activated += new System.EventHandler(this.frmMain_Activated);
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		private void frmMain_Load(object sender, System.EventArgs e)
		{
		}

		private void menuItem3_Click(object sender, System.EventArgs e)
		{
		}

		private void menuItem2_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}

		private void menuItem8_Click(object sender, System.EventArgs e)
		{
			frmAbout x = new frmAbout();
			x.ShowDialog();
		}

		/// <summary>
		/// Opens the help PDF from the install folder through execDocument.
		/// </summary>
		private void menuItem6_Click(object sender, System.EventArgs e)
		{
			execDocument(Path.Combine(Application.StartupPath,"DAVupDoc.pdf"));
		}
		/// <summary>
		/// Opens a document with the system's handler: a missing file only shows a message, and a
		/// failure to start the process is caught and shown instead of propagating.
		/// </summary>
		private void execDocument(String file)
		{
			if (!File.Exists(file))
			{
				MessageBox.Show(file + " does not exist!");
				return;
			}
			Process p = new Process();
			p.StartInfo.FileName = file;
			if (Environment.OSVersion.Platform == PlatformID.Unix)
			{
				// Mono's shell execute can't open a document here: the desktop's opener does.
				p.StartInfo.FileName = "xdg-open";
				p.StartInfo.Arguments = "\"" + file + "\"";
			}
			p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
			try
			{
				p.Start();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}

		}

		/// <summary>
		/// Lets the user pick a text or CSV file and shows it in frmDBView; a cancelled dialog
		/// leaves FileName empty and shows nothing.
		/// </summary>
		private void menuItem9_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.InitialDirectory = Directory.GetCurrentDirectory();
			dlg.DefaultExt = ".csv";
			dlg.Filter="Text Files (*.txt)|*.txt|CSV Files (*.csv)|*.csv";
			dlg.FilterIndex=0;
			dlg.Title="Select Data File to View";
			dlg.ShowDialog();
			if (dlg.FileName!="")
			{
				frmDBView f = new frmDBView(dlg.FileName);
				f.ShowDialog();
			}
			dlg.Dispose();
		}

		/// <summary>
		/// Opens the template editor modally with a wait cursor; the shared field f holds it only
		/// for the dialog's lifetime and is reset to null afterwards.
		/// </summary>
		private void menuItem12_Click(object sender, System.EventArgs e)
		{
			f = new frmTemplate();
			Cursor.Current = Cursors.WaitCursor;
			f.ShowDialog();
			Cursor.Current = Cursors.Default;
			f.Dispose();
			f = null;
		}

		/// <summary>
		/// After a template is picked, makes its folder the current directory and reads the
		/// filename property, its column index and the delete property from it; the validate
		/// methods read these again later.
		/// </summary>
		private void cmdTemplateFile_Click(object sender, System.EventArgs e)
		{
			String temp = GetTemplateFileName("Select Template File Name",true);
			if (!temp.Equals(""))
			{
				txtTemplateFile.Text = temp;
				// Everything before the last separator is the folder, e.g. C:\jobs\a.tpl gives
				// C:\jobs.
				Directory.SetCurrentDirectory(temp.Substring(0, temp.LastIndexOf(Path.DirectorySeparatorChar)));
				f = new frmTemplate(txtTemplateFile.Text);
                strFileNameProperty = f.FilenameProperty;
                iFileNamePropertyIndex = f.FilenamePropertyIndex;
                strDeleteProperty = f.pDeleteProperty;
				f.Dispose();
				f = null;
			}
		}
		/// <summary>
		/// Returns the chosen path, adding .tpl when the name lacks it in any letter case, e.g.
		/// jobs gives jobs.tpl while JOBS.TPL stays as is; a cancelled dialog returns an empty
		/// string.
		/// </summary>
		private String GetTemplateFileName(String dTitle,bool bChkFileExists)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.DefaultExt = ".tpl";
			dlg.Filter="Template Files (*.tpl)|*.tpl";
			dlg.FilterIndex=0;
			dlg.Title=dTitle;
			dlg.CheckFileExists=bChkFileExists;
			dlg.ShowDialog();
			if (dlg.FileName!="")
			{
                if (dlg.FileName.ToLower().EndsWith(".tpl"))
                {
                    return dlg.FileName;
                }
                else
                {
                    return (dlg.FileName + ".tpl");
                }
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Sets the data file and uses its folder as load path and current directory; setting
		/// txtDataFile.Text also fires txtDataFile_TextChanged, which disables Generate until the
		/// next validation.
		/// </summary>
		private void cmdDataFile_Click(object sender, System.EventArgs e)
		{
			String temp = GetDataFileName("Select Data File Name",true);
			if (!temp.Equals(""))
			{
				txtDataFile.Text = temp;
				txtLoadPath.Text = temp.Substring(0,temp.LastIndexOf(Path.DirectorySeparatorChar));
				Directory.SetCurrentDirectory(temp.Substring(0, temp.LastIndexOf(Path.DirectorySeparatorChar)));
			}
		}
		/// <summary>
		/// Returns the chosen data file path, or an empty string on cancel; unlike the template
		/// dialog no extension is added.
		/// </summary>
		private String GetDataFileName(String dTitle, bool bChkFileExists)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.DefaultExt = ".csv";
			dlg.Filter="CSV Files (*.csv)|*.csv|Data Files (*.txt)|*.txt|All Files (*.*)|*.*";
			dlg.FilterIndex=0;
			dlg.Title=dTitle;
			dlg.CheckFileExists=bChkFileExists;
			dlg.ShowDialog();
			if (dlg.FileName!="")
			{
				return dlg.FileName;
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Chooses the generation path from the check boxes: content intake first, then tree mode,
		/// otherwise search mode. Each path consumes the tables, file lists and fields filled by
		/// the last validation.
		/// </summary>
		private void cmdGenerate_Click(object sender, System.EventArgs e)
		{
			// Clears the preview; the log file opened by validation is still open, so the empty
			// message also goes into it.
			WriteLogMessage("",true);
            if (chkUseContentIntake.Checked)
            {
                // Reloads the intake settings, including the target directory that GenerateCIM
                // checks; bUseCIM is not touched by this call and still holds what
                // cmdValidate_Click set.
                loadCIMConfiguration(txtTemplateFile.Text);
                if (!bUseCIM)
                {
                    MessageBox.Show(this, txtTemplateFile.Text + " is not configured for CIM", "CIM Configuration Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        
                    return;
                }
                this.GenerateCIM();
            }
            else if (chkUseTree.Checked)
            {
                this.GenerateData();
            }
            else
            {
                this.GenerateData2();
            }
		}
		/// <summary>
		/// Tree-mode generation: writes one script per listed file with navigation resolved against
		/// the loaded tree, then loads and cleans up through GenerateDSX and ProcessDSX. Input
		/// failures close the log and leave bProcessComplete false.
		/// </summary>
		public void GenerateData()
		{
            if (bBatchMode)
            {
                Console.WriteLine("Generating Data");
            }
            bProcessComplete = false;
            bErrorsFound = false;

			WriteLogMessage("",true);
			// Empty paths or a missing database end the run with bErrorsFound set and the log
			// closed, before anything is written.
			if (txtTemplateFile.Text.Equals("") || txtDataFile.Text.Equals(""))
			{
                bErrorsFound = true;
				MessageBox.Show(this,"Select Template and Data files","DAVupDoc - RalraVio",MessageBoxButtons.OK,MessageBoxIcon.Error);
				closeLogFile();
				return;
			}

			if (!File.Exists(strDatabaseFile))
			{
                bErrorsFound = true;
				MessageBox.Show(this,strDatabaseFile +"\n does not exist. Aborting.","Database not found",MessageBoxButtons.OK,MessageBoxIcon.Error);
				closeLogFile();
				return;
			}
            
			SetStatusMessage("Getting distinct file list...");
			WriteLogMessage("",true);

			// With Create Load Files unchecked nothing is written or loaded, but the run still
			// counts as complete.
			if (chkCreateFiles.Checked)
			{
				Cursor.Current = Cursors.WaitCursor;
            
				SetStatusMessage("Generating DsAxess script...");
				// A fresh connection is opened; the shared con is used only during validation.
				OdbcConnection con2 = new OdbcConnection(strConn);
				con2.Open();
				OdbcCommand cmd2 = new OdbcCommand();
				cmd2.Connection = con2;
                // CreateLogDirectory also makes the data file's folder the current directory for
                // the steps that follow.
                CreateLogDirectory();
				GenerateDSX(con2,cmd2);
				cmd2.Dispose();
				cmd2 = null;
				con2.Close();
				con2.Dispose();
				con2 = null;
				SetStatusMessage("Process terminated successfully.");
				Cursor.Current = Cursors.Default;

                if (bBatchMode)
                {
                    Console.WriteLine("Processing Data complete...");
                }
			}
            closeLogFile();
			bProcessComplete = true;
		}
		/// <summary>
		/// Search-mode generation: the same steps as GenerateData but through GenerateDSX2, whose
		/// scripts find collections by title on the server, or create them, instead of using tree
		/// nodes.
		/// </summary>
		public void GenerateData2()
		{
            if (bBatchMode)
            {
                Console.WriteLine("Generating Data");
            }
            bProcessComplete = false;
            bErrorsFound = false;

			WriteLogMessage("",true);
			if (txtTemplateFile.Text.Equals("") || txtDataFile.Text.Equals(""))
			{
                bErrorsFound = true;
				MessageBox.Show(this,"Select Template and Data files","DAVupDoc - RalraVio",MessageBoxButtons.OK,MessageBoxIcon.Error);
				closeLogFile();
				return;
			}

			if (!File.Exists(strDatabaseFile))
			{
                bErrorsFound = true;
				MessageBox.Show(this,strDatabaseFile +"\n does not exist. Aborting.","Database not found",MessageBoxButtons.OK,MessageBoxIcon.Error);
				closeLogFile();
				return;
			}
            
			SetStatusMessage("Getting distinct file list...");
			WriteLogMessage("",true);

			if (chkCreateFiles.Checked)
			{
				Cursor.Current = Cursors.WaitCursor;
            
				SetStatusMessage("Generating DsAxess script...");
				OdbcConnection con2 = new OdbcConnection(strConn);
				con2.Open();
                CreateLogDirectory();
				OdbcCommand cmd2 = new OdbcCommand();
				cmd2.Connection = con2;
				GenerateDSX2(con2,cmd2);
				cmd2.Dispose();
				cmd2 = null;
				con2.Close();
				con2.Dispose();
				con2 = null;
				SetStatusMessage("Process terminated successfully.");
				Cursor.Current = Cursors.Default;

                if (bBatchMode)
                {
                    Console.WriteLine("Processing Data complete...");
                }
			}
            closeLogFile();
			bProcessComplete = true;
		}
		/// <summary>
		/// Intake generation: after the usual input checks it requires the intake target directory
		/// to exist, then ProcessCIM writes one XML batch covering all listed files.
		/// </summary>
		public void GenerateCIM()
		{
            if (bBatchMode)
            {
                Console.WriteLine("Generating Data");
            }
            bProcessComplete = false;
            bErrorsFound = false;

			WriteLogMessage("",true);
			if (txtTemplateFile.Text.Equals("") || txtDataFile.Text.Equals(""))
			{
                bErrorsFound = true;
				MessageBox.Show(this,"Select Template and Data files","DAVupDoc - RalraVio",MessageBoxButtons.OK,MessageBoxIcon.Error);
				closeLogFile();
				return;
			}

			if (!File.Exists(strDatabaseFile))
			{
                bErrorsFound = true;
				MessageBox.Show(this,strDatabaseFile +"\n does not exist. Aborting.","Database not found",MessageBoxButtons.OK,MessageBoxIcon.Error);
				closeLogFile();
				return;
			}

            // ValidateCIMDirectory has already logged the reason; in batch mode it has also asked
            // the application to exit.
            if (!ValidateCIMDirectory())
            {
                closeLogFile();
                return;
            }
            
			SetStatusMessage("Getting distinct file list...");
			WriteLogMessage("",true);

			if (chkCreateFiles.Checked)
			{
				Cursor.Current = Cursors.WaitCursor;
            
				SetStatusMessage("Generating CIM file script...");
				OdbcConnection con2 = new OdbcConnection(strConn);
				con2.Open();
                CreateLogDirectory();
				OdbcCommand cmd2 = new OdbcCommand();
				cmd2.Connection = con2;
				ProcessCIM(con2,cmd2);
				cmd2.Dispose();
				cmd2 = null;
				con2.Close();
				con2.Dispose();
				con2 = null;
				SetStatusMessage("Process terminated successfully.");
				Cursor.Current = Cursors.Default;

                if (bBatchMode)
                {
                    Console.WriteLine("Processing Data complete...");
                }
			}
            closeLogFile();
			bProcessComplete = true;
		}
		/// <summary>
		/// Empties all six staging tables so each validation starts with only the current data file
		/// and template in the database.
		/// </summary>
		private void CleanOutDBTables(OdbcConnection con, OdbcCommand cmd)
		{
			string Q1 = "delete from [Configuration];";
			cmd.CommandText = Q1;
			cmd.ExecuteNonQuery();

			Q1 = "delete from [Customer Data];";
			cmd.CommandText = Q1;
			cmd.ExecuteNonQuery();

			Q1 = "delete from [Mapped Fields];";
			cmd.CommandText = Q1;
			cmd.ExecuteNonQuery();

			Q1 = "delete from [Source Fields];";
			cmd.CommandText = Q1;
			cmd.ExecuteNonQuery();

			Q1 = "delete from [Mapped Properties to Load];";
			cmd.CommandText = Q1;
			cmd.ExecuteNonQuery();

			Q1 = "delete from [Hierarchy];";
			cmd.CommandText = Q1;
			cmd.ExecuteNonQuery();
		}
		/// <summary>
		/// Reads the data file into [Customer Data] as one row per cell: the value of the filename
		/// column, the header name and the cell text. The first line supplies the field names, each
		/// later line describes one document.
		/// </summary>
		private void LoadDataFile(OdbcConnection con, OdbcCommand cmd)
		{		
			string strData;
			string[] d;
			string[] df;
			string Q1;
			bool bQuotedFields = false;
			CSVToDataTableClass csv = null;
            int lineNumber = 0;
			
			// A missing file only writes a message to the preview and inserts nothing; the
			// validation that called this carries on with empty data.
			if (!File.Exists(txtDataFile.Text))
			{
				txtPreview.Text = txtDataFile.Text + " does not exist. Process terminated.";
				return;
			}

			StreamReader sr = new StreamReader(txtDataFile.Text);
			try
			{

				// Only a .csv extension, in any letter case and ignoring surrounding spaces,
				// routes lines through CSVToDataTableClass.ProcessCSV_String; other files are read
				// as they are. In both cases the result is split on tab characters.
				if (txtDataFile.Text.ToLower().Trim().EndsWith(".csv"))
				{
					bQuotedFields = true;
					csv = new CSVToDataTableClass();
				}
                if (bQuotedFields)
				{
					// An empty file yields a header of one empty field name and no data rows.
					strData=csv.ProcessCSV_String(sr.ReadLine() ?? "");
				}
				else
				{
					strData=sr.ReadLine() ?? "";
				}
                lineNumber++;
                df = strData.Split(new char[] { '\t' });

                // Header width; each data line is compared with it below.
                int iFieldCount = df.GetLength(0);
				// Peek returns -1 at the end of the stream, so reading stops after the last line.
				while (sr.Peek() != -1) 
				{
					if (bQuotedFields)
					{
						strData=csv.ProcessCSV_String(sr.ReadLine());
					}
					else
					{
						strData=sr.ReadLine();
					}
                    lineNumber++;
                    d = strData.Split(new char[] { '\t' });

                    int tmpFieldCount = d.GetLength(0);
					for (int i=0;i<tmpFieldCount;i++)
					{
						if (d[i] == null)
						{
							d[i]="";
						}
						// A value wrapped in double quotes loses only the outer pair, e.g. "A, B"
						// in quotes becomes A, B.
						if (d[i].StartsWith("\"") && d[i].EndsWith("\""))
						{
							d[i]=d[i].Substring(1,d[i].Length-2);
						}
						try
						{
                            DateTime originalDate;
							// Only strings shaped like M/D/YY(YY), M-D-YY(YY) or YYYY-MM-DD are
							// converted; Convert.ToDateTime parses them by the current culture,
							// and a parse failure leaves the cell unchanged through the empty
							// catch.
							if (looksLikeDate(d[i]))
							{
								originalDate=Convert.ToDateTime(d[i]);
								// The date is kept and given the current UTC time of day, so that no
								// time zone moves a date-only value to the previous or the next day.
								originalDate=originalDate.Add(new TimeSpan(DateTime.UtcNow.Hour,DateTime.UtcNow.Minute,DateTime.UtcNow.Second));
								DateTime toConvert = DateTime.SpecifyKind(originalDate, DateTimeKind.Utc);
                                if (chkUseContentIntake.Checked)
                                {
                                    // Intake output keeps month/day/year without padding; the
                                    // other path writes an unpadded stamp, e.g. a parsed day with
                                    // 14:05:09 added becomes Y-M-DT14:5:9Z, where Y, M and D stand
                                    // for the parsed parts.
                                    d[i] = toConvert.Month + "/" + toConvert.Day + "/" + toConvert.Year;
                                }
                                else
                                {
                                    d[i] = toConvert.Year + "-" + toConvert.Month + "-" + toConvert.Day + "T" + toConvert.Hour.ToString() + ":" + toConvert.Minute.ToString() + ":" + toConvert.Second.ToString() + "Z";
                                }
							}
						}
						catch (Exception)
						{                        
						}
					}
                    // Only cells present in both header and line are stored, e.g. a 5-column
                    // header with a 7-column line stores 5 cells and logs a warning, while a
                    // 3-column line stores 3 and logs that the rest are treated as null.
                    int tmpCellCount = Math.Min(iFieldCount, tmpFieldCount);
                    for (int i = 0; i < tmpCellCount; i++)
					{
						Q1 = "insert into [Customer Data] (FileName,Source_Field,Source_Value) values (?,?,?);";
						cmd.CommandText = Q1;
						cmd.Parameters.Clear();
						// Every cell of the line is keyed by the value in the filename column, so
						// that column must exist in each line; its value groups all of one
						// document's properties.
						cmd.Parameters.AddWithValue("@d1",d[iFileNamePropertyIndex]);
						cmd.Parameters.AddWithValue("@d2",df[i]);
						cmd.Parameters.AddWithValue("@d3",d[i]);
						cmd.ExecuteNonQuery();
					}
                    if (iFieldCount < tmpFieldCount)
                    {
                        String warning = "Line " + lineNumber.ToString() + ": Expecting " + iFieldCount + " columns but found " + tmpFieldCount + " columns. Extra columns ignored.\r\n";
                        WriteLogMessage(warning, false);
                    }
                    else if (iFieldCount > tmpFieldCount)
                    {
                        String warning = "Line " + lineNumber.ToString() + ": Expecting " + iFieldCount + " columns but found " + tmpFieldCount + " columns. Missing columns assumed to be null.\r\n";
                        WriteLogMessage(warning, false);
                    }
				}
			}
			finally
			{
				sr.Close();
			}
			csv=null;
		}
		/// <summary>
		/// Rebuilds the tree control from the template's server, proxy, domain, loader and login
		/// settings; MainCollectionId must convert to an int or the call throws.
		/// </summary>
		private void LoadHierarchyTree()
		{
			f = new frmTemplate(txtTemplateFile.Text);
			InitializeDocuShareTree(f.pMainCollection, f.pTargetServer,f.pProxyServer, f.pDomain, f.pLoaderPath, Convert.ToInt32(f.pMainCollectionId),f.pUserName,f.pPassword);
			f.Dispose();
			f = null;
		}
		/// <summary>
		/// Copies template settings into [Configuration] as Property/Value rows, which the script
		/// writers read back later, and caches several of them in fields. It also creates the temp
		/// folder and copies the template's field mapping into [Mapped Fields].
		/// </summary>
		private void LoadConfigurationInfo(OdbcConnection con, OdbcCommand cmd)
		{
			String Q1;
			// One reusable parameter; each insert below only swaps its value and the command text.
			OdbcParameter param1 = cmd.CreateParameter();
			param1.ParameterName = "dataValue";
			cmd.Parameters.Add(param1);
			
			f = new frmTemplate(txtTemplateFile.Text);
			// The temp folder is a fixed subfolder of the template's TempDir, e.g. C:\tmp gives
			// C:\tmp\DAVupDocTemp; it is created when missing.
			strTempDirectory = Path.Combine(f.pTempDir, "DAVupDocTemp");
			if (!Directory.Exists(strTempDirectory))
			{
				Directory.CreateDirectory(strTempDirectory);
			}
			
			
			Q1 = "insert into [Configuration] ([Property], [Value]) values ('DataFile', ?);";
			cmd.CommandText = Q1;
			cmd.Parameters[0].Value=f.pDataFile;
			cmd.ExecuteNonQuery();
			
			Q1 = "insert into [Configuration] ([Property], [Value]) values ('Expiration', ?);";
			cmd.CommandText = Q1;
			cmd.Parameters[0].Value=f.pExpirationYears;
			cmd.ExecuteNonQuery();
			// Years are added to the local current time; the value 0 leaves the date empty so no
			// expiration attribute is written. Intake needs MM/dd/yyyy in invariant culture, the
			// script path a UTC ISO-style stamp.
			if (!f.pExpirationYears.Trim().Equals("0"))
			{
                DateTime expiration = DateTime.Now.AddYears(Convert.ToInt32(f.pExpirationYears));
                if (chkUseContentIntake.Checked)
                {
                    strExpirationDate = expiration.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                }
                else
                {
                    DateTime exp = expiration.ToUniversalTime();
                    strExpirationDate = (exp.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'"));
                }
			}
			else
			{
				strExpirationDate="";
			}
						
			Q1 = "insert into [Configuration] ([Property], [Value]) values ('Deletion', ?);";
			cmd.CommandText = Q1;
			cmd.Parameters[0].Value=f.pDeletionYears;
			cmd.ExecuteNonQuery();
			// Same rule for the deletion date, which is later written only together with a
			// non-empty delete property.
			if (!f.pDeletionYears.Equals("0"))
			{
                DateTime deletion = DateTime.Now.AddYears(Convert.ToInt32(f.pDeletionYears));
                if (chkUseContentIntake.Checked)
                {
                    strDeletionDate = deletion.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                }
                else
                {
                    DateTime del = deletion.ToUniversalTime();
                    strDeletionDate = (del.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'"));
                }
			}
			else
			{
				strDeletionDate="";
			}

            
            // MaxVersions is cached here as well as by loadCIMConfiguration, so the script paths
            // also honour it.
            iMaxVersions = f.pCIM_MaxVersions;
            Q1 = "insert into [Configuration] ([Property], [Value]) values ('MaxVersions', ?);";
            cmd.CommandText = Q1;
            cmd.Parameters[0].Value = iMaxVersions.ToString();
            cmd.ExecuteNonQuery();

			Q1 = "insert into [Configuration] ([Property], [Value]) values ('FileBy1', ?);";
			cmd.CommandText = Q1;
			cmd.Parameters[0].Value=f.pFileBy1;
			cmd.ExecuteNonQuery();
			
			Q1 = "insert into [Configuration] ([Property], [Value]) values ('FileBy2', ?);";
			cmd.CommandText = Q1;
			cmd.Parameters[0].Value=f.pFileBy2;
			cmd.ExecuteNonQuery();
			// A level counts as used when its template entry is non-empty; the hierarchy code
			// queries only used levels.
			useFileBy2=f.pFileBy2.Length>0;

			Q1 = "insert into [Configuration] ([Property], [Value]) values ('FileBy3', ?);";
			cmd.CommandText = Q1;
			cmd.Parameters[0].Value=f.pFileBy3;
			cmd.ExecuteNonQuery();
			useFileBy3=f.pFileBy3.Length>0;

			Q1 = "insert into [Configuration] ([Property], [Value]) values ('FileBy4', ?);";
			cmd.CommandText = Q1;
			cmd.Parameters[0].Value=f.pFileBy4;
			cmd.ExecuteNonQuery();
			useFileBy4=f.pFileBy4.Length>0;

			Q1 = "insert into [Configuration] ([Property], [Value]) values ('FileBy5', ?);";
			cmd.CommandText = Q1;
			cmd.Parameters[0].Value=f.pFileBy5;
			cmd.ExecuteNonQuery();
			useFileBy5=f.pFileBy5.Length>0;

			Q1 = "insert into [Configuration] ([Property], [Value]) values ('MainCollection', ?);";
			cmd.CommandText = Q1;
			cmd.Parameters[0].Value=f.pMainCollection;
			cmd.ExecuteNonQuery();

			Q1 = "insert into [Configuration] ([Property], [Value]) values ('MainCollectionId', ?);";
			cmd.CommandText = Q1;
			cmd.Parameters[0].Value=f.pMainCollectionId;
			cmd.ExecuteNonQuery();
			strMainCollectionID=f.pMainCollectionId;

            Q1 = "insert into [Configuration] ([Property], [Value]) values ('DefaultCollectionId', ?);";
			cmd.CommandText = Q1;
			cmd.Parameters[0].Value=f.pDefaultCollectionId;
			cmd.ExecuteNonQuery();
			strDefaultCollectionID=f.pDefaultCollectionId;

            // The password is stored with the other settings; WriteDSXHeader reads it back for
            // each script's login line.
            Q1 = "insert into [Configuration] ([Property], [Value]) values ('Password', ?);";
			cmd.CommandText = Q1;
			cmd.Parameters[0].Value=f.pPassword;
			cmd.ExecuteNonQuery();

			Q1 = "insert into [Configuration] ([Property], [Value]) values ('Subcollections', ?);";
			cmd.CommandText = Q1;
			cmd.Parameters[0].Value=f.pSubcollections.ToString();
			cmd.ExecuteNonQuery();
			bSubCollections=f.pSubcollections;

			Q1 = "insert into [Configuration] ([Property], [Value]) values ('TargetServer', ?);";
			cmd.CommandText = Q1;
			cmd.Parameters[0].Value=f.pTargetServer;
			cmd.ExecuteNonQuery();

            Q1 = "insert into [Configuration] ([Property], [Value]) values ('ProxyServer', ?);";
            cmd.CommandText = Q1;
            cmd.Parameters[0].Value = f.pProxyServer;
            cmd.ExecuteNonQuery();

			Q1 = "insert into [Configuration] ([Property], [Value]) values ('Domain', ?);";
			cmd.CommandText = Q1;
			cmd.Parameters[0].Value=f.pDomain;
			cmd.ExecuteNonQuery();

			Q1 = "insert into [Configuration] ([Property], [Value]) values ('Login', ?);";
			cmd.CommandText = Q1;
			cmd.Parameters[0].Value=f.pUserName;
			cmd.ExecuteNonQuery();

            Q1 = "insert into [Configuration] ([Property], [Value]) values ('HierarchyRequired', ?);";
            cmd.CommandText = Q1;
            cmd.Parameters[0].Value = f.pHierarchyRequired.ToString();
            cmd.ExecuteNonQuery();

            Q1 = "insert into [Configuration] ([Property], [Value]) values ('LoaderPath', ?);";
			cmd.CommandText = Q1;
			cmd.Parameters[0].Value=f.pLoaderPath;
			cmd.ExecuteNonQuery();
			strDSAXESSLOADER=f.pLoaderPath;

			// Each row of the template's table holds Source_Field, Document_Field, Include,
			// IsExpression and ExpressionValue, in that order.
			DataTable dt = f.getDataTable();

			String tmp;
			Q1="insert into [Mapped Fields] (Source_Field, Document_Field, Include, IsExpression, ExpressionValue) values (?,?,?,?,?);";
			cmd.Parameters.Clear();
			// Five parameters match the five ? markers; ODBC binds them by position, so the order
			// in which they are added matters.
			OdbcParameter dv1 = cmd.CreateParameter();
			dv1.ParameterName="@dv1";
			cmd.Parameters.Add(dv1);
			OdbcParameter dv2 = cmd.CreateParameter();
			dv2.ParameterName="@dv2";
			cmd.Parameters.Add(dv2);
			OdbcParameter dv3 = cmd.CreateParameter();
			dv3.ParameterName="@dv3";
			cmd.Parameters.Add(dv3);
			OdbcParameter dv4 = cmd.CreateParameter();
			dv4.ParameterName="@dv4";
			cmd.Parameters.Add(dv4);
			OdbcParameter dv5 = cmd.CreateParameter();
			dv5.ParameterName="@dv5";
			cmd.Parameters.Add(dv5);
			
			for(int i=0;i<dt.Rows.Count;i++)
			{
				tmp = dt.Rows[i].ItemArray[0].ToString();
				if (tmp == null) 
				{
					tmp="";
				}
				cmd.Parameters[0].Value = tmp;
				
				tmp = dt.Rows[i].ItemArray[1].ToString();
				if (tmp == null) 
				{
					tmp="";
				}
				cmd.Parameters[1].Value = tmp;
				
				tmp = dt.Rows[i].ItemArray[2].ToString();
				if (tmp == null) 
				{
					tmp="";
				}
				// Include and IsExpression are passed as the original objects so the database
				// receives their own types, while the text columns go in as strings.
				cmd.Parameters[2].Value = dt.Rows[i].ItemArray[2];

				tmp = dt.Rows[i].ItemArray[3].ToString();
				if (tmp == null) 
				{
					tmp="";
				}
				cmd.Parameters[3].Value = dt.Rows[i].ItemArray[3];
				
				tmp = dt.Rows[i].ItemArray[4].ToString();
				if (tmp == null) 
				{
					tmp="";
				}
				cmd.Parameters[4].Value = tmp;
				
				cmd.CommandText = Q1;
				cmd.ExecuteNonQuery();
            }
			
			dt.Dispose();
			dt=null;
			f.Dispose();
			f=null;
		}
		/// <summary>
		/// Builds the working tables from the staged data: first the distinct source field names,
		/// then [Mapped Properties to Load], one row per file and mapped field that has a target
		/// property and Include set. A source field without such a mapping never reaches the
		/// scripts.
		/// </summary>
		private void RunStoredQueries(OdbcConnection con, OdbcCommand cmd)
		{
			string Q;
			
			Q = "INSERT INTO [Source Fields] ( Source_Field ) SELECT DISTINCT [Customer Data].Source_Field FROM [Customer Data];";
			cmd.CommandText = Q;
			cmd.ExecuteNonQuery();

			Q = "INSERT INTO [Mapped Properties to Load] ( FileName, Source_Field, Source_Value, Document_Field, Include, IsExpression, ExpressionValue ) SELECT [Customer Data].FileName, [Mapped Fields].Source_Field, [Customer Data].Source_Value, [Mapped Fields].Document_Field, [Mapped Fields].Include, [Mapped Fields].IsExpression, [Mapped Fields].ExpressionValue FROM [Customer Data] INNER JOIN [Mapped Fields] ON [Customer Data].Source_Field = [Mapped Fields].Source_Field WHERE ( (([Mapped Fields].Document_Field) Is Not Null) AND (([Mapped Fields].Include)=True)) ORDER BY [Customer Data].FileName, [Mapped Fields].Source_Field;";
			cmd.CommandText = Q;
            // The join query is also echoed to the console.
            Console.WriteLine(Q);
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Writes to the single panel added in the constructor.
		/// </summary>
		private void SetStatusMessage(String msg)
		{
			statusBar1.Panels[0].Text=msg;
		}
		/// <summary>
		/// Fills both file lists from the distinct file names in [Mapped Properties to Load]; a
		/// file with no included mapped field has no row there and is skipped. Both lists get the
		/// same order, which later code relies on by index.
		/// </summary>
		private void getDistinctFileList(OdbcConnection con, OdbcCommand cmd)
		{
			String Q1 = "select distinct [FileName] from [Mapped Properties to Load];";
			cmd.CommandType=CommandType.Text;
			cmd.CommandText=Q1;
			OdbcDataReader dr = cmd.ExecuteReader();
			cmbFilesDSX.Items.Clear();
            cmbFilesLoad.Items.Clear();
			if (dr.HasRows) 
			{
				while (dr.Read())
				{
					cmbFilesDSX.Items.Add(dr.GetString(0));
                    cmbFilesLoad.Items.Add(dr.GetString(0));
				}
			}
			dr.Close();
			dr = null;
		}
		/// <summary>
		/// Script path for list entry ndx: temp folder, index, underscore, file name part and .dsx,
		/// e.g. 3 and C:\in\a.pdf give &lt;temp&gt;\3_a.pdf.dsx. The index keeps same-named files
		/// from different folders apart.
		/// </summary>
		private String GetTempDSXFile(int ndx, String fpath)
		{
			return strTempDirectory 
				+ Path.DirectorySeparatorChar
				+ ndx 
				+ "_" 
				+ fpath.Substring(fpath.LastIndexOf(Path.DirectorySeparatorChar)+1) 
				+ ".dsx";
		}
		/// <summary>
		/// Tree mode: for each listed file that exists at its listed path, writes header,
		/// tree-based navigation and upload commands into its own script and logs missing files;
		/// ProcessDSX then loads and cleans up.
		/// </summary>
		private void GenerateDSX(OdbcConnection con, OdbcCommand cmd)
		{
			string Q1="";
			object fp;
			for (int i=0;i<cmbFilesDSX.Items.Count;i++)
			{
				String tempDSXFile = GetTempDSXFile(i, cmbFilesDSX.Items[i].ToString());
                
                Console.WriteLine("GenerateDSX()");
				// Looks up the expanded filename expression; with no row or an ODBC error the
				// listed name is kept in fp.
				Q1 = "select ExpressionExpanded from [Mapped Properties to Load] where [FileName]=? and [Document_Field]='filename' and IsExpression=-1;";
				Console.WriteLine(Q1);
				cmd.CommandText=Q1;
				cmd.Parameters.Clear();
				cmd.Parameters.AddWithValue("@fname", cmbFilesDSX.Items[i].ToString());
				try
				{
					fp = cmd.ExecuteScalar();
					if (fp == null)
					{
						fp=cmbFilesDSX.Items[i];
					}
				}
				catch (OdbcException)
				{
					fp=cmbFilesDSX.Items[i];
				}
				
				// Tree mode checks only the listed path; a relative name resolves against the
				// current directory.
				if (File.Exists(cmbFilesDSX.Items[i].ToString()))
				{					
					Console.WriteLine(cmbFilesDSX.Items[i]);
					StreamWriter sw = new StreamWriter(tempDSXFile,false);
					
					WriteDSXHeader(sw, con, cmd);
					WriteDSXHierarchySearchInfo(sw, con, cmd, cmbFilesDSX.Items[i].ToString());
					WriteDSXFileInfo(sw, con, cmd, cmbFilesDSX.Items[i].ToString(), i);
					sw.Flush();
					sw.Close();
					sw = null;
				}
				else
				{
					WriteLogMessage("ERROR: File " + cmbFilesDSX.Items[i].ToString() + " does not exist.\r\n",false);
				}
			}
			
			// ProcessDSX runs after every script is written, so loading starts only once the whole
			// list has been processed.
			ProcessDSX();
		}

        /// <summary>
        /// Search mode: a file counts as present at its listed path or, failing that, at its
        /// expanded filename expression. Each present file gets a script whose navigation either
        /// creates missing collections or falls back to the default collection.
        /// </summary>
        private void GenerateDSX2(OdbcConnection con, OdbcCommand cmd)
        {
            string Q1 = "";
            object fp;
            bool bFileExists = false;
            String sHierarchyCheck = "";
            for (int i = 0; i < cmbFilesDSX.Items.Count; i++)
            {
                String fn = cmbFilesDSX.Items[i].ToString();
                String tempDSXFile = GetTempDSXFile(i, fn);

                Console.WriteLine("GenerateDSX2()");
                
                // First check to see if file at specified path exists.
                bFileExists = false;
                if (File.Exists(fn))
                {
                    bFileExists = true;
                }
                else
                {
                    // If not, check for a custom expanded value
                    Q1 = "select ExpressionExpanded from [Mapped Properties to Load] where [FileName]=? and [Document_Field]='filename' and IsExpression=-1;";
                    Console.WriteLine(Q1);
                    cmd.CommandText = Q1;
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@fname", cmbFilesDSX.Items[i].ToString());
                    try
                    {
                        fp = cmd.ExecuteScalar();
                        if (fp != null)
                        {
                            if (File.Exists(fp.ToString()))
                            {
                                bFileExists = true;
                            }
                        }
                    }
                    catch (OdbcException)
                    {}
                }
                if (bFileExists)
                {
                    Console.WriteLine(cmbFilesDSX.Items[i]);
                    StreamWriter sw = new StreamWriter(tempDSXFile, false);

                    // WriteDSXHeader runs first because it refreshes bHierarchyRequired from
                    // [Configuration] before the check below reads it.
                    WriteDSXHeader(sw, con, cmd);
                    bool bProceedWithHierarchy = true;
                    // With hierarchy required, a file whose levels have a gap or an empty level 1
                    // fails the check and is routed to the default-collection navigation.
                    if (bHierarchyRequired)
                    {
                        bProceedWithHierarchy = checkHierarchyFieldAreNonNull(cmd, fn, ref sHierarchyCheck);
                    }
                    else
                    {
                        bProceedWithHierarchy = true;
                    }
                    // Collections are created only when the box is checked and the levels are
                    // unbroken; otherwise a missing collection sends the file to the default
                    // collection.
                    if ((chkCreateHierarchy.Checked == false) || (bProceedWithHierarchy == false))
                    {
                        this.WriteDSXHierarchySearchInfoDefault(sw, con, cmd, fn);
                    }
                    else
                    {
                        WriteDSXHierarchySearchInfo2(sw, con, cmd, fn);
                    }
                    WriteDSXFileInfo(sw, con, cmd, fn, i);
                    sw.Flush();
                    sw.Close();
                    sw = null;
                }
                else
                {
                    WriteLogMessage("ERROR: File does not exist:\r\n    " + fn + "\r\n\r\n", false);
                }
            }
            ProcessDSX();
        }
        /// <summary>
        /// Runs the written scripts one by one through the loader when Upload Files Now is checked,
        /// then removes temp files when Delete Temp Files is checked. Script i pairs with
        /// cmbFilesDSX[i] and cmbFilesLoad[i].
        /// </summary>
        private void ProcessDSX()
        {
            if (chkLoad.Checked)
            {
                // A missing loader returns here, before the cleanup below, so the scripts stay on
                // disk.
                if (!File.Exists(strDSAXESSLOADER))
                {
                    MessageBox.Show(this, "Loader does not exist:\n" + strDSAXESSLOADER + "\nLoading aborted.", "Loader not found", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                else
                {
                    // An error found during validation or script writing discards every script and
                    // loads nothing.
                    if (bErrorsFound)
                    {
                        for (int i = 0; i < cmbFilesDSX.Items.Count; i++)
                        {
                            String tempDSXFile = GetTempDSXFile(i, cmbFilesDSX.Items[i].ToString());
                            File.Delete(tempDSXFile);
                        }
                        MessageBox.Show(this, "Critical data errors found. Files not loaded.\n", "Errors found!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    else
                    {
                        for (int i = 0; i < cmbFilesDSX.Items.Count; i++)
                        {
                            String tempDSXFile = GetTempDSXFile(i, cmbFilesDSX.Items[i].ToString());
                            this.statusBar1.Panels[0].Text = "Loading: " + tempDSXFile;
                            // Refresh and DoEvents keep the status text and window painted while
                            // each loader run blocks the UI thread.
                            this.Refresh();
                            if (File.Exists(tempDSXFile))
                            {
                                // iDelay is in milliseconds; 0 or less runs the scripts back to
                                // back.
                                if (iDelay > 0)
                                {
                                    System.Threading.Thread.Sleep(iDelay);
                                }
                                this.ExecuteDSX(tempDSXFile);
                                Application.DoEvents();
                            }
                            else
                            {
                                MessageBox.Show("Could not find file: " + tempDSXFile);
                            }
                            this.Refresh();
                        }
                    }
                }
            }
            if (chkDeleteTempFiles.Checked)
            {
                if (bBatchMode)
                {
                    Console.WriteLine("Cleaning up...");
                }
                for (int i = 0; i < cmbFilesDSX.Items.Count; i++)
                {
                    try
                    {
                        // Clears the read-only and archive flags on the source file; the source
                        // itself is not deleted here.
                        File.SetAttributes(cmbFilesDSX.Items[i].ToString(), File.GetAttributes(cmbFilesDSX.Items[i].ToString())
                                                                    & ~(FileAttributes.ReadOnly | FileAttributes.Archive));

                        String curTempFile = GetTempDSXFile(i, cmbFilesDSX.Items[i].ToString());
                        if (File.Exists(curTempFile))
                        {
                            File.Delete(curTempFile);
                        }
                        // The loader's log for a script sits beside it with .log in place of .dsx.
                        curTempFile = curTempFile.Replace(".dsx", ".log");
                        if (File.Exists(curTempFile))
                        {
                            File.Delete(curTempFile);
                        }
                        
                        curTempFile = cmbFilesLoad.Items[i].ToString();
                        // The upload copy is deleted only when its path lies under the temp
                        // folder, so a file outside it is never removed here.
                        if ((curTempFile.StartsWith(strTempDirectory))
                            && File.Exists(curTempFile))
                        {
                            File.Delete(curTempFile);
                        }
                        // The per-file log named in the script's writelog line is the upload path
                        // plus .log.
                        curTempFile = cmbFilesLoad.Items[i].ToString() + ".log";
                        if (File.Exists(curTempFile))
                        {
                            File.Delete(curTempFile);
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure on one file is printed and the loop moves on to the next.
                        Console.WriteLine(e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the template's intake settings into fields; public, and called both by
        /// cmdGenerate_Click and at the start of ProcessCIM. It does not set bUseCIM.
        /// </summary>
        public void loadCIMConfiguration(String config_file)
        {
            frmTemplate f = new frmTemplate(config_file);
            f.disableExpirationYears();
            sConfigFile = this.txtTemplateFile.Text;
            sContentIntakeName = f.pCIM_ContentIntakeName;
            sContentIntakeTargetDirectory = f.pCIM_ContentIntakeTargetDirectory;
            sCustomPermissionType = f.pCIM_CustomPermissionType;
            iMaxVersions = f.pCIM_MaxVersions;
            sPermissionType = f.pCIM_PermissionType;
            sProducerEmail = f.pCIM_ProducerEmail;
            sProducerName = f.pCIM_ProducerName;
            sProducerPhone = f.pCIM_ProducerPhone;
            bUseCSV = f.pCIM_UseCSV;
            bSubCollections = f.pSubcollections;
            bUseCustomObject = f.pUseCustomObject;
            sCustomObject = f.pCustomObject;
            f.Dispose();
            f = null;
        }
        /// <summary>
        /// Writes one XML batch for all listed files into a freshly emptied temp folder, copies
        /// each file there under its upload name, hands the folder to CFProcess with a .zip.tmp
        /// target and moves the result into the intake directory as a .zip.
        /// </summary>
        private void ProcessCIM(OdbcConnection con, OdbcCommand cmd)
        {
            string Q1 = "";
            loadCIMConfiguration(txtTemplateFile.Text);

            object fp;
            String sHierarchy = "";

            // Build file of files to scan
            String fileTimestamp = DateTime.Now.Month.ToString() + "-" + DateTime.Now.Day.ToString() + "-" + DateTime.Now.Date.Year.ToString() + "-" + DateTime.Now.Hour.ToString() + "-" + DateTime.Now.Minute.ToString() + "-" + DateTime.Now.Second.ToString() + "-" + DateTime.Now.Millisecond.ToString();
            // The stamp joins local month, day, year, hour, minute, second and millisecond with
            // hyphens and no padding, e.g. orders.csv gives orders_<stamp>; the .xml and .zip
            // names share it.
            String tempXmlFile = Path.GetFileNameWithoutExtension(txtDataFile.Text) + "_" + fileTimestamp;
            String tempXmlFileFullPath = strTempDirectory + Path.DirectorySeparatorChar + tempXmlFile + ".xml";
            String zipFile = tempXmlFile + ".zip";
            // The temp folder is emptied so only this batch's XML and copies are handed on; if the
            // delete fails the run stops with bErrorsFound set.
            if (Directory.Exists(strTempDirectory))
            {
                try
                {
                    Directory.Delete(strTempDirectory, true);
                }
                catch (Exception e)
                {
                    // Files left from an earlier run would go into this package.
                    bErrorsFound = true;
                    WriteLogMessage("ERROR: " + e.Message + "\r\n", false);
                    return;
                }
                // Waits half a second after the recursive delete before recreating the folder.
                System.Threading.Thread.Sleep(500);
                Directory.CreateDirectory(strTempDirectory);
            }
            else
            {
                Directory.CreateDirectory(strTempDirectory);
            }
            // FileShare.Read allows the XML to be read while it is still being written.
            FileStream ciStream = new FileStream(tempXmlFileFullPath,FileMode.Create,FileAccess.Write,FileShare.Read);
            StreamWriter ciScript = new StreamWriter(ciStream);
            ciScript.WriteLine("<?xml version='1.0'?>");
            ciScript.WriteLine("<BULK_TRANSACTION>");
            ciScript.WriteLine("  <CUSTOMER>" + sProducerName + "</CUSTOMER>");
            ciScript.WriteLine("  <PRODUCER>");
            ciScript.WriteLine("    <PRODUCER_EMAIL>" + sProducerEmail + "</PRODUCER_EMAIL>");
            ciScript.WriteLine("    <PRODUCER_PHONE>" + sProducerPhone + "</PRODUCER_PHONE>");
            ciScript.WriteLine("  </PRODUCER>");
            ciScript.WriteLine("  <BATCH>");
            // Batch id is a fixed prefix plus the current tick count.
            ciScript.WriteLine("    <BATCH_ID>RalraVio_CI_" + System.DateTime.Now.Ticks.ToString() + "</BATCH_ID>");
            ciScript.WriteLine("    <LOAD>");
            ciScript.Flush();
            ciStream.Flush();

            for (int i = 0; i < cmbFilesDSX.Items.Count; i++)
            {
                Q1 = "select ExpressionExpanded from [Mapped Properties to Load] where [FileName]=? and [Document_Field]='filename' and IsExpression=-1;";
                cmd.CommandText = Q1;
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@fname", cmbFilesDSX.Items[i].ToString());
                try
                {
                    fp = cmd.ExecuteScalar();
                    if (fp == null)
                    {
                        fp = cmbFilesDSX.Items[i];
                    }
                }
                catch (OdbcException)
                {
                    fp = cmbFilesDSX.Items[i];
                }
                // Unlike GenerateDSX2, a file is included only when it exists at its listed path.
                if (File.Exists(cmbFilesDSX.Items[i].ToString()))
                {
                    Console.WriteLine(cmbFilesDSX.Items[i]);
                    sHierarchy = "";
                    // The return value is ignored: a file with a gap in its levels gets an empty
                    // folder string.
                    this.checkHierarchyFieldAreNonNull(cmd, cmbFilesDSX.Items[i].ToString(), ref sHierarchy);
                    // For the CI spec, top level subcollections must only use 
                    // the first letter of the given collection.
                    if ((bSubCollections) && (sHierarchy.Equals("") == false))
                    {
                        // With subcollections the folder gains the upper-cased first letter as a
                        // top level, e.g. north/Q1 becomes N/north/Q1.
                        sHierarchy = sHierarchy.Substring(0,1).ToUpper() + "/" + sHierarchy;
                    }
                    
                    this.WriteCIMFileInfo(ciScript, con, cmd, cmbFilesDSX.Items[i].ToString(), i, sHierarchy, sPermissionType, sCustomPermissionType);
                    ciScript.Flush();
                    ciStream.Flush();
                }
                else
                {
                    WriteLogMessage("ERROR: File does not exist:\r\n    " + cmbFilesDSX.Items[i].ToString() + "\r\n\r\n", false);
                }
            }

            ciScript.WriteLine("    </LOAD>");
            ciScript.WriteLine("  </BATCH>");
            ciScript.WriteLine("</BULK_TRANSACTION>");
            ciScript.Close();
            ciStream.Close();
            ciScript = null;
            ciStream = null;
            
            try
            {
                // After CFProcess returns, the code looks for the .zip.tmp in the temp folder;
                // when it is absent nothing reaches the intake directory and no error is raised.
                new CFProcess(strTempDirectory, strTempDirectory + Path.DirectorySeparatorChar + zipFile + ".tmp", "*.*", true);
                // File.Move does not overwrite, so an older package with the same name is deleted
                // first.
                if (File.Exists(sContentIntakeTargetDirectory + Path.DirectorySeparatorChar + zipFile))
                {
                    File.Delete(sContentIntakeTargetDirectory + Path.DirectorySeparatorChar + zipFile);
                }
                if (File.Exists(strTempDirectory + Path.DirectorySeparatorChar + zipFile + ".tmp"))
                {
                    // The package moves under the .tmp name and is renamed only afterwards, so the
                    // final .zip name appears in the intake directory only after its content has
                    // arrived.
                    File.Move(strTempDirectory + Path.DirectorySeparatorChar + zipFile + ".tmp", sContentIntakeTargetDirectory + Path.DirectorySeparatorChar + zipFile + ".tmp");
                    File.Move(sContentIntakeTargetDirectory + Path.DirectorySeparatorChar + zipFile + ".tmp", sContentIntakeTargetDirectory + Path.DirectorySeparatorChar + zipFile);
                    WriteLogMessage("Wrote " + sContentIntakeTargetDirectory + Path.DirectorySeparatorChar + zipFile + "\r\n", false);
                }
                // Clean up    
                foreach (String file in Directory.EnumerateFiles(strTempDirectory))
                {
                    // Only files directly in the temp folder are removed; EnumerateFiles does not
                    // descend into subfolders.
                    File.Delete(file);
                }
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(this, e.Message, "Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        
        /// <summary>
        /// Runs the loader with the script path as its only, quoted argument and blocks until it
        /// exits, so the next script starts only after the previous one has finished.
        /// </summary>
        private void ExecuteDSX(String dsxFile)
		{
            if (bBatchMode)
            {
                Console.WriteLine("Processing " + dsxFile);
            }
			Process p = new Process();
			p.StartInfo.WindowStyle= ProcessWindowStyle.Minimized;
			// The working directory is the data file's folder, e.g. D:\in\orders.csv gives D:\in.
			p.StartInfo.WorkingDirectory = txtDataFile.Text.Substring(0, txtDataFile.Text.LastIndexOf(Path.DirectorySeparatorChar));
            p.StartInfo.FileName = strDSAXESSLOADER;
			p.StartInfo.Arguments = "\"" + dsxFile + "\"";
			p.StartInfo.CreateNoWindow = true;
			p.Start();
			p.WaitForInputIdle();
			p.WaitForExit();
			p.Close();
			p.Dispose();
		}
		
		/// <summary>
		/// Writes the connection part every script starts with: server, optional proxy and domain,
		/// clash prompt off, login, local folder and error dialogs off. It also refreshes
		/// bHierarchyRequired as a side effect.
		/// </summary>
		private void WriteDSXHeader(StreamWriter sw, OdbcConnection con, OdbcCommand mc)
		{
			String Q1 = null;
			mc.CommandType=CommandType.Text;
			String value = "";
            
            Q1 = "select [Value] from [Configuration] where [Property]='HierarchyRequired';";
            mc.CommandText = Q1;
            try
            {
                value = mc.ExecuteScalar().ToString();
            }
            catch (Exception)
            {}
            // A missing HierarchyRequired row leaves value empty through the catch, and the field
            // keeps its current value.
            if (value.Equals("") == false)
            {
                bHierarchyRequired = Convert.ToBoolean(value);
            }
            
            Q1 = "select [Value] from [Configuration] where [Property]='TargetServer';";
			mc.CommandText=Q1;
			// TargetServer must exist; unlike proxy and domain it has no fallback.
			value = mc.ExecuteScalar().ToString();
			sw.WriteLine("setparam server " + value);
            
            Q1 = "select [Value] from [Configuration] where [Property]='ProxyServer';";
            mc.CommandText = Q1;
            // Without a ProxyServer row ExecuteScalar returns null, ToString throws and the catch
            // leaves the proxy line out.
            try
            {
                value = mc.ExecuteScalar().ToString();
                if (value.Trim().Length > 0)
                {
                    sw.WriteLine("setparam proxy " + value);
                }
            }
            catch (NullReferenceException)
            {}
            
            Q1 = "select [Value] from [Configuration] where [Property]='Domain';";
			mc.CommandText=Q1;
            try
            {
                value = mc.ExecuteScalar().ToString();
                if (value.Trim().Length > 0)
                {
                    sw.WriteLine("setparam Domain " + value);
                }
            }
            catch (NullReferenceException)
            {}

            sw.WriteLine("setparam extend_uploadclashprompt 0");

			Q1 = "select [Value] from [Configuration] where [Property]='Login';";
			mc.CommandText=Q1;
			String userName = mc.ExecuteScalar().ToString();
            Q1 = "select [Value] from [Configuration] where [Property]='Password';";
            mc.CommandText = Q1;
            String passWord = mc.ExecuteScalar().ToString();
            sw.WriteLine("login \"" + userName + "\" \"" + passWord + "\"");
			// lcd points at the load path; WriteDSXFileInfo later switches to the temp folder
			// before each put.
			sw.WriteLine("lcd " + "\"" + txtLoadPath.Text + "\"");
			sw.WriteLine("Errordlg off");
		}
        /// <summary>
        /// Reads levels 1 to 5 of a file from [Hierarchy] and reports whether they form an unbroken
        /// chain from level 1. On success sHierarchy becomes the levels joined by slashes;
        /// otherwise it is emptied.
        /// </summary>
        private bool checkHierarchyFieldAreNonNull(OdbcCommand mc, String fn, ref String sHierarchy)
        {
            bool bProceedWithHierarchy = true;
            mc.CommandType = CommandType.Text;
            String Q0 = "select [FileBy1] from [Hierarchy] where [FileName]=?;";
            mc.CommandText = Q0;
            mc.Parameters.Clear();
			// The @fn parameter set here stays on the command, so the queries for levels 2 to 5
			// reuse it.
			mc.Parameters.AddWithValue("@fn",fn);
			Object fb = mc.ExecuteScalar();
			// A file without a [Hierarchy] row yields null and so an empty level 1, which fails
			// the check.
			String sFileBy1 = (fb==null) ? "" : fb.ToString().Trim();
			String sFileBy2 = "";
			if (useFileBy2)
			{
                try
                {
                    Q0 = "select [FileBy2] from [Hierarchy] where [FileName]=?;";
                    mc.CommandText = Q0;
                    fb = mc.ExecuteScalar();
                    sFileBy2 = (fb == null) ? "" : fb.ToString().Trim();
                }
                catch (NullReferenceException)
                { }
			}
			String sFileBy3 = "";
			if (useFileBy3)
			{
                try
                {
                    Q0 = "select [FileBy3] from [Hierarchy] where [FileName]=?;";
                    mc.CommandText = Q0;
                    fb = mc.ExecuteScalar();
                    sFileBy3 = (fb == null) ? "" : fb.ToString().Trim();
                }
                catch (NullReferenceException)
                { }
			}
			String sFileBy4 = "";
			if (useFileBy4)
			{
                try
                {
                    Q0 = "select [FileBy4] from [Hierarchy] where [FileName]=?;";
                    mc.CommandText = Q0;
                    fb = mc.ExecuteScalar();
                    sFileBy4 = (fb == null) ? "" : fb.ToString().Trim();
                }
                catch (NullReferenceException)
                { }
			}
			String sFileBy5 = "";
			if (useFileBy5)
			{
                try
                {
                    Q0 = "select [FileBy5] from [Hierarchy] where [FileName]=?;";
                    mc.CommandText = Q0;
                    fb = mc.ExecuteScalar();
                    sFileBy5 = (fb == null) ? "" : fb.ToString().Trim();
                }
                catch (NullReferenceException)
                {}
			}

            // Checks run from the deepest level, e.g. levels North, empty, Q1 fail at the test of
            // level 3 against level 2, and an empty level 1 always fails.
            if ((! sFileBy5.Equals("")) && sFileBy4.Equals(""))
            {
                bProceedWithHierarchy = false;
            }
            else if ((! sFileBy4.Equals("")) && sFileBy3.Equals(""))
            {
                bProceedWithHierarchy = false;
            }
            else if ((! sFileBy3.Equals("")) && sFileBy2.Equals(""))
            {
                bProceedWithHierarchy = false;
            }
            else if ((! sFileBy2.Equals("")) && sFileBy1.Equals(""))
            {
                bProceedWithHierarchy = false;
            }
            else if (sFileBy1.Equals(""))
            {
                bProceedWithHierarchy = false;
            }
            if (bProceedWithHierarchy)
            {
                // A value's own slashes become dashes, e.g. North and A/B give North/A-B, so a
                // value cannot add a folder level of its own.
                if (sFileBy1.Equals("") == false)
                {
                    sHierarchy = sFileBy1.Replace('/', '-');
                }
                if (sFileBy2.Equals("") == false)
                {
                    sHierarchy += ("/" + sFileBy2.Replace('/', '-'));
                }
                if (sFileBy3.Equals("") == false)
                {
                    sHierarchy += ("/" + sFileBy3.Replace('/', '-'));
                }
                if (sFileBy4.Equals("") == false)
                {
                    sHierarchy += ("/" + sFileBy4.Replace('/', '-'));
                }
                if (sFileBy5.Equals("") == false)
                {
                    sHierarchy += ("/" + sFileBy5.Replace('/', '-'));
                }
            }
            else
            {
                sHierarchy = "";
            }
            return bProceedWithHierarchy;
        }
        /// <summary>
        /// Tree-mode navigation: resolves each level value from [Hierarchy] to a node of the loaded
        /// tree and writes a cd to its Tag, starting from the main collection. A missing node sets
        /// bErrorsFound and stops writing navigation, which later blocks loading in ProcessDSX.
        /// </summary>
        private void WriteDSXHierarchySearchInfo(StreamWriter sw,OdbcConnection con, OdbcCommand mc, String fn)
		{
			TreeNode nSubCollection=null;
			TreeNode nLevel1=null;
			TreeNode nLevel2=null;
			TreeNode nLevel3=null;
			TreeNode nLevel4=null;
			TreeNode nLevel5=null;
			
			mc.CommandType=CommandType.Text;
			String Q0 = "select [Value] from [Configuration] where [Property]='Subcollections';";
			mc.CommandText = Q0;
			Object value = mc.ExecuteScalar();
			// No Subcollections row counts as true.
			String sSubCollections= (value==null) ? "true" : value.ToString();
			
			Q0 = "select [FileBy1] from [Hierarchy] where [FileName]=?;";
			mc.CommandText = Q0;
			mc.Parameters.Clear();
			// The parameter set here is reused by the level queries below.
			mc.Parameters.AddWithValue("@fn",fn);
			value = mc.ExecuteScalar();
			String sFileBy1 = (value==null) ? "" : value.ToString();

			if (useFileBy2)
			{
				Q0 = "select [FileBy2] from [Hierarchy] where [FileName]=?;";
				mc.CommandText = Q0;
				value = mc.ExecuteScalar();
			}
			else
			{
				value=null;
			}
			String sFileBy2 = (value==null) ? "" : value.ToString();

			if (useFileBy3)
			{
				Q0 = "select [FileBy3] from [Hierarchy] where [FileName]=?;";
				mc.CommandText = Q0;
				value = mc.ExecuteScalar();
			}
			else
			{
				value=null;
			}
			String sFileBy3 = (value==null) ? "" : value.ToString();

			if (useFileBy4)
			{
				Q0 = "select [FileBy4] from [Hierarchy] where [FileName]=?;";
				mc.CommandText = Q0;
				value = mc.ExecuteScalar();
			}
			else
			{
				value=null;
			}
			String sFileBy4 = (value==null) ? "" : value.ToString();

			if (useFileBy5)
			{
				Q0 = "select [FileBy5] from [Hierarchy] where [FileName]=?;";
				mc.CommandText = Q0;
				value = mc.ExecuteScalar();
			}
			else
			{
				value=null;
			}
			String sFileBy5 = (value==null) ? "" : value.ToString();

			Q0 = "select [Value] from [Configuration] where [Property]='MainCollectionId';";
			mc.CommandText = Q0;
			String sMainCollectionId = mc.ExecuteScalar().ToString();
			// The load root is the main collection id prefixed with c, e.g. id 42 gives c42.
			sw.WriteLine("let loadRoot = \"c" + sMainCollectionId + "\"");
			sw.WriteLine("cd \"%loadRoot%\"");
			
			
			if (sSubCollections.ToLower().Equals("true"))
			{
				// The subcollection node is looked up by the first character of the level-1 value,
				// e.g. North under N; an empty level 1 jumps straight to :TreeEnd.
				if (!sFileBy1.Equals(""))
				{
					String sSubCollection = sFileBy1.Substring(0,1);
					nSubCollection = dst.ds_getNodeByNodeTitle(sSubCollection, true);
					if (nSubCollection != null) 
					{
						sw.WriteLine("cd \"" + nSubCollection.Tag + "\"");
					}
					else
					{
                        bErrorsFound = true;
						WriteLogMessage("ERROR: Could not find subcollection node: " + sSubCollection + "\r\n", false);
						return;
					}
				}
				else
				{
					sw.WriteLine("goto TreeEnd");
				}
			}
						
			if (!sFileBy1.Equals(""))
			{
				// With subcollections level 1 is looked up among the children of that node;
				// without them through ds_getNodeByNodeTitle instead.
				if (sSubCollections.ToLower().Equals("true"))
				{
					nLevel1 = dst.ds_getChildNodeByNodeTitle(nSubCollection, sFileBy1, true);
				}
				else
				{
					nLevel1 = dst.ds_getNodeByNodeTitle(sFileBy1, true);
				}
				if (nLevel1 == null)
				{
                    bErrorsFound = true;
					WriteLogMessage("ERROR: Could not find level 1 node: " + sFileBy1 + "\r\n", false);
					return;
				}
				sw.WriteLine("cd \"" + nLevel1.Tag + "\"");
				
				// Deeper levels are resolved only when every shallower one was found, each as a
				// child of the previous node.
				if (!sFileBy2.Equals(""))
				{
					nLevel2 = dst.ds_getChildNodeByNodeTitle(nLevel1, sFileBy2, true);
					if (nLevel2 == null)
					{
                        bErrorsFound = true;
						WriteLogMessage("ERROR: Could not find level 2 node: " + sFileBy2 + "\r\n", false);
						return;
					}
					sw.WriteLine("cd \"" + nLevel2.Tag + "\"");
					
					if (!sFileBy3.Equals(""))
					{
						nLevel3 = dst.ds_getChildNodeByNodeTitle(nLevel2, sFileBy3, true);
						if (nLevel3 == null)
						{
                            bErrorsFound = true;
							WriteLogMessage("ERROR: Could not find level 3 node: " + sFileBy3 + "\r\n", false);
							return;
						}
						sw.WriteLine("cd \"" + nLevel3.Tag + "\"");
						
						if (!sFileBy4.Equals(""))
						{
							nLevel4 = dst.ds_getChildNodeByNodeTitle(nLevel3, sFileBy4, true);
							if (nLevel4 == null)
							{
                                bErrorsFound = true;
								WriteLogMessage("ERROR: Could not find level 4 node: " + sFileBy4 + "\r\n", false);
								return;
							}
							sw.WriteLine("cd \"" + nLevel4.Tag + "\"");
							
							if (!sFileBy5.Equals(""))
							{
								nLevel5 = dst.ds_getChildNodeByNodeTitle(nLevel4, sFileBy5, true);
								if (nLevel5 == null)
								{
                                    bErrorsFound = true;
									WriteLogMessage("ERROR: Could not find level 5 node: " + sFileBy5 + "\r\n", false);
									return;
								}
								sw.WriteLine("cd \"" + nLevel5.Tag + "\"");
							}
						}
					}
				}
			}
			sw.WriteLine(":TreeEnd");
		}
        /// <summary>
        /// Search-mode navigation that never creates collections: each level emits a title search
        /// and enters the first hit, and on no hit enters the default collection and jumps to the
        /// end. An empty level stops the chain with goto TreeEnd, so the file is put wherever
        /// navigation had reached.
        /// </summary>
        private void WriteDSXHierarchySearchInfoDefault(StreamWriter sw, OdbcConnection con, OdbcCommand mc, String fn)
        {
            bool bProceedWithHierarchy = false;
            mc.CommandType = CommandType.Text;
            String Q0;
            String sSubCollections = "true";

            Q0 = "select [Value] from [Configuration] where [Property]='Subcollections';";
            mc.CommandText = Q0;
            // The level entries read here are field names or quoted constants from
            // [Configuration], not per-file values; each is turned into this file's value below.
            sSubCollections = mc.ExecuteScalar().ToString();

            Q0 = "select [Value] from [Configuration] where [Property]='FileBy1';";
            mc.CommandText = Q0;
            String sFileBy1 = mc.ExecuteScalar().ToString();

            String sFileBy2 = "";
            if (useFileBy2)
            {
                try
                {
                    Q0 = "select [Value] from [Configuration] where [Property]='FileBy2';";
                    mc.CommandText = Q0;
                    sFileBy2 = mc.ExecuteScalar().ToString();
                }
                catch (NullReferenceException)
                {}
            }
            String sFileBy3 = "";
            if (useFileBy3)
            {
                try
                {
                    Q0 = "select [Value] from [Configuration] where [Property]='FileBy3';";
                    mc.CommandText = Q0;
                    sFileBy3 = mc.ExecuteScalar().ToString();
                }
                catch (NullReferenceException)
                { }
            }
            String sFileBy4 = "";
            if (useFileBy4)
            {
                try
                {
                    Q0 = "select [Value] from [Configuration] where [Property]='FileBy4';";
                    mc.CommandText = Q0;
                    sFileBy4 = mc.ExecuteScalar().ToString();
                }
                catch (NullReferenceException)
                { }
            }
            String sFileBy5 = "";
            if (useFileBy5)
            {
                try
                {
                    Q0 = "select [Value] from [Configuration] where [Property]='FileBy5';";
                    mc.CommandText = Q0;
                    sFileBy5 = mc.ExecuteScalar().ToString();
                }
                catch (NullReferenceException)
                { }
            }
            Q0 = "select [Value] from [Configuration] where [Property]='MainCollectionId';";
            mc.CommandText = Q0;
            String sMainCollectionId = mc.ExecuteScalar().ToString();
            sw.WriteLine("let loadRoot = \"c" + sMainCollectionId + "\"");
            Q0 = "select [Value] from [Configuration] where [Property]='DefaultCollectionId';";
            mc.CommandText = Q0;
            String sDefaultCollectionId = mc.ExecuteScalar().ToString();
            // DefaultDir is the fallback collection, c plus DefaultCollectionId.
            sw.WriteLine("let DefaultDir = \"c" + sDefaultCollectionId + "\"");
            sw.WriteLine("cd \"%loadRoot%\"");
            // Parameter 0 is the file and parameter 1 the field name; the later levels replace
            // only parameter 1.
            mc.Parameters.Clear();
            mc.Parameters.AddWithValue("@fn", fn);
            mc.Parameters.AddWithValue("@fb", sFileBy1);
            // The subcollection title is the upper-cased first letter of this file's level-1
            // value, e.g. north gives N.
            if (sSubCollections.ToLower().Equals("true"))
			{
                String sSubCollection="";
                Q0 = "SELECT [Customer Data].Source_Value FROM [Customer Data] WHERE ((([Customer Data].FileName)=?) AND (([Customer Data].Source_Field)=?));";
                mc.CommandText = Q0;
                try
                {
                    sSubCollection = mc.ExecuteScalar().ToString();
                }
                catch (NullReferenceException)
                { }
                // A missing or blank value skips all navigation through goto TreeEnd.
                if (sSubCollection.Trim().Equals("") == false)
                {
                    bProceedWithHierarchy = true;
                                        
                    sw.WriteLine("let SubCollection = 1");
                    sw.WriteLine(":SubCollection");
                    sw.WriteLine("search \"title=" + EscapeScriptValue(sSubCollection.Substring(0, 1).ToUpper()) + "\" entity=Collection max_hits=1");
                    sw.WriteLine("if %DSSearchHitCount% >= 1 then");        // Collection found, cd to it and continue
                    sw.WriteLine("goto SubCollectionCD");
                    sw.WriteLine("if %DSSearchHitCount% < 1 then");
                    sw.WriteLine("goto SubCollectionDefault");              // Collection not found, stay in default
                    sw.WriteLine(":SubCollectionCD");
                    sw.WriteLine("cd %DSSearchHit-1%");
                    sw.WriteLine("goto NextLevel");
                    sw.WriteLine(":SubCollectionDefault");
                    sw.WriteLine("cd \"%DefaultDir%\"");
                    sw.WriteLine("goto DefaultDir");
                    sw.WriteLine(":NextLevel");
                }
                else
                {
                    bProceedWithHierarchy = false;
				    sw.WriteLine("goto TreeEnd");
                }
			}

            if (sFileBy1.Trim().Equals("") == false)
            {
                String sLevel1 = "";
                // An entry starting with a quote is a constant and loses its outer characters,
                // e.g. Archive in quotes gives Archive; otherwise the entry names a source field
                // whose value for this file is looked up.
                if (sFileBy1.StartsWith("\""))
                {
                    sLevel1 =sFileBy1.Substring(1, sFileBy1.Length - 2);
                }
                else 
                {
                    Q0 = "SELECT [Customer Data].Source_Value FROM [Customer Data] WHERE ((([Customer Data].FileName)=?) AND (([Customer Data].Source_Field)=?));";
                    mc.CommandText = Q0;
                    try
                    {
                        sLevel1 = mc.ExecuteScalar().ToString();
                    }
                    catch (NullReferenceException)
                    { }
                }
                // Escaping doubles quotes and turns line breaks into spaces, so the value stays
                // inside the quoted search term on one script line.
                sLevel1 = EscapeScriptValue(sLevel1);
                if (sLevel1.Trim().Equals("") == false)
                {
                    bProceedWithHierarchy = true;
                    sw.WriteLine("let Level1 = 1");
                    sw.WriteLine(":Level1Collection");
                    sw.WriteLine("search \"title=" + sLevel1 + "\" entity=Collection max_hits=1");
                    sw.WriteLine("if %DSSearchHitCount% >= 1 then");        // Collection found, cd to it and continue
                    sw.WriteLine("goto Level1CollectionCD");
                    sw.WriteLine("if %DSSearchHitCount% < 1 then");
                    sw.WriteLine("goto Level1CollectionDefault");           // Collection not found, stay in default
                    sw.WriteLine(":Level1CollectionCD");
                    sw.WriteLine("cd %DSSearchHit-1%");
                    sw.WriteLine("goto Level1CollectionEnd");
                    sw.WriteLine(":Level1CollectionDefault");
                    sw.WriteLine("cd \"%DefaultDir%\"");
                    sw.WriteLine("goto DefaultDir");
                    sw.WriteLine(":Level1CollectionEnd");
                }
                else
                {
                    bProceedWithHierarchy = false;
                    sw.WriteLine("goto TreeEnd");
                }
            }
            else
            {
                bProceedWithHierarchy = false;
                sw.WriteLine("goto TreeEnd");
            }
            
            // A deeper level is written only while every earlier one produced a value; once the
            // chain stops, each later block just adds another goto TreeEnd.
            if ((sFileBy2.Trim().Equals("") == false) && (bProceedWithHierarchy != false))
            {
                String sLevel2 = "";
                if (sFileBy2.StartsWith("\""))
                {
                    sLevel2 = sFileBy2.Substring(1, sFileBy2.Length - 2);
                }
                else
                {
                    Q0 = "SELECT [Customer Data].Source_Value FROM [Customer Data] WHERE ((([Customer Data].FileName)=?) AND (([Customer Data].Source_Field)=?));";
                    mc.CommandText = Q0;
                    mc.Parameters[1].Value=sFileBy2;
                    try
                    {
                        sLevel2 = mc.ExecuteScalar().ToString();
                    }
                    catch (NullReferenceException)
                    { }
                }
                sLevel2 = EscapeScriptValue(sLevel2);
                if (sLevel2.Trim().Equals("") == false)
                {
                    bProceedWithHierarchy = true;
                    sw.WriteLine("let Level2 = 1");
                    sw.WriteLine(":Level2Collection");
                    sw.WriteLine("search \"title=" + sLevel2 + "\" entity=Collection max_hits=1");
                    sw.WriteLine("if %DSSearchHitCount% >= 1 then");        // Collection found, cd to it and continue
                    sw.WriteLine("goto Level2CollectionCD");
                    sw.WriteLine("if %DSSearchHitCount% < 1 then");
                    sw.WriteLine("goto Level2CollectionDefault");           // Collection not found, stay in default
                    sw.WriteLine(":Level2CollectionCD");
                    sw.WriteLine("cd %DSSearchHit-1%");
                    sw.WriteLine("goto Level2CollectionEnd");
                    sw.WriteLine(":Level2CollectionDefault");
                    sw.WriteLine("cd \"%DefaultDir%\"");
                    sw.WriteLine("goto DefaultDir");
                    sw.WriteLine(":Level2CollectionEnd");
                }
                else
                {
                    bProceedWithHierarchy = false;
                    sw.WriteLine("goto TreeEnd");
                }
            }
            else
            {
                bProceedWithHierarchy = false;
                sw.WriteLine("goto TreeEnd");
            }
            
            if ((sFileBy3.Trim().Equals("") == false) && (bProceedWithHierarchy != false))
            {
                String sLevel3 = "";
                if (sFileBy3.StartsWith("\""))
                {
                    sLevel3 = sFileBy3.Substring(1, sFileBy3.Length - 2);
                }
                else
                {
                    Q0 = "SELECT [Customer Data].Source_Value FROM [Customer Data] WHERE ((([Customer Data].FileName)=?) AND (([Customer Data].Source_Field)=?));";
                    mc.CommandText = Q0;
                    mc.Parameters[1].Value = sFileBy3; 
                    try
                    {
                        sLevel3 = mc.ExecuteScalar().ToString();
                    }
                    catch (NullReferenceException)
                    { }
                }
                sLevel3 = EscapeScriptValue(sLevel3);
                if (sLevel3.Trim().Equals("") == false)
                {
                    bProceedWithHierarchy = true;
                    sw.WriteLine("let Level3 = 1");
                    sw.WriteLine(":Level3Collection");
                    sw.WriteLine("search \"title=" + sLevel3 + "\" entity=Collection max_hits=1");
                    sw.WriteLine("if %DSSearchHitCount% >= 1 then");        // Collection found, cd to it and continue
                    sw.WriteLine("goto Level3CollectionCD");
                    sw.WriteLine("if %DSSearchHitCount% < 1 then");
                    sw.WriteLine("goto Level3CollectionDefault");           // Collection not found, stay in default
                    sw.WriteLine(":Level3CollectionCD");
                    sw.WriteLine("cd %DSSearchHit-1%");
                    sw.WriteLine("goto Level3CollectionEnd");
                    sw.WriteLine(":Level3CollectionDefault");
                    sw.WriteLine("cd \"%DefaultDir%\"");
                    sw.WriteLine("goto DefaultDir");
                    sw.WriteLine(":Level3CollectionEnd");
                }
                else
                {
                    bProceedWithHierarchy = false;
                    sw.WriteLine("goto TreeEnd");
                }
            }
            else
            {
                bProceedWithHierarchy = false;
                sw.WriteLine("goto TreeEnd");
            }
            
            if ((sFileBy4.Trim().Equals("") == false) && (bProceedWithHierarchy != false))
            {
                String sLevel4 = "";
                if (sFileBy4.StartsWith("\""))
                {
                    sLevel4 = sFileBy4.Substring(1, sFileBy4.Length - 2);
                }
                else
                {
                    Q0 = "SELECT [Customer Data].Source_Value FROM [Customer Data] WHERE ((([Customer Data].FileName)=?) AND (([Customer Data].Source_Field)=?));";
                    mc.CommandText = Q0;
                    mc.Parameters[1].Value = sFileBy4;
                    try
                    {
                        sLevel4 = mc.ExecuteScalar().ToString();
                    }
                    catch (NullReferenceException)
                    { }
                }
                sLevel4 = EscapeScriptValue(sLevel4);
                if (sLevel4.Trim().Equals("") == false)
                {
                    bProceedWithHierarchy = true;
                    sw.WriteLine("let Level4 = 1");
                    sw.WriteLine(":Level4Collection");
                    sw.WriteLine("search \"title=" + sLevel4 + "\" entity=Collection max_hits=1");
                    sw.WriteLine("if %DSSearchHitCount% >= 1 then");        // Collection found, cd to it and continue
                    sw.WriteLine("goto Level4CollectionCD");
                    sw.WriteLine("if %DSSearchHitCount% < 1 then");
                    sw.WriteLine("goto Level4CollectionDefault");           // Collection not found, stay in default
                    sw.WriteLine(":Level4CollectionCD");
                    sw.WriteLine("cd %DSSearchHit-1%");
                    sw.WriteLine("goto Level4CollectionEnd");
                    sw.WriteLine(":Level4CollectionDefault");
                    sw.WriteLine("cd \"%DefaultDir%\"");
                    sw.WriteLine("goto DefaultDir");
                    sw.WriteLine(":Level4CollectionEnd");
                }
                else
                {
                    bProceedWithHierarchy = false;
                    sw.WriteLine("goto TreeEnd");
                }
            }
            else
            {
                bProceedWithHierarchy = false;
                sw.WriteLine("goto TreeEnd");
            }

            if ((sFileBy5.Trim().Equals("") == false) && (bProceedWithHierarchy != false))
            {
                String sLevel5 = "";
                if (sFileBy5.StartsWith("\""))
                {
                    sLevel5 = sFileBy5.Substring(1, sFileBy5.Length - 2);
                }
                else
                {
                    Q0 = "SELECT [Customer Data].Source_Value FROM [Customer Data] WHERE ((([Customer Data].FileName)=?) AND (([Customer Data].Source_Field)=?));";
                    mc.CommandText = Q0;
                    mc.Parameters[1].Value = sFileBy5;
                    try
                    {
                        sLevel5 = mc.ExecuteScalar().ToString();
                    }
                    catch (NullReferenceException)
                    { }
                }
                sLevel5 = EscapeScriptValue(sLevel5);
                if (sLevel5.Trim().Equals("") == false)
                {
                    bProceedWithHierarchy = true;
                    sw.WriteLine("let Level5 = 1");
                    sw.WriteLine(":Level5Collection");
                    sw.WriteLine("search \"title=" + sLevel5 + "\" entity=Collection max_hits=1");
                    sw.WriteLine("if %DSSearchHitCount% >= 1 then");        // Collection found, cd to it and continue
                    sw.WriteLine("goto Level5CollectionCD");
                    sw.WriteLine("if %DSSearchHitCount% < 1 then");
                    sw.WriteLine("goto Level5CollectionDefault");           // Collection not found, stay in default
                    sw.WriteLine(":Level5CollectionCD");
                    sw.WriteLine("cd %DSSearchHit-1%");
                    sw.WriteLine("goto Level5CollectionEnd");
                    sw.WriteLine(":Level5CollectionDefault");
                    sw.WriteLine("cd \"%DefaultDir%\"");
                    sw.WriteLine("goto DefaultDir");
                    sw.WriteLine(":Level5CollectionEnd");
                }
                else
                {
                    bProceedWithHierarchy = false;
                    sw.WriteLine("goto TreeEnd");
                }
            }
            else
            {
                bProceedWithHierarchy = false;
                sw.WriteLine("goto TreeEnd");
            }
            // Both labels close the block, so a jump to either one continues with the upload
            // commands written next.
            sw.WriteLine(":TreeEnd");
            sw.WriteLine(":DefaultDir");
        }
        /// <summary>
        /// Search-mode navigation that builds missing collections: like the default variant, but a
        /// level with no search hit is created with mkdir and entered through %DSHandle%, so
        /// navigation goes on to the next level instead of falling back.
        /// </summary>
        private void WriteDSXHierarchySearchInfo2(StreamWriter sw, OdbcConnection con, OdbcCommand mc, String fn)
        {
            bool bProceedWithHierarchy = false;
            mc.CommandType = CommandType.Text;
            String Q0;
            String sSubCollections = "true";

            Q0 = "select [Value] from [Configuration] where [Property]='Subcollections';";
            mc.CommandText = Q0;
            sSubCollections = mc.ExecuteScalar().ToString();

            Q0 = "select [Value] from [Configuration] where [Property]='FileBy1';";
            mc.CommandText = Q0;
            String sFileBy1 = mc.ExecuteScalar().ToString();

            String sFileBy2 = "";
            if (useFileBy2)
            {
                try
                {
                    Q0 = "select [Value] from [Configuration] where [Property]='FileBy2';";
                    mc.CommandText = Q0;
                    sFileBy2 = mc.ExecuteScalar().ToString();
                }
                catch (NullReferenceException)
                { }
            }
            String sFileBy3 = "";
            if (useFileBy3)
            {
                try
                {
                    Q0 = "select [Value] from [Configuration] where [Property]='FileBy3';";
                    mc.CommandText = Q0;
                    sFileBy3 = mc.ExecuteScalar().ToString();
                }
                catch (NullReferenceException)
                { }
            }
            String sFileBy4 = "";
            if (useFileBy4)
            {
                try
                {
                    Q0 = "select [Value] from [Configuration] where [Property]='FileBy4';";
                    mc.CommandText = Q0;
                    sFileBy4 = mc.ExecuteScalar().ToString();
                }
                catch (NullReferenceException)
                { }
            }
            String sFileBy5 = "";
            if (useFileBy5)
            {
                try
                {
                    Q0 = "select [Value] from [Configuration] where [Property]='FileBy5';";
                    mc.CommandText = Q0;
                    sFileBy5 = mc.ExecuteScalar().ToString();
                }
                catch (NullReferenceException)
                { }
            }
            Q0 = "select [Value] from [Configuration] where [Property]='MainCollectionId';";
            mc.CommandText = Q0;
            String sMainCollectionId = mc.ExecuteScalar().ToString();
            sw.WriteLine("let loadRoot = \"c" + sMainCollectionId + "\"");
            sw.WriteLine("cd \"%loadRoot%\"");
            mc.Parameters.Clear();
            mc.Parameters.AddWithValue("@fn", fn);
            mc.Parameters.AddWithValue("@fb", sFileBy1);
            // The subcollection letter is derived as in the default variant, but a missing
            // subcollection is created instead of falling back.
            if (sSubCollections.ToLower().Equals("true"))
            {
                Q0 = "SELECT [Customer Data].Source_Value FROM [Customer Data] WHERE ((([Customer Data].FileName)=?) AND (([Customer Data].Source_Field)=?));";
                mc.CommandText = Q0;
                String sSubCollection = mc.ExecuteScalar().ToString();

                sw.WriteLine("let SubCollection = 1");
                sw.WriteLine(":SubCollection");
                sw.WriteLine("search \"title=" + EscapeScriptValue(sSubCollection.Substring(0, 1).ToUpper()) + "\" entity=Collection max_hits=1");
                sw.WriteLine("if %DSSearchHitCount% >= 1 then");        // Collection found, cd to it and continue
                sw.WriteLine("goto SubCollectionCD");
                sw.WriteLine("if %DSSearchHitCount% < 1 then");
                sw.WriteLine("goto SubCollectionMakeDir");              // Collection not found, create it and stay there
                sw.WriteLine(":SubCollectionCD");
                sw.WriteLine("cd %DSSearchHit-1%");
                sw.WriteLine("goto NextLevel");
                sw.WriteLine(":SubCollectionMakeDir");
                sw.WriteLine("mkdir \"" + EscapeScriptValue(sSubCollection.Substring(0, 1).ToUpper()) + "\"");
                sw.WriteLine("cd \"%DSHandle%\"");
                sw.WriteLine("goto NextLevel");
                sw.WriteLine(":NextLevel");
            }

            if (sFileBy1.Trim().Equals("") == false)
            {
                String sLevel1 = "";
                if (sFileBy1.StartsWith("\""))
                {
                    sLevel1 = sFileBy1.Substring(1, sFileBy1.Length - 2);
                }
                else
                {
                    Q0 = "SELECT [Customer Data].Source_Value FROM [Customer Data] WHERE ((([Customer Data].FileName)=?) AND (([Customer Data].Source_Field)=?));";
                    mc.CommandText = Q0;
                    try
                    {
                        sLevel1 = mc.ExecuteScalar().ToString();
                    }
                    catch (NullReferenceException)
                    { }
                }
                sLevel1 = EscapeScriptValue(sLevel1);
                if (sLevel1.Equals("") == false)
                {
                    bProceedWithHierarchy = true;

                    sw.WriteLine("let Level1 = 1");
                    sw.WriteLine(":Level1Collection");
                    sw.WriteLine("search \"title=" + sLevel1 + "\" entity=Collection max_hits=1");
                    sw.WriteLine("if %DSSearchHitCount% >= 1 then");        // Collection found, cd to it and continue
                    sw.WriteLine("goto Level1CollectionCD");
                    sw.WriteLine("if %DSSearchHitCount% < 1 then");
                    sw.WriteLine("goto Level1CollectionMakeDir");           // Collection not found, create it and stay there
                    sw.WriteLine(":Level1CollectionCD");
                    sw.WriteLine("cd %DSSearchHit-1%");
                    sw.WriteLine("goto Level1CollectionEnd");
                    sw.WriteLine(":Level1CollectionMakeDir");
                    // The new collection gets the same escaped title that was searched for.
                    sw.WriteLine("mkdir \"" + sLevel1 + "\"");
                    sw.WriteLine("cd \"%DSHandle%\"");
                    sw.WriteLine(":Level1CollectionEnd");
                }
                else
                {
                    bProceedWithHierarchy = false;
                    sw.WriteLine("goto TreeEnd");
                }
            }
            else
            {
                bProceedWithHierarchy = false;
                sw.WriteLine("goto TreeEnd");
            }

            if ((sFileBy2.Trim().Equals("") == false) && (bProceedWithHierarchy != false))
            {
                String sLevel2 = "";
                if (sFileBy2.StartsWith("\""))
                {
                    sLevel2 = sFileBy2.Substring(1, sFileBy2.Length - 2);
                }
                else
                {
                    Q0 = "SELECT [Customer Data].Source_Value FROM [Customer Data] WHERE ((([Customer Data].FileName)=?) AND (([Customer Data].Source_Field)=?));";
                    mc.CommandText = Q0;
                    mc.Parameters[1].Value = sFileBy2;
                    try
                    {
                        sLevel2 = mc.ExecuteScalar().ToString();
                    }
                    catch (NullReferenceException)
                    { }
                }
                sLevel2 = EscapeScriptValue(sLevel2);
                if (sLevel2.Equals("") == false)
                {
                    bProceedWithHierarchy = true;
                    sw.WriteLine("let Level2 = 1");
                    sw.WriteLine(":Level2Collection");
                    sw.WriteLine("search \"title=" + sLevel2 + "\" entity=Collection max_hits=1");
                    sw.WriteLine("if %DSSearchHitCount% >= 1 then");        // Collection found, cd to it and continue
                    sw.WriteLine("goto Level2CollectionCD");
                    sw.WriteLine("if %DSSearchHitCount% < 1 then");
                    sw.WriteLine("goto Level2CollectionMakeDir");           // Collection not found, create it and stay there
                    sw.WriteLine(":Level2CollectionCD");
                    sw.WriteLine("cd %DSSearchHit-1%");
                    sw.WriteLine("goto Level2CollectionEnd");
                    sw.WriteLine(":Level2CollectionMakeDir");
                    sw.WriteLine("mkdir \"" + sLevel2 + "\"");
                    sw.WriteLine("cd \"%DSHandle%\"");
                    sw.WriteLine(":Level2CollectionEnd");
                }
                else
                {
                    bProceedWithHierarchy = false;
                    sw.WriteLine("goto TreeEnd");
                }
            }
            else
            {
                bProceedWithHierarchy = false;
                sw.WriteLine("goto TreeEnd");
            }

            if ((sFileBy3.Trim().Equals("") == false) && (bProceedWithHierarchy != false))
            {
                String sLevel3 = "";
                if (sFileBy3.StartsWith("\""))
                {
                    sLevel3 = sFileBy3.Substring(1, sFileBy3.Length - 2);
                }
                else
                {
                    Q0 = "SELECT [Customer Data].Source_Value FROM [Customer Data] WHERE ((([Customer Data].FileName)=?) AND (([Customer Data].Source_Field)=?));";
                    mc.CommandText = Q0;
                    mc.Parameters[1].Value = sFileBy3;
                    try
                    {
                        sLevel3 = mc.ExecuteScalar().ToString();
                    }
                    catch (NullReferenceException)
                    { }
                }
                sLevel3 = EscapeScriptValue(sLevel3);
                if (sLevel3.Equals("") == false)
                {
                    bProceedWithHierarchy = true;
                    sw.WriteLine("let Level3 = 1");
                    sw.WriteLine(":Level3Collection");
                    sw.WriteLine("search \"title=" + sLevel3 + "\" entity=Collection max_hits=1");
                    sw.WriteLine("if %DSSearchHitCount% >= 1 then");        // Collection found, cd to it and continue
                    sw.WriteLine("goto Level3CollectionCD");
                    sw.WriteLine("if %DSSearchHitCount% < 1 then");
                    sw.WriteLine("goto Level3CollectionMakeDir");           // Collection not found, create it and stay there
                    sw.WriteLine(":Level3CollectionCD");
                    sw.WriteLine("cd %DSSearchHit-1%");
                    sw.WriteLine("goto Level3CollectionEnd");
                    sw.WriteLine(":Level3CollectionMakeDir");
                    sw.WriteLine("mkdir \"" + sLevel3 + "\"");
                    sw.WriteLine("cd \"%DSHandle%\"");
                    sw.WriteLine(":Level3CollectionEnd");
                }
                else
                {
                    bProceedWithHierarchy = false;
                    sw.WriteLine("goto TreeEnd");
                }
            }
            else
            {
                bProceedWithHierarchy = false;
                sw.WriteLine("goto TreeEnd");
            }

            if ((sFileBy4.Trim().Equals("") == false) && (bProceedWithHierarchy != false))
            {
                String sLevel4 = "";
                if (sFileBy4.StartsWith("\""))
                {
                    sLevel4 = sFileBy4.Substring(1, sFileBy4.Length - 2);
                }
                else
                {
                    Q0 = "SELECT [Customer Data].Source_Value FROM [Customer Data] WHERE ((([Customer Data].FileName)=?) AND (([Customer Data].Source_Field)=?));";
                    mc.CommandText = Q0;
                    mc.Parameters[1].Value = sFileBy4;
                    try
                    {
                        sLevel4 = mc.ExecuteScalar().ToString();
                    }
                    catch (NullReferenceException)
                    { }
                }
                sLevel4 = EscapeScriptValue(sLevel4);
                if (sLevel4.Equals("") == false)
                {
                    bProceedWithHierarchy = true;
                    sw.WriteLine("let Level4 = 1");
                    sw.WriteLine(":Level4Collection");
                    sw.WriteLine("search \"title=" + sLevel4 + "\" entity=Collection max_hits=1");
                    sw.WriteLine("if %DSSearchHitCount% >= 1 then");        // Collection found, cd to it and continue
                    sw.WriteLine("goto Level4CollectionCD");
                    sw.WriteLine("if %DSSearchHitCount% < 1 then");
                    sw.WriteLine("goto Level4CollectionMakeDir");           // Collection not found, create it and stay there
                    sw.WriteLine(":Level4CollectionCD");
                    sw.WriteLine("cd %DSSearchHit-1%");
                    sw.WriteLine("goto Level4CollectionEnd");
                    sw.WriteLine(":Level4CollectionMakeDir");
                    sw.WriteLine("mkdir \"" + sLevel4 + "\"");
                    sw.WriteLine("cd \"%DSHandle%\"");
                    sw.WriteLine(":Level4CollectionEnd");
                }
                else
                {
                    bProceedWithHierarchy = false;
                    sw.WriteLine("goto TreeEnd");
                }
            }
            else
            {
                bProceedWithHierarchy = false;
                sw.WriteLine("goto TreeEnd");
            }

            if ((sFileBy5.Trim().Equals("") == false) && (bProceedWithHierarchy != false))
            {
                String sLevel5 = "";
                if (sFileBy5.StartsWith("\""))
                {
                    sLevel5 = sFileBy5.Substring(1, sFileBy5.Length - 2);
                }
                else
                {
                    Q0 = "SELECT [Customer Data].Source_Value FROM [Customer Data] WHERE ((([Customer Data].FileName)=?) AND (([Customer Data].Source_Field)=?));";
                    mc.CommandText = Q0;
                    mc.Parameters[1].Value = sFileBy5;
                    try
                    {
                        sLevel5 = mc.ExecuteScalar().ToString();
                    }
                    catch (NullReferenceException)
                    { }
                }
                sLevel5 = EscapeScriptValue(sLevel5);
                if (sLevel5.Equals("") == false)
                {
                    bProceedWithHierarchy = true;
                    sw.WriteLine("let Level5 = 1");
                    sw.WriteLine(":Level5Collection");
                    sw.WriteLine("search \"title=" + sLevel5 + "\" entity=Collection max_hits=1");
                    sw.WriteLine("if %DSSearchHitCount% >= 1 then");        // Collection found, cd to it and continue
                    sw.WriteLine("goto Level5CollectionCD");
                    sw.WriteLine("if %DSSearchHitCount% < 1 then");
                    sw.WriteLine("goto Level5CollectionMakeDir");           // Collection not found, create it and stay there
                    sw.WriteLine(":Level5CollectionCD");
                    sw.WriteLine("cd %DSSearchHit-1%");
                    sw.WriteLine("goto Level5CollectionEnd");
                    sw.WriteLine(":Level5CollectionMakeDir");
                    sw.WriteLine("mkdir \"" + sLevel5 + "\"");
                    sw.WriteLine("cd \"%DSHandle%\"");
                    sw.WriteLine(":Level5CollectionEnd");
                }
                else
                {
                    bProceedWithHierarchy = false;
                    sw.WriteLine("goto TreeEnd");
                }
            }
            else
            {
                bProceedWithHierarchy = false;
                sw.WriteLine("goto TreeEnd");
            }
            sw.WriteLine(":TreeEnd");
        }
		/// <summary>
		/// Turns a listed name into a full path: drive and UNC paths are kept, a leading separator
		/// is appended to the load path, anything else is joined with a separator, e.g. load path
		/// D:\in and sub\a.pdf give D:\in\sub\a.pdf.
		/// </summary>
		private String GetFullPathNameToLoadFile(String fn)
		{
			String retValue = "";
			// A second character of ':' marks a drive path such as C:\x.pdf, returned untouched.
			if (fn.Trim().Substring(1,1).Equals(":"))
			{
				return fn;
			}
			
			// Check for UNC path
			if (fn.Trim().Substring(0,2).Equals(Path.DirectorySeparatorChar.ToString() + Path.DirectorySeparatorChar))
			{
				retValue = fn.Trim();
			}
			else if (fn.Trim().Substring(0,1).Equals(Path.DirectorySeparatorChar.ToString()))
			{
				retValue = txtLoadPath.Text + fn;
			}
			else
			{
				retValue = txtLoadPath.Text + Path.DirectorySeparatorChar + fn;
			}
			return retValue;
		}
		/// <summary>
		/// Writes the upload half of a script: copies the file into the temp folder under its
		/// upload name, puts it, and sets its properties in one setprops line built from [Mapped
		/// Properties to Load] plus expiration, deletion and version attributes.
		/// </summary>
		private void WriteDSXFileInfo(StreamWriter sw, OdbcConnection con, OdbcCommand mc, String fn, int ndx)
		{
			mc.CommandType=CommandType.Text;
			String Q1;
			
            String sFullPathNameToLoadFile = GetFullPathNameToLoadFile(fn);
			String loadFileDir = Path.GetDirectoryName(sFullPathNameToLoadFile);			
			String loadFileName = Path.GetFileName(sFullPathNameToLoadFile);
            

            String newLoadFileName = loadFileName;
			String expandedFileName = null;
			String ext;
			try
			{
                // Path.GetExtension keeps the dot, e.g. .pdf; it is re-added to a renamed upload.
                ext = Path.GetExtension(loadFileName);
			}
			catch (Exception)
			{
				ext="";
			}
            

			Q1="SELECT [Mapped Properties to Load].Source_Field, [Mapped Properties to Load].Document_Field, [Mapped Properties to Load].Include, [Mapped Properties to Load].IsExpression, [Mapped Properties to Load].ExpressionValue, [Mapped Properties to Load].Source_Value, [Mapped Properties to Load].ExpressionExpanded FROM [Mapped Properties to Load] WHERE ((([Mapped Properties to Load].FileName)=?));";
			mc.CommandType=CommandType.Text;
			mc.CommandText=Q1;
			mc.Parameters.Clear();
			mc.Parameters.AddWithValue("@fn",fn);
			
            OdbcDataReader dr = mc.ExecuteReader();
            StringBuilder cmdLine = new StringBuilder(500);
			String field, value = "";
			if (dr.HasRows) 
			{
				while (dr.Read())
				{
					dr.GetString(0);
					field = dr.GetString(1);
					// A filename mapping counts only as an expression: its expanded value becomes
					// the upload name and is also sent as the filename property, while a plain
					// filename mapping is left out of the property list.
					if (field.ToLower().Trim().Equals("filename"))
					{
						if (dr.GetBoolean(3))                      // Check IsExpression to see if it is an expression
						{
							newLoadFileName = dr.GetString(6);     // Use Expanded Expression instead of raw value
							expandedFileName = newLoadFileName;
							// An expanded name that is not a drive path keeps only its last
							// segment, e.g. out\Invoice 7 becomes Invoice 7.
							if (! newLoadFileName.Trim().Substring(1,1).Equals(":"))
							{
								newLoadFileName=newLoadFileName.Substring(newLoadFileName.LastIndexOf(Path.DirectorySeparatorChar)+1);
							}
							cmdLine.Append(" \"");
							cmdLine.Append(field);
							cmdLine.Append("=");
							cmdLine.Append(newLoadFileName);
							cmdLine.Append("\"");
						}
					}
					else
					{
						cmdLine.Append(" \"");
						cmdLine.Append(field);
						cmdLine.Append("=");
                        // Raw values are escaped here, while expanded values already had
                        // substituted quotes doubled in UpdateExpressions; e.g. title with the
                        // value My "big" file becomes "title=My ""big"" file".
                        if (!dr.GetBoolean(3))
                        {
                            value = EscapeScriptValue(dr.GetString(5));                // Use raw value
                        }
                        else
                        {
                            value = dr.GetString(6);                // Use expanded value
                        }
						cmdLine.Append(value);
						cmdLine.Append("\"");
					}
				}
			}
			dr.Close();
			dr=null;

			// Dates prepared by LoadConfigurationInfo are added only when non-empty, so a template
			// with 0 years leaves them out.
			if (strExpirationDate.Length > 0)
			{
				cmdLine.Append(" \"expiration_date=");
				cmdLine.Append(strExpirationDate);
				cmdLine.Append("\"");
			}
			
			if ((strDeleteProperty.Length > 0) && (strDeletionDate.Length > 0))
			{
				cmdLine.Append(" \"");
				cmdLine.Append(strDeleteProperty);
				cmdLine.Append("=");
				cmdLine.Append(strDeletionDate);
				cmdLine.Append("\"");
			}

            // The default -1 and 0 add no max_versions attribute.
            if (iMaxVersions > 0)
            {
                cmdLine.Append(" \"max_versions=");
                cmdLine.Append(iMaxVersions);
                cmdLine.Append("\"");
            }

			// The file is always copied into the temp directory under the name it will be uploaded
			// as, so renaming never touches the source. cmbFilesLoad records the copy for later
			// cleanup. A file that GenerateDSX2 found only at its expanded file name is copied
			// from there.
			String sourceFile = loadFileDir + Path.DirectorySeparatorChar + loadFileName;
			if (!File.Exists(sourceFile) && expandedFileName != null)
			{
				sourceFile = expandedFileName;
			}
			// A different upload name is cleaned and gets the source extension, e.g. Invoice: 7
			// with .pdf becomes Invoice 7.pdf; File.Copy overwrites an earlier copy of that name.
			if (! loadFileName.Equals(newLoadFileName))
			{
                newLoadFileName = CleanupFileName(newLoadFileName,ext);
                File.Copy(sourceFile, strTempDirectory + Path.DirectorySeparatorChar + newLoadFileName, true);
                cmbFilesLoad.Items[ndx] = strTempDirectory + Path.DirectorySeparatorChar + newLoadFileName;
			}
			else
			{
				File.Copy(sourceFile, strTempDirectory + Path.DirectorySeparatorChar + loadFileName, true);
                cmbFilesLoad.Items[ndx] = strTempDirectory + Path.DirectorySeparatorChar + loadFileName;
			}

			try
			{
				// The copy is checked once more; a missing one sets bErrorsFound, which later
				// stops all loading in ProcessDSX.
				if (! File.Exists(cmbFilesLoad.Items[ndx].ToString()))
				{
                    bErrorsFound = true;
					WriteLogMessage("ERROR: File does not exist:\r\n    " + cmbFilesLoad.Items[ndx].ToString() + "\r\n\r\n", false);
				}
                sw.WriteLine("lcd \"" + strTempDirectory + "\"");
                // With a custom object type the put names that type and setprops addresses
                // <type>-%DSHandle%, otherwise File-%DSHandle%.
                if (bUseCustomObject)
                {
                    sw.WriteLine("put \"" + newLoadFileName + "\" \"type=" + sCustomObject + "\"");
                }
                else
                {
                    sw.WriteLine("put \"" + newLoadFileName + "\"");
                }

                // The comment block lands between put and setprops, next to the line its text
                // talks about.
                this.writeDebugInfo(sw);
                
				// With no properties no setprops line is written.
				if (cmdLine.Length > 0)
				{
                    if (bUseCustomObject)
                    {
                        sw.WriteLine("setprops \"" + sCustomObject + "-%DSHandle%\" " + cmdLine);
                    }
                    else
                    {
                        sw.WriteLine("setprops \"File-%DSHandle%\" " + cmdLine);
                    }
				}
                
				sw.WriteLine("echo SUCCESS! Loaded " + loadFileName + " as filename " + newLoadFileName);
			}
			catch (FileNotFoundException)
			{}

            // The writelog target is the upload copy plus .log, the same name ProcessDSX deletes
            // during cleanup.
            sw.WriteLine(":LogInfo");
            sw.WriteLine("writelog \"" + strTempDirectory + Path.DirectorySeparatorChar + newLoadFileName + ".log\"");
            sw.WriteLine("logout");
            sw.WriteLine("exit");
		}

        /// <summary>
        /// Writes one DOCUMENT element: original name as DOC_ID, upload name as IMAGE_PATH, the
        /// slash-joined hierarchy as FOLDER, mapped properties as ATTRIBUTES, and a SECURITY schema
        /// chosen by permission type: Restrict to Owner gives USER, Inherit from Folder gives
        /// FOLDER, Custom writes the custom text, anything else writes none. It also copies the
        /// file into the temp folder.
        /// </summary>
        private void WriteCIMFileInfo(StreamWriter sw, OdbcConnection con, OdbcCommand mc, String fn, int ndx, String sHierarchy, String sPermissionType, String sCustomPermissionType)
        {
            String Q1, fileDir, fileName, ext;
            String newLoadFileName = "";
            String value = "";

            mc.CommandType = CommandType.Text;
            
            String sFullPathNameToLoadFile = GetFullPathNameToLoadFile(fn);
            // The folder is everything before the last separator and the name everything after it.
            fileDir = sFullPathNameToLoadFile.Substring(0, sFullPathNameToLoadFile.LastIndexOf(Path.DirectorySeparatorChar));
            fileName = sFullPathNameToLoadFile.Substring(sFullPathNameToLoadFile.LastIndexOf(Path.DirectorySeparatorChar) + 1);


            newLoadFileName = fileName;
            String docIdName = fileName;

            try
            {
                // The extension runs from the last dot and includes it; a name without a dot makes
                // Substring throw, and the catch leaves the extension empty.
                ext = fileName.Substring(fileName.LastIndexOf("."));
            }
            catch (Exception)
            {
                ext = "";
            }


            Q1 = "SELECT Source_Field, Document_Field, Include, IsExpression, ExpressionValue, Source_Value, ExpressionExpanded FROM [Mapped Properties to Load] WHERE FileName=?;";
            mc.CommandType = CommandType.Text;
            mc.CommandText = Q1;
            mc.Parameters.Clear();
            mc.Parameters.AddWithValue("@fn", fn);

            OdbcDataReader dr = mc.ExecuteReader();
            StringBuilder cmdLine = new StringBuilder(500);
            String field;
            if (dr.HasRows)
            {
                while (dr.Read())
                {
                    dr.GetString(0);
                    field = dr.GetString(1).Trim();
                    if (field.ToLower().Equals("filename"))
                    {
                        if (dr.GetBoolean(3))                      // Check IsExpression to see if it is an expression
                        {
                            newLoadFileName = dr.GetString(6);     // Use Expanded Expression instead of raw value
                        }
                    }
                    else
                    {
                        if (!dr.GetBoolean(3))
                        {
                            value = dr.GetString(5).Trim();                // Use raw value
                        }
                        else
                        {
                            value = dr.GetString(6).Trim();                // Use expanded value
                        }
                        cmdLine.Append("               <");
                        cmdLine.Append(field);
                        
                        // Check value to see if it is a date value
                        try
                        {
                            // Values shaped like dates are parsed by the current culture and
                            // written as invariant MM/dd/yyyy with type and format attributes;
                            // other values have & and < escaped for XML.
                            if (this.looksLikeDate(value))
                            {
                                DateTime parsedValue = Convert.ToDateTime(value);
                                String newValue = parsedValue.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                                cmdLine.Append(" type=\"date\" format=\"MM/dd/yyyy\">");
                                cmdLine.Append(newValue);
                            }
                            else
                            {
                                cmdLine.Append(">");
                                cmdLine.Append(value.Replace("&", "&amp;").Replace("<", "&lt;"));
                            }
                        }
                        catch (Exception)
                        {
                            cmdLine.Append(">");
                            cmdLine.Append(value.Replace("&", "&amp;").Replace("<", "&lt;"));
                        }
                        cmdLine.Append("</");
                        cmdLine.Append(field);
                        cmdLine.Append(">\r\n");
                    }
                }
            }
            dr.Close();
            dr = null;

            if (strExpirationDate.Length > 0)
            {
                cmdLine.Append("               <expiration_date type=\"date\" format=\"MM/dd/yyyy\">");
                cmdLine.Append(strExpirationDate);
                cmdLine.Append("</expiration_date>\r\n");
            }

            if ((strDeleteProperty.Length > 0) && (strDeletionDate.Length > 0))
            {
                cmdLine.Append("               <");
                cmdLine.Append(strDeleteProperty);
                cmdLine.Append(" type=\"date\" format=\"MM/dd/yyyy\">");
                cmdLine.Append(strDeletionDate);
                cmdLine.Append("</");
                cmdLine.Append(strDeleteProperty);
                cmdLine.Append(">\r\n");
            }

            if (iMaxVersions > 0)
            {
                cmdLine.Append("               <max_versions>");
                cmdLine.Append(iMaxVersions);
                cmdLine.Append("</max_versions>\r\n");
            }
			
			String loadFileName = "";
            // A renamed document is copied under its cleaned name and IMAGE_PATH uses that name,
            // while DOC_ID keeps the original file name.
            if (!fileName.Equals(newLoadFileName))
            {
                newLoadFileName = CleanupFileName(newLoadFileName, ext);
                loadFileName = strTempDirectory + Path.DirectorySeparatorChar + newLoadFileName;
                File.Copy(fileDir + Path.DirectorySeparatorChar + fileName, loadFileName, true);
                cmbFilesLoad.Items[ndx] = loadFileName;
                fileName = newLoadFileName;
                
            }
            else
            {
                loadFileName = strTempDirectory + Path.DirectorySeparatorChar + fileName;
                File.Copy(fileDir + Path.DirectorySeparatorChar + fileName, loadFileName, true);
                cmbFilesLoad.Items[ndx] = loadFileName;
            }

            try
            {
                if (!File.Exists(cmbFilesLoad.Items[ndx].ToString()))
                {
                    bErrorsFound = true;
                    WriteLogMessage("ERROR: File does not exist:\r\n    " + cmbFilesLoad.Items[ndx].ToString() + "\r\n\r\n", false);
                }
                sw.WriteLine("      <DOCUMENT>");
                sw.WriteLine("        <DOC_ID>" + docIdName.Replace("&", "&amp;") + "</DOC_ID>");
                sw.WriteLine("        <IMAGE>");
                sw.WriteLine("          <IMAGE_PATH>" + fileName.Replace("&", "&amp;") + "</IMAGE_PATH>");
                sw.WriteLine("        </IMAGE>");
                sw.WriteLine("        <DCTM_LOCATION>");
                sw.WriteLine("          <FOLDER>" + sHierarchy.Replace("&", "&amp;") + "</FOLDER>");
                sw.WriteLine("        </DCTM_LOCATION>");
                sw.WriteLine("        <LOGICAL_DOC_TYPE>");
                // Fixed document type id written for every document.
                sw.WriteLine("          <LOGICAL_DOC_TYPE_ID>1101</LOGICAL_DOC_TYPE_ID>");
                sw.WriteLine("        </LOGICAL_DOC_TYPE>");
                System.Console.WriteLine("writing custom object: " + sCustomObject + " for " + fileName);
                // The attributes block is written only when at least one attribute was collected.
                if (cmdLine.Length > 0)
                    {
                        sw.WriteLine("        <" + sCustomObject + ">");
                    sw.WriteLine("          <ATTRIBUTES>");
                        sw.WriteLine(cmdLine);
                    sw.WriteLine("          </ATTRIBUTES>");
                        sw.WriteLine("        </" + sCustomObject + ">");
                    }
                
                // Added option for optional security permissions
                if (sPermissionType == "Restrict to Owner") {
                    sw.WriteLine("        <SECURITY>");
                    sw.WriteLine("          <SECURITY_SCHEMA>USER</SECURITY_SCHEMA>");
                    sw.WriteLine("        </SECURITY>");
                } else if (sPermissionType == "Inherit from Folder") {
                    sw.WriteLine("        <SECURITY>");
                    sw.WriteLine("          <SECURITY_SCHEMA>FOLDER</SECURITY_SCHEMA>");
                    sw.WriteLine("        </SECURITY>");
                } else if (sPermissionType == "Custom") {
                    sw.WriteLine("        <SECURITY>");
                    sw.WriteLine("          <SECURITY_SCHEMA>" + sCustomPermissionType + "</SECURITY_SCHEMA>");
                    sw.WriteLine("        </SECURITY>");
                }
                sw.WriteLine("      </DOCUMENT>");
            }
            catch (FileNotFoundException)
            { }
        }

        /// <summary>
        /// Writes a fixed block of # comment lines into a script, telling a person at the loader's
        /// prompt how to repeat a failed setprops line by hand.
        /// </summary>
        private void writeDebugInfo(StreamWriter sw)
        {
            sw.WriteLine("# Did DAVupDoc stop here?");
            sw.WriteLine("# This is due to one or more invalid variables that have been exported that don't match DocuShare metadata properties.");
            sw.WriteLine("# To fix this, copy the setprops line below (exclude the prompt) and paste it at the prompt at the last line.");
            sw.WriteLine("# Look at all the variables to see if they are considered valid for the DocuShare property.");
            sw.WriteLine("# To view the related document, note the name of the script and open the document");
            sw.WriteLine("# of the same name in the DAVupDocTemp folder.");
            sw.WriteLine("# Check with your DocuShare administrator, if necessary, for valid metadata entries.");
            sw.WriteLine("# Replace the variable for the file with the file handle on the line above these comments.");
            sw.WriteLine("#     i.e. replace %DSHandle% with the actual file handle, such as File-12345");
            sw.WriteLine("# Once you've changed the line, hit Enter and ensure that no error is reported for the setprops command. ");
            sw.WriteLine("# Type \"exit\" and hit Enter and the script will finish and the next one will continue, if there are any.");
            sw.WriteLine("# Make sure valid data is presented to DAVupDoc so these don't keep recurring.");
        }

        /// <summary>
        /// Makes the data file's folder the current directory and creates logs beneath it when
        /// missing, e.g. D:\in\orders.csv gives D:\in\logs.
        /// </summary>
        private void CreateLogDirectory()
        {
            String value = txtDataFile.Text.Substring(0, txtDataFile.Text.LastIndexOf(Path.DirectorySeparatorChar));
            Directory.SetCurrentDirectory(value);
            if (!Directory.Exists("logs"))
            {
                SetStatusMessage("Creating logs directory...");
                System.IO.Directory.CreateDirectory("logs");
            }
        }
        /// <summary>
        /// Creates the log file's parent folder when missing and makes it the current directory
        /// before the relative logs check.
        /// </summary>
        private void CreateLogDirectory2(String logPath)
        {
            String value = logPath.Substring(0, logPath.LastIndexOf(Path.DirectorySeparatorChar));
            if (!Directory.Exists(value))
            {
                Directory.CreateDirectory(value);
            }
            Directory.SetCurrentDirectory(value);
            if (!Directory.Exists("logs"))
            {
                SetStatusMessage("Creating logs directory...");
                System.IO.Directory.CreateDirectory("logs");
            }
        }
		/// <summary>
		/// Expands one pass of pending expressions: each included expression row without
		/// ExpressionExpanded has every {NAME} replaced, and the result is stored. Returns false
		/// when no such row is left, so the caller's loop ends after a pass that finds nothing.
		/// </summary>
		private bool UpdateExpressions(OdbcConnection con, OdbcCommand cmd)
		{
			String Q1 = null;
            String f;
            String ev;
            String fn;
            String sf;
            String sv;
            String dfld;
            String curField;
			cmd.CommandType = CommandType.Text;
			Q1 = "SELECT FileName, Source_Field, ExpressionValue, Source_Value FROM [Mapped Properties to Load] WHERE (ExpressionExpanded Is Null) AND (Include=True) AND (IsExpression=True);";
			cmd.CommandText=Q1;

			OdbcDataReader dr = cmd.ExecuteReader();
			if (! dr.HasRows) 
			{
				dr.Close();
				return false;
			}
			OdbcCommand cmd2 = new OdbcCommand();
			cmd2.Connection=con;
            // Matches a brace pair with at least one non-brace character inside, e.g. {DAY} or
            // {Account}.
            String expressionRegex = @"(\{[^\}]+\})";
            Regex r = new Regex(expressionRegex);
            DateTime dNow = DateTime.Now;

			while (dr.Read())
			{
                fn = dr.GetString(0);
                sf = dr.GetString(1);
                ev = dr.GetString(2);
                sv = dr.GetString(3);

                for (Match rMatch = r.Match(ev); rMatch.Success; rMatch = rMatch.NextMatch())
                {
                    f = rMatch.Groups[1].Value;
                    dfld = rMatch.Groups[1].Value.Substring(1, rMatch.Groups[1].Value.Length - 2);
                    // Reserved names use the local time captured once for the pass; any other name
                    // is this file's value for that source field, e.g. {DAY}_{Account} with day 7
                    // and Account AB gives 7_AB.
                    if (dfld.Equals("DATE"))
                    {
                        ev = ev.Replace(f, dNow.Date.ToShortDateString());
                    }
                    else if (dfld.Equals("TIME"))
                    {
                        ev = ev.Replace(f, dNow.ToShortTimeString());
                    }
                    else if (dfld.Equals("MONTH"))
                    {
                        ev = ev.Replace(f, dNow.Month.ToString());
                    }
                    else if (dfld.Equals("DAY"))
                    {
                        ev = ev.Replace(f, dNow.Day.ToString());
                    }
                    else if (dfld.Equals("YEAR"))
                    {
                        ev = ev.Replace(f, dNow.Year.ToString());
                    }
                    else if (dfld.Equals("USERNAME"))
                    {
                        ev = ev.Replace(f, System.Environment.UserName);
                    }
                    else
                    {
                        Q1 = "SELECT Source_Value FROM [Customer Data] WHERE ( (FileName=?) AND (Source_Field=?) );";
                        cmd2.CommandText = Q1;
                        cmd2.Parameters.Clear();
                        cmd2.Parameters.AddWithValue("@fn", fn);
                        cmd2.Parameters.AddWithValue("@fld", dfld);
                        curField = cmd2.ExecuteScalar().ToString();
                        // Substituted field values get their quotes doubled for the quoted
                        // setprops values in the scripts.
                        curField = Regex.Replace(curField, "\"", "\"\"");
                        ev = ev.Replace(f, curField);
                    }
                }
				// The update covers every included expression row of this file and source field,
				// which takes them out of the next pass.
				Q1 = "UPDATE [Mapped Properties to Load] SET ExpressionExpanded = ? WHERE (FileName=?) AND (Source_Field=?) AND (Include=True) AND (IsExpression=True);";
				
				cmd2.CommandText = Q1;
				cmd2.Parameters.Clear();
				cmd2.Parameters.AddWithValue("@ev", ev);
				cmd2.Parameters.AddWithValue("@fn", fn);
				cmd2.Parameters.AddWithValue("@sf", sf);
				cmd2.ExecuteNonQuery();
			}	
			cmd2.Dispose();
			cmd2=null;
			dr.Close();
			dr.Dispose();
			dr=null;
			return true;
		}
		
		
		/// <summary>
		/// Deletes the cached tree listing in the app-data folder and has the tree control rebuild
		/// from the server, with a wait cursor meanwhile.
		/// </summary>
		private void InitializeDocuShareTree(String caption, String url, String proxy, String domain, String loaderpath, int collectionId, String user, String pwd)
		{
			SetStatusMessage("Initializing tree from docushare");
			strTreeFile = Path.Combine(appDataPath,"docushare.txt");
			if (File.Exists(strTreeFile)) 
			{
				File.Delete(strTreeFile);
			}
			Cursor.Current=Cursors.WaitCursor;
			dst.ds_InitializeTree(caption, url, proxy, domain, loaderpath, collectionId, strTreeFile, user, pwd);
			Cursor.Current=Cursors.Default;
			SetStatusMessage("");
		}
		private void frmMain_Activated(object sender, System.EventArgs e)
		{
            this.Refresh();
			if (!bActivated)
			{
				bActivated = true;
			}
        }

        /// <summary>
        /// Prepares a value for a quoted script argument: null becomes empty, each double quote is
        /// doubled and CR and LF each become a space, so a CR LF break turns into two spaces.
        /// </summary>
        private static String EscapeScriptValue(String v)
        {
            if (v == null)
            {
                return "";
            }
            return v.Replace("\"", "\"\"").Replace("\r", " ").Replace("\n", " ");
        }

        /// <summary>
        /// Appends newExt, removes the characters &lt; &gt; / : * ? " | and ', then collapses each
        /// run of dots into one, e.g. a..b with .pdf becomes a.b.pdf.
        /// </summary>
        private String CleanupFileName(String fn, String newExt)
        {
            String retValue = fn + newExt;
            String bad;
            Regex r = new Regex(@"([<>\/:*?\""|'])");       // Illegal DOS characters
            for (Match rMatch = r.Match(retValue); rMatch.Success; rMatch = rMatch.NextMatch())
            {
                bad = rMatch.Groups[1].Value;
                retValue = retValue.Replace(bad, "");
            }
            r = new Regex(@"([\.]+)");                     // More than one period
            for (Match rMatch = r.Match(retValue); rMatch.Success; rMatch = rMatch.NextMatch())
            {
                bad = rMatch.Groups[1].Value;
                retValue = retValue.Replace(bad, ".");
            }
            r = null;

            return retValue;
        }

		/// <summary>
		/// Shows a message in the preview, replacing or appending, and writes it as a line to the
		/// log when one is open; DoEvents lets the window repaint during long runs.
		/// </summary>
		public void WriteLogMessage(String msg, bool bResetValue)
		{
			if (bResetValue)
			{
				txtPreview.Text = msg;
			}
			else
			{
				txtPreview.Text += msg;
			}
			if (logWriter != null)
			{
				logWriter.WriteLine(msg);
			}
			txtPreview.SelectionStart=txtPreview.Text.Length;
			txtPreview.ScrollToCaret();
			Application.DoEvents();
		}
		/// <summary>
		/// Opens sLogFile, truncating an older log; a log still open is closed first.
		/// FileShare.Read lets the log be read while the run writes to it.
		/// </summary>
		private void openLogFile()
		{
			if (logWriter != null)
			{
				closeLogFile();
			}

			logFileStream = new FileStream(sLogFile, FileMode.Create,  FileAccess.Write, FileShare.Read);
			logWriter = new StreamWriter(logFileStream);
		}
		/// <summary>
		/// Flushes and closes writer and stream, and does nothing when neither is open.
		/// </summary>
		private void closeLogFile()
		{
			if (logWriter!=null)
			{
				logWriter.Flush();
				logWriter.Close();
				logWriter = null;
			}
			if (logFileStream!=null)
			{
				logFileStream.Close();
				logFileStream = null;
			}
		}

		/// <summary>
		/// Checks that both files exist, prepares the log folder, reads the template's delay and
		/// object settings, decides whether intake applies, then runs the matching validation:
		/// ValidateData for tree mode, ValidateData2 for search and intake modes.
		/// </summary>
		private void cmdValidate_Click(object sender, System.EventArgs e)
		{
			if (txtTemplateFile.Text.Equals("") || txtDataFile.Text.Equals(""))
			{
				MessageBox.Show(this,"Select Template and Data Files file","DAVupDoc - RalraVio",MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			if (! File.Exists(txtTemplateFile.Text))
			{
				MessageBox.Show(this,txtTemplateFile.Text + " (template) does not exist","DAVupDoc - RalraVio",MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			if (! File.Exists(txtDataFile.Text))
			{
				MessageBox.Show(this,txtDataFile.Text + " (data file) does not exist","DAVupDoc - RalraVio",MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// E.g. D:\in\orders.csv gives D:\in\orders.csv.log, then D:\in\logs\orders.csv.log.
			sLogFile = txtDataFile.Text.Trim() + ".log";
			sLogFile = sLogFile.Substring(0, sLogFile.LastIndexOf(Path.DirectorySeparatorChar)) 
				+ Path.DirectorySeparatorChar + "logs"
				+ sLogFile.Substring(sLogFile.LastIndexOf(Path.DirectorySeparatorChar));
			CreateLogDirectory2(sLogFile);
			
			f = new frmTemplate(txtTemplateFile.Text);
            strFileNameProperty = f.FilenameProperty;
            iFileNamePropertyIndex = f.FilenamePropertyIndex;
            iDelay = Convert.ToInt32(f.pLoadDelay);
            strDeleteProperty = f.pDeleteProperty;
            

            // In batch mode only the types batch and cim set bUseCIM; interactively it follows the
            // check box.
            if (bBatchMode)
            {
                if (sBatchType.Equals("batch"))
                { 
                    bUseCIM = false; 
                }
                else if (sBatchType.Equals("cim")) 
                { 
                    bUseCIM = true; 
                }
            }
            else
            {
                bUseCIM = chkUseContentIntake.Checked;
            }
            bUseCustomObject = f.pUseCustomObject;
            sCustomObject = f.pCustomObject;
            f.Dispose();
            f = null;
            // Interactively this cannot trigger, since bUseCIM was just copied from the box; in
            // batch mode it stops a run whose type did not set bUseCIM while the box is checked.
            if (chkUseContentIntake.Checked && (!bUseCIM))
            {
                MessageBox.Show(this, txtTemplateFile.Text + " is not configured for CIM","CIM Configuration Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
                return;
            }
                
			WriteLogMessage("",true);
            if (chkUseContentIntake.Checked)
            {
                ValidateData2();
            }
            else if (chkUseTree.Checked)
            {
                this.ValidateData();
            }
            else
            {
                this.ValidateData2();
            }
			// The status text is set whether or not errors were found; only Generate's enable
			// state reflects the result.
			SetStatusMessage("Generate Data ready to be submitted.");
		}
		/// <summary>
		/// Tree-mode validation: loads the staging tables, fetches the server tree, builds
		/// hierarchy rows, then either creates missing collections through a script or checks each
		/// file's path against the tree, and expands expressions. Generate is enabled only when
		/// bErrorsFound stays false.
		/// </summary>
		public void ValidateData()
		{
			if (txtTemplateFile.Text.Equals("") || txtDataFile.Text.Equals(""))
			{
                bErrorsFound = true;
				MessageBox.Show(this,"Select Template and Data files","DAVupDoc - RalraVio",MessageBoxButtons.OK,MessageBoxIcon.Error);
				return;
			}
			
			f = new frmTemplate(txtTemplateFile.Text);
            strFileNameProperty = f.FilenameProperty;
            iFileNamePropertyIndex = f.FilenamePropertyIndex;
            iDelay = Convert.ToInt32(f.pLoadDelay);
            bUseCustomObject = f.pUseCustomObject;
            sCustomObject = f.pCustomObject;
            strDeleteProperty = f.pDeleteProperty;
            f.Dispose();
			f = null;

            if (bBatchMode)
            {
                Console.WriteLine("Validating Data");
            }


			bErrorsFound = false;
            if (!File.Exists(strDatabaseFile))
            {
                bErrorsFound = true;
                MessageBox.Show(this, strDatabaseFile + "\n does not exist. Aborting.", "Database not found", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
                        
			
			sLogFile = txtDataFile.Text.Trim() + ".log";
			sLogFile = sLogFile.Substring(0, sLogFile.LastIndexOf(Path.DirectorySeparatorChar)) 
				+ Path.DirectorySeparatorChar + "logs"
				+ sLogFile.Substring(sLogFile.LastIndexOf(Path.DirectorySeparatorChar));
			CreateLogDirectory2(sLogFile);
			
			// The log stays open after validation; the generate methods close it when they finish.
			openLogFile();
			WriteLogMessage("",true);
            
			Cursor.Current = Cursors.WaitCursor;

			// File checks on relative names during this run resolve against the load path.
			Directory.SetCurrentDirectory(txtLoadPath.Text);
			
			// The shared connection is open only for this block, and finally closes it even when a
			// step throws.
			con.Open();
			try
			{
			
				SetStatusMessage("Cleaning database...");
				CleanOutDBTables(con,cmd);

				SetStatusMessage("Loading data file to database...");
				LoadDataFile(con,cmd);
			
				SetStatusMessage("Loading configuration information to database...");
				LoadConfigurationInfo(con,cmd);

                SetStatusMessage("Loading hierarchy...");
                // The tree is loaded before the hierarchy steps because ValidateHierarchy and
                // CreateHierarchyScript resolve names against it.
                LoadHierarchyTree();

                SetStatusMessage("Generating data tables...");
				RunStoredQueries(con,cmd);
			
				SetStatusMessage("Getting distinct file list...");
				getDistinctFileList(con,cmd);
			
				SetStatusMessage("Resetting hierarchy table...");
                // Hierarchy rows are built from the file list, so this must follow
                // getDistinctFileList.
                ResetHierarchyTable(con, cmd);

                if (chkCreateHierarchy.Checked)
                {
                    SetStatusMessage("Creating new hierarchy...");
                    // The tree is reloaded after the creation script so later lookups see the
                    // server's current state.
                    CreateHierarchyScript(con);
                    SetStatusMessage("Reloading hierarchy...");
                    LoadHierarchyTree();
                }
                if (! chkCreateHierarchy.Checked)
                {
                    SetStatusMessage("Validating Hierarchy...");
                    ValidateHierarchy(con, cmd);
                }
			
				SetStatusMessage("Updating Expression Values...");
				// Repeats passes until UpdateExpressions finds no unexpanded row.
				while (UpdateExpressions(con,cmd))
				{
				}

				SetStatusMessage("");
			}
			finally
			{
				con.Close();
			}
			Cursor.Current = Cursors.Default;
            // The validator dialog opens only when the hierarchy check ran and failed; hierarchy
            // errors do not set bErrorsFound, so Generate can still be enabled.
            if (!chkCreateHierarchy.Checked && bHierarchyErrors)
            {
                frmHierarchyValidator hv = new frmHierarchyValidator(strTreeFile);
                hv.ShowDialog();
                hv.Dispose();
                hv = null;
            }
            WriteLogMessage("Validation processed.",false);
			if (!bErrorsFound)			
            {
                
				cmdGenerate.Enabled=true;
			}
		}

        /// <summary>
        /// Checks that the intake target directory exists, logging why not; in batch mode a failure
        /// closes the log and calls Application.Exit before returning false.
        /// </summary>
        public bool ValidateCIMDirectory()
        {
            bool bDirectoryOK=true;
            try
            {
                if (!System.IO.Directory.Exists(sContentIntakeTargetDirectory))
                {
                    WriteLogMessage("Content Intake directory: " + sContentIntakeTargetDirectory + " does not exist", false);
                    bDirectoryOK = false;
                }
            }
            catch (Exception e)
            {
                WriteLogMessage("Content Intake directory: " + e.Message,false);
                bDirectoryOK = false;
            }
            // In batch mode the application exits when the directory is missing.
            if (bBatchMode && !bDirectoryOK)
            {
                closeLogFile();
                Application.Exit();
            }
            return bDirectoryOK;
        }
        /// <summary>
        /// Validation for search and intake modes: the same staging steps as ValidateData without
        /// loading the server tree or checking and creating collections.
        /// </summary>
        public void ValidateData2()
        {
            if (txtTemplateFile.Text.Equals("") || txtDataFile.Text.Equals(""))
            {
                bErrorsFound = true;
                MessageBox.Show(this, "Select Template and Data files", "DAVupDoc - RalraVio", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            f = new frmTemplate(txtTemplateFile.Text);
            strFileNameProperty = f.FilenameProperty;
            iFileNamePropertyIndex = f.FilenamePropertyIndex;
            iDelay = Convert.ToInt32(f.pLoadDelay);
            bUseCustomObject = f.pUseCustomObject;
            sCustomObject = f.pCustomObject;
            strDeleteProperty = f.pDeleteProperty;
            f.Dispose();
            f = null;

            if (bBatchMode)
            {
                Console.WriteLine("Validating Data");
            }


            bErrorsFound = false;
            if (!File.Exists(strDatabaseFile))
            {
                bErrorsFound = true;
                MessageBox.Show(this, strDatabaseFile + "\n does not exist. Aborting.", "Database not found", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }


            sLogFile = txtDataFile.Text.Trim() + ".log";
            sLogFile = sLogFile.Substring(0, sLogFile.LastIndexOf(Path.DirectorySeparatorChar))
                + Path.DirectorySeparatorChar + "logs"
                + sLogFile.Substring(sLogFile.LastIndexOf(Path.DirectorySeparatorChar));
            CreateLogDirectory2(sLogFile);

            openLogFile();
            WriteLogMessage("", true);

            Cursor.Current = Cursors.WaitCursor;

            Directory.SetCurrentDirectory(txtLoadPath.Text);

            con.Open();
            try
            {

                SetStatusMessage("Cleaning database...");
                CleanOutDBTables(con, cmd);

                SetStatusMessage("Loading data file to database...");
                LoadDataFile(con, cmd);

                SetStatusMessage("Loading configuration information to database...");
                LoadConfigurationInfo(con, cmd);

                SetStatusMessage("Generating data tables...");
                RunStoredQueries(con, cmd);

                SetStatusMessage("Getting distinct file list...");
                getDistinctFileList(con, cmd);

                SetStatusMessage("Resetting hierarchy table...");
                ResetHierarchyTable(con, cmd);

                SetStatusMessage("Updating Expression Values...");
                while (UpdateExpressions(con, cmd))
                {
                }

                SetStatusMessage("");
            }
            finally
            {
                con.Close();
            }
            Cursor.Current = Cursors.Default;
            WriteLogMessage("Validation processed.", false);
            if (!bErrorsFound)
            {
                cmdGenerate.Enabled = true;
            }
        }
		/// <summary>
		/// Fills [Hierarchy] with each file's level values: level 1 by insert, levels 2 to 5 by
		/// updating that row. Each query returns the file's value for the field named by the
		/// FileByN setting, or the setting itself when it starts with a quote.
		/// </summary>
		private void ResetHierarchyTable(OdbcConnection con, OdbcCommand cmd)
		{
			cmd.CommandType=CommandType.Text;
			string Q;
			String fb;
			for (int i=0;i<cmbFilesDSX.Items.Count;i++)
			{
				try
				{
                    Q = "SELECT [Customer Data].Source_Value FROM Configuration INNER JOIN [Customer Data] ON Configuration.Value = [Customer Data].Source_Field WHERE ((([Customer Data].FileName)=?) AND ((Configuration.Property)='FileBy1'))UNION SELECT Value FROM Configuration WHERE LEFT(Value,1)='\"' AND Property='FileBy1';";
					cmd.CommandText=Q;
					cmd.Parameters.Clear();
					cmd.Parameters.AddWithValue("@fn",cmbFilesDSX.Items[i].ToString());
					// With no value ExecuteScalar returns null, ToString throws and the catch
					// skips that level; for level 1 this means the file gets no [Hierarchy] row.
					fb = cmd.ExecuteScalar().ToString();					
                    // E.g. a Region setting with North for this file gives North; a quoted Archive
                    // setting gives Archive once its quotes are removed.
                    fb = Regex.Replace(fb, "\"", "").Trim();	// Regex code for filtering out quotes that the query unions in.
					Q = "insert into [Hierarchy] (FileName, FileBy1) values (?,?);";
					cmd.CommandText=Q;
					cmd.Parameters.Clear();
					cmd.Parameters.AddWithValue("@d1", cmbFilesDSX.Items[i].ToString());
					cmd.Parameters.AddWithValue("@d2", fb);
					cmd.ExecuteNonQuery();
				}
				catch (NullReferenceException)
				{}
				if (useFileBy2)
				{
					try
					{
						Q = "SELECT [Customer Data].Source_Value FROM Configuration INNER JOIN [Customer Data] ON Configuration.Value = [Customer Data].Source_Field WHERE ((([Customer Data].FileName)=?) AND ((Configuration.Property)='FileBy2'))UNION SELECT Value FROM Configuration WHERE LEFT(Value,1)='\"' AND Property='FileBy2';";
						cmd.CommandText=Q;
						cmd.Parameters.Clear();
						cmd.Parameters.AddWithValue("@fname",cmbFilesDSX.Items[i].ToString());
						fb = cmd.ExecuteScalar().ToString();
                        fb = Regex.Replace(fb, "\"", "").Trim();	// Regex code for filtering out quotes that the query unions in.
						Q = "UPDATE Hierarchy SET Hierarchy.FileBy2 = ? WHERE (((Hierarchy.FileName)=?));";
						cmd.CommandText=Q;
						cmd.Parameters.Clear();
						cmd.Parameters.AddWithValue("@fb2", fb);
						cmd.Parameters.AddWithValue("@fname", cmbFilesDSX.Items[i].ToString());
						cmd.ExecuteNonQuery();
					}
					catch (NullReferenceException)
					{}
				}	
				if (useFileBy3)
				{
					try
					{
						Q = "SELECT [Customer Data].Source_Value FROM Configuration INNER JOIN [Customer Data] ON Configuration.Value = [Customer Data].Source_Field WHERE ((([Customer Data].FileName)=?) AND ((Configuration.Property)='FileBy3'))UNION SELECT Value FROM Configuration WHERE LEFT(Value,1)='\"' AND Property='FileBy3';";
						cmd.CommandText=Q;
						cmd.Parameters.Clear();
						cmd.Parameters.AddWithValue("@fname",cmbFilesDSX.Items[i].ToString());
						fb=cmd.ExecuteScalar().ToString();
                        fb = Regex.Replace(fb, "\"", "").Trim();	// Regex code for filtering out quotes that the query unions in.
						Q = "UPDATE Hierarchy SET Hierarchy.FileBy3 = ? WHERE (((Hierarchy.FileName)=?));";
						cmd.CommandText=Q;
						cmd.Parameters.Clear();
						cmd.Parameters.AddWithValue("@fb3", fb);
						cmd.Parameters.AddWithValue("@fname", cmbFilesDSX.Items[i].ToString());
						cmd.ExecuteNonQuery();
					}
					catch (NullReferenceException)
					{}
				}	
				if (useFileBy4)
				{
					try
					{
						Q = "SELECT [Customer Data].Source_Value FROM Configuration INNER JOIN [Customer Data] ON Configuration.Value = [Customer Data].Source_Field WHERE ((([Customer Data].FileName)=?) AND ((Configuration.Property)='FileBy4'))UNION SELECT Value FROM Configuration WHERE LEFT(Value,1)='\"' AND Property='FileBy4';";
						cmd.CommandText=Q;
						cmd.Parameters.Clear();
						cmd.Parameters.AddWithValue("@fname",cmbFilesDSX.Items[i].ToString());
						fb=cmd.ExecuteScalar().ToString();
                        fb = Regex.Replace(fb, "\"", "").Trim();	// Regex code for filtering out quotes that the query unions in.
						Q = "UPDATE Hierarchy SET Hierarchy.FileBy4 = ? WHERE (((Hierarchy.FileName)=?));";
						cmd.CommandText=Q;
						cmd.Parameters.Clear();
						cmd.Parameters.AddWithValue("@fb4", fb);
						cmd.Parameters.AddWithValue("@fname", cmbFilesDSX.Items[i].ToString());
						cmd.ExecuteNonQuery();
					}
					catch (NullReferenceException)
					{}
				}
				if (useFileBy5)
				{
					try
					{
						Q = "SELECT [Customer Data].Source_Value FROM Configuration INNER JOIN [Customer Data] ON Configuration.Value = [Customer Data].Source_Field WHERE ((([Customer Data].FileName)=?) AND ((Configuration.Property)='FileBy5'))UNION SELECT Value FROM Configuration WHERE LEFT(Value,1)='\"' AND Property='FileBy5';";
						cmd.CommandText=Q;
						cmd.Parameters.Clear();
						cmd.Parameters.AddWithValue("@fname",cmbFilesDSX.Items[i].ToString());
						fb=cmd.ExecuteScalar().ToString();
                        fb = Regex.Replace(fb, "\"", "").Trim();	// Regex code for filtering out quotes that the query unions in.
						Q = "UPDATE Hierarchy SET Hierarchy.FileBy5 = ? WHERE (((Hierarchy.FileName)=?));";
						cmd.CommandText=Q;
						cmd.Parameters.Clear();
						cmd.Parameters.AddWithValue("@fb5", fb);
						cmd.Parameters.AddWithValue("@fname", cmbFilesDSX.Items[i].ToString());
						cmd.ExecuteNonQuery();
					}
					catch (NullReferenceException)
					{}
				}
			}
		}
		
		/// <summary>
		/// Shows the tree in place of the preview and swaps the two toggle buttons, which share one
		/// position.
		/// </summary>
		private void cmdView_Click(object sender, System.EventArgs e)
		{
			cmdShowPreview.Visible=true;
			dst.ds_ShowTree();
			cmdView.Visible=false;
			txtPreview.Visible=false;
		}

		/// <summary>
		/// Checks each listed file's levels against the loaded tree without writing anything; the
		/// first missing node sets bHierarchyErrors, logs it and ends the whole check, so later
		/// files are not examined.
		/// </summary>
		private void ValidateHierarchy(OdbcConnection con, OdbcCommand mc)
        {
			TreeNode nSubCollection=null;
			TreeNode nLevel1=null;
			TreeNode nLevel2=null;
			TreeNode nLevel3=null;
			TreeNode nLevel4=null;
			TreeNode nLevel5=null;
			
			String fn=null;
			String Q=null;
			Object fb;
			String sFileBy1 = null;
			String sFileBy2 = null;
			String sFileBy3 = null;
			String sFileBy4 = null;
			String sFileBy5 = null;
			
			
			bHierarchyErrors=false;
            mc.CommandType = CommandType.Text;
			for (int i=0;i<cmbFilesDSX.Items.Count;i++)
			{
                fn = cmbFilesDSX.Items[i].ToString();
				String sSubCollections="true";
			    Q = "select [Value] from [Configuration] where [Property]='Subcollections';";
                mc.CommandText = Q;
                sSubCollections = mc.ExecuteScalar().ToString();
				
				Q = "select [FileBy1] from [Hierarchy] where [FileName]=?;";
				mc.CommandText = Q;
				mc.Parameters.Clear();
				mc.Parameters.AddWithValue("@fn",fn);
				fb = mc.ExecuteScalar();
				// A file without a [Hierarchy] row also ends the check, without setting an error.
				if (fb == null)
				{
					return;
				}
				sFileBy1 = fb.ToString();
				fb=null;
				if (useFileBy2)
				{
					try
					{
						Q = "select [FileBy2] from [Hierarchy] where [FileName]=?;";
						mc.CommandText = Q;
						fb = mc.ExecuteScalar();
					}
					catch (NullReferenceException)
					{}
				}
				sFileBy2 = (fb==null) ? null : fb.ToString();
				fb=null;
				if (useFileBy3)
				{
					try
					{
						Q = "select [FileBy3] from [Hierarchy] where [FileName]=?;";
						mc.CommandText = Q;
						fb = mc.ExecuteScalar();
					}
					catch (NullReferenceException)
					{}
				}
				sFileBy3 = (fb==null) ? null : fb.ToString();
				fb=null;
				if (useFileBy4)
				{
					try
					{
						Q = "select [FileBy4] from [Hierarchy] where [FileName]=?;";
						mc.CommandText = Q;
						fb = mc.ExecuteScalar();
					}
					catch (NullReferenceException)
					{}
				}
				sFileBy4 = (fb==null) ? null : fb.ToString();
				fb=null;
				if (useFileBy5)
				{
					try
					{
						Q = "select [FileBy5] from [Hierarchy] where [FileName]=?;";
						mc.CommandText = Q;
						fb = mc.ExecuteScalar();
					}
					catch (NullReferenceException)
					{}
				}
				sFileBy5=(fb==null) ? null : fb.ToString();

				Q = "select [Value] from [Configuration] where [Property]='MainCollectionId';";
				mc.CommandText = Q;
				mc.ExecuteScalar().ToString();
        
				// The subcollection node is looked up by the first character of the level-1 value,
				// as in the tree-mode script.
				if (sSubCollections.ToLower().Equals("true") && !sFileBy1.Equals(""))
				{

                    String sSubCollection = sFileBy1.Substring(0, 1);
                    nSubCollection = dst.ds_getNodeByNodeTitle(sSubCollection, true);
                    if (nSubCollection == null)
                    {
                        bHierarchyErrors = true;
                        WriteLogMessage("ERROR: Could not find subcollection node: " + sSubCollection + "\r\n", false);
                        return;
                    }
				}
						
				if (!sFileBy1.Equals(""))
				{
					if (sSubCollections.ToLower().Equals("true"))
					{
						nLevel1 = dst.ds_getChildNodeByNodeTitle(nSubCollection, sFileBy1, true);
					}
					else
					{
						nLevel1 = dst.ds_getNodeByNodeTitle(sFileBy1, true);
					}
					if (nLevel1 == null)
					{
                        bHierarchyErrors = true;
						WriteLogMessage("ERROR: Could not find level 1 node: " + sFileBy1 + "\r\n", false);
						return;
					}
				}
				
				// Deeper levels resolve as children of the previous level's node.
				if (useFileBy2 && sFileBy2!=null && !sFileBy2.Equals(""))
				{
					nLevel2 = dst.ds_getChildNodeByNodeTitle(nLevel1, sFileBy2, true);
					if (nLevel2 == null)
					{
                        bHierarchyErrors = true;
						WriteLogMessage("ERROR: Could not find level 2 node: " + sFileBy2 + "\r\n", false);
						return;
					}
				}	
				
				if (useFileBy3 && sFileBy3!=null && !sFileBy3.Equals(""))
				{
					nLevel3 = dst.ds_getChildNodeByNodeTitle(nLevel2, sFileBy3, true);
					if (nLevel3 == null)
					{
                        bHierarchyErrors = true;
						WriteLogMessage("ERROR: Could not find level 3 node: " + sFileBy3 + "\r\n", false);
						return;
					}
				}	
				
				if (useFileBy4 && sFileBy4!=null && !sFileBy4.Equals(""))
				{
					nLevel4 = dst.ds_getChildNodeByNodeTitle(nLevel3, sFileBy4, true);
					if (nLevel4 == null)
					{
                        bHierarchyErrors = true;
						WriteLogMessage("ERROR: Could not find level 4 node: " + sFileBy4 + "\r\n", false);
						return;
					}
				}
				
				if (useFileBy5 && sFileBy5!=null && !sFileBy5.Equals(""))
				{
					nLevel5 = dst.ds_getChildNodeByNodeTitle(nLevel4, sFileBy5, true);
					if (nLevel5 == null)
					{
                        bHierarchyErrors = true;
						WriteLogMessage("ERROR: Could not find level 5 node: " + sFileBy5 + "\r\n", false);
						return;
					}
				}
			}
		}
		/// <summary>
		/// Reverse of cmdView_Click: hides the tree and shows the preview again.
		/// </summary>
		private void cmdShowPreview_Click(object sender, System.EventArgs e)
		{
			cmdShowPreview.Visible=false;
			dst.ds_HideTree();
			cmdView.Visible=true;
			txtPreview.Visible=true;
		}

		/// <summary>
		/// Writes and runs one script that creates the collections missing from the loaded tree for
		/// every distinct level combination in [Hierarchy].
		/// </summary>
		private void CreateHierarchyScript(OdbcConnection con)
		{
			TreeNode nSub=null;
			TreeNode n1=null;
			TreeNode n2=null;
			TreeNode n3=null;
			TreeNode n4=null;
			TreeNode n5=null;
			String SubCollection=null;
			String sFileBy1=null;
			String sFileBy2=null;
			String sFileBy3=null;
			String sFileBy4=null;
			String sFileBy5=null;
			String sSubCollectionNode=null;
			String sNode1 = null;
			String sNode2 = null;
			String sNode3 = null;
			String sNode4 = null;
			String sNode5 = null;
			bool bMkdirSub=false;
			bool bMkdir1=false;
			bool bMkdir2=false;
			bool bMkdir3=false;
			bool bMkdir4=false;
			bool bMkdir5=false;
			
			OdbcCommand mc = new OdbcCommand();
			mc.Connection = con;
			
			// The script sits in the app-data folder and replaces any earlier one.
			String tempDSXFile = Path.Combine(appDataPath,"CreateHierarchy.dsx");
			if (File.Exists(tempDSXFile))
			{
				File.Delete(tempDSXFile);
			}
			WriteLogMessage("Generating Hierarchy Script...",false);
			StreamWriter sw = new StreamWriter(tempDSXFile,false);
			// The header carries the login, and WriteDSXHeader also refreshes bHierarchyRequired.
			WriteDSXHeader(sw, con, mc);
			
			mc.CommandType=CommandType.Text;
			// Distinct combinations give one creation sequence per path even when many files share
			// it.
			mc.CommandText="SELECT distinct Hierarchy.FileBy1, Hierarchy.FileBy2, Hierarchy.FileBy3, Hierarchy.FileBy4, Hierarchy.FileBy5 FROM Hierarchy;";

			OdbcDataReader dr = mc.ExecuteReader();
			if (dr.HasRows) 
			{
				while (dr.Read())
				{
					sFileBy1=dr.GetString(0);
					sFileBy2 = dr.GetString(1);
					sFileBy3 = dr.GetString(2);
					sFileBy4 = dr.GetString(3);
					sFileBy5 = dr.GetString(4);
					
					sSubCollectionNode = null;
					sNode1 = null;
					sNode2 = null;
					sNode3 = null;
					sNode4 = null;
					sNode5 = null;
					
					nSub = null;
					n1 = null;
					n2 = null;
					n3 = null;
					n4 = null;
					n5 = null;
					
					bMkdirSub=false;
					bMkdir1=false;
					bMkdir2=false;
					bMkdir3=false;
					bMkdir4=false;
					bMkdir5=false;
					
					// Once a level is missing, every deeper level is marked for mkdir, because
					// children of a new collection cannot yet exist.
					// An empty level 1 skips the subcollection step, as in the script for each file.
					if (bSubCollections && !sFileBy1.Equals(""))
					{
						SubCollection = sFileBy1.Substring(0,1);
						nSub=dst.ds_getNodeByNodeTitle(SubCollection,true);
						if (nSub == null) 
						{
							bMkdirSub=true;
							bMkdir1=true;
							bMkdir2=true;
							bMkdir3=true;
							bMkdir4=true;
							bMkdir5=true;
						} 
						else 
						{
							sSubCollectionNode=nSub.Tag.ToString();
						}
					}
					
					if (!sFileBy1.Equals(""))
					{
						if (bSubCollections)
						{
							n1=dst.ds_getChildNodeByNodeTitle(nSub,sFileBy1, true);
						}
						else
						{
							n1=dst.ds_getNodeByNodeTitle(sFileBy1, true);
						}
						if (n1 == null) 
						{
							bMkdir1=true;
							bMkdir2=true;
							bMkdir3=true;
							bMkdir4=true;
							bMkdir5=true;
						} 
						else 
						{
							sNode1=n1.Tag.ToString();
						}
					}
					
					if (!sFileBy2.Equals(""))
					{
						n2=dst.ds_getChildNodeByNodeTitle(n1,sFileBy2, true);
						if (n2 == null) 
						{
							bMkdir2=true;
							bMkdir3=true;
							bMkdir4=true;
							bMkdir5=true;
						} 
						else 
						{
							sNode2=n2.Tag.ToString();
						}
					}	
				
					if (!sFileBy3.Equals(""))
					{
						n3=dst.ds_getChildNodeByNodeTitle(n2,sFileBy3, true);
						if (n3 == null) 
						{
							bMkdir3=true;
							bMkdir4=true;
							bMkdir5=true;
						} 
						else 
						{
							sNode3=n3.Tag.ToString();
						}
					}	

					if (!sFileBy4.Equals(""))
					{
						n4=dst.ds_getChildNodeByNodeTitle(n3,sFileBy4, true);
						if (n4 == null) 
						{
							bMkdir4=true;
							bMkdir5=true;
						} 
						else 
						{
							sNode4=n4.Tag.ToString();
						}
					}	
				
					if (!sFileBy5.Equals(""))
					{
						n5=dst.ds_getChildNodeByNodeTitle(n4,sFileBy5, true);
						if (n5 == null) 
						{
							bMkdir5=true;
						}
						else 
						{
							sNode5=n5.Tag.ToString();
						}
					}			
				
					// Each combination begins at the main collection; an existing level is entered
					// by its node Tag just before the first mkdir below it, e.g. North existing
					// and Q1 missing give cd c<main>, cd <North's tag>, mkdir "Q1", cd %DSHandle%.
					sw.WriteLine("cd c" + strMainCollectionID);
					if (bSubCollections) 
                    {
						if (bMkdirSub) 
                        {
							sw.WriteLine("mkdir \"" + EscapeScriptValue(SubCollection.ToUpper()) + "\"");
							sw.WriteLine("cd %DSHandle%");
                        }
                    }
					// Each created level is entered through %DSHandle%, so the next mkdir goes
					// inside it.
					if (bMkdir1 && !sFileBy1.Trim().Equals("")) 
					{
						if (bSubCollections && sSubCollectionNode != null)
                        {
							sw.WriteLine("cd " + sSubCollectionNode);
                        }
						sw.WriteLine("mkdir \"" + EscapeScriptValue(sFileBy1) + "\"");
						sw.WriteLine("cd %DSHandle%");
					}
					if (bMkdir2 && !sFileBy2.Trim().Equals(""))
					{
						if (sNode1 != null)
						{
							sw.WriteLine("cd " + sNode1);
						}
						sw.WriteLine("mkdir \"" + EscapeScriptValue(sFileBy2) + "\"");
						sw.WriteLine("cd %DSHandle%");
					}
					if (bMkdir3 && !sFileBy3.Trim().Equals(""))
					{
						if (sNode2 != null)
						{
							sw.WriteLine("cd " + sNode2);
						}
						sw.WriteLine("mkdir \"" + EscapeScriptValue(sFileBy3) + "\"");
						sw.WriteLine("cd %DSHandle%");
					}	
					if (bMkdir4 && !sFileBy4.Trim().Equals(""))
					{
						if (sNode3 != null)
						{
							sw.WriteLine("cd " + sNode3);
						}
						sw.WriteLine("mkdir \"" + EscapeScriptValue(sFileBy4) + "\"");
						sw.WriteLine("cd %DSHandle%");
					}	
					if (bMkdir5 && !sFileBy5.Trim().Equals(""))
					{
						if (sNode4 != null)
						{
							sw.WriteLine("cd " + sNode4);
						}
						sw.WriteLine("mkdir \"" + EscapeScriptValue(sFileBy5) + "\"");
						sw.WriteLine("cd %DSHandle%");
					}
				}
				
				sw.WriteLine("writelog \"" + tempDSXFile + ".log\"");
				sw.WriteLine("logout");
				sw.WriteLine("exit");
				sw.Close();
				// The loader runs once for all combinations, after the last one is written.
				ExecuteDSX(tempDSXFile);
				// The script holds the login in plain text.
				File.Delete(tempDSXFile);
			}
			sw.Close();
			dr.Close();
			dr=null;
		}

		/// <summary>
		/// Handler of the hidden Load Tree button; reloads the tree from the template.
		/// </summary>
		private void button1_Click(object sender, System.EventArgs e)
		{
			LoadHierarchyTree();
		}

		/// <summary>
		/// A new data file invalidates the staged tables, so Generate is disabled until the next
		/// validation.
		/// </summary>
		private void txtDataFile_TextChanged(object sender, System.EventArgs e)
		{
			cmdGenerate.Enabled=false;
			txtPreview.Clear();
			statusBar1.Panels[0].Text = "";
		}

        /// <summary>
        /// Opens the intake configuration dialog modally; its parent menu is hidden in the
        /// designer.
        /// </summary>
        private void menuItem11_Click(object sender, EventArgs e)
        {
            cfdsIntakeConfig configCIM = new cfdsIntakeConfig();
            configCIM.disableExpirationYears();
            configCIM.ShowDialog();
            configCIM.Close();
            configCIM.Dispose();
            configCIM = null;
        }

        /// <summary>
        /// Switching mode invalidates validation and resets options: intake forces load, tree and
        /// collection creation off and Delete Temp Files on, all locked; leaving intake re-enables
        /// them with load, tree and creation off and deletion on.
        /// </summary>
        private void chkUseContentIntake_CheckedChanged(object sender, EventArgs e)
        {            
			cmdGenerate.Enabled=false;
			txtPreview.Clear();
			statusBar1.Panels[0].Text = "";
            if (chkUseContentIntake.Checked)
            {
                chkCreateHierarchy.Checked = false;
                chkCreateHierarchy.Enabled = false;
                chkDeleteTempFiles.Checked = false;
                chkDeleteTempFiles.Enabled = false;
                chkLoad.Checked = false;
                chkLoad.Enabled = false;
                chkUseTree.Checked = false;
                chkUseTree.Enabled = false;
                chkDeleteTempFiles.Checked = true;
                chkDeleteTempFiles.Enabled = false;
            }
            else
            {
                chkCreateHierarchy.Checked = false;
                chkCreateHierarchy.Enabled = true;
                chkDeleteTempFiles.Checked = true;
                chkDeleteTempFiles.Enabled = true;
                chkLoad.Checked = false;
                chkLoad.Enabled = true;
                chkUseTree.Checked = false;
                chkUseTree.Enabled = true;
                chkDeleteTempFiles.Checked = true;
                chkDeleteTempFiles.Enabled = true;
            }
        }

        private void cmdClearPreview_Click(object sender, EventArgs e)
        {
            txtPreview.Clear();
        }
        /// <summary>
        /// Tests a string against three shapes: M/D/YY or M/D/YYYY, the same with hyphens, and
        /// YYYY-MM-DD with two-digit month and day. Only the shape is tested, e.g. 19/39/00
        /// matches, and the conversion that follows then throws and is caught.
        /// </summary>
        public bool looksLikeDate(String candidate)
        {
            Regex datePattern1 = new Regex(@"^[01]?\d/[0123]?\d/((19|20)?\d\d)$");
            Regex datePattern2 = new Regex(@"^[01]?\d-[0123]?\d-((19|20)?\d\d)$");
            Regex datePattern3 = new Regex(@"^((19|20)\d\d)-[01]\d-[0123]\d$");
            // Null and empty strings are never treated as dates.
            if (candidate == null)
            {
                return false;
            }
            if (candidate.Length == 0)
            {
                return false;
            }
            return (datePattern1.IsMatch(candidate) || datePattern2.IsMatch(candidate) || datePattern3.IsMatch(candidate));
        }
	}
}
