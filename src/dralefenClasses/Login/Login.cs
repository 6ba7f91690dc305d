/*
 * Records failed sign-in attempts by passing the user name, referrer, IP and host to a stored
 * procedure; logSuccess has an empty body and records nothing.
 */
using System;

namespace EvraNix.Login
{
    public class Login
    {
        public void logFailures(string uName, string httpRefer, string remoteIP, string remoteHost)
        {
            //add into DB table
            System.Data.SqlClient.SqlConnection cnn = null;
            try
            {
                //Get DB info
                dralefenDB adb = new dralefenDB();
                cnn = new System.Data.SqlClient.SqlConnection(adb.ConnectionString);
                cnn.Open();
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("savedBadLoginAttempt", cnn);
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@Loggeduser", uName);
                cmd.Parameters.AddWithValue("@httpReferer", httpRefer);
                cmd.Parameters.AddWithValue("@httpIP", remoteIP);
                cmd.Parameters.AddWithValue("@httpHost", remoteHost);
                // Any error, from opening the connection to the insert, is written to Trace and
                // swallowed, so the caller never learns that a record was lost.
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex) { System.Diagnostics.Trace.Write(ex); }
            finally
            {
                if (cnn != null)
                    cnn.Close();
            }
        }

        public void logSuccess()
        {
        }
    }
}
