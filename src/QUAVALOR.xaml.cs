/*
 * A WPF document view that steps from sales order positions to their delivery notes and then to
 * the piece records of one delivery note, and turns the current selection into a report. SetUp
 * must run before anything else, because it takes the Oracle connection, parameter set and proxy
 * from the dictionary and hands them to the QUAVALORData helper. btnUpdate_Click, which
 * Window_Loaded also calls, builds an empty four-table schema and then merges in the sales
 * positions. Each grid selection clears and refills the tables below it through the shared setUI
 * and dwWBBST fields, and GenerateReport reuses the last dwWBBST key row.
 */
using ReflectionStudio.Core.Events;
using ReflectionStudio.Core.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Windows;
using System.Windows.Controls;

namespace WPFExcelReport
{
    /// <summary>
    /// QUAVALOR.xaml 的交互逻辑
    /// </summary>
    public partial class QUAVALOR : ReflectionStudio.Components.UserControls.DocumentBase
    {
        /// <summary>
        /// Parameter dictionary received in SetUp; GenerateReport writes the keys of the chosen
        /// delivery into it before passing it to the report and the second data helper.
        /// </summary>
        private Dictionary<string, object> dicParamater;
        public System.Data.OracleClient.OracleConnection OracleDB;
        public IntexReptServBLClient proxy;
        /// <summary>
        /// SetUp and InitDataBinding both replace this with a command created from OracleDB, so
        /// this initial instance only exists until SetUp runs.
        /// </summary>
        public OracleCommand orlReadCommand = new OracleCommand();


        public DataSet dsResult;
        /// <summary>
        /// The DataSet every grid binds to; InitDataBinding recreates it, and the selection
        /// handlers refill its tables by Merge.
        /// </summary>
        public DataSet setUI = new DataSet();
        QUAVALORData m_Data;
        /// <summary>
        /// Created anew for each report from the updated dicParamater; only its exAgent is passed
        /// on to the report.
        /// </summary>
        QUAVALORData m_DataX;
        public DataRow dwVKPOS;
        public DataRow dwVVLIEFSCH;
        public DataRow dwCOLOR;
        /// <summary>
        /// Detached key row that describes the current selection; it stays null until a sales
        /// position or delivery is selected, and GenerateReport reads it as its query key.
        /// </summary>
        public DataRow dwWBBST;
        public DataSet dsParamaters;
        QUAVALORReport m_rpt;
        /// <summary>
        /// These three lists are filled by m_Data through ref parameters and feed both the summary
        /// text and the report.
        /// </summary>
        ArrayList listVV06;
        private ArrayList ListColor;
        private ArrayList listBatchNo;

