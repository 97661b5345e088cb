// Stand-in for the SpreadsheetLight library, which no package registry here serves.
namespace SpreadsheetLight
{
    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Spreadsheet;
    using System.Collections.Generic;

    /// <summary>
    /// A table over a cell range, written as a table part of the worksheet when the document is saved.
    /// </summary>
    public class SLTable
    {
        public bool HasAutoFilter { get; set; } = true;
        internal string Reference { get; set; }
        internal StringValue StyleName { get; set; }
        internal List<SLTableColumn> TableColumns { get; } = new List<SLTableColumn>();
        internal EnumValue<TableValues> TableType { get; set; }
        internal UInt32Value ConnectionId { get; set; }
        internal BooleanValue TotalsRowShown { get; set; }

        /// <summary>
        /// Medium2 gives the built-in style TableStyleMedium2.
        /// </summary>
        public void SetTableStyle(SLTableStyleTypeValues TableStyle) => StyleName = "TableStyle" + TableStyle;
    }

    internal class SLTableColumn
    {
        internal string Name { get; set; }
        internal StringValue UniqueName { get; set; }
        internal bool HasXmlColumnProperties { get; set; }
        internal SLXmlColumnProperties XmlColumnProperties { get; set; }
    }

    internal class SLXmlColumnProperties
    {
        internal uint MapId { get; set; }
        internal string XPath { get; set; }
        internal XmlDataValues XmlDataType { get; set; }
    }

    public enum SLTableStyleTypeValues
    {
        Light9,
        Medium2
    }
}
