/*
 * Gathers version information for installed components from several sources and shows it in a
 * read-only grid, with an option to export it as an .xls workbook. The first time the window is
 * activated, Form1_threadThatFillsTable starts on a thread-pool thread through the delegate's
 * BeginInvoke. It reads registry values, software found through COM network-info objects, tools,
 * the files in the DLL folder, an assembly attribute, and a recursive walk of the install folder.
 * Each scanner passes rows to one of three add methods, which move themselves onto the UI thread
 * before touching the two DataTables. dataTableVersions holds the simple view and
 * dataTableDetailed the full view. The View menu item switches the grid between them, and the
 * export reads the same check state, so it writes whichever table the grid shows.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;
using System.Data.OleDb;
using System.Xml;
using System.Xml.XPath;

namespace BrowseSmartSystemComponentVersions
{
	public partial class Form1 : Form
	{
		#region Private Constants
		/// <summary>
		/// Opened read-only under HKLM by checkRegistryForVersions; each value name becomes a
		/// component name and each value becomes its version.
		/// </summary>
		private const string registryKeyName = @"SOFTWARE\Intermec\SmartSystem\Versions";
		// Registry key for server path to be used for help.
		private const string REGISTRY_KEY_SERVER = @"SOFTWARE\Intermec\SmartSystem\Server";
		/// <summary>
		/// Version text written whenever a source gives no version, so empty versions never reach
		/// the grid.
		/// </summary>
		private const string VERSION_UNAVAILABLE = "No version available";
		/// <summary>
		/// Appended straight to the stored install path with no separator, so that path is expected
		/// to end in a backslash.
		/// </summary>
		private const string STR_DLLS_FOLDER_NAME = "SS_Dlls";
		#endregion

		#region Private Vars
		/// <summary>
		/// Set on the UI thread before the fill starts, so later Activated events (every refocus of
		/// the window) do not start a second fill.
		/// </summary>
		private bool hasBeenActivated = false;
		// Root path for help files.
		private string pathServer = null;
		#endregion

		#region Designer Vars
		private System.Windows.Forms.Panel panelData;
		// Handles the thread that checks versions and fills in the table.
		private event HandlerFillTable threadThatFillsTable;
		/// <summary>
		/// Signature of the background fill; calling BeginInvoke on the event's delegate runs it on
		/// a thread-pool thread.
		/// </summary>
		private delegate void HandlerFillTable();
		private DataTable dataTableVersions;
		private DataColumn dataColumnName;
		private DataColumn dataColumnSubsystem;
		private DataColumn dataColumnVersion;
		private DataColumn dataColumnBuildDate;
		private DataSet dataSetVersions;
		private DataGridView dataGridView1;
		private DataGridViewTextBoxColumn nameDataGridViewTextBoxColumn;
		private DataGridViewTextBoxColumn versionDataGridViewTextBoxColumn;
		private DataGridViewTextBoxColumn subsystemDataGridViewTextBoxColumn;
		private DataGridViewTextBoxColumn buildDateDataGridViewTextBoxColumn;
		/// <summary>
		/// Same four columns as dataTableVersions, created by Clone in the constructor; the grid
		/// shows it when DataMember is "TableDetailed".
		/// </summary>
		private DataTable dataTableDetailed;
		// Handles updating the list when a new component is loaded.
		private event HandlerTableUpdates delegateThatAddsEntryToTable;
		// Handles updating the list when a new component is loaded.
		private event HandlerTableUpdates delegateThatAddsOnlyToDetailedTable;
		// Handles updating the list when a new component is loaded.
		private event HandlerTableUpdates delegateThatAddsToSimpleTable;
		/// <summary>
		/// Shared by the three add methods, so each can post itself back to the UI thread through
		/// its matching event field.
		/// </summary>
		private delegate void HandlerTableUpdates(String name, String subsystem, String version, String buildDate);
		private System.Windows.Forms.MenuStrip menuStripMain;
		private ToolStripMenuItem fileToolStripMenuItem;
		private ToolStripMenuItem exportToXLSFileToolStripMenuItem;
		private ToolStripMenuItem exitToolStripMenuItem;
		private ToolStripMenuItem viewToolStripMenuItem;
		private ToolStripMenuItem allToolStripMenuItem;
		private ToolStripMenuItem helpDropDownToolStripMenuItem;
		private ToolStripMenuItem helpToolStripMenuItem;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		#endregion Designer Vars

		#region Public Vars
		/// <summary>
		/// Created with the form and configured in the constructor; each export reuses it.
		/// </summary>
		private SaveFileDialog saveFileDialog1 = new SaveFileDialog();
		#endregion

		#region class constructor(s)
		/// <summary>
		/// Initializes new instance(s) of the object..
		/// </summary>
		public Form1()
		{
			// Must run first, because dataTableVersions and dataSetVersions are created here and
			// the Clone below needs them.
			InitializeComponent();

			saveFileDialog1.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			saveFileDialog1.Filter = "Excel Spreadsheet files (*.xls)|*.xls|All Files (*.*)|*.*";
			saveFileDialog1.FilterIndex = 1;
			saveFileDialog1.RestoreDirectory = true;
			saveFileDialog1.SupportMultiDottedExtensions = true;
			saveFileDialog1.AddExtension = true;

			// Clone copies only the schema, not the rows; the name "TableDetailed" is the
			// DataMember string that allToolStripMenuItem_Click switches to.
			dataTableDetailed = dataTableVersions.Clone();
			dataTableDetailed.TableName = "TableDetailed";
			this.dataSetVersions.Tables.Add(dataTableDetailed);

			// Each event field holds exactly one handler, the method that later passes that same
			// field to BeginInvoke, so the posted call re-enters the same method on the UI thread.
			threadThatFillsTable += new HandlerFillTable(Form1_threadThatFillsTable);
			delegateThatAddsEntryToTable += new HandlerTableUpdates(addEntryToTable);
			delegateThatAddsOnlyToDetailedTable += new HandlerTableUpdates(addEntryOnlyToDetailedTable);
			delegateThatAddsToSimpleTable += new HandlerTableUpdates(addEntryToSimpleTable);
		}
		#endregion

		#region Generated class destructor
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Designer Generated Code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
			this.dataSetVersions = new System.Data.DataSet();
			this.dataTableVersions = new System.Data.DataTable();
			this.dataColumnName = new System.Data.DataColumn();
			this.dataColumnSubsystem = new System.Data.DataColumn();
			this.dataColumnVersion = new System.Data.DataColumn();
			this.dataColumnBuildDate = new System.Data.DataColumn();
			this.panelData = new System.Windows.Forms.Panel();
			this.dataGridView1 = new System.Windows.Forms.DataGridView();
			this.nameDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.versionDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.subsystemDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.buildDateDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.menuStripMain = new System.Windows.Forms.MenuStrip();
			this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exportToXLSFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.allToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpDropDownToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			((System.ComponentModel.ISupportInitialize)(this.dataSetVersions)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataTableVersions)).BeginInit();
			this.panelData.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
			this.menuStripMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// dataSetVersions
			// 
			this.dataSetVersions.DataSetName = "NewDataSet";
			this.dataSetVersions.Tables.AddRange(new System.Data.DataTable[] {
            this.dataTableVersions});
			// 
			// dataTableVersions
			// 
			this.dataTableVersions.Columns.AddRange(new System.Data.DataColumn[] {
            this.dataColumnName,
            this.dataColumnSubsystem,
            this.dataColumnVersion,
            this.dataColumnBuildDate});
			this.dataTableVersions.TableName = "TableVersions";
			// 
			// dataColumnName
			// 
			this.dataColumnName.Caption = "Name";
			this.dataColumnName.ColumnName = "Name";
			// 
			// dataColumnSubsystem
			// 
			this.dataColumnSubsystem.Caption = "Subsystem";
			this.dataColumnSubsystem.ColumnName = "Subsystem";
			// 
			// dataColumnVersion
			// 
			this.dataColumnVersion.Caption = "Version";
			this.dataColumnVersion.ColumnName = "Version";
			// 
			// dataColumnBuildDate
			// 
			this.dataColumnBuildDate.Caption = "Build Date";
			this.dataColumnBuildDate.ColumnName = "BuildDate";
			// 
			// panelData
			// 
			this.panelData.AutoScroll = true;
			this.panelData.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panelData.Controls.Add(this.dataGridView1);
			this.panelData.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelData.Location = new System.Drawing.Point(0, 24);
			this.panelData.Name = "panelData";
			this.panelData.Size = new System.Drawing.Size(572, 214);
			this.panelData.TabIndex = 5;
			// 
			// dataGridView1
			// 
			this.dataGridView1.AllowUserToAddRows = false;
			this.dataGridView1.AllowUserToDeleteRows = false;
			this.dataGridView1.AllowUserToOrderColumns = true;
			this.dataGridView1.AllowUserToResizeRows = false;
			this.dataGridView1.AutoGenerateColumns = false;
			this.dataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.nameDataGridViewTextBoxColumn,
            this.versionDataGridViewTextBoxColumn,
            this.subsystemDataGridViewTextBoxColumn,
            this.buildDateDataGridViewTextBoxColumn});
			this.dataGridView1.DataMember = "TableVersions";
			this.dataGridView1.DataSource = this.dataSetVersions;
			this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dataGridView1.Location = new System.Drawing.Point(0, 0);
			this.dataGridView1.MultiSelect = false;
			this.dataGridView1.Name = "dataGridView1";
			this.dataGridView1.ReadOnly = true;
			this.dataGridView1.RowHeadersVisible = false;
			this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.dataGridView1.Size = new System.Drawing.Size(568, 210);
			this.dataGridView1.TabIndex = 0;
			// 
			// nameDataGridViewTextBoxColumn
			// 
			this.nameDataGridViewTextBoxColumn.DataPropertyName = "Name";
			this.nameDataGridViewTextBoxColumn.FillWeight = 30F;
			this.nameDataGridViewTextBoxColumn.HeaderText = "Name";
			this.nameDataGridViewTextBoxColumn.Name = "nameDataGridViewTextBoxColumn";
			this.nameDataGridViewTextBoxColumn.ReadOnly = true;
			// 
			// versionDataGridViewTextBoxColumn
			// 
			this.versionDataGridViewTextBoxColumn.DataPropertyName = "Version";
			this.versionDataGridViewTextBoxColumn.FillWeight = 20F;
			this.versionDataGridViewTextBoxColumn.HeaderText = "Version";
			this.versionDataGridViewTextBoxColumn.Name = "versionDataGridViewTextBoxColumn";
			this.versionDataGridViewTextBoxColumn.ReadOnly = true;
			// 
			// subsystemDataGridViewTextBoxColumn
			// 
			this.subsystemDataGridViewTextBoxColumn.DataPropertyName = "Subsystem";
			this.subsystemDataGridViewTextBoxColumn.FillWeight = 30F;
			this.subsystemDataGridViewTextBoxColumn.HeaderText = "Subsystem or Folder";
			this.subsystemDataGridViewTextBoxColumn.Name = "subsystemDataGridViewTextBoxColumn";
			this.subsystemDataGridViewTextBoxColumn.ReadOnly = true;
			// 
			// buildDateDataGridViewTextBoxColumn
			// 
			this.buildDateDataGridViewTextBoxColumn.DataPropertyName = "BuildDate";
			this.buildDateDataGridViewTextBoxColumn.FillWeight = 20F;
			this.buildDateDataGridViewTextBoxColumn.HeaderText = "Build Date";
			this.buildDateDataGridViewTextBoxColumn.Name = "buildDateDataGridViewTextBoxColumn";
			this.buildDateDataGridViewTextBoxColumn.ReadOnly = true;
			// 
			// menuStripMain
			// 
			this.menuStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.viewToolStripMenuItem,
            this.helpDropDownToolStripMenuItem});
			this.menuStripMain.Location = new System.Drawing.Point(0, 0);
			this.menuStripMain.Name = "menuStripMain";
			this.menuStripMain.Size = new System.Drawing.Size(572, 24);
			this.menuStripMain.TabIndex = 6;
			this.menuStripMain.Text = "menuStrip1";
			// 
			// fileToolStripMenuItem
			// 
			this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exportToXLSFileToolStripMenuItem,
            this.exitToolStripMenuItem});
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			this.fileToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
			this.fileToolStripMenuItem.Text = "File";
			// 
			// exportToXLSFileToolStripMenuItem
			// 
			this.exportToXLSFileToolStripMenuItem.Name = "exportToXLSFileToolStripMenuItem";
			this.exportToXLSFileToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
			this.exportToXLSFileToolStripMenuItem.Text = "Export to .XLS file";
			this.exportToXLSFileToolStripMenuItem.Click += new System.EventHandler(this.exportToXLSFileToolStripMenuItem_Click);
			// 
			// exitToolStripMenuItem
			// 
			this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
			this.exitToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
			this.exitToolStripMenuItem.Text = "Exit";
			this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
			// 
			// viewToolStripMenuItem
			// 
			this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.allToolStripMenuItem});
			this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
			this.viewToolStripMenuItem.Size = new System.Drawing.Size(41, 20);
			this.viewToolStripMenuItem.Text = "View";
			// 
			// allToolStripMenuItem
			// 
			this.allToolStripMenuItem.CheckOnClick = true;
			this.allToolStripMenuItem.Name = "allToolStripMenuItem";
			this.allToolStripMenuItem.Size = new System.Drawing.Size(252, 22);
			this.allToolStripMenuItem.Text = "All SmartSystems .exe and .dll files";
			this.allToolStripMenuItem.Click += new System.EventHandler(this.allToolStripMenuItem_Click);
			// 
			// helpDropDownToolStripMenuItem
			// 
			this.helpDropDownToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.helpToolStripMenuItem});
			this.helpDropDownToolStripMenuItem.Name = "helpDropDownToolStripMenuItem";
			this.helpDropDownToolStripMenuItem.Size = new System.Drawing.Size(40, 20);
			this.helpDropDownToolStripMenuItem.Text = "Help";
			// 
			// helpToolStripMenuItem
			// 
			this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
			this.helpToolStripMenuItem.Size = new System.Drawing.Size(106, 22);
			this.helpToolStripMenuItem.Text = "Help";
			this.helpToolStripMenuItem.Click += new System.EventHandler(this.helpToolStripMenuItem_Click);
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(572, 238);
			this.Controls.Add(this.panelData);
			this.Controls.Add(this.menuStripMain);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip = this.menuStripMain;
			this.MinimumSize = new System.Drawing.Size(580, 272);
			this.Name = "Form1";
			this.Text = "SmartSystems Component Version Browser";
			this.Load += new System.EventHandler(this.Form1_Load);
			this.Activated += new System.EventHandler(this.Form1_Activated);
			((System.ComponentModel.ISupportInitialize)(this.dataSetVersions)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataTableVersions)).EndInit();
			this.panelData.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
			this.menuStripMain.ResumeLayout(false);
			this.menuStripMain.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion Designer Generated Code

		#region Main
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			// Standard startup: visual styles on, GDI+ text rendering off by default, then the
			// message loop runs until the form goes away.
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new Form1());
		}
		#endregion

		#region Class Implementation
		#region exportToXls
		/// <summary>
		/// Writes the shown table as a worksheet named Components in a new .xls file through the
		/// Jet OLE DB provider, one text cell per column and one row per DataRow; nothing happens
		/// if the dialog is cancelled.
		/// </summary>
		private void exportToXls()
		{
			if (saveFileDialog1.ShowDialog() == DialogResult.OK)
			{
				// Extension handling, for example: "list." becomes "list.xls", "list" becomes
				// "list.xls", and "LIST.XLS" stays as it is because the check ignores case.
				string xlsFileName = saveFileDialog1.FileName;

				// Check file name.
				if (xlsFileName.EndsWith("."))
				{
					xlsFileName += "xls";
				}
				else if(!xlsFileName.EndsWith(".xls", StringComparison.OrdinalIgnoreCase))
				{
					xlsFileName += ".xls";
				}

				// Check if file exists and then delete it.
				if(File.Exists(xlsFileName))
				{
					try
					{
						// An old file is removed so CREATE TABLE starts from an empty workbook; if
						// the delete fails it is ignored, and any resulting failure appears later
						// as the error box.
						File.Delete(xlsFileName);
					}
					catch(Exception)
					{
					}
				}

				// We need to create a connection to the file(basically write the connection string without touching the file system directly).
				// Also notice we create it before of the file is actually created, because of some file locking issues.
				OleDbConnection myConn = null;
				OleDbCommand myCommand = null;
				try
				{
					myConn = new OleDbConnection();
					// Hdr=Yes makes the first worksheet row hold the column names from CREATE
					// TABLE, and ReadOnly=0 opens the connection for writing.
					myConn.ConnectionString = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + xlsFileName + 
						";Extended Properties='Excel 8.0;Hdr=Yes;ReadOnly=0;'";

					myConn.Open();
					
					// Create a command to interact with the database.
					myCommand = myConn.CreateCommand();
					
					// Create a table(with in our file).
					myCommand.CommandText = "create table [Components] (name text, subsystem text, version text, builddate text)";
					// Creates the Components sheet with four text columns, in the same order the
					// insert below uses.
					myCommand.ExecuteNonQuery();
					
					// allToolStripMenuItem uses CheckOnClick, so its Checked state flips on the
					// same click that switches the grid's DataMember, and the export writes the
					// table being shown.
					DataTable tableToUse = dataTableVersions;

					if(allToolStripMenuItem.Checked)
					{
						tableToUse = dataTableDetailed;
					}

					// Fill the newly created table with information from our data table.
					foreach(DataRow rowData in tableToUse.Rows)
					{
						// OLE DB binds "?" placeholders by position, not by name, so the
						// AddWithValue calls must stay in column order; Parameters is cleared on
						// each row so values do not pile up.
						myCommand.CommandText = "insert into [Components] (name, subsystem, version, builddate) values(?, ?, ?, ?)";
						myCommand.Parameters.Clear();
						// Convert.ToString turns a DBNull cell into an empty string, so a missing
						// value is written as an empty text cell.
						myCommand.Parameters.AddWithValue("@name", Convert.ToString(rowData["Name"]));
						myCommand.Parameters.AddWithValue("@subsystem", Convert.ToString(rowData["Subsystem"]));
						myCommand.Parameters.AddWithValue("@version", Convert.ToString(rowData["Version"]));
						myCommand.Parameters.AddWithValue("@builddate", Convert.ToString(rowData["BuildDate"]));
						myCommand.ExecuteNonQuery();
					}
					myCommand.Dispose();
					myConn.Close();
				}
				catch(Exception ex)
				{
					// The message includes the whole exception text (type, message and stack), and
					// its title is the exception type name.
					MessageBox.Show(this, "An error occurred while creating the file: \r\n" + ex, ex.GetType().ToString(),
						MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				finally
				{
					// Also reached when a statement throws, so the file is not left locked.
					if(myCommand != null)
					{
						myCommand.Dispose();
					}
					if(myConn != null)
					{
						myConn.Dispose();
					}
				}
			}
		}
		#endregion

		#region Threaded methods
		#region addEntryToTable(String name, String subsystem, String version)
		/// <summary>
		/// Add an entry to both the simple and the detailed table.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="subsystem">The subsystem.</param>
		/// <param name="version">The version.</param>
		/// <param name="buildDate">The build date.</param>
		private void addEntryToTable(String name, String subsystem, String version, String buildDate)
		{
			// Handle threading if necessary.
			if (this.InvokeRequired)
			{
				// Must call from UI thread.
				this.BeginInvoke(delegateThatAddsEntryToTable, new object[] { name, subsystem, version, buildDate });
			}
			else
			{
				// Add an entry to the table.
				DataRow dataRow = dataTableVersions.NewRow();
				// Reached only on the UI thread; a worker-thread call returns at once after
				// BeginInvoke, and the posted calls then add rows in the order they were posted.
				dataRow["Name"] = name;
				dataRow["Subsystem"] = subsystem;
				dataRow["Version"] = version;
				dataRow["BuildDate"] = buildDate;
				dataTableVersions.Rows.Add(dataRow);

				// Also add to the detailed table.
				DataRow detailedDataRow = dataTableDetailed.NewRow();
				// A DataRow belongs to exactly one table, so the detailed table gets its own row
				// with the same four values.
				detailedDataRow["Name"] = name;
				detailedDataRow["Subsystem"] = subsystem;
				detailedDataRow["Version"] = version;
				detailedDataRow["BuildDate"] = buildDate;
				dataTableDetailed.Rows.Add(detailedDataRow);
			}
		}
		#endregion addEntryToTable

		#region addEntryOnlyToDetailedTable(String name, String subsystem, String version)
		/// <summary>
		/// Add an entry to the detailed table.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="subsystem">The subsystem.</param>
		/// <param name="version">The version.</param>
		/// <param name="buildDate">The build date.</param>
		private void addEntryOnlyToDetailedTable(String name, String subsystem, String version, String buildDate)
		{
			// Handle threading if necessary.
			if (this.InvokeRequired)
			{
				// Must call from UI thread.
				this.BeginInvoke(delegateThatAddsOnlyToDetailedTable, new object[] { name, subsystem, version, buildDate });
			}
			else
			{
				// Add an entry to the detailed table.
				DataRow dataRow = dataTableDetailed.NewRow();
				// Rows added only here show up in the "All" view and its export, but not in the
				// simple view.
				dataRow["Name"] = name;
				dataRow["Subsystem"] = subsystem;
				dataRow["Version"] = version;
				dataRow["BuildDate"] = buildDate;
				dataTableDetailed.Rows.Add(dataRow);
			}
		}
		#endregion addEntryOnlyToDetailedTable

		#region addEntryToSimpleTable(String name, String subsystem, String version)
		/// <summary>
		/// Add an entry to the simple table.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="subsystem">The subsystem.</param>
		/// <param name="version">The version.</param>
		/// <param name="buildDate">The build date.</param>
		private void addEntryToSimpleTable(String name, String subsystem, String version, String buildDate)
		{
			// Handle threading if necessary.
			if (this.InvokeRequired)
			{
				// Must call from UI thread.
				this.BeginInvoke(delegateThatAddsToSimpleTable, new object[] { name, subsystem, version, buildDate });
			}
			else
			{
				// Add an entry to the table.
				DataRow dataRow = dataTableVersions.NewRow();
				// Rows added only here, such as the DLL-folder files, appear in the simple view
				// but not in the detailed one.
				dataRow["Name"] = name;
				dataRow["Subsystem"] = subsystem;
				dataRow["Version"] = version;
				dataRow["BuildDate"] = buildDate;
				dataTableVersions.Rows.Add(dataRow);
			}
		}
		#endregion
		#endregion Threaded methods

		#region Check Versions

		#region checkDiscoveredComponentsForVersions()
		/// <summary>
		/// Check the Component object discovered via device discovery for versions.
		/// </summary>
		private void checkDiscoveredComponentsForVersions()
		{
			// GetTypeFromProgID with false returns null for an unregistered ProgID, and
			// CreateInstance(null) then throws; the outer catch turns that into no rows from this
			// source.
			try
			{
				Type typeOfNetworkInfoServer = Type.GetTypeFromProgID("IntermecNetworkInfoServer.NetworkDevice", false);
				Object objectNetworkInfoServer = Activator.CreateInstance(typeOfNetworkInfoServer);
				// The "as" casts give null when the COM object lacks the interface; the check
				// below skips the whole scan in that case.
				IntermecNetworkInfoServer.INetworkDevice5 netInfo = objectNetworkInfoServer as IntermecNetworkInfoServer.INetworkDevice5;
				typeOfNetworkInfoServer = Type.GetTypeFromProgID("IntermecNetworkInfoServer.Lan", false);
				objectNetworkInfoServer = Activator.CreateInstance(typeOfNetworkInfoServer);
				IntermecNetworkInfoServer.ILan lan = objectNetworkInfoServer as IntermecNetworkInfoServer.ILan;
				typeOfNetworkInfoServer = Type.GetTypeFromProgID("IntermecNetworkInfoServer.LanEnumeration", false);
				objectNetworkInfoServer = Activator.CreateInstance(typeOfNetworkInfoServer);
				IntermecNetworkInfoServer.ILanList lanList = objectNetworkInfoServer as IntermecNetworkInfoServer.ILanList;

				if ((netInfo != null) && (lan != null) && (lanList != null))
				{
					List<String> componentList = new List<string>();

					int[] lanIDArray = lanList.LanList;
					foreach (int lanID in lanIDArray)
					{
						String[] deviceList = lan.GetDeviceList(lanID);
						if (deviceList != null)
						{
							foreach (String uid in deviceList)
							{
								// A device listed on more than one LAN is queried only once.
								if (!componentList.Contains(uid))
								{
									componentList.Add(uid);
								}
							}
						}
					}

					foreach (String queueName in componentList)
					{
						String uidType = netInfo.GetUidTypeByQueueName(queueName);
						// Only entries whose type is exactly "Software" become rows; all other
						// kinds are skipped.
						if (uidType == "Software")
						{
							String assetMessageString = netInfo.GetAssetMessageByQueueName(queueName);

							String name = netInfo.GetNameByQueueName(queueName);
							String localModelUid = netInfo.GetUidModelByQueueName(queueName);

							XmlDocument xmlDoc = new XmlDocument();
							// With no resolver, LoadXml does not fetch external DTDs or entities
							// named in the message. Malformed XML throws to the outer catch, which
							// ends the scan for all remaining devices.
							xmlDoc.XmlResolver = null;
							xmlDoc.LoadXml(assetMessageString);

							String version = VERSION_UNAVAILABLE;
							String buildDate = "N/A";
							String subsystem = "(unknown)";

							// Check for subsystem tag.
							try
							{
								// The model UID is pasted into the XPath literal, so a UID that
								// contains an apostrophe makes the expression invalid; the
								// XPathException below then leaves the default values, and the row
								// is still added.
								XmlNode nodeSubsystems = xmlDoc.SelectSingleNode("/descendant::Group[@Name='Subsystems' and @Instance='" + localModelUid + "']");
								if (nodeSubsystems != null)
								{
									// The predicate has already matched Instance to the model UID,
									// so the subsystem column shows that UID.
									subsystem = nodeSubsystems.Attributes["Instance"].InnerText;
									// The group's whole text is used as the version at first and
									// is replaced when a nested Version item exists; BuildDate
									// keeps "N/A" when there is no such item.
									version = nodeSubsystems.InnerText;

									XmlNode nodeItem = nodeSubsystems.SelectSingleNode("descendant::Group[@Name='Item' and @Instance='Version']");
									if (nodeItem != null)
									{
										version = nodeItem.InnerText;
									}
									nodeItem = nodeSubsystems.SelectSingleNode("descendant::Group[@Name='Item' and @Instance='BuildDate']");
									if (nodeItem != null)
									{
										buildDate = nodeItem.InnerText;
									}

								}
							}
							catch (XPathException)
							{
								// Ignore an error, just means there wasn't a subsystem category.
							}

							// Add entry to be displayed.
							addEntryToTable(name, subsystem, version, buildDate);
						}
					}

					// Tidy-up.
					((IDisposable)netInfo).Dispose();
					((IDisposable)lan).Dispose();
					((IDisposable)lanList).Dispose();
				}
			}
			catch (Exception)
			{
			}
		}
		#endregion

		#region checkRegistryForVersions()
		/// <summary>
		/// Check the registry for versions.
		/// </summary>
		private void checkRegistryForVersions()
		{
			try
			{
				// OpenSubKey returns null when the key is missing, which leaves this source with
				// no rows.
				RegistryKey key = Registry.LocalMachine.OpenSubKey(registryKeyName);
				if (key != null)
				{
					// Get a reference to all the names stored in the registry and go through them all.
					// See 'registryKeyName' above.
					foreach (String name in key.GetValueNames())
					{
						// The subsystem and build date columns are always empty for registry
						// entries; the version is the value's ToString, so a non-string value
						// shows in whatever form ToString gives it.
						addEntryToTable(name, String.Empty, key.GetValue(name).ToString(), String.Empty);
					}
					key.Close();
				}
			}
			catch (Exception)
			{
				// This should never happen.
			}
		}
		#endregion

		#region checkToolsForVersions()
		/// <summary>
		/// Check the Tools.
		/// </summary>
		private void checkToolsForVersions()
		{
			try
			{
				Type typeOfNetworkInfoServer = Type.GetTypeFromProgID("IntermecNetworkInfoServer.DeviceTypeSpecificTools", false);
				Object objectNetworkInfoServer = Activator.CreateInstance(typeOfNetworkInfoServer);
				IntermecNetworkInfoServer.IDeviceTypeSpecificTools tools = objectNetworkInfoServer as IntermecNetworkInfoServer.IDeviceTypeSpecificTools;

				if (tools != null)
				{
					// "*" asks for the tools of every component; a null result makes the foreach
					// throw, and the catch below leaves no tool rows.
					String[] toolsList = tools.GetToolsForComponent("*");
					foreach (String toolName in toolsList)
					{
						if (toolName != null)
						{
							String buildDate = String.Empty;
							String toolVersion = tools.GetVersion(toolName);
							// A null or empty version is shown as the placeholder, and the build
							// date of a tool is always empty.
							if (toolVersion != null && toolVersion != String.Empty)
							{
								addEntryToTable(toolName, String.Empty, toolVersion, buildDate);
							}
							else
							{
								addEntryToTable(toolName, String.Empty, VERSION_UNAVAILABLE, buildDate);
							}
						}
					}
					((IDisposable)tools).Dispose();
				}
			}
			catch (Exception)
			{
				// This should never happen.
			}
		}
		#endregion

		#region checkDllsForVersions()
		/// <summary>
		/// Check the SmartSystems sustem for SMARTSYSTEMPATH\Dlls
		/// </summary>
		private void checkDllsForVersions()
		{
			try
			{
				RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Intermec\SmartSystem");
				if (key != null)
				{
					// A missing value returns null and skips the folder; a value that is not a
					// string makes the cast throw, which the catch absorbs.
					String basePath = (String)key.GetValue("SmartSystemPath");
					key.Close();
					if (basePath != null)
					{
						// For example, a stored path of "D:\App\" becomes "D:\App\SS_Dlls".
						basePath += STR_DLLS_FOLDER_NAME;
						DirectoryInfo di = new DirectoryInfo(basePath);
						// Every file is listed here whatever its extension, unlike the recursive
						// walk, which keeps only .exe and .dll files.
						FileInfo[] fi = di.GetFiles();

						foreach (FileInfo file in fi)
						{
							FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(file.FullName);
							String fileVersion = fvi.FileVersion;
							// The file's local last-write time, formatted in the current culture,
							// fills the build date column.
							String writeInfo = file.LastWriteTime.ToString();

							if (fileVersion != null && fileVersion != String.Empty)
							{
								// The subsystem column holds the folder path, the same for every
								// file found here.
								addEntryToSimpleTable(file.Name, basePath, fileVersion, writeInfo);
							}
							else
							{
								addEntryToSimpleTable(file.Name, basePath, VERSION_UNAVAILABLE, writeInfo);
							}
						}
					}
				}
			}
			catch (Exception)
			{
				// This should never happen.
			}
		}
		#endregion

		#region checkSmartSystemsDirectoryStructureForVersions()
		/// <summary>
		/// Check the SmartSystems directories for versions.
		/// </summary>
		private void checkSmartSystemsDirectoryStructureForVersions()
		{
			// This has no try block, so a missing install folder or an unreadable top folder
			// throws to the fill method.
			RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Intermec\SmartSystem");
			if (key != null)
			{
				String basePath = (String)key.GetValue("SmartSystemPath");
				key.Close();
				if (basePath != null)
				{
					// The walk starts at the install root and covers every folder below it.
					DirectoryInfo di = new DirectoryInfo(basePath);
					checkFolderForVersions(di);
				}
			}
		}
		#endregion

		#region checkFolderForVersions(DirectoryInfo di)
		/// <summary>
		/// This checks for .exe and .dll files, recursively all subfolders,
		/// while noting their file version.
		/// </summary>
		/// <param name="di">The DirectoryInfo to search.</param>
		private void checkFolderForVersions(DirectoryInfo di)
		{
			// For the root folder, a failure here goes to the caller; for a subfolder, the
			// parent's catch below absorbs it.
			FileInfo[] fi = di.GetFiles();

			foreach (FileInfo file in fi)
			{
				// Check theExe file versions.
				if (file.Extension.Equals(".exe", StringComparison.OrdinalIgnoreCase) || file.Extension.Equals(".dll", StringComparison.OrdinalIgnoreCase))
				{
					FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(file.FullName);
					String fileVersion = fvi.FileVersion;
					String writeInfo = file.LastWriteTime.ToString();

					if (fileVersion != null && fileVersion != String.Empty)
					{
						// The subsystem column holds the full path of the folder that contains the
						// file, which is how rows with the same file name in different folders are
						// told apart.
						addEntryOnlyToDetailedTable(file.Name, di.FullName, fileVersion, writeInfo);
					}
					else
					{
						addEntryOnlyToDetailedTable(file.Name, di.FullName, VERSION_UNAVAILABLE, writeInfo);
					}
				}
			}

			// Recurses into every subfolder with no depth limit; a subfolder that can't be read,
			// or is gone, is skipped and the walk goes on.
			DirectoryInfo[] directories = di.GetDirectories();
			// A failure anywhere inside one subtree skips the rest of that subtree only, and its
			// siblings are still walked.
			foreach (DirectoryInfo currentDir in directories)
			{
				try
				{
					checkFolderForVersions(currentDir);
				}
				catch (UnauthorizedAccessException)
				{
				}
				catch (IOException)
				{
				}
			}
		}
		#endregion checkFolderForVersions(DirectoryInfo di)

		#endregion

		#region Form1_Load
		private void Form1_Load(object sender, EventArgs e)
		{
			// Size the columns so they are nice and neat.
			nameDataGridViewTextBoxColumn.MinimumWidth = nameDataGridViewTextBoxColumn.Width;
			versionDataGridViewTextBoxColumn.MinimumWidth = versionDataGridViewTextBoxColumn.Width;
			// Subsystem and build date may shrink to 75 pixels, while name and version keep their
			// width at load as a lower bound under Fill sizing.
			subsystemDataGridViewTextBoxColumn.MinimumWidth = 75;
			buildDateDataGridViewTextBoxColumn.MinimumWidth = 75;
		}
		#endregion Form1_Load

		#region exitToolStripMenuItem_Click
		private void exitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.Dispose();
		}
		#endregion exitToolStripMenuItem_Click

		#region exportToXLSFileToolStripMenuItem_Click
		private void exportToXLSFileToolStripMenuItem_Click(object sender, EventArgs e)
		{
			exportToXls();
		}
		#endregion exportToXLSFileToolStripMenuItem_Click

		#region allToolStripMenuItem_Click
		private void allToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The grid switches by table name; the new DataMember rebinds the grid to the other
			// table.
			if (dataGridView1.DataMember == "TableVersions")
			{
				dataGridView1.DataMember = "TableDetailed";
			}
			else
			{
				dataGridView1.DataMember = "TableVersions";
			}
			dataGridView1.Refresh();
		}
		#endregion allToolStripMenuItem_Click

		#region getServerPath
		/// <summary>
		/// Get the path to the server.
		/// </summary>
		/// <returns>The server path.</returns>
		private String getServerPath()
		{
			// The root path is cached after the first successful read; if the key or the value is
			// missing, it stays null and the registry is read again on the next call.
			if (pathServer == null)
			{
				RegistryKey key = Registry.LocalMachine.OpenSubKey(REGISTRY_KEY_SERVER);
				if (key != null)
				{
					pathServer = (String)key.GetValue("RootPath");
					key.Close();
				}
			}
			return pathServer;
		}
		#endregion getServerPath

		#region helpToolStripMenuItem_Click
		private void helpToolStripMenuItem_Click(object sender, EventArgs e)
		{
			String pathServer = getServerPath();
			if (pathServer != null)
			{
				// With no root path in the registry, the Help item does nothing.
				Help.ShowHelp(this, pathServer + @"\home.chm", HelpNavigator.Topic, @"Version_Information.htm");
			}
		}
		#endregion helpToolStripMenuItem_Click

		#region checkAutodeploy
		private void checkAutodeploy()
		{
			try
			{
				// A full strong name, so the load succeeds only for that exact version and key
				// token; a failure throws to the catch and adds no row.
				String name = "IntermecNetworkInfoServer, Version=1.0.0.0, Culture=neutral,PublicKeyToken='4be93469c968b8d1'";
				Assembly assembly = Assembly.Load(name);
				String date = String.Empty;
				object[] attributes = assembly.GetCustomAttributes(true);
				foreach (object attr in attributes)
				{
					if (attr is System.Reflection.AssemblyInformationalVersionAttribute)
					{
						System.Reflection.AssemblyInformationalVersionAttribute thisAttr = attr as System.Reflection.AssemblyInformationalVersionAttribute;
						String version = thisAttr.InformationalVersion;
                        // The third dot-separated token is read as yymmdd: characters 0-1 give the
                        // year after 2000, 2-3 the month, and 4-5 the day, written out as
                        // MM/dd/yyyy. Fewer than three tokens, a short token or an impossible date
                        // throws to the catch, and no row is added.
                        String[] tokens = version.Split('.');
						String yymmdd = tokens[2];
						int year = Convert.ToInt32(yymmdd.Substring(0, 2)) + 2000;
						int month = Convert.ToInt32(yymmdd.Substring(2, 2));
						int day = Convert.ToInt32(yymmdd.Substring(4, 2));
						DateTime dt = new DateTime(year, month, day);
						date = dt.ToString("MM/dd/yyyy");
						break;
					}
				}
				// The row is added even when no informational-version attribute was found; the
				// date is then empty, and the version is always empty.
				addEntryToTable("AutoDeploy", "License Feature", "", date);
			}
			catch
			{
				// Ignore for now.
			}
		}
		#endregion

		#region Form1_Activated(object sender, EventArgs e)
		/// <summary>
		/// Hooked to Activated rather than Load, so the window appears before the slow scans run.
		/// </summary>
		private void Form1_Activated(object sender, EventArgs e)
		{
			// Only load things once, and not until acivated, or else the window doesn't 
			// come up until all the components are checked.
			if (!hasBeenActivated)
			{
				hasBeenActivated = true;
				// The delegate itself is passed as the async state; callbackTableFilled does
				// nothing, so completion and any exception from the fill are not reported.
				threadThatFillsTable.BeginInvoke(new AsyncCallback(callbackTableFilled), threadThatFillsTable);
			}
		}
		#endregion

		#region callbackTableFilled(IAsyncResult iar)
		/// <summary>
		/// Called on a thread-pool thread when the fill ends; it has no body.
		/// </summary>
		private void callbackTableFilled(IAsyncResult iar)
		{
		}
		#endregion callbackTableFilled(IAsyncResult iar)

		#region Form1_threadThatFillsTable()
		private void Form1_threadThatFillsTable()
		{
			hasBeenActivated = true;
			// Order decides row order: registry values first, then discovered software, then the
			// tools, then the SS_Dlls files, which only feed the simple table, then the AutoDeploy
			// entry, then the file walk, which only feeds the detailed table.
			checkRegistryForVersions();
			checkDiscoveredComponentsForVersions();
			checkToolsForVersions();
			checkDllsForVersions();
			checkAutodeploy();
			// This call has no try block, so an unreadable install folder ends the fill on the
			// worker thread; unreadable subfolders are skipped inside the walk.
			checkSmartSystemsDirectoryStructureForVersions();		
		}
		#endregion


		#endregion Class Implementation
	}
}
