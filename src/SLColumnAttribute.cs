namespace ALVOVIA.SpreadsheetLight.Extensions
{
    using System;

    /// <summary>
    /// Column attribute class to customize how data is presented in the Excel file generated.
    /// This only applies when the Datasource used is a List of a particular Type.
    /// <para>Name - Name of the column header</para>
    /// <para>Format - Format of the data displayed. Example: "yyyy-MM-dd"</para>
    /// <para>Order - Ordering of the column relative to other columns.</para>
    /// <para>Width - Width of the column. Default is -1 if not specified, means the width will be the default for Excel, 8.43 characters.
    ///                Set to 0 if you want to autofit the column.</para>
    /// </summary>
    public class SLColumnAttribute : Attribute
    {
        private readonly int _order;
        private readonly string _name;
        private readonly string _format;
        private readonly double _width;

        /// <summary>
        /// Defaults mirror the values FillData assumes for a property without this attribute: order
        /// 9999 puts it after explicitly ordered columns, width -1 leaves the column width
        /// untouched.
        /// </summary>
        public SLColumnAttribute(
            string name = "",
            string format = "",
            int order = 9999,
            double width = -1)
        {
            _order = order;
            _format = format;
            _name = name;
            _width = width;
        }

        public string Name
        {
            get { return _name;}
        }

        public string Format
        {
            get { return _format;}
        }

        public int Order
        {
            get { return _order;}
        }

        public double Width
        {
            get { return _width;}
        }
    }
}
