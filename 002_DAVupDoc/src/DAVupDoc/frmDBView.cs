/*
 * Shows a delimited text file in two grids, with the field names in the upper grid and the rows in
 * the lower one. The constructor chooses the parser and the delimiter from the file's extension.
 * Each time the form is activated, both grids have their visible columns fitted to their content.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;

namespace DAVupDoc
{
	public class frmDBView : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.DataGrid gridFields;
		private System.Windows.Forms.DataGrid gridData;
		private System.Windows.Forms.Button cmdClose;
		private System.Windows.Forms.TextBox txtDataFile;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;

		public frmDBView()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		public frmDBView(string dataFile)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			txtDataFile.Text = dataFile;

			// The test ignores case and surrounding whitespace, so "Data.CSV " takes the comma
			// branch. Any other extension, or none, is read as tab-separated.
			if (	txtDataFile.Text.ToLower().Trim().EndsWith(".csv")		)
			{
				DAVupDoc.CSVToDataTableClass convert = new DAVupDoc.CSVToDataTableClass();
				// The same path, table name and delimiter are passed to both calls, so the field
				// list and the rows come from the same file.
				gridData.DataSource = convert.Convert(txtDataFile.Text,"MyTable",",");
				gridFields.DataSource = convert.GetFieldNames(txtDataFile.Text,"MyTable",",");
			}
			else
			{
				DAVupDoc.TextToDataTableClass convert=new TextToDataTableClass();
				gridData.DataSource = convert.Convert(txtDataFile.Text,"MyTable","\t");
				gridFields.DataSource = convert.GetFieldNames(txtDataFile.Text,"MyTable","\t");
			}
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmDBView));
			this.label1 = new System.Windows.Forms.Label();
			this.txtDataFile = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.gridFields = new System.Windows.Forms.DataGrid();
			this.gridData = new System.Windows.Forms.DataGrid();
			this.cmdClose = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.gridFields)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridData)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(12, 20);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(100, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Database File:";
			// 
			// txtDataFile
			// 
			this.txtDataFile.Location = new System.Drawing.Point(120, 16);
			this.txtDataFile.Name = "txtDataFile";
			this.txtDataFile.Size = new System.Drawing.Size(424, 20);
			this.txtDataFile.TabIndex = 1;
			this.txtDataFile.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(12, 60);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(100, 16);
			this.label2.TabIndex = 2;
			this.label2.Text = "Field Names:";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(12, 256);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(100, 16);
			this.label3.TabIndex = 3;
			this.label3.Text = "Database Content:";
			// 
			// gridFields
			// 
			this.gridFields.DataMember = "";
			this.gridFields.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.gridFields.Location = new System.Drawing.Point(12, 76);
			this.gridFields.Name = "gridFields";
			this.gridFields.Size = new System.Drawing.Size(656, 168);
			this.gridFields.TabIndex = 4;
			// 
			// gridData
			// 
			this.gridData.DataMember = "";
			this.gridData.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.gridData.Location = new System.Drawing.Point(12, 272);
			this.gridData.Name = "gridData";
			this.gridData.Size = new System.Drawing.Size(656, 248);
			this.gridData.TabIndex = 5;
			// 
			// cmdClose
			// 
			this.cmdClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdClose.Image = ((System.Drawing.Image)(resources.GetObject("cmdClose.Image")));
			this.cmdClose.Location = new System.Drawing.Point(304, 532);
			this.cmdClose.Name = "cmdClose";
			this.cmdClose.Size = new System.Drawing.Size(75, 32);
			this.cmdClose.TabIndex = 6;
			this.cmdClose.Click += new System.EventHandler(this.cmdClose_Click);
			// 
			// frmDBView
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cmdClose;
			this.ClientSize = new System.Drawing.Size(678, 579);
			this.Controls.Add(this.cmdClose);
			this.Controls.Add(this.gridData);
			this.Controls.Add(this.gridFields);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txtDataFile);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmDBView";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Data Text File View";
			this.Load += new System.EventHandler(this.frmDBView_Load);
			this.Activated += new System.EventHandler(this.frmDBView_Activated);
			((System.ComponentModel.ISupportInitialize)(this.gridFields)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridData)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void frmDBView_Load(object sender, System.EventArgs e)
		{
		
		}

		private void cmdClose_Click(object sender, System.EventArgs e)
		{
			// Disposing closes the form and releases components through the Dispose override
			// above.
			Dispose();
		}

        private void ResizeGridColumns(System.Windows.Forms.DataGrid dg)
        {

            try
            {
                System.Type t = dg.GetType();
                // ColAutoResize is a non-public DataGrid method found by reflection. If it is
                // absent, o is null and Invoke throws; the catch traces the error and the widths
                // stay as they were.
                System.Reflection.MethodInfo o = t.GetMethod("ColAutoResize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                // Only columns currently in view are fitted; for FirstVisibleColumn 2 and
                // VisibleColumnCount 3 these are columns 2, 3 and 4.
                for (int i = dg.FirstVisibleColumn; i < dg.FirstVisibleColumn + dg.VisibleColumnCount; i++)
                {
                    o.Invoke(dg, new object[] { i });
                }

            }
            catch (Exception ex)
            {
                Trace.Write("Failed Resizing Columns: " + ex.ToString());
            }
        }

		/// <summary>
		/// Activated fires each time the form regains focus, so the widths are recomputed on every
		/// activation.
		/// </summary>
		private void frmDBView_Activated(object sender, System.EventArgs e)
		{
			ResizeGridColumns(gridData);
			ResizeGridColumns(gridFields);
		}
	}
}
