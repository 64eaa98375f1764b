using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ReflectionStudio.Core.Events;

namespace WPFExcelReport
{
    /// <summary>
    /// Fills one sheet of a delivery-note workbook for a single sales-order line; the caller sets
    /// ListColor, listBatchNo, Customer, Address and PrintType before GetQUAVALORReport runs.
    /// </summary>
    internal class QUAVALORReport : BaseReport
    {
        private byte[] b;
        private string VKAUFNum = "";
        private string CellName = "";
        private string CellValue = "";
        private string WBBAUFKRS;
        private string WBBAUFLFD;
        private string WBBAUFPOS;
        private string WBBALIEFSCH;
        private string WBBTAX;
        private string DocType;
        public ArrayList listVV06;
        public ArrayList ListColor;
        public ArrayList listBatchNo;
        private string orderComments = "备注：";
        public string Customer = "";
        public string Address = "";
        private string DateCurrent = "";
        private string strCompany;
        private string strExcelFile;
        public string PrintType = "JustExcel";

        public QUAVALORReport()
        {
        }

        public QUAVALORReport(Dictionary<string, object> dicParamater)
            : base(dicParamater)
        {
            WBBAUFKRS = dicParamater["WBBAUFKRS"].ToString().Trim();
            WBBAUFLFD = dicParamater["WBBAUFLFD"].ToString().Trim();
            WBBAUFPOS = dicParamater["WBBAUFPOS"].ToString().Trim();
            VKAUFNum = WBBAUFKRS + "-" + WBBAUFLFD + "-" + WBBAUFPOS;
            WBBALIEFSCH = dicParamater["WBBALIEFSCH"].ToString().Trim();
            WBBTAX = dicParamater["WBBTAX"].ToString().Trim();
            DocType = dicParamater["DocType"].ToString().Trim();
            strCompany = dicParamater["Company"].ToString().Trim();
            strExcelFile = dicParamater["ExcelFile"].ToString().Trim();

            System.DateTime now = System.DateTime.Now;
            DateCurrent = now.Year.ToString() + "年" + now.Month.ToString() + "月" + now.Day.ToString() + "日";
        }

        /// <summary>
        /// Writes pieces in blocks of 25 sheet rows: each block holds up to four column groups of
        /// 10 rows, and each colour and batch pair starts a new group with its own heading.
        /// </summary>
        private void FillInWBBST(DataTable dtSource)
        {
            try
            {
                string d = "";
                string e = "";

                DataSet ds = new DataSet();
                int g = 0;
                int h = 10;
                int i = 2;
                int j = 0;
                int l = 25;
                int m = 10;

                decimal w = 0;

                int codeIndex = 0;

                // g is the last written row, m the row just above the first data row of the
                // current block, j the block index. With j = 0 and l = 25, m = 10, so data rows
                // run 11 to 20; block 1 runs 36 to 45.
                g = h;
                m = j * l + h;
                string query = "";

                bool isNewPage = false;

                foreach (string color in ListColor)
                {
                    foreach (string batchNo in listBatchNo)
                    {
                        ds = new DataSet();
                        // Single quotes are doubled because DataTable.Select parses the filter as
                        // an expression; a colour or batch containing ' would otherwise break the
                        // filter.
                        query = "WBBTAX='" + color.Replace("'", "''") + "' and WBBDPART='" + batchNo.Replace("'", "''") + "'";
                        ds.Merge(dtSource.Select(query));

                        // Merging an empty row array adds no table, so colour and batch pairs with
                        // no pieces are skipped here and leave isNewPage unchanged.
                        if(ds.Tables.Count <= 0)
                        {
                            continue;
                        }

                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            string temp = "";
                            temp += dr["WBBART"].ToString().Trim();
                            temp += "-" + dr["WBBFARBE"].ToString().Trim();
                            temp += "-" + dr["WBBVAR"].ToString().Trim();

                            int newLindex = i;
                            // Only true for the very first row written, before g is moved past h;
                            // it places the block header and the first group heading at column 5.
                            if (g == h)
                            {
                                newLindex = 5;
                                if (g == h)
                                {
                                    newLindex = 5;
                                    exAgent.SetCellValue(m - 5, 5, Customer, false);
                                    exAgent.SetCellValue(m - 5, 19, DateCurrent, false);
                                    exAgent.SetCellValue(m - 4, 5, Address, false);
                                    exAgent.SetCellValue(m - 7, 22, VKAUFNum, false);
                                    exAgent.SetCellValue(m - 6, 22, WBBALIEFSCH, false);
                                }

                                exAgent.SetCellValue(m - 3, newLindex, temp, false);
                                exAgent.SetCellValue(m - 1, newLindex, color, false);
                                exAgent.SetCellValue(m - 2, newLindex, batchNo, false);
                            }

                            // A new pair that starts while the third or fourth group is in use
                            // goes to a fresh block, since only groups 0 and 1 share the upper
                            // half of a block.
                            if (isNewPage == true && codeIndex >= 2)
                            {
                                isNewPage = false;
                                codeIndex = 0;
                                j = j + 1;
                                g = j * l + h;
                                i = 2;
                                newLindex = 5;
                                m = j * l + h;
                                exAgent.SetCellValue(m - 5, 5, Customer, false);
                                exAgent.SetCellValue(m - 5, 19, DateCurrent, false);
                                exAgent.SetCellValue(m - 4, 5, Address, false);
                                exAgent.SetCellValue(m - 7, 22, VKAUFNum, false);
                                exAgent.SetCellValue(m - 6, 22, WBBALIEFSCH, false);
                                exAgent.SetCellValue(m - 3, newLindex, temp, false);
                                exAgent.SetCellValue(m - 1, newLindex, color, false);
                                exAgent.SetCellValue(m - 2, newLindex, batchNo, false);
                            }
                            // A new pair in the first or second group moves to group 2 at column
                            // 12, in the same block and on the same rows.
                            if (isNewPage == true && codeIndex < 2)
                            {
                                isNewPage = false;
                                codeIndex = 2;
                                g = j * l + h;
                                i = 12;
                                newLindex = 12;

                                m = j * l + h;
                                exAgent.SetCellValue(m - 3, newLindex, temp, false);
                                exAgent.SetCellValue(m - 1, newLindex, color, false);
                                exAgent.SetCellValue(m - 2, newLindex, batchNo, false);
                            }


                            d = dr["WBBSTKNR"].ToString().Trim();
                            e = dr["WBBSSTKLG"].ToString().Trim();
                            // WBBSSTKLG is already rounded to one decimal by the query;
                            // Convert.ToDecimal throws on an empty or non-numeric value, and the
                            // outer catch then stops the whole sheet before it is saved.
                            w =  System.Math.Round(System.Convert.ToDecimal(e), 1);

                            g++;
                            //判断一页是否足够，大于10行，则另起一页
                            if (g - m == 11)
                            {
                                g = m + 1;
                                i = i + 5;
                                codeIndex = codeIndex + 1;
                                // After the fourth group (columns 2, 7, 12, 17) the block is full;
                                // the next block starts 25 rows lower and repeats the header.
                                if (codeIndex == 4)
                                {
                                    codeIndex = 0;
                                    j = j + 1;
                                    g = j * l + h + 1;
                                    i = 2;
                                    newLindex = 5;
                                    m = j * l + h;

                                    exAgent.SetCellValue(m - 5, 5, Customer, false);
                                    exAgent.SetCellValue(m - 5, 19, DateCurrent, false);
                                    exAgent.SetCellValue(m - 4, 5, Address, false);
                                    exAgent.SetCellValue(m - 7, 22, VKAUFNum, false);
                                    exAgent.SetCellValue(m - 6, 22, WBBALIEFSCH, false);
                                    exAgent.SetCellValue(m - 3, newLindex, temp, false);
                                    exAgent.SetCellValue(m - 1, newLindex, color, false);
                                    exAgent.SetCellValue(m - 2, newLindex, batchNo, false);
                                }
                            }
                            //插入表身数据
                            exAgent.SetCellValue(g, i, d, false);
                            // The length goes three columns right of the piece number in the same
                            // group.
                            exAgent.SetCellValue(g, i + 3, w, false);
                        }

                        isNewPage = true;
                    }
                }

                // j is the last block index used, so every row past the filled blocks is hidden.
                HideNullRows(j);
            }
            catch(Exception ex)
            {
                // A failure while filling is logged and passed on, so the caller saves no
                // half-filled sheet.
                Tracer.Error(ex.StackTrace, ex);
                throw;
            }

        }

