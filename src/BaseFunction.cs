using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;

namespace WPFExcelReport
{
    /// <summary>
    /// Base of the document's data classes: runs an OracleCommand's SQL through the report service
    /// and keeps the Excel agent that the report fills.
    /// </summary>
    public class BaseFunction
    {
        public OracleConnection OracleDB;
        public IntexReptServBLClient proxy;
        public OracleCommand orlReadCommand = new OracleCommand();
        public ExcelAgent exAgent;

        public BaseFunction()
        {
        }

        public BaseFunction(Dictionary<string, object> DicGlobalPara)
        {
            exAgent = new ExcelAgent();
        }

        /// <summary>
        /// Hands the command's SQL text and its parameters' names and values to the report service;
        /// the answer holds one table.
        /// </summary>
        public DataSet Connect2Proxy(OracleCommand orlCommand)
        {
            Dictionary<string, object> dicParamater = new Dictionary<string, object>();
            foreach (OracleParameter orlParameter in orlCommand.Parameters)
            {
                dicParamater[orlParameter.ParameterName] = orlParameter.Value;
            }
            return proxy.GetData(orlCommand.CommandText, dicParamater);
        }

        /// <summary>
        /// Puts the table's columns and rows into the set's table of the same name.
        /// </summary>
        public DataSet ImportDataTable(DataSet dsTarget, DataTable dtSource)
        {
            dsTarget.Merge(dtSource);
            return dsTarget;
        }

        /// <summary>
        /// Divides the values of each named column by 100 in place.
        /// </summary>
        public void DivideBy100(DataTable dtSource, Queue columns)
        {
            foreach (string columnName in columns)
            {
                foreach (DataRow dr in dtSource.Rows)
                {
                    dr[columnName] = Convert.ToDecimal(dr[columnName]) / 100;
                }
            }
        }
    }
}
