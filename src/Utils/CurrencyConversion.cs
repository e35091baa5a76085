/*
 * Maps pairs of currency codes to quote symbol strings and parses such symbols back into a pair.
 * Symbol builds a string either from a scaling expression for "Cents" or by finding the uppercased
 * six-letter pair in one of three static tables and adding that table's suffix or mapped value.
 * IsValidCurr runs the same table lookup as a yes/no check. ParseCurrStr and UpdBCN write the
 * source and destination codes onto a PxSym, and ConstantFactor reads back the number after the
 * '*' in a scaling expression. The only shared state is the static tables, which are never changed
 * after they are set up.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace VelneDex.Utils
{
    /// <summary>
    /// Holds only static members, so nothing has to be created or set up before any of its methods
    /// are called.
    /// </summary>
    class CurrencyConversion
    {
        /// <summary>
        /// Uppercase pair codes that Symbol turns into "&lt;pair&gt;.COMP". Most entries are two
        /// three-letter codes, and a few have a two-letter tail such as "SN", "TN" or "ON". Array
        /// Contains uses ordinal, case-sensitive equality, so callers must uppercase the key first.
        /// Looking up "EURUSD" finds its entry, but "eurusd" does not.
        /// </summary>
        static string[] TenforeComp = new string[]{"AEDAUD","AEDCAD","AEDCHF","AEDDKK","AEDEUR","AEDGBP",
            "AEDINR","AEDJOD","AEDJPY","AEDKWD","AEDNOK","AEDNZD","AEDOMR","AEDPKR","AEDQAR","AEDSAR",
            "AEDSEK","AEDSGD","AEDUSD","AEDZAR","AFNEUR","AFNUSD","ALLEUR","ALLGBP","ALLUSD","AMDEUR",
            "AMDUSD","ARSAUD","ARSBRL","ARSCAD","ARSCHF","ARSEUR","ARSGBP","ARSHKD","ARSHUF","ARSJPY",
            "ARSMXN","ARSSGD","ARSUSD","ARSZAR","AUDAED","AUDARS","AUDBRL","AUDCAD","AUDCHF","AUDCNH",
            "AUDCNY","AUDCZK","AUDDKK","AUDEUR","AUDFJD","AUDGBP","AUDHKD","AUDHUF","AUDIDR","AUDILS",
            "AUDINR","AUDJPY","AUDJPYSN","AUDJPYTN","AUDKRW","AUDMXN","AUDMYR","AUDNOK","AUDNZD",
            "AUDNZDSN","AUDNZDTN","AUDPGK","AUDPHP","AUDPKR","AUDPLN","AUDSDR","AUDSEK","AUDSGD",
            "AUDTHB","AUDTRY","AUDTWD","AUDUSD","AUDUSDON","AUDUSDSN","AUDUSDTN","AUDZAR","AWGUSD",
            "AZNEUR","AZNUSD","BAMEUR","BAMUSD","BBDEUR","BBDGBP","BBDUSD","BDTEUR","BDTGBP","BDTJPY",
            "BDTUSD","BGNCHF","BGNCNY","BGNDKK","BGNEUR","BGNGBP","BGNPLN","BGNUSD","BHDEUR","BHDGBP",
            "BHDPKR","BHDUSD","BIFEUR","BIFGBP","BIFUSD","BMDEUR","BMDGBP","BMDUSD","BNDEUR","BNDGBP",
            "BNDUSD","BOBEUR","BOBUSD","BRLARS","BRLAUD","BRLCAD","BRLCHF","BRLCLP","BRLEUR","BRLGBP",
            "BRLHKD","BRLJPY","BRLKRW","BRLMXN","BRLRUB","BRLSEK","BRLSGD","BRLUSD","BRLZAR","BSDEUR",
            "BSDGBP","BSDUSD","BTNEUR","BWPCHF","BWPEUR","BWPGBP","BWPUSD","BWPZAR","BYREUR","BYRUSD",
            "BZDEUR","BZDGBP","BZDUSD","CADAED","CADARS","CADAUD","CADBRL","CADCHF","CADCNH","CADCNY",
            "CADCOP","CADDKK","CADEUR","CADGBP","CADHKD","CADIDR","CADILS","CADINR","CADISK","CADJPY",
            "CADJPYSN","CADJPYTN","CADKRW","CADKWD","CADMXN","CADMYR","CADNOK","CADNZD","CADPKR",
            "CADPLN","CADRUB","CADSDR","CADSEK","CADSGD","CADTHB","CADTRY","CADTWD","CADUAH","CADUSD",
            "CADZAR","CDFEUR","CDFUSD","CHFAED","CHFARS","CHFAUD","CHFBGN","CHFBRL","CHFBWP","CHFCAD",
            "CHFCNH","CHFCNY","CHFCZK","CHFDKK","CHFEUR","CHFGBP","CHFHKD","CHFHUF","CHFIDR","CHFILS",
            "CHFINR","CHFISK","CHFJPY","CHFJPYON","CHFJPYSN","CHFJPYTN","CHFKRW","CHFLVL","CHFMXN",
            "CHFMYR","CHFNOK","CHFNZD","CHFPKR","CHFPLN","CHFRON","CHFRUB","CHFSDR","CHFSEK","CHFSGD",
            "CHFSZL","CHFTHB","CHFTRY","CHFTWD","CHFUSD","CHFUZS","CHFZAR","CLPBRL","CLPCNY","CLPCOP",
            "CLPEUR","CLPGBP","CLPJPY","CLPPEN","CLPUSD","CNHAUD","CNHCAD","CNHCHF","CNHEUR","CNHGBP",
            "CNHHKD","CNHIDR","CNHINR","CNHJPY","CNHKRW","CNHMYR","CNHNOK","CNHNZD","CNHPHP","CNHSEK",
            "CNHSGD","CNHTHB","CNHTWD","CNHUSD","CNYAUD","CNYBGN","CNYCAD","CNYCHF","CNYCLP","CNYDKK",
            "CNYEUR","CNYGBP","CNYHKD","CNYIDR","CNYINR","CNYJPY","CNYKRW","CNYMYR","CNYNZD","CNYPLN",
            "CNYSDR","CNYSGD","CNYTHB","CNYTWD","CNYUSD","CNYZAR","COPCAD","COPCLP","COPDKK","COPEUR",
            "COPGBP","COPPLN","COPUSD","CRCEUR","CRCGBP","CRCUSD","CUPEUR","CUPGBP","CUPUSD","CVEEUR",
            "CVEUSD","CYPZAR","CZKAUD","CZKCHF","CZKDKK","CZKEUR","CZKGBP","CZKJPY","CZKMXN","CZKNOK",
            "CZKNZD","CZKPLN","CZKSEK","CZKUSD","DJFEUR","DJFGBP","DJFUSD","DKKAED","DKKAUD","DKKBGN",
            "DKKCAD","DKKCHF","DKKCNY","DKKCOP","DKKCZK","DKKEUR","DKKGBP","DKKHKD","DKKHUF","DKKINR",
            "DKKISK","DKKJPY","DKKLVL","DKKMXN","DKKMYR","DKKNOK","DKKNZD","DKKPHP","DKKPKR","DKKPLN",
            "DKKSDR","DKKSEK","DKKSGD","DKKTHB","DKKTRY","DKKTWD","DKKUAH","DKKUSD","DKKZAR","DOPEUR",
            "DOPGBP","DOPUSD","DZDEUR","DZDGBP","DZDUSD","EGPEUR","EGPGBP","EGPJPY","EGPPKR","EGPUSD",
            "ETBEUR","ETBGBP","ETBUSD","EURAED","EURAFN","EURALL","EURAMD","EURARS","EURAUD","EURAUDSN",
            "EURAUDTN","EURAZN","EURBAM","EURBBD","EURBDT","EURBGN","EURBHD","EURBIF","EURBMD","EURBND",
            "EURBOB","EURBRL","EURBSD","EURBTN","EURBWP","EURBYR","EURBZD","EURCAD","EURCADON","EURCADTN",
            "EURCDF","EURCHF","EURCHFON","EURCHFSN","EURCHFTN","EURCLP","EURCNH","EURCNY","EURCOP","EURCRC",
            "EURCUP","EURCVE","EURCZK","EURDJF","EURDKK","EURDKKON","EURDKKSN","EURDKKTN","EURDOP","EURDZD",
            "EUREGP","EURETB","EURFJD","EURGBP","EURGBPON","EURGBPSN","EURGBPTN","EURGHS","EURGMD","EURGNF",
            "EURGTQ","EURGYD","EURHKD","EURHNL","EURHRK","EURHTG","EURHUF","EURIDR","EURILS","EURINR","EURIQD",
            "EURIRR","EURISK","EURJMD","EURJOD","EURJPY","EURJPYON","EURJPYSN","EURJPYTN","EURKES","EURKHR",
            "EURKRW","EURKWD","EURKYD","EURKZT","EURLAK","EURLBP","EURLKR","EURLRD","EURLSL","EURLTL","EURLVL",
            "EURLYD","EURMAD","EURMDL","EURMGA","EURMKD","EURMMK","EURMOP","EURMRO","EURMUR","EURMVR","EURMWK",
            "EURMXN","EURMYR","EURMZN","EURNAD","EURNGN","EURNIO","EURNOK","EURNOKON","EURNOKSN","EURNOKTN",
            "EURNPR","EURNZD","EUROMR","EURPAB","EURPEN","EURPGK","EURPHP","EURPKR","EURPLN","EURPLNSN","EURPLNTN",
            "EURPYG","EURQAR","EURRON","EURRSD","EURRUB","EURRWF","EURSAR","EURSCR","EURSDG","EURSDR","EURSEK",
            "EURSEKON","EURSEKSN","EURSEKTN","EURSGD","EURSLL","EURSOS","EURSTD","EURSVC","EURSYP","EURSZL","EURTHB",
            "EURTJS","EURTND","EURTRY","EURTTD","EURTWD","EURTZS","EURUAH","EURUGX","EURUSD","EURUSDON","EURUSDSN",
            "EURUSDTN","EURUYU","EURUZS","EURVEF","EURVND","EURXAF","EURXOF","EURXPF","EURYER","EURZAR","EURZARSN",
            "EURZARTN","EURZMW","FJDAUD","FJDEUR","FJDGBP","FJDUSD","GBPAED","GBPALL","GBPARS","GBPAUD","GBPAUDTN",
            "GBPBBD","GBPBDT","GBPBGN","GBPBHD","GBPBIF","GBPBMD","GBPBND","GBPBRL","GBPBSD","GBPBWP","GBPBZD",
            "GBPCAD","GBPCADTN","GBPCHF","GBPCHFON","GBPCHFSN","GBPCHFTN","GBPCLP","GBPCNH","GBPCNY","GBPCOP",
            "GBPCRC","GBPCUP","GBPCZK","GBPDJF","GBPDKK","GBPDKKTN","GBPDOP","GBPDZD","GBPEGP","GBPETB","GBPEUR",
            "GBPEURTN","GBPFJD","GBPGHS","GBPGMD","GBPGTQ","GBPHKD","GBPHNL","GBPHRK","GBPHTG","GBPHUF","GBPIDR",
            "GBPILS","GBPINR","GBPIQD","GBPIRR","GBPISK","GBPJMD","GBPJOD","GBPJPY","GBPJPYTN","GBPKES","GBPKRW",
            "GBPKWD","GBPKYD","GBPKZT","GBPLBP","GBPLKR","GBPLTL","GBPLVL","GBPMAD","GBPMOP","GBPMRO","GBPMUR",
            "GBPMVR","GBPMWK","GBPMXN","GBPMYR","GBPMZN","GBPNAD","GBPNGN","GBPNIO","GBPNOK","GBPNOKTN","GBPNZD",
            "GBPOMR","GBPPAB","GBPPEN","GBPPGK","GBPPHP","GBPPKR","GBPPLN","GBPPYG","GBPQAR","GBPRON","GBPRSD",
            "GBPRUB","GBPSAR","GBPSCR","GBPSDR","GBPSEK","GBPSEKSN","GBPSEKTN","GBPSGD","GBPSZL","GBPTHB","GBPTND",
            "GBPTRY","GBPTTD","GBPTWD","GBPTZS","GBPUAH","GBPUGX","GBPUSD","GBPUSDON","GBPUSDSN","GBPUSDTN","GBPVND",
            "GBPXAF","GBPXCD","GBPXOF","GBPXPF","GBPZAR","GBPZMW","GELUSD","GHSEUR","GHSGBP","GHSUSD","GHSZAR","GMDEUR",
            "GMDGBP","GMDUSD","GNFEUR","GNFUSD","GTQEUR","GTQGBP","GTQUSD","GYDEUR","HKDARS","HKDAUD","HKDBRL","HKDCAD",
            "HKDCHF","HKDCNH","HKDCNY","HKDDKK","HKDEUR","HKDGBP","HKDIDR","HKDINR","HKDJPY","HKDKRW","HKDMXN","HKDMYR",
            "HKDNZD","HKDPKR","HKDPLN","HKDSEK","HKDSGD","HKDTHB","HKDTWD","HKDUSD","HKDZAR","HNLEUR","HNLGBP","HNLUSD",
            "HRKEUR","HRKGBP","HRKPLN","HRKUSD","HTGEUR","HTGGBP","HTGUSD","HUFARS","HUFAUD","HUFCHF","HUFDKK","HUFEUR",
            "HUFGBP","HUFJPY","HUFNZD","HUFPLN","HUFUSD","IDRAUD","IDRCAD","IDRCHF","IDRCNH","IDRCNY","IDREUR","IDRGBP",
            "IDRHKD","IDRINR","IDRJPY","IDRKRW","IDRMYR","IDRNZD","IDRSGD","IDRTHB","IDRTWD","IDRUSD","IDRZAR","ILSAUD",
            "ILSCAD","ILSCHF","ILSEUR","ILSGBP","ILSJOD","ILSJPY","ILSPLN","ILSSEK","ILSUSD","INRAED","INRAUD","INRCAD",
            "INRCHF","INRCNH","INRCNY","INRDKK","INREUR","INRGBP","INRHKD","INRIDR","INRJPY","INRKRW","INRMYR","INRNOK",
            "INRNZD","INRPKR","INRSEK","INRSGD","INRTHB","INRTWD","INRUSD","INRZAR","IQDEUR","IQDGBP","IQDUSD","IRREUR",
            "IRRGBP","IRRJPY","IRRUSD","ISKCAD","ISKCHF","ISKDKK","ISKEUR","ISKGBP","ISKJPY","ISKNOK","ISKSEK","ISKUSD",
            "ISKXDR","JMDEUR","JMDGBP","JMDUSD","JODAED","JODEUR","JODGBP","JODILS","JODUSD","JPYAED","JPYARS","JPYAUD",
            "JPYBDT","JPYBRL","JPYCAD","JPYCHF","JPYCLP","JPYCNH","JPYCNY","JPYCZK","JPYDKK","JPYEGP","JPYEUR","JPYGBP",
            "JPYHKD","JPYHUF","JPYIDR","JPYILS","JPYINR","JPYIRR","JPYISK","JPYKRW","JPYLVL","JPYMXN","JPYMYR","JPYNGN",
            "JPYNOK","JPYNZD","JPYPHP","JPYPKR","JPYPLN","JPYRUB","JPYSDR","JPYSEK","JPYSGD","JPYTHB","JPYTRY","JPYTWD",
            "JPYUSD","JPYVND","JPYZAR","KESEUR","KESGBP","KESUSD","KESZAR","KGSUSD","KHREUR","KHRUSD","KMFUSD","KRWAUD",
            "KRWBRL","KRWCAD","KRWCHF","KRWCNH","KRWCNY","KRWEUR","KRWGBP","KRWHKD","KRWIDR","KRWINR","KRWJPY","KRWMYR",
            "KRWNZD","KRWRUB","KRWSEK","KRWSGD","KRWTHB","KRWTWD","KRWUSD","KRWZAR","KWDAED","KWDCAD","KWDEUR","KWDGBP",
            "KWDPKR","KWDUSD","KYDEUR","KYDGBP","KYDUSD","KZTEUR","KZTGBP","KZTUSD","LAKEUR","LAKUSD","LBPEUR","LBPGBP",
            "LBPUSD","LKREUR","LKRGBP","LKRUSD","LRDEUR","LRDUSD","LSLEUR","LSLUSD","LSLZAR","LTLEUR","LTLGBP","LTLLVL",
            "LTLPLN","LTLUSD","LVLCHF","LVLDKK","LVLEUR","LVLGBP","LVLJPY","LVLLTL","LVLNOK","LVLRUB","LVLSEK","LVLUSD",
            "LYDEUR","LYDUSD","MADEUR","MADGBP","MADUSD","MDLEUR","MDLUSD","MGAEUR","MGAUSD","MKDEUR","MKDUSD","MMKEUR",
            "MMKUSD","MOPEUR","MOPGBP","MOPUSD","MROEUR","MROGBP","MROUSD","MUREUR","MURGBP","MURUSD","MURZAR","MVREUR",
            "MVRGBP","MVRUSD","MWKEUR","MWKGBP","MWKUSD","MWKZAR","MXNARS","MXNAUD","MXNBRL","MXNCAD","MXNCHF","MXNCZK",
            "MXNDKK","MXNEUR","MXNGBP","MXNHKD","MXNJPY","MXNNZD","MXNSGD","MXNUSD","MXNZAR","MYRAUD","MYRCAD","MYRCHF",
            "MYRCNH","MYRCNY","MYRDKK","MYREUR","MYRGBP","MYRHKD","MYRIDR","MYRINR","MYRJPY","MYRKRW","MYRNZD","MYRPKR",
            "MYRSGD","MYRTHB","MYRTWD","MYRUSD","MYRZAR","MZNEUR","MZNGBP","MZNUSD","MZNZAR","NADEUR","NADGBP","NADUSD",
            "NADZAR","NGNEUR","NGNGBP","NGNJPY","NGNUSD","NIOEUR","NIOGBP","NIOUSD","NOKAED","NOKAUD","NOKCAD","NOKCHF",
            "NOKCNH","NOKCZK","NOKDKK","NOKEUR","NOKGBP","NOKINR","NOKISK","NOKJPY","NOKLVL","NOKNZD","NOKPLN","NOKSEK",
            "NOKUSD","NOKZAR","NPREUR","NPRUSD","NZDAED","NZDAUD","NZDCAD","NZDCHF","NZDCNH","NZDCNY","NZDCZK","NZDDKK",
            "NZDEUR","NZDGBP","NZDHKD","NZDHUF","NZDIDR","NZDINR","NZDJPY","NZDKRW","NZDMXN","NZDMYR","NZDNOK","NZDPHP",
            "NZDPKR","NZDPLN","NZDSDR","NZDSEK","NZDSGD","NZDTHB","NZDTRY","NZDTWD","NZDUSD","NZDUSDON","NZDUSDSN",
            "NZDUSDTN","NZDZAR","OMRAED","OMREUR","OMRGBP","OMRPKR","OMRUSD","OMRZAR","PABEUR","PABGBP","PABUSD","PENCLP",
            "PENEUR","PENGBP","PENUSD","PGKAUD","PGKEUR","PGKGBP","PGKUSD","PHPAUD","PHPCNH","PHPDKK","PHPEUR","PHPGBP",
            "PHPJPY","PHPNZD","PHPUSD","PHPZAR","PKRAED","PKRAUD","PKRBHD","PKRCAD","PKRCHF","PKRDKK","PKREGP","PKREUR",
            "PKRGBP","PKRHKD","PKRINR","PKRJPY","PKRKWD","PKRMYR","PKRNZD","PKROMR","PKRQAR","PKRSAR","PKRSGD","PKRTHB",
            "PKRTWD","PKRUSD","PKRZAR","PLNAUD","PLNBGN","PLNCAD","PLNCHF","PLNCNY","PLNCOP","PLNCZK","PLNDKK","PLNEUR",
            "PLNGBP","PLNHKD","PLNHRK","PLNHUF","PLNILS","PLNJPY","PLNLTL","PLNNOK","PLNNZD","PLNRON","PLNRUB","PLNSEK",
            "PLNSGD","PLNTRY","PLNUAH","PLNUSD","PLNZAR","PYGEUR","PYGGBP","PYGUSD","PYGZAR","QARAED","QAREUR","QARGBP",
            "QARPKR","QARUSD","QARZAR","RONCHF","RONEUR","RONGBP","RONPLN","RONUSD","RSDEUR","RSDGBP","RSDUSD","RUBBRL",
            "RUBCAD","RUBCHF","RUBEUR","RUBGBP","RUBJPY","RUBKRW","RUBLVL","RUBPLN","RUBUSD","RWFEUR","RWFUSD","SARAED",
            "SAREUR","SARGBP","SARPKR","SARUSD","SCREUR","SCRGBP","SCRUSD","SDDUSD","SDGEUR","SDGUSD","SDRAUD","SDRCAD",
            "SDRCHF","SDRCNY","SDRDKK","SDREUR","SDRGBP","SDRJPY","SDRNZD","SDRUSD","SDRZAR","SEKAED","SEKAUD","SEKBRL",
            "SEKCAD","SEKCHF","SEKCNH","SEKCZK","SEKDKK","SEKEUR","SEKGBP","SEKHKD","SEKILS","SEKINR","SEKISK","SEKJPY",
            "SEKKRW","SEKLVL","SEKNOK","SEKNZD","SEKPLN","SEKSGD","SEKTWD","SEKUSD","SEKZAR","SGDAED","SGDARS","SGDAUD",
            "SGDBRL","SGDCAD","SGDCHF","SGDCNH","SGDCNY","SGDDKK","SGDEUR","SGDGBP","SGDHKD","SGDIDR","SGDINR","SGDJPY",
            "SGDKRW","SGDMXN","SGDMYR","SGDNZD","SGDPKR","SGDPLN","SGDSEK","SGDTHB","SGDTWD","SGDUSD","SGDZAR","SHPUSD",
            "SKKUSD","SLLEUR","SLLUSD","SOSEUR","SOSUSD","STDEUR","STDUSD","SVCEUR","SVCUSD","SYPEUR","SZLCHF","SZLEUR",
            "SZLGBP","SZLUSD","SZLZAR","THBAUD","THBCAD","THBCHF","THBCNH","THBCNY","THBDKK","THBEUR","THBGBP","THBHKD",
            "THBIDR","THBINR","THBJPY","THBKRW","THBMYR","THBNZD","THBPKR","THBSGD","THBTWD","THBUSD","THBZAR","TJSEUR","TMTUSD",
            "TNDEUR","TNDGBP","TNDUSD","TRYAUD","TRYCAD","TRYCHF","TRYDKK","TRYEUR","TRYGBP","TRYJPY","TRYNZD","TRYPLN",
            "TRYUSD","TRYZAR","TTDEUR","TTDGBP","TTDUSD","TWDAUD","TWDCAD","TWDCHF","TWDCNH","TWDCNY","TWDDKK","TWDEUR",
            "TWDGBP","TWDHKD","TWDIDR","TWDINR","TWDJPY","TWDKRW","TWDMYR","TWDNZD","TWDPKR","TWDSEK","TWDSGD","TWDTHB",
            "TWDUSD","TWDZAR","TZSEUR","TZSGBP","TZSUSD","TZSZAR","UAHCAD","UAHDKK","UAHEUR","UAHGBP","UAHPLN","UAHUSD",
            "UGXEUR","UGXGBP","UGXUSD","UGXZAR","USDAED","USDAEDSN","USDAEDTN","USDAFN","USDALL","USDAMD","USDARS",
            "USDARSSN","USDAUD","USDAUDSN","USDAWG","USDAZN","USDBAM","USDBBD","USDBDT","USDBGN","USDBHD","USDBHDSN",
            "USDBIF","USDBMD","USDBND","USDBOB","USDBRL","USDBRLSN","USDBSD","USDBWP","USDBYR","USDBZD","USDCAD",
            "USDCADON","USDCADTN","USDCDEON","USDCDETN","USDCDF","USDCHF","USDCHFON","USDCHFSN","USDCHFTN","USDCLP",
            "USDCLPSN","USDCNH","USDCNY","USDCOP","USDCOPSN","USDCRC","USDCUP","USDCVE","USDCZK","USDCZKON","USDCZKSN",
            "USDCZKTN","USDDJF","USDDKK","USDDKKSN","USDDKKTN","USDDOP","USDDZD","USDEGP","USDETB","USDEUR","USDFJD",
            "USDGBP","USDGBPON","USDGEL","USDGHS","USDGMD","USDGNF","USDGTQ","USDHKD","USDHKDON","USDHKDSN","USDHKDTN",
            "USDHNL","USDHRK","USDHTG","USDHUF","USDHUFSN","USDHUFTN","USDIDR","USDIDRON","USDIDRSN","USDIDRTN","USDILS",
            "USDINR","USDINRON","USDINRSN","USDIQD","USDIRR","USDISK","USDJMD","USDJOD","USDJPY","USDJPYON","USDJPYSN",
            "USDJPYTN","USDKES","USDKGS","USDKHR","USDKMF","USDKRW","USDKWD","USDKWDSN","USDKWDTN","USDKYD","USDKZT",
            "USDLAK","USDLBP","USDLKR","USDLRD","USDLSL","USDLTL","USDLVL","USDLYD","USDMAD","USDMADSN","USDMDL","USDMGA",
            "USDMKD","USDMMK","USDMOP","USDMRO","USDMUR","USDMVR","USDMWK","USDMXN","USDMXNSN","USDMYR","USDMZN","USDNAD",
            "USDNGN","USDNIO","USDNOK","USDNOKON","USDNOKSN","USDNOKTN","USDNPR","USDNZD","USDNZDSN","USDOMR","USDPAB",
            "USDPEN","USDPENSN","USDPGK","USDPHP","USDPHPON","USDPHPTN","USDPKR","USDPLN","USDPLNON","USDPLNSN","USDPLNTN",
            "USDPYG","USDQAR","USDQARSN","USDRON","USDRONTN","USDRSD","USDRUB","USDRWF","USDSAR","USDSARON","USDSARSN",
            "USDSARTN","USDSCR","USDSDD","USDSDDON","USDSDDSN","USDSDDTN","USDSDG","USDSDR","USDSEK","USDSEKON","USDSEKSN",
            "USDSEKTN","USDSGD","USDSGDON","USDSGDSN","USDSGDTN","USDSHP","USDSKK","USDSLL","USDSOS","USDSTD","USDSVC",
            "USDSYP","USDSZL","USDTHB","USDTHBSN","USDTHBTN","USDTMT","USDTND","USDTRY","USDTRYON","USDTRYTN","USDTTD",
            "USDTWD","USDTZS","USDUAH","USDUGX","USDUYU","USDUZS","USDVEF","USDVND","USDXAF","USDXCD","USDXOF","USDXPF",
            "USDYER","USDZAR","USDZARON","USDZARSN","USDZARTN","USDZMW","UYUEUR","UYUUSD","UYUZAR","UZSCHF","UZSEUR",
            "UZSUSD","VEFEUR","VEFUSD","VNDEUR","VNDGBP","VNDJPY","VNDUSD","VNDXAF","XAFEUR","XAFGBP","XAFUSD","XAFVND",
            "XCDGBP","XCDUSD","XDRISK","XOFEUR","XOFGBP","XOFUSD","XPFEUR","XPFGBP","XPFUSD","YEREUR","YERUSD","ZARAED",
            "ZARARS","ZARAUD","ZARBRL","ZARBWP","ZARCAD","ZARCHF","ZARCNY","ZARCYP","ZARDKK","ZAREUR","ZARGBP","ZARGHS",
            "ZARHKD","ZARIDR","ZARINR","ZARJPY","ZARKES","ZARKRW","ZARLSL","ZARMUR","ZARMWK","ZARMXN","ZARMYR","ZARMZN",
            "ZARNAD","ZARNOK","ZARNZD","ZAROMR","ZARPHP","ZARPKR","ZARPLN","ZARPYG","ZARQAR","ZARSDR","ZARSEK","ZARSGD",
            "ZARSZL","ZARTHB","ZARTRY","ZARTWD","ZARTZS","ZARUGX","ZARUSD","ZARUYU","ZARZMW","ZMWEUR","ZMWGBP","ZMWUSD",
            "ZMWZAR"};

        /// <summary>
        /// Second lookup table, checked only when the pair is not in TenforeComp. Symbol appends
        /// ".FXCM" to a match, so "XAUUSD" becomes "XAUUSD.FXCM".
        /// </summary>
        static string[] Forex = new string[]{"USDXAG","USDXAU","XAGUSD","XAUUSD"};
        /// <summary>
        /// Pairs that use the code "BCD" map to a complete symbol rather than taking a suffix.
        /// Symbol returns the mapped value as it stands, so "BCDUSD" gives "CADUSDDER.BOC".
        /// ParseCurrStr reverses this by turning "CAD" in a ".BOC" symbol back into "BCD". The
        /// dictionary uses the default case-sensitive comparer, so its keys must stay uppercase.
        /// </summary>
        static Dictionary<string,string> Other = new Dictionary<string, string>()
        {
            {"BCDUSD", "CADUSDDER.BOC"},
            {"USDBCD", "USDCADDER.BOC" }
        };
        /// <summary>
        /// Used only for the "Cents" checks in Symbol, so "cents", "CENTS" and "Cents" are treated
        /// the same way.
        /// </summary>
        static StringComparison IgnoreCase = StringComparison.InvariantCultureIgnoreCase;

        /// <summary>
        /// Returns a symbol for the pair, a scaling expression when either side is "Cents", or an
        /// empty string when nothing matches. Callers tell "no symbol" apart by the empty result.
        /// The "*" form is what ConstantFactor later splits and parses.
        /// </summary>
        internal static string Symbol(string strFrom, string strTo)
        {
            // The both-"Cents" case must be tested first. Otherwise the next branch would return
            // "Cents*100". An empty result here means no conversion is needed. The other two
            // branches also require the non-Cents side to be non-empty, so ("", "Cents") falls
            // through to the table lookup.
            if (strTo.Equals("Cents", IgnoreCase) && strFrom.Equals("Cents", IgnoreCase))
                return ""; //We have percent we just need Cents back
            else if (strTo.Equals("Cents", IgnoreCase) && strFrom != "")
                return strFrom + @"*100";
            else if (strFrom.Equals("Cents", IgnoreCase) && strTo != "")
                return strTo + @"*" + Utils.Numeric.SimpleNumber(0.01, CultureInfo.CurrentCulture,10);
            else
            {
                // Uppercases and joins the two codes before the lookups, because the tables hold
                // uppercase keys and compare case-sensitively. For example, ("eur", "usd") gives
                // "EURUSD", which matches TenforeComp and returns "EURUSD.COMP".
                var currr = strFrom.ToUpper() + strTo.ToUpper();
                // The tables are checked in a fixed order: TenforeComp, then Forex, then Other.
                // The first match decides the result.
                if (TenforeComp.Contains(currr))
                    return currr + ".COMP";
                else if (Forex.Contains(currr))
                    return currr + ".FXCM";
                else if (Other.ContainsKey(currr))
                    return Other[currr];
                // Reached when the pair is in none of the tables, for example ("ABC", "XYZ").
                return "";
            }
        }

        /// <summary>
        /// Does the same three-table lookup as the last branch of Symbol but has no "Cents"
        /// handling. So ("USD", "Cents") is false here, even though Symbol returns "USD*100" for
        /// it.
        /// </summary>
        internal static bool IsValidCurr(string strFrom, string strTo)
        {
            // Upper-cases for the same reason as in Symbol: the tables hold only uppercase keys.
            var currr = strFrom.ToUpper() + strTo.ToUpper();
            if (TenforeComp.Contains(currr))
                return true;
            else if (Forex.Contains(currr))
                return true;
            else if (Other.ContainsKey(currr))
                return true;

            return false;
        }

        /// <summary>
        /// Reads the two currency codes from the first six characters of a symbol that contains
        /// ".COMP", ".FXCM" or ".BOC", and stores them on pxSym. If no suffix is found, both codes
        /// are set to empty strings. The method returns true in every case, so callers cannot tell
        /// from the result whether parsing succeeded.
        /// </summary>
        internal static bool ParseCurrStr(string sCurr, PxSym pxSym)
        {
            // Marks a ".BOC" symbol, which later has "CAD" rewritten to "BCD" so it matches the
            // keys in Other.
            bool boc = false;

            string currsrc = "";
            string currdst = "";

            // The suffixes are searched in order ".COMP", ".FXCM", ".BOC", with a case-sensitive
            // match. Only the position of the first one found matters, and only as a "found" flag,
            // because the codes are always taken from the start of the string.
            int idx = sCurr.IndexOf(".COMP");
            if (idx == -1)
                idx = sCurr.IndexOf(".FXCM");
            if (idx == -1)
            {
                idx = sCurr.IndexOf(".BOC");
                if (idx > -1)
                {
                    boc = true;
                    // Unwraps a "LAG(...)" form by keeping the six characters after "LAG(". For
                    // example, "LAG(CADUSDDER.BOC)" becomes "CADUSD". idx still holds the position
                    // found in the wrapped string, so it only serves to show that ".BOC" was
                    // present.
                    if (sCurr.StartsWith("LAG(", StringComparison.InvariantCultureIgnoreCase) && sCurr.EndsWith(@")"))
                        sCurr = sCurr.Substring(4, 6);
                }
            }

            // Takes characters 0–2 as the source and 3–5 as the destination, and drops anything
            // after them. "EURUSDSN.COMP" gives "EUR" and "USD". A matched string shorter than six
            // characters makes Substring throw ArgumentOutOfRangeException.
            if (idx > -1)
            {
                currsrc = sCurr.Substring(0, 3);
                currdst = sCurr.Substring(3, 3);
            }

            // Turns "CADUSDDER.BOC" into source "BCD" and destination "USD", the same pair that
            // Other maps to that symbol. This lets a symbol built by Symbol parse back to its
            // original codes.
            if (boc)
            {
                if (currsrc == "CAD")
                    currsrc = "BCD";
                if (currdst == "CAD")
                    currdst = "BCD";
            }

            // Called even when no suffix matched, so pxSym's codes are overwritten with empty
            // strings in that case.
            pxSym.SetCurrency(currsrc, currdst);
            return true;
        }

        /// <summary>
        /// Replaces the code "BCN" with "BCD" on either side of pxSym's pair and leaves other codes
        /// unchanged. It always writes the pair back through SetCurrency, even when neither side
        /// was "BCN".
        /// </summary>
        internal static void UpdBCN(PxSym pxSym)
        {
            var currsrc = pxSym.CurrencySrc;
            var currdst = pxSym.CurrencyDst;
            if (currsrc == "BCN")
                currsrc = "BCD";
            if (currdst == "BCN")
                currdst = "BCD";

            pxSym.SetCurrency(currsrc, currdst);
        }

        /// <summary>
        /// Returns the number after the '*' in a scaling expression built by Symbol, for example
        /// 100 for "USD*100". It returns 0 when the string is not of that form.
        /// </summary>
        internal static double ConstantFactor(string strSymbol)
        {
            var separator = new char[] { '*' };
            var splitsym = strSymbol.Split(separator);

            // Exactly one '*' is required. A plain symbol such as "EURUSD.COMP" has one part, so
            // it returns 0, and "A*B*C" also returns 0.
            if (splitsym.Length != 2)
                return 0;

            double result = 0;
            // Parses with the current culture, which is the same culture Symbol passes when it
            // formats the 0.01 factor. A failed parse leaves the result at 0, the same value
            // returned for a malformed expression.
            if (!double.TryParse(splitsym[1], NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture.NumberFormat, out result))
                result = 0;

            return result;
        }
    }
}
