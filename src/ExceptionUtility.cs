/*
 * Appends job progress and exception details to a text log file, one file per day, under the
 * ErrorLog setting. The status overload writes one comma-separated line per call and adds banner
 * lines around each Merchant_Settl_Result start and end. The exception overload writes a
 * multi-line block with the type, message, source and stack trace of the exception and of its
 * inner exception. Each overload creates the day's file if it is missing and appends to it
 * otherwise.
 */
using System;
using System.IO;
using System.Configuration;
using System.Linq;
using System.Collections.Generic;

namespace JaltaRex
{
    class ExceptionUtility
    {
        /// <summary>
        /// Writes the fields in the order time, functionID, function, procedure, parameters,
        /// status, which differs from the order of the arguments. Any exception during writing is
        /// swallowed, so logging never stops the job.
        /// </summary>
        public static void LogException(int status, string procedure, string functionID, string function, string parameters)
        {
            string curJobName = "EJGSETTLE_LOADER";
            string errorDir = System.Configuration.ConfigurationManager.AppSettings["ErrorLog"].ToString();
            // The setting is joined without a separator, so it must end with one: with "C:\Logs\"
            // on 15 January 2023 the file is C:\Logs\EJGSETTLE_LOADER_ErrorLog_150123.txt.
            errorDir = errorDir + curJobName + "_ErrorLog_" + DateTime.Now.ToString("ddMMyy") + ".txt";
            try
            {
                if (File.Exists(errorDir))
                {
                    using (StreamWriter sw = new StreamWriter(errorDir, true))
                    {
                        // The Start banner comes before the Merchant_Settl_Result start entry, so
                        // each processed file gets its own block in the log.
                        if (procedure == "Merchant_Settl_Result" && function == "Start")
                        {
                            sw.WriteLine("---------------------------------Start---------------------------------" + DateTime.Now.ToString());
                        }
                        // When the text contains no hyphen, colons become hyphens and then commas
                        // become colons, which keeps extra commas out of the line: "T1234 : ok,
                        // done" becomes "T1234 - ok: done". Text that already contains a hyphen is
                        // written unchanged, commas included.
                        if (!parameters.Contains('-'))
                        {
                            parameters = parameters.Replace(':', '-');
                            parameters = parameters.Replace(',', ':');
                        }
                        sw.WriteLine(DateTime.Now.ToLongTimeString() + ", " + functionID + ", " + function + ", " + procedure + ", "
                    + parameters + ", " + status);
                        if (procedure == "Merchant_Settl_Result" && function == "End")
                        {
                            sw.WriteLine("----------------------------------End----------------------------------" + DateTime.Now.ToString());
                            sw.WriteLine();

                        }
                        sw.Dispose();
                        sw.Close();
                    }
                }
                else
                {
                    // The first line of a new day's file omits the banner and the separator rewrite.
                    StreamWriter sw = File.CreateText(errorDir);
                    sw.WriteLine(DateTime.Now.ToLongTimeString() + ", " + functionID + ", " + function + ", " + procedure + ", "
                    + parameters + ", " + status);
                    sw.Dispose();
                    sw.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes nothing for thread-abort messages or for that exact ORA-24338 message with its
        /// trailing newline. This overload has no catch, so an error while writing the log
        /// propagates to the caller, which in this program is itself a catch block.
        /// </summary>
        public static void LogException(Exception exc, string procedure, string functionID, string function, string parameters)
        {
            if (exc.Message.Contains("Thread was being aborted.") || exc.Message.Contains("ORA-24338: statement handle not executed\n"))
            {
                //Do Not Log Exception
            }
            else
            {
                string curJobName = "EJGSETTLE_LOADER";
                string errorDir = System.Configuration.ConfigurationManager.AppSettings["ErrorLog"].ToString();
                errorDir = errorDir + curJobName + "_ErrorLog_" + DateTime.Now.ToString("ddMMyy") + ".txt";

                if (File.Exists(errorDir))
                {
                    using (StreamWriter sw = new StreamWriter(errorDir, true))
                    {
                        sw.WriteLine("------- Start Exception ------- " + DateTime.Now.ToString());
                        sw.WriteLine(DateTime.Now.ToLongTimeString() + ", " + functionID + ", " + function + ", " + parameters);
                        if (exc.InnerException != null)
                        {
                            sw.Write("Inner Exception Type- ");
                            sw.WriteLine(exc.InnerException.GetType().ToString());
                            sw.Write("Inner Exception- ");
                            sw.WriteLine(exc.InnerException.Message);
                            sw.Write("Inner Source- ");
                            sw.WriteLine(exc.InnerException.Source);
                            if (exc.InnerException.StackTrace != null)
                            {
                                sw.Write("Inner Stack Trace- ");
                                sw.WriteLine(exc.InnerException.StackTrace);
                            }
                        }
                        sw.Write("Exception Type- ");
                        sw.WriteLine(exc.GetType().ToString());
                        sw.WriteLine("Exception- " + exc.Message);
                        sw.WriteLine("Source- " + exc.Source);
                        sw.WriteLine("Stack Trace- ");
                        if (exc.StackTrace != null)
                        {
                            sw.WriteLine(exc.StackTrace);
                            var st = new System.Diagnostics.StackTrace(exc, true);
                            // Frame 0 is the frame where the exception was thrown;
                            // GetFileLineNumber returns 0 when symbol information is not
                            // available.
                            var frame = st.GetFrame(0);
                            int line = frame.GetFileLineNumber();
                            sw.WriteLine("Line Number- " + line);
                        }
                        sw.WriteLine("------ End Exception ------ " + DateTime.Now.ToString());
                        sw.Dispose();
                        sw.Close();
                    }
                }
                else
                {
                    // This branch writes the same block as the append branch but leaves out the
                    // line number.
                    StreamWriter sw = File.CreateText(errorDir);
                    sw.WriteLine("------- Start Exception ------- " + DateTime.Now.ToString());
                    sw.WriteLine(DateTime.Now.ToLongTimeString() + ", " + functionID + ", " + function + ", " + parameters);
                    if (exc.InnerException != null)
                    {
                        sw.Write("Inner Exception Type- ");
                        sw.WriteLine(exc.InnerException.GetType().ToString());
                        sw.Write("Inner Exception- ");
                        sw.WriteLine(exc.InnerException.Message);
                        sw.Write("Inner Source- ");
                        sw.WriteLine(exc.InnerException.Source);
                        if (exc.InnerException.StackTrace != null)
                        {
                            sw.Write("Inner Stack Trace- ");
                            sw.WriteLine(exc.InnerException.StackTrace);
                        }
                    }
                    sw.Write("Exception Type- ");
                    sw.WriteLine(exc.GetType().ToString());
                    sw.WriteLine("Exception- " + exc.Message);
                    sw.WriteLine("Source- " + exc.Source);
                    sw.WriteLine("Stack Trace- ");
                    if (exc.StackTrace != null)
                    {
                        sw.WriteLine(exc.StackTrace);
                    }
                    sw.WriteLine("------ End Exception ------ " + DateTime.Now.ToString());
                    sw.Dispose();
                    sw.Close();
                }
            }
        }
    }
}
