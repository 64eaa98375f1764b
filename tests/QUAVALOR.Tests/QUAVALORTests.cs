/*
 * Checks the delivery-note report's data queries and sheet output against fixed sample values
 * reached through IntexReptServBLClient. NewData and KeyRow supply a data object and a one-row key
 * for order K1/000123/001. GenerateReport chains BuildData into a QUAVALORReport the way the
 * document does, and the report writes the workbook to SheetFile. Cell reads that saved workbook
 * by 1-based row and column. WaitFor polls for files that printing or previewing produce outside
 * the test process.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.IO;
using System.Linq;
using System.Threading;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using WPFExcelReport;
using Xunit;

namespace QUAVALOR.Tests
{
    /// <summary>
    /// The document's jobs through QUAVALORData and QUAVALORReport, joined as QUAVALOR joins them,
    /// on the sample data of stubs/IntexReptServBL/intex.sql.
    /// </summary>
    public class QUAVALORTests
    {
        /// <summary>
        /// Fixed path where the report's workbook for order K1/000123 lands. Every test that
        /// generates a report deletes and rewrites this same file.
        /// </summary>
        private const string SheetFile = @"C:\intex.w\Report\发货单\K1000123.xls";

        private static QUAVALORData NewData()
        {
            // As QUAVALOR.SetUp hands them on.
            QUAVALORData m_Data = new QUAVALORData();
            // Only OracleDB and proxy are set. DataErrorsAnswerEmptySets leaves proxy unset, and
            // there the queries answer empty sets.
            m_Data.OracleDB = new OracleConnection();
            m_Data.proxy = new IntexReptServBLClient();
            return m_Data;
        }

        private static DataRow KeyRow(string WBBALIEFSCH)
        {
            // A detached one-row table holding only the four key columns, all untyped. With an
            // empty WBBALIEFSCH, AnOrderLineListsItsDeliveryNotes still gets both L00001 and
            // L00002.
            DataTable dt = new DataTable("WBBST");
            foreach (string column in new[] { "WBBAUFKRS", "WBBAUFLFD", "WBBAUFPOS", "WBBALIEFSCH" })
            {
                dt.Columns.Add(column);
            }
            return dt.Rows.Add("K1", "000123", "001", WBBALIEFSCH);
        }

        /// <summary>What GenerateReport does with the selected delivery note.</summary>
        private static DataSet GenerateReport(string PrintType, Action<DataSet> edit = null)
        {
            // BuildData fills these three lists by ref, and they pass to the report unchanged. The
            // report therefore sees the delivery-note, colour and batch keys from the same query.
            ArrayList listVV06 = new ArrayList(), ListColor = new ArrayList(), listBatchNo = new ArrayList();
            DataSet dsSource = NewData().BuildData(ref listVV06, ref ListColor, ref listBatchNo, KeyRow("L00001"));
            DataRow drLocal = dsSource.Tables["WBBST"].Rows[0];
            Dictionary<string, object> dicParamater = new Dictionary<string, object>();
            dicParamater["DocType"] = "QUAVALOR";
            dicParamater["Company"] = "INTEX";
            dicParamater["ExcelFile"] = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "QUAVALOR.xls");
            // WBBTAX comes from the built WBBST row, not from KeyRow. ToString turns a DBNull into
            // an empty string.
            foreach (string key in new[] { "WBBAUFKRS", "WBBAUFLFD", "WBBAUFPOS", "WBBALIEFSCH", "WBBTAX" })
            {
                dicParamater[key] = drLocal[key].ToString();
            }
            // This instance only supplies exAgent, through which the report writes the sheet.
            QUAVALORData m_DataX = new QUAVALORData(dicParamater);
            QUAVALORReport m_rpt = new QUAVALORReport(dicParamater);
            m_rpt.listBatchNo = listBatchNo;
            m_rpt.ListColor = ListColor;
            m_rpt.listVV06 = listVV06;
            m_rpt.Customer = dsSource.Tables["VKPOS"].Rows[0]["KDNAME1"].ToString();
            m_rpt.Address = dsSource.Tables["VVTLIEF"].Rows[0]["VVORT"].ToString();
            m_rpt.dsSource = dsSource;
            m_rpt.PrintType = PrintType;
            m_rpt.exAgent = m_DataX.exAgent;
            // edit runs after dsSource is attached to the report. Because the report holds the
            // same DataSet reference, a change such as blanking a length reaches the report's
            // data.
            edit?.Invoke(dsSource);
            // Deleting first lets the failing case prove that nothing was saved. File.Delete does
            // not throw when the file is absent.
            File.Delete(SheetFile);
            m_rpt.GetQUAVALORReport("EXCEL");
            return dsSource;
        }

        private static string Cell(ISheet sheet, int row, int column)
        {
            // Converts Excel's 1-based coordinates to NPOI's 0-based indexes. A missing row or
            // cell reads as "", as Cell(sheet, 38, 2) does.
            ICell cell = sheet.GetRow(row - 1)?.GetCell(column - 1);
            return cell == null ? "" : cell.ToString();
        }

        private static bool WaitFor(Func<bool> done)
        {
            // Polls up to 60 times with half-second sleeps, about 30 seconds in all. It then
            // checks once more, so a result that arrives during the last sleep still counts.
            for (int i = 0; i < 60 && !done(); i++)
            {
                Thread.Sleep(500);
            }
            return done();
        }

        [Fact]
        public void OpeningListsTheOpenOrderLines()
        {
            QUAVALORData m_Data = NewData();
            DataSet setUI = new DataSet();
            setUI.Tables.Add("VKPOS");
            // RowNum<1 never holds, so the query returns the two columns and no rows. Merging that
            // gives setUI a VKPOS schema before any data arrives.
            m_Data.orlReadCommand.CommandText = "SELECT B.KDKUNDNA,A.VKPAUFKRS FROM VKPOS A,KDSTAMM B"
                + " WHERE A.VKPMANDANT = B.KDMANDANT AND RowNum<1";
            DataSet dsResult = m_Data.Connect2Proxy(m_Data.orlReadCommand);
            dsResult.Tables[0].TableName = "VKPOS";
            setUI = m_Data.ImportDataTable(setUI, dsResult.Tables[0]);
            Assert.Equal(2, setUI.Tables["VKPOS"].Columns.Count);
            Assert.Empty(setUI.Tables["VKPOS"].Rows);

            // Merge matches VKPOS by name and, by default, adds the columns it lacks, so the rows
            // also carry VKPFARBE and STR.
            setUI.Merge(m_Data.LoadVKPOS());
            // Sorting by VKPAUFLFD fixes the row order, so the asserts don't depend on the order
            // the database returns rows.
            DataRow[] rows = setUI.Tables["VKPOS"].Select("", "VKPAUFLFD");
            Assert.Equal(new[] { "000123", "000124", "000125" }, rows.Select(r => r["VKPAUFLFD"].ToString()));
            Assert.Equal("华纺", rows[0]["KDKUNDNA"]);
            Assert.Equal("红色", rows[0]["VKPFARBE"]);
            Assert.Equal("衬衫布KA1F1", rows[0]["STR"]);
            Assert.Equal(2500.5m, rows[1]["VKPMENGE1"]);
        }

        [Fact]
        public void AnOrderLineListsItsDeliveryNotes()
        {
            DataTable dt = NewData().GetVVTLIEF(KeyRow("")).Tables["VVTLIEF"];
            Assert.Equal(new[] { "L00001", "L00002" }, dt.Select("", "VVTLIEFSCH").Select(r => r["VVTLIEFSCH"].ToString()));
            DataRow dr = dt.Select("VVTLIEFSCH = 'L00001'")[0];
            Assert.Equal("已发货", dr["STATUS"]);
            Assert.Equal("上海市浦东新区", dr["VVORT"]);
        }

        [Fact]
        public void ADeliveryNoteListsItsPiecesAndSummary()
        {
            ArrayList listVV06 = new ArrayList(), ListColor = new ArrayList(), listBatchNo = new ArrayList();
            DataTable dt = NewData().GetWBBST(ref listVV06, ref ListColor, ref listBatchNo, KeyRow("L00001")).Tables["WBBST"];
            Assert.Equal(17, dt.Rows.Count);
            Assert.Equal("红色", dt.Rows[0]["WBBFARBE"]);
            Assert.Equal(10.0m, dt.Rows[0]["WBBSSTKLG"]);
            Assert.Equal(new[] { "L00001" }, listVV06.Cast<string>());
            Assert.Equal(new[] { "A01", "B02" }, ListColor.Cast<string>());
            // "12" is the tail of "A12" and still counts as a batch of its own.
            Assert.Equal(new[] { "A12", "12" }, listBatchNo.Cast<string>());
        }

        [Fact]
        public void GetCOLORGivesTheColourKeysOfADeliveryNote()
        {
            DataTable dt = NewData().GetCOLOR(KeyRow("L00001")).Tables["COLOR"];
            Assert.Equal(new[] { "A01", "B02" }, dt.Select("", "COLORSD").Select(r => r["COLORSD"].ToString()));
        }

        [Fact]
        public void DataErrorsAnswerEmptySets()
        {
            QUAVALORData m_Data = new QUAVALORData();
            m_Data.OracleDB = new OracleConnection();
            ArrayList listVV06 = new ArrayList(), ListColor = new ArrayList(), listBatchNo = new ArrayList();
            Assert.Empty(m_Data.LoadVKPOS().Tables);
            Assert.Empty(m_Data.BuildData(ref listVV06, ref ListColor, ref listBatchNo, KeyRow("L00001")).Tables);
        }

        [Fact]
        public void ExcelSavesTheFilledWorkbook()
        {
            DataSet dsSource = GenerateReport("JustExcel");
            // Table names are sorted so the comparison ignores the order of the tables in the set.
            Assert.Equal(new[] { "VKPOS", "VVTLIEF", "WBBST" }, dsSource.Tables.Cast<DataTable>().Select(t => t.TableName).OrderBy(n => n));
            ISheet sheet;
            using (FileStream fs = File.OpenRead(SheetFile))
            {
                sheet = new HSSFWorkbook(fs).GetSheet("L00001");
            }
            Assert.Equal("华纺股份有限公司", Cell(sheet, 5, 5));
            Assert.Equal(DateTime.Now.Year + "年" + DateTime.Now.Month + "月" + DateTime.Now.Day + "日", Cell(sheet, 5, 19));
            Assert.Equal("上海市浦东新区", Cell(sheet, 6, 5));
            Assert.Equal("K1-000123-001", Cell(sheet, 3, 22));
            Assert.Equal("L00001", Cell(sheet, 4, 22));
            // A01/A12: ten pieces in the first group, two more in the second.
            Assert.Equal("1001", Cell(sheet, 11, 2));
            Assert.Equal("10", Cell(sheet, 11, 5));
            Assert.Equal("1010", Cell(sheet, 20, 2));
            Assert.Equal("1012", Cell(sheet, 12, 7));
            Assert.Equal("120", Cell(sheet, 12, 10));
            // A01/12 goes to column 12; B02/A12 to the next block, 25 rows lower; B02/12 has none.
            Assert.Equal("12", Cell(sheet, 8, 12));
            Assert.Equal("2003", Cell(sheet, 13, 12));
            Assert.Equal("B02", Cell(sheet, 34, 5));
            Assert.Equal("3002", Cell(sheet, 37, 2));
            Assert.Equal("", Cell(sheet, 38, 2));
            // GetRow is 0-based, so indexes 49 and 50 are sheet rows 50 and 51. Row 50 stays
            // visible, while rows 51 through at least 500 are hidden.
            Assert.False(sheet.GetRow(49)?.ZeroHeight ?? false);
            Assert.True(sheet.GetRow(50).ZeroHeight);
            Assert.True(sheet.GetRow(499).ZeroHeight);

            // A piece without a length stops the sheet, and the half-filled workbook isn't saved.
            Assert.ThrowsAny<Exception>(() => GenerateReport("JustExcel", ds => ds.Tables["WBBST"].Rows[12]["WBBSSTKLG"] = DBNull.Value));
            Assert.False(File.Exists(SheetFile));
        }

        [Fact]
        public void PrintPrintsTheSheetAndSavesIt()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            // Starting a second early keeps a PDF whose write time rounds down to the start still
            // counting.
            DateTime start = DateTime.Now.AddSeconds(-1);
            GenerateReport("DirectPrint");
            Assert.True(File.Exists(SheetFile));
            // Only PDFs in the user's PDF folder written since start count, so output from earlier
            // runs can't satisfy the check.
            Assert.True(WaitFor(() => Directory.Exists(folder)
                && Directory.GetFiles(folder, "*.pdf").Any(f => File.GetLastWriteTime(f) >= start)));
        }

        [Fact]
        public void PreviewOpensTheSavedWorkbookInExcel()
        {
            // Removes any earlier log from the working directory, so only this run's Excel launch
            // can satisfy the later check.
            File.Delete("EXCEL.EXE.log");
            GenerateReport("OpenExcel");
            Assert.True(File.Exists(SheetFile));
            // Mono hands the path over without its backslashes.
            Assert.True(WaitFor(() => File.Exists("EXCEL.EXE.log") && File.ReadAllText("EXCEL.EXE.log").Contains("K1000123.xls")));
        }
    }
}
