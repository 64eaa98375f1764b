/*
 * Reads one order line's data from Oracle for the delivery-note report: its rolls (WBBST), colour
 * lookups, deliveries (VVTLIEF) and order and customer row (VKPOS), plus an unfiltered order list.
 * Each reader assigns a new command to orlReadCommand, binds parameters and runs it through
 * Connect2Proxy. It then renames the first result table and re-decodes chosen text columns from
 * their ISO-8859-1 bytes as GB2312. BuildData calls three readers in turn and merges their tables.
 * Every reader catches, logs and swallows its own exceptions, returning a DataSet with no tables
 * on failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Data;
using System.Data.OracleClient;
using ReflectionStudio.Core.Events;

namespace WPFExcelReport
{
    /// <summary>
    /// orlReadCommand is a single field, so each reader assigns a fresh command before adding
    /// parameters; otherwise the previous query's parameters would still be attached.
    /// </summary>
    public class QUAVALORData :BaseFunction
    {
        /// <summary>
        /// Scratch buffer for the ISO-8859-1 bytes of the value being re-decoded; every conversion
        /// overwrites it, so nothing carries between rows or calls.
        /// </summary>
        private byte[] b;
        /// <summary>
        /// Scratch result of reading b as GB2312, written back into the row right after each
        /// conversion.
        /// </summary>
        private string value;

        public QUAVALORData()
        {
        }

        public QUAVALORData(Dictionary<string, object> DicGlobalPara)
            : base(DicGlobalPara) { }

        #region 获取基本数据
        /// <summary>
        /// 根据选项获取基本数据
        /// </summary>
        public DataSet GetWBBST(ref ArrayList listVV06, ref ArrayList ListColor, ref ArrayList listBatchNo, DataRow dwWBBST)
        {
            // Loads the WBBST rows for one order line and delivery note, keyed by dwWBBST's
            // WBBAUFKRS, WBBAUFLFD, WBBAUFPOS and WBBALIEFSCH values. Each distinct delivery note,
            // WBBDPART and WBBTAX value is appended to listVV06, listBatchNo and ListColor in
            // first-seen order. The lists are changed in place and must not be null. A null list
            // throws inside the loop and is logged, and the method then returns an empty set.
            string strIdentify = "WBBST";
            DataSet myData = new DataSet();
            DataSet ds = new DataSet();

            DataTable dtSource = null;
            try
            {
                orlReadCommand = OracleDB.CreateCommand();

                // CODE is rownum, numbering rows in fetch order. WBBSSTKLG is divided by 1000 and
                // by 0.9144 and rounded to one decimal: 9144 becomes 10.0, 100000 becomes 109.4.
                orlReadCommand.CommandText = "SELECT rownum AS CODE,"
                 + "WBBALIEFSCH,WBBAUFKRS,WBBAUFLFD,WBBAUFPOS,"
                  + "WBBRWKRS,WBBRWLFD,WBBPOS,WBBSTKNR,WBBWAKZ,"
                  + "WBBDPART,WBBART,WBBVAR,WBBFARBE,WBBBESCHICH,"
                  + "ROUND(WBBSSTKLG/1000/0.9144,1) AS WBBSSTKLG,WBBSGEW,WBBSBRT,WBBTAX,WBBBEM "
                    + "FROM WBBST W WHERE "
                    + "  WBBMANDANT = '00' "
                  + " AND WBBAUFKRS = :WBBAUFKRS AND WBBAUFLFD =:WBBAUFLFD"
                  + " AND WBBAUFPOS = :WBBAUFPOS"
                  + " AND WBBALIEFSCH=:WBBALIEFSCH";

                // dwWBBST must have all four columns, or the indexer throws and an empty set is
                // returned.
                orlReadCommand.Parameters.Add("WBBAUFKRS", OracleType.NVarChar).Value = dwWBBST["WBBAUFKRS"].ToString();
                orlReadCommand.Parameters.Add("WBBAUFLFD", OracleType.NVarChar).Value = dwWBBST["WBBAUFLFD"].ToString();
                orlReadCommand.Parameters.Add("WBBAUFPOS", OracleType.NVarChar).Value = dwWBBST["WBBAUFPOS"].ToString();
                orlReadCommand.Parameters.Add("WBBALIEFSCH", OracleType.NVarChar).Value = dwWBBST["WBBALIEFSCH"].ToString();
                ds = Connect2Proxy(orlReadCommand);
     
                if (ds.Tables.Count > 0)
                {
                    // Naming the table WBBST lets the loop index it by name, and it is the name
                    // the report's fill step looks up.
                    ds.Tables[0].TableName = strIdentify;
                    dtSource = ds.Tables[0];
                    dtSource.TableName = strIdentify;

                    #region
                    string columnName = "WBBTAX";
                    string columnValue = "";
                    foreach (DataRow dr in ds.Tables[strIdentify].Rows)
                    {
                        columnName = "WBBFARBE";
                        // The string's characters are turned back into single bytes with
                        // ISO-8859-1, and those bytes are decoded as GB2312. A pair of high bytes
                        // becomes one Chinese character, while ASCII stays as it is. The same
                        // steps repeat for each column below.
                        b = Encoding.GetEncoding("ISO-8859-1").GetBytes(dr[columnName].ToString());
                        value = Encoding.GetEncoding("gb2312").GetString(b);
                        dr[columnName] = value;

                        columnName = "WBBBESCHICH";
                        b = Encoding.GetEncoding("ISO-8859-1").GetBytes(dr[columnName].ToString());
                        value = Encoding.GetEncoding("gb2312").GetString(b);
                        dr[columnName] = value;

                        columnName = "WBBALIEFSCH";
                        // The delivery note is trimmed before the duplicate check, so values
                        // differing only in padding count once. WBBDPART and WBBTAX are added
                        // untrimmed, so they stay equal to the cell text the report filters on.
                        columnValue = dr[columnName].ToString().Trim();
                        if (listVV06.Contains(columnValue) == false)
                        {
                            listVV06.Add(columnValue);
                        }

                        columnName = "WBBDPART";
                        b = Encoding.GetEncoding("ISO-8859-1").GetBytes(dr[columnName].ToString());
                        value = Encoding.GetEncoding("gb2312").GetString(b);
                        dr[columnName] = value;
                        columnValue = dr[columnName].ToString();
                        if (listBatchNo.Contains(columnValue) == false)
                        {
                            listBatchNo.Add(columnValue);
                        }


                        // WBBTAX is converted before it is collected, so ListColor entries equal
                        // the converted cell text; ArrayList.Contains uses string equality, so
                        // repeats are dropped.
                        columnName = "WBBTAX";
                        b = Encoding.GetEncoding("ISO-8859-1").GetBytes(dr[columnName].ToString());
                        value = Encoding.GetEncoding("gb2312").GetString(b);
                        dr[columnName] = value;
                        columnValue = dr[columnName].ToString();
                        if (ListColor.Contains(columnValue) == false)
                        {
                            ListColor.Add(columnValue);
                        }


                    }
                    #endregion
                }
                // Merge is the last step, so an exception anywhere above leaves myData without
                // tables.
                myData.Merge(ds);

            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }

            return myData;
        }

        /// <summary>
        /// Returns the distinct colour codes of the order line's WBBST rows with a description from
        /// SDDAT. It joins on SDKEY characters 1 to 2 as the mandant and 3 to 5 as WBBTAX, for SDSA
        /// '0201' keys whose 24th character is 'V'. COLOR and COLORSD hold the same three
        /// characters, but only COLORSD is converted afterwards, so COLOR and DES keep the raw
        /// text.
        /// </summary>
        public DataSet GetCOLOR(DataRow dwWBBST)
        {
            string strIdentify = "COLOR";
            DataSet myData = new DataSet();
            DataSet ds = new DataSet();
            try
            {
                orlReadCommand = OracleDB.CreateCommand();
                orlReadCommand.CommandText = "SELECT DISTINCT SUBSTR(SDKEY,3,3) AS COLOR,SUBSTR(SDDATEN,2,10) AS DES,"
                + "  SUBSTR(SDKEY,3,3) AS COLORSD "
                  + "FROM WBBST ,SDDAT "
                  + " WHERE WBBMANDANT = SUBSTR(SDKEY,1,2) "
                  + " AND WBBTAX = SUBSTR(SDKEY,3,3) AND SDSA = '0201' AND SUBSTR(SDKEY,24,1) = 'V' "
                  + " AND WBBAUFKRS = :WBBAUFKRS AND WBBAUFLFD =:WBBAUFLFD "
                  + " AND WBBAUFPOS = :WBBAUFPOS AND WBBALIEFSCH = :WBBALIEFSCH ";

                orlReadCommand.Parameters.Add("WBBAUFKRS", OracleType.NVarChar).Value = dwWBBST["WBBAUFKRS"].ToString();
                orlReadCommand.Parameters.Add("WBBAUFLFD", OracleType.NVarChar).Value = dwWBBST["WBBAUFLFD"].ToString();
                orlReadCommand.Parameters.Add("WBBAUFPOS", OracleType.NVarChar).Value = dwWBBST["WBBAUFPOS"].ToString();
                orlReadCommand.Parameters.Add("WBBALIEFSCH", OracleType.NVarChar).Value = dwWBBST["WBBALIEFSCH"].ToString();
                ds = Connect2Proxy(orlReadCommand);
            
                if (ds.Tables.Count > 0)
                {
                    ds.Tables[0].TableName = strIdentify;


                    #region
                    string columnName = "COLORSD";
                    foreach (DataRow dr in ds.Tables[strIdentify].Rows)
                    {
                        columnName = "COLORSD";
                        // Unlike GetWBBST, the value is trimmed before its bytes are taken, so
                        // trailing blanks are dropped.
                        b = Encoding.GetEncoding("ISO-8859-1").GetBytes(dr[columnName].ToString().Trim());
                        value = Encoding.GetEncoding("gb2312").GetString(b);
                        dr[columnName] = value;
                    }

                    #endregion
                }

                myData.Merge(ds);

            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }

            return myData;
        }

        /// <summary>
        /// Lists the delivery positions for the order line, filtered only by the order number
        /// parts, so rows for every delivery note of that line are included. STATUS is characters 2
        /// to 21 of the SDDAT text whose SDKEY characters 3 and 4 equal VVSTATUS, for SDSA '5555'.
        /// </summary>
        public DataSet GetVVTLIEF(DataRow dwWBBST)
        {
            DataSet dsTemp = new DataSet();
            DataSet ds = new DataSet();
            string strIdentify = "VVTLIEF";
            try
            {
                orlReadCommand = OracleDB.CreateCommand();
                // QUANTITY is VVTMTR divided by 100 and by 0.9144 to three places: 9144 gives
                // 100.000. KG is VVTKG divided by 1000: 12345 gives 12.345. WBBTAX is a literal
                // column with no value.
                orlReadCommand.CommandText = "SELECT VVTLIEFSCH,VVTLIEFSCHPOS,VVORT,"
                 + "SUBSTR(SDDATEN,2,20) AS STATUS,VVVERSART,VVSPED,VVTRENR,"
                  + " VVAVISNR,VVVERSDAT,round(VVTMTR/100/0.9144,3) AS QUANTITY,ROUND(VVTKG/1000,3) AS KG,"
                  + "  VVTAUFKRS,VVTAUFLFD,VVTAUFPOS,'' AS WBBTAX FROM VVTLIEF,VVLIEF,SDDAT "
                  + " WHERE VVTMANDANT = VVMANDANT "
                  + " AND VVTLIEFSCH = VVLIEFSCH AND VVTMANDANT = '00' AND VVMANDANT = SUBSTR(SDKEY,1,2)"
                  + " AND VVSTATUS = SUBSTR(SDKEY,3,2) AND SDSA = '5555' "
                  + " AND VVTAUFKRS = :VVTAUFKRS AND VVTAUFLFD = :VVTAUFLFD"
                  + " AND VVTAUFPOS = :VVTAUFPOS ";

                // The VVT parameters take their values from dwWBBST's WBB columns, linking
                // deliveries to rolls by order number.
                orlReadCommand.Parameters.Add("VVTAUFKRS", OracleType.NVarChar).Value = dwWBBST["WBBAUFKRS"].ToString();
                orlReadCommand.Parameters.Add("VVTAUFLFD", OracleType.NVarChar).Value = dwWBBST["WBBAUFLFD"].ToString();
                orlReadCommand.Parameters.Add("VVTAUFPOS", OracleType.NVarChar).Value = dwWBBST["WBBAUFPOS"].ToString();
                ds = Connect2Proxy(orlReadCommand);
      
                if (ds.Tables.Count > 0)
                {
                    ds.Tables[0].TableName = strIdentify;

                    #region
                    string columnName = "";
                    int num = 0;
                    foreach (DataRow dr in ds.Tables[strIdentify].Rows)
                    {
                        // num counts the rows converted, and Tracer.Speak reports it as the
                        // delivery count. It is not reached when no table comes back.
                        num++;
                        columnName = "STATUS";
                        b = Encoding.GetEncoding("ISO-8859-1").GetBytes(dr[columnName].ToString().Trim());
                        value = Encoding.GetEncoding("gb2312").GetString(b);
                        dr[columnName] = value;

                        columnName = "VVORT";
                        b = Encoding.GetEncoding("ISO-8859-1").GetBytes(dr[columnName].ToString().Trim());
                        value = Encoding.GetEncoding("gb2312").GetString(b);
                        dr[columnName] = value;
                    }
                    Tracer.Speak("共有" + num + "次发货");
                    #endregion
                }
                dsTemp.Merge(ds);

            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }

            return dsTemp;
        }


        /// <summary>
        /// Reads the order line with its customer, keeping rows whose VKPSA is null or all blanks
        /// (TRIM of blanks is NULL in Oracle) and whose VKPAUFART is 'NA'. QUANTITY is VKPMENGE1
        /// divided by 100: 123456 gives 1234.56. Only KDNAME1 is converted to GB2312.
        /// </summary>
        public DataSet GetVVVKPOS(DataRow dwWBBST)
        {
            string strIdentify = "VKPOS";
            DataSet myData = new DataSet();
            DataSet ds = new DataSet();
            try
            {
                orlReadCommand = OracleDB.CreateCommand();
                orlReadCommand.CommandText = "SELECT KDKUNDNA,VKPAUFKRS,VKPAUFLFD,VKPAUFPOS,VKPART,"
                + " VKPFARBE,VKPGROE,round(VKPMENGE1/100,3) AS QUANTITY,VKPMEEH,"
                  + " VKPKDBEZ,VKPKDARTNR,VKPKDFARBNR,VKPKDKOMM,VKPZUSATZ,KDNAME1 FROM VKPOS,KDSTAMM "
                  + "  WHERE VKPMANDANT = KDMANDANT "
                  + " AND VKPKUNDNR = KDKUNDNR AND VKPMANDANT = '00' "
                  + " AND TRIM(VKPSA)IS NULL AND VKPAUFART ='NA' "
                  + " AND VKPAUFKRS = :VKPAUFKRS AND VKPAUFLFD = :VKPAUFLFD"
                  + " AND VKPAUFPOS = :VKPAUFPOS";
                orlReadCommand.Parameters.Add("VKPAUFKRS", OracleType.NVarChar).Value = dwWBBST["WBBAUFKRS"].ToString();
                orlReadCommand.Parameters.Add("VKPAUFLFD", OracleType.NVarChar).Value = dwWBBST["WBBAUFLFD"].ToString();
                orlReadCommand.Parameters.Add("VKPAUFPOS", OracleType.NVarChar).Value = dwWBBST["WBBAUFPOS"].ToString();
                ds = Connect2Proxy(orlReadCommand);
            
                if (ds.Tables.Count > 0)
                {
                    ds.Tables[0].TableName = strIdentify;

                    #region
                    string columnName = "STATUS";
                    foreach (DataRow dr in ds.Tables[strIdentify].Rows)
                    {

                        columnName = "KDNAME1";
                        b = Encoding.GetEncoding("ISO-8859-1").GetBytes(dr[columnName].ToString().Trim());
                        value = Encoding.GetEncoding("gb2312").GetString(b);
                        dr[columnName] = value;
                    }
                    #endregion
                }
                myData.Merge(ds);

            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }

            return myData;
        }

        /// <summary>
        /// Loads all '00' order lines of type 'NA' with no order filter. Rows with a null VKPSA
        /// drop out as well, since an Oracle &lt;&gt; comparison with NULL is not true. STR joins
        /// the trimmed VKPKDBEZ, VKPKDARTNR and VKPKDFARBNR.
        /// </summary>
        public DataSet LoadVKPOS()
        {
            DataSet myData = new DataSet();
            DataSet ds = new DataSet();
            try
            {
                orlReadCommand = OracleDB.CreateCommand();
                orlReadCommand.CommandText = "SELECT B.KDKUNDNA,A.VKPAUFKRS,A.VKPAUFLFD,A.VKPAUFPOS,A.VKPART,"
+ " A.VKPFARBE,A.VKPGROE,A.VKPMENGE1,A.VKPMEEH,A.VKPKDKOMM,A.VKPZUSATZ, "
  + "trim(A.VKPKDBEZ)||trim(A.VKPKDARTNR)||trim(VKPKDFARBNR) as STR "
  + "FROM INTEX.VKPOS A,INTEX.KDSTAMM B "
  + " WHERE A.VKPMANDANT = B.KDMANDANT "
  + " AND A.VKPKUNDNR = B.KDKUNDNR AND VKPMANDANT = '00' "
  + " AND VKPSA<>'AJ' AND VKPAUFART ='NA' ";

                ds = Connect2Proxy(orlReadCommand);
 

                if (ds.Tables.Count > 0)
                {
                    ds.Tables[0].TableName = "VKPOS";
                    // VKPMENGE1 comes back unscaled here; its name is queued and passed with the
                    // table to DivideBy100.
                    Queue q = new Queue();
                    q.Enqueue("VKPMENGE1");
                    DivideBy100(ds.Tables[0], q);
                    #region
                    string columnName = "KDKUNDNA";
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        columnName = "KDKUNDNA";
                        // STR is converted as a whole after concatenation, together with KDKUNDNA
                        // and VKPFARBE.
                        b = Encoding.GetEncoding("ISO-8859-1").GetBytes(dr[columnName].ToString().Trim());
                        value = Encoding.GetEncoding("gb2312").GetString(b);
                        dr[columnName] = value;
                        columnName = "STR";
                        b = Encoding.GetEncoding("ISO-8859-1").GetBytes(dr[columnName].ToString().Trim());
                        value = Encoding.GetEncoding("gb2312").GetString(b);
                        dr[columnName] = value;
                        columnName = "VKPFARBE";
                        b = Encoding.GetEncoding("ISO-8859-1").GetBytes(dr[columnName].ToString().Trim());
                        value = Encoding.GetEncoding("gb2312").GetString(b);
                        dr[columnName] = value;
                    }
                    #endregion

                }
                myData.Merge(ds);

            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }

            return myData;
        }
        /// <summary>
        /// Runs GetVVVKPOS, GetVVTLIEF and GetWBBST for the same row and merges their VKPOS,
        /// VVTLIEF and WBBST tables; only the GetWBBST step fills the lists. Each reader swallows
        /// its own errors, so a failed query leaves out just its own table.
        /// </summary>
        public DataSet BuildData(ref ArrayList listVV06,ref ArrayList ListColor, ref ArrayList listBatchNo, DataRow dwWBBST)
        {

            DataSet myData = new DataSet();
            DataSet ds = new DataSet();
            try
            {
                ds = GetVVVKPOS(dwWBBST);
                myData.Merge(ds);
                ds = GetVVTLIEF(dwWBBST);
                myData.Merge(ds);
                ds = GetWBBST(ref listVV06, ref ListColor, ref listBatchNo, dwWBBST);
                myData.Merge(ds);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }

            return myData;
        }


        #endregion

    }
}
