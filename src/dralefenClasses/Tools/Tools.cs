/*
 * Two standalone helpers: one stores a user's search type and text through a stored procedure, and
 * the other sends a plain email through SmtpClient. Both catch every exception, so callers never
 * see a failure.
 */
using System;

namespace EvraNix.Tools
{
    public class Tools
    {
        public void trackVerify(string uName, string searchType, string searchQuery)
        {
            //add into DB table
            System.Data.SqlClient.SqlConnection cnn = null;
            try
            {
                //Get DB info
                dralefenDB adb = new dralefenDB();
                cnn = new System.Data.SqlClient.SqlConnection(adb.ConnectionString);
                cnn.Open();
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("savedSearchAttempt", cnn);
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@Loggeduser", uName);
                cmd.Parameters.AddWithValue("@searchtype", searchType);
                cmd.Parameters.AddWithValue("@searchInfo", searchQuery);
                // Errors here are discarded without even a Trace entry, unlike in sendMail.
                cmd.ExecuteNonQuery();
            }
            catch(Exception) { }
            finally
            {
                if (cnn != null)
                    cnn.Close();
            }
        }

        public void sendMail(string ToEmail, string FromEmail, string Subject, string mailMsg)
        {
            try
            {
                System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage();
                mail.Subject = Subject;
                mail.Body = mailMsg;
                // A malformed address throws FormatException here, which the catch below traces
                // and swallows, so no mail is sent.
                mail.From = new System.Net.Mail.MailAddress(FromEmail);
                mail.To.Add(new System.Net.Mail.MailAddress(ToEmail));

                // The parameterless SmtpClient takes host, port and credentials from the
                // application's mail settings in configuration.
                System.Net.Mail.SmtpClient smtpClient = new System.Net.Mail.SmtpClient();
                smtpClient.Send(mail);
            }
            catch (Exception ex) { System.Diagnostics.Trace.Write(ex); }
        }

    }
}
