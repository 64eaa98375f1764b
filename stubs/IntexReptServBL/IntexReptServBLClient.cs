// Stand-in for the report service's client (IntexReptServBLClient), which can't be had here. The
// service runs the client's Oracle SQL on the ERP database; this runs it, with its values bound as
// parameters, on the MariaDB database INTEX (intex.sql) in sql_mode ORACLE.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace WPFExcelReport
{
    public class IntexReptServBLClient
    {
        /// <summary>The stand-in database, from the setting INTEX_DB; by default on this machine.</summary>
        public static string ConnectionString = Environment.GetEnvironmentVariable("INTEX_DB")
            ?? "Server=localhost;Database=INTEX;User ID=intex;Password=intex";

        public IntexReptServBLClient()
        {
        }

        /// <summary>Runs the SQL with the named values bound to its :NAME placeholders; one table.</summary>
        public DataSet GetData(string CommandText, Dictionary<string, object> Parameters)
        {
            DataSet ds = new DataSet();
            using (MySqlConnection conn = new MySqlConnection(ConnectionString))
            {
                conn.Open();
                new MySqlCommand("SET sql_mode='ORACLE'", conn).ExecuteNonQuery();
                MySqlCommand cmd = new MySqlCommand(Regex.Replace(CommandText, @":(\w+)", "@$1"), conn);
                foreach (KeyValuePair<string, object> p in Parameters)
                {
                    cmd.Parameters.AddWithValue("@" + p.Key, p.Value);
                }
                new MySqlDataAdapter(cmd).Fill(ds);
            }
            return ds;
        }
    }
}
