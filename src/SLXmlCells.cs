/*
 * Holds the cells and the map for single-cell XML mapping on a worksheet. AddXmlCells writes them
 * as a single-cell table part only when a map is set and the cell list is non-empty.
 */
namespace ALVOVIA.SpreadsheetLight.Extensions
{
    using DocumentFormat.OpenXml.Packaging;
    using SpreadsheetLight;
    using System.Collections.Generic;

    internal class SLXmlCells
    {
        /// <summary>
        /// A list of cells to assign XML mappings
        /// </summary>
        public List<SLXmlCell> Cells { get; set; }
        public SLXmlMap XmlMap { get; set; }

        internal void AddXmlCells(WorksheetPart worksheet)
        {
            if (this.XmlMap != null && this.Cells != null && this.Cells.Count > 0)
                new SLXmlMapper().GenerateSingleCellTablePart(worksheet, this.XmlMap, this.Cells);
        }
    }
}
