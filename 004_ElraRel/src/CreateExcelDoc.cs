/*
 * Drives Excel through COM interop to build one worksheet and save it. The constructor starts
 * Excel, adds a workbook and keeps its first sheet. createHeaders and addData then write into
 * 1-based cells, using getCellName to turn each target into an A1-style range before styling it.
 * saveAs must come last, because it closes the workbook and quits Excel.
 */
using System;
using System.Drawing;
using System.Diagnostics;

using Microsoft.Office.Interop.Excel;

namespace ElraRel
{
    public class CreateExcelDoc
    {


        /// <summary>
        /// Public
        /// </summary>
        public bool isAvailable { get; private set; }


        /// <summary>
        /// Private
        /// </summary>
        private Application app = null;
        private Workbook workbook = null;
        private Worksheet worksheet = null;
        private Range workSheet_range = null;
        /// <summary>
        /// Index 0 is empty, so a 1-based column number maps straight to its letter. Only columns 1
        /// to 26 (A to Z) resolve; a larger index throws IndexOutOfRangeException.
        /// </summary>
        String[] _baseColName = { "", "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z" };

        /// <summary>
        ///  construction
        /// </summary>
        public CreateExcelDoc()
        {
            createDoc( false );
        }

        public CreateExcelDoc( bool visible )
        {
            createDoc( visible );
        }

        /// <summary>
        ///  create excel doc
        /// </summary>
        private void createDoc( bool visible )
        {
            try
            {
                // Set before the steps so it ends true only if they all succeed. When one throws,
                // the fields it and later steps would set stay null, so check this before other
                // calls.
                isAvailable = true;
                app = new Application();
                app.Visible = visible;

                workbook = app.Workbooks.Add( 1 );
                worksheet = (Worksheet) workbook.Sheets[1];
            }
            catch( Exception ex )
            {
                isAvailable = false;
                Debug.WriteLine( this + " " + ex.Message );
            }
            finally
            {
            }
        }

        /// <summary>
        /// fede to show or not
        /// </summary>
        public void Visible( bool b )
        {
            app.Visible = b;
        }

        /// <summary>
        /// save some object
        /// </summary>
        public void saveAs( string filename )
        {
            if( System.IO.File.Exists( filename ) )
                System.IO.File.Delete( filename );

            workbook.SaveAs( filename, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing );
            // After closing and quitting, no later call on this instance can use the workbook or
            // Excel.
            workbook.Close( true, Type.Missing, Type.Missing );
            app.Quit();
        }

        private class Cells
        {
            public string cell1 { get; set; }
            public string cell2 { get; set; }
        }


        /// <summary>
        /// Builds the start and end names of a one-row span. For row 3, col 2 and mergeColumns 3,
        /// the end index is 2+3-1 = 4, giving B3 to D3. A mergeColumns of 0 or 1 gives B3 for both
        /// names, so the span is one cell.
        /// </summary>
        private Cells getCellName( int row, int col, int mergeColumns )
        {
            Cells r = new Cells();
            r.cell1 = _baseColName[col] + row.ToString();
            if( mergeColumns > 0 )
            {
                r.cell2 = _baseColName[col+mergeColumns-1] + row.ToString();
            }
            else
                r.cell2 = _baseColName[col + mergeColumns ] + row.ToString();

            return r;
        }



        /// <summary>
        /// Writes text into the first cell, merges the span, then fills, borders, bolds and centres
        /// it. A negative fontSize leaves the size as it is.
        /// </summary>
        public void createHeaders( int row, int col, string text, int mergeColumns, Color background, bool boldOrNot, int fontSize, Color foreground )
        {
            worksheet.Cells[row, col] = text;

            Cells rg = getCellName( row, col, mergeColumns );
            workSheet_range = worksheet.Range[rg.cell1, rg.cell2];

            workSheet_range.Merge( mergeColumns );

            workSheet_range.Interior.Color = background.ToArgb();
            workSheet_range.Borders.Color = System.Drawing.Color.Black.ToArgb();
            workSheet_range.Font.Bold = boldOrNot;
            if( fontSize >= 0 )
                workSheet_range.Font.Size = fontSize;

            workSheet_range.EntireColumn.AutoFit();
            workSheet_range.HorizontalAlignment = XlHAlign.xlHAlignCenter;
        }

        public void createHeaders( int row, int col, string text, int mergeColumns, Color background, bool boldOrNot, int fontSize )
        {
            // Passes black as the foreground colour.
            this.createHeaders( row, col, text, mergeColumns, background, boldOrNot, fontSize, System.Drawing.Color.Black );
        }



        public void addData( int row, int col, string data, string format )
        {
            // Writes the value, then fits its column, borders the single cell and sets format as
            // its Excel number format.
            worksheet.Cells[row, col] = data;

            Cells rg = this.getCellName( row, col, 0 );

            workSheet_range = (Range) worksheet.Range[rg.cell1, rg.cell2];
            workSheet_range.EntireColumn.AutoFit();
            workSheet_range.Borders.Color = System.Drawing.Color.Black.ToArgb();

            workSheet_range.NumberFormat = format;
        }

        public void addData( int row, int col, string data )
        {
            // Uses an empty number format.
            this.addData( row, col, data, "" );
        }

    }
}
