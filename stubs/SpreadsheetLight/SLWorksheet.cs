// Stand-in for the SpreadsheetLight library, which no package registry here serves.
namespace SpreadsheetLight
{
    using ALVOVIA.SpreadsheetLight.Extensions;
    using DocumentFormat.OpenXml.Spreadsheet;
    using System.Collections.Generic;

    /// <summary>
    /// What a worksheet holds until the document is saved. Rows and columns are 1-based.
    /// </summary>
    internal class SLWorksheet
    {
        internal SortedDictionary<(int Row, int Column), (CellValues Type, string Text, uint Style)> Cells =
            new SortedDictionary<(int Row, int Column), (CellValues Type, string Text, uint Style)>();
        internal Dictionary<int, uint> ColumnStyles = new Dictionary<int, uint>();
        internal Dictionary<int, double> ColumnWidths = new Dictionary<int, double>();
        internal List<SLTable> Tables = new List<SLTable>();
        internal SLXmlCells XmlMappedCells { get; set; }
    }

    public class SLWorksheetStatistics
    {
        public int EndRowIndex { get; internal set; }
        public int EndColumnIndex { get; internal set; }
    }
}
