// Stand-in for the SpreadsheetLight library, which no package registry here serves. It holds only
// the members that this project calls, and writes and reads real .xlsx files through
// DocumentFormat.OpenXml.
namespace SpreadsheetLight
{
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Spreadsheet;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// A workbook held in memory until SaveAs. Its first worksheet is the one read and written.
    /// </summary>
    public class SLDocument
    {
        /// <summary>
        /// Cell format 0 is the default and 1 the built-in date format 14; the formats of
        /// SetColumnStyle follow from 2, with custom number formats from 164.
        /// </summary>
        private const uint DateStyle = 1;
        private const uint FirstCustomFormat = 164;
        private const double DefaultWidth = 9.140625;

        private readonly SpreadsheetDocument package;
        private readonly List<string> formats = new List<string>();
        internal WorkbookPart wbp;
        internal SLWorksheet slws = new SLWorksheet();

        /// <summary>
        /// A new workbook with one empty worksheet, Sheet1.
        /// </summary>
        public SLDocument()
        {
            package = SpreadsheetDocument.Create(new MemoryStream(), DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook);
            wbp = package.AddWorkbookPart();
            var sheet = wbp.AddNewPart<WorksheetPart>();
            sheet.Worksheet = new Worksheet(new SheetData());
            wbp.Workbook = new Workbook(new Sheets(new Sheet { Name = "Sheet1", SheetId = 1, Id = wbp.GetIdOfPart(sheet) }));
        }

        /// <summary>
        /// Opens an .xlsx file and loads the values of its first worksheet's cells.
        /// </summary>
        public SLDocument(string fileName)
        {
            var stream = new MemoryStream();
            using (var file = File.OpenRead(fileName)) file.CopyTo(stream);
            package = SpreadsheetDocument.Open(stream, true);
            wbp = package.WorkbookPart;
            var strings = wbp.SharedStringTablePart?.SharedStringTable.Elements<SharedStringItem>().Select(s => s.InnerText).ToList();
            foreach (var cell in FirstWorksheet().Worksheet.Descendants<Cell>())
            {
                var text = cell.CellValue?.Text ?? cell.InlineString?.InnerText;
                if (text == null) continue;
                var type = cell.DataType?.Value ?? CellValues.Number;
                if (type == CellValues.SharedString) text = strings[int.Parse(text)];
                if (type != CellValues.Number && type != CellValues.Boolean) type = CellValues.InlineString;
                string reference = cell.CellReference.Value;
                int column = 0, i = 0;
                for (; char.IsLetter(reference[i]); i++) column = column * 26 + reference[i] - 'A' + 1;
                // Loaded cells keep only their type and text, with style 0, so a loaded file's
                // number formats are lost when it is saved again. SpreadsheetLight keeps the cell
                // styles of a file it opens.
                slws.Cells[(int.Parse(reference.Substring(i)), column)] = (type, text, 0);
            }
        }

        /// <summary>
        /// Strings are written as inline strings in this stub, while SpreadsheetLight stores them
        /// in the shared string table.
        /// </summary>
        public void SetCellValue(int RowIndex, int ColumnIndex, string Data) => Put(RowIndex, ColumnIndex, CellValues.InlineString, Data, 0);
        public void SetCellValue(int RowIndex, int ColumnIndex, bool Data) => Put(RowIndex, ColumnIndex, CellValues.Boolean, Data ? "1" : "0", 0);
        public void SetCellValue(int RowIndex, int ColumnIndex, byte Data) => PutNumber(RowIndex, ColumnIndex, Data);
        public void SetCellValue(int RowIndex, int ColumnIndex, short Data) => PutNumber(RowIndex, ColumnIndex, Data);
        public void SetCellValue(int RowIndex, int ColumnIndex, ushort Data) => PutNumber(RowIndex, ColumnIndex, Data);
        public void SetCellValue(int RowIndex, int ColumnIndex, int Data) => PutNumber(RowIndex, ColumnIndex, Data);
        public void SetCellValue(int RowIndex, int ColumnIndex, uint Data) => PutNumber(RowIndex, ColumnIndex, Data);
        public void SetCellValue(int RowIndex, int ColumnIndex, long Data) => PutNumber(RowIndex, ColumnIndex, Data);
        public void SetCellValue(int RowIndex, int ColumnIndex, ulong Data) => PutNumber(RowIndex, ColumnIndex, Data);
        public void SetCellValue(int RowIndex, int ColumnIndex, float Data) => PutNumber(RowIndex, ColumnIndex, Data);
        public void SetCellValue(int RowIndex, int ColumnIndex, double Data) => PutNumber(RowIndex, ColumnIndex, Data);
        public void SetCellValue(int RowIndex, int ColumnIndex, decimal Data) => PutNumber(RowIndex, ColumnIndex, Data);

