/*
 * Runs the three mail verbs against a database seeded from mail.sql and an SmtpListener that
 * records each message it receives. The constructor points the system SMTP port at the listener,
 * so sender, subject and body can be read back from smtp.Messages, while host, sender and
 * catalogue texts come from the seed and the job ticket. Message numbers show in brackets, which
 * is how the catalogue formats the texts checked here.
 */
using Xunit;

namespace Ctw_maintenance.Tests
{
    public class MailTests
    {
        /// <summary>
        /// Created with each test instance; its Port is written into the database below.
        /// </summary>
        private readonly SmtpListener smtp = new SmtpListener();

        public MailTests()
        {
            TestDatabase.Reset("mail.sql");
            // Only the port changes; the host and the other settings stay as mail.sql seeds them.
            TestDatabase.Execute("UPDATE TSystemParameter SET Value = '" + smtp.Port + "' WHERE Name = 'SYSTEM_SMTP_SERVERPORT'");
        }

        [Fact]
        public void SendEmailTakesTheSenderFromTheTicketAndTheServerFromTheSystem()
        {
            string output;
            // The arguments are recipient, subject, body, job ID and DSN; job 1's ticket supplies
            // the sender.
            Assert.Equal(0, TestDatabase.Run(out output, "pl_sub_send_email", "to@example.org", "The subject", "The body", "1", TestDatabase.Dsn));
            string message = smtp.Messages[0];
            Assert.Contains("From: \"Proof  room\" <ticket@example.org>", message);
            Assert.Contains("To: to@example.org", message);
            Assert.Contains("Subject: The subject", message);
            Assert.Contains("The body", message);
        }

        [Fact]
        public void SendEmailLoggedPrintsTheInformationLine()
        {
            string output;
            Assert.Equal(0, TestDatabase.Run(out output, "pl_sub_send_email_logged", "to@example.org", "The subject", "The body", "1", TestDatabase.Dsn));
            // The logged verb prints an information line made of a message number, the subject and
            // the recipient.
            Assert.Contains("-ORIS-I, [135299091] The subject to@example.org", output);
            Assert.Contains("The body", smtp.Messages[0]);
        }

        [Fact]
        public void NotificationCarriesHostEventTypeAndTimeThroughTheCatalogue()
        {
            string output;
            // The event key and the language pick catalogue texts, and the host and time are
            // passed into them.
            Assert.Equal(0, TestDatabase.Run(out output, "pl_sub_send_notification_email", "job_copied_to_error_folder", "ops@example.org",
                "Operator", "printhost", "msg_event_job_copied_error", "2026-12-13 10:00", "enu", "1", TestDatabase.Dsn));
            string message = smtp.Messages[0];
            Assert.Contains("Subject: Operator, [135299099] printhost", message);
            // The body joins several catalogue entries with the host repeated, which shows which
            // arguments each number receives.
            Assert.Contains("[135299107] [135299099] printhost [135299307] printhost [135299275] [135299283] 2026-12-13 10:00", message);
        }

        [Fact]
        public void TooFewArgumentsAreRefusedByEachVerb()
        {
            string output;
            foreach (string verb in new[] { "pl_sub_send_email", "pl_sub_send_email_logged", "pl_sub_send_notification_email" })
            {
                // Four arguments, one short of the five that each successful call above passes.
                Assert.Equal(1, TestDatabase.Run(out output, verb, "to@example.org", "s", "m", "1"));
                Assert.Contains("Wrong number of parameters", output);
            }
        }

        [Fact]
        public void FailuresReportMissingSettingsAndTheServerWithAMaskedPassword()
        {
            string output;
            // An empty recipient with job 2 is refused as a missing required option.
            Assert.Equal(1, TestDatabase.Run(out output, "pl_sub_send_email", "", "s", "m", "2", TestDatabase.Dsn));
            Assert.Contains("required option not specified or empty.", output);

            int port = smtp.Port;
            // With the listener disposed, nothing answers on its port, so the send fails and the
            // warning line with the server details is printed.
            smtp.Dispose();
            TestDatabase.Execute("INSERT INTO TSystemParameter (Name, Value) VALUES ('SYSTEM_SMTP_USERNAME', 'bob'), ('SYSTEM_SMTP_PASSWORD', 'secret')");
            Assert.Equal(1, TestDatabase.Run(out output, "pl_sub_send_email_logged", "to@example.org", "s", "m", "1", TestDatabase.Dsn));
            Assert.Contains("-ORIS-W, [135299080] ", output);
            // The server details echo host, port and user, with the password replaced by ****.
            Assert.Contains("(smtp=127.0.0.1, port=" + port + ", authid=bob, authpwd=****)", output);
            Assert.DoesNotContain("secret", output);

            // no port in the system parameters nor in job 2's ticket
            TestDatabase.Execute("UPDATE TSystemParameter SET Value = '' WHERE Name = 'SYSTEM_SMTP_SERVERPORT'");
            Assert.Equal(1, TestDatabase.Run(out output, "pl_sub_send_email", "to@example.org", "s", "m", "2", TestDatabase.Dsn));
            Assert.Contains("required option not specified or empty.", output);
        }
    }
}
