using System;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace WPFExcelReport
{
    /// <summary>
    /// The document's workbook helper: opens the template, fills one sheet cell by cell (rows and
    /// columns count from 1, as Excel's cells do), saves and closes it. NPOI does the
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
        /// Writes the workbook to the file named in CreateNewSheet, or to file when one is given.
        /// </summary>
        public void Save(string file)
        {
            using (FileStream fs = new FileStream(file == "" ? m_File : file, FileMode.Create))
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
