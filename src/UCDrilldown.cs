/*
 * A Windows Forms control for browsing symbols served by a web service. A background worker
 * fetches the list of symbol sources into the combo box. Choosing a source loads its category
 * tree. The Find button, a tree double-click or Enter in the filter box sends the tree path and
 * filter text as an XML query and lists the matching symbols. Double-click or Add passes the
 * selected symbols to m_SymList. Set RegKey, then call LoadFromReg before StartBackgroundInit so
 * the saved source and tree path are known by the time the combo box is filled.
 */
using Microsoft.Win32;
using VelneDex.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Net;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using System.Linq;


namespace VelneDex
{
    internal class UCDrilldown : UserControl
    {
        /// <summary>
        /// Combo box entry. ToString returns Contents, so the displayed text, FindStringExact and
        /// the saved "TopSel" value all use the source name. Tag holds the source id sent as
        /// lSrcID, or "-" for the placeholder entries, which disable the Find button.
        /// </summary>
        private class ComboBoxItem
        {
            private string m_sContents = null;
            private string m_sTag = null;

            public string Contents
            {
                get { return m_sContents; }
                set { m_sContents = value; }
            }

            public string Tag
            {
                get { return m_sTag; }
                set { m_sTag = value; }
            }

            public ComboBoxItem(string contents, string tag)
            {
                m_sContents = contents;
                m_sTag = tag;
            }

            public override string ToString()
            {
                return m_sContents;
            }

        }

        /// <summary>
        /// Tree node whose Text is the category name. Title stays empty for leaves added by
        /// AddBranch and is otherwise sent back as the Title attribute of each Node in a search
        /// query.
        /// </summary>
        private class TreeNodeItem : TreeNode
        {
            private string m_sTitle = null;

            public string Title
            {
                get { return m_sTitle; }
                set { m_sTitle = value; }
            }


            public TreeNodeItem(string name, string title)
            {
                Text = name;
                m_sTitle = title;
            }
        }

        private RegUser m_regUser = null;
        /// <summary>
        /// Base address of the service. It must end with "/" because method names such as
        /// GetSymbolSources are appended to it directly.
        /// </summary>
        private string m_sWSUrl = "http://ws1.example/fiminetDD/fiminetDD2.asmx/";
        /// <summary>
        /// Holds an error raised while the control was hidden, so that OnPaint can show it once the
        /// control becomes visible. Only the first such error is kept.
        /// </summary>
        private Exception m_Error = null;
        internal UCSymList m_SymList = null;
        protected string m_strRegKey = null;
        private BackgroundWorker m_Background = new BackgroundWorker();
        private string m_strDefaultTopLevel = "";
        private string m_strDefaultMidLevel = "";
        /// <summary>
        /// These three hold the last category, tree and search request URLs, for display by
        /// ShowDiagnostics only.
        /// </summary>
        private string m_strCategoryURL = "";
        private string m_strTreeURL = "";
        private string m_strSearchURL = "";

        private IContainer components = null;
        private GroupBox groupBox1;
        private ComboBox comboBox1;
        private TreeView treeView1;
        private ListView listView1;
        private SplitContainer splitContainer1;
        private GroupBox groupBox2;
        private TextBox textBox1;
        private RadioButton radioButtonSymbol;
        private RadioButton radioButtonKeyword;
        private TableLayoutPanel tableLayoutPanel1;
        private Label labelResults;
        private Button buttonFind;
        private Button buttonAdd;


        public UCDrilldown()
        {
            InitializeComponent();

            labelResults.Text = "";
            // A width of 1 marks the description column as not yet sized. OnLoad widens it to fill
            // the list unless LoadFromReg has already restored a saved width.
            listView1.Columns[1].Width = 1;
            // The placeholder carries the "-" tag so that selecting it leaves Find disabled while
            // the source list is still loading.
            comboBox1.Items.Add(new ComboBoxItem(" <Please Wait>", "-"));
            comboBox1.SelectedIndex = 0;
            UseWaitCursor = true;
            SizeUtil.SetMinSize(splitContainer1, false, false);

            RegistryKey Root = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\MINOZO\\VelneDex");
            if (Root != null)
            {
                // A registry value overrides the built-in service address. A value without a
                // trailing slash gets one, so the request strings built later still form valid
                // paths.
                object o = Root.GetValue("SymbolSearchWS");
                if (o != null)
                {
                    m_sWSUrl = o.ToString();
                    if (!m_sWSUrl.EndsWith("/"))
                        m_sWSUrl = m_sWSUrl + "/";
                }
                Root.Close();
            }

        }

