using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using bltedit;
using Xunit;

public class FrmBltEditTests
{
	// Reaches a private field of the form.
	static T Field<T>(frmBltEdit f, string name)
	{
		return (T)typeof(frmBltEdit).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
	}

	static frmBltEdit Shown()
	{
		var f = new frmBltEdit();
		f.Show();
		return f;
	}

	[Fact]
	public void StartShowsTheBlockLibraryAsATree()
	{
		using (var f = Shown())
		{
			var nodes = Field<TreeView>(f, "treeBlk").Nodes;
			Assert.Equal(new[] { "sub", "コイン" }, nodes.Cast<TreeNode>().Select(n => n.Text));
			Assert.Null(nodes[0].Tag);
			Assert.Equal("coin.blk", nodes[1].Tag);
			Assert.Equal("Door", nodes[0].Nodes[0].Text);
			Assert.Equal("door.blk", nodes[0].Nodes[0].Tag);
		}
	}
}
