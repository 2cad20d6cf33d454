/*
 * Shows a server's collection hierarchy in a tree control with a caption label above it.
 * ds_InitializeTree stores the settings, then writes a command script and runs the configured
 * loader program, which saves an indented listing into the application data folder. The listing is
 * then turned into a tab-separated file of title, id, parent title and parent id, and ds_LoadTree
 * builds the nodes from that file. The lookup methods share the myNode field: each one clears it,
 * then it or its recursive helper sets it on a match.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace DocuShareLib
{
	public class DocuShareTree : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label lblCaption;
		private System.Windows.Forms.TreeView treeView1;
		private TreeNode myNode;
		/// <summary>
		/// -1 means no root collection has been set; ds_CheckConfiguration refuses to run the
		/// download while it is -1.
		/// </summary>
		private int		iCollectionID = -1;
		string strTreeFile;
		string strBatchFile;
		string strOutFile;
		string strURL;
		string strProxy;
		string strDomain;
		string strUserName;
		string strPassword;
		string strLoader;
		string appDataPath;
		private System.Windows.Forms.ImageList imageList1;
		private System.ComponentModel.IContainer components;

		public DocuShareTree()
		{
			InitializeComponent();

			if (Application.ProductName == null || Application.ProductName.Length == 0)
			{
				throw new ApplicationException("Build error: ProductName is empty");
			}

			// Per-user folder that holds the script, the raw listing and the loader's working
			// directory; it is created here if it does not exist yet.
			appDataPath = Path.Combine(
				Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
				"RalraVio",
				Application.ProductName);

			if (!Directory.Exists(appDataPath))
			{
				Directory.CreateDirectory(appDataPath);
			}

			strTreeFile= Path.Combine(appDataPath, "DocuShareTree.txt");
			// The script has the same name as the listing but the extension "dsx", so both files
			// sit together in appDataPath.
			strBatchFile = Path.ChangeExtension(strTreeFile, "dsx");

			// The label and the tree view are created here in code, after the designer part, which
			// only sets up the image list.
			ds_InitializeDocushareTree();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DocuShareTree));
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			// 
			// imageList1
			// 
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// DocuShareTree
			// 
			this.Name = "DocuShareTree";
			this.Size = new System.Drawing.Size(316, 248);
			this.Load += new System.EventHandler(this.DocuShareTree_Load);
			this.SizeChanged += new System.EventHandler(this.DocuShareTree_SizeChanged);

		}
		#endregion

		#region User Code
		private void ds_InitializeDocushareTree()
		{
			this.treeView1 =new TreeView();
			this.lblCaption = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblCaption
			// 
			this.Controls.Add(this.lblCaption);
			this.Controls.Add(this.treeView1);

			this.Name = "DocuShareTree";
			lblCaption.Location = new System.Drawing.Point(0, 0);
			lblCaption.Name = "lblCaption";
			lblCaption.Size = new System.Drawing.Size(this.Width,20);
			lblCaption.TabIndex = 1;
			lblCaption.Text = "";

			// treeView1
			// 
			treeView1.ImageIndex = -1;
			// The tree starts at y=24, leaving a 24-pixel band for the 20-pixel caption label
			// above it; DocuShareTree_SizeChanged keeps this offset.
			treeView1.Location = new System.Drawing.Point(0, 24);
			treeView1.Name = "treeView1";
			treeView1.SelectedImageIndex = -1;
			treeView1.Size = new System.Drawing.Size(this.Width, this.Height-24);
			treeView1.TabIndex = 0;
			treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
			this.ResumeLayout(false);
		}
		#endregion

		// outfile
		public string dsp_OutPutFile
		{
			get 
			{ 
				return strOutFile; 
			}
			set 
			{ 
				strOutFile = value;
			}
		}

		public string dsp_DocuShareURL
		{
			get 
			{ 
				return strURL; 
			}
			set 
			{ 
				strURL = value; 
			}
		}
		public string dsp_DocuShareProxy
		{
			get 
			{ 
				return strProxy; 
			}
			set 
			{ 
				strProxy = value; 
			}
		}
		
		public string dsp_Domain
		{
			get 
			{ 
				return strDomain; 
			}
			set 
			{ 
				strDomain = value; 
			}
		}
		public int dsp_MainCollectionID
		{
			get 
			{ 
				return iCollectionID;
			}
			set 
			{ 
				iCollectionID = value;
			}
		}
		public string  dsp_Password
		{
			get 
			{ 
				return strPassword; 
			}
			set 
			{ 
				strPassword = value; 
			}
		}
		public string  dsp_Username
		{
			get 
			{ 
				return strUserName; 
			}
			set 
			{ 
				strUserName = value; 
			}
		}
		public string dsp_LoaderEXE
		{
			get 
			{ 
				return strLoader; 
			}
			set 
			{ 
				strLoader = value; 
			}
		}

		public string dsp_Caption
		{
			get
			{
				return lblCaption.Text;
			}
			set
			{
				lblCaption.Text = value;
				this.Refresh();
			}
		}

		/// <summary>
		/// Requires the output file, URL, user name, password, loader path and root collection id;
		/// proxy and domain may be empty.
		/// </summary>
		private bool ds_CheckConfiguration()
		{
			if ( strOutFile == null || strOutFile.Equals(""))
			{
				return false;
			}
			if ( strURL == null || strURL.Equals(""))
			{
				return false;
			}
			if ( strUserName == null || strUserName.Equals(""))
			{
				return false;
			}
			if ( strPassword == null || strPassword.Equals(""))
			{
				return false;
			}
			if ( strLoader == null || strLoader.Equals(""))
			{
				return false;
			}
			if ( iCollectionID == -1 )
			{
				return false;
			}
			return true;
		}
	
		public void ds_ShowTree()
		{
			this.Visible=true;

		}
		public void ds_HideTree()
		{
			 this.Visible=false;
		}

		// keeps a value on one script line
		private static string ds_SingleLine(string value)
		{
			if (value == null)
			{
				return value;
			}
			// Dropping CR and LF keeps a value from starting a new script command, e.g. "a\r\nb"
			// becomes "ab"; null is passed through unchanged.
			return value.Replace("\r", "").Replace("\n", "");
		}

		/// <summary>
		/// Writes the loader script line by line, runs the loader on it and waits for it to finish;
		/// any exception is shown in a message box and not passed on.
		/// </summary>
		private void ds_getTreeFileFromDocuShare()
		{
			if ( !ds_CheckConfiguration())
			{
				MessageBox.Show("DocuShareTree configuration failed.\nTree not refreshed. Check input parameters");
				return;
			}
			try 
			{

					// The script is rebuilt on every refresh from the current settings, and the
					// listing of an earlier refresh is removed so that only this download is shown.
					if (File.Exists(strBatchFile))
						File.Delete(strBatchFile);
					if (File.Exists(strTreeFile))
						File.Delete(strTreeFile);

					System.IO.FileStream fsBatch = new System.IO.FileStream(strBatchFile, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read);
					System.IO.StreamWriter batchFile = new System.IO.StreamWriter(fsBatch);

					batchFile.WriteLine("@echo off");
				
					batchFile.WriteLine("setparam server " + ds_SingleLine(strURL));
					// Proxy and domain lines are written only when the value has text other than
					// spaces.
					if (strProxy.Trim().Length > 0)
					{
						batchFile.WriteLine("setparam proxy " + ds_SingleLine(strProxy));
					}
					if (strDomain.Trim().Length > 0)
					{
						batchFile.WriteLine("setparam Domain " + ds_SingleLine(strDomain));
					}


					batchFile.WriteLine("setparam uploadclashprompt 1");

					// User name and password are written as plain text into the script file in the
					// application data folder; the file is deleted once the loader has run.
					batchFile.WriteLine("login " + ds_SingleLine(strUserName) + " " + ds_SingleLine(strPassword));

					batchFile.WriteLine("echo on");


					// Setting the local directory to appDataPath makes the tree command below
					// write DocuShareTree.txt at the same path as strTreeFile, which the later
					// steps read.
					batchFile.WriteLine("lcd \"" + appDataPath + "\"");
					// Changes to the root collection, so the listing covers only that collection
					// and the levels below it.
					batchFile.WriteLine("cd " + iCollectionID.ToString());
					batchFile.WriteLine("cls");
						

					batchFile.WriteLine("tree -output=DocuShareTree.txt");

					batchFile.WriteLine("exit");
					batchFile.Close();
					fsBatch.Close();

				   
					System.Diagnostics.Process proc = new System.Diagnostics.Process();
					proc.StartInfo.WindowStyle=ProcessWindowStyle.Minimized;
					proc.StartInfo.WorkingDirectory = appDataPath;
					proc.StartInfo.FileName=strLoader;
					// The script path is quoted because appDataPath may contain spaces.
					proc.StartInfo.Arguments= "\""+ strBatchFile + "\"";
					proc.Start();						
					// Waiting for exit ensures the listing has been written before the caller
					// checks whether strTreeFile exists.
					proc.WaitForExit();
					proc.Close();
					proc.Dispose();
					File.Delete(strBatchFile);
			}
			catch( System.Exception oErr )
			{
				MessageBox.Show(oErr.Message);
			}
		}
		
		/// <summary>
		/// Converts the indented listing into strOutFile with four tab-separated columns per line:
		/// title, id, parent title, parent id. When the listing is missing, it returns without
		/// creating the output file.
		/// </summary>
		private void ds_genFormattedTreeFile()
		{
			string s=null;
			string[] sArrId = new string[20];
			string[] sArrTitle = new string[20];
			System.IO.StreamReader sr = null;
			System.IO.StreamWriter outFile = null;

			try
			{

				if (!File.Exists(strTreeFile)) return;
				
				sr = new System.IO.StreamReader(strTreeFile);
				System.IO.FileStream fsOutput = new System.IO.FileStream(strOutFile, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read);
				outFile = new System.IO.StreamWriter(fsOutput);
				int j;

				// The first line of the listing is read and discarded before the loop begins.
				s =sr.ReadLine();
				// read through input file 				
				while ( (s = sr.ReadLine())!=null )
				{
					// Group 1 is the leading spaces, group 2 the title and group 4 the digits
					// after "(Collection-". On a line that does not match, every group is empty,
					// so the line is written as depth 0 with an empty title and id "c".
					Regex objLinePattern = new Regex("^( *)(.+)(\\(Collection-)(\\d+)"); 
					Match match = objLinePattern.Match(s);
					string strSpace = match.Groups[1].Value;
					string strText = match.Groups[2].Value.TrimEnd();
					string strId = "c" + match.Groups[4].Value.TrimEnd();

					// Two spaces make one level, e.g. "    Reports (Collection-42)" gives depth 2,
					// title "Reports" and id "c42"; the arrays hold 20 entries, so depths 0 to 19
					// fit.
					j = strSpace.Length/2;
					// sArrId keeps the last identifier seen at each depth and sArrTitle the
					// last title, so a child's parent columns come from the most recent line one
					// level up. This relies on the listing being in depth-first order.
					sArrId[j] = strId;
					sArrTitle[j] = strText;
					if (j == 0)
					{
						// A depth-0 line is a root: its parent columns stay empty, which
						// ds_AddNode uses to add it at the top level.
						outFile.WriteLine(strText + "\t" + strId + "\t" + "" + "\t" + "");
					}
					else
					{
						outFile.WriteLine( strText 
							+ "\t" 
							+ strId 
							+ "\t" 
							+ sArrTitle[j-1] 
							+ "\t" 
							+ sArrId[j-1]);
					}
				}
		
			
				sr.Close();
				outFile.Close();
				fsOutput.Close();


			}
			catch( System.Exception oErr )
			{
				MessageBox.Show(oErr.Message);
			}
			finally
			{
				if (sr != null) sr.Close();
				if (outFile != null) outFile.Close();
			}
		}

		private void treeView1_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
		}
		public string ds_getSelectedNodeName()
		{
			if ( treeView1.SelectedNode == null )
			{
				return null;
			}
			else if ( treeView1.SelectedNode.Index == -1)
			{
				return null;
			}
			return treeView1.SelectedNode.Text;
		}
		public int ds_getSelectedNodeId()
		{
			if ( treeView1.SelectedNode == null || treeView1.SelectedNode.Index == -1 )
			{
				return -1;
			}
			
			try
			{
				// The tag is the identifier with a leading "c".
				return Convert.ToInt32(treeView1.SelectedNode.Tag.ToString().Substring(1));
			}
			catch (System.Exception)
			{
				return -1;
			}

		}

		private void DocuShareTree_Load(object sender, System.EventArgs e)
		{

		}
		/// <summary>
		/// Validates the loader path, stores all settings through the properties, downloads the
		/// listing, formats it into sOutfile and loads the tree. Each failure shows a message and
		/// stops before the remaining steps.
		/// </summary>
		public void ds_InitializeTree(string sCaption, 
								   string sUrl,
								   string sProxy,
								   string sDomain,
								   string sLoaderPath,
								   int    iRootColId,
								   string sOutfile,
								   string sUsername,
								   string sPassword)
		{
		
			if ( !File.Exists(sLoaderPath))
			{
				MessageBox.Show(this, sLoaderPath + " does not exist. Cannot initialize Docushare tree", "DocuShareTree Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// Deleting the previous output first means a failed formatting step cannot leave an
			// older tree to be loaded.
			if (File.Exists(sOutfile))
			{
				File.Delete(sOutfile);
			}

			this.dsp_Caption = sCaption;
			this.dsp_DocuShareURL = sUrl;
			this.dsp_DocuShareProxy = sProxy;
			this.dsp_Domain = sDomain;
			this.dsp_LoaderEXE = sLoaderPath;
			this.dsp_MainCollectionID = iRootColId;
			this.dsp_OutPutFile= sOutfile;
			this.dsp_Password= sPassword;
			this.dsp_Username= sUsername;

			this.ds_getTreeFileFromDocuShare();
			if (!File.Exists(strTreeFile))
			{
				MessageBox.Show(this, "Could not download tree from " + sUrl + ". Cannot show Docushare tree", "DocuShareTree Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			this.ds_genFormattedTreeFile();

			if (!File.Exists(strTreeFile))
			{
				MessageBox.Show(this, "Could not process downloaded tree from " + sUrl + ". Cannot show Docushare tree", "DocuShareTree Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			this.ds_LoadTree(sOutfile);
		}

		/// <summary>
		/// Clears the tree and adds one node per line of fn, in file order, so a parent line must
		/// come before its children. Errors are shown in a message box.
		/// </summary>
		public void ds_LoadTree(string fn)
		{
			System.IO.FileStream fsInput = null;
			try
			{
				// Sorting is off while nodes are added and turned on at the end, so the whole tree
				// is sorted once.
				treeView1.Sorted = false;
				treeView1.Nodes.Clear();

				string s;
				string[] sArr;

				fsInput = new System.IO.FileStream(fn,
					System.IO.FileMode.Open,
					System.IO.FileAccess.Read,
					System.IO.FileShare.Read);

				System.IO.StreamReader sr = new System.IO.StreamReader(fsInput);
				while (sr.Peek() != -1)
				{
					s = sr.ReadLine();
					// '=' separates the columns only in a line without tabs, so a title in the
					// tab-separated listing may hold an '='.
					if (s.IndexOf('\t') < 0) s=s.Replace('=', '\t');
					sArr = s.Split('\t');
					// Lines with an empty first column are skipped, which drops the empty-title
					// rows written for unmatched listing lines.
					if (!sArr[0].Equals("")) this.ds_AddNode(sArr[0], sArr[1], sArr[2], sArr[3]);
				}
				sr.Close();
				fsInput.Close();
				treeView1.Sorted = true;
				
			}
			catch( System.Exception oErr )
			{
				MessageBox.Show( oErr.Message );
			}
			finally
			{
				if (fsInput != null) fsInput.Close();
			}
		}
		/// <summary>
		/// The id becomes the node's Tag. A non-empty parent title places the node under the node
		/// whose Tag equals parentId, found by a search of the whole tree.
		/// </summary>
		private void ds_AddNode(string text, string id, string parent, string parentId)
		{
			TreeNode newNode = new TreeNode(text);
			newNode.Tag = id;

			if (parent.Equals(""))
			{
				treeView1.Nodes.Add(newNode);
			}
			else
			{
				myNode = this.ds_getNodeByNodeTag(parentId);
				myNode.Nodes.Add(newNode);
			}
		}

		/// <summary>
		/// Searches depth-first from the top-level nodes. A top-level match returns at once; a
		/// match inside a subtree is only stored in myNode by the helper. The loop then goes on, so
		/// a match found later in another subtree replaces the stored one.
		/// </summary>
		public TreeNode ds_getNodeByNodeTitle(string nodeTitle, bool bIgnoreCase)
		{
			string strNode = null;
			string strTitle = null;

			myNode = null;

			TreeNodeCollection nodes = treeView1.Nodes;
			foreach (TreeNode n in nodes)
			{
				if (bIgnoreCase)
				{
					strNode = n.Text.Trim().ToLower();
					strTitle = nodeTitle.Trim().ToLower();
				}
				else
				{
					strNode = n.Text.Trim();
					strTitle = nodeTitle.Trim();
				}

				// Besides an exact match, either string may have one more trailing character than
				// the other, e.g. "Report1" matches "Report" both ways.
				if (
					(strNode.Equals(strTitle)) || // entire text match
					(strNode.Equals(strTitle.Substring(0, strTitle.Length - 1))) || //match but with date removed from title
					(strNode.Substring(0, strNode.Length - 1).Equals(strTitle)) //match but with date removed from node
					) 
				{

					myNode = n;
					return myNode;
				}
				ds_RecurseNodeByTitle(n, nodeTitle, bIgnoreCase);
			}
			return myNode;
		}
		/// <summary>
		/// Same search as ds_getNodeByNodeTitle, but it starts at the children of treeNode and
		/// returns null when treeNode is null.
		/// </summary>
		public TreeNode ds_getChildNodeByNodeTitle(TreeNode treeNode, string nodeTitle, bool bIgnoreCase)
		{
			string strNode = null;
			string strTitle = null;

			myNode = null;

			if (treeNode == null)
			{
				return null;
			}
			foreach (TreeNode n in treeNode.Nodes)
			{
				if (bIgnoreCase)
				{
					strNode = n.Text.Trim().ToLower();
					strTitle = nodeTitle.Trim().ToLower();
				}
				else
				{
					strNode = n.Text.Trim();
					strTitle = nodeTitle.Trim();
				}

				if (
					(strNode.Equals(strTitle)) || // entire text match
					(strNode.Equals(strTitle.Substring(0, strTitle.Length - 1))) || //match but with date removed from title
					(strNode.Substring(0, strNode.Length - 1).Equals(strTitle)) //match but with date removed from node
					) 
				{

					myNode = n;
					return myNode;
				}
				ds_RecurseNodeByTitle(n, nodeTitle, bIgnoreCase);
			}
			return myNode;
		}
		/// <summary>
		/// Depth-first search on Tag values such as "c42"; it uses the same myNode rules as the
		/// title search.
		/// </summary>
		public TreeNode ds_getNodeByNodeTag(string nodeTag)
		{
			myNode = null;

			TreeNodeCollection nodes = treeView1.Nodes;
			foreach (TreeNode n in nodes)
			{
				if (n.Tag.Equals(nodeTag))
				{
					myNode = n;
					return myNode;
				}
				ds_RecurseNodeByTag(n, nodeTag);
			}
			return myNode;
		}
		/// <summary>
		/// Searches below treeNode only; treeNode itself is not compared.
		/// </summary>
		public TreeNode ds_getChildNodeByNodeTag(TreeNode treeNode, string nodeTag)
		{
			myNode = null;

			foreach (TreeNode n in treeNode.Nodes)
			{
				if (n.Tag.Equals(nodeTag))
				{
					myNode = n;
					return myNode;
				}
				ds_RecurseNodeByTag(n, nodeTag);
			}
			return myNode;
		}
		/// <summary>
		/// Sets myNode on the first match among these children, or a deeper match found while
		/// recursing, and returns nothing; callers read the result from myNode.
		/// </summary>
		private void ds_RecurseNodeByTitle(TreeNode treeNode, string nodeTitle, bool bIgnoreCase)
		{
			string strNode = null;
			string strTitle = null;

			foreach (TreeNode n1 in treeNode.Nodes)
			{
				if (bIgnoreCase)
				{
					strNode = n1.Text.Trim().ToLower();
					strTitle = nodeTitle.Trim().ToLower();
					if (
						(strNode.Equals(strTitle)) || // entire text match
						(strNode.Equals(strTitle.Substring(0,strTitle.Length-1))) || //match but with date removed from title
						(strNode.Substring(0,strNode.Length-1).Equals(strTitle)) //match but with date removed from node
						) 
					{
						myNode = n1;
						return;
					}
				}
				else
				{
					strNode = n1.Text.Trim();
					strTitle = nodeTitle.Trim();
					if (
						(strNode.Equals(strTitle)) || // entire text match
						(strNode.Equals(strTitle.Substring(0,strTitle.Length-1))) || //match but with date removed from title
						(strNode.Substring(0,strNode.Length-1).Equals(strTitle)) //match but with date removed from node
						) 
					{
						myNode = n1;
						return;
					}
				}
				ds_RecurseNodeByTitle(n1, nodeTitle, bIgnoreCase);
			}
		}
		private void ds_RecurseNodeByTag(TreeNode treeNode, string nodeTag)
		{
			foreach (TreeNode n1 in treeNode.Nodes)
			{
				if (n1.Tag.Equals(nodeTag))
				{
					myNode = n1;
					return;
				}
				ds_RecurseNodeByTag(n1, nodeTag);
			}
		}

		/// <summary>
		/// Selects the node, expands it and scrolls it into view, then returns the tree view's
		/// selected node.
		/// </summary>
		public TreeNode ds_SelectNode(TreeNode treeNode)
		{
			this.treeView1.SelectedNode=treeNode;
			this.treeView1.SelectedNode.Expand();
			this.treeView1.SelectedNode.EnsureVisible();
			return this.treeView1.SelectedNode;
		}

		public void ds_HideSelection(bool show)
		{
			// The argument goes straight into HideSelection, so passing true hides the highlight
			// while the tree does not have focus.
			this.treeView1.HideSelection=show;
		}

		public void ds_DeselectNode()
		{
			this.treeView1.SelectedNode=null;
		}
		/// <summary>
		/// Compares only the direct children of the selected node, using the same title rules, and
		/// returns null when none match. The code expects a node to be selected, because it reads
		/// SelectedNode.Index before any null check.
		/// </summary>
		public TreeNode ds_getSelectedNodeChildNodeByTitle(String title, bool bIgnoreCase)
		{
			string strNode = null;
			string strTitle = null;

			if ( treeView1.SelectedNode.Index == -1 )
			{
				return null;
			}
			if (treeView1.Nodes == null)
			{
				return null;
			}
			if (treeView1.SelectedNode.FirstNode == null)
			{
				return null;
			}
			foreach (TreeNode n in treeView1.SelectedNode.Nodes)
			{
				if (bIgnoreCase)
				{
					strNode = n.Text.Trim().ToLower();
					strTitle = title.Trim().ToLower();

					if (
						(strNode.Equals(strTitle)) || // entire text match
						(strNode.Equals(strTitle.Substring(0, strTitle.Length - 1))) || //match but with date removed from title
						(strNode.Substring(0, strNode.Length - 1).Equals(strTitle)) //match but with date removed from node
						) 
					{
						myNode = n;
						return myNode;
					}
				}
				else
				{
					strNode = n.Text.Trim();
					strTitle = title.Trim();

					if (
						(strNode.Equals(strTitle)) || // entire text match
						(strNode.Equals(strTitle.Substring(0, strTitle.Length - 1))) || //match but with date removed from title
						(strNode.Substring(0, strNode.Length - 1).Equals(strTitle)) //match but with date removed from node
						) 
					{
						myNode = n;
						return myNode;
					}
				}
			}
			return null;
		}

		private void DocuShareTree_SizeChanged(object sender, System.EventArgs e)
		{
			// Keeps the tree filling the control below the 24-pixel caption band.
			this.treeView1.Width=this.Width;
			this.treeView1.Height=this.Height-24;
		}
	}
}