        internal int SymbolColumnWidth
        {
            set { listView1.Columns[0].Width = value; }
        }

        internal string RegKey
        {
            set { m_strRegKey = value; }
        }

        internal void DummyRemoveWarnings()
        {
            m_SymList = new UCSymList();
        }

        /// <summary>
        /// Restores layout and the saved selections. RegUser is created on first use, and nothing
        /// is read while RegKey is unset. Holding Shift skips the layout values, which resets
        /// column widths and splitter height to their defaults, but the saved source and tree path
        /// are still loaded.
        /// </summary>
        internal void LoadFromReg()
        {
            if (m_regUser == null)
                m_regUser = new RegUser();
            if (String.IsNullOrEmpty(m_strRegKey))
                return;

            if ((Control.ModifierKeys & Keys.Shift) == 0)
            {
                listView1.Columns[0].Width = m_regUser.GetInt(m_strRegKey, "SymWidth", listView1.Columns[0].Width);
                listView1.Columns[1].Width = m_regUser.GetInt(m_strRegKey, "DescWidth", listView1.Columns[1].Width);
                splitContainer1.SplitterDistance = m_regUser.GetInt(m_strRegKey, "TopHeight", splitContainer1.SplitterDistance);
            }

            // These only set the defaults. They take effect when the source list arrives in
            // Background_RunWorkerCompleted and when that source's tree is loaded.
            m_strDefaultTopLevel = m_regUser.GetString(m_strRegKey, "TopSel", m_strDefaultTopLevel);
            m_strDefaultMidLevel = m_regUser.GetString(m_strRegKey, "MidSel", m_strDefaultMidLevel);
        }

        /// <summary>
        /// Writes the same five values LoadFromReg reads. TopSel is the combo item's display name
        /// and MidSel is the selected node's FullPath, joined with the tree's PathSeparator, which
        /// comboBox1_SelectedIndexChanged splits on to walk back down.
        /// </summary>
        internal void SaveToReg()
        {
            if (m_regUser == null)
                m_regUser = new RegUser();
            if (String.IsNullOrEmpty(m_strRegKey))
                return;

            m_regUser.SetVal(m_strRegKey, "SymWidth", listView1.Columns[0].Width);
            m_regUser.SetVal(m_strRegKey, "DescWidth", listView1.Columns[1].Width);
            m_regUser.SetVal(m_strRegKey, "TopHeight", splitContainer1.SplitterDistance);

            m_regUser.SetVal(m_strRegKey, "TopSel", (comboBox1.SelectedItem == null) ? "" : comboBox1.SelectedItem.ToString());
            m_regUser.SetVal(m_strRegKey, "MidSel", (treeView1.SelectedNode == null) ? "" : treeView1.SelectedNode.FullPath);

        }


        /// <summary>
        /// Attaches both handlers and starts the worker. The download runs in Background_DoWork,
        /// and the result is handled in Background_RunWorkerCompleted, which fills the combo box.
        /// </summary>
        internal void StartBackgroundInit()
        {
            m_Background.DoWork += new DoWorkEventHandler(Background_DoWork);
            m_Background.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Background_RunWorkerCompleted);
            m_Background.RunWorkerAsync();
        }

        protected void Background_DoWork(object sender, DoWorkEventArgs e)
        {

            // Load a list of the available symbol sources from the server.
            string strRequest = m_sWSUrl + "GetSymbolSources?UsrTkt=-1";
            // Runs on the worker thread. Any exception from LoadXmlFromUrl is not caught here, so
            // it reaches the completion handler as e.Error.
            m_strCategoryURL = strRequest;
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc = LoadXmlFromUrl(strRequest);
            e.Result = xmlDoc;

        }

        protected void Background_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            // handle any errors

