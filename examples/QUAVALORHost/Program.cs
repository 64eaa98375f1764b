using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.IO;
using System.Windows;

namespace WPFExcelReport
{
    /// <summary>
    /// The start: does the host window's part. It builds dicParamater, creates the QUAVALOR
    /// document, calls SetUp and shows it in a window.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Dictionary<string, object> dicParamater = new Dictionary<string, object>();
            dicParamater["OracleDB"] = new OracleConnection();
            dicParamater["dsParamaters"] = new DataSet();
            dicParamater["proxy"] = new IntexReptServBLClient();
            dicParamater["DocType"] = "QUAVALOR";
            dicParamater["Company"] = "INTEX";
            dicParamater["ExcelFile"] = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "QUAVALOR.xls");
            QUAVALOR document = new QUAVALOR();
            document.SetUp(dicParamater);
            new Application().Run(new Window { Title = "发货单", Content = document });
        }
    }
}
