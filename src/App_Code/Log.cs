/*
 * Appends each message as one line to a per-day text file in a directory read from app settings,
 * creating the directory and file when first needed. Any failure while doing so is printed to the
 * console and swallowed, so callers such as the service methods never see an exception from
 * logging.
 */
using System;
using System.Configuration;
using System.IO;
using System.Web;

namespace ralmeRo
{
    class cLog
    {
        /// <summary>
        /// file directory for storing the logs
        /// </summary>
        string sLogDirPath = string.Empty;

        /// <summary>
        /// default constructor
        /// </summary>
        public cLog()
        {
            // Read on every construction; if the setting is missing this is null, Directory.Exists
            // then returns false, CreateDirectory throws, and the catch below absorbs it.
            sLogDirPath = ConfigurationManager.AppSettings["LogDirPath"];
        }

        /// <summary>
        ///  Appends a message to the log file of the current day
        /// </summary>
        /// <param name="sMsg">The message to write to the log</param>
        public void WriteLogFile(string sMsg)
        {
            #region Date: 16/March/2020 Code has been updated with Try and Catch to catch the if exceptions occured in file handling.
            string sFileName = string.Empty;

            try
            {
                #region Date: 23/12/2019 added if condition to check If the directory exist and then write in file

                if (!Directory.Exists(sLogDirPath))
                {
                    Directory.CreateDirectory(sLogDirPath);
                }

                #endregion

                // The name comes from the local clock, so every call on the same local day shares
                // one file and the first call after local midnight starts a new one.
                sFileName = Path.Combine(sLogDirPath, string.Format("{0:yyyy-MM-dd}.txt", DateTime.Now));

                if (!File.Exists(sFileName))
                {

                    using (StreamWriter sw = File.CreateText(sFileName))
                    {
                        sw.WriteLine(sMsg);
                    }
                }
                else
                {
                    using (StreamWriter sw = File.AppendText(sFileName))
                    {
                        sw.WriteLine(sMsg);
                    }

                }
            }
            catch (Exception e)
            {
                // Only the exception text reaches the console; the message being logged is dropped
                // and the method returns normally.
                System.Console.WriteLine(e.ToString());
            }
            #endregion
        }
    }
}
