/*
 * Runs the EJGenSettle job end to end against the seeded database and checks its effects. Each
 * test instance gets an eight-character random stamp, a drop folder TestDrop/<stamp> with
 * Processed inside it, and files that hold only a header line. After a run, the tests check the
 * messages caught by an SmtpSink, whether files stay in the drop folder or move under Processed,
 * the response stored in merchant_settl_status for the file name, and the text added to the day's
 * log. All tests write to the same day's log file, and RunJob returns only the part of it that one
 * run added.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.OracleClient;
using System.IO;
using System.Linq;
using Xunit;

namespace JaltaRex
{
    /// <summary>
    /// Runs the job as Main does, against the PostgreSQL stand-in loaded by stubs/setup-db.sh
    /// (TERM001 active, TERM002 inactive) and an SMTP sink on the configured port.
    /// </summary>
    public class EJGenSettleTests
    {
        private readonly EJGenSettle job = new EJGenSettle();
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder and file
        /// names, and status rows looked up by file name do not collide with earlier runs.
        /// </summary>
        private readonly string stamp = Guid.NewGuid().ToString("N").Substring(0, 8);
        private static readonly int smtpPort = int.Parse(ConfigurationManager.AppSettings["EmailHostPort"]);
        /// <summary>
        /// The path is built the same way as the name the job writes: the ErrorLog setting, a fixed
        /// prefix and today's date as ddMMyy.
        /// </summary>
        private static readonly string logFile = ConfigurationManager.AppSettings["ErrorLog"] + "EJGSETTLE_LOADER_ErrorLog_" + DateTime.Now.ToString("ddMMyy") + ".txt";

        public EJGenSettleTests()
        {
            // Both folders are set on the job before any run. Processed sits inside the drop
            // folder, so files moved there no longer count as in the drop.
            job.targetDir = Path.Combine("TestDrop", stamp);
            job.processDir = Path.Combine(job.targetDir, "Processed");
        }

        private string Drop(string name)
        {
            Directory.CreateDirectory(job.targetDir);
            // The file holds only a header line, because these tests check naming and routing
            // rather than rows.
            File.WriteAllText(Path.Combine(job.targetDir, name), "TERM,AMOUNT\n");
            return name;
        }

        private bool InDrop(string name)
        {
            return File.Exists(Path.Combine(job.targetDir, name));
        }

        /// <summary>What the job appends to the day's log while it runs.</summary>
        private string RunJob()
        {
            // The length of the log before the run is used as the start of the new text. With no
            // log yet this is 0, and the whole file is returned.
            long before = File.Exists(logFile) ? new FileInfo(logFile).Length : 0;
            job.StartJob();
            return File.ReadAllText(logFile).Substring((int)before);
        }

        private static string StatusResponse(string fileName)
        {
            OracleCommand cmd = new OracleCommand();
            // The status is read with the same connection string the job uses.
            cmd.Connection = new OracleConnection(EJGenSettle.dbConnection());
            cmd.CommandText = "select response from pos_settelment_monitor.merchant_settl_status where file_name = :file_name";
            cmd.Parameters.Add("file_name", OracleType.VarChar).Value = fileName;
            DataTable dt = new DataTable();
            new OracleDataAdapter(cmd).Fill(dt);
            // Returns null when the file name has no row or more than one. Either way the Equal
            // checks on the response then fail.
            return dt.Rows.Count == 1 ? dt.Rows[0][0].ToString() : null;
        }

        [Fact]
        public void ReportForActiveTerminal_IsMailedArchivedAndRecorded()
        {
            // TERM001 is the active terminal in the seed data. The last segment before the
            // extension is the part later logged at the Start step.
            string file = Drop("R" + stamp + "_TERM001_241201.csv");
            // Mail is only caught while the sink is in use, so mail checks run inside the using
            // block.
            using (SmtpSink smtp = new SmtpSink(smtpPort))
            {
                job.StartJob();
                string message = Assert.Single(smtp.Messages);
                Assert.Contains("filename=" + file, message);
                Assert.Contains("text/html", message);
                Assert.Contains("To: merchant1001@mail.example", message);
            }
            Assert.False(InDrop(file));
            // A mailed file moves into processDir, in a subfolder named by today's date as yyMMdd.
            Assert.True(File.Exists(Path.Combine(job.processDir, DateTime.Now.ToString("yyMMdd"), file)));
            Assert.Equal("Successful", StatusResponse(file));
        }

        [Fact]
        public void FileIntake_TakesOnlyCsvAndXls()
        {
            // At this point the drop folder has not been created yet, and the job must still log a
            // file count of 0.
            Assert.Contains("There are no files: Count is - 0", RunJob());

            Drop("notes.txt");
            Drop("upper.CSV");
            string twoDots = Drop("R.v2_TERM002_241201.csv");
            string log = RunJob();

            // Exactly two files are rejected for their extension, notes.txt and upper.CSV, so the
            // extension check treats .CSV as invalid. The two-dot file is not among the rejected
            // ones.
            Assert.Equal(2, log.Split('\n').Count(l => l.Contains("Invalid File. Please upload a File with extension csv / xls")));
            Assert.True(InDrop("notes.txt") && InDrop("upper.CSV"));
            // The two-dot name is logged as having more than one extension. Its last segment still
            // shows up in a Start entry, so the file goes on to processing.
            Assert.Contains(twoDots + " has more than one extension", log);
            Assert.Contains("Start, Merchant_Settl_Result, 241201", log);
        }

        [Fact]
        public void FailedReportOrUnknownTerminal_IsNotMailed()
        {
            // 24AB01 makes the database reject the date. The log line that holds "invalid value"
            // must end in 6, the number that LogException writes last.
            string badDate = Drop("R" + stamp + "_TERM001_24AB01.csv");
            string inactive = Drop("R" + stamp + "_TERM002_241201.csv");
            string log;
            using (SmtpSink smtp = new SmtpSink(smtpPort))
            {
                log = RunJob();
                Assert.Empty(smtp.Messages);
            }
            Assert.Contains(log.Split('\n'), l => l.Contains("Response, Merchant_Settl_Result, invalid value") && l.TrimEnd().EndsWith(", 6"));
            // TERM002 is inactive in the seed data, so it gets no mail and its file stays in the
            // drop folder.
            Assert.Contains("TERM002 merchant isn't available", log);
            Assert.True(InDrop(badDate) && InDrop(inactive));
            // An "ORA-" text must count as an Oracle error, while the PostgreSQL date message must
            // not.
            Assert.True(EJGenSettle.OracleError("ORA-06550: line 1, column 7"));
            Assert.False(EJGenSettle.OracleError("invalid value \"AB\" for \"MM\""));
        }

        [Fact]
        public void UnsentMail_LeavesFileAndRecordsFailure()
        {
            string file = Drop("R" + stamp + "_TERM001_241201.csv");
            // No SmtpSink is listening in this test, so sending the mail fails.
            string log = RunJob();

            Assert.Contains("Failed To Send Email: Check log for more details", log);
            Assert.True(InDrop(file));
            // The stored response uses a comma where the log line uses a colon.
            Assert.Equal("Failed To Send Email, Check log for more details", StatusResponse(file));
        }

        [Fact]
        public void JobLog_FormatsEntries()
        {
            File.Delete(logFile);
            ExceptionUtility.LogException(0, "FirstProc", "EJGenSettle", "Read Files", "first");
            ExceptionUtility.LogException(0, "Merchant_Settl_Result", "EJGenSettle", "Start", "T1, a");
            ExceptionUtility.LogException(9, "Merchant_Settl_Result", "EJGenSettle", "End", "T1 : ok");
            ExceptionUtility.LogException(new Exception("outer", new InvalidOperationException("inner cause")), "", "EJGenSettle", "Sending Mail", "");
            string[] lines = File.ReadAllLines(logFile);

            Assert.EndsWith(", EJGenSettle, Read Files, FirstProc, first, 0", lines[0]);
            // A Start step writes a separator line before its entry, and an End step writes one
            // after its entry.
            Assert.StartsWith("---------------------------------Start----", lines[1]);
            Assert.EndsWith(", EJGenSettle, Start, Merchant_Settl_Result, T1: a, 0", lines[2]);
            Assert.EndsWith(", EJGenSettle, End, Merchant_Settl_Result, T1 - ok, 9", lines[3]);
            Assert.StartsWith("----------------------------------End----", lines[4]);
            // The exception overload writes the inner exception's type and message each on its own
            // line.
            Assert.Contains("Inner Exception Type- System.InvalidOperationException", lines);
            Assert.Contains("Inner Exception- inner cause", lines);

            File.Delete(logFile);
            ExceptionUtility.LogException(new Exception("first"), "", "EJGenSettle", "Sending Mail", "T1");
            lines = File.ReadAllLines(logFile);
            // In a fresh log, an exception entry opens with a separator, and the line after it
            // ends with the class, step and message.
            Assert.StartsWith("------- Start Exception -------", lines[0]);
            Assert.EndsWith(", EJGenSettle, Sending Mail, T1", lines[1]);
        }
    }
}
