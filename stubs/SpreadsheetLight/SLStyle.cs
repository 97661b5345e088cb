// Stand-in for the SpreadsheetLight library, which no package registry here serves.
namespace SpreadsheetLight
{
    public class SLStyle
    {
        /// <summary>
        /// A custom number format, e.g. "yyyy-MM-dd".
        /// </summary>
        public string FormatCode { get; set; }
    }
}
