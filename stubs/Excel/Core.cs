// Stand-in for Office's shared object model (Microsoft.Office.Core) and Excel's RTD interfaces:
// only what the add-in uses. Custom XML parts are kept in memory with their workbook.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;

namespace Microsoft.Office.Core
{
    public enum MsoShapeType { msoChart = 3 }
    public enum MsoTriState { msoTrue = -1, msoFalse = 0 }
    public enum MsoChartElementType { msoElementChartTitleAboveChart = 2 }

    /// <summary>What an add-in hands Office for its ribbon: the ribbon XML, whose onAction names its callbacks.</summary>
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    /// <summary>The ribbon control a callback is called for.</summary>
    public interface IRibbonControl
    {
        string Id { get; }
    }

    public class CustomXMLParts : IEnumerable
    {
        private readonly List<CustomXMLPart> _parts = new List<CustomXMLPart>();
        public int Count => _parts.Count;
        public IEnumerator GetEnumerator() => _parts.ToList().GetEnumerator();

        /// <summary>Adds a part holding the given XML; it must be well formed.</summary>
        public CustomXMLPart Add(string XML = null, object SchemaCollection = null)
        {
            var doc = new XmlDocument();
            doc.LoadXml(XML);
            var part = new CustomXMLPart(this, doc);
            _parts.Add(part);
            return part;
        }
        internal void Remove(CustomXMLPart p) => _parts.Remove(p);
    }

    public class CustomXMLPart
    {
        private readonly CustomXMLParts _owner;
        private readonly XmlDocument _doc;
        internal CustomXMLPart(CustomXMLParts owner, XmlDocument doc) { _owner = owner; _doc = doc; }
        public CustomXMLNode DocumentElement => new CustomXMLNode(_doc.DocumentElement);
        public string XML => _doc.OuterXml;
        public void Delete() => _owner.Remove(this);
    }

    public class CustomXMLNode
    {
        private readonly XmlElement _e;
        internal CustomXMLNode(XmlElement e) { _e = e; }
        public string BaseName => _e.LocalName;
        public string XML => _e.OuterXml;
    }
}

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>The callback an RTD server is handed by ServerStart to say that updates wait.</summary>
    [ComImport, Guid("A43788C1-D91B-11D3-8F39-00C04F3651B8"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IRTDUpdateEvent
    {
        void UpdateNotify();
        int HeartbeatInterval { get; set; }
        void Disconnect();
    }

    /// <summary>An RTD server: the data server implements it.</summary>
    [ComImport, Guid("EC0E6191-DB51-11D3-8F3E-00C04F3651B8"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IRtdServer
    {
        int ServerStart(IRTDUpdateEvent CallbackObject);
        object ConnectData(int TopicID, ref Array Strings, ref bool GetNewValues);
        Array RefreshData(ref int TopicCount);
        void DisconnectData(int TopicID);
        int Heartbeat();
        void ServerTerminate();
    }
}
