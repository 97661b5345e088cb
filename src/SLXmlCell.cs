namespace ALVOVIA.SpreadsheetLight.Extensions
{
    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Spreadsheet;

    /// <summary>
    /// A single worksheet cell bound to one XPath of an XML map. Row and column are 1-based, as
    /// passed to SLTool.ToCellReference.
    /// </summary>
    public class SLXmlCell
    {
        public SLXmlCell()
        {
            // The type defaults to AnyType until a caller sets one.
            DataType = XmlDataValues.AnyType;
        }

        /// <summary>
        /// XPath expression. e.g. "/Records/Record/FirstName". 
        /// The preceding "/Records/Record" must be in sync with RootElement in XML map.
        /// </summary>
        public string XPath { get; set; }
        public int RowIndex { get; set; }
        public int ColumnIndex { get; set; }
        public XmlDataValues DataType { get; set; }
    }
}