        public QUAVALOR()
        {
            InitializeComponent();
            this.Name = "发货单";
        }
        public override void SetUp(Dictionary<string, object> dicParamater)
        {
            base.SetUp(dicParamater);
            InitializeComponent();
            this.dicParamater = dicParamater;
            // The dictionary must hold OracleDB, dsParamaters and proxy; a missing key throws
            // KeyNotFoundException, and a value of the wrong type throws InvalidCastException.
            OracleDB = (OracleConnection)dicParamater["OracleDB"];
            dsParamaters = (DataSet)dicParamater["dsParamaters"];
            proxy = (IntexReptServBLClient)dicParamater["proxy"];
            orlReadCommand = OracleDB.CreateCommand();
            // InitDataBinding creates a fresh command, so this OrdNum parameter is not carried
            // into the schema queries.
            orlReadCommand.Parameters.Add("OrdNum", OracleType.NVarChar).Value = "";
            m_Data = new QUAVALORData();
            m_Data.OracleDB = OracleDB;
            m_Data.proxy = proxy;
        }
        /// <summary>
        /// Each query ends in RowNum&lt;1, so it returns no rows and only its column layout;
        /// ImportDataTable copies that layout into setUI so the grids have columns before data
        /// arrives.
        /// </summary>
        private void InitDataBinding()
        {
            setUI = new DataSet();
            setUI.Tables.Add("VKPOS");
            setUI.Tables.Add("VVTLIEF");
            setUI.Tables.Add("COLOR");
            setUI.Tables.Add("WBBST");


            listVV06 = new ArrayList();
            ListColor = new ArrayList();
            listBatchNo = new ArrayList();

            orlReadCommand = OracleDB.CreateCommand();

            // VKPOS
            orlReadCommand.CommandText = "SELECT "
                                      + " B.KDKUNDNA,"
                                      + " A.VKPAUFKRS,"
                                      + " A.VKPAUFLFD,"
                                      + " A.VKPAUFPOS,"
                                      + " A.VKPART, "
                                      + " A.VKPFARBE,"
                                      + " A.VKPGROE,"
                                      + " round(A.VKPMENGE1/100,3) AS QUANTITY,"
                                      + " A.VKPMEEH, "
                                      + " A.VKPKDBEZ,"
                                      + " A.VKPKDARTNR,"
                                      + " A.VKPKDKOMM,"
                                      + " A.VKPZUSATZ "
                                      + " FROM VKPOS A,KDSTAMM B "
                                      + " WHERE A.VKPMANDANT = B.KDMANDANT "
                                      + " AND A.VKPKUNDNR = B.KDKUNDNR"
                                      + " AND RowNum<1"
                                      ;

            // The first result table is renamed before import so that its columns land in the
            // setUI table of the same name. QUANTITY is VKPMENGE1/100 rounded to 3 places, e.g.
            // 12345 becomes 123.45.
            dsResult = m_Data.Connect2Proxy(orlReadCommand);
            if (dsResult.Tables.Count > 0)
            {
                dsResult.Tables[0].TableName = "VKPOS";
                foreach (DataTable myTable in dsResult.Tables)
                {
                    setUI = m_Data.ImportDataTable(setUI, myTable);
                }
            }
            // VVTLIEF
            orlReadCommand.CommandText =
                "SELECT VVTLIEFSCH,VVTLIEFSCHPOS,VVSTATUS,VVVERSART,VVSPED,VVTRENR," +
                " VVAVISNR,VVVERSDAT,round(VVTMTR/100/0.9144,3) AS QUANTITY,VVTKG/1000 AS KG,VVTAUFKRS,VVTAUFLFD,VVTAUFPOS " +
                " FROM VVTLIEF A,VVLIEF B WHERE A.VVTMANDANT = B.VVMANDANT " +
                " AND A.VVTLIEFSCH = B.VVLIEFSCH AND vvtmandant = '00' AND RowNum<1";
            // QUANTITY divides VVTMTR by 100 and then by 0.9144 (metres per yard), e.g. 91440 →
            // 914.4 → 1000; KG divides by 1000, e.g. 2500 → 2.5.
            dsResult = m_Data.Connect2Proxy(orlReadCommand);
            if (dsResult.Tables.Count > 0)
            {
                dsResult.Tables[0].TableName = "VVTLIEF";
                foreach (DataTable myTable in dsResult.Tables)
                {
                    setUI = m_Data.ImportDataTable(setUI, myTable);
                }
            }

            // COLOR
            orlReadCommand.CommandText =
    "select substr(sdkey,3,3) as COLOR,substr(sddaten,2,10) as DES " +
    " from sddat " +
    " where sdsa = '0201' and substr(sdkey,1,2) = '00' AND substr(sdkey,24,1)= 'V'AND RowNum<1"
    ;
            // COLOR takes 3 characters of sdkey starting at position 3, and DES takes 10
            // characters of sddaten starting at position 2.
            dsResult = m_Data.Connect2Proxy(orlReadCommand);
            if (dsResult.Tables.Count > 0)
            {
                dsResult.Tables[0].TableName = "COLOR";
                foreach (DataTable myTable in dsResult.Tables)
                {
                    setUI = m_Data.ImportDataTable(setUI, myTable);
                }
            }
            // VVWBBST
            orlReadCommand.CommandText =
                   "SELECT rownum AS CODE,WBBALIEFSCH,WBBAUFKRS,WBBAUFLFD,WBBAUFPOS,WBBRWKRS,WBBRWLFD,WBBPOS," +
                    "WBBSTKNR,WBBWAKZ,WBBDPART,WBBART,WBBVAR,WBBFARBE,WBBBESCHICH," +
                    "WBBSSTKLG/0.9144 AS WBBSSTKLG,WBBSGEW,WBBSBRT,WBBTAX,WBBBEM FROM WBBST W WHERE " +
                    "  WBBMANDANT = '00' AND RowNum<1 "
                    ;

            // CODE is Oracle's rownum, a running row number; WBBSSTKLG is divided by 0.9144 in the
            // same way as the delivery quantity.
            dsResult = m_Data.Connect2Proxy(orlReadCommand);
            if (dsResult.Tables.Count > 0)
            {
                dsResult.Tables[0].TableName = "WBBST";
                foreach (DataTable myTable in dsResult.Tables)
                {
                    setUI = m_Data.ImportDataTable(setUI, myTable);
                }
            }
            // AcceptChanges leaves the schema-only tables with no pending changes before they are
            // bound.
            setUI.AcceptChanges();
            this.VKPOSDataGrid.DataContext = setUI;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 读取符合条件的记录
            btnUpdate_Click(null, null);
        }
        /// <summary>
        /// Every table except VKPOS is cleared first, so old deliveries and pieces vanish even when
        /// the new selection is empty or fails.
        /// </summary>
        private void MainDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (DataTable myTable in setUI.Tables)
            {
                if (myTable.TableName != "VKPOS")
                {
                    myTable.Clear();
                }
            }
            setUI.AcceptChanges();
            try
            {
                if (e.AddedItems.Count == 0) return;

                // If the item is not a DataRowView, drv is null, and the next line throws; the
                // catch below logs it.
                DataRowView drv = e.AddedItems[0] as DataRowView;

                dwVKPOS = drv.Row;

                // The displayed order number is VKPAUFKRS followed directly by VKPAUFLFD, with no
                // separator.
                this.txtVKPAUFLFD.Text = dwVKPOS["VKPAUFKRS"].ToString()+dwVKPOS["VKPAUFLFD"].ToString();
                Tracer.Speak("销售单："+this.txtVKPAUFLFD.Text);

                ReloadVVTLIEF(dwVKPOS);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }
        /// <summary>
        /// Clone copies only the WBBST schema, so Rows.Add creates a key row outside setUI;
        /// GetVVTLIEF queries by the three order key fields.
        /// </summary>
        private void ReloadVVTLIEF(DataRow dwVKPOS)
        {
            dwWBBST = setUI.Tables["WBBST"].Clone().Rows.Add();
            dwWBBST["WBBAUFKRS"] = dwVKPOS["VKPAUFKRS"];
            dwWBBST["WBBAUFLFD"] = dwVKPOS["VKPAUFLFD"];
            dwWBBST["WBBAUFPOS"] = dwVKPOS["VKPAUFPOS"];

            DataSet dsSource = new DataSet();
            dsSource = m_Data.GetVVTLIEF(dwWBBST);

            // The table is cleared before Merge so that deliveries from an earlier selection do
            // not stay mixed with the new ones.
            setUI.Tables["VVTLIEF"].Clear();
            setUI.Merge(dsSource);
        }

