using System.Data.SqlClient;

namespace EvraNix.Tests
{
    // Seeds and reads rows through SqlClient, with the library's own connection strings.
    static class Db
    {
        public static void Run(string connectionString, string sql)
        {
            using (SqlConnection cnn = new SqlConnection(connectionString))
            {
                cnn.Open();
                new SqlCommand(sql, cnn).ExecuteNonQuery();
            }
        }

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
    }
}
