/*
 * Logs a failed login and a search, reads the stored rows back from the web database, and checks
 * that repeating both calls leaves no extra connection open.
 */
using System;
using System.Linq;
using Xunit;

namespace EvraNix.Tests
{
    public class LogTests
    {
        [Fact]
        public void FailedLoginAndSearchAreStored()
        {
            string web = new dralefenDB().ConnectionString;
            // Old rows for the test user are removed first, since Db.Row returns only the first
            // row found.
            Db.Run(web, "DELETE FROM BadLoginAttempts WHERE Loggeduser = 'log-test'; DELETE FROM SearchAttempts WHERE Loggeduser = 'log-test';");

            new EvraNix.Login.Login().logFailures("log-test", "http://members.example/login", "192.0.2.7", "members.example");
            new EvraNix.Tools.Tools().trackVerify("log-test", "dealer", "Smith & Sons");

            object[] login = Db.Row(web, "SELECT httpReferer, httpIP, httpHost, ATTEMPT_DATE FROM BadLoginAttempts WHERE Loggeduser = 'log-test'");
            Assert.Equal(new object[] { "http://members.example/login", "192.0.2.7", "members.example" }, login.Take(3));
            // The attempt date is not passed in, so only its type is checked.
            Assert.IsType<DateTime>(login[3]);
            object[] search = Db.Row(web, "SELECT searchtype, searchInfo, SEARCH_DATE FROM SearchAttempts WHERE Loggeduser = 'log-test'");
            Assert.Equal(new object[] { "dealer", "Smith & Sons" }, search.Take(2));
            Assert.IsType<DateTime>(search[2]);

            // Each call here adds more rows; only the count of open connections is compared.
            Db.AssertKeepsNoConnection(() =>
            {
                new EvraNix.Login.Login().logFailures("log-test", "http://members.example/login", "192.0.2.7", "members.example");
                new EvraNix.Tools.Tools().trackVerify("log-test", "dealer", "Smith & Sons");
            });
        }
    }
}