        private void listVVTLIEF_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Unlike the sales grid handler, this handler clears nothing first; ReloadWBBST
                // clears WBBST itself.
                if (e.AddedItems.Count == 0) return;
                DataRowView drv = e.AddedItems[0] as DataRowView;

                dwVVLIEFSCH = drv.Row;
                txtVVLIEFSCH.Text = dwVVLIEFSCH["VVTLIEFSCH"].ToString();
                ReloadWBBST(dwVVLIEFSCH);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }
        /// <summary>
        /// Uses the same detached key row as ReloadVVTLIEF, with the delivery note number
        /// WBBALIEFSCH added.
        /// </summary>
        private void ReloadWBBST(DataRow dwVVLIEFSCH)
        {
            dwWBBST = setUI.Tables["WBBST"].Clone().Rows.Add();
            dwWBBST["WBBAUFKRS"] = dwVVLIEFSCH["VVTAUFKRS"];
            dwWBBST["WBBAUFLFD"] = dwVVLIEFSCH["VVTAUFLFD"];
            dwWBBST["WBBAUFPOS"] = dwVVLIEFSCH["VVTAUFPOS"];
            dwWBBST["WBBALIEFSCH"] = dwVVLIEFSCH["VVTLIEFSCH"];

            DataSet dsSource = new DataSet();
            listVV06 = new ArrayList();
            ListColor = new ArrayList();
            listBatchNo = new ArrayList();
            // The lists are recreated just before the call, so each selection starts from empty
            // lists.
            dsSource = m_Data.GetWBBST(ref listVV06,ref ListColor,ref listBatchNo, dwWBBST);

            // Builds a three-line summary; with colours {A,B}, batches {1} and shipments {X,Y} it
            // gives "共有A,B,2个色级。", "共有1,1缸。", "共分X、Y、2次运输。". A list element that is not a string
            // throws InvalidCastException, which the catch logs.
            string xx = "共有";
            int x = 0;
            foreach (string lvCColor in ListColor)
            {
                xx += lvCColor + ",";
                x++;
            }
            xx += x + "个色级。"+Environment.NewLine;
            x = 0;
            xx += "共有";
            foreach (string lvCBatchNo in listBatchNo)
            {
                xx += lvCBatchNo + ",";
                x++;
            }
            xx += x + "缸。" + Environment.NewLine;
            xx += "共分";
            x = 0;
            foreach (string item in listVV06)
            {
                xx += item + "、";
                x++;
            }
            xx += x + "次运输。" + Environment.NewLine;
            this.txtConslusion.Text = xx;
            Tracer.Speak(xx);
            // Cleared before Merge for the same reason as VVTLIEF, then bound to listWBBST.
            setUI.Tables["WBBST"].Clear();
            setUI.Merge(dsSource);
            this.listWBBST.DataContext = setUI;
        }
        private void btnQuery_Click(object sender, EventArgs e)
        {
            // The three buttons differ only in the PrintType string they pass to GenerateReport.
            string FileType = "JustExcel";
            GenerateReport(FileType);
        }
        private void GenerateReport(string PrintType)
        {
            try
            {
                DataRow drLocal;
                DataSet dsSource = new DataSet();
                listVV06 = new ArrayList();
                string customer = "", addr = "";
                ListColor = new ArrayList();
                listBatchNo = new ArrayList();
                // BuildData is keyed on the last dwWBBST, so the report reflects whichever grid
                // selection ran most recently.
                dsSource = m_Data.BuildData(ref listVV06, ref ListColor, ref listBatchNo, dwWBBST);

                // A report is built only when WBBST has rows; the first WBBST row supplies the
                // keys, and the first VKPOS and VVTLIEF rows supply customer and address, so an
                // empty table there throws and is logged.
                if (dsSource.Tables["WBBST"].Rows.Count > 0)
                {
                    drLocal = dsSource.Tables["WBBST"].Rows[0];
                    dicParamater["WBBAUFKRS"] = drLocal["WBBAUFKRS"].ToString();
                    dicParamater["WBBAUFLFD"] = drLocal["WBBAUFLFD"].ToString();
                    dicParamater["WBBAUFPOS"] = drLocal["WBBAUFPOS"].ToString();
                    dicParamater["WBBALIEFSCH"] = drLocal["WBBALIEFSCH"].ToString();
                    dicParamater["WBBTAX"] = drLocal["WBBTAX"].ToString();
                    customer = dsSource.Tables["VKPOS"].Rows[0]["KDNAME1"].ToString();
                    addr = dsSource.Tables["VVTLIEF"].Rows[0]["VVORT"].ToString();
                    // Created after the keys are written, so the dictionary it receives already
                    // holds them.
                    m_DataX = new QUAVALORData(dicParamater);
                    m_DataX.OracleDB = OracleDB;
                    m_DataX.proxy = proxy;
                    m_rpt = new QUAVALORReport(dicParamater);
                    m_rpt.listBatchNo = listBatchNo;
                    m_rpt.ListColor = ListColor;
                    m_rpt.listVV06 = listVV06;
                    m_rpt.Customer = customer;
                    m_rpt.Address = addr;
                    m_rpt.dsSource = dsSource;
                    m_rpt.PrintType = PrintType;
                    m_rpt.exAgent = m_DataX.exAgent;
                    // The output mode travels through PrintType, while the argument passed here is
                    // always "EXCEL".
                    m_rpt.GetQUAVALORReport("EXCEL");
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DataSet dsSource = new DataSet();
                // LongOperation wraps the whole reload and is disposed when the using block ends,
                // even if an exception is thrown.
                using (new LongOperation(this, "读取符合条件的记录"))
                {
                    dsSource = new DataSet();
                    // InitDataBinding replaces setUI with a new schema-only DataSet; the loaded
                    // positions are then merged into it and it becomes the control's DataContext.
                    InitDataBinding();
                    dsSource = m_Data.LoadVKPOS();
                    setUI.Clear();
                    setUI.Merge(dsSource);
                    this.DataContext = setUI;
                }

            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            string FileType = "DirectPrint";
            // DirectPrint mode.
            GenerateReport(FileType);

        }
        private void btnPrintPreview_Click(object sender, RoutedEventArgs e)
        {
            // OpenExcel mode.
            string FileType = "OpenExcel";
            GenerateReport(FileType);
        }
    }
}
