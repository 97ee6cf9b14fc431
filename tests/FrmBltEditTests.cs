/*
 * Tests for the bltedit main form, which drive it through its private members found by reflection
 * rather than through clicks on the screen. Shown creates and shows the form, and Private reads
 * its fields or calls its handlers. Answer wraps handlers that open modal dialogs and presses a
 * button in each dialog as it appears. OpenGame writes a list and a ROM into a new temp folder and
 * opens them, and Table and Rows then read back the grid's DataTable. Block files are read from
 * the block folder under Application.StartupPath.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using bltedit;
using Xunit;

public class FrmBltEditTests
{
	static readonly Encoding Sjis = Encoding.GetEncoding("Shift_JIS");

	// Reaches a private field's value, or calls a private method (a handler, say) with args.
	static object Private(frmBltEdit f, string name, params object[] args)
	{
		const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
		FieldInfo field = typeof(frmBltEdit).GetField(name, flags);
		// A field takes precedence over a method of the same name, so name must match a private
		// instance field or method of frmBltEdit.
		return field != null ? field.GetValue(f) : typeof(frmBltEdit).GetMethod(name, flags).Invoke(f, args);
	}

	// Runs act while a timer clicks the button so named in each modal dialog that comes up;
	// returns the titles of those dialogs.
	static string Answer(string button, Action act)
	{
		var titles = new StringBuilder();
		var timer = new System.Windows.Forms.Timer { Interval = 200 };
		Button Find(Control c)
		{
			foreach (Control x in c.Controls)
			{
				// Searches depth-first through nested controls and returns the first Button whose
				// Text exactly equals button.
				Button b = x is Button && x.Text == button ? (Button)x : Find(x);
				if (b != null) return b;
			}
			return null;
		}
		timer.Tick += (s, e) =>
		{
			// A WinForms timer ticks on the UI thread, and a modal dialog runs its own message
			// loop, so these ticks fire while act is blocked inside ShowDialog. ToList takes a
			// snapshot because clicking a button closes the dialog and changes OpenForms. Dialogs
			// without a matching button are skipped, and their titles are appended with no
			// separator.
			foreach (Form d in Application.OpenForms.Cast<Form>().Where(d => d.Modal && d.Visible).ToList())
			{
				Button b = Find(d);
				if (b == null) continue;
				titles.Append(d.Text);
				b.PerformClick();
			}
		};
		timer.Start();
		// Disposing in finally stops the timer even if act throws, so it cannot click a dialog
		// opened by a later test.
		try { act(); }
		finally { timer.Dispose(); }
		return titles.ToString();
	}

	static frmBltEdit Shown()
	{
		var f = new frmBltEdit();
		f.Show();
		return f;
	}

	static void Click(frmBltEdit f, string handler)
	{
		// Handlers are called with a null sender, as a menu click would not need one.
		Private(f, handler, null, EventArgs.Empty);
	}

	// Writes game.blt (with an empty game.smc) in a new temp folder and opens it through File > Open.
	static string OpenGame(frmBltEdit f)
	{
		string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
		string smc = Path.Combine(dir, "game.smc");
		File.WriteAllBytes(smc, new byte[0]);
		// Going by GameRows, the first comma splits off the id, the colon ends the second field
		// and the question mark starts the name. A line with no comma or question mark leaves
		// those fields empty, and the line without a colon yields no row.
		File.WriteAllText(Path.Combine(dir, "game.blt"), "200,x,y:coin.blk?コイン\r\n201:sub\\door.blk\r\nno colon here\r\n", Sjis);
		((OpenFileDialog)Private(f, "openFileDialog")).FileName = smc;
		Answer("Open", () => Click(f, "menuOpen_Click"));
		return smc;
	}

	static DataTable Table(frmBltEdit f)
	{
		return (DataTable)Private(f, "dataTableBlt");
	}

	static string[][] Rows(frmBltEdit f)
	{
		return Table(f).Rows.Cast<DataRow>().Select(r => r.ItemArray.Select(v => v.ToString()).ToArray()).ToArray();
	}

	static readonly string[][] GameRows =
	{
		new[] { "200", "x,y", "coin.blk", "コイン" },
		new[] { "201", "", "sub\\door.blk", "" },
	};

	// Another reader holding a block open refuses writers, as a read-only file does.
	static FileStream HeldOpen(string block)
	{
		return new FileStream(Path.Combine(Application.StartupPath, "block", block), FileMode.Open, FileAccess.Read, FileShare.Read);
	}

	[Fact]
	public void StartShowsTheBlockLibraryAsATree()
	{
		using (HeldOpen("coin.blk"))
		using (var f = Shown())
		{
			var nodes = ((TreeView)Private(f, "treeBlk")).Nodes;
			// Folder nodes carry a null Tag, while block nodes show the name read from the file
			// and carry the file name as Tag. Holding coin.blk open for reading must not stop it
			// from being listed.
			Assert.Equal(new[] { "sub", "コイン" }, nodes.Cast<TreeNode>().Select(n => n.Text));
			Assert.Null(nodes[0].Tag);
			Assert.Equal("coin.blk", nodes[1].Tag);
			Assert.Equal("Door", nodes[0].Nodes[0].Text);
			Assert.Equal("door.blk", nodes[0].Nodes[0].Tag);
		}
	}

	[Fact]
	public void OpenSplitsListLinesIntoFourFieldsAndAsksFirstWhenEdited()
	{
		using (var f = Shown())
		{
			OpenGame(f);
			Assert.Equal(GameRows, Rows(f));
			Assert.Equal("bltエディタ", f.Text);

			Table(f).Rows[0][0] = "2A0";
			// With unsaved edits, Open first asks in a dialog titled bltedit. Cancel keeps the
			// edited row.
			Assert.Equal("bltedit", Answer("Cancel", () => Click(f, "menuOpen_Click")));
			Assert.Equal("2A0", Rows(f)[0][0]);
		}
	}

	[Fact]
	public void EditMarksTheTitle()
	{
		foreach (Action<DataTable> edit in new Action<DataTable>[] { t => t.Rows[1][3] = "d", t => t.Rows[1].Delete() })
			using (var f = Shown())
			{
				OpenGame(f);
				edit(Table(f));
				Assert.Equal("bltエディタ *", f.Text);
			}
	}

	[Fact]
	public void SaveWritesShiftJisLinesThatOpenReadsBack()
	{
		using (var f = Shown())
		{
			string dir = Path.GetDirectoryName(OpenGame(f));
			Table(f).Rows[1][0] = "2A1";
			((SaveFileDialog)Private(f, "saveFileDialog")).FileName = Path.Combine(dir, "out.smc");
			Answer("Save", () => Click(f, "menuSave_Click"));
			Assert.Equal("bltエディタ", f.Text);
			string nl = Environment.NewLine;
			// Saving to out.smc writes out.blt beside it. Each line is written in Shift_JIS and
			// ends with Environment.NewLine, and empty fields drop their separators, as the 2A1
			// line shows.
			Assert.Equal(Sjis.GetBytes("200,x,y:coin.blk?コイン" + nl + "2A1:sub\\door.blk" + nl), File.ReadAllBytes(Path.Combine(dir, "out.blt")));

			var expected = Rows(f);
			Table(f).Rows.Clear();
			((OpenFileDialog)Private(f, "openFileDialog")).FileName = Path.Combine(dir, "out.blt");
			Answer("Open", () => Click(f, "menuOpen_Click"));
			Assert.Equal(expected, Rows(f));
		}
	}

	[Fact]
	public void PickingABlockShowsItsNameAndMemo()
	{
		using (HeldOpen("sub/door.blk"))
		using (var f = Shown())
		{
			var tree = (TreeView)Private(f, "treeBlk");
			var name = (TextBox)Private(f, "txtBlkName");
			var memo = (TextBox)Private(f, "txtBlkMemo");
			tree.SelectedNode = tree.Nodes[0].Nodes[0];
			Assert.Equal("Door", name.Text);
			Assert.Equal("Enter with Up.", memo.Text);
			tree.SelectedNode = tree.Nodes[0];
			// Picking a folder node leaves the previous block's name shown.
			Assert.Equal("Door", name.Text);
			tree.SelectedNode = tree.Nodes[1];
			Assert.Equal("コイン", name.Text);
			Assert.Equal("さわるとコイン1枚。\r\n消える。", memo.Text);
		}
	}

	[Fact]
	public void SetPutsThePickedBlocksPathIntoTheCurrentRow()
	{
		using (var f = Shown())
		{
			OpenGame(f);
			var tree = (TreeView)Private(f, "treeBlk");
			((DataGrid)Private(f, "dataGridBlt")).CurrentRowIndex = 0;
			tree.SelectedNode = tree.Nodes[0].Nodes[0];
			Click(f, "btnBlkSet_Click");
			Assert.Equal("sub\\door.blk", Table(f).Rows[0][2]);
			tree.SelectedNode = tree.Nodes[0];
			// A folder node has no path, so Set leaves the row unchanged.
			Click(f, "btnBlkSet_Click");
			Assert.Equal("sub\\door.blk", Table(f).Rows[0][2]);
		}
	}

	[Fact]
	public void GetPicksTheBlockTheCurrentRowNames()
	{
		using (var f = Shown())
		{
			OpenGame(f);
			var tree = (TreeView)Private(f, "treeBlk");
			var grid = (DataGrid)Private(f, "dataGridBlt");
			grid.CurrentRowIndex = 0;
			Click(f, "btnBlkGet_Click");
			Assert.Same(tree.Nodes[1], tree.SelectedNode);
			grid.CurrentRowIndex = 1;
			Click(f, "btnBlkGet_Click");
			Assert.Same(tree.Nodes[0].Nodes[0], tree.SelectedNode);
			// A path that matches no node leaves the current selection as it is.
			Table(f).Rows[0][2] = "sub\\none.blk";
			grid.CurrentRowIndex = 0;
			Click(f, "btnBlkGet_Click");
			Assert.Same(tree.Nodes[0].Nodes[0], tree.SelectedNode);
		}
	}

	[Fact]
	public void RunBliteHandsTheSmcToTheInserterOnlyWhenAFileIsChosenAndConfirmed()
	{
		string log = Path.Combine(Application.StartupPath, "blite.log");
		File.Delete(log);
		using (var f = Shown())
		{
			// No file is open yet, and because this call is not wrapped in Answer, the test
			// expects it to open no dialog.
			Click(f, "menuRunBlite_Click");
			string smc = OpenGame(f);
			Table(f).Rows[0][0] = "2A0";
			Answer("Cancel", () => Click(f, "menuRunBlite_Click"));
			Thread.Sleep(500);
			Assert.False(File.Exists(log));

			Answer("OK", () => Click(f, "menuRunBlite_Click"));
			// Polls for up to 100 × 100 ms (10 s) until the inserter's log names the ROM path.
			for (int i = 0; i < 100 && !(File.Exists(log) && File.ReadAllText(log).Contains(smc)); i++)
				Thread.Sleep(100);
			Assert.StartsWith(smc + "\n", File.ReadAllText(log));
		}
	}

	[Fact]
	public void BlkNameWithoutTerminatorThrows()
	{
		string path = Path.GetTempFileName();
		// Fourteen zero bytes, then a name with no terminator. Reflection's Invoke wraps the
		// thrown exception in a TargetInvocationException.
		File.WriteAllBytes(path, new byte[14].Concat(Encoding.ASCII.GetBytes("abc")).ToArray());
		using (var f = Shown())
		{
			var e = Assert.Throws<TargetInvocationException>(() => Private(f, "getBlkName", path));
			Assert.Equal("なんかエラーです。", e.InnerException.Message);
		}
	}
}
