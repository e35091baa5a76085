/*
 * Runs a symbol search panel with a category tree and a symbol list. Both are filled from a JSON
 * web service that is called with form-encoded POST requests. Expanding a node, double-clicking,
 * Find, the option menus and scrolling all lead to Search(node, path, keywords, more). Search
 * reads the user name and password from RtdClient, posts the request through LoadJsonFromUrl, then
 * adds category branches under the node and symbol rows to the list. Node tags carry each branch's
 * path and keywords, and m_nodeSearchItem and m_bMoreSymbols keep the last successful search so it
 * can be repeated or paged. Settings come from LoadFromReg before OnLoad replays the saved tree
 * path, and chosen symbols go to m_ParForm.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

using System.Xml.Linq;
using Microsoft.Win32;
using System.Diagnostics;
using VelneDex.Utils;
using System.Web;
using System.Text;
using System.Security.Cryptography;

namespace VelneDex
{
    /// <summary>
    /// Tree nodes hold a TreeNodeTag and list rows hold a ListItemTag. Event handlers read these
    /// tags to decide what to request again and which rows can be added.
    /// </summary>
    internal class UCDrilldown2 : UserControl
    {
        // sPath is "a||b||c" with strings like "Commodity||Grains" etc
        // sSearchText is keywords like "ethanol corn"
        //
        private static readonly string USER_TAG   = "username=";
        /// <summary>
        /// Each fragment after USER_TAG starts with '&amp;', so Search can join them in order into
        /// one application/x-www-form-urlencoded body.
        /// </summary>
        private static readonly string PASSWORD_TAG = "&password=";
        private static readonly string PATH_TAG   = "&path=";
        private static readonly string SEARCHTYPE_TAG = "&searchText=";
        /// <summary>
        /// Flag fragments carry their own "=true". Search appends one only when its matching option
        /// is on and leaves it out otherwise.
        /// </summary>
        private static readonly string INACTIVE_TAG = "&includeInactive=true";
        private static readonly string MKT_NUMBER_TAG = "&marketNumber=true";
        private static readonly string ALIAS_TAG  = "&showAlias=true";
        private static readonly string CAT_PERM_TAG = "&includeNotPermCategories=true";
        private static readonly string PERM_TAG   = "&includeNotPermSymbols=true";
        /// <summary>
        /// LIMIT_TAG and START_TAG are followed by a number. The limit is 0 for a top-level request
        /// and m_lReqSize otherwise. The start is the current list count when a further page is
        /// fetched.
        /// </summary>
        private static readonly string LIMIT_TAG =  "&limit=";
        private static readonly string START_TAG =  "&start=";
        /// <summary>
        /// Search appends the assembly version from m_sVersion directly after this fragment.
        /// </summary>
        private static readonly string VERSION_TAG = "&clientVersion=_EvvoRio-XL_";

        /// <summary>
        /// The constructor replaces this default service address when the current user's registry
        /// holds a SymbolSearchWS value.
        /// </summary>
        private String          m_sWSUrl = "https://ws1.minozo.example/SymbolSearch/QuerySymbolsDD";
        /// <summary>
        /// Page size for symbol requests. Static fields are initialised before any instance, so
        /// this starts at 350 unless the registry gives an int SymSearchSize.
        /// </summary>
        private int             m_lReqSize = DEF_REQUEST_SIZE;
        /// <summary>
        /// Replaced by the registry value SymSearchMax only when that value is stored as an int.
        /// </summary>
        private int             m_lMaxItems = MAX_SYMBOL_ITEMS;
        private static int      DEF_REQUEST_SIZE = 350;
        private static int      MAX_SYMBOL_ITEMS = 5000;
        /// <summary>
        /// Cap on keyword history in the combo box. Inserting a 16th phrase drops the last (oldest)
        /// entry.
        /// </summary>
        private static int      COMBO_MAX_ITEMS = 15;

        /// <summary>
        /// Filter options that default to on. LoadFromReg overwrites them and the context-menu
        /// handlers toggle them. Each is both sent to the service and applied again locally to the
        /// rows in the reply.
        /// </summary>
        Boolean                 m_bShowInactive = true;
        Boolean                 m_bShowNPCats = true;
        Boolean                 m_bShowNotPerm = true;
        /// <summary>
        /// Mirrors checkBoxPreview and is pushed to m_ParForm whenever the box changes.
        /// </summary>
        Boolean                 m_bDataPreview = true;
        private RegUser         m_regUser;
        /// <summary>
        /// Root of the category tree. Its tag has an empty path, so searching it requests only
        /// top-level categories.
        /// </summary>
        private TreeNode        m_nodeTopLevel;
        /// <summary>
        /// Root under which keyword search results are shown. ClearSearch resets its caption back
        /// to "Results".
        /// </summary>
        private TreeNode        m_nodeResults;
        /// <summary>
        /// Node of the last successful search. Scroll paging and the symbol option toggles search
        /// this node again.
        /// </summary>
        private TreeNode        m_nodeSearchItem;
        private String          m_sVersion;
        /// <summary>
        /// Dimmed colours and the italic font are built in OnLoad, so rows are only styled
        /// correctly by searches made from then on.
        /// </summary>
        private Color           m_clrTreeDim;
        private Color           m_clrListDim;
        private Font            m_fontItalic;
        private String          m_sInitialTreeSelect = ""; // "||"-delimited path of the last selected tree node
        /// <summary>
        /// The service's hasMore flag from the last successful reply, forced to false after a
        /// top-level request. It gates paging in listView1_VScroll.
        /// </summary>
        Boolean                 m_bMoreSymbols = false;
        /// <summary>
        /// These characters are appended to a column header to show the sort direction, and
        /// ClearSortColumn trims them off again.
        /// </summary>
        private static char     UP_ARROW = '▲';     // Alt-30, not easily typed
        private static char     DOWN_ARROW = '▼';   // Alt-31
        private ToolStripMenuItem m_miNotPermCat;
        private ToolStripMenuItem m_miNotPermSym;
        private ToolStripMenuItem m_miInactive;
        /// <summary>
        /// The form's accept button from before SetDefButton replaced it. Null means nothing has
        /// been saved yet.
        /// </summary>
        private IButtonControl  m_SavedDefButton;
        protected String        m_strRegKey;
        /// <summary>
        /// Host that receives chosen symbols and preview updates. Search, double-click and
        /// selection handlers call it without a null check, so it must be set before they run.
        /// </summary>
        internal IParForm       m_ParForm { get; set; }

        /// <summary>
        /// Builds the two tree roots, applies registry overrides and creates the option menus. It
        /// also primes the RTD credential lookups and enables TLS 1.2 on top of the existing
        /// protocols.
        /// </summary>
        public UCDrilldown2()
        {
            InitializeComponent();
            listView1.Columns[1].Width = 1; // Temporary for smooth resizing on load (panel width)
            SizeUtil.SetMinSize(splitContainer1, false, false);

            // Fetch more symbols as the list scrolls
            listView1.VScroll += new ScrollEventHandler(listView1_VScroll);

            // Default sort
            this.SortColumn = -1;
            this.SortDown = true;
            this.MultiSel = true;

            // Initial tree state
            this.m_nodeTopLevel = treeView1.Nodes.Add("Symbol Tree");
            // The root tag says "no children to fetch", so BeforeExpand never triggers a search
            // for it. OnLoad loads the root explicitly instead.
            this.m_nodeTopLevel.Tag = new TreeNodeTag(false);

            this.m_nodeResults = treeView1.Nodes.Add("Results");
            this.m_nodeResults.Tag = new TreeNodeTag(false);

            // Registry overrides for URL and limits
            RegistryKey pfkey = Registry.CurrentUser.OpenSubKey("Software\\MINOZO\\VelneDex");
            // The key may be missing. In that case the built-in service address is kept.
            if (pfkey != null)
            {
                Object v = pfkey.GetValue("SymbolSearchWS");
                if (v != null)
                    m_sWSUrl = v.ToString();
                pfkey.Close();
            }

            RegistryKey prxkey = Registry.CurrentUser.OpenSubKey("Software\\MINOZO\\ProphetX");
            if (prxkey != null)
            {
                Object v = prxkey.GetValue("SymSearchSize");
                // Only a REG_DWORD value comes back as int. Strings or other kinds are ignored and
                // the defaults stay.
                if (v is int)
                    m_lReqSize = (int)v;
                v = prxkey.GetValue("SymSearchMax");
                if (v is int)
                    m_lMaxItems = (int)v;
                prxkey.Close();
            }

            // Option menus
            m_miNotPermCat = new ToolStripMenuItem("Include not permissioned categories", null, OnShowNPCats);
            m_miNotPermCat.Checked = m_bShowNPCats;
            m_miNotPermSym = new ToolStripMenuItem("Include not permissioned symbols", null, OnShowNotPerm);
            m_miNotPermSym.Checked = m_bShowNotPerm;
            m_miInactive = new ToolStripMenuItem("Include inactive symbols", null, OnShowInactive);
            m_miInactive.Checked = m_bShowInactive;

            treeView1.ContextMenuStrip = new ContextMenuStrip();
            treeView1.ContextMenuStrip.Items.Add(m_miNotPermCat);
            listView1.ContextMenuStrip = new ContextMenuStrip();
            listView1.ContextMenuStrip.Items.Add(m_miNotPermSym);
            listView1.ContextMenuStrip.Items.Add(m_miInactive);

            // The results are discarded. Search later polls these same two topics until they stop
            // returning null or "Wait".
            RtdClient.Instance.GetValue(null, false, new object[] { "INFO", "USERNAME" });
            RtdClient.Instance.GetValue(null, false, new object[] { "INFO", "PRXPASSWORD" });

            // The checkbox starts unchecked, so setting true raises checkBoxPreview_CheckedChanged
            // now. m_ParForm is still null at this point, so the handler only stores the flag.
            checkBoxPreview.Checked = m_bDataPreview;

            // Enable TLS 1.2 (EVVORIO-1438)
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Reports the preview flag as last set by LoadFromReg or the checkbox.
        /// </summary>
        internal Boolean GetDataPreview()
        {
            return m_bDataPreview;
        }

        /// <summary>
        /// Write-only pass-through to the list view's multi-selection setting.
        /// </summary>
        internal Boolean MultiSel
        {
            set { listView1.MultiSelect = value; }
        }
        internal int SymbolColumnWidth
        {
            set { listView1.Columns[0].Width = value; }
        }
        internal String RegKey
        {
            set { m_strRegKey = value; }
        }
        /// <summary>
        /// Index of the sorted column, with -1 meaning no sort. ClearSortColumn relies on this to
        /// know which header to strip.
        /// </summary>
        internal int SortColumn { get; set; }
        internal Boolean SortDown { get; set; }
        /// <summary>
        /// Loaded by LoadFromReg. SaveToReg writes the caller's bShowing argument instead of this
        /// property.
        /// </summary>
        internal Boolean ShowByDefault
        {
            get; // Saved separately
            private set;
        }

        /// <summary>
        /// Reads layout and options from the registry through RegUser. Nothing is read unless
        /// RegKey has been set. It must run before OnLoad for the saved tree path to be replayed.
        /// </summary>
        internal void LoadFromReg()
        {
            if (m_regUser == null)
                m_regUser = new RegUser();

            if (!String.IsNullOrEmpty(m_strRegKey))
            {
                // Holding Shift keeps the designer column widths and splitter position, but the
                // options below are still loaded.
                if ((ModifierKeys & Keys.Shift) == 0)
                {
                    listView1.Columns[0].Width = m_regUser.GetInt(m_strRegKey, "SymWidth", listView1.Columns[0].Width);
                    listView1.Columns[1].Width = m_regUser.GetInt(m_strRegKey, "DescWidth", listView1.Columns[1].Width);
                    splitContainer1.SplitterDistance = m_regUser.GetInt(m_strRegKey, "TopHeight", splitContainer1.SplitterDistance);
                }
                // These values live under a shared "SymbolSearch" section, while widths and height
                // live under this instance's RegKey. Every instance therefore shares options,
                // history and the saved tree path.
                m_bDataPreview = m_regUser.GetBool("SymbolSearch", "DataPreview", true);
                checkBoxPreview.Checked = m_bDataPreview;
                m_bShowNPCats = m_regUser.GetBool("SymbolSearch", "ShowNPCats", true);
                m_miNotPermCat.Checked = m_bShowNPCats;
                m_bShowNotPerm = m_regUser.GetBool("SymbolSearch", "ShowNotPerm", true);
                m_miNotPermSym.Checked = m_bShowNotPerm;
                m_bShowInactive = m_regUser.GetBool("SymbolSearch", "ShowInactive", true);
                m_miInactive.Checked = m_bShowInactive;

                // Replaces the keyword history with the stored list, in stored order, so the
                // newest phrase stays first.
                comboBox1.Items.Clear();
                foreach (String sMRU in m_regUser.GetVal("SymbolSearch", "MRU"))
                    comboBox1.Items.Add(sMRU);

                // A "||"-delimited category path, possibly with counts, which OnLoad strips and
                // walks down.
                m_sInitialTreeSelect = m_regUser.GetString("SymbolSearch", "InitialTreeSelect", "");
                ShowByDefault = m_regUser.GetBool("SymbolSearch", "ShowByDefault", true);
            }
        }

        /// <summary>
        /// Writes the same values LoadFromReg reads, and only when RegKey is set. The preview value
        /// comes from the checkbox itself, not m_bDataPreview.
        /// </summary>
        internal void SaveToReg(Boolean bShowing)
        {
            if (m_regUser == null)
                m_regUser = new RegUser();

            if (!String.IsNullOrEmpty(m_strRegKey))
            {
                m_regUser.SetVal(m_strRegKey, "SymWidth", listView1.Columns[0].Width);
                m_regUser.SetVal(m_strRegKey, "DescWidth", listView1.Columns[1].Width);
                m_regUser.SetVal(m_strRegKey, "TopHeight", splitContainer1.SplitterDistance);
                m_regUser.SetVal("SymbolSearch", "DataPreview", checkBoxPreview.Checked);
                m_regUser.SetVal("SymbolSearch", "ShowNPCats", m_bShowNPCats);
                m_regUser.SetVal("SymbolSearch", "ShowNotPerm", m_bShowNotPerm);
                m_regUser.SetVal("SymbolSearch", "ShowInactive", m_bShowInactive);
                // Saves the whole history list so LoadFromReg can restore it in the same order.
                m_regUser.SetVals("SymbolSearch", "MRU", comboBox1.Items);
                m_regUser.SetVal("SymbolSearch", "InitialTreeSelect", m_sInitialTreeSelect);
                // Stores the caller's showing state rather than the ShowByDefault property.
                m_regUser.SetVal("SymbolSearch", "ShowByDefault", bShowing);
            }
        }

        internal void StartBackgroundInit()
        {
        }

        //
        //  Form Events
        //

        protected override void OnLoad(EventArgs e)
        {
            // Finishes setup that needs real sizes and fonts. It then loads the top-level
            // categories and walks down the saved path, searching and expanding each matched
            // category.
            base.OnLoad(e);

            // Now set the full column width, set down in the constructor to make resizing easier
            if (listView1.Columns[1].Width == 1)
                listView1.Columns[1].Width = listView1.ClientSize.Width - listView1.Columns[0].Width - SystemInformation.VerticalScrollBarWidth;

            // Compute dim text colors for inactive and not-permissioned
            m_clrTreeDim = ColorUtil.Dim(treeView1.ForeColor, treeView1.BackColor, 0.6);
            // Blends 60% toward the background. Applied to unpermissioned categories and symbols.
            m_clrListDim = ColorUtil.Dim(listView1.ForeColor, listView1.BackColor, 0.6);

            // Create italic font for inactive
            m_fontItalic = FontUtil.Italic(listView1.Font);

            // Version for the client tag of requests
            Assembly ExecutingAssembly = Assembly.GetExecutingAssembly();
            // Set before the first Search below, because every request body ends with this version
            // string.
            m_sVersion = ExecutingAssembly.GetName().Version.ToString();

            //
            // Load toplevel, then navigate through sub-branches to last opened or disclosed position
            // For instance, with sTarget "Meats||Cattle||Feeder Cattle", expand and
            // select each category in turn
            //
            Search(m_nodeTopLevel, "", "", false);
            // The walk starts at the root, whose children were just filled by the top-level
            // request.
            TreeNode nodeCur = m_nodeTopLevel;
            // Removes category counts that were saved as part of labels. For example, "Meats
            // (40)||Cattle (3/5)" becomes "Meats||Cattle".
            String sTarget = Regex.Replace(m_sInitialTreeSelect, " *\\([0-9/]+\\)", ""); // Strip counts from any category
            String sPath = "";
            // Split keeps only non-empty names, so an empty saved path skips the loop entirely.
            String[] args = { "||" };
            foreach (String sName in sTarget.Split(args, StringSplitOptions.RemoveEmptyEntries))
            {
                // The path grows one level per pass, for example "Meats" and then "Meats||Cattle",
                // matching the child tag paths Search builds.
                if (sPath != "")
                    sPath = sPath + "||";
                sPath = sPath + sName;
                // Read back the category's node from the current node, then search that node, so
                // the current node keeps its own path on its tag
                TreeNode nodeResult = nodeCur;
                if (nodeResult == null)
                    break;
                // Finds the child whose tag path equals the accumulated path. If several match,
                // the last one wins.
                foreach (TreeNode nodeTemp in nodeResult.Nodes)
                {
                    var o = nodeTemp.Tag as TreeNodeTag;
                    if (o != null && o.m_sPath == sPath)
                        nodeCur = nodeTemp;
                }
                // No child matched, so the saved path no longer exists and the walk stops at the
                // deepest category found.
                if (nodeCur == nodeResult)
                    break;
                // Fetches that category's sub-categories and symbols so the next pass can match
                // one level deeper.
                Search(nodeCur, sPath, "", false);
                // Selecting raises AfterSelect, which overwrites m_sInitialTreeSelect. The target
                // was already split, so the walk is unaffected.
                treeView1.SelectedNode = nodeCur;
                nodeCur.Expand();
                treeView1.Refresh(); // Show partial results
            }
            // Turns off the wait cursor left from the searches above.
            this.UseWaitCursor = false;
        }

        //
        // For tree search
        //
        private void treeView1_DblClick(object sender, EventArgs e)
        {
            // Wired to NodeMouseDoubleClick. It prefers the selected node and falls back to the
            // clicked node from the event arguments.
            TreeNode node = treeView1.SelectedNode;
            if (node == null)
            {
                var o = e as TreeNodeMouseClickEventArgs;
                if (o != null)
                    node = o.Node;
            }
            if (node != null)
            {
                var o = node.Tag as TreeNodeTag;
                // Repeats the search that built this node, using the path and keywords kept on its
                // tag.
                if (o != null)
                    Search(node, o.m_sPath, o.m_sKeywords, false);
            }
        }

        // For double click on listView1 and button click
        //
        private List<ListViewItem> GetSelectedItems()
        {
            // Keeps only selected rows marked as permissioned. Unpermissioned rows and rows
            // without a ListItemTag, such as the failure row, are left out.
            var permList = new List<ListViewItem>(listView1.SelectedItems.Count);
            foreach (ListViewItem item in listView1.SelectedItems)
            {
                var itemTag = item.Tag as ListItemTag;
                if (itemTag != null && itemTag.m_bPermissioned)
                    permList.Add(item);
            }
            return permList;
        }

        /// <summary>
        /// Also wired to the Add button's Click. It sends every permissioned selected symbol, with
        /// its description, to the host.
        /// </summary>
        public void listView1_DoubleClick(object sender, EventArgs e)
        {
            List<ListViewItem> permList = GetSelectedItems();
            if (permList.Count == 0)
                return;

            var symList = new List<PxSym>(permList.Count);
            foreach (ListViewItem item in permList)
            {
                String strSym = item.Text;
                if (!String.IsNullOrEmpty(strSym))        // Just in case
                {
                    // Quote a Drilldown symbol with +-*/ (EVVORIO-1459)
                    char[] trigs = { '+', '-', '*', '/' };
                    // A symbol containing + - * or / is wrapped in single quotes, so A-B is sent
                    // as 'A-B'.
                    if (strSym.IndexOfAny(trigs) >= 0)
                        strSym = "'" + strSym + "'";

                    // Only the symbol text is given to PxSym. The description is taken from the
                    // second column.
                    var sym = new PxSym(strSym, null, null, null, null, null, null, null, null, null, 0.0, null);
                    sym.sDescription = item.SubItems[1].Text;
                    symList.Add(sym);
                }
            }
            m_ParForm.SymResList(symList);

            // After adding, hands Enter back to the form's previous accept button if Add was
            // holding it.
            if (Form.ActiveForm != null && Form.ActiveForm.AcceptButton == buttonAdd)
                RestoreDefButton();
        }

        //
        // More Symbols
        //
        private void listView1_VScroll(object sender, ScrollEventArgs e)
        {
            // Pages in more symbols when the last reply said more exist and the scroll position
            // passes 80% of the row count. For example, ScrollPos 290 with 350 rows gives 0.83, so
            // the next request starts at 350 and its rows are appended.
            if (m_bMoreSymbols)
            {
                int lScrollPos = listView1.ScrollPos;
                int lItemCount = listView1.Items.Count;
                if ((Double)lScrollPos / lItemCount > 0.8)
                {
                    // The repeat search uses the path and keywords on the node of the last
                    // successful search.
                    var o = m_nodeSearchItem.Tag as TreeNodeTag;
                    if (o != null)
                        Search(m_nodeSearchItem, o.m_sPath, o.m_sKeywords, true);
                }
            }
        }

        private void ListView1_KeyUp(object sender, KeyEventArgs e)
        {
            SetPreview();
        }

        private void ListView1_MouseUp(object sender, MouseEventArgs e)
        {
            SetPreview();
        }

        /// <summary>
        /// Shows the first permissioned selected symbol. It shows "N/P" when only unpermissioned
        /// rows are selected and null when nothing is selected.
        /// </summary>
        private void SetPreview()
        {
            List<ListViewItem> permList = GetSelectedItems();
            int cPerm = permList.Count;
            int cAll = listView1.SelectedItems.Count;
            String sPreview = null;
            if (cPerm > 0)
                sPreview = permList[0].Text;
            else
            {
                if (cAll > 0)
                    sPreview = "N/P";
            }
            m_ParForm.SetPreviewSym(sPreview);
        }

        /// <summary>
        /// Add is enabled only when a permissioned row is selected, and it then takes Enter.
        /// Otherwise it gives Enter back to the saved button.
        /// </summary>
        private void listView1_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // Set default button
            int cPerm = GetSelectedItems().Count;
            buttonAdd.Enabled = (cPerm != 0);
            if (buttonAdd.Enabled)
                SetDefButton(buttonAdd);
            else
            {
                if (Form.ActiveForm != null && Form.ActiveForm.AcceptButton == buttonAdd)
                    RestoreDefButton();
            }
        }

        /// <summary>
        /// Shows a message owned by this control, with the add-in's caption.
        /// </summary>
        protected void MessageBox(String str)
        {
            System.Windows.Forms.MessageBox.Show(this, str, AppX.EvvorioCaption);
        }

        /// <summary>
        /// Sends a GET request, or a POST when body text is given. It returns a JsonUtil over the
        /// reply's "data" object. Any failure is rethrown as a plain Exception whose message holds
        /// the URL, the response length and up to 200 characters of the response, but not the
        /// posted body.
        /// </summary>
        protected JsonUtil LoadJsonFromUrl(String sURL, String sPostData = null)
        {
            // The wait cursor is cleared on both the success and failure paths below.
            this.UseWaitCursor = true;
            String sResponse = "";
            JsonUtil jsonAll = null;
            try
            {
                WebRequest req = WebRequest.Create(sURL);
                ConfigureProxy(ref req);

                // Post?
                if (sPostData != null)
                {
                    req.Method = "POST";
                    req.ContentType = "application/x-www-form-urlencoded";

                    // The body is URL-encoded ASCII, so each character becomes one byte and the
                    // length below matches the data exactly.
                    byte[] data = new ASCIIEncoding().GetBytes(sPostData);
                    // ContentLength must be set before the request stream is opened.
                    req.ContentLength = data.Length;
                    using (Stream outStm = req.GetRequestStream())
                        outStm.Write(data, 0, data.Length);
                }

                using (WebResponse resp = req.GetResponse())
                {
                    using (StreamReader reader = new StreamReader(resp.GetResponseStream()))
                    {
                        sResponse = reader.ReadToEnd();
                    }
                }

                JsonUtil jsonMain = new JsonUtil(sResponse);
                // Only the "data" object is kept. Search treats an empty one as a failed request.
                jsonAll = new JsonUtil(jsonMain.Dict("data"));
            }
            catch (Exception e)
            {
                String sMsg = String.Format("URL: {0}\nResponse length: {1}\n", sURL, sResponse.Length);
                // The preview is capped at 200 characters. A 50-character reply is shown whole,
                // and an empty reply adds no preview line.
                int lPreviewLen = Math.Min(sResponse.Length, 200);
                if (lPreviewLen > 0)
                {
                    sMsg += String.Format("First {0} characters:\n{1}\n", lPreviewLen, sResponse.Substring(0, lPreviewLen));
                }
                sMsg += "\n" + e.Message;
                this.UseWaitCursor = false;
                throw new Exception(sMsg, e);           // Changes exception type - careful in catch!
            }
            this.UseWaitCursor = false;
            return jsonAll;
        }

        /// <summary>
        /// For https addresses it only puts the user's default credentials on the existing proxy.
        /// For other addresses it replaces the proxy with an explicit one at the address the system
        /// proxy picks for this URI, with default credentials. Any exception is logged and the
        /// request continues as configured.
        /// </summary>
        protected void ConfigureProxy(ref WebRequest req)
        {
            try
            {
                if (req.RequestUri.ToString().StartsWith("https:", StringComparison.InvariantCultureIgnoreCase))
                {
                    req.Proxy.Credentials = CredentialCache.DefaultCredentials;
                    return;
                }
                IWebProxy proxy = req.Proxy;
                if (proxy != null)
                {
                    String sNew = proxy.GetProxy(req.RequestUri).ToString();
                    req.UseDefaultCredentials = true;
                    // Passing false means local addresses are not bypassed by this explicit proxy.
                    req.Proxy = new WebProxy(sNew, false)
                    {
                        Credentials = CredentialCache.DefaultCredentials
                    };
                }
            }
            catch (Exception ex)
            {
                Logging.Log(String.Format("ConfigureProxy failed:\n{0}: {1}\n{2}", ex.GetType(), ex.Message, ex.StackTrace), Logging.Level.Error);
            }
        }

        /// <summary>
        /// Builds a modal dialog of labels and read-only text boxes in code. It is reached by
        /// typing *DIAGNOSTICS* into the keyword box and pressing Find.
        /// </summary>
        protected void ShowDiagnostics()
        {
            Form form = new Form();
            Label label1 = new Label();
            TextBox textBox1 = new TextBox();
            Label label2 = new Label();
            TextBox textBox2 = new TextBox();
            Label label3 = new Label();
            TextBox textBox3 = new TextBox();
            form.SuspendLayout();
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
            textBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textBox1.Location = new System.Drawing.Point(12, 25);
            textBox1.Multiline = true;
            textBox1.Name = "textBox1";
            textBox1.ReadOnly = true;
            textBox1.Size = new System.Drawing.Size(600, 50);
            textBox1.TabIndex = 1;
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
            textBox2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textBox2.Location = new System.Drawing.Point(12, 96);
            textBox2.Multiline = true;
            textBox2.Name = "textBox2";
            textBox2.ReadOnly = true;
            textBox2.Size = new System.Drawing.Size(600, 50);
            textBox2.TabIndex = 3;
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
            textBox3.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textBox3.Location = new System.Drawing.Point(12, 167);
            textBox3.Multiline = true;
            textBox3.Name = "textBox3";
            textBox3.ReadOnly = true;
            textBox3.Size = new System.Drawing.Size(600, 90);
            textBox3.TabIndex = 5;
            // 
            // Form1
            // 
            form.AutoScaleDimensions = new SizeF(6F, 13F);
            form.AutoScaleMode = AutoScaleMode.Font;
            form.ClientSize = new System.Drawing.Size(624, 269);
            form.Controls.Add(textBox3);
            form.Controls.Add(label3);
            form.Controls.Add(textBox2);
            form.Controls.Add(label2);
            form.Controls.Add(textBox1);
            form.Controls.Add(label1);
            form.MaximizeBox = false;
            form.MinimizeBox = false;
            form.Name = "Form1";
            form.ShowIcon = false;
            form.ShowInTaskbar = false;
            form.StartPosition = FormStartPosition.CenterParent;
            form.Text = "ProphetX Excel Add-in";

            form.ResumeLayout(false);
            form.PerformLayout();
            form.ShowDialog();
            // The dialog is disposed once ShowDialog returns, because a form shown modally is not
            // disposed on close.
            form.Dispose();
        }

        //
        // On expand, fetch the children if we haven't yet
        //
        private void treeView1_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // Fetches children only once per node. m_bFetched is set before the search, so a
            // failed fetch is not retried by expanding again.
            var o = e.Node.Tag as TreeNodeTag;
            if (o != null && o.m_bMore && !o.m_bFetched)
            {
                o.m_bFetched = true;
                Search(e.Node, o.m_sPath, o.m_sKeywords, false);
            }
            // Set initial settings for next open even before search
            SetNewInitialSelection(e.Node);
        }

        /// <summary>
        /// Runs a fresh keyword search into the Results root, limited to the selected category's
        /// path. When the selection is inside Results, the path is dropped and the search covers
        /// everything.
        /// </summary>
        private void Search()
        {
            TreeNode nodeSelected = treeView1.SelectedNode;
            TreeNodeTag tagSelected = (nodeSelected != null) ? nodeSelected.Tag as TreeNodeTag : null;
            String sPath = "";
            if (tagSelected != null)
                sPath = tagSelected.m_sPath;
            String sKeywords = comboBox1.Text;

            // If in search results, forget the selected tree item
            if (IsPrevSearchItem(nodeSelected))
                sPath = "";

            // Old result branches are removed before the new request, so Search adds categories to
            // an empty Results node.
            ClearSearch(m_nodeResults);
            Search(m_nodeResults, sPath, sKeywords, false);
        }

        /// <summary>
        /// Core request routine. It resolves credentials and the path and keywords, posts the
        /// request and fills the tree and list. Errors are logged, not thrown. It returns the added
        /// branch whose built path equals the requested path, or null.
        /// </summary>
        private TreeNode Search(TreeNode node, String sPath, String sKeywords, bool bMore = false)
        {
            TreeNode output = null;
            try
            {
                // Reset the sort column and arrow
                ClearSortColumn();

                // Get user and pswd from RTD
                Object oUser = null;
                // Polls RTD up to 1000 times while it returns null or "Wait" for the user name.
                long cSpin = 0;
                while ((oUser == null || oUser.ToString() == "Wait") && cSpin++ < 1000)  // First couple of symbols usually not Wait
                    oUser = RtdClient.Instance.GetValue(null, false, new object[] { "INFO", "USERNAME" });
                // If polling ends on null, ToString throws here, the outer catch logs it and no
                // request is sent.
                String sUser = oUser.ToString();
                oUser = null;
                cSpin = 0;
                while ((oUser == null || oUser.ToString() == "Wait") && cSpin++ < 1000)
                    oUser = RtdClient.Instance.GetValue(null, false, new object[] { "INFO", "PRXPASSWORD" });
                // The password arrives base64-encoded and is decoded by Decrypt before being
                // URL-encoded into the request.
                String sPwd = Decrypt(oUser.ToString());

                // Store the request on the node's tag, or take it from the tag when not given
                // When from toplevel or doubleclick on tree item, use the nodes tag to get context
                TreeNodeTag tag = node == null ? null : node.Tag as TreeNodeTag;
                // When a non-null path and keywords are given, they are stored on the node's tag,
                // except on the top-level root. Null arguments, as passed by the option toggles,
                // are read back from the tag, and the root always uses its own empty values.
                if (tag != null)
                {
                    if (sPath != null && sKeywords != null && node != m_nodeTopLevel)
                    {
                        tag.m_sPath = sPath;
                        tag.m_sKeywords = sKeywords;
                    }
                    else
                    {
                        sPath = tag.m_sPath;
                        sKeywords = tag.m_sKeywords;
                    }
                }

                // Request Drilldown symbols
                bool bTopLevel = sPath == "" && sKeywords == "";
                // For example, path "Meats||Cattle" is encoded as "Meats%7c%7cCattle" and keywords
                // "ethanol corn" as "ethanol+corn". The limit is 0 for the top level, and a paged
                // request adds start equal to the current row count, such as 350.
                String sPostData = USER_TAG + HttpUtility.UrlEncode(sUser) + PASSWORD_TAG + HttpUtility.UrlEncode(sPwd)
                                 + PATH_TAG + HttpUtility.UrlEncode(sPath) + SEARCHTYPE_TAG + HttpUtility.UrlEncode(sKeywords)
                                 + ALIAS_TAG + MKT_NUMBER_TAG + (m_bShowInactive ? INACTIVE_TAG : "") + (m_bShowNPCats ? CAT_PERM_TAG : "") + (m_bShowNotPerm ? PERM_TAG : "")
                                 + LIMIT_TAG + (bTopLevel ? 0 : m_lReqSize) + (bMore ? START_TAG + listView1.Items.Count.ToString() : "")
                                 + VERSION_TAG + m_sVersion;
                // A fresh search clears rows and the preview before the request, so a failure
                // leaves only the failure row.
                if (!bMore)
                {
                    listView1.Items.Clear();
                    m_ParForm.SetPreviewSym(null);
                }
                JsonUtil jsonAll = null;
                try
                {
                    // Load errors are logged and turned into null, which falls through to the
                    // failure branch below.
                    jsonAll = LoadJsonFromUrl(m_sWSUrl, sPostData);
                }
                catch (Exception ex)
                {
                    Logging.Log(String.Format("UCDrilldown2::Search({0}), Error Loading JSON:\n{1}", node.Text, ex.Message), Logging.Level.Error);
                    jsonAll = null;
                }

                // A missing or empty "data" object is handled the same as a failed request.
                if (jsonAll != null && !jsonAll.IsDictEmpty())
                {
                    Logging.Log("UCDrilldown2::Search, LoadJsonFromUrl - Success ", Logging.Level.Information);
                    // Recorded only on success, so paging and option toggles repeat the last
                    // search that worked.
                    m_nodeSearchItem = node;
                    m_bMoreSymbols = jsonAll.Bool("hasMore", false);
                    // The Results root's caption shows the searched keywords.
                    if (node == m_nodeResults)
                        m_nodeResults.Text = String.Format("Results for '{0}'", sKeywords);

                    // Clumps
                    if (node.Nodes.Count == 1 && node.Nodes[0].Text == "")       // Replace fake 'Wait' node
                        node.Nodes.Clear();
                    // Categories are added only to a node without children, after its empty-text
                    // placeholder has been removed. Searching an already-filled node again
                    // refreshes only its symbols.
                    if (node.Nodes.Count == 0)
                    {
                        foreach (Object obj in jsonAll.Array("categoryList"))
                        {
                            JsonUtil jsonCat = new JsonUtil(obj);
                            // A category counts as permissioned when its permitted count is
                            // non-zero. Zero-count categories are shown only when not-permissioned
                            // categories are included.
                            Boolean bPerm = jsonCat.Int("count", 0) != 0;
                            if (bPerm || m_bShowNPCats)
                            {
                                int lCount = jsonCat.Int("count", 0);
                                String sName = jsonCat.String("name", "");
                                Boolean bHasSub = jsonCat.Bool("more", false);
                                int lNotPermCount = jsonCat.Int("notPermCount", 0);
                                // The child path is the parent path plus "||" plus the raw name,
                                // without the count.
                                String sPath2 = sPath;
                                if (sPath2 != "")
                                    sPath2 = sPath2 + "||";
                                sPath2 = sPath2 + sName;
                                // The label gets counts, for example 3 permitted and 2 not gives
                                // "Cattle (3/5)", and 0 not permitted gives "Cattle (3)". OnLoad
                                // strips these when replaying a saved path.
                                String sCount = String.Format(lNotPermCount != 0 ? " ({0}/{1})" : " ({0})",
                                    lCount, lCount + lNotPermCount);
                                sName = sName + sCount;
                                // The permission flag is passed as the "active" argument, so
                                // unpermissioned categories are drawn dimmed.
                                TreeNode nodeResult = AddTreeBranch(node, sName, sPath2, sKeywords, bHasSub, bPerm); // Keep the node matching the path
                                if (nodeResult != null && sPath2 == sPath)
                                    output = nodeResult;
                            }

                        }
                    }
                    // If search results, collapse the main Symbol Tree for the nice effect
                    if (node != m_nodeTopLevel)
                    {
                        // A keyword search collapses the category tree, and any node that gained
                        // children is expanded.
                        if (sKeywords != "")
                            m_nodeTopLevel.Collapse();
                        if (node.Nodes.Count != 0)
                            node.Expand();
                    }

                    // Symbols
                    if (node != m_nodeTopLevel)
                    {
                        // Symbol rows are appended after any page already shown. The top-level
                        // root never lists symbols.
                        foreach (Object obj in jsonAll.Array("symbolList"))
                        {
                            JsonUtil jsonSym = new JsonUtil(obj);
                            // Inactive rows are kept only when inactive symbols are included, and
                            // are drawn in italic.
                            Boolean bActive = jsonSym.Bool("active", true);
                            if (bActive || m_bShowInactive)
                            {
                                String sSymbol = jsonSym.String("symbol", "");
                                String sDesc = jsonSym.String("description", "");
                                // A missing notPerm field counts as permissioned. Unpermissioned
                                // rows are dimmed and can't be added.
                                Boolean bPerm = !jsonSym.Bool("notPerm", false);
                                ListViewItem li = new ListViewItem(sSymbol);
                                li.SubItems.Add(sDesc);
                                // The tag records permission for GetSelectedItems, which decides
                                // what Add and double-click send.
                                li.Tag = new ListItemTag(bPerm, bActive);
                                if (!bPerm)
                                    li.ForeColor = m_clrListDim;
                                if (!bActive)
                                    li.Font = m_fontItalic;
                                listView1.Items.Add(li);
                            }
                        }
                    }
                    else    // Top level has categories only
                        m_bMoreSymbols = false;

                    // Add keyphrase
                    if (sKeywords != "" && !comboBox1.Items.Contains(sKeywords))
                    {
                        // New phrases go first in the history. Contains uses exact string
                        // equality, so a phrase differing only in case is added again.
                        comboBox1.Items.Insert(0, sKeywords);
                        if (comboBox1.Items.Count > COMBO_MAX_ITEMS)
                            comboBox1.Items.RemoveAt(comboBox1.Items.Count - 1);
                    }

                    // Other cleanup
                    if (Form.ActiveForm != null && Form.ActiveForm.AcceptButton == buttonFind)
                        RestoreDefButton();
                    // Selects the keyword text so the next typing replaces it.
                    comboBox1.SelectAll();
                }
                else
                {
                    // The failure row has an empty symbol and no tag, so it can never be selected
                    // for adding.
                    listView1.Items.Add("").SubItems.Add("Search request failed");
                    Logging.Log(String.Format("UCDrilldown2::Search({0}), Request failed\n", node.Text), Logging.Level.Warning);
                }
            }
            catch (Exception ex)
            {
                // Catches anything not handled above, including credential, decoding and UI
                // errors, and only logs it.
                Logging.Log(String.Format("UCDrilldown2::Search({0}), Symbol Search Exception:\n{1}.\n{2}", node.Text, ex.Message, ex.StackTrace), Logging.Level.Error);
            }

            return output;
        }

        /// <summary>
        /// Removes all children. For the Results root it also restores the plain caption.
        /// </summary>
        private void ClearSearch(TreeNode node)
        {
            node.Nodes.Clear();
            if (node == m_nodeResults)
                node.Text = "Results";
        }

        /// <summary>
        /// Walks up the parents until it reaches the Results root or runs out of parents. It is
        /// true for Results itself and anything beneath it.
        /// </summary>
        private Boolean IsPrevSearchItem(TreeNode node)
        {
            while (node != null && node != m_nodeResults)
                node = node.Parent;
            return node == m_nodeResults;       // The Results node or a child of it
        }

        /// <summary>
        /// A branch with sub-categories gets an empty placeholder child. That gives it an expand
        /// glyph, and BeforeExpand replaces the placeholder with fetched children.
        /// </summary>
        private TreeNode AddTreeBranch(TreeNode nodeParent, String sLabel, String sPath, String sKeywords, Boolean bHasChildren, Boolean bActive)
        {
            var node = new TreeNode();
            node.Text = sLabel;
            node.Tag = new TreeNodeTag(bHasChildren, sPath, sKeywords);
            if (!bActive)
                node.ForeColor = m_clrTreeDim;
            if (bHasChildren)
                node.Nodes.Add(new TreeNode()); // Child for expanding search
            nodeParent.Nodes.Add(node);
            return node;
        }

        /// <summary>
        /// Wired to the combo box's TextUpdate and SelectedIndexChanged. Find is enabled and takes
        /// Enter only while there is keyword text.
        /// </summary>
        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            buttonFind.Enabled = (comboBox1.Text != "");
            if (buttonFind.Enabled)
                SetDefButton(buttonFind);
            else
            {
                if (Form.ActiveForm != null && Form.ActiveForm.AcceptButton == buttonFind)
                    RestoreDefButton();
            }
        }

        private void buttonFind_Click(object sender, EventArgs e)
        {
            // Typing *DIAGNOSTICS* in any letter case opens the diagnostics dialog instead of
            // searching.
            if (String.Equals(this.comboBox1.Text, "*DIAGNOSTICS*", StringComparison.InvariantCultureIgnoreCase))
            {
                ShowDiagnostics();
                return;
            }

            // If in search results, search again there
            TreeNode nodeSelected = treeView1.SelectedNode;
            // Outside Results this starts a fresh results search. Inside Results it searches the
            // selected result node again with its own path and the new keywords.
            if (!IsPrevSearchItem(nodeSelected))
                Search();
            else
            {
                var o = nodeSelected != null ? nodeSelected.Tag as TreeNodeTag : null;
                String sPath = o != null ? o.m_sPath : "";
                Search(nodeSelected, sPath, comboBox1.Text, false);
            }
        }

        /// <summary>
        /// Category filtering affects the whole tree, so the top level is rebuilt. The last results
        /// search is rerun only when the last successful search was under Results.
        /// </summary>
        private void OnShowNPCats(System.Object sender, EventArgs e)
        {
            m_bShowNPCats = !m_bShowNPCats;

            // Refreshing relevant tree nodes
            m_miNotPermCat.Checked = m_bShowNPCats;
            String sKeywords = null;
            if (m_nodeSearchItem != null && IsPrevSearchItem(m_nodeSearchItem))
            {
                var o = m_nodeSearchItem.Tag as TreeNodeTag;
                if (o != null)
                    sKeywords = o.m_sKeywords;
            }
            ClearSearch(m_nodeTopLevel);
            Search(m_nodeTopLevel, "", "", false);

            // Redo search results only if a search was showing
            ClearSearch(m_nodeResults);
            if (sKeywords != null)
                Search(m_nodeResults, "", sKeywords, false);
        }

        /// <summary>
        /// Passing null for path and keywords makes Search reuse those stored on the last searched
        /// node's tag.
        /// </summary>
        private void OnShowNotPerm(System.Object sender, EventArgs e)
        {
            m_bShowNotPerm = !m_bShowNotPerm;
            m_miNotPermSym.Checked = m_bShowNotPerm;
            if (m_nodeSearchItem != null)
                Search(m_nodeSearchItem, null, null, false);
        }

        /// <summary>
        /// Same re-search pattern as OnShowNotPerm, for the inactive-symbol option.
        /// </summary>
        private void OnShowInactive(System.Object sender, EventArgs e)
        {
            m_bShowInactive = !m_bShowInactive;
            m_miInactive.Checked = m_bShowInactive;
            if (m_nodeSearchItem != null)
                Search(m_nodeSearchItem, null, null, false);
        }

        /// <summary>
        /// Clicking the sorted column again reverses the direction, and clicking another column
        /// sorts ascending. The former column is saved first because ClearSortColumn sets
        /// SortColumn to -1.
        /// </summary>
        private void listView1_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            int iFormerColumn = this.SortColumn;
            if (SortColumn >= 0)
                ClearSortColumn();

            SortColumn = e.Column;
            if (e.Column == iFormerColumn)
                SortDown = !SortDown;
            else
                SortDown = true;

            // For example, "Symbol" becomes "Symbol   ▲" when sorting ascending.
            this.listView1.Columns[SortColumn].Text = listView1.Columns[SortColumn].Text + "   " + (SortDown ? UP_ARROW : DOWN_ARROW);
            this.listView1.ListViewItemSorter = new ListItemComparer(SortColumn, SortDown);
            this.listView1.Sort();
        }

        /// <summary>
        /// Removes the arrow by trimming trailing spaces and arrow characters from the header, then
        /// turns sorting off.
        /// </summary>
        private void ClearSortColumn()
        {
            // Clear sorting arrow
            if (SortColumn >= 0)
                listView1.Columns[SortColumn].Text = listView1.Columns[SortColumn].Text.TrimEnd(' ', UP_ARROW, DOWN_ARROW);
            this.listView1.ListViewItemSorter = null;
            this.SortColumn = -1;       // None
        }

        /// <summary>
        /// Decodes base64, then XORs each byte with a 16-byte MD5 hash of a fixed salt string,
        /// repeating the key so byte 17 uses key byte 1. The result is read as UTF-16
        /// little-endian. Text that isn't valid base64 throws FormatException, which Search's outer
        /// catch logs.
        /// </summary>
        String Decrypt(String sEncoded)
        {
            Byte[] dataEnc = Convert.FromBase64String(sEncoded);
            const String sSalt = "{00000000-0000-0000-0000-000000000000}";
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            Byte[] keyMD5 = md5.ComputeHash(Encoding.ASCII.GetBytes(sSalt));
            for (int i = 0; i < dataEnc.Length; i++)
                dataEnc[i] = (Byte)(dataEnc[i] ^ keyMD5[i % 16]);
            return Encoding.Unicode.GetString(dataEnc);
        }

        //
        // Make 'button' the active form's accept button so that when the user presses Enter
        // we get notified, saving the form's previous accept button for RestoreDefButton.
        //
        protected void SetDefButton(IButtonControl button)
        {
            // Only the first call saves the previous accept button. Later calls leave it alone, so
            // RestoreDefButton always returns to the form's own button.
            if (Form.ActiveForm == null)
                return;
            if (m_SavedDefButton == null)
                m_SavedDefButton = Form.ActiveForm.AcceptButton;
            Form.ActiveForm.AcceptButton = button;
        }

        /// <summary>
        /// Callers check that an active form exists before calling. The saved button is forgotten
        /// afterwards either way.
        /// </summary>
        protected void RestoreDefButton()
        {
            if (m_SavedDefButton != null)
                Form.ActiveForm.AcceptButton = m_SavedDefButton;
            m_SavedDefButton = null;
        }

        /// <summary>   Capture new node as tree selection for next init because Before/AfterSelect always raised instead of Before/AfterExpand. </summary>
        ///
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Event information. </param>

        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            SetNewInitialSelection(e.Node);
        }

        /// <summary>   Extract path from tree tag object to give hierarchical text string. </summary>
        ///
        /// <param name="node"> The node that was selected or expanded. (Some nodes are placehold temporaries.) </param>

        private void SetNewInitialSelection(TreeNode node)
        {
            // Placeholder children have no tag and are ignored. Selecting a root stores an empty
            // path.
            if (node != null && node.Tag != null)
            {
                var o = node.Tag as TreeNodeTag;
                if (o != null)
                    m_sInitialTreeSelect = o.m_sPath;
            }
        }

        /// <summary>
        /// Pushes the new state to the host when one is attached.
        /// </summary>
        private void checkBoxPreview_CheckedChanged(object sender, EventArgs e)
        {
            m_bDataPreview = checkBoxPreview.Checked;
            if (m_ParForm != null)
                m_ParForm.SetDataPreview(m_bDataPreview);
        }

        /// <summary>
        /// Disposes the designer component container along with the control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Component Designer generated code // ======================================================================

        private IContainer components;
        private GroupBox groupBox1;
        private TreeView treeView1;
        /// <summary>
        /// Supplies the VScroll event and ScrollPos value that listView1_VScroll uses for paging.
        /// </summary>
        private ScrollingListView listView1;
        private SplitContainer splitContainer1;
        private TableLayoutPanel tableLayoutPanel1;
        private Button buttonFind;
        private Button buttonAdd;
        private Label label1;
        private TableLayoutPanel tableLayoutPanel2;
        private ComboBox comboBox1;
        private CheckBox checkBoxPreview;

        /// <summary>
        /// Designer layout. It also wires the handlers: Add's Click reuses listView1_DoubleClick,
        /// both combo events go to textBox1_TextChanged, and tree double-clicks go to
        /// treeView1_DblClick. Find and Add start disabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new GroupBox();
            this.splitContainer1 = new SplitContainer();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.label1 = new Label();
            this.treeView1 = new TreeView();
            this.comboBox1 = new ComboBox();
            this.listView1 = new ScrollingListView();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.buttonFind = new Button();
            this.buttonAdd = new Button();
            this.checkBoxPreview = new CheckBox();
            ColumnHeader columnSymbol = new ColumnHeader();
            ColumnHeader columnDescription = new ColumnHeader();
            this.groupBox1.SuspendLayout();
            ((ISupportInitialize)this.splitContainer1).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // columnSymbol
            // 
            columnSymbol.Text = "Symbol";
            columnSymbol.Width = 80;
            // 
            // columnDescription
            // 
            columnDescription.Text = "Description";
            columnDescription.Width = 100;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.splitContainer1);
            this.groupBox1.Dock = DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.MinimumSize = new System.Drawing.Size(250, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(374, 535);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Symbol Search";
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.splitContainer1.Location = new System.Drawing.Point(6, 19);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = Orientation.Horizontal;
            this.splitContainer1.Panel1.Controls.Add(this.tableLayoutPanel2);
            this.splitContainer1.Panel1MinSize = 122;
            this.splitContainer1.Panel2.Controls.Add(this.listView1);
            this.splitContainer1.Panel2.Controls.Add(this.tableLayoutPanel1);
            this.splitContainer1.Panel2MinSize = 98;
            this.splitContainer1.Size = new System.Drawing.Size(362, 510);
            this.splitContainer1.SplitterDistance = 250;
            this.splitContainer1.TabIndex = 4;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 1;
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel2.Controls.Add(this.label1, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.treeView1, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.comboBox1, 0, 1);
            this.tableLayoutPanel2.Dock = DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel2.Margin = new Padding(0, 3, 0, 3);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 3;
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 18F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(362, 250);
            this.tableLayoutPanel2.TabIndex = 6;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Margin = new Padding(0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(90, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Enter Keyword(s):";
            // 
            // treeView1
            // 
            this.treeView1.Dock = DockStyle.Fill;
            this.treeView1.HideSelection = false;
            this.treeView1.Location = new System.Drawing.Point(0, 42);
            this.treeView1.Margin = new Padding(0);
            this.treeView1.MinimumSize = new System.Drawing.Size(4, 30);
            this.treeView1.Name = "treeView1";
            this.treeView1.Size = new System.Drawing.Size(362, 208);
            this.treeView1.TabIndex = 2;
            this.treeView1.BeforeExpand += new TreeViewCancelEventHandler(this.treeView1_BeforeExpand);
            this.treeView1.AfterSelect += new TreeViewEventHandler(this.treeView1_AfterSelect);
            this.treeView1.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(this.treeView1_DblClick);
            // 
            // comboBox1
            // 
            this.comboBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(0, 18);
            this.comboBox1.Margin = new Padding(0);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(362, 21);
            this.comboBox1.TabIndex = 1;
            this.comboBox1.SelectedIndexChanged += new EventHandler(this.textBox1_TextChanged);
            this.comboBox1.TextUpdate += new EventHandler(this.textBox1_TextChanged);
            // 
            // listView1
            // 
            this.listView1.Columns.AddRange(new ColumnHeader[] { columnSymbol, columnDescription });
            this.listView1.Dock = DockStyle.Fill;
            this.listView1.FullRowSelect = true;
            this.listView1.HideSelection = false;
            this.listView1.Location = new System.Drawing.Point(0, 0);
            this.listView1.MinimumSize = new System.Drawing.Size(4, 40);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(362, 222);
            this.listView1.TabIndex = 0;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = View.Details;
            this.listView1.ColumnClick += new ColumnClickEventHandler(this.listView1_ColumnClick);
            this.listView1.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(this.listView1_ItemSelectionChanged);
            this.listView1.DoubleClick += new EventHandler(this.listView1_DoubleClick);
            this.listView1.MouseUp += new MouseEventHandler(this.ListView1_MouseUp);
            this.listView1.KeyUp += new KeyEventHandler(this.ListView1_KeyUp);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 5;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 2F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 2F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 96F));
            this.tableLayoutPanel1.Controls.Add(this.buttonFind, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.buttonAdd, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxPreview, 4, 0);
            this.tableLayoutPanel1.Dock = DockStyle.Bottom;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 222);
            this.tableLayoutPanel1.MinimumSize = new System.Drawing.Size(0, 30);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 34F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(362, 34);
            this.tableLayoutPanel1.TabIndex = 4;
            // 
            // buttonFind
            // 
            this.buttonFind.Anchor = AnchorStyles.None;
            this.buttonFind.Enabled = false;
            this.buttonFind.Location = new System.Drawing.Point(3, 5);
            this.buttonFind.Name = "buttonFind";
            this.buttonFind.Size = new System.Drawing.Size(84, 23);
            this.buttonFind.TabIndex = 0;
            this.buttonFind.Text = "Find Symbols";
            this.buttonFind.UseVisualStyleBackColor = true;
            this.buttonFind.Click += new EventHandler(this.buttonFind_Click);
            // 
            // buttonAdd
            // 
            this.buttonAdd.Anchor = AnchorStyles.None;
            this.buttonAdd.Enabled = false;
            this.buttonAdd.Location = new System.Drawing.Point(96, 5);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(84, 23);
            this.buttonAdd.TabIndex = 1;
            this.buttonAdd.Text = "<= Add";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new EventHandler(this.listView1_DoubleClick);
            // 
            // checkBoxPreview
            // 
            this.checkBoxPreview.Anchor = AnchorStyles.None;
            this.checkBoxPreview.AutoSize = true;
            this.checkBoxPreview.Location = new System.Drawing.Point(229, 8);
            this.checkBoxPreview.Name = "checkBoxPreview";
            this.checkBoxPreview.Size = new System.Drawing.Size(90, 17);
            this.checkBoxPreview.TabIndex = 2;
            this.checkBoxPreview.Text = "Preview Data";
            this.checkBoxPreview.UseVisualStyleBackColor = true;
            this.checkBoxPreview.CheckedChanged += new EventHandler(this.checkBoxPreview_CheckedChanged);
            // 
            // UCDrilldown2
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.MinimumSize = new System.Drawing.Size(300, 0);
            this.Name = "UCDrilldown2";
            this.Size = new System.Drawing.Size(374, 535);
            this.groupBox1.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((ISupportInitialize)this.splitContainer1).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Per-node state: whether the node has sub-categories to fetch, whether BeforeExpand
        /// already fetched them, and the raw "||" path and keywords used to search it again.
        /// </summary>
        private class TreeNodeTag
        {
            internal Boolean m_bMore;
            internal Boolean m_bFetched;
            internal String  m_sPath;
            internal String  m_sKeywords;
            internal TreeNodeTag(Boolean bMore, String sPath = "", String sKeywords = "")
            {
                m_bMore = bMore;
                m_bFetched = false;
                m_sPath = sPath;
                m_sKeywords = sKeywords;
            }
        }

        /// <summary>
        /// Per-row flags from the service reply. Permission decides what can be added and
        /// previewed.
        /// </summary>
        private class ListItemTag
        {
            internal Boolean m_bPermissioned;
            internal Boolean m_bActive;
            internal ListItemTag(Boolean bPermissioned, Boolean bActive)
            {
                m_bPermissioned = bPermissioned;
                m_bActive = bActive;
            }
        }

        /// <summary>
        /// Compares the chosen column's text without regard to case. A true direction keeps the
        /// natural order, for example "abc" before "ABD", and false negates the result to reverse
        /// it.
        /// </summary>
        private class ListItemComparer : System.Collections.IComparer
        {
            private int     m_iColumn;
            private Boolean m_bDown;

            internal ListItemComparer(int iColumn, Boolean bDown)
            {
                m_iColumn = iColumn;
                m_bDown = bDown;
            }
            public int Compare(Object a, Object b)
            {
                var itemA = a as ListViewItem;     // Caller doesn't specify
                var itemB = b as ListViewItem;
                // Column 0 is the item's own text, which is the symbol. Other columns come from
                // the sub-items.
                String sA = (m_iColumn == 0) ? itemA.Text : itemA.SubItems[m_iColumn].Text;
                String sB = (m_iColumn == 0) ? itemB.Text : itemB.SubItems[m_iColumn].Text;
                int iResult = String.Compare(sA, sB, true);
                return m_bDown ? iResult : -iResult;
            }
        }
        #endregion
   }
}
