/*
 * Edits a line-based .blt table in a data grid, beside a tree of .blk files found under a "block"
 * folder next to the executable. Loading splits each "a,b:c?d" line into four columns, and saving
 * writes them back in the same shape, both in Shift_JIS. Selecting a tree node reads that block's
 * name and memo from fixed offsets in the file. The arrow buttons either copy the selected block's
 * relative path into the current row or select the node that the row's path names. The edited flag
 * is set by table events and cleared after load or save; it drives the title asterisk and the
 * confirmation before opening or running the batch file.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Data;
using System.Windows.Forms;

namespace bltedit
{
	public class frmBltEdit : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel panelBlkData;
		private System.Windows.Forms.TextBox txtBlkName;
		private System.Windows.Forms.TextBox txtBlkMemo;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.TreeView treeBlk;
		private System.Windows.Forms.Splitter splitter2;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem menuFile;
		private System.Windows.Forms.MenuItem menuOpen;
		private System.Windows.Forms.MenuItem menuSave;
		private System.Windows.Forms.DataGrid dataGridBlt;
		private System.Data.DataSet dataBlt;
		private System.Data.DataTable dataTableBlt;
		private System.Data.DataColumn dataColumn1;
		private System.Data.DataColumn dataColumn2;
		private System.Data.DataColumn dataColumn3;
		private System.Data.DataColumn dataColumn4;
		private System.Windows.Forms.DataGridTableStyle dataGridTableStyle;
		private System.Windows.Forms.DataGridTextBoxColumn DGm16;
		private System.Windows.Forms.DataGridTextBoxColumn DGetc;
		private System.Windows.Forms.DataGridTextBoxColumn DGblkPath;
		private System.Windows.Forms.DataGridTextBoxColumn DGexDSC;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.SaveFileDialog saveFileDialog;
		private System.Windows.Forms.Panel panelChangeBlk;
		private System.Windows.Forms.Button btnBlkSet;
		private System.Windows.Forms.Button btnBlkGet;
		private System.Windows.Forms.MenuItem menuRunBlite;
		/// <summary>
		/// Assigned in Form1_Load, not the constructor, and every reader and writer below uses it,
		/// so Load must run before any of them.
		/// </summary>
		private System.Text.Encoding sjis;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;
		
		public frmBltEdit()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
		}
		
		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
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
		
		#region Windows フォーム デザイナで生成されたコード 
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.panelBlkData = new System.Windows.Forms.Panel();
			this.txtBlkMemo = new System.Windows.Forms.TextBox();
			this.txtBlkName = new System.Windows.Forms.TextBox();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.treeBlk = new System.Windows.Forms.TreeView();
			this.splitter2 = new System.Windows.Forms.Splitter();
			this.panelChangeBlk = new System.Windows.Forms.Panel();
			this.btnBlkSet = new System.Windows.Forms.Button();
			this.btnBlkGet = new System.Windows.Forms.Button();
			this.dataGridBlt = new System.Windows.Forms.DataGrid();
			this.dataBlt = new System.Data.DataSet();
			this.dataTableBlt = new System.Data.DataTable();
			this.dataColumn1 = new System.Data.DataColumn();
			this.dataColumn2 = new System.Data.DataColumn();
			this.dataColumn3 = new System.Data.DataColumn();
			this.dataColumn4 = new System.Data.DataColumn();
			this.dataGridTableStyle = new System.Windows.Forms.DataGridTableStyle();
			this.DGm16 = new System.Windows.Forms.DataGridTextBoxColumn();
			this.DGetc = new System.Windows.Forms.DataGridTextBoxColumn();
			this.DGblkPath = new System.Windows.Forms.DataGridTextBoxColumn();
			this.DGexDSC = new System.Windows.Forms.DataGridTextBoxColumn();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menuFile = new System.Windows.Forms.MenuItem();
			this.menuOpen = new System.Windows.Forms.MenuItem();
			this.menuSave = new System.Windows.Forms.MenuItem();
			this.menuRunBlite = new System.Windows.Forms.MenuItem();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.panelBlkData.SuspendLayout();
			this.panelChangeBlk.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGridBlt)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataBlt)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataTableBlt)).BeginInit();
			this.SuspendLayout();
			// 
			// panelBlkData
			// 
			this.panelBlkData.Controls.Add(this.txtBlkMemo);
			this.panelBlkData.Controls.Add(this.txtBlkName);
			this.panelBlkData.Dock = System.Windows.Forms.DockStyle.Right;
			this.panelBlkData.Location = new System.Drawing.Point(496, 0);
			this.panelBlkData.Name = "panelBlkData";
			this.panelBlkData.Size = new System.Drawing.Size(176, 413);
			this.panelBlkData.TabIndex = 0;
			// 
			// txtBlkMemo
			// 
			this.txtBlkMemo.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.txtBlkMemo.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtBlkMemo.Location = new System.Drawing.Point(0, 19);
			this.txtBlkMemo.MaxLength = 0;
			this.txtBlkMemo.Multiline = true;
			this.txtBlkMemo.Name = "txtBlkMemo";
			this.txtBlkMemo.ReadOnly = true;
			this.txtBlkMemo.Size = new System.Drawing.Size(176, 394);
			this.txtBlkMemo.TabIndex = 1;
			this.txtBlkMemo.Text = "メモ";
			// 
			// txtBlkName
			// 
			this.txtBlkName.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.txtBlkName.Dock = System.Windows.Forms.DockStyle.Top;
			this.txtBlkName.Location = new System.Drawing.Point(0, 0);
			this.txtBlkName.Name = "txtBlkName";
			this.txtBlkName.ReadOnly = true;
			this.txtBlkName.Size = new System.Drawing.Size(176, 19);
			this.txtBlkName.TabIndex = 0;
			this.txtBlkName.Text = "ブロックの名前";
			// 
			// splitter1
			// 
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Right;
			this.splitter1.Location = new System.Drawing.Point(493, 0);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(3, 413);
			this.splitter1.TabIndex = 1;
			this.splitter1.TabStop = false;
			// 
			// treeBlk
			// 
			this.treeBlk.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeBlk.ImageIndex = -1;
			this.treeBlk.Location = new System.Drawing.Point(320, 0);
			this.treeBlk.Name = "treeBlk";
			this.treeBlk.SelectedImageIndex = -1;
			this.treeBlk.Size = new System.Drawing.Size(173, 413);
			this.treeBlk.TabIndex = 2;
			this.treeBlk.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeBlk_AfterSelect);
			// 
			// splitter2
			// 
			this.splitter2.Location = new System.Drawing.Point(280, 0);
			this.splitter2.Name = "splitter2";
			this.splitter2.Size = new System.Drawing.Size(3, 413);
			this.splitter2.TabIndex = 3;
			this.splitter2.TabStop = false;
			// 
			// panelChangeBlk
			// 
			this.panelChangeBlk.Controls.Add(this.btnBlkSet);
			this.panelChangeBlk.Controls.Add(this.btnBlkGet);
			this.panelChangeBlk.Dock = System.Windows.Forms.DockStyle.Left;
			this.panelChangeBlk.Location = new System.Drawing.Point(283, 0);
			this.panelChangeBlk.Name = "panelChangeBlk";
			this.panelChangeBlk.Size = new System.Drawing.Size(37, 413);
			this.panelChangeBlk.TabIndex = 2;
			// 
			// btnBlkSet
			// 
			this.btnBlkSet.Location = new System.Drawing.Point(0, 24);
			this.btnBlkSet.Name = "btnBlkSet";
			this.btnBlkSet.Size = new System.Drawing.Size(32, 23);
			this.btnBlkSet.TabIndex = 0;
			this.btnBlkSet.Text = "<<";
			this.btnBlkSet.Click += new System.EventHandler(this.btnBlkSet_Click);
			// 
			// btnBlkGet
			// 
			this.btnBlkGet.Location = new System.Drawing.Point(0, 64);
			this.btnBlkGet.Name = "btnBlkGet";
			this.btnBlkGet.Size = new System.Drawing.Size(32, 23);
			this.btnBlkGet.TabIndex = 0;
			this.btnBlkGet.Text = ">>";
			this.btnBlkGet.Click += new System.EventHandler(this.btnBlkGet_Click);
			// 
			// dataGridBlt
			// 
			this.dataGridBlt.DataMember = "BltTable";
			this.dataGridBlt.DataSource = this.dataBlt;
			this.dataGridBlt.Dock = System.Windows.Forms.DockStyle.Left;
			this.dataGridBlt.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.dataGridBlt.Location = new System.Drawing.Point(0, 0);
			this.dataGridBlt.Name = "dataGridBlt";
			this.dataGridBlt.Size = new System.Drawing.Size(280, 413);
			this.dataGridBlt.TabIndex = 0;
			this.dataGridBlt.TableStyles.AddRange(new System.Windows.Forms.DataGridTableStyle[] {
																									this.dataGridTableStyle});
			// 
			// dataBlt
			// 
			this.dataBlt.DataSetName = "NewDataSet";
			this.dataBlt.Locale = new System.Globalization.CultureInfo("ja-JP");
			this.dataBlt.Tables.AddRange(new System.Data.DataTable[] {
																		 this.dataTableBlt});
			// 
			// dataTableBlt
			// 
			this.dataTableBlt.Columns.AddRange(new System.Data.DataColumn[] {
																				this.dataColumn1,
																				this.dataColumn2,
																				this.dataColumn3,
																				this.dataColumn4});
			this.dataTableBlt.TableName = "BltTable";
			this.dataTableBlt.ColumnChanged += new System.Data.DataColumnChangeEventHandler(this.dataTableBlt_ColumnChanged);
			this.dataTableBlt.RowDeleted += new System.Data.DataRowChangeEventHandler(this.dataTableBlt_RowDeleted);
			// 
			// dataColumn1
			// 
			this.dataColumn1.Caption = "m16";
			this.dataColumn1.ColumnName = "map16";
			this.dataColumn1.DefaultValue = "FFF";
			// 
			// dataColumn2
			// 
			this.dataColumn2.Caption = "etc";
			this.dataColumn2.ColumnName = "etcField";
			this.dataColumn2.DefaultValue = "";
			// 
			// dataColumn3
			// 
			this.dataColumn3.Caption = ".blkファイル";
			this.dataColumn3.ColumnName = "BlkPath";
			this.dataColumn3.DefaultValue = ".blk";
			// 
			// dataColumn4
			// 
			this.dataColumn4.Caption = "extraDSC";
			this.dataColumn4.ColumnName = "extraDSC";
			this.dataColumn4.DefaultValue = "";
			// 
			// dataGridTableStyle
			// 
			this.dataGridTableStyle.DataGrid = this.dataGridBlt;
			this.dataGridTableStyle.GridColumnStyles.AddRange(new System.Windows.Forms.DataGridColumnStyle[] {
																												 this.DGm16,
																												 this.DGetc,
																												 this.DGblkPath,
																												 this.DGexDSC});
			this.dataGridTableStyle.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.dataGridTableStyle.MappingName = "BltTable";
			// 
			// DGm16
			// 
			this.DGm16.Format = "";
			this.DGm16.FormatInfo = null;
			this.DGm16.HeaderText = "m16";
			this.DGm16.MappingName = "map16";
			this.DGm16.Width = 75;
			// 
			// DGetc
			// 
			this.DGetc.Format = "";
			this.DGetc.FormatInfo = null;
			this.DGetc.HeaderText = "etc";
			this.DGetc.MappingName = "etcField";
			this.DGetc.Width = 75;
			// 
			// DGblkPath
			// 
			this.DGblkPath.Format = "";
			this.DGblkPath.FormatInfo = null;
			this.DGblkPath.HeaderText = "blkファイル";
			this.DGblkPath.MappingName = "BlkPath";
			this.DGblkPath.Width = 75;
			// 
			// DGexDSC
			// 
			this.DGexDSC.Format = "";
			this.DGexDSC.FormatInfo = null;
			this.DGexDSC.HeaderText = "extraDSC";
			this.DGexDSC.MappingName = "extraDSC";
			this.DGexDSC.Width = 75;
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this.menuFile});
			// 
			// menuFile
			// 
			this.menuFile.Index = 0;
			this.menuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuOpen,
																					 this.menuSave,
																					 this.menuRunBlite});
			this.menuFile.Text = "ファイル(&F)";
			// 
			// menuOpen
			// 
			this.menuOpen.Index = 0;
			this.menuOpen.Text = "開く(&O)";
			this.menuOpen.Click += new System.EventHandler(this.menuOpen_Click);
			// 
			// menuSave
			// 
			this.menuSave.Index = 1;
			this.menuSave.Text = "保存(&S)";
			this.menuSave.Click += new System.EventHandler(this.menuSave_Click);
			// 
			// menuRunBlite
			// 
			this.menuRunBlite.Index = 2;
			this.menuRunBlite.Shortcut = System.Windows.Forms.Shortcut.ShiftIns;
			this.menuRunBlite.Text = "bliteにぶち込む";
			this.menuRunBlite.Click += new System.EventHandler(this.menuRunBlite_Click);
			// 
			// openFileDialog
			// 
			this.openFileDialog.Filter = "smcファイル|*.smc|bltファイル|*.blt";
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.Filter = "smcファイル|*.smc|bltファイル|*.blt";
			// 
			// frmBltEdit
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(672, 413);
			this.Controls.Add(this.treeBlk);
			this.Controls.Add(this.panelChangeBlk);
			this.Controls.Add(this.splitter2);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.panelBlkData);
			this.Controls.Add(this.dataGridBlt);
			this.Menu = this.mainMenu;
			this.Name = "frmBltEdit";
			this.Text = "bltエディタ";
			this.Load += new System.EventHandler(this.Form1_Load);
			this.panelBlkData.ResumeLayout(false);
			this.panelChangeBlk.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.dataGridBlt)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataBlt)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataTableBlt)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
		
		/// <summary>
		/// アプリケーションのメイン エントリ ポイントです。
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new frmBltEdit());
		}
		
		private string chExt(string path,string ext)
		{
			return System.IO.Path.ChangeExtension(path,ext);
		}
		
		/// <summary>
		/// Reads up to a zero byte, which is consumed and not returned; hitting end of stream first
		/// throws.
		/// </summary>
		private string readStrTill(System.IO.FileStream fs,string s)
		{
			int a;
			System.IO.MemoryStream memS=new System.IO.MemoryStream();
			while((a=fs.ReadByte())!=0)
			{
				if(a==-1)throw new Exception("なんかエラーです。");
				memS.WriteByte((byte)a);
			}
			return sjis.GetString(memS.ToArray());
		}
		
		/// <summary>
		/// Reads a zero-terminated string and leaves the stream just past the terminator; a leading
		/// zero byte gives "" after one byte, and end of stream before a terminator throws.
		/// </summary>
		private string readStrZ(System.IO.FileStream fs)
		{
			int a;
			System.IO.MemoryStream memS=new System.IO.MemoryStream();
			while((a=fs.ReadByte())!=0)
			{
				if(a==-1)throw new Exception("なんかエラーです。");
				memS.WriteByte((byte)a);
			}
			return sjis.GetString(memS.ToArray());
		}
		
		/// <summary>
		/// Reads everything left to end of stream with no terminator check, so any zero bytes
		/// become part of the text.
		/// </summary>
		private string readStrA(System.IO.FileStream fs)
		{
			int a;
			System.IO.MemoryStream memS=new System.IO.MemoryStream();
			while((a=fs.ReadByte())!=-1)
			{
				memS.WriteByte((byte)a);
			}
			return sjis.GetString(memS.ToArray());
		}
		
		/// <summary>
		/// Skips 14 bytes and reads a string; if it is empty, skips 14 more bytes from the current
		/// position and discards one more string. For example, a zero byte at offset 14 leaves the
		/// position at 15, the seek moves to 29, and the name is the string after the discarded
		/// one.
		/// </summary>
		private string getBlkName(string path)
		{
			using(System.IO.FileStream fs=new System.IO.FileStream(path,System.IO.FileMode.Open,System.IO.FileAccess.Read))
			{
				fs.Seek(14,System.IO.SeekOrigin.Begin);
				if(readStrZ(fs)=="")
				{
					fs.Seek(14,System.IO.SeekOrigin.Current);
					readStrZ(fs);
				}
				return readStrZ(fs);
			}
		}
		
		/// <summary>
		/// Uses the same layout as getBlkName; after the name, one string is skipped and the
		/// remainder of the file becomes the memo.
		/// </summary>
		private void showBlkInfo(string path)
		{
			using(System.IO.FileStream fs=new System.IO.FileStream(path,System.IO.FileMode.Open,System.IO.FileAccess.Read))
			{
				fs.Seek(14,System.IO.SeekOrigin.Begin);
				if(readStrZ(fs)=="")
				{
					fs.Seek(14,System.IO.SeekOrigin.Current);
					readStrZ(fs);
				}
				txtBlkName.Text=readStrZ(fs);
				readStrZ(fs);
				txtBlkMemo.Text=readStrA(fs);
			}
		}
		
		/// <summary>
		/// A null node rebuilds the root from StartupPath\block\; otherwise the node's FullPath is
		/// appended. Folders are added first with a null Tag and filled recursively. Files get the
		/// name read from the file as Text and the file name as Tag; getBlkPath and _selectBlk use
		/// Tag to tell files from folders.
		/// </summary>
		private void treeDirInit(System.Windows.Forms.TreeNode node)
		{
			string path=System.Windows.Forms.Application.StartupPath+"\\block\\";
			System.Windows.Forms.TreeNodeCollection nodes;
			if(node==null)
			{
				//cleaning
				foreach(System.Windows.Forms.TreeNode n in treeBlk.Nodes)
				{n.Remove();}
				nodes=treeBlk.Nodes;
			}
			else
			{
				path+=node.FullPath;
				if(!System.IO.Directory.Exists(path))return;
				nodes=node.Nodes;
			}
			System.IO.DirectoryInfo di=new System.IO.DirectoryInfo(path);
			System.IO.DirectoryInfo[] dis=di.GetDirectories();
			System.Windows.Forms.TreeNode added;
			foreach(System.IO.DirectoryInfo dii in dis)
			{
				added=nodes.Add(dii.Name);
				added.Tag=null;
				//再帰
				treeDirInit(added);
			}
			System.IO.FileInfo[] fis=di.GetFiles("*.blk");
			System.Windows.Forms.TreeNode addedf;
			foreach(System.IO.FileInfo fii in fis)
			{
				addedf=nodes.Add(getBlkName(fii.FullName));
				addedf.Tag=fii.Name;
			}
		}
		
		/// <summary>
		/// Rows are cleared first, so a missing file leaves an empty table. Lines without a colon
		/// are skipped. The first colon, comma and '?' split each line, so "12,x:d\a.blk?y" gives
		/// "12", "x", "d\a.blk" and "y".
		/// </summary>
		private void openfile(string path)
		{
			dataTableBlt.Rows.Clear();
			if(!System.IO.File.Exists(path))return;
			using(StreamReader fs=new StreamReader(path,sjis))
			{
				string s;
				while((s=fs.ReadLine())!=null)
				{
					int a=s.IndexOf(":");
					if(a!=-1)
					{
						DataRow row=dataTableBlt.NewRow();
						string head=s.Substring(0,a);
						string tail=s.Substring(a+1);
						int h=head.IndexOf(",");
						if(h==-1)
						{
							row[0]=head;
							row[1]="";
						}
						else
						{
							row[0]=head.Substring(0,h);
							row[1]=head.Substring(h+1);
						}
						int t=tail.IndexOf("?");
						if(t==-1)
						{
							row[2]=tail;
							row[3]="";
						}
						else
						{
							row[2]=tail.Substring(0,t);
							row[3]=tail.Substring(t+1);
						}
						dataTableBlt.Rows.Add(row);
					}
				}
			}
		}
		
		/// <summary>
		/// Returns null for no node or a folder node. The path uses the parent's FullPath plus the
		/// file name from Tag, not the displayed name: "a.blk" under folder "d" gives "d\a.blk",
		/// and full adds StartupPath\block\ in front.
		/// </summary>
		private string getBlkPath(System.Windows.Forms.TreeNode node,bool full)
		{
			if(node==null)return null;
			string file=(string)node.Tag;
			if(file==null)return null;
			if(node.Parent==null)
			{
				if(full)
					return System.Windows.Forms.Application.StartupPath+"\\block\\"+file;
				else return file;
			}
			if(full)
				return System.Windows.Forms.Application.StartupPath+"\\block\\"+node.Parent.FullPath+"\\"+file;
			else return node.Parent.FullPath+"\\"+file;
		}
		
		private void treeBlk_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			string path=getBlkPath(e.Node,true);
			if(path==null)return;
			showBlkInfo(path);
		}
		
		/// <summary>
		/// The setter also switches the window title, so assign through edited rather than _edited.
		/// </summary>
		private bool _edited;
		private bool edited
		{
			set{
				if(value)Text="bltエディタ *";
				else Text="bltエディタ";
				_edited=value;
			}
			get{return _edited;}
		}
		
		private void Form1_Load(object sender, System.EventArgs e)
		{
			sjis=Encoding.GetEncoding("Shift_JIS");
			treeDirInit(null);
			// Element 0 is the program itself, so cmds[1] is the first argument; it is renamed to
			// .smc for the dialogs and to .blt for loading.
			string[] cmds=System.Environment.GetCommandLineArgs();
			if(cmds.Length>1)
			{
				string path=chExt(cmds[1],"smc");
				openFileDialog.FileName=path;
				saveFileDialog.FileName=path;
				openfile(chExt(path,"blt"));
			}
			edited=false;
		}

		private void menuOpen_Click(object sender, System.EventArgs e)
		{
			// Asks only when there are unsaved edits; Cancel keeps the current table.
			if(edited&&MessageBox.Show(this,"編集されてるけどほんとにいいの？？？","bltedit",MessageBoxButtons.OKCancel)==DialogResult.Cancel)
				return;
			if(openFileDialog.ShowDialog(this)==DialogResult.OK)
			{
				saveFileDialog.FileName=openFileDialog.FileName;
				// Keeps both dialogs pointing at the same file so Save and the blite command
				// default to what was opened.
				saveFileDialog.FilterIndex=openFileDialog.FilterIndex;
				openfile(chExt(openFileDialog.FileName,"blt"));
				edited=false;
			}
		}

		private void menuSave_Click(object sender, System.EventArgs e)
		{
			if(saveFileDialog.ShowDialog(this)!=DialogResult.OK)
				return;
			openFileDialog.FileName=saveFileDialog.FileName;
			openFileDialog.FilterIndex=saveFileDialog.FilterIndex;
			// Whatever file is chosen, the data goes to the .blt with the same base name.
			string path=chExt(openFileDialog.FileName,"blt");
			using(StreamWriter fs=new StreamWriter(path,false,sjis))
			{
				foreach(DataRow row in dataTableBlt.Rows)
				{
					fs.Write(row[0]);
					// Empty columns 1 and 3 are left out along with their separators, so openfile
					// reads them back as "".
					if(row[1].ToString()!="")
					{
						fs.Write(",");
						fs.Write(row[1]);
					}
					fs.Write(":");
					fs.Write(row[2]);
					if(row[3].ToString()!="")
					{
						fs.Write("?");
						fs.Write(row[3]);
					}
					fs.WriteLine();
				}
			}
			edited=false;
		}

		private void btnBlkSet_Click(object sender, System.EventArgs e)
		{
			// CurrentRowIndex is -1 when no row is current; column 2 is BlkPath, and the relative
			// form written here is what _selectBlk parses.
			int ri=dataGridBlt.CurrentRowIndex;
			if(ri==-1)return;
			string path=getBlkPath(treeBlk.SelectedNode,false);
			if(path!=null)dataGridBlt[ri,2]=path;
		}
		
		/// <summary>
		/// Each segment before a backslash is matched against folder Text, and the last segment
		/// against the file name in Tag. For "d\a.blk", the code finds the node with Text "d", then
		/// its child with Tag "a.blk". If nothing matches, the selection is left unchanged.
		/// </summary>
		private void _selectBlk(string path,System.Windows.Forms.TreeNodeCollection nodes)
		{
			int a=path.IndexOf("\\");
			string jstname;
			if(a==-1)
			{
				//ディレクトリ要素なし
				jstname=path;
				foreach(System.Windows.Forms.TreeNode node in nodes)
				{
					if((string)node.Tag==jstname)
					{
						treeBlk.SelectedNode=node;
						return;
					}
				}
			}
			else
			{
				//1つ以上のディレクトリをまたいでいる
				jstname=path.Substring(0,a);
				foreach(System.Windows.Forms.TreeNode node in nodes)
				{
					if(node.Text==jstname)
					{
						_selectBlk(path.Substring(a+1),node.Nodes);
						return;
					}
				}
			}
		}
		
		private void selectBlk(string path)
		{
			_selectBlk(path,treeBlk.Nodes);
		}

		private void btnBlkGet_Click(object sender, System.EventArgs e)
		{
			int ri=dataGridBlt.CurrentRowIndex;
			if(ri==-1)return;
			string path=(string)dataGridBlt[ri,2];
			selectBlk(path);
		}

		private void menuRunBlite_Click(object sender, System.EventArgs e)
		{
			// Empty until a file has been opened, saved or passed on the command line.
			string path=openFileDialog.FileName;
			if(path=="")
				return;
			if(edited&&MessageBox.Show(this,"編集されてるけどほんとにいいの？？？","bltedit",MessageBoxButtons.OKCancel)==DialogResult.Cancel)
				return;
			path=chExt(path,"smc");
			// The .smc path is quoted so that a path containing spaces reaches blite.bat as one
			// argument.
			System.Diagnostics.Process.Start(System.Windows.Forms.Application.StartupPath+"\\blite.bat","\""+path+"\"");
		}

		/// <summary>
		/// Any cell change or row deletion marks the table as edited.
		/// </summary>
		private void dataTableBlt_ColumnChanged(object sender, System.Data.DataColumnChangeEventArgs e)
		{
			edited=true;
		}

		private void dataTableBlt_RowDeleted(object sender, System.Data.DataRowChangeEventArgs e)
		{
			edited=true;
		}
	}
}