        public void SetCellValue(int RowIndex, int ColumnIndex, DateTime Data) =>
            Put(RowIndex, ColumnIndex, CellValues.Number, Data.ToOADate().ToString(CultureInfo.InvariantCulture), DateStyle);

        public SLStyle CreateStyle() => new SLStyle();

        public void SetColumnStyle(int ColumnIndex, SLStyle Style)
        {
            formats.Add(Style.FormatCode);
            slws.ColumnStyles[ColumnIndex] = DateStyle + (uint)formats.Count;
        }

        public void SetColumnWidth(int ColumnIndex, double ColumnWidth) => slws.ColumnWidths[ColumnIndex] = ColumnWidth;

        /// <summary>
        /// Fits the width to the character count of the column's longest text, with room for padding.
        /// </summary>
        public void AutoFitColumn(int ColumnIndex) => slws.ColumnWidths[ColumnIndex] =
            slws.Cells.Keys.Where(k => k.Column == ColumnIndex).Select(k => GetCellValueAsString(k.Row, k.Column).Length).DefaultIfEmpty().Max() + 2;

        /// <summary>
        /// The table's columns are named from the text of its first row.
        /// </summary>
        public SLTable CreateTable(int StartRowIndex, int StartColumnIndex, int EndRowIndex, int EndColumnIndex)
        {
            var table = new SLTable { Reference = SLTool.ToCellReference(StartRowIndex, StartColumnIndex) + ":" + SLTool.ToCellReference(EndRowIndex, EndColumnIndex) };
            for (int c = StartColumnIndex; c <= EndColumnIndex; c++) table.TableColumns.Add(new SLTableColumn { Name = GetCellValueAsString(StartRowIndex, c) });
            return table;
        }

        public void InsertTable(SLTable Table) => slws.Tables.Add(Table);

        public SLWorksheetStatistics GetWorksheetStatistics() => new SLWorksheetStatistics
        {
            EndRowIndex = slws.Cells.Keys.Select(k => k.Row).DefaultIfEmpty().Max(),
            EndColumnIndex = slws.Cells.Keys.Select(k => k.Column).DefaultIfEmpty().Max()
        };

        /// <summary>
        /// The cell's stored text: a number as written, a boolean as TRUE or FALSE, "" for an empty cell.
        /// </summary>
        public string GetCellValueAsString(int RowIndex, int ColumnIndex)
        {
            if (!slws.Cells.TryGetValue((RowIndex, ColumnIndex), out var cell)) return "";
            if (cell.Type == CellValues.Boolean) return cell.Text == "1" ? "TRUE" : "FALSE";
            return cell.Text;
        }

