/*
 * Batch job that takes each file in a configured folder, calls an Oracle stored procedure with the
 * date in the file's name, and on success emails the file to the merchant linked to the terminal
 * named in the file. StartJob drives the run: getfiles lists the folder, StartJob checks the
 * extension and calls Merchant_Settl_Result, then hands off to GetMerchantEmail. GetMerchantEmail
 * looks up the address, calls Send_Email, archives the sent file and records the mail outcome
 * through GEN_MERCHANT_SETTL_STATUS. The filedate field is shared state that StartJob sets for
 * each file before the later steps read it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Data.OracleClient;
using System.Data;
using System.Runtime.InteropServices;
using System.Net.Mail;

namespace JaltaRex
{
    /// <summary>
    /// Keeps per-run state in public fields that the processing methods read and overwrite as each
    /// file is handled.
    /// </summary>
    public class EJGenSettle
    {
        public string msettl_resp = "";
        /// <summary>
        /// Holds the latest mail outcome; GetMerchantEmail replaces Send_Email's success text with
        /// "Successful" before passing it on.
        /// </summary>
        public string mail_resp = "";
        /// <summary>
        /// Field initializers read configuration at construction, and Path.Combine throws on a null
        /// part, so a missing CSLoader_Files or JobName key makes construction in Main fail before
        /// StartJob's try block.
        /// </summary>
        public string targetDir = Path.Combine(ConfigurationSettings.AppSettings["CSLoader_Files"], ConfigurationSettings.AppSettings["JobName"]);
        /// <summary>
        /// Mailed files are moved under this folder, into one subfolder per processing day.
        /// </summary>
        public string processDir = Path.Combine(ConfigurationSettings.AppSettings["CSLoader_Files"], ConfigurationSettings.AppSettings["JobName"], "Processed");
        /// <summary>
        /// Uses the same ErrorLog key that ExceptionUtility uses as the prefix of its log file
        /// name; StartJob creates this folder so the log has a place to be written.
        /// </summary>
        public string logDir = ConfigurationSettings.AppSettings["ErrorLog"];
        /// <summary>
        /// Date part of the current file's name, for example "230115". StartJob sets it for each
        /// file, and Send_Email reads it for the Request Date line and GEN_MERCHANT_SETTL_STATUS
        /// for its log entry.
        /// </summary>
        public string filedate;
        public string iTotreports = "";
        public string referenceId = "";
        public string parameters;
        public string terminalId;
        public string response;
        public List<string> files;
        /// <summary>
        /// Native routine that writes its decrypted output into the supplied StringBuilder; it is
        /// the second stage of decryptConnectionString.
        /// </summary>
        [DllImport("EncDecDLL.dll", EntryPoint = "rijndael_decrypt")]
        private static extern void rijndael_decrypt(string src, StringBuilder string_filled_in_dll);

        /// <summary>
        /// One instance handles every file in the target folder at start-up, and then the process
        /// exits.
        /// </summary>
        static void Main(string[] args)
        {
            EJGenSettle obj = new EJGenSettle();
            obj.StartJob();
        }


        /// <summary>
        /// Files are handled one at a time. Any exception inside the loop reaches the single outer
        /// handler, which logs it and ends the run, so the remaining files wait for the next run.
        /// </summary>
        public void StartJob()
        {
            try
            {
                // Because the folders are created first, the first run lists an empty folder
                // instead of failing.
                if (!Directory.Exists(targetDir))
                {
                    Directory.CreateDirectory(targetDir);
                }
                if (!Directory.Exists(processDir))
                {
                    Directory.CreateDirectory(processDir);
                }
                if (!Directory.Exists(logDir))
                {
                    Directory.CreateDirectory(logDir);
                }

                getfiles objgetfiles = new getfiles();
                files = objgetfiles.GetAllFiles(targetDir);
                // files is never null here, because GetAllFiles returns an empty list when listing
                // fails.
                if (files.Count != 0)
                {
                    foreach (string file in files)
                    {
                        string targetFile = Path.Combine(targetDir, file);
                        string returnMsg = "";
                        string[] allowedExtensions = new string[] { "csv", "xls" };
                        FileInfo f = new FileInfo(targetFile);
                        string fileExtension = f.Extension;
                        bool isAllowed = false;
                        // Counts the dot-separated parts of the name: "a.b.csv" gives 3.
                        int filenamecount = file.Split('.').Length;

                        // This check only logs; the file still goes through the extension test
                        // below and can still be processed.
                        if (filenamecount > 2)
                        {
                            returnMsg = file + " has more than one extension. Please check the file and try again";
                            ExceptionUtility.LogException(0, "", "EJGenSettle", "Read Files", returnMsg);
                        }

                        // FileInfo.Extension includes the dot, and the test is exact and
                        // case-sensitive: "x.csv" passes, while "x.CSV" and "x.xlsx" do not.
                        for (int i = 0; i < allowedExtensions.Length; i++)
                        {
                            if (fileExtension == "." + allowedExtensions[i])
                            {
                                isAllowed = true;
                                break;
                            }
                        }

                        // Rejected files are only logged and stay in the target folder, so they
                        // are seen again on every run.
                        if (isAllowed == false)
                        {
                            returnMsg = "Invalid File. Please upload a File with extension " + string.Join(" / ", allowedExtensions);
                            ExceptionUtility.LogException(0, "", "EJGenSettle", "Read Files", returnMsg);
                        }
                        else
                        {
                            // Takes the text after the last underscore and before the first dot
                            // that follows it: "MERCH_T1234_230115.csv" gives "230115". A name
                            // without underscores gives the whole name up to its first dot.
                            filedate = file.Split('_').LastOrDefault().Split('.')[0];
                            ExceptionUtility.LogException(0, "Merchant_Settl_Result", "EJGenSettle", "Start", filedate);
                            // returnMsg receives the procedure's p_res_msg after the call, and
                            // stays empty if the call threw.
                            bool result = Merchant_Settl_Result(filedate, ref returnMsg);

                            if (result)
                            {
                                // Takes the second-to-last underscore part; for
                                // "MERCH_T1234_230115.csv" this is "T1234". A name without an
                                // underscore makes ElementAt throw, and the outer catch then ends
                                // the run.
                                terminalId = file.Split('_').Reverse().ElementAt(1);
                                msettl_resp = returnMsg;
                                string respmsg = terminalId + " : " + returnMsg;
                                ExceptionUtility.LogException(9, "Merchant_Settl_Result", "EJGenSettle", "Response", respmsg);
                                // A mail is attempted only when the procedure returned result code
                                // "0".
                                GetMerchantEmail(terminalId, file);

                            }
                            else
                            {
                                // Text containing an Oracle "ORA-" code is replaced by a generic
                                // message before logging; other failure messages are logged as
                                // returned.
                                if (OracleError(returnMsg))
                                {
                                    response = "An Error Occured!";
                                }
                                else
                                {
                                    response = returnMsg;
                                }

                                ExceptionUtility.LogException(6, "Merchant_Settl_Result", "EJGenSettle", "Response", response);
                            }

                            ExceptionUtility.LogException(0, "Merchant_Settl_Result", "EJGenSettle", "End", filedate);

                        }
                    }
                }
                else
                {
                    // files.Count is always 0 in this branch, so the message reports zero.
                    string respMsg = "There are no files, Count is : " + files.Count;
                    ExceptionUtility.LogException(1, "EJGenSettle", "Start", "Read Files", respMsg);
                }
            }
            catch (Exception ex)
            {
                ExceptionUtility.LogException(0, "Merchant_Settl_Result", "EJGenSettle", "Exception", ex.Message);
            }


        }

        /// <summary>
        /// Builds the Oracle connection string from DBName and from the DBUser and DBPass settings,
        /// which are decrypted each time. Every database method calls this again rather than
        /// reusing a result.
        /// </summary>
        public static string dbConnection()
        {
            string mdbname = ConfigurationSettings.AppSettings["DBName"];
            string mdbusr = ConfigurationSettings.AppSettings["DBUser"];
            string mdbpsw = ConfigurationSettings.AppSettings["DBPass"];
            string mConStr = "Data Source=" + mdbname + "; User Id=" + decryptConnectionString(mdbusr) + "; Password=" + decryptConnectionString(mdbpsw) + ";";

            return mConStr;
        }
        /// <summary>
        /// Decrypts in two stages: the DecryptLibrary result is passed to the native
        /// rijndael_decrypt, and the text it writes into the StringBuilder is returned. An
        /// exception from either stage propagates to the calling method.
        /// </summary>
        private static string decryptConnectionString(String strEncryptedString)
        {
            string strDecrResult = DecryptLibrary.DecryptLibrary.DecryptData(strEncryptedString);
            StringBuilder strRijndaelResult = new StringBuilder();
            rijndael_decrypt(strDecrResult, strRijndaelResult);

            return strRijndaelResult.ToString();
        }

        /// <summary>
        /// Returns true when the text contains the Oracle error prefix, as in "ORA-01017: ...". A
        /// null argument throws.
        /// </summary>
        public static bool OracleError(string strError)
        {
            bool res = false;
            if (strError.Contains("ORA-"))
                res = true;
            else
                res = false;
            return res;
        }


        /// <summary>
        /// Runs the report procedure for one file date, with a fixed job name, language "EN" and
        /// user id 1. A result code of "0" means success, and the message output is copied to error
        /// in both cases. Output parameter values stay on the command after Close, so they can
        /// still be read afterwards.
        /// </summary>
        private bool Merchant_Settl_Result(string filedate, ref string error)
        {
            parameters = "";
            OracleConnection cn = null;
            try
            {
                string mConStr = dbConnection();
                cn = new OracleConnection(mConStr);
                cn.Open();
                OracleCommand cmd = new OracleCommand();
                cmd.Connection = cn;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "pos_settelment_monitor.Gen_Rpt_MerchantSettl";
                cmd.Parameters.Add("p_current_uid", OracleType.Number).Direction = System.Data.ParameterDirection.Input;
                cmd.Parameters.Add("p_job_name", OracleType.VarChar).Direction = System.Data.ParameterDirection.Input;
                cmd.Parameters.Add("p_file_date", OracleType.VarChar).Direction = System.Data.ParameterDirection.Input;
                cmd.Parameters.Add("p_lang", OracleType.VarChar).Direction = System.Data.ParameterDirection.Input;
                cmd.Parameters.Add("p_res_code", OracleType.Number).Direction = System.Data.ParameterDirection.Output;
                cmd.Parameters.Add("p_type", OracleType.VarChar, 250).Direction = System.Data.ParameterDirection.Output;
                cmd.Parameters.Add("p_res_msg", OracleType.VarChar, 250).Direction = System.Data.ParameterDirection.Output;
                cmd.Parameters["p_job_name"].Value = "GEN_RPT_MERCHANT";
                cmd.Parameters["p_file_date"].Value = filedate;
                cmd.Parameters["p_lang"].Value = "EN";
                cmd.Parameters["p_current_uid"].Value = "1";
            
                cmd.ExecuteNonQuery();
                cn.Close();

                // A NULL result code comes back as DBNull, whose ToString is empty, so it counts
                // as failure.
                string processStatus = cmd.Parameters["p_res_code"].Value.ToString();
                error = cmd.Parameters["p_res_msg"].Value.ToString();

                if (processStatus == "0")
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // On an exception, the connection is closed if it was created, the exception is
                // logged with error's current value, and false is returned. error is never set
                // from the exception itself.
                if (cn != null)
                    cn.Close();
                ExceptionUtility.LogException(ex, "Merchant_Settl_Result", "EJGenSettle", "Response", error);
                return false;
            }
        }


        /// <summary>
        /// Looks up the merchant for a terminal and mails it the file. It archives the file if the
        /// mail succeeded, and records the mail outcome whenever both a merchant and the file are
        /// found. There is no try/catch here, so database and file errors propagate to StartJob's
        /// handler and end the run.
        /// </summary>
        public void GetMerchantEmail(string terminalId, string filename)
        {
            string TermId = "";
            string productId = "";
            string RetailerId = "";
            string ClientNo = "";
            string emailId = "";
            string targetFile, processFile, processDir_Today;
            string statusMsg = "";

            DataTable emaildt = new DataTable();
            string mConStr = dbConnection();
            // The connection is not opened here: OracleDataAdapter.Fill opens it for the query and
            // closes it again, because it was closed beforehand.
            OracleConnection con = new OracleConnection(mConStr);
            ExceptionUtility.LogException(0, "Get_Merchant_Email", "EJGenSettle", "Start", terminalId);
            OracleCommand cmd = new OracleCommand();

            // Joins the address, device link and merchant tables on client number. Only rows with
            // client level '003', device status '001' and a non-null email for the bound terminal
            // are kept. Product_Id maps product type '005' to 2, '004' to 3 and anything else to
            // 2.
            cmd.CommandText = " select decode(merch.product_type,'005',2,'004',3,2) Product_Id, merch.retailer_id as Retailer_Id, merch.client_number as Client_No, dvl.term_id as Term_Id, ma.email_address as Email_Address from merchant_address ma,device_link_tbl dvl,Merchant_tbl merch where ma.client_no=dvl.client_number and ma.client_no = merch.client_number and merch.client_level ='003'" +
            " and merch.client_number = dvl.client_number and dvl.term_id=:term_id and dvl.status='001' and ma.email_address is not null";
            cmd.Parameters.Add("term_id", OracleType.VarChar).Value = terminalId;


            cmd.Connection = con;
            OracleDataAdapter OraDa = new OracleDataAdapter(cmd);
            OraDa.Fill(emaildt);

            // When several rows match, only the first is used, and the query sets no row order.
            if (emaildt.Rows.Count > 0)
            {
                productId = emaildt.Rows[0]["Product_Id"].ToString();
                RetailerId = emaildt.Rows[0]["Retailer_Id"].ToString();
                ClientNo = emaildt.Rows[0]["Client_No"].ToString();
                TermId = emaildt.Rows[0]["Term_Id"].ToString();
                emailId = emaildt.Rows[0]["Email_Address"].ToString();

                string respMsg = TermId + ", " + emailId;
                ExceptionUtility.LogException(1, "Get_Merchant_Email", "EJGenSettle", "Response", respMsg);
                targetFile = Path.Combine(targetDir, filename);

                // If the file is no longer in the folder, nothing is sent or recorded; only the
                // start and end entries are logged.
                if (File.Exists(targetFile))
                {
                    mail_resp = Send_Email(TermId, emailId, targetFile);
                    // Depends on Send_Email's exact success text; if that string changes in only
                    // one of the two places, files are no longer archived.
                    if (mail_resp == "Email Sent Successfully")
                    {
                        mail_resp = "Successful";
                        // The archive subfolder is named by the processing date, not the file
                        // date: on 15 January 2023 it is Processed\230115.
                        string myDate = DateTime.Now.ToString("yyMMdd");
                        processDir_Today = Path.Combine(processDir, myDate);
                        if (!Directory.Exists(processDir_Today))
                        {
                            Directory.CreateDirectory(processDir_Today);
                        }
                        processFile = Path.Combine(processDir_Today, filename);
                        // If a file with the same name was already archived today, the source
                        // stays in place and is listed and mailed again on the next run.
                        if (!File.Exists(processFile))
                        {
                            // Runs pending finalizers so that file handles held by undisposed
                            // objects, such as the attachment's stream, are released; otherwise
                            // File.Move can fail on a file that is still open.
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                            File.Move(targetFile, processFile);
                        }

                    }

                    // Runs whether or not the mail went out; mail_resp is either "Successful" or
                    // Send_Email's failure text. statusMsg receives p_res_msg.
                    bool settl = GEN_MERCHANT_SETTL_STATUS(productId, ClientNo, TermId, emailId, filename, RetailerId, mail_resp, ref statusMsg);
                    // settl only decides the status value of the log entry; statusMsg is logged in
                    // both branches.
                    if (settl)
                    {
                        ExceptionUtility.LogException(1, "GEN_MERCHANT_SETTL_STATUS", "EJGenSettle", "Response", statusMsg);
                    }
                    else
                    {
                        ExceptionUtility.LogException(0, "GEN_MERCHANT_SETTL_STATUS", "EJGenSettle", "Response", statusMsg);
                    }
                }
            }
            else
            {
                // Reached when no active merchant with an email address is linked to the terminal;
                // the file stays in the target folder.
                statusMsg = terminalId + " merchant isn't available";
                ExceptionUtility.LogException(9, "Get_Merchant_Email", "EJGenSettle", "Error", statusMsg);
            }
            ExceptionUtility.LogException(0, "Get_Merchant_Email", "EJGenSettle", "End", terminalId);
        }

        /// <summary>
        /// Sends the file as an attachment in an HTML mail built from configuration settings and
        /// the shared filedate field. It returns the literal "Email Sent Successfully" on success.
        /// On any exception it logs the exception and returns a failure sentence instead, so
        /// callers can tell the outcomes apart only by comparing the text.
        /// </summary>
        public string Send_Email(string TermId, string ToEmail, string AttachmentPath)
        {
            ExceptionUtility.LogException(0, ToEmail, "EJGenSettle", "Sending Mail", "Start");
            string EmailHost = ConfigurationSettings.AppSettings["EmailHost"];
            string EmailHostPort = ConfigurationSettings.AppSettings["EmailHostPort"];
            string Email_User_id = ConfigurationSettings.AppSettings["Email_User_id"];
            string Email_Pass = ConfigurationSettings.AppSettings["Email_Pass"];
            string Email_Subject = ConfigurationSettings.AppSettings["Email_Subject"];
            string Email_ccEmail = ConfigurationSettings.AppSettings["Email_ccEmail"];
            string Email_Body = ConfigurationSettings.AppSettings["Email_Body"];
            try
            {
                SmtpClient SmtpServer = new SmtpClient();
                SmtpServer.Host = EmailHost;
                // A missing or non-numeric port setting makes int.Parse throw, which leads to the
                // catch and the failure text.
                SmtpServer.Port = int.Parse(EmailHostPort);
                SmtpServer.DeliveryMethod = SmtpDeliveryMethod.Network;
                SmtpServer.Credentials = new System.Net.NetworkCredential(Email_User_id, Email_Pass);
                // The Request Date line puts "20" in front of filedate and parses the result as
                // yyyyMMdd, so "230115" becomes 15 January 2023. A filedate that is not a valid
                // six-digit date makes ParseExact throw, and the mail is reported as failed.
                string body = "<table width='600' border='0' align='left' cellpadding='0' cellspacing='0'>" +
             "<td width='100%' style='font-family:Arial, Helvetica, sans-serif; color:#0591b6; font-size:12px;'><b> Dear Recipient</b>,<br><br> " + Email_Body + " </td> </tr>" +
                " </td>" +
            "<tr>" +
                "<td>&nbsp;</td>" +
            "</tr>" +
               "<tr>" +
                "<td>&nbsp;</td>" +
            "</tr>" +
               "<tr>" +
                "<td>&nbsp;</td>" +
            "</tr>" +
                 "<tr>" +
                "<td align='left'>" +
                    "<h2 style='font-family:Arial, Helvetica, sans-serif; color:#f18c21; font-size:12px;'> Merchant Report Generation Response Summary</h2>" +
                "</td>" +
                "</tr>" +
                "<tr>" +
                    "<td align='left' style='font-family:Arial, Helvetica, sans-serif; font-size:12px; color:#008fb5; text-align:left;'>" +
                        " Request Date: " +
                    "</td>" +
                     "<td nowrap=\"nowrap\" align='left' style='font-family:Arial, Helvetica, sans-serif; font-size:12px; color:#008fb5; text-align:left;'>" + DateTime.ParseExact("20" + filedate, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture).ToString() +
                    "</td>" +
                    "<td>&nbsp;</td>" +
                "</tr>" +
                "<tr>" +
                    "<td align='left' style='font-family:Arial, Helvetica, sans-serif; font-size:12px; color:#008fb5; text-align:left;'>" +
                        " Processed Date: " +
                    "</td>" +
                    "<td align='left' style='font-family:Arial, Helvetica, sans-serif; font-size:12px; color:#008fb5; text-align:left;'>" +
                        " " + DateTime.Now.ToString() + " " +
                    "</td>" +
                    "<td>&nbsp;</td>" +
                "</tr>" +
                "<tr>" +
                    "<td align='left' style='font-family:Arial, Helvetica, sans-serif; font-size:12px; color:#008fb5; text-align:left;'>" +
                        " Total Reports Created Successfully: " +
                    "</td>" +
                    "<td align='left' style='font-family:Arial, Helvetica, sans-serif; font-size:12px; color:#008fb5; text-align:left;'>" +
                        " " + iTotreports +
                    "</td>" +
                    "<td>&nbsp;</td>" +
                "</tr>" +
                "<tr>" +
                    "<td align='left' style='font-family:Arial, Helvetica, sans-serif; font-size:12px; color:#008fb5; text-align:left;'>" +
                        " Total Reports Creation Failed: " +
                    "</td>" +
                    "<td align='left' style='font-family:Arial, Helvetica, sans-serif; font-size:12px; color:#008fb5; text-align:left;'>" +
                        " " + iTotreports + " " +
                    "</td>" +
                    "<td>&nbsp;</td>" +
                "</tr>" +
                "<tr>" +
                    "<td>" +
                        "<table width='100%' border='0' align='left' cellpadding='0' cellspacing='0'>" +
                            "<tr>" +
                                "<td width='0%'>" +
                                "</td>" +
                            "</tr>" +
                        "</table>" +
                    "</td>" +
                "</tr>" +
                "<tr>" +
                    "<td>" +
                        "<table width='100%' border='0' cellspacing='0' cellpadding='0'>" +
                            "<tr>" +
                                "<td width='100%' align='left' style='color:#434a4c; font-family:Arial, Helvetica, sans-serif; font-size:12px;'><br><br>" +
                                    "<b> Email Generated by " +
                                "</td>" +
                            "</tr>" +
                            "<tr>" +
                                "<td align='left' style='color:#008fb5;'>" +
                                    "<b> ReconSS " +
                                "</td>" +
                            "</tr>" +
                        "</table>" +
                    "</td>" +
                "</tr>" +
            "</table>";



                MailMessage mail = new MailMessage(Email_User_id, ToEmail, Email_Subject, body);
                mail.IsBodyHtml = true;


                ExceptionUtility.LogException(0, ToEmail, "EJGenSettle", "Sending Mail", "Subject : " + Email_Subject);

                if (string.IsNullOrWhiteSpace(ToEmail))
                {
                    if (!string.IsNullOrWhiteSpace(Email_ccEmail))
                    {
                        ToEmail = Email_ccEmail;
                        ExceptionUtility.LogException(0, ToEmail, "EJGenSettle", "Sending Mail", "Unable to fetch To email so using CC email as to email <" + Email_ccEmail + ">");
                    }
                }
                else
                {
                    ExceptionUtility.LogException(0, TermId, "EJGenSettle", "Sending Mail", "To email is successfully fetched as <" + ToEmail + ">");
                    // The configured CC address is added only when a recipient was found and a CC
                    // value is set.
                    if (!string.IsNullOrWhiteSpace(Email_ccEmail))
                    {
                        ExceptionUtility.LogException(0, ToEmail, "EJGenSettle", "Sending Mail", "ccEmail : " + Email_ccEmail);
                        mail.CC.Add(Email_ccEmail);
                    }
                }

                // Attachment opens the file at AttachmentPath and keeps it referenced from the
                // message; see the garbage collection before the move in GetMerchantEmail.
                if (!string.IsNullOrWhiteSpace(AttachmentPath))
                {
                    ExceptionUtility.LogException(0, ToEmail, "EJGenSettle", "Sending Mail", "AttachmentPath : " + AttachmentPath);
                    Attachment attachment;
                    attachment = new Attachment(AttachmentPath);
                    mail.Attachments.Add(attachment);
                }

                SmtpServer.Send(mail);
                string resp = "Email Sent Successfully";

                ExceptionUtility.LogException(1, ToEmail, "EJGenSettle", resp, "End");
                return resp;
            }
            catch (Exception ex)
            {
                ExceptionUtility.LogException(ex, "", "EJGenSettle", "Sending Mail", "");
                string response = "Failed To Send Email, Check log for more details";
                ExceptionUtility.LogException(0, ToEmail, "EJGenSettle", "Sending Mail", response);
                return response;
            }
        }


        /// <summary>
        /// Records the mail outcome for one terminal through a stored procedure. It sends the
        /// merchant details from the lookup, the file name, the retailer id as p_ref_id, and the
        /// response text, which is either "Successful" or the failure sentence. The product id and
        /// client number are passed as strings to Number parameters. A result code of "0" means
        /// success, and p_res_msg is copied to error.
        /// </summary>
        private bool GEN_MERCHANT_SETTL_STATUS(string productId, string ClientNo, string terminalId, string emailId, string filename, string RetailerId, string response, ref string error)
        {
            parameters = "";
            OracleConnection cn = null;
            try
            {
                string mConStr = dbConnection();
                cn = new OracleConnection(mConStr);
                cn.Open();
                OracleCommand cmd = new OracleCommand();
                cmd.Connection = cn;
                ExceptionUtility.LogException(0, "GEN_MERCHANT_SETTL_STATUS", "EJGenSettle", "Start", filedate);
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.CommandText = "pos_settelment_monitor.GEN_MERCHANT_SETTL_STATUS";


                cmd.Parameters.Add("p_current_uid", OracleType.Number).Direction = System.Data.ParameterDirection.Input;
                cmd.Parameters.Add("p_product_id", OracleType.Number).Direction = System.Data.ParameterDirection.Input;
                cmd.Parameters.Add("p_client_no", OracleType.Number).Direction = System.Data.ParameterDirection.Input;
                cmd.Parameters.Add("p_term_id", OracleType.VarChar).Direction = System.Data.ParameterDirection.Input;
                cmd.Parameters.Add("p_email_address", OracleType.VarChar).Direction = System.Data.ParameterDirection.Input;
                cmd.Parameters.Add("p_file_name", OracleType.VarChar).Direction = System.Data.ParameterDirection.Input;
                cmd.Parameters.Add("p_ref_id", OracleType.VarChar).Direction = System.Data.ParameterDirection.Input;
                cmd.Parameters.Add("p_response", OracleType.VarChar).Direction = System.Data.ParameterDirection.Input;
                cmd.Parameters.Add("p_lang", OracleType.VarChar).Direction = System.Data.ParameterDirection.Input;

                cmd.Parameters.Add("p_res_code", OracleType.Number).Direction = System.Data.ParameterDirection.Output;
                cmd.Parameters.Add("p_res_type", OracleType.VarChar, 250).Direction = System.Data.ParameterDirection.Output;
                cmd.Parameters.Add("p_res_msg", OracleType.VarChar, 250).Direction = System.Data.ParameterDirection.Output;
                cmd.Parameters["p_product_id"].Value = productId;
                cmd.Parameters["p_client_no"].Value = ClientNo;
                cmd.Parameters["p_term_id"].Value = terminalId;
                cmd.Parameters["p_email_address"].Value = emailId;
                cmd.Parameters["p_file_name"].Value = filename;
                cmd.Parameters["p_ref_id"].Value = RetailerId;
                cmd.Parameters["p_response"].Value = response;
                cmd.Parameters["p_lang"].Value = "EN";
                cmd.Parameters["p_current_uid"].Value = "1";

                cmd.ExecuteNonQuery();
                cn.Close();

                string processStatus = cmd.Parameters["p_res_code"].Value.ToString();
                error = cmd.Parameters["p_res_msg"].Value.ToString();

                if (processStatus == "0")
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // error is left unchanged on an exception, so the caller logs whatever statusMsg
                // already held, which is empty on this path.
                if (cn != null)
                    cn.Close();
                ExceptionUtility.LogException(ex, "GEN_MERCHANT_SETTL_STATUS", "EJGenSettle", "Response", error);
                return false;
            }
        }

        /// <summary>
        /// Nested helper that lists the file names in one folder.
        /// </summary>
        public class getfiles
        {
            /// <summary>
            /// Returns bare file names without their directory, which StartJob and GetMerchantEmail
            /// join back onto targetDir. Directory.GetFiles lists only the top level, so the
            /// Processed subfolder's contents are excluded. On a listing error the message is
            /// logged and the names gathered so far, usually none, are returned.
            /// </summary>
            public List<string> GetAllFiles(string targetDir)
            {
                List<string> files = new List<string>();
                try
                {
                    string[] strPath = Directory.GetFiles(targetDir);
                    foreach (string filepath in strPath)
                    {
                        files.Add(Path.GetFileName(filepath));
                    }
                }
                catch (Exception ex)
                {
                    ExceptionUtility.LogException(0, "", "EJGenSettle", "Get Files", ex.Message);
                }
                return files;
            }
        }
    }
}