        /// <summary>
        /// Hides from the first row after block number pages; pages = 0 starts hiding at row 26.
        /// </summary>
        private void HideNullRows(int pages)
        {
            try
            {
                exAgent.HideRows((pages+1) * 25+1, 1, 500, 999);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            
        }


        /// <summary>
        /// Only "EXCEL" builds a sheet; any other value still saves and closes exAgent without
        /// filling anything.
        /// </summary>
        public void GetQUAVALORReport(string fileType)
        {
            var query = from dwWBBST in this.dsSource.Tables["WBBST"].AsEnumerable() select dwWBBST;

            string h = "";
            string level = "VV06"; //判断是VV06还是VV05级别

            string fileName;
            string sheetFile = "";

            fileName = fileType;
            switch (fileName)
            {
                case "EXCEL":
                    fileName = @"C:\intex.w\Report\" + strExcelFile;
                    // Replaces the full path set just above, so the template name is passed as is
                    // to exAgent.Open.
                    fileName = strExcelFile;
                    exAgent.Open(fileName);
                    exAgent.Company = strCompany;
                    exAgent.strExcelFile = strExcelFile;

                    // Output file is named after order fields WBBAUFKRS and WBBAUFLFD only, so
                    // lines that share both write to the same file.
                    sheetFile = @"C:\intex.w\Report\发货单\" + WBBAUFKRS + WBBAUFLFD + ".xls";
                    h = WBBALIEFSCH.Trim();
                    exAgent.CreateNewSheet(sheetFile, level, h, "", "");
                    this.FillInWBBST(dsSource.Tables["WBBST"]);

                    break;
                default:
                    break;
            }


            if (exAgent != null)
            {
                // Printing happens before Save and Close, while the workbook is still open.
                if (PrintType == "DirectPrint")
                {
                    exAgent.PrintOut("Shee1", 1, false);
                }

                exAgent.Save("");
                exAgent.Close();
                if (PrintType == "OpenExcel")
                {
                    // Opens the saved file in Excel only after Close, so the file is no longer
                    // held by exAgent.
                    System.Diagnostics.Process.Start("EXCEL.EXE", sheetFile);
                }

            }
        }
    }
}
