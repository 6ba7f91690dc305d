/*
 * Sends mail through Tools and finds it as files in the Maildir of the local SMTP server the tests
 * run against.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace EvraNix.Tests
{
    public class MailTests
    {
        // the Maildir that stubs/start.sh gives the SMTP server, from tests/bin/Debug/net48
        static readonly string Maildir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.services/mail/new");

        /// <summary>
        /// Matches on a substring, so a search for the subject also matches any subject that begins
        /// with it.
        /// </summary>
        static string[] MessagesWith(string subject)
        {
            return Directory.GetFiles(Maildir).Select(File.ReadAllText).Where(m => m.Contains(subject)).ToArray();
        }

        [Fact]
        public void MailIsDeliveredAndABadFromAddressSendsNothing()
        {
            // A fresh GUID in the subject keeps messages from earlier runs, which stay in the
            // Maildir, from matching.
            string subject = "Renewal " + Guid.NewGuid().ToString("N");
            EvraNix.Tools.Tools tools = new EvraNix.Tools.Tools();

            tools.sendMail("member@example.com", "office@example.org", subject, "Your dues are paid.");
            // An empty from address; the assertion below expects no message from this call.
            tools.sendMail("member@example.com", "", subject + " bad", "Never sent.");

            // one message: the second, whose subject starts the same, was not sent
            string message = Assert.Single(MessagesWith(subject));
            Assert.Contains("To: member@example.com", message);
            Assert.Contains("From: office@example.org", message);
            Assert.Contains("Subject: " + subject, message);
            Assert.Contains("Your dues are paid.", message);
        }
    }
}
