using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using NUnit.Framework;

namespace BrowseSmartSystemComponentVersions.Tests
{
	/// <summary>
	/// Runs the version browser's window against a registry seeded here (MONO_REGISTRY_PATH points
	/// at a fresh folder) and an install folder made in the temporary folder.
	/// </summary>
	[TestFixture]
	public class Form1Tests
	{
		private const string registryKeySmartSystem = @"SOFTWARE\Intermec\SmartSystem";
		// The date that the stand-in server's informational version 1.0.260801 gives.
		private const string AUTODEPLOY_DATE = "08/01/2026";
		// The stand-in server's file version, the one version-bearing .dll at hand.
		private const string STUB_FILE_VERSION = "1.0.0.0";

		// The install folder, ending with a separator as SmartSystemPath does.
		private string installPath;
		private Form1 form;

		[TestFixtureSetUp]
		public void makeInstallFolder()
		{
			// A random folder under the temporary path keeps runs apart. The trailing separator
			// lets installPath + "sub" name a child folder, which must equal the Subsystem values
			// asserted below.
			installPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(installPath + "sub");
			Directory.CreateDirectory(installPath + "SS_Dlls");
			// This is the one file here with a version resource, so copies of it report
			// STUB_FILE_VERSION.
			String versionedDll = Path.Combine(Path.GetDirectoryName(typeof(Form1).Assembly.Location), "IntermecNetworkInfoServer.dll");
			File.Copy(versionedDll, Path.Combine(installPath + "sub", "Walked.dll"));
			File.Copy(versionedDll, Path.Combine(installPath + "SS_Dlls", "Shared.dll"));
			// These text files have no version resource. Upper.EXE also checks that the extension
			// match ignores case, and notes.txt must be skipped.
			File.WriteAllText(Path.Combine(installPath + "sub", "Plain.dll"), "no version information");
			File.WriteAllText(Path.Combine(installPath + "sub", "Upper.EXE"), "no version information");
			File.WriteAllText(installPath + "notes.txt", "not an .exe or .dll");
		}

		[TestFixtureTearDown]
		public void removeInstallFolder()
		{
			Directory.Delete(installPath, true);
		}

		[SetUp]
		public void seedRegistry()
		{
			// Reseeded before every test, since one test deletes the whole tree.
			RegistryKey key = Registry.LocalMachine.CreateSubKey(registryKeySmartSystem);
			key.SetValue("SmartSystemPath", installPath);
			RegistryKey versions = key.CreateSubKey("Versions");
			versions.SetValue("Console", "3.2.0.1");
			versions.Close();
			key.Close();
		}

		[TearDown]
		public void closeForm()
		{
			// The exit test has already disposed its form, and form keeps the last test's window,
			// so dispose only when still live.
			if (form != null && !form.IsDisposed)
			{
				form.Dispose();
			}
		}

		#region helpers
		private DataGridView grid()
		{
			return (DataGridView)form.Controls.Find("dataGridView1", true)[0];
		}

		private ToolStripMenuItem menuItem(String menuName, String itemName)
		{
			return (ToolStripMenuItem)((ToolStripMenuItem)form.MainMenuStrip.Items[menuName]).DropDownItems[itemName];
		}

		private static DataRow row(DataSet data, String tableName, String name)
		{
			// Null when no row matches, so tests can assert a row's absence.
			DataRow[] rows = data.Tables[tableName].Select("Name = '" + name + "'");
			return rows.Length == 0 ? null : rows[0];
		}

		/// <summary>
		/// Shows a new window, which starts the fill when it is activated, and pumps its messages
		/// until the rows named have arrived in the table named, or 20 seconds have passed.
		/// </summary>
		private DataSet showAndWaitFor(String tableName, params String[] names)
		{
			form = new Form1();
			form.Show();
			form.Activate();
			DataSet data = (DataSet)grid().DataSource;
			Stopwatch watch = Stopwatch.StartNew();
			// Keep pumping messages until every named row is present, because the fill only begins
			// once the activated window handles its queued messages. The 20-second cap makes a
			// missing row fail at the assertions instead of hanging the run.
			while (Array.Exists(names, name => row(data, tableName, name) == null) && watch.ElapsedMilliseconds < 20000)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
			return data;
		}
		#endregion

		[Test]
		public void fillListsRegistryVersionsAndDatedAutoDeploy()
		{
			DataSet data = showAndWaitFor("TableVersions", "AutoDeploy");

			foreach (String tableName in new String[] { "TableVersions", "TableDetailed" })
			{
				Assert.AreEqual("3.2.0.1", row(data, tableName, "Console")["Version"], tableName);
				Assert.AreEqual(AUTODEPLOY_DATE, row(data, tableName, "AutoDeploy")["BuildDate"], tableName);
			}
		}

		[Test]
		public void fillWithoutRegistryKeysListsOnlyAutoDeploy()
		{
			// With no registry values, only the AutoDeploy row remains in each table.
			Registry.LocalMachine.DeleteSubKeyTree(registryKeySmartSystem);

			DataSet data = showAndWaitFor("TableVersions", "AutoDeploy");

			Assert.AreEqual(1, data.Tables["TableVersions"].Rows.Count);
			Assert.AreEqual(1, data.Tables["TableDetailed"].Rows.Count);
		}

		[Test]
		public void fileWalkListsExeAndDllFilesOnlyInDetailedTable()
		{
			DataSet data = showAndWaitFor("TableDetailed", "Walked.dll", "Plain.dll", "Upper.EXE");

			DataRow walked = row(data, "TableDetailed", "Walked.dll");
			Assert.AreEqual(installPath + "sub", walked["Subsystem"]);
			Assert.AreEqual(STUB_FILE_VERSION, walked["Version"]);
			Assert.AreEqual("No version available", row(data, "TableDetailed", "Plain.dll")["Version"]);
			Assert.IsNotNull(row(data, "TableDetailed", "Upper.EXE"));
			Assert.IsNull(row(data, "TableDetailed", "notes.txt"));
			Assert.IsNull(row(data, "TableVersions", "Walked.dll"));
			Assert.IsNull(row(data, "TableVersions", "Plain.dll"));
		}

		[Test]
		public void dllsFolderFilesAreListedInSimpleTable()
		{
			DataSet data = showAndWaitFor("TableDetailed", "Shared.dll");

			DataRow shared = row(data, "TableVersions", "Shared.dll");
			Assert.AreEqual(installPath + "SS_Dlls", shared["Subsystem"]);
			Assert.AreEqual(STUB_FILE_VERSION, shared["Version"]);
			Assert.IsNotNull(row(data, "TableDetailed", "Shared.dll"));
		}

		[Test]
		public void viewAllSwitchesGridToDetailedTableAndBack()
		{
			showAndWaitFor("TableVersions", "AutoDeploy");
			ToolStripMenuItem all = menuItem("viewToolStripMenuItem", "allToolStripMenuItem");

			// Each click toggles Checked and the table shown, so a second click restores
			// TableVersions.
			all.PerformClick();
			Assert.AreEqual("TableDetailed", grid().DataMember);
			Assert.IsTrue(all.Checked);

			all.PerformClick();
			Assert.AreEqual("TableVersions", grid().DataMember);
			Assert.IsFalse(all.Checked);
		}

		[Test]
		public void exitDisposesForm()
		{
			showAndWaitFor("TableVersions", "AutoDeploy");

			menuItem("fileToolStripMenuItem", "exitToolStripMenuItem").PerformClick();

			Assert.IsTrue(form.IsDisposed);
		}
	}
}
