/*
 * Checks the add-in's rules that need no worksheet: formula splitting and reference checks on
 * AppX, finding a table name at the end of a text, a field's lag and function wrapping, a history
 * table's XML round trip, and the function catalogue read from XML with the RTD call strings it
 * builds. The catalogue test switches the current culture to German and restores it in finally, so
 * a failed assertion cannot leave the comma-decimal format for later tests.
 */
using System.Xml;
using Xunit;

namespace VelneDex.Tests
{
    /// <summary>The rules that need no cells.</summary>
    public class CoreTests
    {
        [Fact]
        public void SplitFuncAndSplitParamsKeepNestingAndQuotes()
        {
            // The middle part keeps G(b) with its closing bracket, so matching counts nesting
            // instead of stopping at the first ')'.
            Assert.Equal(new[] { "=F(", "a,G(b)", ")+1" }, AppX.SplitFunc("=F(a,G(b))+1", "F"));
            Assert.Null(AppX.SplitFunc("=G(a)", "F"));
            // Commas inside quotes or brackets don't split, and the space after the first comma is
            // trimmed.
            Assert.Equal(new[] { "a", "\"b,c\"", "f(d,e)" }, AppX.SplitParams("a, \"b,c\",f(d,e)", ','));
        }

        [Fact]
        public void ValidRefRejectsDeletedReferences()
        {
            Assert.True(AppX.ValidRef("=Sheet1!$A$1"));
            Assert.False(AppX.ValidRef("=Sheet1!#REF!"));
        }

        [Fact]
        public void ExtractNameFindsTheTableNameAtTheEnd()
        {
            Assert.Equal("PxQ4610212345", EvvorioRange.ExtractName("Double-click to modify table PxQ4610212345"));
            Assert.Equal("PxChart_12", EvvorioRange.ExtractName("Sheet1!PxChart_12"));
            // A PxQ name followed by more words gives null: the name must close the text.
            Assert.Null(EvvorioRange.ExtractName("PxQ12 is mine"));
        }

        [Fact]
        public void FieldLagWrapsTheFieldAndReadsBack()
        {
            var fld = new PxField("Close");
            // Lag −2 rewrites sBegFun to LAG(Close( and Lag reads −2 back out of it.
            fld.Lag = -2;
            Assert.Equal("LAG(Close(", fld.sBegFun);
            Assert.Equal(-2, fld.Lag);
            Assert.Equal("Close", fld.FidWithoutLag);
            // The fid inside an AVG(Close( wrapper is not dug out when the field's own name is
            // empty.
            Assert.Equal("", new PxField("", "AVG(Close(", "),5)").FidWithoutLag);

            var fun = new PxField("", "x", "y");
            // ParseFun splits a concatenated string formula at its cell reference: the text before
            // &B3& becomes sBegFun and the text after it becomes sEndFun, replacing x and y.
            Assert.True(fun.ParseFun("=\"AVG(\"&B3&\",5)\""));
            Assert.Equal("AVG(", fun.sBegFun);
            Assert.Equal(",5)", fun.sEndFun);
        }

        [Fact]
        public void HistoryTableStoresAndLoadsBack()
        {
            var table = new TableHistory { Layout = "V", m_nDesc = 1, m_bShowAvg = true, m_sBlankCode = "NA" };
            var sym = new PxSym("CL@1", "1/32", "crude", description: "Crude Oil front month");
            // The currency pair comes back as US->EU through sCnvrtText.
            sym.SetCurrency("US", "EU");
            sym.m_Fields.Add(new PxField("Close", "", "", "Price"));
            table.m_data.m_Syms.Add(sym);
            // Weekly and Newest go in as strings; after loading, the unit reads WEEKLY in capitals
            // and Newest becomes m_bNewest.
            table.m_interval = new PxInterval("Weekly", "1", 2, "Newest", new List<double> { 45000, 45014 }, PxInterval.DayEnum.WeekDays, RangeEnum.FixedRange);
            table.m_anchor = new EvvorioRange();

            var doc = new XmlDocument();
            table.StoreXml(doc.AppendChild(doc.CreateElement("T")));
            var back = new TableHistory();
            back.LoadXml(doc.DocumentElement);

            Assert.Equal("V", back.Layout);
            Assert.Equal(1, back.m_nDesc);
            Assert.True(back.m_bShowAvg);
            Assert.Equal("NA", back.m_sBlankCode);
            Assert.Equal("CL@1", back.m_data.m_Syms[0].Symbol);
            Assert.Equal("US->EU", back.m_data.m_Syms[0].sCnvrtText);
            // Comparing the three strings as one array also catches a swap between them.
            Assert.Equal(new[] { "Crude Oil front month", "1/32", "crude" },
                         new[] { back.m_data.m_Syms[0].sDescription, back.m_data.m_Syms[0].Fraction, back.m_data.m_Syms[0].UserLabel });
            Assert.Equal("Price", back.m_data.m_Syms[0].m_Fields[0].DataType);
            Assert.Equal("WEEKLY", back.m_interval.m_sItvl);
            Assert.True(back.m_interval.m_bNewest);
            Assert.Equal(new List<double> { 45000, 45014 }, back.m_interval.m_dDateList);
            Assert.Equal(PxInterval.DayEnum.WeekDays, back.m_interval.m_days);
        }

        [Fact]
        public void CatalogueKeepsOnlyFunctionsOpenToRtd()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<Defs><Formats><Kind><!-- averages --><F value='Simple'/><F value='Exp'/></Kind></Formats>" +
                        "<Function name='Moving Average' mnemonic='MA' attribs='32'><ArgList>" +
                        "<Arg name='Period' type='Integer' value='10' min='1' max='500'/>" +
                        "<Arg name='Kind' type='Kind' value='0'/></ArgList></Function>" +
                        "<Function name='Envelope' mnemonic='ENV' attribs='32'><ArgList>" +
                        "<Arg name='Width' type='Real' value='2' min='0' max='10'/></ArgList>" +
                        "<BandList><Band Name='Upper'/><Band Name='Lower'/></BandList></Function>" +
                        "<Function name='Hidden' mnemonic='HID' attribs='1'/></Defs>");
            var parse = new XmlParse(doc.DocumentElement, true);

            // Hidden, whose attribs are 1 rather than 32, is left out; MA and ENV keep document
            // order.
            Assert.Equal(new[] { "MA", "ENV" }, parse.m_listFuns.Select(f => f.m_strMnemonic));
            // Symbol is put ahead of the arguments declared in ArgList.
            Assert.Equal(new[] { "Symbol", "Period", "Kind" }, parse.m_listFuns[0].m_listArgs.Select(a => a.m_strName));

            // A study's call: arguments stay in the invariant form on a comma-decimal system, and
            // one argument more than the slots left beside Symbol and Band is refused.
            XmlFunction env = parse.m_listFuns[1];
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Equal("\"ENV(CL@1,1.5,1)\"", env.RtdSymbolGet("CL@1", new[] { "1.5" }, 1));
                Assert.Null(env.RtdSymbolGet("CL@1", new[] { "1.5", "1", "0" }, 1));
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }

            // A function that is no study and takes no arguments.
            doc.LoadXml("<Defs><Function name='Today' mnemonic='TODAY' attribs='32'/></Defs>");
            // A function with no symbol and no arguments still gets empty brackets inside the
            // quotes.
            Assert.Equal("\"TODAY()\"", new XmlParse(doc.DocumentElement, false).m_listFuns[0].RtdSymbolGet(null, null, 0u));
        }
    }
}
