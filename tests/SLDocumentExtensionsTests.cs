/*
 * Each test builds a workbook in memory, saves it into its own temporary folder and reopens the
 * file with the Open XML SDK. The checks read the raw cells, styles, column entries and table
 * parts rather than going back through SLDocument. The helpers Cells, Sheet, Text, Format and
 * FormatCode do that reading for both parts of this partial class. xUnit creates one instance per
 * test, so each test gets a fresh folder, which Dispose deletes together with every file in it.
 */
namespace ALVOVIA.SpreadsheetLight.Extensions.Tests
{
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Spreadsheet;
    using global::SpreadsheetLight;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using Xunit;

    public partial class SLDocumentExtensionsTests : IDisposable
    {
        /// <summary>
        /// Each instance makes a new temporary subdirectory, so files saved by tests running in
        /// parallel never share a folder.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// Count has no SLColumn attribute, yet it is still written, after the ordered columns
        /// (Name, Born, Count). Name comes first despite being declared last, because it has order
        /// 1. Its width 0 makes it auto-fit, while Date is headed "Born" with a fixed width of 15.
        /// </summary>
        private class Item
        {
            public int Count { get; set; }

            [SLColumn(name: "Born", format: "yyyy-MM-dd", order: 2, width: 15)]
            public DateTime Date { get; set; }

            [SLColumn(order: 1, width: 0)]
            public string Name { get; set; }
        }

        internal string SaveAs(SLDocument document)
        {
            // A GUID name lets one test save several documents into the same folder without
            // overwriting any of them.
            var path = Path.Combine(folder, Guid.NewGuid() + ".xlsx");
            document.SaveAs(path);
            return path;
        }

        /// <summary>
        /// The dictionary is keyed by cell reference, so a repeated reference would throw. Tests
        /// compare Values as a sequence, so they depend on the cells' file order: row by row, left
        /// to right.
        /// </summary>
        internal static Dictionary<string, Cell> Cells(SpreadsheetDocument file) =>
            Sheet(file).Worksheet.Descendants<Cell>().ToDictionary(c => c.CellReference.Value);

        /// <summary>
        /// Single throws unless the workbook has exactly one worksheet.
        /// </summary>
        internal static WorksheetPart Sheet(SpreadsheetDocument file) => file.WorkbookPart.WorksheetParts.Single();

        /// <summary>
        /// Inline strings keep their text in InlineString and every other type in CellValue. A cell
        /// with neither would throw here.
        /// </summary>
        internal static string Text(Cell cell) => cell.InlineString?.InnerText ?? cell.CellValue.Text;

        /// <summary>
        /// StyleIndex is a position in CellFormats. A cell without a StyleIndex throws here, so
        /// this is only used on cells known to be styled.
        /// </summary>
        internal static CellFormat Format(SpreadsheetDocument file, Cell cell) =>
            file.WorkbookPart.WorkbookStylesPart.Stylesheet.CellFormats.Elements<CellFormat>().ElementAt((int)cell.StyleIndex.Value);

        /// <summary>
        /// This resolves a custom format through its NumberFormatId. A built-in id such as 14 has
        /// no NumberingFormats entry, so Single would throw; the date test checks that id through
        /// Format instead.
        /// </summary>
        internal static string FormatCode(SpreadsheetDocument file, Cell cell)
        {
            var id = Format(file, cell).NumberFormatId.Value;
            return file.WorkbookPart.WorkbookStylesPart.Stylesheet.NumberingFormats.Elements<NumberingFormat>().Single(f => f.NumberFormatId == id).FormatCode;
        }

        [Fact]
        public void SetCellValue_WritesEachTypeAsItsTypedCell()
        {
            var document = new SLDocument();
            // The values are typed as object, so the call dispatches on the runtime type. 'A'
            // becomes its code 65, 0.1f is written as "0.1" rather than its longer double form,
            // and ulong.MaxValue stays exact. 2026-03-05 becomes serial 46086 with built-in format
            // 14.
            object[] values = { "text", true, 'A', (sbyte)-5, 0.1f, 12.5m, ulong.MaxValue, new DateTime(2026, 3, 5) };
            for (int i = 0; i < values.Length; i++) document.SetCellValue(1, i + 1, values[i]);

            using var file = SpreadsheetDocument.Open(SaveAs(document), false);
            var cells = Cells(file);
            Assert.Equal(new[] { "text", "1", "65", "-5", "0.1", "12.5", "18446744073709551615", "46086" }, cells.Values.Select(Text));
            Assert.Equal(CellValues.InlineString, cells["A1"].DataType.Value);
            Assert.Equal(CellValues.Boolean, cells["B1"].DataType.Value);
            Assert.Equal(14u, Format(file, cells["H1"]).NumberFormatId.Value);
        }

        [Fact]
        public void SetCellValue_NullDBNullAndUnlistedTypesLeaveTheCellEmpty()
        {
            var document = new SLDocument();
            // None of these values creates a cell, not even an empty one, so the sheet ends up
            // with no cells at all.
            object[] values = { null, DBNull.Value, Guid.NewGuid(), DayOfWeek.Monday };
            for (int i = 0; i < values.Length; i++) document.SetCellValue(1, i + 1, values[i]);

            using var file = SpreadsheetDocument.Open(SaveAs(document), false);
            Assert.Empty(Cells(file));
        }

