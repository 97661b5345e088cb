// Stand-in for the SpreadsheetLight library, which no package registry here serves.
namespace SpreadsheetLight
{
    public static class SLTool
    {
        /// <summary>
        /// 1-based row and column to a reference such as "A1" or "AB12".
        /// </summary>
        public static string ToCellReference(int RowIndex, int ColumnIndex)
        {
            var letters = "";
            for (int c = ColumnIndex; c > 0; c = (c - 1) / 26) letters = (char)('A' + (c - 1) % 26) + letters;
            return letters + RowIndex;
        }
    }
}
