// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel): Excel is the host and is not
// here. A plain in-memory application with workbooks, sheets, names and styles; it evaluates no
// formulas and draws nothing. Only the members the add-in uses are declared.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlCalculation { xlCalculationAutomatic = -4105, xlCalculationManual = -4135, xlCalculationSemiautomatic = 2 }

    public delegate void AppEvents_WorkbookOpenEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookBeforeSaveEventHandler(Workbook Wb, bool SaveAsUI, ref bool Cancel);
    public delegate void AppEvents_WorkbookAfterSaveEventHandler(Workbook Wb, bool Success);
    public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);
    public delegate void AppEvents_WorkbookDeactivateEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookNewSheetEventHandler(Workbook Wb, object Sh);
    public delegate void AppEvents_SheetChangeEventHandler(object Sh, Range Target);
    public delegate void AppEvents_SheetBeforeDeleteEventHandler(object Sh);
    public delegate void AppEvents_SheetBeforeDoubleClickEventHandler(object Sh, Range Target, ref bool Cancel);
    public delegate void AppEvents_SheetBeforeRightClickEventHandler(object Sh, Range Target, ref bool Cancel);

    /// <summary>The application: its workbooks, the selection and the events a user's actions raise.</summary>
    public class Application : _Application
    {
        public Application(int hwnd = 0) { Hwnd = hwnd; Workbooks = new Workbooks(this); Range = new RangeAccessor(get_Range); }

        public string _Default => "Microsoft Excel";
        public Workbook ActiveWorkbook { get; internal set; }
        public int Hwnd { get; set; }
        public bool Visible { get; set; } = true;
        public bool DisplayStatusBar { get; set; } = true;
        public bool ScreenUpdating { get; set; } = true;
        public bool EnableEvents { get; set; } = true;
        public XlCalculation Calculation { get; set; } = XlCalculation.xlCalculationAutomatic;
        public RTD RTD { get; } = new RTD();
        public object Selection { get; internal set; }
        /// <summary>
        /// The version is fixed at "16.0" in this stub, while Excel reports the version of the
        /// running program.
        /// </summary>
        public string Version => "16.0";
        public Workbooks Workbooks { get; }
        public WorksheetFunction WorksheetFunction { get; } = new WorksheetFunction();

        public readonly RangeAccessor Range;
        Range _Application.this[object Cell1, object Cell2] => get_Range(Cell1, Cell2);

        /// <summary>Resolves an address ("[Book1]Sheet1!$A$1", "Sheet1!A1:B2", "A1") or a workbook name.</summary>
        public Range get_Range(object Cell1, object Cell2 = null)
        {
            if (Cell1 is Range r1)
                return Cell2 is Range r2 ? r1.Worksheet.GetRange(r1, r2) : r1;
            string s = Cell1.ToString().TrimStart('=');
            Workbook wb = ActiveWorkbook;
            Worksheet ws = wb?.ActiveSheet as Worksheet;
            int bang = s.LastIndexOf('!');
            if (bang >= 0)
            {
                string sheet = s.Substring(0, bang).Trim('\'');
                s = s.Substring(bang + 1);
                int rb = sheet.IndexOf(']');
                if (sheet.StartsWith("[") && rb > 0)
                {
                    wb = Workbooks.Find(sheet.Substring(1, rb - 1));
                    sheet = sheet.Substring(rb + 1);
                }
                ws = wb?.FindSheet(sheet);
            }
            else if (wb != null && wb.Names.Find(s) is Name n)
                return n.RefersToRange;
            if (ws == null)
                throw new ArgumentException("No such range: " + Cell1);
            Range rng = ws.GetRange(s, null);
            return Cell2 == null || Cell2 == Type.Missing ? rng : ws.GetRange(rng, get_Range(Cell2));
        }

        /// <summary>Makes a cell the selection, as a user's click does.</summary>
        public void Select(Range rng)
        {
            ActiveWorkbook = rng.Worksheet.Parent;
            rng.Worksheet.Parent.ActiveSheet = rng.Worksheet;
            Selection = rng;
        }

        public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        public event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;
        public event AppEvents_WorkbookAfterSaveEventHandler WorkbookAfterSave;
        public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        public event AppEvents_WorkbookDeactivateEventHandler WorkbookDeactivate;
        public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
        public event AppEvents_WorkbookNewSheetEventHandler WorkbookNewSheet;
        public event AppEvents_SheetChangeEventHandler SheetChange;
        public event AppEvents_SheetBeforeDeleteEventHandler SheetBeforeDelete;
        public event AppEvents_SheetBeforeDoubleClickEventHandler SheetBeforeDoubleClick;
        public event AppEvents_SheetBeforeRightClickEventHandler SheetBeforeRightClick;

        internal void OnWorkbookOpen(Workbook wb) { if (EnableEvents) WorkbookOpen?.Invoke(wb); }
        internal void OnWorkbookNewSheet(Workbook wb, Worksheet ws) { if (EnableEvents) WorkbookNewSheet?.Invoke(wb, ws); }
        internal void OnSheetBeforeDelete(Worksheet ws) { if (EnableEvents) SheetBeforeDelete?.Invoke(ws); }
        internal void OnWorkbookDeactivate(Workbook wb) { if (EnableEvents) WorkbookDeactivate?.Invoke(wb); }
        internal void OnWorkbookActivate(Workbook wb) { if (EnableEvents) WorkbookActivate?.Invoke(wb); }
        internal void OnSheetChange(Range target) { if (EnableEvents) SheetChange?.Invoke(target.Worksheet, target); }

        internal bool OnWorkbookBeforeSave(Workbook wb, bool saveAsUI)
        {
            bool cancel = false;
            if (EnableEvents) WorkbookBeforeSave?.Invoke(wb, saveAsUI, ref cancel);
            return cancel;
        }
        internal void OnWorkbookAfterSave(Workbook wb) { if (EnableEvents) WorkbookAfterSave?.Invoke(wb, true); }

        internal bool OnWorkbookBeforeClose(Workbook wb)
        {
            bool cancel = false;
            if (EnableEvents) WorkbookBeforeClose?.Invoke(wb, ref cancel);
            return cancel;
        }

        /// <summary>A user's double-click on a cell; true when the add-in cancelled in-cell editing.</summary>
        public bool DoubleClick(Range target)
        {
            Select(target);
            bool cancel = false;
            if (EnableEvents) SheetBeforeDoubleClick?.Invoke(target.Worksheet, target, ref cancel);
            return cancel;
        }

        /// <summary>A user's right-click on a cell; true when the add-in cancelled the context menu.</summary>
        public bool RightClick(Range target)
        {
            Select(target);
            bool cancel = false;
            if (EnableEvents) SheetBeforeRightClick?.Invoke(target.Worksheet, target, ref cancel);
            return cancel;
        }
    }

    /// <summary>The RTD engine: RefreshData asks each RTD server for its updates.</summary>
    public class RTD
    {
        public int ThrottleInterval { get; set; } = 2000;
        /// <summary>
        /// RefreshData and RestartServers have empty bodies in this stub, so no RTD server is asked
        /// for anything; in Excel, RefreshData requests new values from the RTD servers and
        /// RestartServers reconnects them.
        /// </summary>
        public void RefreshData() { }
        public void RestartServers() { }
    }

    public class WorksheetFunction
    {
        /// <summary>Cells holding neither a value nor a formula, or an empty string.</summary>
        public double CountBlank(Range Arg1)
        {
            return Arg1.CellsOf().Count(c => Arg1.Worksheet.IsBlank(c.Item1, c.Item2));
        }
    }

    public class Workbooks : IEnumerable
    {
        private readonly Application _app;
        private readonly List<Workbook> _books = new List<Workbook>();
        private int _newCount;
        internal Workbooks(Application app) { _app = app; }

        public int Count => _books.Count;
        public Workbook this[int index] => _books[index - 1];
        public IEnumerator GetEnumerator() => _books.ToList().GetEnumerator();
        internal Workbook Find(string name) => _books.FirstOrDefault(b => b.Name == name);

        /// <summary>A new workbook "BookN" with one sheet, made active.</summary>
        public Workbook Add(object Template = null)
        {
            // Template is ignored in this stub; in Excel it names a template file or a sheet type
            // that the new workbook is based on.
            var wb = new Workbook(_app, "Book" + (++_newCount));
            wb.Worksheets.Add();
            Activate(wb);
            return wb;
        }

        /// <summary>Opens a workbook saved by Workbook.SaveAs and raises WorkbookOpen.</summary>
        public Workbook Open(string Filename)
        {
            // Open reads only the plain XML that SaveAs in this stub writes, not Excel's workbook
            // file formats.
            var wb = new Workbook(_app, Path.GetFileName(Filename)) { FullName = Path.GetFullPath(Filename) };
            var doc = new XmlDocument();
            doc.Load(Filename);
            wb.Read(doc.DocumentElement);
            Activate(wb);
            _app.OnWorkbookOpen(wb);
            return wb;
        }

        internal void Activate(Workbook wb)
        {
            if (!_books.Contains(wb)) _books.Add(wb);
            if (_app.ActiveWorkbook != null && _app.ActiveWorkbook != wb)
                _app.OnWorkbookDeactivate(_app.ActiveWorkbook);
            _app.ActiveWorkbook = wb;
            // The selection moves to A1 on every activation in this stub, while Excel keeps each
            // sheet's last selection.
            _app.Selection = (wb.ActiveSheet as Worksheet)?.Range["A1"];
            _app.OnWorkbookActivate(wb);
        }

        internal void Remove(Workbook wb)
        {
            _books.Remove(wb);
            if (_app.ActiveWorkbook == wb)
            {
                _app.OnWorkbookDeactivate(wb);
                _app.ActiveWorkbook = _books.LastOrDefault();
                if (_app.ActiveWorkbook != null) _app.OnWorkbookActivate(_app.ActiveWorkbook);
            }
        }
    }

    public class Workbook
    {
        internal Workbook(Application app, string name)
        {
            Application = app; Name = name;
            Worksheets = new Sheets(this);
            Names = new Names(this);
            Styles = new Styles();
            CustomXMLParts = new Core.CustomXMLParts();
        }

        public Application Application { get; }
        public string Name { get; private set; }
        public string FullName { get; internal set; }
        public dynamic ActiveSheet { get; internal set; }
        public Sheets Worksheets { get; }
        public Sheets Sheets => Worksheets;
        public Names Names { get; }
        public Styles Styles { get; }
        public Core.CustomXMLParts CustomXMLParts { get; }

        internal Worksheet FindSheet(string name) => Worksheets.Cast<Worksheet>().FirstOrDefault(s => s.Name == name);

        public void Activate() => Application.Workbooks.Activate(this);

        /// <summary>Saves under the current file name, as Save does once the workbook has one.</summary>
        public void Save()
        {
            if (FullName == null) throw new InvalidOperationException("The workbook has no file yet: use SaveAs.");
            SaveAs(FullName);
        }

        /// <summary>Saves to a plain XML file; the name becomes the file's name, as Excel does.</summary>
        public void SaveAs(object Filename)
        {
            if (Application.OnWorkbookBeforeSave(this, false)) return;
            FullName = Path.GetFullPath(Filename.ToString());
            Name = Path.GetFileName(FullName);
            var doc = new XmlDocument();
            Write(doc.AppendChild(doc.CreateElement("Workbook")));
            doc.Save(FullName);
            Application.OnWorkbookAfterSave(this);
        }

        /// <summary>Closes the workbook unless the add-in cancels.</summary>
        public void Close(object SaveChanges = null)
        {
            // SaveChanges is ignored in this stub, so closing never saves, while in Excel true
            // saves the workbook first.
            if (Application.OnWorkbookBeforeClose(this)) return;
            Application.Workbooks.Remove(this);
        }

        private void Write(XmlNode root)
        {
            XmlDocument doc = root.OwnerDocument;
            foreach (Worksheet ws in Worksheets)
                ws.Write((XmlElement)root.AppendChild(doc.CreateElement("Sheet")));
            foreach (Name n in Names)
            {
                var e = (XmlElement)root.AppendChild(doc.CreateElement("Name"));
                e.SetAttribute("Name", n.Name); e.SetAttribute("RefersTo", n.RefersTo);
            }
            foreach (Core.CustomXMLPart p in CustomXMLParts)
                root.AppendChild(doc.CreateElement("Part")).InnerText = p.XML;
        }

        internal void Read(XmlElement root)
        {
            foreach (XmlElement e in root.SelectNodes("Sheet"))
                Worksheets.Add(e.GetAttribute("Name")).Read(e);
            foreach (XmlElement e in root.SelectNodes("Name"))
                Names.Add(e.GetAttribute("Name"), e.GetAttribute("RefersTo"));
            foreach (XmlElement e in root.SelectNodes("Part"))
                CustomXMLParts.Add(e.InnerText);
            ActiveSheet = Worksheets.Cast<object>().FirstOrDefault();
        }
    }

    public class Sheets : IEnumerable
    {
        private readonly Workbook _wb;
        private readonly List<Worksheet> _sheets = new List<Worksheet>();
        internal Sheets(Workbook wb) { _wb = wb; }

        public int Count => _sheets.Count;
        /// <summary>
        /// A sheet name that is not found gives null in this stub, unlike Excel, which raises an
        /// error.
        /// </summary>
        public object this[object index] => index is string s ? _wb.FindSheet(s) : _sheets[Convert.ToInt32(index) - 1];
        public IEnumerator GetEnumerator() => _sheets.ToList().GetEnumerator();

        /// <summary>A new sheet "SheetN", made active; raises WorkbookNewSheet once the workbook is open.</summary>
        public Worksheet Add(string name = null)
        {
            int n = _sheets.Count + 1;
            while (name == null || _wb.FindSheet(name) != null)
                name = "Sheet" + n++;
            var ws = new Worksheet(_wb, name);
            _sheets.Add(ws);
            _wb.ActiveSheet = ws;
            if (_wb.Application.Workbooks.Cast<Workbook>().Contains(_wb))
                _wb.Application.OnWorkbookNewSheet(_wb, ws);
            return ws;
        }

        internal void Remove(Worksheet ws)
        {
            _sheets.Remove(ws);
            if (_wb.ActiveSheet == ws) _wb.ActiveSheet = _sheets.FirstOrDefault();
        }
    }

    public class Names : IEnumerable
    {
        private readonly Workbook _wb;
        private readonly List<Name> _names = new List<Name>();
        internal Names(Workbook wb) { _wb = wb; }

        public int Count => _names.Count;
        public IEnumerator GetEnumerator() => _names.ToList().GetEnumerator();
        internal Name Find(string name) => _names.FirstOrDefault(n => n.Name == name);

        public Name Item(object Index, object IndexLocal = null, object RefersTo = null)
        {
            // IndexLocal and RefersTo are ignored in this stub, so Index is required; Excel can
            // look a name up by either of them when Index is omitted.
            return Find(Index.ToString()) ?? throw new ArgumentException("No such name: " + Index);
        }

        /// <summary>Defines or redefines a workbook name; RefersTo is "=Sheet1!$A$1".</summary>
        public Name Add(string Name, string RefersTo)
        {
            Find(Name)?.Delete();
            var n = new WorkbookName(_wb, Name, RefersTo);
            _names.Add(n);
            return n;
        }

        internal void Remove(Name n) => _names.Remove(n);
    }

    /// <summary>A workbook name (an interface, as in Excel's object model, so it may hold a Name member).</summary>
    public interface Name
    {
        string Name { get; }
        string RefersTo { get; }
        Range RefersToRange { get; }
        void Delete();
    }

    internal class WorkbookName : Name
    {
        private readonly Workbook _wb;
        internal WorkbookName(Workbook wb, string name, string refersTo) { _wb = wb; Name = name; RefersTo = refersTo; }

        public string Name { get; }
        public string RefersTo { get; internal set; }
        public Range RefersToRange => _wb.Application.get_Range(ExternalRef());
        public void Delete() => _wb.Names.Remove(this);

        private string ExternalRef()
        {
            string s = RefersTo.TrimStart('=');
            if (s.Contains("#REF!")) throw new InvalidOperationException("The name refers to a deleted range.");
            int bang = s.LastIndexOf('!');
            return "[" + _wb.Name + "]" + s.Substring(0, bang).Trim('\'') + s.Substring(bang);
        }

        /// <summary>A deleted sheet leaves "#REF!" in place of its name, as Excel does.</summary>
        internal void SheetDeleted(string sheet)
        {
            string s = RefersTo.TrimStart('=');
            int bang = s.LastIndexOf('!');
            if (bang > 0 && s.Substring(0, bang).Trim('\'') == sheet)
                RefersTo = "=#REF!" + s.Substring(bang);
        }
    }

    public class Styles : IEnumerable
    {
        private readonly List<Style> _styles = new List<Style>();
        public IEnumerator GetEnumerator() => _styles.ToList().GetEnumerator();
        /// <summary>
        /// The collection starts empty in this stub, so built-in styles that every Excel workbook
        /// has, such as Normal, are not found and throw.
        /// </summary>
        public Style this[object Index] => _styles.FirstOrDefault(s => s.Name == Index.ToString()) ?? throw new ArgumentException("No such style: " + Index);
        /// <summary>
        /// BasedOn is ignored in this stub; in Excel it is a range whose formatting the new style
        /// copies.
        /// </summary>
        public Style Add(string Name, object BasedOn = null)
        {
            if (_styles.Any(s => s.Name == Name)) throw new ArgumentException("The style exists: " + Name);
            var s = new Style(Name);
            _styles.Add(s);
            return s;
        }
    }
}
