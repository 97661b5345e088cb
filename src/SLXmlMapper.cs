/*
 * Builds the Open XML parts that bind a workbook to an external XML file through a schema.
 * SetCustomXmlMappings adds a connection part that points at the XML file and a custom XML
 * mappings part that embeds the XSD, then returns the ids it allocated. MapXmlToTable and
 * GenerateSingleCellTablePart attach those ids to table columns or to individual cells. All id
 * counters are static, so every instance shares them and they keep rising across documents for the
 * life of the process.
 */
namespace ALVOVIA.SpreadsheetLight.Extensions
{
    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Spreadsheet;
    using global::SpreadsheetLight;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;

    internal class SLXmlMapper
    {
        /// <summary>
        /// Next number for GetId, whatever the prefix: the first call with prefix rId returns
        /// slrId1, and a following call with xr returns slxr2.
        /// </summary>
        private static int RUNNING_SERIALNO = 1;
        /// <summary>
        /// Ids for single XML cells start at 10000 and rise by one for each mapped cell.
        /// </summary>
        private static UInt32 CELL_SERIALNO = 10000;
        /// <summary>
        /// Both counters advance once per SetCustomXmlMappings call, so the first map gets
        /// ConnectionId 1 and MapId 1, and the second gets 2 and 2.
        /// </summary>
        private static UInt32 CONNECTION_ID = 1;
        private static UInt32 MAP_ID = 1;

        public void GenerateSingleCellTablePart(WorksheetPart part, SLXmlMap xmlMap, List<SLXmlCell> cells)
        {
            if (cells != null && cells.Count > 0)
            {
                SingleCellTablePart singleCellTablePart1 = part.AddNewPart<SingleCellTablePart>(this.GetId("rId"));
                this.GenerateSingleCellTablePartContent(singleCellTablePart1, xmlMap, cells);
            }
        }

        public void MapXmlToTable(SLTable table, SLXmlMap xmlMap, List<SLXmlColumn> columns)
        {
            table.TableType = TableValues.Xml;
            table.ConnectionId = xmlMap.ConnectionId;
            table.TotalsRowShown = false;

            foreach (var col in columns)
            {
                // Index is zero-based into the table's columns; any value at or past the column
                // count is ignored.
                if (col.Index < table.TableColumns.Count)
                {
                    var slTableColumn = table.TableColumns[col.Index];
                    // UniqueName is the XPath's last segment, so /Records/Record/FirstName gives
                    // FirstName.
                    slTableColumn.UniqueName = this.GetColumnXPathName(col.XPath);
                    // Existing column properties are reused, and their MapId, XPath and data type
                    // are then overwritten.
                    slTableColumn.XmlColumnProperties = slTableColumn.XmlColumnProperties ?? new SLXmlColumnProperties();
                    slTableColumn.HasXmlColumnProperties = true;
                    slTableColumn.XmlColumnProperties.MapId = xmlMap.MapId;
                    slTableColumn.XmlColumnProperties.XPath = col.XPath;
                    slTableColumn.XmlColumnProperties.XmlDataType = col.DataType;
                }
            }

        }

        /// <summary>
        /// Set custom mappings for XML
        /// </summary>
        public SLXmlMap SetCustomXmlMappings(WorkbookPart part, string xmlFile, string xsdFile)
        {
            var xmlMap = new SLXmlMap();

            // new ID
            xmlMap.MapId =  MAP_ID++;
            xmlMap.ConnectionId = CONNECTION_ID++;

            // Parsing the whole XML file supplies the root element name used for the Map. A file
            // that is not well-formed throws before any part is added.
            var rootElement = this.GetRootElement(xmlFile);

            // Connections
            ConnectionsPart connectionsPart1 = part.AddNewPart<ConnectionsPart>(this.GetId("rId"));
            this.GenerateConnectionsPart1Content(connectionsPart1, xmlFile, xmlMap);

            // CustomXmlMappings
            CustomXmlMappingsPart customXmlMappingsPart1 = part.AddNewPart<CustomXmlMappingsPart>(this.GetId("rId"));
            this.GenerateCustomXmlMappingsPart1Content(part, customXmlMappingsPart1, xsdFile, rootElement.Name.LocalName, xmlMap);

            // Post Processing
            XmlDocument doc = new XmlDocument();
            // Reloads the generated MapInfo as text, sets xmlns on its root element to the
            // SpreadsheetML namespace, and then rebuilds MapInfo from that XML.
            doc.LoadXml(part.CustomXmlMappingsPart.MapInfo.OuterXml);
            if (doc.DocumentElement != null) doc.DocumentElement.SetAttribute("xmlns", "http://schemas.openxmlformats.org/spreadsheetml/2006/main");
            part.CustomXmlMappingsPart.MapInfo = new MapInfo(doc.OuterXml);

            return xmlMap;
        }

