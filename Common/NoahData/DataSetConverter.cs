using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;

namespace NoahData
{
    /// <summary>
    /// Turns Noah XML into datasets, one a child element of the root, and sessions back into XML.
    /// </summary>
    public static class DataSetConverter
    {
        /// <summary>
        /// The Noah format each module's sessions are saved in; null keeps every module's own.
        /// </summary>
        public static IDictionary<ModuleId, short> PreferredDataFormats { get; set; }

        public static IEnumerable<IDataSet> LoadFromXML(XElement xml)
        {
            return xml?.Elements().Select(e => (IDataSet)new XmlDataSet { Xml = e }).ToList();
        }

        /// <summary>
        /// A root element marked with the format, holding the session's XML datasets, as a stream
        /// that is read from its start.
        /// </summary>
        public static Stream ConvertToXML(ISession session, out XElement xml, short format)
        {
            xml = new XElement("DataSets", new XAttribute("Format", format), session.OfType<XmlDataSet>().Select(d => d.Xml));
            var stream = new MemoryStream();
            xml.Save(stream);
            stream.Position = 0;
            return stream;
        }
    }

    public class XmlDataSet : IDataSet
    {
        public XElement Xml { get; set; }
    }
}
