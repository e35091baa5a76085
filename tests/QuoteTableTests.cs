using System.Windows.Forms;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;

namespace VelneDex.Tests
{
    /// <summary>A quote table written by the add-in's own code on the Excel stand-in.</summary>
    public class QuoteTableTests
    {
        private static TableQuote NewQuoteTable(Excel.Range at, int nDesc = 1)
        {
            // Layout "H" puts symbols across row 2 and field names down column B.
            var table = new TableQuote(at, nDesc) { Layout = "H" };
            table.m_data = new PxQuoteData(new List<PxSym> { new PxSym("CL@1"), new PxSym("NG@1") },
                                           new List<PxField> { new PxField("Last"), new PxField("Volume") });
            return table;
        }

        [Fact]
        public void UpdateWritesSymbolsFieldsAndRtdFormulas()
        {
            Excel.Worksheet ws = Host.NewWorkbook();
            TableQuote table = NewQuoteTable(ws.Range["B2"]);

            // Update writes the cells, and AddTable is what makes GetTable find the table.
            Assert.True(table.Update(null));
            AppX.AddTable(table);

            Assert.StartsWith("=\"Quotes\"&IF(IFERROR(RTD(", (string)ws.Range["B2"].Formula);
            Assert.Equal("Description", ws.Range["B3"].Formula);
            Assert.Equal("Last", ws.Range["B4"].Formula);
            Assert.Equal("Volume", ws.Range["B5"].Formula);
            Assert.Equal("CL@1", ws.Range["C2"].Formula);
            Assert.Equal("NG@1", ws.Range["D2"].Formula);
            // A missing description shows "-" and a missing number shows 0. Because $B5 pins only
            // the column, the formula can be filled across.
            Assert.Matches("^=IFERROR\\(RTD\\(\".*\", \"\", \"QUOTE\", \\$C\\$2, \"Description\"\\),\"-\"\\)$", (string)ws.Range["C3"].Formula);
            Assert.Matches("^=IFERROR\\(RTD\\(\".*\", \"\", \"QUOTE\", \\$D\\$2, \\$B5\\),0\\)$", (string)ws.Range["D5"].Formula);
            Assert.StartsWith("PxQ", table.m_anchor.Name);
            Assert.Equal("=Sheet1!$B$2", AppX.GetWB().Names.Item(table.m_anchor.Name).RefersTo);
            // The comment ends with the table name, which is what ExtractName reads back.
            Assert.Equal("Double-click to modify table " + table.m_anchor.Name, ws.Range["B2"].Comment.Text());
            Assert.Same(table, AppX.GetTable(ws.Range["B2"]));
        }

        [Fact]
        public void WithNoDescriptionRowFieldsAndRateShareTheirDataRows()
        {
            Excel.Worksheet ws = Host.NewWorkbook();
            TableQuote table = NewQuoteTable(ws.Range["B2"], 0);
            table.m_data.m_Syms[0].SetCurrency("USD", "EUR");
            table.m_data.m_Fields[0].DataType = "Price";

            Assert.True(table.Update(null));

            // With no description row, the Rate and Currency rows follow the field rows.
            Assert.Equal(new[] { "Last", "Volume", "Rate", "Currency" }, new[] { "B3", "B4", "B5", "B6" }.Select(a => ws.Range[a].Formula));
            // A Price field of a converted symbol is multiplied by that symbol's rate in row 5.
            Assert.EndsWith("$B3),0) * $C5", (string)ws.Range["C3"].Formula);
            Assert.Contains("$C6, \"Last\"", (string)ws.Range["C5"].Formula);
            // FindFlds reads the fields back from the sheet, and the Rate and Currency rows are
            // not counted among them.
            table.FindFlds();
            Assert.Equal(new[] { "Last", "Volume" }, table.m_data.m_Fields.Select(f => f.FidName));
        }

        [Fact]
        public void StoredPartBringsTheTableBack()
        {
            Excel.Worksheet ws = Host.NewWorkbook();
            TableQuote table = NewQuoteTable(ws.Range["B2"]);
            table.Update(null);
            AppX.AddTable(table);

            AppX.StoreXmlPart();
            // An entry of a table type this version does not know, as a later version may store.
            Office.CustomXMLPart part = AppX.FindXmlPart(AppX.GetWB());
            // Loading must skip the entry of an unknown type and still restore the quote table.
            string xml = part.XML.Replace("<Anch>", "<Anch><PxZ0 Type=\"TableLater\" />");
            part.Delete();
            AppX.GetWB().CustomXMLParts.Add(xml, Type.Missing);
            // With the dictionary cleared, the table can only come back from the stored part.
            AppX.m_WBDict.Clear();
            AppX.LoadXmlPart();

            var back = Assert.IsType<TableQuote>(AppX.GetTable(ws.Range["B2"]));
            Assert.Equal(table.m_anchor.Name, back.m_anchor.Name);
            Assert.Single(AppX.m_WBDict[AppX.GetWBName()]);
            Assert.Equal(new[] { "CL@1", "NG@1" }, back.m_data.m_Syms.Select(s => s.Symbol));
            Assert.Equal(new[] { "Last", "Volume" }, back.m_data.m_Fields.Select(f => f.FidName));
            Assert.Equal(2, back.GetCell(0, 0).Row);
            Assert.Equal(2, back.GetCell(0, 0).Column);
            // Loading consumes the part, which leaves the workbook with none.
            Assert.Empty(AppX.GetWB().CustomXMLParts);
        }

        [Fact]
        public void UpdateRefusesToOverwriteCells()
        {
            Excel.Worksheet ws = Host.NewWorkbook();
            ws.Range["D4"].Formula = "mine";
            TableQuote table = NewQuoteTable(ws.Range["B2"]);

            // Message boxes are recorded and answered with OK.
            List<string> boxes = Host.Answer(DialogResult.OK);
            Assert.False(table.Update(null));

            Assert.Contains(boxes, b => b.Contains("would overwrite non-empty cells"));
            Assert.Equal("mine", ws.Range["D4"].Formula);
            // A refused update writes nothing, not even the anchor cell.
            Assert.Equal("", ws.Range["B2"].Formula);
        }
    }
}