        private void GenerateSingleCellTablePartContent(SingleCellTablePart part, SLXmlMap xmlMap, List<SLXmlCell> cells)
        {
            SingleXmlCells singleXmlCells1 = new SingleXmlCells() { };

            foreach (var cell in cells)
            {
                // ToCellReference turns row 2, column 3 into C2, and ConnectionId ties the cell to
                // the connection made by SetCustomXmlMappings.
                SingleXmlCell singleXmlCell1 = new SingleXmlCell() { Id = CELL_SERIALNO, CellReference = SLTool.ToCellReference(cell.RowIndex, cell.ColumnIndex), ConnectionId = xmlMap.ConnectionId };

                XmlCellProperties xmlCellProperties1 = new XmlCellProperties() { Id = 1U, UniqueName = this.GetColumnXPathName(cell.XPath) };
                XmlProperties xmlProperties1 = new XmlProperties() { MapId = xmlMap.MapId, XPath = cell.XPath, XmlDataType = cell.DataType };

                xmlCellProperties1.Append(xmlProperties1);
                singleXmlCell1.Append(xmlCellProperties1);
                singleXmlCells1.Append(singleXmlCell1);

                CELL_SERIALNO++;
            }

            part.SingleXmlCells = singleXmlCells1;
        }

        private string GetColumnXPathName(string xpath)
        {
            // Split drops empty pieces, so /Records/Record/First Name gives First Name, and
            // replacing the space then gives First_x005F_x0020_Name. An input with no segments,
            // such as /, is kept whole.
            var xp = xpath.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (xp.Length > 0) xpath = xp[^1];
            xpath = xpath.Replace(" ", "_x005F_x0020_");
            return xpath;
        }

        private XElement GetRootElement(string xmlFile)
        {
            return XDocument.Parse(File.ReadAllText(xmlFile)).Root;
        }

        private void GenerateConnectionsPart1Content(ConnectionsPart connectionsPart1, string xmlFile, SLXmlMap xmlMap)
        {
            string rId = this.GetId("xr");
            var fileName = Path.GetFileNameWithoutExtension(xmlFile);

            Connections connections1 = new Connections();

            // Name is the file name without its extension, so data/people.xml gives people, while
            // the full path goes into the web query Url.
            Connection connection1 = new Connection() { Id = xmlMap.ConnectionId, Name = fileName, Type = 4U, RefreshedVersion = 0, Background = true};

            WebQueryProperties webQueryProperties1 = new WebQueryProperties() { XmlSource = true, SourceData = true, Url = xmlFile, HtmlTables = true, HtmlFormat = HtmlFormattingValues.All };

            connection1.Append(webQueryProperties1);
            connections1.Append(connection1);

            connectionsPart1.Connections = connections1;
        }

        private void GenerateCustomXmlMappingsPart1Content(WorkbookPart part, CustomXmlMappingsPart customXmlMappingsPart1, string xsdFile, string rootElement,
            SLXmlMap xmlMap)
        {
            // The schema element alone: a file's XML declaration can't be part of an element.
            var schemaContent = XElement.Load(xsdFile, LoadOptions.PreserveWhitespace).ToString(SaveOptions.DisableFormatting);

            // Need to read the contents of the XSD file
            MapInfo mapInfo1 = new MapInfo() { SelectionNamespaces = "" };

            Schema schema1 = new Schema() { Id = "Schema1" };

            var xsd = OpenXmlUnknownElementExtensions.CreateUnknownElement(part, schemaContent);

            schema1.Append(xsd);

            // Name appends _Map to the root element, giving Records_Map for Records, and SchemaId
            // Schema1 links the map to the schema appended above.
            Map map1 = new Map() { ID = xmlMap.MapId, Name = $"{rootElement}_Map", RootElement = rootElement, SchemaId = "Schema1",
                ShowImportExportErrors = false, AutoFit = true, AppendData = false, PreserveAutoFilterState = true, PreserveFormat = true};

            // FileBinding, together with the map's ConnectionId, links the map to the connection
            // part built earlier.
            DataBinding dataBinding1 = new DataBinding() { FileBinding = true, ConnectionId = xmlMap.ConnectionId, DataBindingLoadMode = 1U };

            map1.Append(dataBinding1);

            mapInfo1.Append(schema1);
            mapInfo1.Append(map1);

            customXmlMappingsPart1.MapInfo = mapInfo1;
        }

        private string NewId() => "{" + Guid.NewGuid().ToString().ToUpper() + "}";
        private string GetId(string prefix)
        {
            var id = $"sl{prefix}{RUNNING_SERIALNO}";
            RUNNING_SERIALNO++;
            return id;
        }
    }
}