            try
            {
                // Rethrowing sends worker failures to the same catch block as parsing failures
                // below.
                if (e.Error != null)
                    throw e.Error;


                //build the tree

                XmlDocument xmlDoc = e.Result as XmlDocument;
                XmlNode node;

                node = xmlDoc.DocumentElement.FirstChild;

                comboBox1.Items.Clear();
                comboBox1.Items.Add(new ComboBoxItem(" <Select One>", "-"));


                // Each child of the document element becomes one source entry from its Name and id
                // attributes. A child missing either attribute throws, and the catch block reports
                // it.
                while (node != null)
                {
                    XmlNode attrName = node.Attributes.GetNamedItem("Name");
                    XmlNode attrID = node.Attributes.GetNamedItem("id");
                    comboBox1.Items.Add(new ComboBoxItem(attrName.Value, attrID.Value));
                    node = node.NextSibling;
                }

                // Selecting an index raises SelectedIndexChanged, which loads the tree for the
                // restored source. If the saved name is not found, index 0 is chosen, and the
                // sorted list puts " <Select One>" there in this case.
                var index = comboBox1.FindStringExact(m_strDefaultTopLevel);
                comboBox1.SelectedIndex = index >= 0 ? index : 0;
                UseWaitCursor = false;
            }
            catch (Exception x)
            {
                UseWaitCursor = false;
                // A message box cannot be shown against a hidden control, so the error is deferred
                // to OnPaint.
                if (Visible)
                    MessageBox(x.Message);
                else if (m_Error == null)
                    m_Error = x;
            }
        }


        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Make the drilldown list detail column fill the screen
            // until the user adjusts it.
            if ( listView1.Columns[1].Width == 1)
                listView1.Columns[1].Width = listView1.ClientSize.Width - listView1.Columns[0].Width - SystemInformation.VerticalScrollBarWidth;


        }


        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (Visible && (m_Error != null))
            {
                // The error is cleared after it is shown, so it appears once only.
                MessageBox(m_Error.Message);
                m_Error = null;
            }
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBoxItem o = (ComboBoxItem)comboBox1.SelectedItem;
            string strValue = o.Tag;

            // Placeholder entries stop here, before anything is cleared, so the current tree and
            // results stay visible.
            if (strValue == "-")
            {
                buttonFind.Enabled = false;
                return;
            }


            // get the first level of the tree for the selected source.

            listView1.Items.Clear();
            labelResults.Text = "";
            treeView1.Nodes.Clear();

            Cursor = Cursors.WaitCursor;

            try
            {
                string strRequest = m_sWSUrl + "GetDDTreeXML?UsrTkt=-1&lSrcID=" + strValue;
                m_strTreeURL = strRequest;

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc = LoadXmlFromUrl(strRequest);

                //build the tree

                XmlNode node;

                node = xmlDoc.DocumentElement.FirstChild;

                while (node != null)
                {
                    AddBranch(node, null);
                    node = node.NextSibling;
                }

                // Restores the saved tree path only when the restored source is the one selected.
                // For example, "Energy\Crude" selects Energy and then its child Crude. A segment
                // with no match leaves the selection at the deepest match found and searches the
                // same level for the next segment.
                if (o.Contents == m_strDefaultTopLevel)
                {
                    TreeNodeCollection currentCollection = treeView1.Nodes;
                    string[] currentChain = m_strDefaultMidLevel.Split(new char[] { treeView1.PathSeparator[0] });
                    for (int j = 0; j < currentChain.Length; j++ )
                    {
                        foreach (TreeNode node2 in currentCollection)
                        {
                            if (node2.Text == currentChain[j])
                            {
                                treeView1.SelectedNode = node2;
                                currentCollection = node2.Nodes;
                                break;
                            }
                        }
                    }
                }

                buttonFind.Enabled = true;
            }
            catch (Exception x)
            {
                buttonFind.Enabled = false;
                MessageBox("Error obtaining categories:\n" + x.Message);
            }

            Cursor = Cursors.Default;

        }


        /// <summary>
        /// Recursively adds Entry under Node, or at the top level when Node is null. The entry
        /// itself is always added as a branch. Children with a non-empty Title recurse into further
        /// branches. Children without a Title become leaves, and their own children are not read.
        /// </summary>
        private void AddBranch(XmlNode Entry, TreeNode Node)
        {
            XmlNode attrName = Entry.Attributes.GetNamedItem("Name");
            XmlNode attrTitle = Entry.Attributes.GetNamedItem("Title");

            string strName = attrName.Value;
            string strTitle = "";
            if (attrTitle != null)
                strTitle = attrTitle.Value;

            TreeNodeItem Branch = new TreeNodeItem(strName, strTitle);
            if (Node == null)
                treeView1.Nodes.Add(Branch);
            else
                Node.Nodes.Add(Branch);

            XmlNode NextNode = Entry.FirstChild;
            while (NextNode != null)
            {
                attrName = NextNode.Attributes.GetNamedItem("Name");
                attrTitle = NextNode.Attributes.GetNamedItem("Title");
                strName = attrName.Value;
                strTitle = "";
                if (attrTitle != null)
                    strTitle = attrTitle.Value;

                if (strTitle == "")
                    Branch.Nodes.Add(new TreeNodeItem(strName, strTitle));
                else
                    AddBranch(NextNode, Branch);

                NextNode = NextNode.NextSibling;
            }

        }

        /// <summary>
        /// Runs the symbol search. It is wired to the tree double-click and the Find button, and
        /// ProcessCmdKey calls it for Enter. sender and e are not used.
        /// </summary>
        private void treeView1_DblClick(object sender, EventArgs e)
        {


            listView1.Items.Clear();

            // parameters needed to make the actual QB symbol request
            string strReqType = m_sWSUrl + "GetLeafNodes?UsrTkt=-1&sXMLRequest=";

            ComboBoxItem o = (ComboBoxItem)comboBox1.SelectedItem;

            // build the query
            XmlDocument xmlDoc = new XmlDocument();
            // Both filter elements are always appended. Only the element for the checked radio
            // button gets the filter text; the other one stays empty.
            xmlDoc.LoadXml("<XMLGetLeafNodes></XMLGetLeafNodes>");
            XmlNode xmlRoot = xmlDoc.ChildNodes[0];

            // Its seems counterintuitive to me, but if there are no keywords in
            // that node, then you get all results. If there is a node, but it is empty,
            // then you get nothing.

            XmlElement xmlElem;

            xmlElem = xmlDoc.CreateElement("Keywords");
            if (radioButtonKeyword.Checked)
                xmlElem.InnerText = textBox1.Text;
            xmlRoot.AppendChild(xmlElem);

            xmlElem = xmlDoc.CreateElement("SymbolSearch");
            if (radioButtonSymbol.Checked)
                xmlElem.InnerText = textBox1.Text;
            xmlRoot.AppendChild(xmlElem);

            xmlElem = xmlDoc.CreateElement("TwoDigYrCodes");
            xmlElem.InnerText = "Yes";
            xmlRoot.AppendChild(xmlElem);

            // drilldown section
            xmlElem = xmlDoc.CreateElement("Drilldown");
            // The source's display name, not its id, identifies it in the query.
            xmlElem.SetAttribute("Name", o.Contents);
            xmlElem.SetAttribute("Title", "Classes");

            XmlNode parentNode = xmlRoot.AppendChild(xmlElem);

            // add the currently selected drilldown node
            Stack<TreeNodeItem> nodeStack = new Stack<TreeNodeItem>();
            TreeNodeItem node = null;
            if (treeView1.SelectedNode != null)
            {
                // Walks from the selected node up to the root, then pops the stack, so the Node
                // elements appear root first under Drilldown as siblings. For example, selecting
                // Crude under Energy yields Node Name="Energy" followed by Node Name="Crude". With
                // nothing selected, Drilldown has no Node children.
                node = (TreeNodeItem)treeView1.SelectedNode;
                while (node != null)
                {
                    nodeStack.Push(node);
                    node = (TreeNodeItem)node.Parent;
                }

                while (nodeStack.Count > 0)
                {
                    node = nodeStack.Pop();
                    xmlElem = xmlDoc.CreateElement("Node");
                    xmlElem.SetAttribute("Name", node.Text);
                    if (node.Title != "")
                        xmlElem.SetAttribute("Title", node.Title);
                    parentNode.AppendChild(xmlElem);
                }
            }

            // make the query
            string strRequest = strReqType + HttpUtility.UrlEncode(xmlDoc.InnerXml);
            // The query XML is URL-encoded into a single query-string argument.
            m_strSearchURL = strRequest;


            try
            {
                Cursor = Cursors.WaitCursor;
                xmlDoc = LoadXmlFromUrl(strRequest);

                string strSymbol;
                string strDesc;
                string strInactive = "";

                // take the returned symbols and put them into the list box
                foreach (XmlNode item in xmlDoc.SelectNodes("//XMLGetLeafNodes/Drilldown/ItemList/Item"))
                {
                    // An item without Symbol or Description throws here. The catch block reports
                    // it, and the rows added so far stay in the list.
                    strSymbol = item.SelectSingleNode("./Symbol").InnerText;
                    strDesc = item.SelectSingleNode("./Description").InnerText;

                    var nodeinactive = item.SelectSingleNode("./active");
                    strInactive = nodeinactive != null ? nodeinactive.InnerText : "";

                    ListViewItem lviSym = listView1.Items.Add(strSymbol);
                    lviSym.SubItems.Add(strDesc);
                    // An "active" value of "0" greys the row. A missing element counts as "" and
                    // leaves the row in the normal color.
                    if (strInactive == "0")
                        lviSym.ForeColor = SystemColors.GrayText;
                }

                labelResults.Text = "Results found: " + listView1.Items.Count.ToString();
            }
            catch (Exception x)
            {
                MessageBox("Error handling category entry:\n" + x.Message);
            }

            Cursor = Cursors.Default;
            // Clearing the selection and calling the handler directly leaves the Add button
            // disabled until the user picks a new row.
            listView1.SelectedIndices.Clear();
            listView1_SelectedIndexChanged(null, null);
        }

        /// <summary>
        /// Converts every selected row into a PxSym and passes them to m_SymList in one call. It is
        /// also the Add button's click handler. Rows with empty text are skipped.
        /// </summary>
        private void listView1_DoubleClick(object sender, EventArgs e)
        {

            List<PxSym> lstOneSym = new List<PxSym>(listView1.SelectedItems.Count);

            foreach (ListViewItem item in listView1.SelectedItems)
            {
                string txt = item.Text;
                if (!String.IsNullOrEmpty(txt))
                {
                    char[] invalidStart = new char[] { '+', '-', '*', '/' };
                    // A symbol whose first character is +, -, * or / is wrapped in single quotes.
                    // For example, "-ABC" becomes "'-ABC'".
                    if (txt.IndexOfAny(invalidStart) == 0)
                    {
                        txt = '\'' + txt + '\'';
                    }
                    PxSym sym = new PxSym(txt, null, null, null, null, null, null,
                        null, null, null, 0, null);
                    // Subitem 1 is the Description column, added next to the symbol in
                    // treeView1_DblClick.
                    sym.sDescription = item.SubItems[1].Text;
                    lstOneSym.Add(sym);
                }
            }
            m_SymList.Add(lstOneSym, true);
        }

        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            buttonAdd.Enabled = (listView1.SelectedIndices.Count != 0);
        }

        /// <summary>
        /// Catches Enter in the filter box. Returning true marks the key as handled, and returning
        /// false when Find is disabled leaves the key unhandled.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            //  handle an enter press in the text box

            if (keyData == Keys.Enter && msg.HWnd == textBox1.Handle)
            {
                // This keyword, in any letter case, opens the URL diagnostics dialog instead of
                // running a search.
                if (textBox1.Text.Equals("*DIAGNOSTICS*", StringComparison.InvariantCultureIgnoreCase))
                {
                    ShowDiagnostics();
                    return true;
                }

                if (buttonFind.Enabled)
                {
                    treeView1_DblClick(buttonFind, new EventArgs());
                    return true;
                }
                return false;
            }


            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected void MessageBox(string str)
        {
            System.Windows.Forms.MessageBox.Show(this, str, AppX.EvvorioCaption);
        }

        /// <summary>
        /// Fetches strURL and parses the whole response as XML. When a proxy is set, it is replaced
        /// by a WebProxy for the address resolved for this URL, using the default credentials. Any
        /// failure is rethrown with the URL, the response length and at most the first 100
        /// characters of the response, with the original exception kept as the inner exception.
        /// </summary>
        protected XmlDocument LoadXmlFromUrl(string strURL)
        {
            XmlDocument xmlDoc = new XmlDocument();
            string response = "";
            try
            {
                WebRequest request = WebRequest.Create(strURL);
                var proxy = request.Proxy;
                if (proxy != null)
                {
                    var part = proxy.GetProxy(request.RequestUri).ToString();
                    request.UseDefaultCredentials = true;
                    request.Proxy = new WebProxy(part, false);
                    request.Proxy.Credentials = CredentialCache.DefaultCredentials;
                }
                using (WebResponse webresponse = request.GetResponse())
                {
                    using (StreamReader reader = new StreamReader(webresponse.GetResponseStream()))
                    {
                        response = reader.ReadToEnd();
                    }
                }
                xmlDoc.LoadXml(response);
            }
            catch (Exception e)
            {
                string eString = $"URL: {strURL}\nResponse length: {response.Length}\n";
                var length = Math.Min(response.Length, 100);
                // When the request itself fails, response is still empty, so the message gives a
                // length of 0 and no excerpt.
                if (length != 0)
                {
                    eString += $"First {length} characters:\n{response.Substring(0, length)}\n";
                }
                eString += "\n";
                eString += e.Message;
                throw new Exception(eString, e);
            }
            return xmlDoc;
        }

        /// <summary>
        /// Builds a modal dialog with three read-only boxes showing the last category, tree and
        /// search URLs, and disposes it when it closes. The local textBox1 hides the field of the
        /// same name.
        /// </summary>
        protected void ShowDiagnostics()
        {
            Form Message = new Form();
            Label label1 = new Label();
            TextBox textBox1 = new TextBox();
            Label label2 = new Label();
            TextBox textBox2 = new TextBox();
            Label label3 = new Label();
            TextBox textBox3 = new TextBox();
            Message.SuspendLayout();

            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(12, 9);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(77, 13);
            label1.TabIndex = 0;
            label1.Text = "Category URL:";

            // 
            // textBox1
            // 
            textBox1.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
						| AnchorStyles.Right)));
            textBox1.Location = new System.Drawing.Point(12, 25);
            textBox1.Multiline = true;
            textBox1.Name = "textBox1";
            textBox1.ReadOnly = true;
            textBox1.Size = new System.Drawing.Size(600, 50);
            textBox1.TabIndex = 1;
            textBox1.Text = m_strCategoryURL;

            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(12, 80);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(106, 13);
            label2.TabIndex = 2;
            label2.Text = "Last used Tree URL:";

            // 
            // textBox2
            // 
            textBox2.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
						| AnchorStyles.Right)));
            textBox2.Location = new System.Drawing.Point(12, 96);
            textBox2.Multiline = true;
            textBox2.Name = "textBox2";
            textBox2.ReadOnly = true;
            textBox2.Size = new System.Drawing.Size(600, 50);
            textBox2.TabIndex = 3;
            textBox2.Text = m_strTreeURL;

            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(12, 151);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(118, 13);
            label3.TabIndex = 4;
            label3.Text = "Last used Search URL:";

            // 
            // textBox3
            // 
            textBox3.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
						| AnchorStyles.Right)));
            textBox3.Location = new System.Drawing.Point(12, 167);
            textBox3.Multiline = true;
            textBox3.Name = "textBox3";
            textBox3.ReadOnly = true;
            textBox3.Size = new System.Drawing.Size(600, 90);
            textBox3.TabIndex = 5;
            textBox3.Text = m_strSearchURL;

            // 
            // Message
            // 
            Message.StartPosition = FormStartPosition.CenterParent;
            Message.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            Message.AutoScaleMode = AutoScaleMode.Font;
            Message.ClientSize = new System.Drawing.Size(624, 269);
            Message.Controls.Add(textBox3);
            Message.Controls.Add(label3);
            Message.Controls.Add(textBox2);
            Message.Controls.Add(label2);
            Message.Controls.Add(textBox1);
            Message.Controls.Add(label1);
            Message.MaximizeBox = false;
            Message.MinimizeBox = false;
            Message.Name = "Form1";
            Message.ShowIcon = false;
            Message.ShowInTaskbar = false;
            Message.Text = "ProphetX Excel Add-in";
            Message.ResumeLayout(false);
            Message.PerformLayout();
            Message.ShowDialog();
            Message.Dispose();

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout and wires events. Column 0 of listView1 is Symbol and column 1 is
        /// Description, which other members index directly. Find shares its handler with the tree
        /// double-click, and Add shares its handler with the list double-click. Find and Add start
        /// disabled, and the combo box is sorted by display text.
        /// </summary>
        private void InitializeComponent()
        {
            groupBox1 = new GroupBox();
            splitContainer1 = new SplitContainer();
            treeView1 = new TreeView();
            groupBox2 = new GroupBox();
            textBox1 = new TextBox();
            radioButtonSymbol = new RadioButton();
            radioButtonKeyword = new RadioButton();
            listView1 = new ListView();
            tableLayoutPanel1 = new TableLayoutPanel();
            buttonFind = new Button();
            buttonAdd = new Button();
            labelResults = new Label();
            comboBox1 = new ComboBox();
            ColumnHeader columnHeaderSymbol = new ColumnHeader();
            ColumnHeader columnHeaderDescription = new ColumnHeader();
            groupBox1.SuspendLayout();
            ((ISupportInitialize)(splitContainer1)).BeginInit();
            splitContainer1.Panel1.SuspendLayout();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            groupBox2.SuspendLayout();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            // 
            // columnHeaderSymbol
            // 
            columnHeaderSymbol.Text = "Symbol";
            columnHeaderSymbol.Width = 80;

            // 
            // columnHeaderDescription
            // 
            columnHeaderDescription.Text = "Description";
            columnHeaderDescription.Width = 100;

            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(splitContainer1);
            groupBox1.Controls.Add(comboBox1);
            groupBox1.Dock = DockStyle.Fill;
            groupBox1.Location = new System.Drawing.Point(0, 0);
            groupBox1.MinimumSize = new System.Drawing.Size(250, 0);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(374, 535);
            groupBox1.TabIndex = 0;
            groupBox1.TabStop = false;
            groupBox1.Text = "Symbol Search";

            // 
            // splitContainer1
            // 
            splitContainer1.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            splitContainer1.Location = new System.Drawing.Point(6, 46);
            splitContainer1.Name = "splitContainer1";
            splitContainer1.Orientation = Orientation.Horizontal;
            splitContainer1.Panel1.Controls.Add(treeView1);
            splitContainer1.Panel1.Controls.Add(groupBox2);
            splitContainer1.Panel1MinSize = 122;
            splitContainer1.Panel2.Controls.Add(listView1);
            splitContainer1.Panel2.Controls.Add(tableLayoutPanel1);
            splitContainer1.Panel2MinSize = 98;
            splitContainer1.Size = new System.Drawing.Size(362, 483);
            splitContainer1.SplitterDistance = 241;
            splitContainer1.TabIndex = 4;

            // 
            // treeView1
            // 
            treeView1.Dock = DockStyle.Fill;
            treeView1.HideSelection = false;
            treeView1.Location = new System.Drawing.Point(0, 0);
            treeView1.Margin = new Padding(3, 3, 3, 6);
            treeView1.MinimumSize = new System.Drawing.Size(4, 30);
            treeView1.Name = "treeView1";
            treeView1.Size = new System.Drawing.Size(362, 175);
            treeView1.TabIndex = 2;
            treeView1.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(treeView1_DblClick);

            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(textBox1);
            groupBox2.Controls.Add(radioButtonSymbol);
            groupBox2.Controls.Add(radioButtonKeyword);
            groupBox2.Dock = DockStyle.Bottom;
            groupBox2.Location = new System.Drawing.Point(0, 175);
            groupBox2.Margin = new Padding(3, 6, 3, 3);
            groupBox2.MinimumSize = new System.Drawing.Size(0, 60);
            groupBox2.Name = "groupBox2";
            groupBox2.Padding = new Padding(3, 2, 3, 2);
            groupBox2.Size = new System.Drawing.Size(362, 66);
            groupBox2.TabIndex = 3;
            groupBox2.TabStop = false;
            groupBox2.Text = "Search Filter";

            // 
            // textBox1
            // 
            textBox1.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            textBox1.Location = new System.Drawing.Point(6, 38);
            textBox1.Margin = new Padding(3, 2, 3, 2);
            textBox1.Name = "textBox1";
            textBox1.Size = new System.Drawing.Size(350, 20);
            textBox1.TabIndex = 2;

            // 
            // radioButtonSymbol
            // 
            radioButtonSymbol.AutoSize = true;
            radioButtonSymbol.Location = new System.Drawing.Point(110, 17);
            radioButtonSymbol.Margin = new Padding(3, 2, 3, 2);
            radioButtonSymbol.Name = "radioButtonSymbol";
            radioButtonSymbol.Size = new System.Drawing.Size(91, 17);
            radioButtonSymbol.TabIndex = 1;
            radioButtonSymbol.TabStop = true;
            radioButtonSymbol.Text = "Symbol match";
            radioButtonSymbol.UseVisualStyleBackColor = true;

            // 
            // radioButtonKeyword
            // 
            radioButtonKeyword.AutoSize = true;
            radioButtonKeyword.Checked = true;
            radioButtonKeyword.Location = new System.Drawing.Point(6, 17);
            radioButtonKeyword.Margin = new Padding(3, 2, 3, 2);
            radioButtonKeyword.Name = "radioButtonKeyword";
            radioButtonKeyword.Size = new System.Drawing.Size(98, 17);
            radioButtonKeyword.TabIndex = 0;
            radioButtonKeyword.TabStop = true;
            radioButtonKeyword.Text = "Keyword match";
            radioButtonKeyword.UseVisualStyleBackColor = true;

            // 
            // listView1
            // 
            listView1.Columns.AddRange(new ColumnHeader[] { columnHeaderSymbol, columnHeaderDescription });
            listView1.Dock = DockStyle.Fill;
            listView1.FullRowSelect = true;
            listView1.Location = new System.Drawing.Point(0, 0);
            listView1.MinimumSize = new System.Drawing.Size(4, 40);
            listView1.Name = "listView1";
            listView1.Size = new System.Drawing.Size(362, 204);
            listView1.TabIndex = 3;
            listView1.UseCompatibleStateImageBehavior = false;
            listView1.View = View.Details;
            listView1.SelectedIndexChanged += new EventHandler(listView1_SelectedIndexChanged);
            listView1.DoubleClick += new EventHandler(listView1_DoubleClick);

            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 5;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 2F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 2F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 96F));
            tableLayoutPanel1.Controls.Add(buttonFind, 0, 0);
            tableLayoutPanel1.Controls.Add(buttonAdd, 2, 0);
            tableLayoutPanel1.Controls.Add(labelResults, 4, 0);
            tableLayoutPanel1.Dock = DockStyle.Bottom;
            tableLayoutPanel1.Location = new System.Drawing.Point(0, 204);
            tableLayoutPanel1.MinimumSize = new System.Drawing.Size(0, 30);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 1;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 34F));
            tableLayoutPanel1.Size = new System.Drawing.Size(362, 34);
            tableLayoutPanel1.TabIndex = 4;

            // 
            // buttonFind
            // 
            buttonFind.Anchor = AnchorStyles.None;
            buttonFind.Enabled = false;
            buttonFind.Location = new System.Drawing.Point(3, 5);
            buttonFind.Name = "buttonFind";
            buttonFind.Size = new System.Drawing.Size(84, 23);
            buttonFind.TabIndex = 1;
            buttonFind.Text = "Find Symbols";
            buttonFind.UseVisualStyleBackColor = true;
            buttonFind.Click += new EventHandler(treeView1_DblClick);

            // 
            // buttonAdd
            // 
            buttonAdd.Anchor = AnchorStyles.None;
            buttonAdd.Enabled = false;
            buttonAdd.Location = new System.Drawing.Point(96, 5);
            buttonAdd.Name = "buttonAdd";
            buttonAdd.Size = new System.Drawing.Size(84, 23);
            buttonAdd.TabIndex = 3;
            buttonAdd.Text = "<= Add";
            buttonAdd.UseVisualStyleBackColor = true;
            buttonAdd.Click += new EventHandler(listView1_DoubleClick);

            // 
            // labelResults
            // 
            labelResults.Anchor = ((AnchorStyles)((AnchorStyles.Left | AnchorStyles.Right)));
            labelResults.AutoSize = true;
            labelResults.BorderStyle = BorderStyle.Fixed3D;
            labelResults.Location = new System.Drawing.Point(189, 8);
            labelResults.Margin = new Padding(3);
            labelResults.Name = "labelResults";
            labelResults.Padding = new Padding(1);
            labelResults.Size = new System.Drawing.Size(170, 17);
            labelResults.TabIndex = 0;
            labelResults.Text = "Results";

            // 
            // comboBox1
            // 
            comboBox1.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox1.FormattingEnabled = true;
            comboBox1.Location = new System.Drawing.Point(6, 19);
            comboBox1.Name = "comboBox1";
            comboBox1.Size = new System.Drawing.Size(362, 21);
            comboBox1.Sorted = true;
            comboBox1.TabIndex = 1;
            comboBox1.SelectedIndexChanged += new EventHandler(comboBox1_SelectedIndexChanged);

            // 
            // UCDrilldown
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(groupBox1);
            MinimumSize = new System.Drawing.Size(300, 0);
            Name = "UCDrilldown";
            Size = new System.Drawing.Size(374, 535);
            groupBox1.ResumeLayout(false);
            splitContainer1.Panel1.ResumeLayout(false);
            splitContainer1.Panel2.ResumeLayout(false);
            ((ISupportInitialize)(splitContainer1)).EndInit();
            splitContainer1.ResumeLayout(false);
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
        }

    }
}
