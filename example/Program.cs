// Fills a workbook from a list, reads it back into a DataTable, writes that into a second workbook
// and maps the second one to an XML file and its schema.
// Usage: dotnet run --project example [-- xmlFile xsdFile]; the workbooks are written to the current folder.
using ALVOVIA.SpreadsheetLight.Extensions;
using DocumentFormat.OpenXml.Spreadsheet;
using SpreadsheetLight;

// Both paths come from the arguments only when at least two are given. With a single argument,
// both fall back to Records.xml and Records.xsd beside the build output.
var xmlFile = args.Length > 1 ? args[0] : Path.Combine(AppContext.BaseDirectory, "Records.xml");
var xsdFile = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "Records.xsd");
// GetFullPath resolves against the current directory, so both workbooks land where the program is
// run from, not beside the build output.
var listFile = Path.GetFullPath("members.xlsx");
var copyFile = Path.GetFullPath("members-mapped.xlsx");

var members = new List<Member>
{
    new Member { FirstName = "Ada", Joined = new DateTime(2024, 3, 1), Score = 98.5 },
    new Member { FirstName = "Grace", Joined = new DateTime(2025, 11, 20), Score = 87 },
};
var document = new SLDocument();
document.FillData(members, tableStyle: SLTableStyleTypeValues.Medium2);
document.SaveAs(listFile);
Console.WriteLine($"Wrote {listFile}");

// The DataTable is read from the saved file, not from the list. Joined therefore comes back as the
// text of its serial day number, with no date format applied.
var dataTable = new SLDocument(listFile).GetDataTable();
Console.WriteLine(string.Join(" | ", dataTable.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName)));
foreach (System.Data.DataRow row in dataTable.Rows) Console.WriteLine(string.Join(" | ", row.ItemArray));

var copy = new SLDocument();
copy.FillData(dataTable);
// The range is the header row plus one row per data row, so the two members give A1:C3.
// CreateTable names its columns from the text in row 1, so it has to run after FillData has
// written the header.
var table = copy.CreateTable(1, 1, dataTable.Rows.Count + 1, dataTable.Columns.Count);
table.SetTableStyle(SLTableStyleTypeValues.Light9);
// The returned map carries the MapId and ConnectionId that both the table columns and the single
// cell below refer to.
var map = copy.SetCustomXmlMappings(xmlFile, xsdFile);
// Index is the 0-based position of a column within the table. The Record steps repeat, so each
// table row maps to one Record element.
var columns = new List<SLXmlColumn>
{
    new SLXmlColumn { Index = 0, XPath = "/Records/Record/FirstName", DataType = XmlDataValues.String },
    new SLXmlColumn { Index = 1, XPath = "/Records/Record/Joined", DataType = XmlDataValues.Date },
    new SLXmlColumn { Index = 2, XPath = "/Records/Record/Score", DataType = XmlDataValues.Double },
};
table.MapXmlToTable(map, columns);
copy.InsertTable(table);
// This places the title one blank row below the table: 2 data rows + 3 gives row 5, column 1,
// which is cell A5.
var titleCell = new SLXmlCell { RowIndex = dataTable.Rows.Count + 3, ColumnIndex = 1, XPath = "/Records/Title", DataType = XmlDataValues.String };
copy.SetCellValue(titleCell.RowIndex, titleCell.ColumnIndex, "Members");
copy.MapXmlToCells(map, new List<SLXmlCell> { titleCell });
copy.SaveAs(copyFile);
Console.WriteLine($"Mapped {Path.GetFileName(xmlFile)} (map {map.MapId}, connection {map.ConnectionId}): table columns {string.Join(", ", columns.Select(c => c.XPath))}; cell {SLTool.ToCellReference(titleCell.RowIndex, titleCell.ColumnIndex)} to {titleCell.XPath}");
Console.WriteLine($"Wrote {copyFile}");

class Member
{
    [SLColumn(name: "First Name", order: 1, width: 0)]
    public string FirstName { get; set; } = "";

    [SLColumn(format: "yyyy-MM-dd", order: 2, width: 12)]
    public DateTime Joined { get; set; }

    [SLColumn(order: 3)]
    public double Score { get; set; }
}