        [Fact]
        public void FillData_List_WritesColumnsByOrderWithNamesFormatsWidthsAndTableStyle()
        {
            var document = new SLDocument();
            var items = new List<Item>
            {
                new Item { Name = "Ada", Date = new DateTime(2026, 3, 5), Count = 3 },
                new Item { Name = "Grace Hopper", Date = new DateTime(2025, 1, 2), Count = 7 },
            };
            document.FillData(items, tableStyle: SLTableStyleTypeValues.Medium2);

            using var file = SpreadsheetDocument.Open(SaveAs(document), false);
            var cells = Cells(file);
            Assert.Equal(new[] { "Name", "Born", "Count", "Ada", "46086", "3", "Grace Hopper", "45659", "7" }, cells.Values.Select(Text));
            Assert.Equal("yyyy-MM-dd", FormatCode(file, cells["B3"]));
            var columns = Sheet(file).Worksheet.Descendants<Column>().ToDictionary(c => c.Min.Value, c => c.Width.Value);
            // Only columns 1 and 2 get a Column entry. Name auto-fits to its longest text: "Grace
            // Hopper" is 12 characters, + 2 = 14. Born keeps its fixed 15. Count has neither width
            // nor style.
            Assert.Equal(new Dictionary<uint, double> { [1] = "Grace Hopper".Length + 2, [2] = 15 }, columns);
            var table = Sheet(file).TableDefinitionParts.Single().Table;
            Assert.Equal("A1:C3", table.Reference.Value);
            Assert.Equal("TableStyleMedium2", table.TableStyleInfo.Name.Value);
            // The table that FillData writes has no AutoFilter element.
            Assert.Null(table.AutoFilter);

            var noHeader = new SLDocument();
            // Without a header, the first item lands in row 1, and its date cell B1 still takes
            // the column's yyyy-MM-dd format.
            noHeader.FillData(items, showColumnHeader: false);
            using var noHeaderFile = SpreadsheetDocument.Open(SaveAs(noHeader), false);
            Assert.Equal("yyyy-MM-dd", FormatCode(noHeaderFile, Cells(noHeaderFile)["B1"]));
        }

        [Fact]
        public void FillData_EmptyOrNullListWritesNothing()
        {
            var document = new SLDocument();
            document.FillData(new List<Item>(), tableStyle: SLTableStyleTypeValues.Medium2);
            // The cast picks the List overload for null. Neither the empty nor the null list
            // writes a cell or a table part.
            document.FillData((List<Item>)null);

            using var file = SpreadsheetDocument.Open(SaveAs(document), false);
            Assert.Empty(Cells(file));
            Assert.Empty(Sheet(file).TableDefinitionParts);
        }

        [Fact]
        public void FillData_DataTable_WritesHeaderRowsAndTableWithDBNullLeftBlank()
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add("City");
            dataTable.Columns.Add("People", typeof(int));
            dataTable.Rows.Add("Oslo", 709000);
            // The DBNull value leaves no B3 cell, which the expected keys show. The table still
            // spans A1:B3.
            dataTable.Rows.Add("Nowhere", DBNull.Value);
            var document = new SLDocument();
            document.FillData(dataTable, tableStyle: SLTableStyleTypeValues.Light9);

            using var file = SpreadsheetDocument.Open(SaveAs(document), false);
            Assert.Equal(new[] { "A1", "B1", "A2", "B2", "A3" }, Cells(file).Keys);
            Assert.Equal(new[] { "City", "People", "Oslo", "709000", "Nowhere" }, Cells(file).Values.Select(Text));
            var table = Sheet(file).TableDefinitionParts.Single().Table;
            Assert.Equal("A1:B3", table.Reference.Value);
            Assert.Equal(new[] { "City", "People" }, table.TableColumns.Elements<TableColumn>().Select(c => c.Name.Value));
            Assert.Equal("TableStyleLight9", table.TableStyleInfo.Name.Value);
        }

        [Fact]
        public void FillData_DataTableWithNoRowsStillWritesItsHeader()
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add("City");
            var document = new SLDocument();
            // A table with columns but no rows still writes its header: one cell, A1.
            document.FillData(dataTable);

            using var file = SpreadsheetDocument.Open(SaveAs(document), false);
            Assert.Equal("City", Text(Cells(file).Values.Single()));
        }

        [Fact]
        public void GetDataTable_ReadsTheSavedFileWithAndWithoutAHeaderRow()
        {
            var document = new SLDocument();
            // The padded " Ada " comes back as "Ada", so the surrounding spaces do not survive the
            // round trip. Every value is read back as text, the date as "46086".
            document.FillData(new List<Item> { new Item { Name = " Ada ", Date = new DateTime(2026, 3, 5), Count = 3 } });
            var saved = new SLDocument(SaveAs(document));

            var withHeader = saved.GetDataTable();
            Assert.Equal(new[] { "Name", "Born", "Count" }, withHeader.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new object[] { "Ada", "46086", "3" }, withHeader.Rows.Cast<DataRow>().Single().ItemArray);

            // With false, the columns are named Column1 to Column3 and the header row becomes the
            // first data row.
            var withoutHeader = saved.GetDataTable(false);
            Assert.Equal(new[] { "Column1", "Column2", "Column3" }, withoutHeader.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { "Name", "Ada" }, withoutHeader.Rows.Cast<DataRow>().Select(r => r[0]));

            var duplicateHeader = new SLDocument();
            duplicateHeader.SetCellValue(1, 1, "Name");
            duplicateHeader.SetCellValue(1, 2, "Name");
            // Two equal header texts hit the DataTable's rule against duplicate column names. No
            // save is needed, since GetDataTable reads the document's cells in memory.
            Assert.Throws<DuplicateNameException>(() => duplicateHeader.GetDataTable());
        }
    }
}
