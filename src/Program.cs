/*
 * Runs an embedded T-SQL cleanup script against the RahavardNovin3 instance on the server named by
 * the first argument, or on the local machine by default. Main calls RunScript, which opens a
 * connection from GetConnection, splits the script at GO lines and runs each batch in order while
 * printing progress. Output from the script's PRINT statements reaches the console through the
 * connection's info-message handler.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Drararel.RahavardNovin.Tools.CleanUpDb
{
    public class Rndbg
    {
        public static void Main(string[] args)
        {
            string server = ".";
            if (args.Length > 0)
            {
                server = args[0];
            }

            RunScript(server);

            Console.WriteLine("Press Enter to quit.");
            Console.ReadLine();
        }
        static SqlConnection GetConnection(string server)
        {
            byte[] sa = new byte[2] { (byte)'s', (byte)'a' };
            byte[] p = GetSAPassword().ToArray();
            string uid = Encoding.ASCII.GetString(sa);
            string ps = Encoding.ASCII.GetString(p);

            string sCon = string.Format("Data Source={0}\\RahavardNovin3; Initial Catalog=RahavardNovin3; User ID={1}; Password={2};", server, uid, ps);

            SqlConnection conn = new SqlConnection(sCon);
         
            // With this off, SQL errors throw SqlException instead of arriving as info messages,
            // so a failing batch stops the run.
            conn.FireInfoMessageEventOnUserErrors = false;
            conn.InfoMessage += (sender, args) =>
            {
                Console.WriteLine(args.Message);
            };
            return conn;
        }

        static void RunScript(string server)
        {
            string txt = Queries.CleanUp_Query.Text;

            SqlConnection conn = GetConnection(server);
            SqlCommand cmd = new SqlCommand();

            cmd.Connection = conn;
            // In seconds, so each batch may run for up to one hour before timing out.
            cmd.CommandTimeout = 3600;
            cmd.Connection.Open();

            // Matches GO at the start of any line, in any case. For example, "A\nGO\nB" splits
            // into "A\n" and "\nB", and the GO text itself is dropped.
            Regex r = new Regex(@"^GO", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            string[] arrSQL = r.Split(txt);

            if (arrSQL.Length > 0)
            {
                Console.WriteLine(string.Format("Run {0} Script(s)...", arrSQL.Length));

                int i = 1;
                foreach (string batch in r.Split(txt))
                {
                    cmd.CommandText = batch;
                    cmd.ExecuteNonQuery();
                    Console.WriteLine(string.Format("Run Script {0} Successfully.", i++));
                }
            }


            cmd.Connection.Close();


        }

        static IEnumerable<byte> GetSAPassword()
        {
            foreach (byte b in Encoding.ASCII.GetBytes("<SA_PASSWORD>"))
            {
                yield return b;
            }
        }
    }
}