        public void SaveAs(string FileName)
        {
            var part = FirstWorksheet();
            var worksheet = new Worksheet();
            var columns = slws.ColumnWidths.Keys.Union(slws.ColumnStyles.Keys).OrderBy(c => c).Select(c => new Column
            {
                Min = (uint)c,
                Max = (uint)c,
                Width = slws.ColumnWidths.GetValueOrDefault(c, DefaultWidth),
                CustomWidth = slws.ColumnWidths.ContainsKey(c),
                Style = slws.ColumnStyles.GetValueOrDefault(c)
            }).ToList();
            if (columns.Count > 0) worksheet.Append(new Columns(columns));
            worksheet.Append(new SheetData(slws.Cells.GroupBy(c => c.Key.Row).Select(row => new Row(row.Select(c => NewCell(c.Key, c.Value))) { RowIndex = (uint)row.Key })));

            var tableParts = new TableParts();
            foreach (var table in slws.Tables)
            {
                var id = (uint)tableParts.Count() + 1;
                var tablePart = part.AddNewPart<TableDefinitionPart>();
                tablePart.Table = new Table(
                    new TableColumns(table.TableColumns.Select((c, i) => NewTableColumn(c, i + 1))) { Count = (uint)table.TableColumns.Count },
                    new TableStyleInfo { Name = table.StyleName, ShowRowStripes = true })
                {
                    Id = id, Name = "Table" + id, DisplayName = "Table" + id, Reference = table.Reference,
                    TableType = table.TableType, ConnectionId = table.ConnectionId, TotalsRowShown = table.TotalsRowShown
                };
                if (table.HasAutoFilter) tablePart.Table.PrependChild(new AutoFilter { Reference = table.Reference });
                tableParts.Append(new TablePart { Id = part.GetIdOfPart(tablePart) });
            }
            if (tableParts.HasChildren)
            {
                tableParts.Count = (uint)tableParts.Count();
                worksheet.Append(tableParts);
            }
            part.Worksheet = worksheet;
            slws.XmlMappedCells?.AddXmlCells(part);

            var numberFormats = new NumberingFormats();
            var cellFormats = new CellFormats(new CellFormat(), new CellFormat { NumberFormatId = 14, ApplyNumberFormat = true });
            for (int i = 0; i < formats.Count; i++)
            {
                numberFormats.Append(new NumberingFormat { NumberFormatId = FirstCustomFormat + (uint)i, FormatCode = formats[i] });
                cellFormats.Append(new CellFormat { NumberFormatId = FirstCustomFormat + (uint)i, ApplyNumberFormat = true });
            }
            var stylesheet = new Stylesheet();
            if (numberFormats.HasChildren) stylesheet.Append(numberFormats);
            stylesheet.Append(
                new Fonts(new Font(new FontSize { Val = 11 }, new FontName { Val = "Calibri" })),
                new Fills(new Fill(new PatternFill { PatternType = PatternValues.None }), new Fill(new PatternFill { PatternType = PatternValues.Gray125 })),
                new Borders(new Border()),
                new CellStyleFormats(new CellFormat()),
                cellFormats);
            (wbp.WorkbookStylesPart ?? wbp.AddNewPart<WorkbookStylesPart>()).Stylesheet = stylesheet;
            package.Clone(FileName).Dispose();
        }

        private WorksheetPart FirstWorksheet() => (WorksheetPart)wbp.GetPartById(wbp.Workbook.Sheets.GetFirstChild<Sheet>().Id);

        private void PutNumber(int row, int column, IFormattable value) =>
            Put(row, column, CellValues.Number, value.ToString(null, CultureInfo.InvariantCulture), 0);

        /// <summary>
        /// A cell written in a column with a column style takes that style.
        /// </summary>
        private void Put(int row, int column, CellValues type, string text, uint style) =>
            slws.Cells[(row, column)] = (type, text, slws.ColumnStyles.GetValueOrDefault(column, style));

        private static Cell NewCell((int Row, int Column) at, (CellValues Type, string Text, uint Style) value)
        {
            var cell = new Cell { CellReference = SLTool.ToCellReference(at.Row, at.Column), DataType = value.Type };
            if (value.Style > 0) cell.StyleIndex = value.Style;
            if (value.Type == CellValues.InlineString) cell.InlineString = new InlineString(new Text(value.Text) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve });
            else cell.CellValue = new CellValue(value.Text);
            return cell;
        }

        private static TableColumn NewTableColumn(SLTableColumn column, int id)
        {
            var tableColumn = new TableColumn { Id = (uint)id, Name = column.Name, UniqueName = column.UniqueName };
            if (column.HasXmlColumnProperties)
            {
                tableColumn.Append(new XmlColumnProperties
                {
                    MapId = column.XmlColumnProperties.MapId,
                    XPath = column.XmlColumnProperties.XPath,
                    XmlDataType = column.XmlColumnProperties.XmlDataType
                });
            }
            return tableColumn;
        }
    }
}
