/*
 * Binds workbook content to an XML file. SetCustomXmlMappings builds a map from an XML file and
 * its XSD, then MapXmlToTable binds table columns, or MapXmlToCells binds single cells, to XPaths
 * in that map. Each test saves the document and checks the connection, the map info with its
 * embedded schema, the XML column properties and the single-cell table part. NewMap has to run on
 * the same document that is later saved, because the connection and map are written into that
 * document.
 */
namespace ALVOVIA.SpreadsheetLight.Extensions.Tests
{
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Spreadsheet;
    using global::SpreadsheetLight;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Xunit;

    public partial class SLDocumentExtensionsTests
    {
        /// <summary>
        /// Every call writes the same two file names into the test folder, overwriting the files
        /// from an earlier call. The XSD declares only the root element Records, which the map uses
        /// as its root element and the connection takes as its name.
        /// </summary>
        private SLXmlMap NewMap(SLDocument document)
        {
            var xml = Path.Combine(folder, "Records.xml");
            var xsd = Path.Combine(folder, "Records.xsd");
            File.WriteAllText(xml, "<Records><Record><Name>Ada</Name></Record></Records>");
            // The schema sits in the XML Schema namespace. The test below checks that the embedded
            // copy keeps that namespace and its element declaration.
            File.WriteAllText(xsd, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\">" +
                "<xs:element name=\"Records\" /></xs:schema>");
            return document.SetCustomXmlMappings(xml, xsd);
        }

        [Fact]
        public void SetCustomXmlMappings_WritesConnectionAndMapEmbeddingADeclaredSchema()
        {
            var document = new SLDocument();
            var map = NewMap(document);

            using var file = SpreadsheetDocument.Open(SaveAs(document), false);
            var connection = file.WorkbookPart.ConnectionsPart.Connections.Elements<Connection>().Single();
            Assert.Equal(("Records", map.ConnectionId), (connection.Name.Value, connection.Id.Value));
            var mapInfo = file.WorkbookPart.CustomXmlMappingsPart.MapInfo;
            var xmlMap = mapInfo.Elements<Map>().Single();
            Assert.Equal(("Records", map.MapId, map.ConnectionId), (xmlMap.RootElement.Value, xmlMap.ID.Value, xmlMap.DataBinding.ConnectionId.Value));
            var schema = mapInfo.Elements<Schema>().Single().FirstChild;
            Assert.Equal(("schema", "http://www.w3.org/2001/XMLSchema"), (schema.LocalName, schema.NamespaceUri));
            Assert.Contains("name=\"Records\"", schema.OuterXml);
        }

        [Fact]
        public void SetCustomXmlMappings_TwoMapsGetDistinctIds()
        {
            // Two separate documents still get different ids, so MapId and ConnectionId do not
            // start from the same value for every new document.
            var first = NewMap(new SLDocument());
            var second = NewMap(new SLDocument());

            Assert.NotEqual(first.MapId, second.MapId);
            Assert.NotEqual(first.ConnectionId, second.ConnectionId);
        }

        [Fact]
        public void MapXmlToTable_WritesXmlTableColumnsWithEscapedNamesAndSkipsIndexesPastTheColumns()
        {
            var document = new SLDocument();
            document.SetCellValue(1, 1, "First Name");
            document.SetCellValue(1, 2, "Age");
            // CreateTable reads the header texts at this point, so both header cells have to be
            // set before it.
            var table = document.CreateTable(1, 1, 2, 2);
            var map = NewMap(document);
            // Index 2 lies past the two-column table and is skipped without an error. Table column
            // 2 gets no mapping, so it has no XmlColumnProperties.
            table.MapXmlToTable(map, new List<SLXmlColumn>
            {
                new SLXmlColumn { Index = 0, XPath = "/Records/Record/First Name", DataType = XmlDataValues.String },
                new SLXmlColumn { Index = 2, XPath = "/Records/Record/Missing" },
            });
            document.InsertTable(table);

            using var file = SpreadsheetDocument.Open(SaveAs(document), false);
            var saved = Sheet(file).TableDefinitionParts.Single().Table;
            // Mapping turns the table into an XML table, links it to the map's connection and sets
            // TotalsRowShown to false.
            Assert.Equal((TableValues.Xml, map.ConnectionId, false), (saved.TableType.Value, saved.ConnectionId.Value, saved.TotalsRowShown.Value));
            var columns = saved.TableColumns.Elements<TableColumn>().ToList();
            Assert.Equal(2, columns.Count);
            // The space is written as _x0020_, and that escape's leading underscore is escaped
            // again as _x005F_, which gives First_x005F_x0020_Name.
            Assert.Equal("First_x005F_x0020_Name", columns[0].UniqueName.Value);
            var properties = columns[0].XmlColumnProperties;
            Assert.Equal((map.MapId, "/Records/Record/First Name", XmlDataValues.String), (properties.MapId.Value, properties.XPath.Value, properties.XmlDataType.Value));
            Assert.Null(columns[1].XmlColumnProperties);
        }

        [Fact]
        public void MapXmlToCells_WritesSingleCellsWithTheirReferences()
        {
            var document = new SLDocument();
            var map = NewMap(document);
            // Column 28 is AB: 26 is Z, 27 is AA and 28 is AB. So the second cell's reference is
            // AB12.
            document.MapXmlToCells(map, new List<SLXmlCell>
            {
                new SLXmlCell { RowIndex = 2, ColumnIndex = 2, XPath = "/Records/Title" },
                new SLXmlCell { RowIndex = 12, ColumnIndex = 28, XPath = "/Records/Owner" },
            });

            using var file = SpreadsheetDocument.Open(SaveAs(document), false);
            var cells = Sheet(file).GetPartsOfType<SingleCellTablePart>().Single().SingleXmlCells.Elements<SingleXmlCell>().ToList();
            Assert.Equal(new[] { "B2", "AB12" }, cells.Select(c => c.CellReference.Value));
            Assert.All(cells, c => Assert.Equal(map.ConnectionId, c.ConnectionId.Value));
            var properties = cells[1].XmlCellProperties;
            // The unique name is the last step of the XPath, so /Records/Owner gives Owner.
            Assert.Equal(("Owner", map.MapId, "/Records/Owner"), (properties.UniqueName.Value, properties.XmlProperties.MapId.Value, properties.XmlProperties.XPath.Value));
        }

        [Fact]
        public void MapXmlToCells_NoMapOrNoCellsWritesNoSingleCellPart()
        {
            var withoutMap = new SLDocument();
            // A null map writes no single-cell part and throws no exception.
            withoutMap.MapXmlToCells(null, new List<SLXmlCell> { new SLXmlCell { RowIndex = 1, ColumnIndex = 1, XPath = "/Records/Title" } });
            var withoutCells = new SLDocument();
            // An empty cell list writes no single-cell part, even though this document does have a
            // map.
            withoutCells.MapXmlToCells(NewMap(withoutCells), new List<SLXmlCell>());

            foreach (var document in new[] { withoutMap, withoutCells })
            {
                using var file = SpreadsheetDocument.Open(SaveAs(document), false);
                Assert.Empty(Sheet(file).GetPartsOfType<SingleCellTablePart>());
            }
        }
    }
}
