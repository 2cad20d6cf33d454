/*
 * Runs its own window with a read-only DataGrid bound to an in-memory table of three string
 * columns, which the Load Grid button fills from a SQL query. MouseDown stores the cell under the
 * pointer. When the second column's edit box gets focus, the first-column text of the stored row
 * selects a ComboBox, DateTimePicker, CheckBox or RadioButton to dock inside that edit box.
 * CreateGrid must follow InitializeComponent, since it needs datagrid1 and sets up the
 * datagridtextBox that the focus handler uses.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;

namespace DAVupDoc
{
	public class TestDataGrid : System.Windows.Forms.Form
	{
				
		private System.Windows.Forms.ComboBox comboControl;
		private System.Data.DataTable dataTable;
		private System.Windows.Forms.Button button1;
		/// <summary>
		/// Null until the first mouse press on the grid, and while it is null the focus handler
		/// adds nothing. Row is -1 when the press misses every row, which matches no loop index.
		/// </summary>
		private System.Windows.Forms.DataGrid.HitTestInfo hitTestGrid; 
		private System.Windows.Forms.DataGridTextBoxColumn datagridtextBox;
		private System.Windows.Forms.DataGrid datagrid1;

		/// <summary>
		/// The three column names. LoadGrid reuses them as placeholder values for each new row
		/// until the real values overwrite them.
		/// </summary>
		private string[] arrstr;

		public TestDataGrid()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			CreateGrid();
		}

		private void CreateGrid()
		{
		
			DataColumn myDataColumn=null;
							
			arrstr= new string[3]; 
			arrstr[0]="Control Name";
			arrstr[1]="Control";
			arrstr[2]="Description";

			dataTable=new DataTable("Controls");	
			for(int i=0;i<3;i++)
			{
				string stColname=arrstr[i];
				myDataColumn=new DataColumn(stColname);
				myDataColumn.DataType=System.Type.GetType("System.String");
				myDataColumn.DefaultValue="";
				dataTable.Columns.Add(myDataColumn);
			}	
				datagrid1.DataSource=dataTable;

			// The style maps to the table by its name, "Controls". Because it is added after
			// binding, it gets one column style per table column, and the code below reads these
			// by index 0 to 2.
			if(!datagrid1.TableStyles.Contains("Controls"))
			{
				DataGridTableStyle dTableStyle = new DataGridTableStyle();
				dTableStyle.MappingName=dataTable.TableName;
				datagrid1.TableStyles.Add(dTableStyle);
				dTableStyle.RowHeadersVisible=false;
				dTableStyle.HeaderBackColor=System.Drawing.Color.LightSteelBlue;
				dTableStyle.AllowSorting=false;	
				dTableStyle.HeaderBackColor=Color.Navy;
				dTableStyle.HeaderForeColor=Color.White;
				dTableStyle.HeaderFont=new Font("Microsoft Sans Serif",9f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
				dTableStyle.GridLineColor=Color.DarkGray;
				dTableStyle.PreferredRowHeight=22;
				datagrid1.BackgroundColor=Color.White;

				GridColumnStylesCollection ColStyle =datagrid1.TableStyles[0].GridColumnStyles;
				// 97 + 220 + 150 = 467 pixels, which fits inside the 472-pixel grid width set in
				// InitializeComponent.
				ColStyle[0].Width=97;
				ColStyle[1].Width=220;
				ColStyle[2].Width=150;					
			}

			// The generated style for a string column is a DataGridTextBoxColumn, so the cast
			// holds. Column 1 is the one whose edit box hosts the extra controls.
			datagridtextBox=(DataGridTextBoxColumn)datagrid1.TableStyles[0].GridColumnStyles[1];
			datagridtextBox.TextBox.GotFocus+=new EventHandler(dgdFunctionArea_GotFocus);
		}

		private void LoadGrid()
		{
			try
			{
				using (SqlConnection selCon = new SqlConnection("Database=****; Server=*****; uid = ***; pwd=*****"))
				{
					// The using block closes the connection even when Open or Fill throws, and the
					// error then reaches the catch below.
					selCon.Open();	
		
					SqlCommand cmdSelect = new SqlCommand();
					cmdSelect.Connection=selCon;
					cmdSelect.CommandType=CommandType.Text;			
					cmdSelect.CommandText = "SELECT ControlName,Control,Description FROM t_TestControls";
					DataSet dataset =new DataSet();		
					SqlDataAdapter adapter = new SqlDataAdapter(cmdSelect);
					adapter.Fill(dataset);			
					// Each load replaces the rows of the one before.
					dataTable.Rows.Clear();
					for(int i=0;i<dataset.Tables[0].Rows.Count;i++)
					{
						// With no primary key, LoadDataRow always appends a row. The grid indexer
						// then writes row i's three values into that DataTable row, and a NULL
						// field becomes "" through DBNull.ToString.
						dataTable.LoadDataRow(arrstr,true);
						datagrid1[i,0]=dataset.Tables[0].Rows[i].ItemArray[0].ToString();
						datagrid1[i,1]=dataset.Tables[0].Rows[i].ItemArray[1].ToString();
						datagrid1[i,2]=dataset.Tables[0].Rows[i].ItemArray[2].ToString();
					}	
				}
			}
			catch(Exception ex)
			{
				// If Open or Fill fails, Clear has not run yet, so the rows from the previous load
				// stay on screen.
				MessageBox.Show(this, ex.Message);
			}
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(TestDataGrid));
			this.button1 = new System.Windows.Forms.Button();
			this.datagrid1 = new System.Windows.Forms.DataGrid();
			((System.ComponentModel.ISupportInitialize)(this.datagrid1)).BeginInit();
			this.SuspendLayout();
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(192, 152);
			this.button1.Name = "button1";
			this.button1.TabIndex = 9;
			this.button1.Text = "Load Grid";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// datagrid1
			// 
			this.datagrid1.BackgroundColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.datagrid1.CaptionVisible = false;
			this.datagrid1.DataMember = "";
			this.datagrid1.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.datagrid1.Location = new System.Drawing.Point(8, 16);
			this.datagrid1.Name = "datagrid1";
			this.datagrid1.PreferredRowHeight = 20;
			this.datagrid1.ReadOnly = true;
			this.datagrid1.Size = new System.Drawing.Size(472, 128);
			this.datagrid1.TabIndex = 10;
			this.datagrid1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.dgd_MouseDown);
			// 
			// TestDataGrid
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(488, 325);
			this.Controls.Add(this.datagrid1);
			this.Controls.Add(this.button1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "TestDataGrid";
			this.ShowInTaskbar = false;
			this.Load += new System.EventHandler(this.TestDataGrid_Load);
			((System.ComponentModel.ISupportInitialize)(this.datagrid1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new TestDataGrid());
		}

		private void dgdFunctionArea_GotFocus(object o,EventArgs e)
		{
			// The control added at the last focus makes room for this one.
			while (datagridtextBox.TextBox.Controls.Count > 0)
			{
				datagridtextBox.TextBox.Controls[0].Dispose();
			}
			comboControl= new ComboBox();
			comboControl.Cursor=Cursors.Arrow;
			comboControl.DropDownStyle = ComboBoxStyle.DropDown;
			comboControl.Dock=DockStyle.Fill;
			comboControl.Items.AddRange(new object[]			{
																	"",
																	"Information Technology",
																	"Computer Science",
																	"Bio Technology",
																	"Electrical Engg"});
			DateTimePicker dtpicker =new DateTimePicker();
			dtpicker.Dock=DockStyle.Fill;
			dtpicker.Cursor=Cursors.Arrow;

			CheckBox chkBox =new CheckBox();
			chkBox.Dock=DockStyle.Fill;
			chkBox.Cursor=Cursors.Arrow;
			chkBox.ThreeState=false;

			RadioButton radioButton=new RadioButton();
			radioButton.Dock=DockStyle.Fill;
			radioButton.Cursor=Cursors.Arrow;

			// Only the row that hitTestGrid points at gets a control. Its column 0 text can match
			// at most one of the four exact, case-sensitive names, so at most one control is added
			// per focus.
			for(int i=0;i<dataTable.Rows.Count;i++)
			{
				if(datagrid1[i,0].ToString().Equals("DateTime"))
				{
					if((hitTestGrid !=null) && hitTestGrid.Row==i)
					{  
						datagridtextBox.TextBox.Controls.Add(dtpicker);
						comboControl.SendToBack();
						chkBox.SendToBack();
						radioButton.SendToBack();
						dtpicker.BringToFront();
					}	
				}
				else if(datagrid1[i,0].ToString().Equals("ComboBox"))
				{
					if((hitTestGrid !=null) && hitTestGrid.Row==i)
					{
						datagridtextBox.TextBox.Controls.Add(comboControl);
						chkBox.SendToBack();
						dtpicker.SendToBack();
						radioButton.SendToBack();
						comboControl.BringToFront();
					}
				}
				else if(datagrid1[i,0].ToString().Equals("CheckBox"))
				{
					if((hitTestGrid !=null) && hitTestGrid.Row==i)
					{
						datagridtextBox.TextBox.Controls.Add(chkBox);
						comboControl.SendToBack();
						dtpicker.SendToBack();
						radioButton.SendToBack();
						chkBox.BringToFront();
					}
				}
				if(datagrid1[i,0].ToString().Equals("Radio Button"))
				{
					if((hitTestGrid !=null) && hitTestGrid.Row==i)
					{
						datagridtextBox.TextBox.Controls.Add(radioButton);
						comboControl.SendToBack();
						chkBox.SendToBack();
						dtpicker.SendToBack();
						radioButton.BringToFront();
					}
				}
				this.datagridtextBox.TextBox.BackColor=System.Drawing.Color.White;
			}
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			try
			{
				LoadGrid();
			}
			catch
			{

			}
		}

		private void dgd_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			hitTestGrid=datagrid1.HitTest(e.X,e.Y);
		}

		private void TestDataGrid_Load(object sender, System.EventArgs e)
		{
		
		}

	}
}
