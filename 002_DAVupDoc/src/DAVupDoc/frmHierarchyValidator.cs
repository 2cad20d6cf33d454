/*
 * Lets the user check each row of the Hierarchy table in a per-user Access database against a tree
 * loaded from a file, and correct level values that do not match. The constructor makes sure a
 * per-user copy of the database exists, copying it from the install directory the first time. Load
 * builds the ODBC connection. The first activation opens it, reads the Subcollections setting,
 * fills the grid and loads the tree. Validation walks the rows from iCurrentRow and follows
 * FileBy1 to FileBy5 down the tree. Apply writes the selected node name into the failing cell and
 * resumes validation, and Save writes every row back by ID.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Diagnostics;
using System.Windows.Forms;
using System.Data.Odbc;
using System.IO;

namespace DAVupDoc
{
    public class frmHierarchyValidator : System.Windows.Forms.Form
    {

        private System.Windows.Forms.ComboBox cmbFiles = new System.Windows.Forms.ComboBox();
        private System.ComponentModel.Container components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.StatusBar statusBar1;
        private System.Windows.Forms.Button button1;
        /// <summary>
        /// Guards the one-time setup in the Activated handler, which fires again every time the
        /// form regains focus.
        /// </summary>
        private bool bActivated = false;
        private string strConn;
        private string strDatabaseFile = null;
        private System.Windows.Forms.DataGrid dataGrid1;
        /// <summary>
        /// The tree control is created with the form but is placed and added to Controls only on
        /// first activation.
        /// </summary>
        private DocuShareLib.DocuShareTree dst = new DocuShareLib.DocuShareTree();
        private string strTreeFile = null;
        /// <summary>
        /// When true, the first character of level 1 names a subcollection node that sits above
        /// level 1 in the tree.
        /// </summary>
        private bool bSubCollections = false;

        #region additional globals
        private System.Windows.Forms.Button cmdApply;
        private System.Windows.Forms.Button cmdResize;
        /// <summary>
        /// Index of the next row to validate. It advances only when a row passes its full path
        /// check, so a failing row is checked again after Apply.
        /// </summary>
        private int iCurrentRow = 0;
        /// <summary>
        /// Opened on first activation and left open for the form's lifetime; the save handler
        /// reuses it. Dispose closes it.
        /// </summary>
        private OdbcConnection con;
        /// <summary>
        /// One command is shared by the configuration query, the adapter's select and the save
        /// updates, so its CommandText and Parameters are overwritten by each use.
        /// </summary>
        private OdbcCommand cmd;
        private OdbcDataAdapter da;
        private System.Windows.Forms.Button cmdSaveChanges;
        private System.Data.DataSet ds;
        #endregion


        /*****************************************************/
        public frmHierarchyValidator(string treefile) {
            InitializeComponent();

            strTreeFile = treefile;

            // ProductName becomes a folder name, so an empty value is rejected before any path is
            // built.
            if (Application.ProductName == null || Application.ProductName.Length == 0) {
                throw new ApplicationException("Build error: ProductName is empty");
            }

            // Builds the folder ApplicationData\RalraVio\ProductName; CreateDirectory also creates
            // any missing parent folders.
            string temppath = System.IO.Path.Combine(System.Environment.GetFolderPath(
                System.Environment.SpecialFolder.ApplicationData), "RalraVio",
                Application.ProductName);
            if (!Directory.Exists(temppath)) {
                Directory.CreateDirectory(temppath);
            }

            strDatabaseFile= System.IO.Path.Combine(temppath, "DAVupDoc.mdb");

            // An existing copy is kept, so saved edits survive restarts; the template is copied
            // only when no copy exists.
            if (!System.IO.File.Exists(strDatabaseFile)) {
                
                string templateFile = System.IO.Path.Combine(Application.StartupPath, "DAVupDoc.mdb");

                if (!System.IO.File.Exists(templateFile)) 
                {
                    throw new ApplicationException(
                        "Example database not found in installation directory: " + templateFile);
                }
                System.IO.File.Copy(templateFile, strDatabaseFile);
            }
        }
        /*****************************************************/
        #region Dispose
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
                // The connection is opened on first activation and stays open until the form is
                // disposed.
                if(con != null)
                {
                    con.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        #endregion

        /*****************************************************/
        #region Designer
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmHierarchyValidator));
            this.label1 = new System.Windows.Forms.Label();
            this.statusBar1 = new System.Windows.Forms.StatusBar();
            this.button1 = new System.Windows.Forms.Button();
            this.dataGrid1 = new System.Windows.Forms.DataGrid();
            this.cmdApply = new System.Windows.Forms.Button();
            this.cmdResize = new System.Windows.Forms.Button();
            this.cmdSaveChanges = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(152, 20);
            this.label1.TabIndex = 0;
            this.label1.Text = "Validate Taxonomy Levels";
            // 
            // statusBar1
            // 
            this.statusBar1.Location = new System.Drawing.Point(0, 491);
            this.statusBar1.Name = "statusBar1";
            this.statusBar1.ShowPanels = true;
            this.statusBar1.Size = new System.Drawing.Size(544, 22);
            this.statusBar1.TabIndex = 5;
            // 
            // button1
            // 
            this.button1.Image = ((System.Drawing.Image)(resources.GetObject("button1.Image")));
            this.button1.Location = new System.Drawing.Point(332, 12);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(84, 40);
            this.button1.TabIndex = 6;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // dataGrid1
            // 
            this.dataGrid1.AllowSorting = false;
            this.dataGrid1.DataMember = "";
            this.dataGrid1.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.dataGrid1.Location = new System.Drawing.Point(8, 60);
            this.dataGrid1.Name = "dataGrid1";
            this.dataGrid1.Size = new System.Drawing.Size(532, 164);
            this.dataGrid1.TabIndex = 15;
            // 
            // cmdApply
            // 
            this.cmdApply.Enabled = false;
            this.cmdApply.Image = ((System.Drawing.Image)(resources.GetObject("cmdApply.Image")));
            this.cmdApply.Location = new System.Drawing.Point(440, 272);
            this.cmdApply.Name = "cmdApply";
            this.cmdApply.Size = new System.Drawing.Size(96, 40);
            this.cmdApply.TabIndex = 16;
            this.cmdApply.Click += new System.EventHandler(this.cmdApply_Click);
            // 
            // cmdResize
            // 
            this.cmdResize.Image = ((System.Drawing.Image)(resources.GetObject("cmdResize.Image")));
            this.cmdResize.Location = new System.Drawing.Point(452, 12);
            this.cmdResize.Name = "cmdResize";
            this.cmdResize.Size = new System.Drawing.Size(84, 40);
            this.cmdResize.TabIndex = 17;
            this.cmdResize.Click += new System.EventHandler(this.cmdResize_Click);
            // 
            // cmdSaveChanges
            // 
            this.cmdSaveChanges.Image = ((System.Drawing.Image)(resources.GetObject("cmdSaveChanges.Image")));
            this.cmdSaveChanges.Location = new System.Drawing.Point(440, 364);
            this.cmdSaveChanges.Name = "cmdSaveChanges";
            this.cmdSaveChanges.Size = new System.Drawing.Size(96, 28);
            this.cmdSaveChanges.TabIndex = 19;
            this.cmdSaveChanges.Click += new System.EventHandler(this.cmdSaveChanges_Click);
            // 
            // frmHierarchyValidator
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(544, 513);
            this.Controls.Add(this.cmdSaveChanges);
            this.Controls.Add(this.cmdResize);
            this.Controls.Add(this.cmdApply);
            this.Controls.Add(this.dataGrid1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.statusBar1);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmHierarchyValidator";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "HierarchyValidator";
            this.Load += new System.EventHandler(this.frmHierarchyValidator_Load);
            this.Activated += new System.EventHandler(this.frmHierarchyValidator_Activated);
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
        #endregion

        /*****************************************************/
        #region UI Handling
        /*****************************************************/
        private void frmHierarchyValidator_Load(object sender, System.EventArgs e) {
            this.Refresh();
            statusBar1.Panels.Add("");
            statusBar1.Panels[0].AutoSize = StatusBarPanelAutoSize.Spring;

            // Connects through the Access ODBC driver with Dbq pointing at the per-user copy; the
            // connection is not opened here.
            strConn = "Driver={Microsoft Access Driver (*.mdb)};Dbq=" + strDatabaseFile;
            con = new OdbcConnection(strConn);
            // The command gets its connection only in the Activated handler.
            cmd = new OdbcCommand();
        }

        private void frmHierarchyValidator_Activated(object sender, System.EventArgs e) {
            this.Refresh();

            if (!bActivated) {

                cmd.Connection = con;
                con.Open();

                // first get the configuration setting for subcollections.
                cmd.CommandType = CommandType.Text;
                this.bSubCollections = true;
                string strSQL = "select [Value] from [Configuration] where [Property]='Subcollections';";
                cmd.CommandText = strSQL;
                // Convert.ToBoolean accepts "True" or "False" in any case; any other text in the
                // Value column throws FormatException.
                this.bSubCollections = Convert.ToBoolean(cmd.ExecuteScalar().ToString());

                // then go get the hierarchy
                cmd.CommandText = "SELECT Hierarchy.ID, Hierarchy.FileName, Hierarchy.FileBy1, Hierarchy.FileBy2, Hierarchy.FileBy3, Hierarchy.FileBy4, Hierarchy.FileBy5 "
                    + "FROM Hierarchy;";
                // The adapter uses the shared command, so the fill runs the Hierarchy select
                // assigned just above.
                da = new OdbcDataAdapter();
                da.SelectCommand = cmd;

                ds = new DataSet();
                try {
                    // A failed fill shows the message and closes the dialog, since there are no
                    // rows to validate.
                    da.Fill(ds, "Hierarchy");
                }
                catch (Exception ex) {
                    MessageBox.Show(ex.Message);
                    con.Close();
                    this.Close();
                    return;
                }

                dataGrid1.DataSource = ds;
                dataGrid1.DataMember = "Hierarchy";

                // This is the view the grid edits through its binding context. AllowNew false
                // removes the append row, so the grid's rows match Tables[0].Rows.Count; AllowEdit
                // lets both Apply and typing change cells.
                DataView dvInbound = (DataView)((CurrencyManager)BindingContext[ds, "Hierarchy"]).List;
                dvInbound.AllowNew = false;
                dvInbound.AllowEdit = true;

                dataGrid1.ReadOnly = false;

                ResizeGridColumns(dataGrid1);

                // Places the tree directly under the grid, at y = 60 + 164 = 224.
                dst.Location = new System.Drawing.Point(10, dataGrid1.Top +dataGrid1.Height);
                dst.Name = "docushareTree";
                dst.Size = new System.Drawing.Size(400, 250);
                dst.TabIndex = 20;
                this.Controls.Add(dst);

                // Loads the tree from the file path given to the constructor.
                dst.ds_LoadTree(strTreeFile);
                bActivated = true;

            }
        }

        private void button1_Click(object sender, System.EventArgs e) {
            ds_ValidateHierarchyNodes();
        }
        #endregion

        /*****************************************************/
        #region helper methods
        /*****************************************************/
        private void ds_ValidateHierarchyNodes() {
            // Enables Apply so the user can copy the selected tree node into the cell where
            // validation stopped.
            cmdApply.Enabled = true;
            dst.ds_HideSelection(false);
            // Starts at iCurrentRow rather than 0. For example, if rows 0 and 1 pass and row 2
            // fails, the loop breaks with row 2 current and iCurrentRow at 2, so the next run
            // starts again at row 2.
            for (int i = iCurrentRow; i < ((DataSet)dataGrid1.DataSource).Tables[0].Rows.Count; i++) {

                // Clears the previous row's selection, because each level search after the first
                // starts from the selected node.
                dst.ds_DeselectNode();

                dataGrid1.CurrentRowIndex = i;

                if (!this.ValidateHierarchyRow())
                    break;
            }
            return;
        }

        /// <summary>
        /// Writes to the panel that Load adds, so it can only be used after Load has run.
        /// </summary>
        private void SetStatusMessage(string msg) {
            statusBar1.Panels[0].Text = msg;
        }

        /// <summary>
        /// Fills cmbFiles with the FileName of each Hierarchy row through the caller's open
        /// connection. The other selected columns are not read.
        /// </summary>
        private void GetFileList(OdbcConnection con, OdbcCommand cmd) {
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "select [FileName], [FileBy1], [FileBy2], [FileBy3], [FileBy4], [FileBy5] from [Hierarchy];";

            OdbcDataReader dr = cmd.ExecuteReader();

            cmbFiles.Items.Clear();
            if (dr.HasRows) {
                while (dr.Read()) {
                    cmbFiles.Items.Add(dr.GetString(0));
                }
            }
            dr.Close();
            dr = null;
        }
        /// <summary>
        /// Fits each visible column through the grid's non-public ColAutoResize method, as in
        /// frmDBView; any failure is only traced.
        /// </summary>
        private void ResizeGridColumns(System.Windows.Forms.DataGrid dg) {

            try {
                System.Type t = dg.GetType();
                System.Reflection.MethodInfo o = t.GetMethod("ColAutoResize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                for (int i = dg.FirstVisibleColumn; i < dg.FirstVisibleColumn + dg.VisibleColumnCount; i++) {
                    o.Invoke(dg, new object[] { i });
                }

            }
            catch (Exception ex) {
                Trace.Write("Failed Resizing Columns: " + ex.ToString());
            }
        }

        #endregion

        /// <summary>
        /// Validate Described by hierarchy Rows
        /// </summary>
        private bool ValidateHierarchyRow() {
            DataGridCell c = new DataGridCell();
            TreeNode nFound = null;
            TreeNode nFoundL1 = null;
            TreeNode nFoundL2 = null;
            TreeNode nFoundL3 = null;
            TreeNode nFoundL4 = null;
            TreeNode nFoundL5 = null;
            TreeNode nFoundTest = null;

            // Get values from hierarchy record
            string rowId = "";
            string rowFileName = "";

            // Columns follow the select order: 0 ID, 1 FileName, and 2 to 6 FileBy1 to FileBy5. A
            // DBNull cell becomes "" through ToString, so it counts as an empty level.
            c.RowNumber = dataGrid1.CurrentRowIndex;
            dataGrid1.CurrentCell = c;
            Console.WriteLine(dataGrid1[c]);
            rowId = dataGrid1[c.RowNumber, 0].ToString();
            rowFileName = dataGrid1[c.RowNumber, 1].ToString();

            // get the levels to validate										
            string strLevel1 = dataGrid1[c.RowNumber, 2].ToString();
            string strLevel2 = dataGrid1[c.RowNumber, 3].ToString();
            string strLevel3 = dataGrid1[c.RowNumber, 4].ToString();
            string strLevel4 = dataGrid1[c.RowNumber, 5].ToString();
            string strLevel5 = dataGrid1[c.RowNumber, 6].ToString();

            // The current cell follows the level being checked, so when a level fails, that
            // level's cell is the one Apply overwrites.
            c.ColumnNumber = 2;
            dataGrid1.CurrentCell = c;

            // A row with an empty first level is treated as valid, and the tree is not searched.
            if (strLevel1.Equals("")) {
                return true;
            }

            // get the subcollection name and match it to the children in the root

            if (this.bSubCollections) {
                // With subcollections, level 1 "A100" is looked up under the subcollection node
                // titled "A". The Substring call cannot fail because the empty case has already
                // returned.
                string strLevelSub = strLevel1.Substring(0, 1);
                nFound = dst.ds_getNodeByNodeTitle(strLevelSub, true);
                if (nFound == null) {
                    Console.WriteLine("ERROR: Could not find subcollection node: " + strLevelSub + "\r\n", false);
                    return false;
                }
                nFoundTest = dst.ds_SelectNode(nFound);

                // A mismatch between the returned node and the requested node is only written to
                // the console; the check continues.
                if (nFoundTest != nFound) {
                    System.Console.WriteLine(nFound + " does not match");
                }
            }

            // find strLevel1 in the children of the root and get its node

            if (strLevel1.Equals("") == false) {

                // With subcollections, level 1 is searched among the children of the subcollection
                // node just selected; otherwise it is looked up by title alone.
                if (this.bSubCollections) {
                    nFoundL1 = dst.ds_getSelectedNodeChildNodeByTitle(strLevel1, true);
                }
                else {
                    nFoundL1 = dst.ds_getNodeByNodeTitle(strLevel1, true);
                }

                if (nFoundL1 == null) {
                    Console.WriteLine("ERROR: Could not find level 1 node: " + strLevel1 + "\r\n", false);
                    return false;
                }
                nFoundTest = dst.ds_SelectNode(nFoundL1);

                if (nFoundTest != nFoundL1) {
                    System.Console.WriteLine(nFoundL1 + " does not match");
                }


            }

            c.ColumnNumber = 3;
            dataGrid1.CurrentCell = c;

            if (strLevel2.Equals("") == false) {
                // Each lower level is searched among the children of the node selected at the
                // level above, so the path must match in order. An empty level skips its search
                // and keeps the previous selection; for levels "X", "" and "Z", Z is sought under
                // X.
                nFoundL2 = dst.ds_getSelectedNodeChildNodeByTitle(strLevel2, true);

                if (nFoundL2 == null) {
                    Console.WriteLine("ERROR: Could not find level 2 node: " + strLevel2 + "\r\n", false);
                    return false;
                }

                nFoundTest = dst.ds_SelectNode(nFoundL2);
                if (nFoundTest != nFoundL2) {
                    System.Console.WriteLine(nFoundL2 + " does not match");
                }

            }

            c.ColumnNumber = 4;
            dataGrid1.CurrentCell = c;

            if (strLevel3.Equals("") == false) {
                nFoundL3 = dst.ds_getSelectedNodeChildNodeByTitle(strLevel3, true);
                if (nFoundL3 == null) {
                    Console.WriteLine("ERROR: Could not find level 3 node: " + strLevel3 + "\r\n", false);
                    return false;
                }

                nFoundTest = dst.ds_SelectNode(nFoundL3);

                if (nFoundTest != nFoundL3) {
                    System.Console.WriteLine(nFoundL3 + " does not match");
                }
            }

            c.ColumnNumber = 5;
            dataGrid1.CurrentCell = c;

            if (strLevel4.Equals("") == false) {
                nFoundL4 = dst.ds_getSelectedNodeChildNodeByTitle(strLevel4, true);
                if (nFoundL4 == null) {
                    Console.WriteLine("ERROR: Could not find level 4 node: " + strLevel4 + "\r\n", false);
                    return false;
                }

                nFoundTest = dst.ds_SelectNode(nFoundL4);

                if (nFoundTest != nFoundL4) {
                    System.Console.WriteLine(nFoundL4 + " does not match");
                }


            }

            c.ColumnNumber = 6;
            dataGrid1.CurrentCell = c;

            if (strLevel5.Equals("") == false) {
                nFoundL5 = dst.ds_getSelectedNodeChildNodeByTitle(strLevel5, true);
                if (nFoundL5 == null) {
                    Console.WriteLine("ERROR: Could not find level 5 node: " + strLevel5 + "\r\n", false);
                    return false;
                }

                nFoundTest = dst.ds_SelectNode(nFoundL5);

                if (nFoundTest != nFoundL5) {
                    System.Console.WriteLine(nFoundL5 + " does not match");
                }

            }

            // After a full match the selection is cleared and iCurrentRow moves on, so the next
            // run starts at the following row.
            dst.ds_DeselectNode();
            iCurrentRow++;
            return true;
        }

        private void cmdApply_Click(object sender, System.EventArgs e) {
            // Set validated value into the datagrid and force ui update

            string nodeName=dst.ds_getSelectedNodeName();

            // When the tree returns no name, the cell is left unchanged, but validation still
            // resumes.
            if (nodeName != null) {
                // Writes into the column the validation stopped on, because ValidateHierarchyRow
                // leaves the current cell on the failing level.
                dataGrid1[dataGrid1.CurrentRowIndex, dataGrid1.CurrentCell.ColumnNumber] = nodeName;
            }
            dataGrid1.Focus();

            // Continue validation process
            ds_ValidateHierarchyNodes();        
            // Validation moves the current cell and Apply may have written a longer value, so the
            // columns are fitted again.
            ResizeGridColumns(dataGrid1);
        }

        private void cmdResize_Click(object sender, System.EventArgs e) {
            ResizeGridColumns(dataGrid1);
            dataGrid1.Focus();
        }

        private void cmdSaveChanges_Click(object sender, System.EventArgs e) {
            // Loop through rows and get the values, then update Hierarchy
            string strID=null;
            string strFileName=null;
            string strFileBy1 = null;
            string strFileBy2 = null;
            string strFileBy3 = null;
            string strFileBy4=null;
            string strFileBy5=null;
            // The updates run one by one on the open connection without a transaction, so each row
            // is committed as it is sent.
            Cursor.Current=Cursors.WaitCursor;
            // The values are read from the grid, which shows the bound table, so edits made by
            // Apply and by typing are both saved.
            for (int i=0; i < ((DataSet)dataGrid1.DataSource).Tables[0].Rows.Count; i++) {
                dataGrid1.CurrentRowIndex = i;
                
                strID = dataGrid1[i,0].ToString();
                strFileName = dataGrid1[i,1].ToString();
                strFileBy1 = dataGrid1[i,2].ToString();
                strFileBy2 = dataGrid1[i,3].ToString();
                strFileBy3 = dataGrid1[i,4].ToString();
                strFileBy4 = dataGrid1[i,5].ToString();
                strFileBy5 = dataGrid1[i,6].ToString();
                
                // ODBC binds ? placeholders by position and ignores parameter names, so the values
                // must be added in the order FileBy1 to FileBy5 and then ID.
                string strDMLheirarchy = "update [Hierarchy] set [FileBy1]=?,[FileBy2]=?,[FileBy3]=?" +
                    ",[FileBy4]=?,[FileBy5]=?" +
                    " WHERE [id]=?;";

                cmd.CommandText=strDMLheirarchy;
                // Clearing before each row stops the previous row's parameters from piling up
                // behind the new ones.
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@FileBy1", strFileBy1);
                cmd.Parameters.AddWithValue("@FileBy2", strFileBy2);
                cmd.Parameters.AddWithValue("@FileBy3", strFileBy3);
                cmd.Parameters.AddWithValue("@FileBy4", strFileBy4);
                cmd.Parameters.AddWithValue("@FileBy5", strFileBy5);
                // The raw cell object is passed rather than strID, so the ID keeps the type it was
                // read with.
                cmd.Parameters.AddWithValue("@ID", dataGrid1[i,0]);
                cmd.ExecuteNonQuery();
            }
            // Leaves the shared command without parameters for its next use.
            cmd.Parameters.Clear();
            dataGrid1.Focus();
            Cursor.Current=Cursors.Default;
        }


    }
}
