/*
 * Drives the UCDrilldown2 symbol search panel against a local search service started by Host. The
 * test class serves as the panel's IParForm, so symbols sent through the Add button land in
 * m_results. Open starts the service with a given password and shows the panel in a form, after
 * which the tree's top level is already in place. The first test browses, double-clicks
 * categories, adds a symbol, runs a keyword search and reopens at a selection saved in the
 * registry. The second test checks that a password mismatch yields no categories.
 */
using System.Windows.Forms;
using Xunit;

namespace VelneDex.Tests
{
    /// <summary>The symbol search panel against the search service replacement on a free local port.</summary>
    public class SymbolSearchTests : IParForm
    {
        /// <summary>
        /// Gathers every list the panel sends through SymResList, appending rather than replacing,
        /// so a second Add would show both batches.
        /// </summary>
        private readonly List<PxSym> m_results = new List<PxSym>();
        void IParForm.SymResList(List<PxSym> list) => m_results.AddRange(list);
        /// <summary>
        /// The preview callbacks do nothing because no assertion here looks at previews.
        /// </summary>
        void IParForm.SetDataPreview(bool b) { }
        void IParForm.SetPreviewSym(string cs) { }

        /// <summary>The panel shown in a form, its top level loaded, with the service checking this password.</summary>
        private static (Form, Stubs.SymbolSearch) Open(SymbolSearchTests parForm, string password, out UCDrilldown2 panel)
        {
            // The service is returned to the caller, so both it and the form are disposed together
            // by the test's using blocks.
            Stubs.SymbolSearch server = Host.StartSymbolSearch(password);
            panel = new UCDrilldown2 { m_ParForm = parForm, Dock = DockStyle.Fill };
            var form = new Form { Size = new System.Drawing.Size(600, 400) };
            form.Controls.Add(panel);
            // The assertions right after Open read tree.Nodes[0] with no further call, so showing
            // the form is enough to load the top level.
            form.Show();
            return (form, server);
        }

        /// <summary>
        /// Flattens node texts to an array so Assert.Equal checks both the order and the count.
        /// </summary>
        private static string[] Texts(TreeNodeCollection nodes) => nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
        /// <summary>
        /// Item texts of the list in display order, which are the symbol codes.
        /// </summary>
        private static string[] Symbols(ListView list) => list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();

        [Fact]
        public void BrowsesCategoriesAndFindsSymbols()
        {
            var (form, server) = Open(this, "demo-pass", out UCDrilldown2 panel);
            using (form)
            using (server)
            {
                var tree = Host.Find<TreeView>(panel, "treeView1");
                var list = Host.Find<ListView>(panel, "listView1");
                TreeNode top = tree.Nodes[0];
                Assert.Equal(new[] { "Energy (8/9)", "Grains (6)", "Livestock (2/3)" }, Texts(top.Nodes));

                top.Nodes[0].Expand();
                Assert.Equal(new[] { "Crude Oil (2/3)", "Natural Gas (2)", "Refined Products (4)" }, Texts(top.Nodes[0].Nodes));

                TreeNode gas = top.Nodes[0].Nodes[1];
                tree.SelectedNode = gas;
                // The raised event carries a left button with a click count of 2 on the selected
                // node, and it fills the list with that category's symbols.
                Host.Raise(tree, "OnNodeMouseDoubleClick", new TreeNodeMouseClickEventArgs(gas, MouseButtons.Left, 2, 0, 0));
                Assert.Equal(new[] { "NG@1", "NG@2" }, Symbols(list));

                // Only the second item is selected, so the Add button sends NG@2 alone.
                list.Items[1].Selected = true;
                Host.Find<Button>(panel, "buttonAdd").PerformClick();
                Assert.Equal(new[] { "NG@2" }, m_results.Select(s => s.Symbol));

                tree.SelectedNode = top;                                    // search the whole tree
                var keywords = Host.Find<ComboBox>(panel, "comboBox1");
                keywords.Text = "corn";
                Host.Raise(keywords, "OnTextUpdate", EventArgs.Empty);     // as typing does
                Host.Find<Button>(panel, "buttonFind").PerformClick();
                // Search results appear as a second root node beside the category tree, grouped by
                // category with a count.
                Assert.Equal("Results for 'corn'", tree.Nodes[1].Text);
                Assert.Equal(new[] { "Grains (3)" }, Texts(tree.Nodes[1].Nodes));
                Assert.Equal(new[] { "C@1", "C@2", "CORN.CASH.IL" }, Symbols(list));
            }

            // A selection saved two levels down opens there, and its parent still searches its own category.
            new RegUser().SetVal("SymbolSearch", "InitialTreeSelect", "Energy||Natural Gas");
            using (Host.StartSymbolSearch())
            using (var shown = new Form())
            {
                var reopened = new UCDrilldown2 { m_ParForm = this, Dock = DockStyle.Fill, RegKey = "TestSearch" };
                // LoadFromReg runs before the panel is added and shown, so the saved selection is
                // applied when the tree loads.
                reopened.LoadFromReg();
                shown.Controls.Add(reopened);
                shown.Show();
                var tree = Host.Find<TreeView>(reopened, "treeView1");
                var list = Host.Find<ListView>(reopened, "listView1");
                Assert.Equal("Natural Gas (2)", tree.SelectedNode.Text);
                Assert.Equal(new[] { "NG@1", "NG@2" }, Symbols(list));

                TreeNode energy = tree.Nodes[0].Nodes[0];
                tree.SelectedNode = energy;
                Host.Raise(tree, "OnNodeMouseDoubleClick", new TreeNodeMouseClickEventArgs(energy, MouseButtons.Left, 2, 0, 0));
                // Double-clicking the parent lists nine symbols across its subcategories, not only
                // the two under Natural Gas.
                Assert.Equal(9, list.Items.Count);
            }
        }

        [Fact]
        public void WrongPasswordGetsNoSymbols()
        {
            // The service checks "another-pass" here rather than the password the first test used.
            var (form, server) = Open(this, "another-pass", out UCDrilldown2 panel);
            using (form)
            using (server)
            {
                Assert.Empty(Host.Find<TreeView>(panel, "treeView1").Nodes[0].Nodes);
                // The list is not empty: it holds a single item with blank text.
                Assert.Equal(new[] { "" }, Symbols(Host.Find<ListView>(panel, "listView1")));
            }
        }
    }
}
