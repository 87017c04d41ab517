// Stand-in for Excel (Microsoft.Office.Interop.Excel), a Windows host program that cannot run
// here: only the members CreateExcelDoc calls. It keeps the cells it is given; SaveAs, and making
// the application visible, write the sheet as CSV (to the file given, or to Book1.csv in the
// temporary folder). Formatting is accepted and not kept.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlSaveAsAccessMode { xlNoChange = 1, xlShared = 2, xlExclusive = 3 }

    public enum XlHAlign { xlHAlignCenter = -4108, xlHAlignLeft = -4131, xlHAlignRight = -4152 }

    public class Application
    {
        private bool visible;
        public Workbooks Workbooks { get; private set; }

        public Application()
        {
            Workbooks = new Workbooks();
        }

        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                // Setting it to true writes each open workbook as a CSV file in the temporary
                // folder, whereas Excel only shows its window.
                if (visible)
                    foreach (Workbook workbook in Workbooks.opened)
                        workbook.write(Path.Combine(Path.GetTempPath(), workbook.Name + ".csv"));
            }
        }

        public void Quit()
        {
            Workbooks.opened.Clear();
        }
    }

    public class Workbooks
    {
        internal List<Workbook> opened = new List<Workbook>();

        public Workbook Add(object template)
        {
            Workbook workbook = new Workbook("Book" + (opened.Count + 1));
            opened.Add(workbook);
            return workbook;
        }
    }

    public class Workbook
    {
        public string Name { get; private set; }
        public Sheets Sheets { get; private set; }

        internal Workbook(string name)
        {
            Name = name;
            Sheets = new Sheets();
        }

        public void SaveAs(object filename, object fileFormat, object password, object writeResPassword,
            object readOnlyRecommended, object createBackup, XlSaveAsAccessMode accessMode, object conflictResolution,
            object addToMru, object textCodepage, object textVisualLayout, object local)
        {
            // Every argument but the file name is ignored and the sheet is written as
            // semicolon-separated CSV, whereas Excel saves in the format given.
            write(filename.ToString());
        }

        public void Close(object saveChanges, object filename, object routeWorkbook)
        {
        }

        internal void write(string filename)
        {
            File.WriteAllText(filename, ((Worksheet)Sheets[1]).toCsv(), Encoding.UTF8);
        }
    }

    public class Sheets
    {
        private Worksheet sheet = new Worksheet();

        public object this[object index]
        {
            // Every index gives the same single sheet, whereas Excel fails for an index past the
            // workbook's sheets.
            get { return sheet; }
        }
    }

    public class Worksheet
    {
        internal SortedDictionary<int, SortedDictionary<int, string>> cells = new SortedDictionary<int, SortedDictionary<int, string>>();
        public CellsAccess Cells { get; private set; }
        public RangeAccess Range { get; private set; }

        public Worksheet()
        {
            Cells = new CellsAccess(this);
            Range = new RangeAccess();
        }

        internal string toCsv()
        {
            StringBuilder csv = new StringBuilder();
            int lastColumn = cells.Values.SelectMany(row => row.Keys).DefaultIfEmpty(0).Max();
            for (int row = 1; row <= (cells.Count == 0 ? 0 : cells.Keys.Max()); row++)
            {
                SortedDictionary<int, string> columns;
                cells.TryGetValue(row, out columns);
                for (int col = 1; col <= lastColumn; col++)
                {
                    string value;
                    if (columns == null || !columns.TryGetValue(col, out value))
                        value = "";
                    if (col > 1)
                        csv.Append(';');
                    csv.Append('"').Append(value.Replace("\"", "\"\"")).Append('"');
                }
                csv.Append("\r\n");
            }
            return csv.ToString();
        }
    }

    public class CellsAccess
    {
        private Worksheet sheet;

        internal CellsAccess(Worksheet sheet)
        {
            this.sheet = sheet;
        }

        public object this[int row, int column]
        {
            // Gives the stored text or null, whereas Excel gives a Range object for the cell.
            get
            {
                SortedDictionary<int, string> columns;
                string value;
                if (sheet.cells.TryGetValue(row, out columns) && columns.TryGetValue(column, out value))
                    return value;
                return null;
            }
            set
            {
                if (!sheet.cells.ContainsKey(row))
                    sheet.cells[row] = new SortedDictionary<int, string>();
                sheet.cells[row][column] = value == null ? "" : value.ToString();
            }
        }
    }

    public class RangeAccess
    {
        public Range this[object cell1, object cell2]
        {
            get { return new Range(); }
        }
    }

    public class Range
    {
        public Interior Interior { get; } = new Interior();
        public Borders Borders { get; } = new Borders();
        public Font Font { get; } = new Font();
        public object HorizontalAlignment { get; set; }
        public object NumberFormat { get; set; }

        public Range EntireColumn
        {
            get { return this; }
        }

        /// <summary>
        /// Does nothing, unlike Excel, which merges the range.
        /// </summary>
        public void Merge(object across)
        {
        }

        public object AutoFit()
        {
            return true;
        }
    }

    public class Interior
    {
        public object Color { get; set; }
    }

    public class Borders
    {
        public object Color { get; set; }
    }

    public class Font
    {
        public object Bold { get; set; }
        public object Size { get; set; }
    }
}
