/*
 * Extension methods that move data between a SpreadsheetLight worksheet and .NET objects, and that
 * wire in custom XML mappings. FillData writes either a typed List, laid out through
 * SLColumnAttribute metadata, or a DataTable, starting at cell A1 with an optional header row.
 * Each cell goes through the object overload of SetCellValue, which picks a typed overload from
 * the value's runtime type. GetDataTable reads the used range back as trimmed strings. The XML
 * helpers hand their work to SLXmlMapper: SetCustomXmlMappings must run first, because it returns
 * the SLXmlMap whose ids MapXmlToCells and MapXmlToTable attach to cells or table columns.
 */
using SpreadsheetLight;
using System.ComponentModel;
using System.Reflection;

namespace ALVOVIA.SpreadsheetLight.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    public static class SLDocumentExtensions
    {
        /// <summary>
        /// Writes one boxed value according to its runtime type. Null and DBNull leave the cell
        /// untouched, and so does any type outside the listed branches, such as an enum or a Guid.
        /// The typed arguments resolve to SLDocument's own overloads because instance methods win
        /// over extension methods, so no branch calls back into this method.
        /// </summary>
        public static void SetCellValue(this SLDocument document, int rowIndex, int columnIndex, object val)
        {
            if (val != null && val != DBNull.Value)
            {
                Type valType = val.GetType();
                if (valType.IsGenericType && valType.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
                {
                    NullableConverter nullableConverter = new NullableConverter(valType);
                    valType = nullableConverter.UnderlyingType;
                }

                if (typeof(string) == valType)
                {
                    document.SetCellValue(rowIndex, columnIndex, val.ToString());
                }
                else if (typeof(bool) == valType)
                {
                    document.SetCellValue(rowIndex, columnIndex, Convert.ToBoolean(val));
                }
                else if (typeof(char) == valType)
                {
                    // A char is stored as its numeric code, so 'A' becomes 65 rather than text.
                    document.SetCellValue(rowIndex, columnIndex, (ushort)((char)val));
                }
                else if (typeof(sbyte) == valType)
                {
                    // sbyte is widened to short before writing, and the value stays the same, so
                    // -5 is still -5.
                    document.SetCellValue(rowIndex, columnIndex, (short)((sbyte)val));
                }
                else if (typeof(byte) == valType)
                {
                    document.SetCellValue(rowIndex, columnIndex, (byte)val);
                }
                else if (typeof(short) == valType)
                {
                    document.SetCellValue(rowIndex, columnIndex, (short)val);
                }
                else if (typeof(ushort) == valType)
                {
                    document.SetCellValue(rowIndex, columnIndex, (ushort)val);
                }
                else if (typeof(int) == valType)
                {
                    document.SetCellValue(rowIndex, columnIndex, (int)val);
                }
                else if (typeof(uint) == valType)
                {
                    document.SetCellValue(rowIndex, columnIndex, (uint)val);
                }
                else if (typeof(long) == valType)
                {
                    document.SetCellValue(rowIndex, columnIndex, (long)val);
                }
                else if (typeof(ulong) == valType)
                {
                    document.SetCellValue(rowIndex, columnIndex, (ulong)val);
                }
                else if (typeof(float) == valType)
                {
                    document.SetCellValue(rowIndex, columnIndex, (float)val);
                }
                else if (typeof(double) == valType)
                {
                    document.SetCellValue(rowIndex, columnIndex, (double)val);
                }
                else if (typeof(decimal) == valType)
                {
                    document.SetCellValue(rowIndex, columnIndex, (decimal)val);
                }
                else if (typeof(DateTime) == valType)
                {
                    document.SetCellValue(rowIndex, columnIndex, (DateTime)val);
                }
            }
        }

        /// <summary>
        /// Writes the rows under an optional header, with one column per public property of T. A
        /// null or empty list writes nothing, not even the header.
        /// </summary>
        public static void FillData<T>(this SLDocument document, List<T>? rows, bool showColumnHeader = true,
            SLTableStyleTypeValues? tableStyle = null)
        {
            if (rows?.Count > 0)
            {
                // this part is for getting column index and format from class attribute
                //Load and sort property info
                var allSortedPropertyInfo = typeof(T).GetProperties()
                    .Select(p =>
                    {
                        // Properties without SLColumnAttribute get order 9999, their property
                        // name, no format and width -1. OrderBy is stable, so with Order 1 on B
                        // and no attribute on A and C, the columns come out B, A, C, and the tied
                        // A and C keep the order GetProperties returned.
                        int iOrder = 9999;
                        double width = -1;
                        string colName = p.Name;
                        string format = "";
                        // attribute SLColumn
                        if (Attribute.GetCustomAttribute(p, typeof(SLColumnAttribute)) is SLColumnAttribute attribute)
                        {
                            iOrder = attribute.Order;
                            // A blank attribute name or format keeps the default, but Order and
                            // Width are always taken from the attribute when it is present.
                            if (!String.IsNullOrWhiteSpace(attribute.Name)) colName = attribute.Name;
                            if (!String.IsNullOrWhiteSpace(attribute.Format)) format = attribute.Format;
                            width = attribute.Width;
                        }

                        return new { Property = p, Format = format, Name = colName, Order = iOrder, Width = width };
                    })
                    .OrderBy(i => i.Order)
                    .ToList();
                // row index
                int rIdx = 0;
                int cIdx = 0;
                if (allSortedPropertyInfo.Count > 0)
                {
                    // With the header on, row 1 holds the names and data begins at row 2;
                    // otherwise data begins at row 1.
                    if (showColumnHeader) rIdx++;
                    for (int c = 0; c < allSortedPropertyInfo.Count; c++)
                    {
                        cIdx++;
                        if (showColumnHeader) document.SetCellValue(rIdx, cIdx, allSortedPropertyInfo[c].Name);
                        // A non-blank format is applied once as a style for the whole column
                        // instead of being set on each cell.
                        if (!String.IsNullOrWhiteSpace(allSortedPropertyInfo[c].Format))
                        {
                            SLStyle style = document.CreateStyle();
                            style.FormatCode = allSortedPropertyInfo[c].Format;
                            document.SetColumnStyle(cIdx, style);
                        }
                    }
                }

                // rIdx carries on from the header row, and cIdx restarts for each row, so column
                // c+1 always holds property c.
                for (int r = 0; r < rows.Count; r++)
                {
                    rIdx++;
                    cIdx = 0;
                    for (int c = 0; c < allSortedPropertyInfo.Count; c++)
                    {
                        cIdx++;
                        var value = allSortedPropertyInfo[c].Property.GetValue(rows[r]);
                        document.SetCellValue(rIdx, cIdx, value);
                    }
                }

                // This runs after all data is written, so autofit measures the filled cells. Width
                // -1 or any other negative value leaves the default, 0 autofits, and a positive
                // value such as 20 sets that width. Column c+1 matches the cIdx used above.
                for (int c = 0; c < allSortedPropertyInfo.Count; c++)
                {
                    // width is not set / 0 means autofit / >0 is the width to be set
                    if (allSortedPropertyInfo[c].Width == 0) document.AutoFitColumn(c + 1);
                    else if (allSortedPropertyInfo[c].Width > 0)
                        document.SetColumnWidth(c + 1, allSortedPropertyInfo[c].Width);
                }

                // create table style
                if (tableStyle is not null)
                {
                    // The table spans from A1 to the last written row: 3 items with a header give
                    // rows 1 to 4, and without a header rows 1 to 3. Its auto filter is turned
                    // off.
                    SLTable table = document.CreateTable(1, 1, rIdx, allSortedPropertyInfo.Count);
                    table.SetTableStyle((SLTableStyleTypeValues)tableStyle);
                    table.HasAutoFilter = false;
                    document.InsertTable(table);
                }
            }
        }

        /// <summary>
        /// Uses the same layout as the list overload, but columns follow the DataTable's column
        /// order and use ColumnName as headers, with no formats or widths. A null table writes
        /// nothing, while an empty table still writes the header.
        /// </summary>
        public static void FillData(this SLDocument document, DataTable? dataTable, bool showColumnHeader = true,
            SLTableStyleTypeValues? tableStyle = null)
        {
            if (dataTable is not null)
            {
                // row index
                int rIdx = 0;
                int cIdx = 0;
                if (showColumnHeader)
                {
                    rIdx++;
                    for (int c = 0; c < dataTable.Columns.Count; c++)
                    {
                        cIdx++;
                        document.SetCellValue(rIdx, cIdx, dataTable.Columns[c].ColumnName);
                    }
                }

                for (int r = 0; r < dataTable.Rows.Count; r++)
                {
                    rIdx++;
                    cIdx = 0;
                    for (int c = 0; c < dataTable.Columns.Count; c++)
                    {
                        cIdx++;
                        // Cells go through the object overload, so DBNull values leave blank
                        // cells.
                        document.SetCellValue(rIdx, cIdx, dataTable.Rows[r][c]);
                    }
                }

                // create table style
                if (tableStyle is not null)
                {
                    // rIdx is the last written row, header included, so the table covers every
                    // written cell.
                    SLTable table = document.CreateTable(1, 1, rIdx, dataTable.Columns.Count);
                    table.SetTableStyle((SLTableStyleTypeValues)tableStyle);
                    table.HasAutoFilter = false;
                    document.InsertTable(table);
                }
            }
        }

        /// <summary>
        /// Reads from row 1 up to the end row and end column in the worksheet statistics into a
        /// DataTable whose columns are all strings. Every cell is read as trimmed text, so numbers
        /// and dates come back in their string form.
        /// </summary>
        public static DataTable GetDataTable(this SLDocument document, bool containsColumnName = true)
        {
            var dt = new DataTable();
            var stat = document.GetWorksheetStatistics();
            for (int col = 1; col <= stat.EndColumnIndex; col++)
            {
                // A duplicate header text makes Columns.Add throw, and the exception reaches the
                // caller; an empty one gets a default name.
                if (containsColumnName) dt.Columns.Add(document.GetCellValueAsString(1, col).Trim());
                else dt.Columns.Add($"Column{col}");
            }

            int r = 0;

            int fromRowIndex = 1;
            // With headers, row 1 names the columns and data starts at row 2, so a sheet whose end
            // row is 3 yields 2 DataRows.
            if (containsColumnName) fromRowIndex = 2;

            for (int row = fromRowIndex; row <= stat.EndRowIndex; row++)
            {
                // Rows.Add() appends an empty row that is then filled cell by cell; r is the
                // zero-based DataTable column for worksheet column col.
                dt.Rows.Add();
                r = 0;
                for (int col = 1; col <= stat.EndColumnIndex; col++)
                {
                    dt.Rows[dt.Rows.Count - 1][r] = document.GetCellValueAsString(row, col).Trim();
                    r++;
                }
            }

            return dt;
        }

        /// <summary>
        /// Inject XML mapping
        /// </summary>
        public static void MapXmlToCells(this SLDocument document, SLXmlMap xmlMap, List<SLXmlCell> cells)
        {
            // Assigns a new holder, replacing any cells mapped by an earlier call on this
            // document.
            document.slws.XmlMappedCells = new SLXmlCells { XmlMap = xmlMap, Cells = cells };
        }

        /// <summary>
        /// Marks the table as XML-mapped under xmlMap; columns whose Index falls outside the table
        /// are skipped.
        /// </summary>
        public static void MapXmlToTable(this SLTable table, SLXmlMap xmlMap, List<SLXmlColumn> columns)
        {
            new SLXmlMapper().MapXmlToTable(table, xmlMap, columns);
        }

        /// <summary>
        /// Reads both files from disk, adds connection and mapping parts to the document's wbp, and
        /// returns the ids that the two mapping methods above need.
        /// </summary>
        public static SLXmlMap SetCustomXmlMappings(this SLDocument document, string xmlFileName, string xsdFileName)
        {
            return new SLXmlMapper().SetCustomXmlMappings(document.wbp, xmlFileName, xsdFileName);
        }
    }
}
