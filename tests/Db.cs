using System.Data.SqlClient;
using System.IO;
using System.Linq;

// one test at a time: Db.AssertKeepsNoConnection counts every connection that this process holds
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace EvraNix.Tests
{
    // Seeds and reads rows through SqlClient, with the library's own connection strings.
    static class Db
    {
        /// <summary>
        /// Runs sql as one batch with no parameters, and closes the connection on return.
        /// </summary>
        public static void Run(string connectionString, string sql)
        {
            using (SqlConnection cnn = new SqlConnection(connectionString))
            {
                cnn.Open();
                new SqlCommand(sql, cnn).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the first row only, or null when there is none. Disposing the connection also
        /// closes the reader.
        /// </summary>
        public static object[] Row(string connectionString, string sql)
        {
            using (SqlConnection cnn = new SqlConnection(connectionString))
            {
                cnn.Open();
                SqlDataReader rdr = new SqlCommand(sql, cnn).ExecuteReader();
                if (!rdr.Read())
                    return null;
                object[] values = new object[rdr.FieldCount];
                rdr.GetValues(values);
                return values;
            }
        }

        // Makes the call once on empty pools, then three times more: a call that closes its connections reuses
        // the pooled ones, one that leaks them opens more established TCP connections to port 1433 (hex 0599).
        public static void AssertKeepsNoConnection(System.Action call)
        {
            // The pools are emptied first, so the count taken after the first call holds only that
            // call's pooled connections.
            SqlConnection.ClearAllPools();
            call();
            int open = OpenConnections();
            for (int i = 0; i < 3; i++)
                call();
            Xunit.Assert.Equal(open, OpenConnections());
        }

        static int OpenConnections()
        {
            // Skip(1) drops the header line. Field 2 is the remote address:port and field 3 the
            // state. Only IPv4 sockets are listed in this file.
            return File.ReadLines("/proc/net/tcp").Skip(1).Select(l => l.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries))
                .Count(f => f[2].EndsWith(":0599") && f[3] == "01");
        }
    }
}
