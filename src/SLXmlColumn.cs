namespace ALVOVIA.SpreadsheetLight.Extensions
{
    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Spreadsheet;

    /// <summary>
    /// To map xml element and xml data type to an xml column in Table.
    /// </summary>
    public class SLXmlColumn
    {
        public SLXmlColumn()
        {
            // The type defaults to AnyType until a caller sets one.
            DataType = XmlDataValues.AnyType;
        }

        /// <summary>
        /// XPath expression. e.g. "/Records/Record/FirstName". 
        /// The preceding "/Records/Record" must be in sync with RootElement in XML map.
        /// </summary>
        public string XPath { get; set; }
        public XmlDataValues DataType { get; set; }
        /// <summary>
        /// 0-based position in the table's column list. An out-of-range value is skipped by
        /// MapXmlToTable.
        /// </summary>
        public int Index { get; set; }
    }
}
