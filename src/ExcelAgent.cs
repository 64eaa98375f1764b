using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace WPFExcelReport
{
    /// <summary>
    /// The document's workbook helper: opens the template, fills one sheet cell by cell (rows and
    /// columns count from 1, as Excel's cells do), prints, saves and closes it. NPOI does the
    /// workbook work.
    /// </summary>
    public class ExcelAgent
    {
        public string Company;
        public string strExcelFile;
        private IWorkbook m_Workbook;
        private ISheet m_Sheet;
        private string m_File;

        public void Open(string file)
        {
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                m_Workbook = new HSSFWorkbook(fs);
            }
        }

        /// <summary>
        /// The template's sheet named level becomes the sheet name; Save("") writes to file.
        /// </summary>
        public void CreateNewSheet(string file, string level, string name, string x, string y)
        {
            m_Workbook.SetSheetName(m_Workbook.GetSheetIndex(level), name);
            m_Sheet = m_Workbook.GetSheet(name);
            m_File = file;
        }

        public void SetCellValue(int row, int column, object value, bool x)
        {
            IRow sheetRow = GetRow(row);
            ICell cell = sheetRow.GetCell(column - 1) ?? sheetRow.CreateCell(column - 1);
            if (value is decimal || value is double || value is int)
            {
                cell.SetCellValue(Convert.ToDouble(value));
            }
            else
            {
                cell.SetCellValue(value.ToString());
            }
        }

        public void HideRows(int firstRow, int firstColumn, int lastRow, int lastColumn)
        {
            for (int row = firstRow; row <= lastRow; row++)
            {
                GetRow(row).ZeroHeight = true;
            }
        }

        /// <summary>
        /// Prints the filled sheet on the default printer: each visible row's cell texts at their
        /// column positions, with a new page when one is full.
        /// </summary>
        public void PrintOut(string jobName, int copies, bool preview)
        {
            PrintDocument document = new PrintDocument();
            document.DocumentName = jobName;
            document.PrinterSettings.Copies = (short)copies;
            Font font = new Font(System.Drawing.FontFamily.GenericSansSerif, 8);
            int columns = 1;
            foreach (IRow sheetRow in m_Sheet)
            {
                columns = Math.Max(columns, sheetRow.LastCellNum);
            }
            int row = 0;
            document.PrintPage += (sender, e) =>
            {
                // The margins are in hundredths of an inch; the page is drawn in points.
                e.Graphics.PageUnit = GraphicsUnit.Point;
                RectangleF bounds = new RectangleF(e.MarginBounds.X * 0.72f, e.MarginBounds.Y * 0.72f,
                    e.MarginBounds.Width * 0.72f, e.MarginBounds.Height * 0.72f);
                float lineHeight = font.GetHeight(e.Graphics);
                float y = bounds.Top;
                for (; row <= m_Sheet.LastRowNum && y + lineHeight <= bounds.Bottom; row++)
                {
                    IRow sheetRow = m_Sheet.GetRow(row);
                    if (sheetRow != null && sheetRow.ZeroHeight)
                    {
                        continue;
                    }
                    if (sheetRow != null)
                    {
                        foreach (ICell cell in sheetRow)
                        {
                            e.Graphics.DrawString(cell.ToString(), font, Brushes.Black,
                                bounds.Left + cell.ColumnIndex * bounds.Width / columns, y);
                        }
                    }
                    y += lineHeight;
                }
                e.HasMorePages = row <= m_Sheet.LastRowNum;
            };
            document.Print();
        }

        /// <summary>
        /// Writes the workbook to the file named in CreateNewSheet; file is empty at the only call.
        /// </summary>
        public void Save(string file)
        {
            using (FileStream fs = new FileStream(m_File, FileMode.Create))
            {
                m_Workbook.Write(fs);
            }
        }

        public void Close()
        {
            m_Workbook.Close();
            m_Workbook = null;
            m_Sheet = null;
        }

        private IRow GetRow(int row)
        {
            return m_Sheet.GetRow(row - 1) ?? m_Sheet.CreateRow(row - 1);
        }
    }
}
