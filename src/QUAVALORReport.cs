/*
 * Writes one delivery note's WBBST rows into an Excel sheet through exAgent. The constructor reads
 * the order and delivery keys from the parameter dictionary. GetQUAVALORReport opens the workbook
 * and creates a sheet named after the delivery note. FillInWBBST then lays the rows out in blocks
 * of 25 sheet rows and hides the rows below them. Last, the workbook is printed, saved, closed or
 * opened as PrintType says; FillInWBBST walks ListColor, then listBatchNo, giving one output group
 * per pair that has rows.
 */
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
        /// <summary>
        /// Joined order number shown in every block header: K1, 0001 and 010 give K1-0001-010.
        /// </summary>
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
        /// <summary>
        /// ListColor and listBatchNo drive the fill loops and must be set first, or the outer
        /// foreach throws.
        /// </summary>
        public ArrayList ListColor;
        public ArrayList listBatchNo;
        private string orderComments = "备注：";
        public string Customer = "";
        public string Address = "";
        private string DateCurrent = "";
        private string strCompany;
        private string strExcelFile;
        /// <summary>
        /// "DirectPrint" prints before saving, "OpenExcel" starts Excel on the file after closing,
        /// and any other value just saves and closes.
        /// </summary>
        public string PrintType = "JustExcel";

        public QUAVALORReport()
        {
        }

        /// <summary>
        /// Every key read here must exist with a non-null value, or the indexer or ToString throws.
        /// Values are trimmed once, so sheet text and file names carry no padding.
        /// </summary>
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
            // Month and day are written without zero padding.
            DateCurrent = now.Year.ToString() + "年" + now.Month.ToString() + "月" + now.Day.ToString() + "日";
        }

        /// <summary>
        /// Writes each piece number with its length three columns to the right. A block spans 25
        /// sheet rows and holds four column groups of ten data rows, at columns 2, 7, 12 and 17.
        /// Each colour and batch pair starts either at column 2 of a new block or at column 12 of
        /// the current one, so at most two pairs start in one block.
        /// </summary>
        private void FillInWBBST(DataTable dtSource)
        {
            try
            {
                string pieceNo = "";
                string lengthText = "";

                DataSet ds = new DataSet();
                int row = 0;
                int headerRows = 10;
                int column = 2;
                int block = 0;
                int blockRows = 25;
                int topRow = 10;

                decimal length = 0;

                int codeIndex = 0;

                // row is the last written row, topRow the row just above the first data row of the
                // current block, block the block index. With block = 0 and blockRows = 25,
                // topRow = 10, so data rows run 11 to 20; block 1 runs 36 to 45.
                row = headerRows;
                topRow = block * blockRows + headerRows;
                string query = "";

                bool isNewPage = false;

                foreach (string color in ListColor)
                {
                    foreach (string batchNo in listBatchNo)
                    {
                        ds = new DataSet();
                        // Quotes are doubled because a quote ends a string literal in a
                        // DataTable.Select filter. The comparison is exact, so the untrimmed list
                        // values must match the cell text.
                        query = "WBBTAX='" + color.Replace("'", "''") + "' and WBBDPART='" + batchNo.Replace("'", "''") + "'";
                        ds.Merge(dtSource.Select(query));

                        if(ds.Tables.Count <= 0)
                        {
                            continue;
                        }

                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            string article = "";
                            article += dr["WBBART"].ToString().Trim();
                            article += "-" + dr["WBBFARBE"].ToString().Trim();
                            article += "-" + dr["WBBVAR"].ToString().Trim();

                            // headColumn is where a header's article, batch and colour go: column
                            // 5 for a pair at a block's left, 12 for a pair started at column 12.
                            int headColumn = column;
                            // Only true for the very first row written, before row is moved past
                            // headerRows; it places the block header and the first group heading
                            // at column 5.
                            if (row == headerRows)
                            {
                                headColumn = 5;
                                exAgent.SetCellValue(topRow - 5, 5, Customer, false);
                                exAgent.SetCellValue(topRow - 5, 19, DateCurrent, false);
                                exAgent.SetCellValue(topRow - 4, 5, Address, false);
                                exAgent.SetCellValue(topRow - 7, 22, VKAUFNum, false);
                                exAgent.SetCellValue(topRow - 6, 22, WBBALIEFSCH, false);
                                exAgent.SetCellValue(topRow - 3, headColumn, article, false);
                                exAgent.SetCellValue(topRow - 1, headColumn, color, false);
                                exAgent.SetCellValue(topRow - 2, headColumn, batchNo, false);
                            }

                            // A new pair after the previous one reached column 12 or 17 opens the
                            // next block. For block 1, topRow is 35, the header fills rows 28 to
                            // 34 and data starts at row 36.
                            if (isNewPage == true && codeIndex >= 2)
                            {
                                isNewPage = false;
                                codeIndex = 0;
                                block = block + 1;
                                row = block * blockRows + headerRows;
                                column = 2;
                                headColumn = 5;
                                topRow = block * blockRows + headerRows;
                                exAgent.SetCellValue(topRow - 5, 5, Customer, false);
                                exAgent.SetCellValue(topRow - 5, 19, DateCurrent, false);
                                exAgent.SetCellValue(topRow - 4, 5, Address, false);
                                exAgent.SetCellValue(topRow - 7, 22, VKAUFNum, false);
                                exAgent.SetCellValue(topRow - 6, 22, WBBALIEFSCH, false);
                                exAgent.SetCellValue(topRow - 3, headColumn, article, false);
                                exAgent.SetCellValue(topRow - 1, headColumn, color, false);
                                exAgent.SetCellValue(topRow - 2, headColumn, batchNo, false);
                            }
                            // A new pair after one that used only columns 2 and 7 starts at column
                            // 12 of the same block, with only its own article, colour and batch
                            // above it.
                            if (isNewPage == true && codeIndex < 2)
                            {
                                isNewPage = false;
                                codeIndex = 2;
                                row = block * blockRows + headerRows;
                                column = 12;
                                headColumn = 12;

                                topRow = block * blockRows + headerRows;
                                exAgent.SetCellValue(topRow - 3, headColumn, article, false);
                                exAgent.SetCellValue(topRow - 1, headColumn, color, false);
                                exAgent.SetCellValue(topRow - 2, headColumn, batchNo, false);
                            }


                            pieceNo = dr["WBBSTKNR"].ToString().Trim();
                            lengthText = dr["WBBSSTKLG"].ToString().Trim();
                            // WBBSSTKLG is already rounded to one decimal by the query;
                            // Convert.ToDecimal throws on an empty or non-numeric value, and the
                            // outer catch then stops the whole sheet before it is saved.
                            length =  System.Math.Round(System.Convert.ToDecimal(lengthText), 1);

                            // Incrementing first makes each group start at topRow + 1; the
                            // eleventh row wraps to the next group five columns right.
                            row++;
                            //判断一页是否足够，大于10行，则另起一页
                            if (row - topRow == 11)
                            {
                                row = topRow + 1;
                                column = column + 5;
                                codeIndex = codeIndex + 1;
                                // After the group at column 17 the pair continues in a new block.
                                // row is set straight to its first data row because the increment
                                // already happened, and the header repeats the current pair's
                                // details.
                                if (codeIndex == 4)
                                {
                                    codeIndex = 0;
                                    block = block + 1;
                                    row = block * blockRows + headerRows + 1;
                                    column = 2;
                                    headColumn = 5;
                                    topRow = block * blockRows + headerRows;

                                    exAgent.SetCellValue(topRow - 5, 5, Customer, false);
                                    exAgent.SetCellValue(topRow - 5, 19, DateCurrent, false);
                                    exAgent.SetCellValue(topRow - 4, 5, Address, false);
                                    exAgent.SetCellValue(topRow - 7, 22, VKAUFNum, false);
                                    exAgent.SetCellValue(topRow - 6, 22, WBBALIEFSCH, false);
                                    exAgent.SetCellValue(topRow - 3, headColumn, article, false);
                                    exAgent.SetCellValue(topRow - 1, headColumn, color, false);
                                    exAgent.SetCellValue(topRow - 2, headColumn, batchNo, false);
                                }
                            }
                            //插入表身数据
                            exAgent.SetCellValue(row, column, pieceNo, false);
                            exAgent.SetCellValue(row, column + 3, length, false);
                        }

                        isNewPage = true;
                    }
                }

                // block is the last block index used, so every row past the filled blocks is
                // hidden.
                HideNullRows(block);
            }
            catch(Exception ex)
            {
                // A failure while filling is logged and passed on, so the caller saves no
                // half-filled sheet.
                Tracer.Error(ex.StackTrace, ex);
                throw;
            }

        }

        private void HideNullRows(int pages)
        {
            try
            {
                // Hiding starts just past the last block used: block 0 gives row 26, block 2 gives
                // row 76. Errors here are only logged, so the save still runs.
                exAgent.HideRows((pages+1) * 25+1, 1, 500, 999);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
            
        }


        public void GetQUAVALORReport(string fileType)
        {
            string sheetName = "";
            // Passed with the sheet name to CreateNewSheet as its second argument.
            string level = "VV06"; //判断是VV06还是VV05级别

            string fileName;
            string sheetFile = "";

            fileName = fileType;
            // Only "EXCEL" opens the workbook and fills a sheet; for other values the save and
            // close below still run.
            switch (fileName)
            {
                case "EXCEL":
                    fileName = strExcelFile;
                    exAgent.Open(fileName);
                    exAgent.Company = strCompany;
                    exAgent.strExcelFile = strExcelFile;

                    // The path uses only WBBAUFKRS and WBBAUFLFD, with no separator. The delivery
                    // note goes into the sheet name instead.
                    sheetFile = @"C:\intex.w\Report\发货单\" + WBBAUFKRS + WBBAUFLFD + ".xls";
                    sheetName = WBBALIEFSCH.Trim();
                    exAgent.CreateNewSheet(sheetFile, level, sheetName, "", "");
                    this.FillInWBBST(dsSource.Tables["WBBST"]);

                    break;
                default:
                    break;
            }


            if (exAgent != null)
            {
                if (PrintType == "DirectPrint")
                {
                    exAgent.PrintOut("Shee1", 1, false);
                }

                // OpenExcel starts Excel only after Close, passing the sheetFile path.
                exAgent.Save("");
                exAgent.Close();
                if (PrintType == "OpenExcel")
                {
                    System.Diagnostics.Process.Start("EXCEL.EXE", sheetFile);
                }

            }
        }
    }
}
