/*
 * Holds every template setting in the dialog's own controls and keeps the field mapping in one
 * DataTable that the grid edits, so loading, editing, reading and saving all use the same state.
 * LoadTemplate resets everything, parses the XML, pushes each setting through its property setter
 * and appends the mapping rows. SaveTemplate does the reverse: it reads the properties into a new
 * one-row Settings table, adds a copy of the mapping and writes both with their schema.
 * LoadFieldsFromDataFile rebuilds the mapping from a data file's header and carries over the rows
 * whose Source_Field is still there. CommitMappingEdit runs before the mapping is read, so a
 * pending grid edit is counted, and RefreshFileByItems runs after the mapping changes.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace DAVupDoc
{
	/// <summary>
	/// The Template Editor, and the reader of a template file. A template (.tpl) is the XML that a
	/// DataSet named "DAVupDocTemplate" writes with its schema: the table "Settings" (one row, one
	/// column per setting) and the table "FieldMapping" (one row per data-file column, in the
	/// file's column order). The dialog's controls hold the values; the public properties read and
	/// write them, so a form made with a file name (and never shown) serves as the reader.
	/// </summary>
	public class frmTemplate : System.Windows.Forms.Form
	{
		/// <summary>Window title without the file name.</summary>
		private const string TitleText = "Template Editor";
		/// <summary>The filter of every template file dialog, the same as frmMain's.</summary>
		private const string TemplateFilter = "Template Files (*.tpl)|*.tpl";
		/// <summary>
		/// SaveTemplate gives the written DataSet this name; LoadTemplate reads into an unnamed
		/// DataSet and looks up tables only by name.
		/// </summary>
		private const string DataSetName = "DAVupDocTemplate";
		/// <summary>
		/// Holds one row, and each column is added with the type of its value, so on save strings,
		/// bools and an int each get their own column type.
		/// </summary>
		private const string SettingsTableName = "Settings";
		/// <summary>
		/// This is also mappingTable's own table name, so the copy SaveTemplate adds is written
		/// under it and LoadTemplate finds it there.
		/// </summary>
		private const string MappingTableName = "FieldMapping";
		/// <summary>The DocuShare object type of a document: the custom object until one is set.</summary>
		private const string DefaultCustomObject = "Document";

		/// <summary>
		/// The field mapping the grid shows. Its columns are Source_Field, Document_Field, Include,
		/// IsExpression and ExpressionValue, in that order (frmMain reads them by position).
		/// </summary>
		private DataTable mappingTable;
		/// <summary>
		/// The grid's view of mappingTable: rows come only from the data file's header, so the grid
		/// neither adds nor deletes them.
		/// </summary>
		private DataView mappingView;
		/// <summary>The template file last loaded or saved; "" for a new template.</summary>
		private string templateFile = "";

		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem mnuFile;
		private System.Windows.Forms.MenuItem mnuNew;
		private System.Windows.Forms.MenuItem mnuOpen;
		private System.Windows.Forms.MenuItem mnuSave;
		private System.Windows.Forms.MenuItem mnuSaveAs;
		private System.Windows.Forms.MenuItem mnuSeparator1;
		private System.Windows.Forms.MenuItem mnuClose;
		private System.Windows.Forms.GroupBox grpServer;
		private System.Windows.Forms.Label lblTargetServer;
		private System.Windows.Forms.TextBox txtTargetServer;
		private System.Windows.Forms.Label lblProxyServer;
		private System.Windows.Forms.TextBox txtProxyServer;
		private System.Windows.Forms.Label lblDomain;
		private System.Windows.Forms.TextBox txtDomain;
		private System.Windows.Forms.Label lblUserName;
		private System.Windows.Forms.TextBox txtUserName;
		private System.Windows.Forms.Label lblPassword;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.Label lblLoaderPath;
		private System.Windows.Forms.TextBox txtLoaderPath;
		private System.Windows.Forms.Button cmdBrowseLoaderPath;
		private System.Windows.Forms.GroupBox grpCollections;
		private System.Windows.Forms.Label lblMainCollection;
		/// <summary>
		/// This box and txtDefaultCollectionId take only digits and control keys from the keyboard,
		/// through txtDigitsOnly_KeyPress.
		/// </summary>
		private System.Windows.Forms.TextBox txtMainCollection;
		private System.Windows.Forms.Label lblMainCollectionId;
		private System.Windows.Forms.TextBox txtMainCollectionId;
		private System.Windows.Forms.Label lblDefaultCollectionId;
		private System.Windows.Forms.TextBox txtDefaultCollectionId;
		private System.Windows.Forms.Label lblTempDir;
		private System.Windows.Forms.TextBox txtTempDir;
		private System.Windows.Forms.Button cmdBrowseTempDir;
		private System.Windows.Forms.CheckBox chkSubcollections;
		private System.Windows.Forms.CheckBox chkHierarchyRequired;
		private System.Windows.Forms.GroupBox grpFileBy;
		private System.Windows.Forms.Label lblFileBy1;
		/// <summary>
		/// An editable list: the text may be any value, and the items are refilled from the
		/// mapping's Source_Field names.
		/// </summary>
		private System.Windows.Forms.ComboBox cmbFileBy1;
		private System.Windows.Forms.Label lblFileBy2;
		private System.Windows.Forms.ComboBox cmbFileBy2;
		private System.Windows.Forms.Label lblFileBy3;
		private System.Windows.Forms.ComboBox cmbFileBy3;
		private System.Windows.Forms.Label lblFileBy4;
		private System.Windows.Forms.ComboBox cmbFileBy4;
		private System.Windows.Forms.Label lblFileBy5;
		private System.Windows.Forms.ComboBox cmbFileBy5;
		private System.Windows.Forms.GroupBox grpOptions;
		private System.Windows.Forms.Label lblExpirationYears;
		/// <summary>
		/// Range 0 to 999; SetNumber clamps to it, so a template value of 1500 loads as 999.
		/// </summary>
		private System.Windows.Forms.NumericUpDown nudExpirationYears;
		private System.Windows.Forms.Label lblDeletionYears;
		private System.Windows.Forms.NumericUpDown nudDeletionYears;
		private System.Windows.Forms.Label lblDeleteProperty;
		private System.Windows.Forms.TextBox txtDeleteProperty;
		private System.Windows.Forms.Label lblLoadDelay;
		/// <summary>
		/// Range 0 to 3,600,000 in steps of 100.
		/// </summary>
		private System.Windows.Forms.NumericUpDown nudLoadDelay;
		private System.Windows.Forms.CheckBox chkUseCustomObject;
		/// <summary>
		/// Enabled only while chkUseCustomObject is ticked (UpdateEnabledControls).
		/// </summary>
		private System.Windows.Forms.TextBox txtCustomObject;
		private System.Windows.Forms.GroupBox grpContentIntake;
		private System.Windows.Forms.Label lblCIMContentIntakeName;
		private System.Windows.Forms.TextBox txtCIMContentIntakeName;
		private System.Windows.Forms.Label lblCIMTargetDirectory;
		private System.Windows.Forms.TextBox txtCIMTargetDirectory;
		private System.Windows.Forms.Button cmdBrowseCIMTargetDirectory;
		private System.Windows.Forms.Label lblCIMPermissionType;
		/// <summary>
		/// A DropDownList, so only listed values can be chosen; the pCIM_PermissionType setter adds
		/// a value the list lacks.
		/// </summary>
		private System.Windows.Forms.ComboBox cmbCIMPermissionType;
		private System.Windows.Forms.Label lblCIMCustomPermissionType;
		/// <summary>
		/// Enabled only while the permission type is "Custom".
		/// </summary>
		private System.Windows.Forms.TextBox txtCIMCustomPermissionType;
		private System.Windows.Forms.Label lblCIMProducerName;
		private System.Windows.Forms.TextBox txtCIMProducerName;
		private System.Windows.Forms.Label lblCIMProducerEmail;
		private System.Windows.Forms.TextBox txtCIMProducerEmail;
		private System.Windows.Forms.Label lblCIMProducerPhone;
		private System.Windows.Forms.TextBox txtCIMProducerPhone;
		private System.Windows.Forms.Label lblCIMMaxVersions;
		/// <summary>
		/// Range 0 to 9999.
		/// </summary>
		private System.Windows.Forms.NumericUpDown nudCIMMaxVersions;
		private System.Windows.Forms.CheckBox chkCIMUseCSV;
		private System.Windows.Forms.Label lblDataFile;
		private System.Windows.Forms.TextBox txtDataFile;
		private System.Windows.Forms.Button cmdBrowseDataFile;
		private System.Windows.Forms.Label lblMapping;
		/// <summary>
		/// Bound to mappingView in CreateMappingTable; its designer columns find their table
		/// columns through DataPropertyName.
		/// </summary>
		private System.Windows.Forms.DataGridView gridMapping;
		private System.Windows.Forms.DataGridViewTextBoxColumn colSourceField;
		private System.Windows.Forms.DataGridViewTextBoxColumn colDocumentField;
		private System.Windows.Forms.DataGridViewCheckBoxColumn colInclude;
		private System.Windows.Forms.DataGridViewCheckBoxColumn colIsExpression;
		private System.Windows.Forms.DataGridViewTextBoxColumn colExpressionValue;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;

		/// <summary>
		/// A new, empty template.
		/// </summary>
		public frmTemplate()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Must come before ResetToDefaults, which clears mappingTable and reads it to fill the
			// File By lists.
			CreateMappingTable();
			ResetToDefaults();
		}

		/// <summary>
		/// The template in fileName: the form is used to read the file's settings through its
		/// properties and is not shown.
		/// </summary>
		public frmTemplate(string fileName)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			CreateMappingTable();
			ResetToDefaults();
			// Throws FileNotFoundException when the file is missing, so this constructor fails
			// instead of giving an empty template.
			LoadTemplate(fileName);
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
				// mappingView is not in components, so it is disposed here by hand.
				if (mappingView != null)
				{
					mappingView.Dispose();
				}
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
			this.components = new System.ComponentModel.Container();
			this.mainMenu1 = new System.Windows.Forms.MainMenu(this.components);
			this.mnuFile = new System.Windows.Forms.MenuItem();
			this.mnuNew = new System.Windows.Forms.MenuItem();
			this.mnuOpen = new System.Windows.Forms.MenuItem();
			this.mnuSave = new System.Windows.Forms.MenuItem();
			this.mnuSaveAs = new System.Windows.Forms.MenuItem();
			this.mnuSeparator1 = new System.Windows.Forms.MenuItem();
			this.mnuClose = new System.Windows.Forms.MenuItem();
			this.grpServer = new System.Windows.Forms.GroupBox();
			this.lblTargetServer = new System.Windows.Forms.Label();
			this.txtTargetServer = new System.Windows.Forms.TextBox();
			this.lblProxyServer = new System.Windows.Forms.Label();
			this.txtProxyServer = new System.Windows.Forms.TextBox();
			this.lblDomain = new System.Windows.Forms.Label();
			this.txtDomain = new System.Windows.Forms.TextBox();
			this.lblUserName = new System.Windows.Forms.Label();
			this.txtUserName = new System.Windows.Forms.TextBox();
			this.lblPassword = new System.Windows.Forms.Label();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.lblLoaderPath = new System.Windows.Forms.Label();
			this.txtLoaderPath = new System.Windows.Forms.TextBox();
			this.cmdBrowseLoaderPath = new System.Windows.Forms.Button();
			this.grpCollections = new System.Windows.Forms.GroupBox();
			this.lblMainCollection = new System.Windows.Forms.Label();
			this.txtMainCollection = new System.Windows.Forms.TextBox();
			this.lblMainCollectionId = new System.Windows.Forms.Label();
			this.txtMainCollectionId = new System.Windows.Forms.TextBox();
			this.lblDefaultCollectionId = new System.Windows.Forms.Label();
			this.txtDefaultCollectionId = new System.Windows.Forms.TextBox();
			this.lblTempDir = new System.Windows.Forms.Label();
			this.txtTempDir = new System.Windows.Forms.TextBox();
			this.cmdBrowseTempDir = new System.Windows.Forms.Button();
			this.chkSubcollections = new System.Windows.Forms.CheckBox();
			this.chkHierarchyRequired = new System.Windows.Forms.CheckBox();
			this.grpFileBy = new System.Windows.Forms.GroupBox();
			this.lblFileBy1 = new System.Windows.Forms.Label();
			this.cmbFileBy1 = new System.Windows.Forms.ComboBox();
			this.lblFileBy2 = new System.Windows.Forms.Label();
			this.cmbFileBy2 = new System.Windows.Forms.ComboBox();
			this.lblFileBy3 = new System.Windows.Forms.Label();
			this.cmbFileBy3 = new System.Windows.Forms.ComboBox();
			this.lblFileBy4 = new System.Windows.Forms.Label();
			this.cmbFileBy4 = new System.Windows.Forms.ComboBox();
			this.lblFileBy5 = new System.Windows.Forms.Label();
			this.cmbFileBy5 = new System.Windows.Forms.ComboBox();
			this.grpOptions = new System.Windows.Forms.GroupBox();
			this.lblExpirationYears = new System.Windows.Forms.Label();
			this.nudExpirationYears = new System.Windows.Forms.NumericUpDown();
			this.lblDeletionYears = new System.Windows.Forms.Label();
			this.nudDeletionYears = new System.Windows.Forms.NumericUpDown();
			this.lblDeleteProperty = new System.Windows.Forms.Label();
			this.txtDeleteProperty = new System.Windows.Forms.TextBox();
			this.lblLoadDelay = new System.Windows.Forms.Label();
			this.nudLoadDelay = new System.Windows.Forms.NumericUpDown();
			this.chkUseCustomObject = new System.Windows.Forms.CheckBox();
			this.txtCustomObject = new System.Windows.Forms.TextBox();
			this.grpContentIntake = new System.Windows.Forms.GroupBox();
			this.lblCIMContentIntakeName = new System.Windows.Forms.Label();
			this.txtCIMContentIntakeName = new System.Windows.Forms.TextBox();
			this.lblCIMTargetDirectory = new System.Windows.Forms.Label();
			this.txtCIMTargetDirectory = new System.Windows.Forms.TextBox();
			this.cmdBrowseCIMTargetDirectory = new System.Windows.Forms.Button();
			this.lblCIMPermissionType = new System.Windows.Forms.Label();
			this.cmbCIMPermissionType = new System.Windows.Forms.ComboBox();
			this.lblCIMCustomPermissionType = new System.Windows.Forms.Label();
			this.txtCIMCustomPermissionType = new System.Windows.Forms.TextBox();
			this.lblCIMProducerName = new System.Windows.Forms.Label();
			this.txtCIMProducerName = new System.Windows.Forms.TextBox();
			this.lblCIMProducerEmail = new System.Windows.Forms.Label();
			this.txtCIMProducerEmail = new System.Windows.Forms.TextBox();
			this.lblCIMProducerPhone = new System.Windows.Forms.Label();
			this.txtCIMProducerPhone = new System.Windows.Forms.TextBox();
			this.lblCIMMaxVersions = new System.Windows.Forms.Label();
			this.nudCIMMaxVersions = new System.Windows.Forms.NumericUpDown();
			this.chkCIMUseCSV = new System.Windows.Forms.CheckBox();
			this.lblDataFile = new System.Windows.Forms.Label();
			this.txtDataFile = new System.Windows.Forms.TextBox();
			this.cmdBrowseDataFile = new System.Windows.Forms.Button();
			this.lblMapping = new System.Windows.Forms.Label();
			this.gridMapping = new System.Windows.Forms.DataGridView();
			this.colSourceField = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colDocumentField = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colInclude = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.colIsExpression = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.colExpressionValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.grpServer.SuspendLayout();
			this.grpCollections.SuspendLayout();
			this.grpFileBy.SuspendLayout();
			this.grpOptions.SuspendLayout();
			this.grpContentIntake.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudExpirationYears)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudDeletionYears)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudLoadDelay)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudCIMMaxVersions)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridMapping)).BeginInit();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
			this.mnuFile});
			// 
			// mnuFile
			// 
			this.mnuFile.Index = 0;
			this.mnuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
			this.mnuNew,
			this.mnuOpen,
			this.mnuSave,
			this.mnuSaveAs,
			this.mnuSeparator1,
			this.mnuClose});
			this.mnuFile.Text = "&File";
			// 
			// mnuNew
			// 
			this.mnuNew.Index = 0;
			this.mnuNew.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
			this.mnuNew.Text = "&New";
			this.mnuNew.Click += new System.EventHandler(this.mnuNew_Click);
			// 
			// mnuOpen
			// 
			this.mnuOpen.Index = 1;
			this.mnuOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
			this.mnuOpen.Text = "&Open...";
			this.mnuOpen.Click += new System.EventHandler(this.mnuOpen_Click);
			// 
			// mnuSave
			// 
			this.mnuSave.Index = 2;
			this.mnuSave.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
			this.mnuSave.Text = "&Save";
			this.mnuSave.Click += new System.EventHandler(this.mnuSave_Click);
			// 
			// mnuSaveAs
			// 
			this.mnuSaveAs.Index = 3;
			this.mnuSaveAs.Text = "Save &As...";
			this.mnuSaveAs.Click += new System.EventHandler(this.mnuSaveAs_Click);
			// 
			// mnuSeparator1
			// 
			this.mnuSeparator1.Index = 4;
			this.mnuSeparator1.Text = "-";
			// 
			// mnuClose
			// 
			this.mnuClose.Index = 5;
			this.mnuClose.Text = "&Close";
			this.mnuClose.Click += new System.EventHandler(this.mnuClose_Click);
			// 
			// grpServer
			// 
			this.grpServer.Controls.Add(this.cmdBrowseLoaderPath);
			this.grpServer.Controls.Add(this.txtLoaderPath);
			this.grpServer.Controls.Add(this.lblLoaderPath);
			this.grpServer.Controls.Add(this.txtPassword);
			this.grpServer.Controls.Add(this.lblPassword);
			this.grpServer.Controls.Add(this.txtUserName);
			this.grpServer.Controls.Add(this.lblUserName);
			this.grpServer.Controls.Add(this.txtDomain);
			this.grpServer.Controls.Add(this.lblDomain);
			this.grpServer.Controls.Add(this.txtProxyServer);
			this.grpServer.Controls.Add(this.lblProxyServer);
			this.grpServer.Controls.Add(this.txtTargetServer);
			this.grpServer.Controls.Add(this.lblTargetServer);
			this.grpServer.Location = new System.Drawing.Point(8, 8);
			this.grpServer.Name = "grpServer";
			this.grpServer.Size = new System.Drawing.Size(308, 172);
			this.grpServer.TabIndex = 0;
			this.grpServer.Text = "DocuShare Server";
			// 
			// lblTargetServer
			// 
			this.lblTargetServer.Location = new System.Drawing.Point(8, 20);
			this.lblTargetServer.Name = "lblTargetServer";
			this.lblTargetServer.Size = new System.Drawing.Size(96, 20);
			this.lblTargetServer.TabIndex = 0;
			this.lblTargetServer.Text = "Target Server:";
			this.lblTargetServer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtTargetServer
			// 
			this.txtTargetServer.Location = new System.Drawing.Point(106, 20);
			this.txtTargetServer.Name = "txtTargetServer";
			this.txtTargetServer.Size = new System.Drawing.Size(190, 20);
			this.txtTargetServer.TabIndex = 1;
			this.txtTargetServer.Text = "";
			// 
			// lblProxyServer
			// 
			this.lblProxyServer.Location = new System.Drawing.Point(8, 44);
			this.lblProxyServer.Name = "lblProxyServer";
			this.lblProxyServer.Size = new System.Drawing.Size(96, 20);
			this.lblProxyServer.TabIndex = 2;
			this.lblProxyServer.Text = "Proxy Server:";
			this.lblProxyServer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtProxyServer
			// 
			this.txtProxyServer.Location = new System.Drawing.Point(106, 44);
			this.txtProxyServer.Name = "txtProxyServer";
			this.txtProxyServer.Size = new System.Drawing.Size(190, 20);
			this.txtProxyServer.TabIndex = 3;
			this.txtProxyServer.Text = "";
			// 
			// lblDomain
			// 
			this.lblDomain.Location = new System.Drawing.Point(8, 68);
			this.lblDomain.Name = "lblDomain";
			this.lblDomain.Size = new System.Drawing.Size(96, 20);
			this.lblDomain.TabIndex = 4;
			this.lblDomain.Text = "Domain:";
			this.lblDomain.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtDomain
			// 
			this.txtDomain.Location = new System.Drawing.Point(106, 68);
			this.txtDomain.Name = "txtDomain";
			this.txtDomain.Size = new System.Drawing.Size(190, 20);
			this.txtDomain.TabIndex = 5;
			this.txtDomain.Text = "";
			// 
			// lblUserName
			// 
			this.lblUserName.Location = new System.Drawing.Point(8, 92);
			this.lblUserName.Name = "lblUserName";
			this.lblUserName.Size = new System.Drawing.Size(96, 20);
			this.lblUserName.TabIndex = 6;
			this.lblUserName.Text = "User Name:";
			this.lblUserName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtUserName
			// 
			this.txtUserName.Location = new System.Drawing.Point(106, 92);
			this.txtUserName.Name = "txtUserName";
			this.txtUserName.Size = new System.Drawing.Size(190, 20);
			this.txtUserName.TabIndex = 7;
			this.txtUserName.Text = "";
			// 
			// lblPassword
			// 
			this.lblPassword.Location = new System.Drawing.Point(8, 116);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(96, 20);
			this.lblPassword.TabIndex = 8;
			this.lblPassword.Text = "Password:";
			this.lblPassword.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtPassword
			// 
			this.txtPassword.Location = new System.Drawing.Point(106, 116);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(190, 20);
			this.txtPassword.TabIndex = 9;
			this.txtPassword.Text = "";
			// 
			// lblLoaderPath
			// 
			this.lblLoaderPath.Location = new System.Drawing.Point(8, 140);
			this.lblLoaderPath.Name = "lblLoaderPath";
			this.lblLoaderPath.Size = new System.Drawing.Size(96, 20);
			this.lblLoaderPath.TabIndex = 10;
			this.lblLoaderPath.Text = "Loader Path:";
			this.lblLoaderPath.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtLoaderPath
			// 
			this.txtLoaderPath.Location = new System.Drawing.Point(106, 140);
			this.txtLoaderPath.Name = "txtLoaderPath";
			this.txtLoaderPath.Size = new System.Drawing.Size(158, 20);
			this.txtLoaderPath.TabIndex = 11;
			this.txtLoaderPath.Text = "";
			// 
			// cmdBrowseLoaderPath
			// 
			this.cmdBrowseLoaderPath.Location = new System.Drawing.Point(268, 139);
			this.cmdBrowseLoaderPath.Name = "cmdBrowseLoaderPath";
			this.cmdBrowseLoaderPath.Size = new System.Drawing.Size(28, 22);
			this.cmdBrowseLoaderPath.TabIndex = 12;
			this.cmdBrowseLoaderPath.Text = "...";
			this.cmdBrowseLoaderPath.Click += new System.EventHandler(this.cmdBrowseLoaderPath_Click);
			// 
			// grpCollections
			// 
			this.grpCollections.Controls.Add(this.chkHierarchyRequired);
			this.grpCollections.Controls.Add(this.chkSubcollections);
			this.grpCollections.Controls.Add(this.cmdBrowseTempDir);
			this.grpCollections.Controls.Add(this.txtTempDir);
			this.grpCollections.Controls.Add(this.lblTempDir);
			this.grpCollections.Controls.Add(this.txtDefaultCollectionId);
			this.grpCollections.Controls.Add(this.lblDefaultCollectionId);
			this.grpCollections.Controls.Add(this.txtMainCollectionId);
			this.grpCollections.Controls.Add(this.lblMainCollectionId);
			this.grpCollections.Controls.Add(this.txtMainCollection);
			this.grpCollections.Controls.Add(this.lblMainCollection);
			this.grpCollections.Location = new System.Drawing.Point(324, 8);
			this.grpCollections.Name = "grpCollections";
			this.grpCollections.Size = new System.Drawing.Size(308, 172);
			this.grpCollections.TabIndex = 1;
			this.grpCollections.Text = "Collections";
			// 
			// lblMainCollection
			// 
			this.lblMainCollection.Location = new System.Drawing.Point(8, 20);
			this.lblMainCollection.Name = "lblMainCollection";
			this.lblMainCollection.Size = new System.Drawing.Size(108, 20);
			this.lblMainCollection.TabIndex = 0;
			this.lblMainCollection.Text = "Main Collection:";
			this.lblMainCollection.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtMainCollection
			// 
			this.txtMainCollection.Location = new System.Drawing.Point(118, 20);
			this.txtMainCollection.Name = "txtMainCollection";
			this.txtMainCollection.Size = new System.Drawing.Size(178, 20);
			this.txtMainCollection.TabIndex = 1;
			this.txtMainCollection.Text = "";
			// 
			// lblMainCollectionId
			// 
			this.lblMainCollectionId.Location = new System.Drawing.Point(8, 44);
			this.lblMainCollectionId.Name = "lblMainCollectionId";
			this.lblMainCollectionId.Size = new System.Drawing.Size(108, 20);
			this.lblMainCollectionId.TabIndex = 2;
			this.lblMainCollectionId.Text = "Main Collection Id:";
			this.lblMainCollectionId.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtMainCollectionId
			// 
			this.txtMainCollectionId.Location = new System.Drawing.Point(118, 44);
			this.txtMainCollectionId.Name = "txtMainCollectionId";
			this.txtMainCollectionId.Size = new System.Drawing.Size(80, 20);
			this.txtMainCollectionId.TabIndex = 3;
			this.txtMainCollectionId.Text = "";
			this.txtMainCollectionId.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtDigitsOnly_KeyPress);
			// 
			// lblDefaultCollectionId
			// 
			this.lblDefaultCollectionId.Location = new System.Drawing.Point(8, 68);
			this.lblDefaultCollectionId.Name = "lblDefaultCollectionId";
			this.lblDefaultCollectionId.Size = new System.Drawing.Size(108, 20);
			this.lblDefaultCollectionId.TabIndex = 4;
			this.lblDefaultCollectionId.Text = "Default Collection Id:";
			this.lblDefaultCollectionId.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtDefaultCollectionId
			// 
			this.txtDefaultCollectionId.Location = new System.Drawing.Point(118, 68);
			this.txtDefaultCollectionId.Name = "txtDefaultCollectionId";
			this.txtDefaultCollectionId.Size = new System.Drawing.Size(80, 20);
			this.txtDefaultCollectionId.TabIndex = 5;
			this.txtDefaultCollectionId.Text = "";
			this.txtDefaultCollectionId.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtDigitsOnly_KeyPress);
			// 
			// lblTempDir
			// 
			this.lblTempDir.Location = new System.Drawing.Point(8, 92);
			this.lblTempDir.Name = "lblTempDir";
			this.lblTempDir.Size = new System.Drawing.Size(108, 20);
			this.lblTempDir.TabIndex = 6;
			this.lblTempDir.Text = "Temp Directory:";
			this.lblTempDir.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtTempDir
			// 
			this.txtTempDir.Location = new System.Drawing.Point(118, 92);
			this.txtTempDir.Name = "txtTempDir";
			this.txtTempDir.Size = new System.Drawing.Size(146, 20);
			this.txtTempDir.TabIndex = 7;
			this.txtTempDir.Text = "";
			// 
			// cmdBrowseTempDir
			// 
			this.cmdBrowseTempDir.Location = new System.Drawing.Point(268, 91);
			this.cmdBrowseTempDir.Name = "cmdBrowseTempDir";
			this.cmdBrowseTempDir.Size = new System.Drawing.Size(28, 22);
			this.cmdBrowseTempDir.TabIndex = 8;
			this.cmdBrowseTempDir.Text = "...";
			this.cmdBrowseTempDir.Click += new System.EventHandler(this.cmdBrowseTempDir_Click);
			// 
			// chkSubcollections
			// 
			this.chkSubcollections.Location = new System.Drawing.Point(118, 116);
			this.chkSubcollections.Name = "chkSubcollections";
			this.chkSubcollections.Size = new System.Drawing.Size(178, 20);
			this.chkSubcollections.TabIndex = 9;
			this.chkSubcollections.Text = "Include subcollections";
			// 
			// chkHierarchyRequired
			// 
			this.chkHierarchyRequired.Location = new System.Drawing.Point(118, 140);
			this.chkHierarchyRequired.Name = "chkHierarchyRequired";
			this.chkHierarchyRequired.Size = new System.Drawing.Size(178, 20);
			this.chkHierarchyRequired.TabIndex = 10;
			this.chkHierarchyRequired.Text = "Hierarchy required";
			// 
			// grpFileBy
			// 
			this.grpFileBy.Controls.Add(this.cmbFileBy5);
			this.grpFileBy.Controls.Add(this.lblFileBy5);
			this.grpFileBy.Controls.Add(this.cmbFileBy4);
			this.grpFileBy.Controls.Add(this.lblFileBy4);
			this.grpFileBy.Controls.Add(this.cmbFileBy3);
			this.grpFileBy.Controls.Add(this.lblFileBy3);
			this.grpFileBy.Controls.Add(this.cmbFileBy2);
			this.grpFileBy.Controls.Add(this.lblFileBy2);
			this.grpFileBy.Controls.Add(this.cmbFileBy1);
			this.grpFileBy.Controls.Add(this.lblFileBy1);
			this.grpFileBy.Location = new System.Drawing.Point(8, 186);
			this.grpFileBy.Name = "grpFileBy";
			this.grpFileBy.Size = new System.Drawing.Size(308, 148);
			this.grpFileBy.TabIndex = 2;
			this.grpFileBy.Text = "File By (data column or \"literal title\")";
			// 
			// lblFileBy1
			// 
			this.lblFileBy1.Location = new System.Drawing.Point(8, 20);
			this.lblFileBy1.Name = "lblFileBy1";
			this.lblFileBy1.Size = new System.Drawing.Size(96, 20);
			this.lblFileBy1.TabIndex = 0;
			this.lblFileBy1.Text = "File By 1:";
			this.lblFileBy1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cmbFileBy1
			// 
			this.cmbFileBy1.Location = new System.Drawing.Point(106, 20);
			this.cmbFileBy1.MaxDropDownItems = 16;
			this.cmbFileBy1.Name = "cmbFileBy1";
			this.cmbFileBy1.Size = new System.Drawing.Size(190, 21);
			this.cmbFileBy1.TabIndex = 1;
			this.cmbFileBy1.Text = "";
			// 
			// lblFileBy2
			// 
			this.lblFileBy2.Location = new System.Drawing.Point(8, 44);
			this.lblFileBy2.Name = "lblFileBy2";
			this.lblFileBy2.Size = new System.Drawing.Size(96, 20);
			this.lblFileBy2.TabIndex = 2;
			this.lblFileBy2.Text = "File By 2:";
			this.lblFileBy2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cmbFileBy2
			// 
			this.cmbFileBy2.Location = new System.Drawing.Point(106, 44);
			this.cmbFileBy2.MaxDropDownItems = 16;
			this.cmbFileBy2.Name = "cmbFileBy2";
			this.cmbFileBy2.Size = new System.Drawing.Size(190, 21);
			this.cmbFileBy2.TabIndex = 3;
			this.cmbFileBy2.Text = "";
			// 
			// lblFileBy3
			// 
			this.lblFileBy3.Location = new System.Drawing.Point(8, 68);
			this.lblFileBy3.Name = "lblFileBy3";
			this.lblFileBy3.Size = new System.Drawing.Size(96, 20);
			this.lblFileBy3.TabIndex = 4;
			this.lblFileBy3.Text = "File By 3:";
			this.lblFileBy3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cmbFileBy3
			// 
			this.cmbFileBy3.Location = new System.Drawing.Point(106, 68);
			this.cmbFileBy3.MaxDropDownItems = 16;
			this.cmbFileBy3.Name = "cmbFileBy3";
			this.cmbFileBy3.Size = new System.Drawing.Size(190, 21);
			this.cmbFileBy3.TabIndex = 5;
			this.cmbFileBy3.Text = "";
			// 
			// lblFileBy4
			// 
			this.lblFileBy4.Location = new System.Drawing.Point(8, 92);
			this.lblFileBy4.Name = "lblFileBy4";
			this.lblFileBy4.Size = new System.Drawing.Size(96, 20);
			this.lblFileBy4.TabIndex = 6;
			this.lblFileBy4.Text = "File By 4:";
			this.lblFileBy4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cmbFileBy4
			// 
			this.cmbFileBy4.Location = new System.Drawing.Point(106, 92);
			this.cmbFileBy4.MaxDropDownItems = 16;
			this.cmbFileBy4.Name = "cmbFileBy4";
			this.cmbFileBy4.Size = new System.Drawing.Size(190, 21);
			this.cmbFileBy4.TabIndex = 7;
			this.cmbFileBy4.Text = "";
			// 
			// lblFileBy5
			// 
			this.lblFileBy5.Location = new System.Drawing.Point(8, 116);
			this.lblFileBy5.Name = "lblFileBy5";
			this.lblFileBy5.Size = new System.Drawing.Size(96, 20);
			this.lblFileBy5.TabIndex = 8;
			this.lblFileBy5.Text = "File By 5:";
			this.lblFileBy5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cmbFileBy5
			// 
			this.cmbFileBy5.Location = new System.Drawing.Point(106, 116);
			this.cmbFileBy5.MaxDropDownItems = 16;
			this.cmbFileBy5.Name = "cmbFileBy5";
			this.cmbFileBy5.Size = new System.Drawing.Size(190, 21);
			this.cmbFileBy5.TabIndex = 9;
			this.cmbFileBy5.Text = "";
			// 
			// grpOptions
			// 
			this.grpOptions.Controls.Add(this.txtCustomObject);
			this.grpOptions.Controls.Add(this.chkUseCustomObject);
			this.grpOptions.Controls.Add(this.nudLoadDelay);
			this.grpOptions.Controls.Add(this.lblLoadDelay);
			this.grpOptions.Controls.Add(this.txtDeleteProperty);
			this.grpOptions.Controls.Add(this.lblDeleteProperty);
			this.grpOptions.Controls.Add(this.nudDeletionYears);
			this.grpOptions.Controls.Add(this.lblDeletionYears);
			this.grpOptions.Controls.Add(this.nudExpirationYears);
			this.grpOptions.Controls.Add(this.lblExpirationYears);
			this.grpOptions.Location = new System.Drawing.Point(324, 186);
			this.grpOptions.Name = "grpOptions";
			this.grpOptions.Size = new System.Drawing.Size(308, 148);
			this.grpOptions.TabIndex = 3;
			this.grpOptions.Text = "Options";
			// 
			// lblExpirationYears
			// 
			this.lblExpirationYears.Location = new System.Drawing.Point(8, 20);
			this.lblExpirationYears.Name = "lblExpirationYears";
			this.lblExpirationYears.Size = new System.Drawing.Size(108, 20);
			this.lblExpirationYears.TabIndex = 0;
			this.lblExpirationYears.Text = "Expiration (years):";
			this.lblExpirationYears.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// nudExpirationYears
			// 
			this.nudExpirationYears.Location = new System.Drawing.Point(118, 20);
			this.nudExpirationYears.Maximum = new decimal(new int[] {999, 0, 0, 0});
			this.nudExpirationYears.Name = "nudExpirationYears";
			this.nudExpirationYears.Size = new System.Drawing.Size(70, 20);
			this.nudExpirationYears.TabIndex = 1;
			// 
			// lblDeletionYears
			// 
			this.lblDeletionYears.Location = new System.Drawing.Point(8, 44);
			this.lblDeletionYears.Name = "lblDeletionYears";
			this.lblDeletionYears.Size = new System.Drawing.Size(108, 20);
			this.lblDeletionYears.TabIndex = 2;
			this.lblDeletionYears.Text = "Deletion (years):";
			this.lblDeletionYears.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// nudDeletionYears
			// 
			this.nudDeletionYears.Location = new System.Drawing.Point(118, 44);
			this.nudDeletionYears.Maximum = new decimal(new int[] {999, 0, 0, 0});
			this.nudDeletionYears.Name = "nudDeletionYears";
			this.nudDeletionYears.Size = new System.Drawing.Size(70, 20);
			this.nudDeletionYears.TabIndex = 3;
			// 
			// lblDeleteProperty
			// 
			this.lblDeleteProperty.Location = new System.Drawing.Point(8, 68);
			this.lblDeleteProperty.Name = "lblDeleteProperty";
			this.lblDeleteProperty.Size = new System.Drawing.Size(108, 20);
			this.lblDeleteProperty.TabIndex = 4;
			this.lblDeleteProperty.Text = "Deletion Property:";
			this.lblDeleteProperty.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtDeleteProperty
			// 
			this.txtDeleteProperty.Location = new System.Drawing.Point(118, 68);
			this.txtDeleteProperty.Name = "txtDeleteProperty";
			this.txtDeleteProperty.Size = new System.Drawing.Size(178, 20);
			this.txtDeleteProperty.TabIndex = 5;
			this.txtDeleteProperty.Text = "";
			// 
			// lblLoadDelay
			// 
			this.lblLoadDelay.Location = new System.Drawing.Point(8, 92);
			this.lblLoadDelay.Name = "lblLoadDelay";
			this.lblLoadDelay.Size = new System.Drawing.Size(108, 20);
			this.lblLoadDelay.TabIndex = 6;
			this.lblLoadDelay.Text = "Load Delay (ms):";
			this.lblLoadDelay.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// nudLoadDelay
			// 
			this.nudLoadDelay.Increment = new decimal(new int[] {100, 0, 0, 0});
			this.nudLoadDelay.Location = new System.Drawing.Point(118, 92);
			this.nudLoadDelay.Maximum = new decimal(new int[] {3600000, 0, 0, 0});
			this.nudLoadDelay.Name = "nudLoadDelay";
			this.nudLoadDelay.Size = new System.Drawing.Size(90, 20);
			this.nudLoadDelay.TabIndex = 7;
			// 
			// chkUseCustomObject
			// 
			this.chkUseCustomObject.Location = new System.Drawing.Point(8, 116);
			this.chkUseCustomObject.Name = "chkUseCustomObject";
			this.chkUseCustomObject.Size = new System.Drawing.Size(108, 20);
			this.chkUseCustomObject.TabIndex = 8;
			this.chkUseCustomObject.Text = "Custom Object:";
			this.chkUseCustomObject.CheckedChanged += new System.EventHandler(this.chkUseCustomObject_CheckedChanged);
			// 
			// txtCustomObject
			// 
			this.txtCustomObject.Enabled = false;
			this.txtCustomObject.Location = new System.Drawing.Point(118, 116);
			this.txtCustomObject.Name = "txtCustomObject";
			this.txtCustomObject.Size = new System.Drawing.Size(178, 20);
			this.txtCustomObject.TabIndex = 9;
			this.txtCustomObject.Text = "";
			// 
			// grpContentIntake
			// 
			this.grpContentIntake.Controls.Add(this.chkCIMUseCSV);
			this.grpContentIntake.Controls.Add(this.nudCIMMaxVersions);
			this.grpContentIntake.Controls.Add(this.lblCIMMaxVersions);
			this.grpContentIntake.Controls.Add(this.txtCIMProducerPhone);
			this.grpContentIntake.Controls.Add(this.lblCIMProducerPhone);
			this.grpContentIntake.Controls.Add(this.txtCIMProducerEmail);
			this.grpContentIntake.Controls.Add(this.lblCIMProducerEmail);
			this.grpContentIntake.Controls.Add(this.txtCIMProducerName);
			this.grpContentIntake.Controls.Add(this.lblCIMProducerName);
			this.grpContentIntake.Controls.Add(this.txtCIMCustomPermissionType);
			this.grpContentIntake.Controls.Add(this.lblCIMCustomPermissionType);
			this.grpContentIntake.Controls.Add(this.cmbCIMPermissionType);
			this.grpContentIntake.Controls.Add(this.lblCIMPermissionType);
			this.grpContentIntake.Controls.Add(this.cmdBrowseCIMTargetDirectory);
			this.grpContentIntake.Controls.Add(this.txtCIMTargetDirectory);
			this.grpContentIntake.Controls.Add(this.lblCIMTargetDirectory);
			this.grpContentIntake.Controls.Add(this.txtCIMContentIntakeName);
			this.grpContentIntake.Controls.Add(this.lblCIMContentIntakeName);
			this.grpContentIntake.Location = new System.Drawing.Point(8, 340);
			this.grpContentIntake.Name = "grpContentIntake";
			this.grpContentIntake.Size = new System.Drawing.Size(624, 124);
			this.grpContentIntake.TabIndex = 4;
			this.grpContentIntake.Text = "Content Intake";
			// 
			// lblCIMContentIntakeName
			// 
			this.lblCIMContentIntakeName.Location = new System.Drawing.Point(8, 20);
			this.lblCIMContentIntakeName.Name = "lblCIMContentIntakeName";
			this.lblCIMContentIntakeName.Size = new System.Drawing.Size(108, 20);
			this.lblCIMContentIntakeName.TabIndex = 0;
			this.lblCIMContentIntakeName.Text = "Intake Name:";
			this.lblCIMContentIntakeName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtCIMContentIntakeName
			// 
			this.txtCIMContentIntakeName.Location = new System.Drawing.Point(118, 20);
			this.txtCIMContentIntakeName.Name = "txtCIMContentIntakeName";
			this.txtCIMContentIntakeName.Size = new System.Drawing.Size(178, 20);
			this.txtCIMContentIntakeName.TabIndex = 1;
			this.txtCIMContentIntakeName.Text = "";
			// 
			// lblCIMTargetDirectory
			// 
			this.lblCIMTargetDirectory.Location = new System.Drawing.Point(8, 44);
			this.lblCIMTargetDirectory.Name = "lblCIMTargetDirectory";
			this.lblCIMTargetDirectory.Size = new System.Drawing.Size(108, 20);
			this.lblCIMTargetDirectory.TabIndex = 2;
			this.lblCIMTargetDirectory.Text = "Target Directory:";
			this.lblCIMTargetDirectory.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtCIMTargetDirectory
			// 
			this.txtCIMTargetDirectory.Location = new System.Drawing.Point(118, 44);
			this.txtCIMTargetDirectory.Name = "txtCIMTargetDirectory";
			this.txtCIMTargetDirectory.Size = new System.Drawing.Size(146, 20);
			this.txtCIMTargetDirectory.TabIndex = 3;
			this.txtCIMTargetDirectory.Text = "";
			// 
			// cmdBrowseCIMTargetDirectory
			// 
			this.cmdBrowseCIMTargetDirectory.Location = new System.Drawing.Point(268, 43);
			this.cmdBrowseCIMTargetDirectory.Name = "cmdBrowseCIMTargetDirectory";
			this.cmdBrowseCIMTargetDirectory.Size = new System.Drawing.Size(28, 22);
			this.cmdBrowseCIMTargetDirectory.TabIndex = 4;
			this.cmdBrowseCIMTargetDirectory.Text = "...";
			this.cmdBrowseCIMTargetDirectory.Click += new System.EventHandler(this.cmdBrowseCIMTargetDirectory_Click);
			// 
			// lblCIMPermissionType
			// 
			this.lblCIMPermissionType.Location = new System.Drawing.Point(8, 68);
			this.lblCIMPermissionType.Name = "lblCIMPermissionType";
			this.lblCIMPermissionType.Size = new System.Drawing.Size(108, 20);
			this.lblCIMPermissionType.TabIndex = 5;
			this.lblCIMPermissionType.Text = "Permission Type:";
			this.lblCIMPermissionType.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cmbCIMPermissionType
			// 
			this.cmbCIMPermissionType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbCIMPermissionType.Items.AddRange(new object[] {
			"",
			"Restrict to Owner",
			"Inherit from Folder",
			"Custom"});
			this.cmbCIMPermissionType.Location = new System.Drawing.Point(118, 68);
			this.cmbCIMPermissionType.Name = "cmbCIMPermissionType";
			this.cmbCIMPermissionType.Size = new System.Drawing.Size(178, 21);
			this.cmbCIMPermissionType.TabIndex = 6;
			this.cmbCIMPermissionType.SelectedIndexChanged += new System.EventHandler(this.cmbCIMPermissionType_SelectedIndexChanged);
			// 
			// lblCIMCustomPermissionType
			// 
			this.lblCIMCustomPermissionType.Location = new System.Drawing.Point(8, 92);
			this.lblCIMCustomPermissionType.Name = "lblCIMCustomPermissionType";
			this.lblCIMCustomPermissionType.Size = new System.Drawing.Size(108, 20);
			this.lblCIMCustomPermissionType.TabIndex = 7;
			this.lblCIMCustomPermissionType.Text = "Custom Permission:";
			this.lblCIMCustomPermissionType.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtCIMCustomPermissionType
			// 
			this.txtCIMCustomPermissionType.Enabled = false;
			this.txtCIMCustomPermissionType.Location = new System.Drawing.Point(118, 92);
			this.txtCIMCustomPermissionType.Name = "txtCIMCustomPermissionType";
			this.txtCIMCustomPermissionType.Size = new System.Drawing.Size(178, 20);
			this.txtCIMCustomPermissionType.TabIndex = 8;
			this.txtCIMCustomPermissionType.Text = "";
			// 
			// lblCIMProducerName
			// 
			this.lblCIMProducerName.Location = new System.Drawing.Point(324, 20);
			this.lblCIMProducerName.Name = "lblCIMProducerName";
			this.lblCIMProducerName.Size = new System.Drawing.Size(96, 20);
			this.lblCIMProducerName.TabIndex = 9;
			this.lblCIMProducerName.Text = "Producer Name:";
			this.lblCIMProducerName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtCIMProducerName
			// 
			this.txtCIMProducerName.Location = new System.Drawing.Point(422, 20);
			this.txtCIMProducerName.Name = "txtCIMProducerName";
			this.txtCIMProducerName.Size = new System.Drawing.Size(190, 20);
			this.txtCIMProducerName.TabIndex = 10;
			this.txtCIMProducerName.Text = "";
			// 
			// lblCIMProducerEmail
			// 
			this.lblCIMProducerEmail.Location = new System.Drawing.Point(324, 44);
			this.lblCIMProducerEmail.Name = "lblCIMProducerEmail";
			this.lblCIMProducerEmail.Size = new System.Drawing.Size(96, 20);
			this.lblCIMProducerEmail.TabIndex = 11;
			this.lblCIMProducerEmail.Text = "Producer Email:";
			this.lblCIMProducerEmail.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtCIMProducerEmail
			// 
			this.txtCIMProducerEmail.Location = new System.Drawing.Point(422, 44);
			this.txtCIMProducerEmail.Name = "txtCIMProducerEmail";
			this.txtCIMProducerEmail.Size = new System.Drawing.Size(190, 20);
			this.txtCIMProducerEmail.TabIndex = 12;
			this.txtCIMProducerEmail.Text = "";
			// 
			// lblCIMProducerPhone
			// 
			this.lblCIMProducerPhone.Location = new System.Drawing.Point(324, 68);
			this.lblCIMProducerPhone.Name = "lblCIMProducerPhone";
			this.lblCIMProducerPhone.Size = new System.Drawing.Size(96, 20);
			this.lblCIMProducerPhone.TabIndex = 13;
			this.lblCIMProducerPhone.Text = "Producer Phone:";
			this.lblCIMProducerPhone.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtCIMProducerPhone
			// 
			this.txtCIMProducerPhone.Location = new System.Drawing.Point(422, 68);
			this.txtCIMProducerPhone.Name = "txtCIMProducerPhone";
			this.txtCIMProducerPhone.Size = new System.Drawing.Size(190, 20);
			this.txtCIMProducerPhone.TabIndex = 14;
			this.txtCIMProducerPhone.Text = "";
			// 
			// lblCIMMaxVersions
			// 
			this.lblCIMMaxVersions.Location = new System.Drawing.Point(324, 92);
			this.lblCIMMaxVersions.Name = "lblCIMMaxVersions";
			this.lblCIMMaxVersions.Size = new System.Drawing.Size(96, 20);
			this.lblCIMMaxVersions.TabIndex = 15;
			this.lblCIMMaxVersions.Text = "Max Versions:";
			this.lblCIMMaxVersions.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// nudCIMMaxVersions
			// 
			this.nudCIMMaxVersions.Location = new System.Drawing.Point(422, 92);
			this.nudCIMMaxVersions.Maximum = new decimal(new int[] {9999, 0, 0, 0});
			this.nudCIMMaxVersions.Name = "nudCIMMaxVersions";
			this.nudCIMMaxVersions.Size = new System.Drawing.Size(70, 20);
			this.nudCIMMaxVersions.TabIndex = 16;
			// 
			// chkCIMUseCSV
			// 
			this.chkCIMUseCSV.Location = new System.Drawing.Point(508, 92);
			this.chkCIMUseCSV.Name = "chkCIMUseCSV";
			this.chkCIMUseCSV.Size = new System.Drawing.Size(104, 20);
			this.chkCIMUseCSV.TabIndex = 17;
			this.chkCIMUseCSV.Text = "Use CSV";
			// 
			// lblDataFile
			// 
			this.lblDataFile.Location = new System.Drawing.Point(8, 472);
			this.lblDataFile.Name = "lblDataFile";
			this.lblDataFile.Size = new System.Drawing.Size(96, 20);
			this.lblDataFile.TabIndex = 5;
			this.lblDataFile.Text = "Data File:";
			this.lblDataFile.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtDataFile
			// 
			this.txtDataFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.txtDataFile.Location = new System.Drawing.Point(106, 472);
			this.txtDataFile.Name = "txtDataFile";
			this.txtDataFile.Size = new System.Drawing.Size(490, 20);
			this.txtDataFile.TabIndex = 6;
			this.txtDataFile.Text = "";
			// 
			// cmdBrowseDataFile
			// 
			this.cmdBrowseDataFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdBrowseDataFile.Location = new System.Drawing.Point(600, 471);
			this.cmdBrowseDataFile.Name = "cmdBrowseDataFile";
			this.cmdBrowseDataFile.Size = new System.Drawing.Size(32, 22);
			this.cmdBrowseDataFile.TabIndex = 7;
			this.cmdBrowseDataFile.Text = "...";
			this.cmdBrowseDataFile.Click += new System.EventHandler(this.cmdBrowseDataFile_Click);
			// 
			// lblMapping
			// 
			this.lblMapping.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.lblMapping.Location = new System.Drawing.Point(8, 498);
			this.lblMapping.Name = "lblMapping";
			this.lblMapping.Size = new System.Drawing.Size(624, 16);
			this.lblMapping.TabIndex = 8;
			this.lblMapping.Text = "Field Mapping (Document Field \"filename\" marks the column that names each file; an expression uses {FIELD}):";
			// 
			// gridMapping
			// 
			this.gridMapping.AllowUserToAddRows = false;
			this.gridMapping.AllowUserToDeleteRows = false;
			this.gridMapping.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.gridMapping.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.gridMapping.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			this.colSourceField,
			this.colDocumentField,
			this.colInclude,
			this.colIsExpression,
			this.colExpressionValue});
			this.gridMapping.Location = new System.Drawing.Point(8, 516);
			this.gridMapping.Name = "gridMapping";
			this.gridMapping.RowHeadersWidth = 24;
			this.gridMapping.Size = new System.Drawing.Size(624, 140);
			this.gridMapping.TabIndex = 9;
			this.gridMapping.CurrentCellDirtyStateChanged += new System.EventHandler(this.gridMapping_CurrentCellDirtyStateChanged);
			this.gridMapping.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.gridMapping_DataError);
			// 
			// colSourceField
			// 
			this.colSourceField.DataPropertyName = "Source_Field";
			this.colSourceField.HeaderText = "Source Field";
			this.colSourceField.Name = "colSourceField";
			this.colSourceField.ReadOnly = true;
			this.colSourceField.Width = 130;
			// 
			// colDocumentField
			// 
			this.colDocumentField.DataPropertyName = "Document_Field";
			this.colDocumentField.HeaderText = "Document Field";
			this.colDocumentField.Name = "colDocumentField";
			this.colDocumentField.Width = 130;
			// 
			// colInclude
			// 
			this.colInclude.DataPropertyName = "Include";
			this.colInclude.FalseValue = false;
			this.colInclude.HeaderText = "Include";
			this.colInclude.Name = "colInclude";
			this.colInclude.TrueValue = true;
			this.colInclude.Width = 50;
			// 
			// colIsExpression
			// 
			this.colIsExpression.DataPropertyName = "IsExpression";
			this.colIsExpression.FalseValue = false;
			this.colIsExpression.HeaderText = "Expression";
			this.colIsExpression.Name = "colIsExpression";
			this.colIsExpression.TrueValue = true;
			this.colIsExpression.Width = 64;
			// 
			// colExpressionValue
			// 
			this.colExpressionValue.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.colExpressionValue.DataPropertyName = "ExpressionValue";
			this.colExpressionValue.HeaderText = "Expression Value";
			this.colExpressionValue.MinimumWidth = 100;
			this.colExpressionValue.Name = "colExpressionValue";
			this.colExpressionValue.Width = 200;
			// 
			// frmTemplate
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(640, 664);
			this.Controls.Add(this.gridMapping);
			this.Controls.Add(this.lblMapping);
			this.Controls.Add(this.cmdBrowseDataFile);
			this.Controls.Add(this.txtDataFile);
			this.Controls.Add(this.lblDataFile);
			this.Controls.Add(this.grpContentIntake);
			this.Controls.Add(this.grpOptions);
			this.Controls.Add(this.grpFileBy);
			this.Controls.Add(this.grpCollections);
			this.Controls.Add(this.grpServer);
			this.Menu = this.mainMenu1;
			this.Name = "frmTemplate";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Template Editor";
			this.Load += new System.EventHandler(this.frmTemplate_Load);
			((System.ComponentModel.ISupportInitialize)(this.nudExpirationYears)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudDeletionYears)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudLoadDelay)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudCIMMaxVersions)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridMapping)).EndInit();
			this.grpServer.ResumeLayout(false);
			this.grpCollections.ResumeLayout(false);
			this.grpFileBy.ResumeLayout(false);
			this.grpOptions.ResumeLayout(false);
			this.grpContentIntake.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Public interface
		/// <summary>The template file last loaded or saved; "" for a new template.</summary>
		public string TemplateFile
		{
			get { return templateFile; }
		}

		public string pTargetServer
		{
			get { return TextOf(txtTargetServer); }
			// Like every text setter here, null becomes "", so the getters never return null.
			set { txtTargetServer.Text = NotNull(value); }
		}

		public string pProxyServer
		{
			get { return TextOf(txtProxyServer); }
			set { txtProxyServer.Text = NotNull(value); }
		}

		public string pDomain
		{
			get { return TextOf(txtDomain); }
			set { txtDomain.Text = NotNull(value); }
		}

		public string pUserName
		{
			get { return TextOf(txtUserName); }
			set { txtUserName.Text = NotNull(value); }
		}

		/// <summary>The plain password (the file holds it encrypted).</summary>
		public string pPassword
		{
			// The control holds the plain text; only SaveTemplate and LoadTemplate encrypt and
			// decrypt it.
			get { return TextOf(txtPassword); }
			set { txtPassword.Text = NotNull(value); }
		}

		/// <summary>The DsAxess loader program.</summary>
		public string pLoaderPath
		{
			get { return TextOf(txtLoaderPath); }
			set { txtLoaderPath.Text = NotNull(value); }
		}

		/// <summary>The main collection's title.</summary>
		public string pMainCollection
		{
			get { return TextOf(txtMainCollection); }
			set { txtMainCollection.Text = NotNull(value); }
		}

		/// <summary>The main collection's id: the number of Collection-n, as a string.</summary>
		public string pMainCollectionId
		{
			get { return TextOf(txtMainCollectionId); }
			set { txtMainCollectionId.Text = NotNull(value); }
		}

		public string pDefaultCollectionId
		{
			get { return TextOf(txtDefaultCollectionId); }
			set { txtDefaultCollectionId.Text = NotNull(value); }
		}

		public string pTempDir
		{
			get { return TextOf(txtTempDir); }
			set { txtTempDir.Text = NotNull(value); }
		}

		/// <summary>The data file whose header row gave the field mapping.</summary>
		public string pDataFile
		{
			get { return TextOf(txtDataFile); }
			set { txtDataFile.Text = NotNull(value); }
		}

		/// <summary>
		/// Filing level 1: a data column's name, or a "quoted" literal collection title, kept as
		/// typed. "" when the level is not used.
		/// </summary>
		public string pFileBy1
		{
			get { return TextOf(cmbFileBy1); }
			// Sets the combo's Text, not its selection, so a value that is not in the list is kept
			// as typed.
			set { cmbFileBy1.Text = NotNull(value); }
		}

		public string pFileBy2
		{
			get { return TextOf(cmbFileBy2); }
			set { cmbFileBy2.Text = NotNull(value); }
		}

		public string pFileBy3
		{
			get { return TextOf(cmbFileBy3); }
			set { cmbFileBy3.Text = NotNull(value); }
		}

		public string pFileBy4
		{
			get { return TextOf(cmbFileBy4); }
			set { cmbFileBy4.Text = NotNull(value); }
		}

		public string pFileBy5
		{
			get { return TextOf(cmbFileBy5); }
			set { cmbFileBy5.Text = NotNull(value); }
		}

		public bool pSubcollections
		{
			get { return chkSubcollections.Checked; }
			set { chkSubcollections.Checked = value; }
		}

		public bool pHierarchyRequired
		{
			get { return chkHierarchyRequired.Checked; }
			set { chkHierarchyRequired.Checked = value; }
		}

		/// <summary>Years until expiration, as a whole number; "0" for none.</summary>
		public string pExpirationYears
		{
			// Reading also commits any number still typed in the box (see NumberOf): text 12.6 is
			// stored as 13 and returned as "13".
			get { return NumberTextOf(nudExpirationYears); }
			// Text that is not a number gives 0, and a number out of range is clamped: "abc" gives
			// 0 and "1500" gives 999.
			set { SetNumber(nudExpirationYears, value); }
		}

		/// <summary>Years until deletion, as a whole number; "0" for none.</summary>
		public string pDeletionYears
		{
			get { return NumberTextOf(nudDeletionYears); }
			set { SetNumber(nudDeletionYears, value); }
		}

		/// <summary>The DocuShare property that receives the deletion date.</summary>
		public string pDeleteProperty
		{
			get { return TextOf(txtDeleteProperty); }
			set { txtDeleteProperty.Text = NotNull(value); }
		}

		/// <summary>The pause after each upload, in milliseconds; "0" for none.</summary>
		public string pLoadDelay
		{
			get { return NumberTextOf(nudLoadDelay); }
			// Clamped to 0 to 3,600,000, like every other number setter here.
			set { SetNumber(nudLoadDelay, value); }
		}

		public bool pUseCustomObject
		{
			get { return chkUseCustomObject.Checked; }
			set { chkUseCustomObject.Checked = value; }
		}

		/// <summary>
		/// The object type documents are put as when pUseCustomObject, and the element the Content
		/// Intake manifest writes each document's attributes in. "Document" unless set.
		/// </summary>
		public string pCustomObject
		{
			get { return TextOf(txtCustomObject); }
			set { txtCustomObject.Text = NotNull(value); }
		}

		public string pCIM_ContentIntakeName
		{
			get { return TextOf(txtCIMContentIntakeName); }
			set { txtCIMContentIntakeName.Text = NotNull(value); }
		}

		public string pCIM_ContentIntakeTargetDirectory
		{
			get { return TextOf(txtCIMTargetDirectory); }
			set { txtCIMTargetDirectory.Text = NotNull(value); }
		}

		/// <summary>
		/// "Restrict to Owner", "Inherit from Folder", "Custom", or "" for none. Setting another
		/// value adds it to the list, so a template's value is never lost.
		/// </summary>
		public string pCIM_PermissionType
		{
			get
			{
				// The first list item is "" itself, so "" means both no selection and the blank
				// item.
				return (cmbCIMPermissionType.SelectedItem == null) ? "" : cmbCIMPermissionType.SelectedItem.ToString();
			}
			set
			{
				string v = NotNull(value);
				// An exact match against the listed strings: "Custom" is found at index 3.
				int index = cmbCIMPermissionType.Items.IndexOf(v);
				if (index < 0)
				{
					// Items.Add returns the new item's index, so an unknown "Read Only" is
					// appended and selected at index 4.
					index = cmbCIMPermissionType.Items.Add(v);
				}
				cmbCIMPermissionType.SelectedIndex = index;
				// Called directly because SelectedIndexChanged does not fire when the index stays
				// the same.
				UpdateEnabledControls();
			}
		}

		/// <summary>The security schema used when pCIM_PermissionType is "Custom".</summary>
		public string pCIM_CustomPermissionType
		{
			get { return TextOf(txtCIMCustomPermissionType); }
			set { txtCIMCustomPermissionType.Text = NotNull(value); }
		}

		public string pCIM_ProducerName
		{
			get { return TextOf(txtCIMProducerName); }
			set { txtCIMProducerName.Text = NotNull(value); }
		}

		public string pCIM_ProducerEmail
		{
			get { return TextOf(txtCIMProducerEmail); }
			set { txtCIMProducerEmail.Text = NotNull(value); }
		}

		public string pCIM_ProducerPhone
		{
			get { return TextOf(txtCIMProducerPhone); }
			set { txtCIMProducerPhone.Text = NotNull(value); }
		}

		public bool pCIM_UseCSV
		{
			get { return chkCIMUseCSV.Checked; }
			set { chkCIMUseCSV.Checked = value; }
		}

		/// <summary>The maximum number of versions kept; 0 for no limit.</summary>
		public int pCIM_MaxVersions
		{
			get { return NumberOf(nudCIMMaxVersions); }
			// The int goes through SetNumber, so values above 9999 become 9999.
			set { SetNumber(nudCIMMaxVersions, value); }
		}

		/// <summary>
		/// The Source_Field of the mapping row whose Document_Field is "filename" (case and
		/// surrounding spaces ignored): the data column that names each document's file. "" when no
		/// row maps to filename.
		/// </summary>
		public string FilenameProperty
		{
			get
			{
				int index = FilenamePropertyIndex;
				// The index is into mappingTable itself, the same table FilenamePropertyIndex
				// walks.
				return (index < 0) ? "" : Convert.ToString(mappingTable.Rows[index]["Source_Field"]);
			}
		}

		/// <summary>
		/// The index of the row FilenameProperty comes from, which is also the data column's
		/// position in the data file; -1 when no row maps to filename. The first such row counts.
		/// </summary>
		public int FilenamePropertyIndex
		{
			get
			{
				// Without this, a "filename" still being typed in the grid would not count yet.
				CommitMappingEdit();
				for (int i = 0; i < mappingTable.Rows.Count; i++)
				{
					// Case and surrounding spaces are ignored, so " FileName " matches.
					if (Convert.ToString(mappingTable.Rows[i]["Document_Field"]).Trim().ToLower().Equals("filename"))
					{
						return i;
					}
				}
				return -1;
			}
		}

		/// <summary>
		/// The field mapping: one row per data-file column, in the file's column order, with the
		/// columns Source_Field (string), Document_Field (string), Include (bool), IsExpression
		/// (bool) and ExpressionValue (string). Never DBNull. This is the table the grid edits.
		/// </summary>
		public DataTable getDataTable()
		{
			CommitMappingEdit();
			// Hands out the live table, so a caller's changes show up in the grid and in the next
			// save.
			return mappingTable;
		}

		/// <summary>
		/// Disables the expiration input. The value is kept, and pExpirationYears still returns
		/// it.
		/// </summary>
		public void disableExpirationYears()
		{
			nudExpirationYears.Enabled = false;
			lblExpirationYears.Enabled = false;
		}

		/// <summary>
		/// Sets pDataFile to file and refills the mapping from the file's header row: CSV when the
		/// name ends in .csv, else tab-separated. Each column gives one row, in the file's order:
		/// Source_Field = the column name. A column the mapping already had keeps its
		/// Document_Field, Include, IsExpression and ExpressionValue; a new one gets Document_Field
		/// = its name, Include = true (false for a column without a name), IsExpression = false and
		/// ExpressionValue = "". Columns no longer in the file are dropped.
		/// </summary>
		public void LoadFieldsFromDataFile(string file)
		{
			if (file == null || !File.Exists(file))
			{
				// Checked before anything is cleared, so on failure the mapping stays as it was.
				throw new FileNotFoundException("Data file not found: " + file, file);
			}
			using (StreamReader sr = new StreamReader(file))
			{
				// An empty file is refused here; GetFieldNames would otherwise read it as a single
				// blank field.
				if (sr.ReadLine() == null)
				{
					throw new InvalidDataException(file + " is empty: its first row must name the fields.");
				}
			}

			DataTable fields;
			// Only the extension decides the format: "DATA.CSV" is read as CSV, and any other name
			// is read as tab-separated.
			if (file.ToLower().Trim().EndsWith(".csv"))
			{
				fields = new CSVToDataTableClass().GetFieldNames(file, "MyTable", ",");
			}
			else
			{
				fields = new TextToDataTableClass().GetFieldNames(file, "MyTable", "\t");
			}

			// Commits a pending grid edit first, so the snapshot below carries it over.
			CommitMappingEdit();
			// A snapshot is needed because the rows are cleared next and their settings must still
			// be looked up.
			DataTable old = mappingTable.Copy();
			// Each old row is reused at most once: with a header a,a and old rows a(X) and a(Y),
			// the first new a gets X and the second gets Y; a third a would start fresh.
			bool[] used = new bool[old.Rows.Count];

			// Suspends notifications and index updates while the whole table is rebuilt.
			mappingTable.BeginLoadData();
			mappingTable.Rows.Clear();
			foreach (DataRow field in fields.Rows)
			{
				string name = Convert.ToString(field[0]);
				DataRow previous = null;
				for (int i = 0; i < old.Rows.Count; i++)
				{
					// The name match is exact and case-sensitive, so a column renamed from Title
					// to title counts as new.
					if (!used[i] && Convert.ToString(old.Rows[i]["Source_Field"]).Equals(name))
					{
						used[i] = true;
						previous = old.Rows[i];
						break;
					}
				}
				if (previous != null)
				{
					AddMappingRow(name, previous["Document_Field"], previous["Include"], previous["IsExpression"], previous["ExpressionValue"]);
				}
				else
				{
					// A column without a name is kept for its position but starts excluded.
					AddMappingRow(name, name, name.Length > 0, false, "");
				}
			}
			mappingTable.EndLoadData();
			// Marks the rebuilt rows as unchanged.
			mappingTable.AcceptChanges();
			old.Dispose();

			// Set only after a successful read; on failure the browse handler stores the name
			// itself.
			txtDataFile.Text = file;
			RefreshFileByItems();
		}

		/// <summary>
		/// Reads the template in file into the dialog; a setting the file lacks gets its default
		/// ("" for text, "Document" for the custom object, "0" for the years and the delay, false,
		/// 0). The title shows the file.
		/// </summary>
		public void LoadTemplate(string file)
		{
			if (file == null || !File.Exists(file))
			{
				throw new FileNotFoundException("Template file not found: " + file, file);
			}

			DataSet ds = new DataSet();
			// Parsing comes before ResetToDefaults, so a file that cannot be read as XML leaves
			// the dialog as it was.
			ds.ReadXml(file);

			// Any setting or row the file lacks falls back to its default, and the mapping starts
			// empty before rows are appended.
			ResetToDefaults();

			DataTable settings = ds.Tables[SettingsTableName];
			// A file with no Settings table, or an empty one, leaves all settings at their
			// defaults.
			if (settings != null && settings.Rows.Count > 0)
			{
				DataRow r = settings.Rows[0];
				pTargetServer = GetString(r, "TargetServer");
				pProxyServer = GetString(r, "ProxyServer");
				pDomain = GetString(r, "Domain");
				pUserName = GetString(r, "UserName");
				// A stored password that cannot be decrypted loads as "".
				pPassword = DecryptPassword(GetString(r, "Password"));
				pLoaderPath = GetString(r, "LoaderPath");
				pMainCollection = GetString(r, "MainCollection");
				pMainCollectionId = GetString(r, "MainCollectionId");
				pDefaultCollectionId = GetString(r, "DefaultCollectionId");
				pTempDir = GetString(r, "TempDir");
				pDataFile = GetString(r, "DataFile");
				pFileBy1 = GetString(r, "FileBy1");
				pFileBy2 = GetString(r, "FileBy2");
				pFileBy3 = GetString(r, "FileBy3");
				pFileBy4 = GetString(r, "FileBy4");
				pFileBy5 = GetString(r, "FileBy5");
				pSubcollections = GetBool(r, "Subcollections");
				pHierarchyRequired = GetBool(r, "HierarchyRequired");
				// Passed as text through SetNumber, so "2.5" becomes 2 and an absent value becomes
				// 0.
				pExpirationYears = GetString(r, "ExpirationYears");
				pDeletionYears = GetString(r, "DeletionYears");
				pDeleteProperty = GetString(r, "DeleteProperty");
				pLoadDelay = GetString(r, "LoadDelay");
				pUseCustomObject = GetBool(r, "UseCustomObject");
				// Unlike the other text settings, a missing or null CustomObject keeps the
				// "Document" default instead of becoming "".
				if (r.Table.Columns.Contains("CustomObject") && r["CustomObject"] != DBNull.Value)
				{
					pCustomObject = GetString(r, "CustomObject");
				}
				pCIM_ContentIntakeName = GetString(r, "CIM_ContentIntakeName");
				pCIM_ContentIntakeTargetDirectory = GetString(r, "CIM_ContentIntakeTargetDirectory");
				// Goes through the setter, which adds a value the list lacks, so the file's value
				// is kept.
				pCIM_PermissionType = GetString(r, "CIM_PermissionType");
				pCIM_CustomPermissionType = GetString(r, "CIM_CustomPermissionType");
				pCIM_ProducerName = GetString(r, "CIM_ProducerName");
				pCIM_ProducerEmail = GetString(r, "CIM_ProducerEmail");
				pCIM_ProducerPhone = GetString(r, "CIM_ProducerPhone");
				pCIM_UseCSV = GetBool(r, "CIM_UseCSV");
				// Only whole numbers parse: "3.0" or "x" give 0.
				pCIM_MaxVersions = GetInt(r, "CIM_MaxVersions");
			}

			DataTable mapping = ds.Tables[MappingTableName];
			// Rows are appended in the file's order, and that order matters because a row's index
			// is taken as its data column's position.
			if (mapping != null)
			{
				mappingTable.BeginLoadData();
				foreach (DataRow r in mapping.Rows)
				{
					AddMappingRow(GetString(r, "Source_Field"), GetString(r, "Document_Field"),
						GetBool(r, "Include"), GetBool(r, "IsExpression"), GetString(r, "ExpressionValue"));
				}
				mappingTable.EndLoadData();
				mappingTable.AcceptChanges();
			}
			ds.Dispose();

			// The title and TemplateFile change only once the whole file has loaded.
			RefreshFileByItems();
			SetTemplateFile(file);
		}

		/// <summary>
		/// Writes the dialog's template to file (DataSet XML with its schema; the password
		/// encrypted with StringEncrypter, "" when empty). The title then shows the file.
		/// </summary>
		public void SaveTemplate(string file)
		{
			// A value still being edited in the grid is saved too.
			CommitMappingEdit();

			DataSet ds = new DataSet(DataSetName);
			DataTable settings = ds.Tables.Add(SettingsTableName);
			DataRow r = settings.NewRow();
			// The row is added before its columns exist; each SetValue then adds a column and
			// fills it in this row.
			settings.Rows.Add(r);
			SetValue(r, "TargetServer", pTargetServer);
			SetValue(r, "ProxyServer", pProxyServer);
			SetValue(r, "Domain", pDomain);
			SetValue(r, "UserName", pUserName);
			// An empty password is written as "" and not encrypted.
			SetValue(r, "Password", EncryptPassword(pPassword));
			SetValue(r, "LoaderPath", pLoaderPath);
			SetValue(r, "MainCollection", pMainCollection);
			SetValue(r, "MainCollectionId", pMainCollectionId);
			SetValue(r, "DefaultCollectionId", pDefaultCollectionId);
			SetValue(r, "TempDir", pTempDir);
			SetValue(r, "DataFile", pDataFile);
			SetValue(r, "FileBy1", pFileBy1);
			SetValue(r, "FileBy2", pFileBy2);
			SetValue(r, "FileBy3", pFileBy3);
			SetValue(r, "FileBy4", pFileBy4);
			SetValue(r, "FileBy5", pFileBy5);
			SetValue(r, "Subcollections", pSubcollections);
			SetValue(r, "HierarchyRequired", pHierarchyRequired);
			SetValue(r, "ExpirationYears", pExpirationYears);
			SetValue(r, "DeletionYears", pDeletionYears);
			SetValue(r, "DeleteProperty", pDeleteProperty);
			SetValue(r, "LoadDelay", pLoadDelay);
			SetValue(r, "UseCustomObject", pUseCustomObject);
			SetValue(r, "CustomObject", pCustomObject);
			SetValue(r, "CIM_ContentIntakeName", pCIM_ContentIntakeName);
			SetValue(r, "CIM_ContentIntakeTargetDirectory", pCIM_ContentIntakeTargetDirectory);
			SetValue(r, "CIM_PermissionType", pCIM_PermissionType);
			SetValue(r, "CIM_CustomPermissionType", pCIM_CustomPermissionType);
			SetValue(r, "CIM_ProducerName", pCIM_ProducerName);
			SetValue(r, "CIM_ProducerEmail", pCIM_ProducerEmail);
			SetValue(r, "CIM_ProducerPhone", pCIM_ProducerPhone);
			SetValue(r, "CIM_UseCSV", pCIM_UseCSV);
			// Written as an int column; GetInt reads it back through its text form.
			SetValue(r, "CIM_MaxVersions", pCIM_MaxVersions);

			// A copy is added, so mappingTable itself never joins this temporary DataSet.
			ds.Tables.Add(mappingTable.Copy());
			// Writing the schema keeps the column types, so Include and the other flags read back
			// as bools.
			ds.WriteXml(file, XmlWriteMode.WriteSchema);
			ds.Dispose();

			// Reached only after a successful write, so a failed save leaves the title and the
			// target file unchanged.
			SetTemplateFile(file);
		}
		#endregion

		#region Helpers
		/// <summary>
		/// Makes the (empty) mapping table and binds the grid to it.
		/// </summary>
		private void CreateMappingTable()
		{
			mappingTable = new DataTable(MappingTableName);
			// Every column refuses DBNull and has a default, which is why getDataTable can promise
			// no DBNull.
			AddColumn(mappingTable, "Source_Field", typeof(string), "");
			AddColumn(mappingTable, "Document_Field", typeof(string), "");
			AddColumn(mappingTable, "Include", typeof(bool), false);
			AddColumn(mappingTable, "IsExpression", typeof(bool), false);
			AddColumn(mappingTable, "ExpressionValue", typeof(string), "");

			mappingView = new DataView(mappingTable);
			// Rows come only from LoadFieldsFromDataFile and LoadTemplate, so the grid cannot add
			// or delete them.
			mappingView.AllowNew = false;
			mappingView.AllowDelete = false;
			// Only the five designer columns are shown, each matched by DataPropertyName.
			gridMapping.AutoGenerateColumns = false;
			gridMapping.DataSource = mappingView;
		}

		private static void AddColumn(DataTable table, string name, Type type, object defaultValue)
		{
			DataColumn column = table.Columns.Add(name, type);
			column.DefaultValue = defaultValue;
			column.AllowDBNull = false;
		}

		/// <summary>
		/// Appends a mapping row; a null or DBNull item gets its column's default.
		/// </summary>
		private void AddMappingRow(object sourceField, object documentField, object include, object isExpression, object expressionValue)
		{
			DataRow row = mappingTable.NewRow();
			// A null or DBNull becomes the default, and ToBool turns text such as "True" into a
			// bool.
			row["Source_Field"] = Convert.ToString(Value(sourceField, ""));
			row["Document_Field"] = Convert.ToString(Value(documentField, ""));
			row["Include"] = ToBool(Value(include, false));
			row["IsExpression"] = ToBool(Value(isExpression, false));
			row["ExpressionValue"] = Convert.ToString(Value(expressionValue, ""));
			mappingTable.Rows.Add(row);
		}

		/// <summary>
		/// Puts every setting back to its default and empties the mapping.
		/// </summary>
		private void ResetToDefaults()
		{
			foreach (Control c in new Control[] { txtTargetServer, txtProxyServer, txtDomain, txtUserName,
				txtPassword, txtLoaderPath, txtMainCollection, txtMainCollectionId, txtDefaultCollectionId,
				txtTempDir, txtDataFile, cmbFileBy1, cmbFileBy2, cmbFileBy3, cmbFileBy4, cmbFileBy5,
				txtDeleteProperty, txtCustomObject, txtCIMContentIntakeName, txtCIMTargetDirectory,
				txtCIMCustomPermissionType, txtCIMProducerName, txtCIMProducerEmail, txtCIMProducerPhone })
			{
				// The list includes the five File By combos, so their texts are cleared as well.
				c.Text = "";
			}
			// Set after the loop, which had just cleared this box.
			txtCustomObject.Text = DefaultCustomObject;
			chkSubcollections.Checked = false;
			chkHierarchyRequired.Checked = false;
			chkUseCustomObject.Checked = false;
			chkCIMUseCSV.Checked = false;
			nudExpirationYears.Value = 0;
			nudDeletionYears.Value = 0;
			nudLoadDelay.Value = 0;
			nudCIMMaxVersions.Value = 0;
			// Done through the setter: "" is found at index 0, and the enabled state is updated.
			pCIM_PermissionType = "";

			mappingTable.Rows.Clear();
			mappingTable.AcceptChanges();
			// The File By texts are already "", so the lists simply end up empty.
			RefreshFileByItems();
			UpdateEnabledControls();
		}

		/// <summary>
		/// Commits a cell the user is still editing in the grid to the mapping table.
		/// </summary>
		private void CommitMappingEdit()
		{
			try
			{
				if (gridMapping.IsCurrentCellInEditMode)
				{
					// Pushes the value being edited in the cell into the bound row.
					gridMapping.EndEdit();
				}
				// Skipped on an empty view, where there is no current row to finish.
				if (mappingView.Count > 0)
				{
					// Ends the current row's edit through the form's currency manager for the
					// view, so the value reaches mappingTable.
					BindingContext[mappingView].EndCurrentEdit();
				}
			}
			catch (Exception)
			{
				// The edited value was refused: the table keeps what it has.
			}
		}

		/// <summary>
		/// Offers the mapping's data columns in the File By lists, keeping what each one holds.
		/// </summary>
		private void RefreshFileByItems()
		{
			foreach (System.Windows.Forms.ComboBox cmb in new System.Windows.Forms.ComboBox[] { cmbFileBy1, cmbFileBy2, cmbFileBy3, cmbFileBy4, cmbFileBy5 })
			{
				// The text is saved and restored around Items.Clear, so a typed value or a quoted
				// literal that is not in the new list survives.
				string text = cmb.Text;
				cmb.BeginUpdate();
				cmb.Items.Clear();
				foreach (DataRow row in mappingTable.Rows)
				{
					string name = Convert.ToString(row["Source_Field"]);
					// Blank names and repeated names are left out of the lists.
					if (name.Length > 0 && !cmb.Items.Contains(name))
					{
						cmb.Items.Add(name);
					}
				}
				cmb.EndUpdate();
				cmb.Text = text;
			}
		}

		private void UpdateEnabledControls()
		{
			txtCustomObject.Enabled = chkUseCustomObject.Checked;
			// Reads the selected item, so the custom box opens only for the exact "Custom" entry.
			bool custom = pCIM_PermissionType.Equals("Custom");
			txtCIMCustomPermissionType.Enabled = custom;
			lblCIMCustomPermissionType.Enabled = custom;
		}

		private void SetTemplateFile(string file)
		{
			templateFile = file;
			// For example "Template Editor - C:\t\a.tpl".
			this.Text = TitleText + " - " + file;
		}

		/// <summary>A text control's value, "" rather than null.</summary>
		private static string TextOf(Control c)
		{
			return NotNull(c.Text);
		}

		private static string NotNull(string s)
		{
			return (s == null) ? "" : s;
		}

		private static string NumberTextOf(System.Windows.Forms.NumericUpDown nud)
		{
			// Invariant culture, so the file holds plain digits such as "5" whatever the locale.
			return NumberOf(nud).ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>The number the box shows: Mono takes typed text into Value only when the box is left.</summary>
		private static int NumberOf(System.Windows.Forms.NumericUpDown nud)
		{
			decimal typed;
			// Typed text is parsed in the user's culture and then rounded and clamped: "1,500" in
			// an English locale gives 1500, which is stored as 999 in the expiration box. Text
			// that does not parse leaves Value as it was.
			if (decimal.TryParse(nud.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out typed))
			{
				SetNumber(nud, typed);
			}
			// Value is already whole and within range, so the cast loses nothing.
			return (int)nud.Value;
		}

		/// <summary>
		/// Sets a whole number from text: "" or a value that is not a number gives 0; a number out
		/// of the control's range gives the nearest bound.
		/// </summary>
		private static void SetNumber(System.Windows.Forms.NumericUpDown nud, string value)
		{
			decimal d;
			// Text from a template is parsed in the invariant culture.
			if (!decimal.TryParse(NotNull(value).Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out d))
			{
				d = 0;
			}
			SetNumber(nud, d);
		}

		/// <summary>Sets a number rounded to a whole one and kept within the control's range.</summary>
		private static void SetNumber(System.Windows.Forms.NumericUpDown nud, decimal d)
		{
			// Math.Round rounds halves to even: 2.5 gives 2 and 3.5 gives 4.
			d = Math.Round(d);
			// Clamps to the control's bounds, as setting Value out of range would throw.
			if (d < nud.Minimum)
			{
				d = nud.Minimum;
			}
			if (d > nud.Maximum)
			{
				d = nud.Maximum;
			}
			nud.Value = d;
		}

		private static object Value(object o, object defaultValue)
		{
			// DBNull.Value is a single instance, so the reference comparison is enough.
			return (o == null || o == DBNull.Value) ? defaultValue : o;
		}

		private static bool ToBool(object o)
		{
			if (o is bool)
			{
				return (bool)o;
			}
			bool b;
			// Any other value is parsed as text: "True" and " false " work, while "1" or "yes"
			// give false.
			return bool.TryParse(Convert.ToString(o).Trim(), out b) && b;
		}

		private static string GetString(DataRow r, string column)
		{
			// A template without this column reads as "".
			if (!r.Table.Columns.Contains(column))
			{
				return "";
			}
			return Convert.ToString(Value(r[column], ""), CultureInfo.InvariantCulture);
		}

		private static bool GetBool(DataRow r, string column)
		{
			// A missing column or a DBNull reads as false.
			return r.Table.Columns.Contains(column) && ToBool(Value(r[column], false));
		}

		private static int GetInt(DataRow r, string column)
		{
			int i;
			return int.TryParse(GetString(r, column).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : 0;
		}

		/// <summary>
		/// Adds the column (typed after the value) and sets it in the settings row.
		/// </summary>
		private static void SetValue(DataRow r, string column, object value)
		{
			// Each name is added once per save; adding the same column twice would throw.
			r.Table.Columns.Add(column, value.GetType());
			r[column] = value;
		}

		private static string EncryptPassword(string password)
		{
			// StringEncrypter runs only when there is something to hide.
			return (password.Length == 0) ? "" : new StringEncrypter().Encrypt(password);
		}

		/// <summary>
		/// The stored password decrypted; "" when none is stored or it cannot be decrypted.
		/// </summary>
		private static string DecryptPassword(string stored)
		{
			// Blank or whitespace gives "" without trying to decrypt.
			if (stored.Trim().Length == 0)
			{
				return "";
			}
			try
			{
				return new StringEncrypter().Decrypt(stored.Trim());
			}
			catch (Exception)
			{
				// A password that cannot be decrypted does not stop the template from loading.
				return "";
			}
		}

		private static string BrowseFolder(string description, string current)
		{
			FolderBrowserDialog dlg = new FolderBrowserDialog();
			dlg.Description = description;
			// Only an existing folder is preselected.
			if (current.Length > 0 && Directory.Exists(current))
			{
				dlg.SelectedPath = current;
			}
			// Cancel gives "", and the callers then keep the old value.
			string result = (dlg.ShowDialog() == DialogResult.OK) ? dlg.SelectedPath : "";
			dlg.Dispose();
			return NotNull(result);
		}

		private void ShowError(string caption, Exception ex)
		{
			MessageBox.Show(this, ex.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
		#endregion

		#region Event handlers
		private void frmTemplate_Load(object sender, System.EventArgs e)
		{
			// The dialog may grow (the mapping grid takes the room) but not shrink below its
			// designed size.
			this.MinimumSize = this.Size;
		}

		private void mnuNew_Click(object sender, System.EventArgs e)
		{
			ResetToDefaults();
			// The file is forgotten, so the next Save asks for a name.
			templateFile = "";
			this.Text = TitleText;
		}

		private void mnuOpen_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.DefaultExt = ".tpl";
			dlg.Filter = TemplateFilter;
			dlg.FilterIndex = 0;
			dlg.Title = "Open Template";
			dlg.CheckFileExists = true;
			if (dlg.ShowDialog(this) == DialogResult.OK && dlg.FileName.Length > 0)
			{
				try
				{
					// Errors are shown in a message box; the dialog then keeps whatever state
					// LoadTemplate had reached.
					LoadTemplate(dlg.FileName);
				}
				catch (Exception ex)
				{
					ShowError("Open Template", ex);
				}
			}
			dlg.Dispose();
		}

		private void mnuSave_Click(object sender, System.EventArgs e)
		{
			if (templateFile.Length == 0)
			{
				// With no file yet, Save works as Save As.
				mnuSaveAs_Click(sender, e);
				return;
			}
			try
			{
				SaveTemplate(templateFile);
			}
			catch (Exception ex)
			{
				ShowError("Save Template", ex);
			}
		}

		private void mnuSaveAs_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.DefaultExt = ".tpl";
			dlg.AddExtension = true;
			dlg.Filter = TemplateFilter;
			dlg.FilterIndex = 0;
			dlg.Title = "Save Template As";
			if (templateFile.Length > 0)
			{
				dlg.FileName = Path.GetFileName(templateFile);
				dlg.InitialDirectory = Path.GetDirectoryName(Path.GetFullPath(templateFile));
			}
			if (dlg.ShowDialog(this) == DialogResult.OK && dlg.FileName.Length > 0)
			{
				string file = dlg.FileName;
				// The check ignores case, so "a.TPL" is kept as it is and "a" becomes "a.tpl".
				if (!file.ToLower().EndsWith(".tpl"))
				{
					file = file + ".tpl";
				}
				try
				{
					SaveTemplate(file);
				}
				catch (Exception ex)
				{
					ShowError("Save Template", ex);
				}
			}
			dlg.Dispose();
		}

		private void mnuClose_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void cmdBrowseDataFile_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.DefaultExt = ".csv";
			dlg.Filter = "CSV Files (*.csv)|*.csv|Data Files (*.txt)|*.txt|All Files (*.*)|*.*";
			dlg.FilterIndex = 0;
			dlg.Title = "Select Data File";
			dlg.CheckFileExists = true;
			if (pDataFile.Length > 0)
			{
				try
				{
					// A path that cannot be resolved just leaves the dialog's default folder.
					dlg.InitialDirectory = Path.GetDirectoryName(Path.GetFullPath(pDataFile));
				}
				catch (Exception)
				{
				}
			}
			if (dlg.ShowDialog(this) == DialogResult.OK && dlg.FileName.Length > 0)
			{
				try
				{
					LoadFieldsFromDataFile(dlg.FileName);
				}
				catch (Exception ex)
				{
					// The mapping is unchanged, but the chosen name is still shown so the user
					// sees which file failed.
					pDataFile = dlg.FileName;
					ShowError("Read Data File", ex);
				}
			}
			dlg.Dispose();
		}

		private void cmdBrowseLoaderPath_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = "Programs (*.exe)|*.exe|All Files (*.*)|*.*";
			dlg.FilterIndex = 0;
			dlg.Title = "Select the DsAxess Loader";
			dlg.CheckFileExists = true;
			if (dlg.ShowDialog(this) == DialogResult.OK && dlg.FileName.Length > 0)
			{
				pLoaderPath = dlg.FileName;
			}
			dlg.Dispose();
		}

		private void cmdBrowseTempDir_Click(object sender, System.EventArgs e)
		{
			string folder = BrowseFolder("Select the temporary directory", pTempDir);
			// Cancel leaves the previous folder.
			if (folder.Length > 0)
			{
				pTempDir = folder;
			}
		}

		private void cmdBrowseCIMTargetDirectory_Click(object sender, System.EventArgs e)
		{
			string folder = BrowseFolder("Select the Content Intake directory", pCIM_ContentIntakeTargetDirectory);
			if (folder.Length > 0)
			{
				pCIM_ContentIntakeTargetDirectory = folder;
			}
		}

		/// <summary>
		/// A ticked or cleared check box reaches the mapping table at once, not only when the cell
		/// is left.
		/// </summary>
		private void gridMapping_CurrentCellDirtyStateChanged(object sender, System.EventArgs e)
		{
			// Check box cells are committed as soon as they change; text cells wait until the cell
			// is left.
			if (gridMapping.IsCurrentCellDirty && gridMapping.CurrentCell is System.Windows.Forms.DataGridViewCheckBoxCell)
			{
				gridMapping.CommitEdit(System.Windows.Forms.DataGridViewDataErrorContexts.Commit);
			}
		}

		/// <summary>
		/// A value the table refuses is dropped (the cell goes back to the table's value) instead of
		/// raising the grid's error dialog.
		/// </summary>
		private void gridMapping_DataError(object sender, System.Windows.Forms.DataGridViewDataErrorEventArgs e)
		{
			// The grid's error dialog is suppressed.
			e.ThrowException = false;
		}

		private void chkUseCustomObject_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateEnabledControls();
		}

		private void cmbCIMPermissionType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			UpdateEnabledControls();
		}

		/// <summary>
		/// A collection id is a number: only digits (and editing keys) are typed into its box.
		/// </summary>
		private void txtDigitsOnly_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Control characters such as Backspace pass through, so the box can still be edited.
			if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar))
			{
				e.Handled = true;
			}
		}
		#endregion
	}
}
