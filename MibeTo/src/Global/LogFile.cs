using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace MibeTo.Global
{
    /// <summary>
    /// Handles the Logging
    /// </summary>
    public class LogFile
    {
        private int m_iLogFileCount = 0;  //< how many history files to create , 0 if no history files sould be stored
        private int m_iLogFileSizeMB = 0; //< how big may the file become before creating history files
        private System.IO.StreamWriter m_pStreamWriter = null; //< the filestream to work with
        private string m_sFilePath = "";    //< The path to the file
        private string m_sFileName = "";    //< the pure file name ( from constructor )
        private string m_sFilePathName = "";    //< the file name with complete path ( file to work with in logs folder)
        private Thread m_pWriteToLogThread = null; //< the thread writing the queue to the file
        private Mutex m_pQueueMutex = new Mutex(); //< guards the queue
        private bool m_bShutdown = false; //< set to stop the write thread
        private List<string> m_lQueue = new List<string>(); //< lines waiting to be written

        /// <summary>
        /// open the given logfile
        /// if a file with the same name exists, it will be appended
        /// </summary>
        /// <param name="filename"> name of the file ( parhs will be created if needed )</param>
        /// <param name="sizeMB"> maximum size before creating history files</param>
        /// <param name="count">  maximum number of regular files ( one will be created in addition if maximum is 10, there will be 11 regular files )</param>
        public LogFile(string filename, int sizeMB = 100, int count = 10)
        {
            this.m_iLogFileCount = count;
            this.m_iLogFileSizeMB = sizeMB;

            // Names of four characters or fewer leave the object without a writer or thread;
            // addToLog then takes no lines.
            if (filename.Length > 4)
            {
                // The ".log" suffix is appended when missing; clearLogFiles relies on it by
                // cutting the last four characters to build the history name.
                if (filename.Substring(filename.Length - 4, 4) != ".log")
                    this.m_sFileName = filename + ".log";
                else
                    this.m_sFileName = filename;
            }
            else
                return;

            m_sFilePath = global.Instance.m_sPluginPath + @"\logs\";

            if (!System.IO.Directory.Exists(m_sFilePath))
                System.IO.Directory.CreateDirectory(m_sFilePath);
            this.m_sFilePathName = this.m_sFilePath + this.m_sFileName;

            this.openLog();
            this.m_pWriteToLogThread = new Thread(new ThreadStart(this.prWriteToLog));
            this.m_pWriteToLogThread.Start();
        }

        /// <summary>
        /// Runs on the finalizer thread, so the stream may already have been finalized by then.
        /// </summary>
        ~LogFile()
        {
            this.shutdown();
        }


        /// <summary>
        /// close the log file and stop the write thread
        /// </summary>
        public void shutdown()
        {
            // The flag ends the write thread's loop after it has drained the queue; the thread
            // may be the caller itself.
            m_bShutdown = true;
            if (m_pWriteToLogThread != null && m_pWriteToLogThread != Thread.CurrentThread)
                m_pWriteToLogThread.Join();
            m_bShutdown = true;
            closeLog();
        }

        /// <summary>
        /// open the log file
        /// </summary>
        private void openLog()
        {
            // Empty only when the constructor returned early on a short name.
            if (this.m_sFilePathName == "")
                return;
            try
            {
                if (System.IO.File.Exists(this.m_sFilePathName))
                {
                    this.m_pStreamWriter = System.IO.File.AppendText(this.m_sFilePathName);
                }
                else
                {
                    this.m_pStreamWriter = System.IO.File.CreateText(this.m_sFilePathName);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// the thread writing the queued lines to the log file
        /// </summary>
        private void prWriteToLog()
        {
            try
            {
                // The writer opened by the constructor is closed so the existing file can be moved
                // into history at startup, giving each run a fresh log.
                closeLog();
                clearLogFiles(this.m_sFilePath, this.m_sFileName, m_iLogFileCount);
            }
            catch (Exception)
            {
            }
            openLog();
            // runs at least once, so lines queued before an early shutdown are written
            do
            {
                try
                {
                    Thread.Sleep(5);
                    checkLogRotate();
                    // Shutting down from this thread closes the log, and the loop ends.
                    if (global.b_background_close)
                        shutdown();
                    // The whole queue is drained and flushed while the mutex is held, so lines
                    // added meanwhile wait for the next loop.
                    m_pQueueMutex.WaitOne();
                    try
                    {
                        if (m_lQueue.Count > 0)
                        {
                            while (m_lQueue.Count > 0)
                            {
                                // Lines are taken from the front so they are written in the order
                                // they were queued, each once it is written.
                                string sLine = m_lQueue[0];
                                m_pStreamWriter.WriteLine(sLine);
                                m_lQueue.RemoveAt(0);
                                Trace.WriteLine(sLine);
                            }
                            m_pStreamWriter.Flush();
                        }
                    }
                    finally
                    {
                        m_pQueueMutex.ReleaseMutex();
                    }
                    if (m_bShutdown)
                        return;
                }
                catch (ThreadAbortException)
                {
                    // Cancels the abort so the thread ends through a normal return.
                    Thread.ResetAbort();
                    return;
                }
                catch (Exception)
                {
                }
            } while (!m_bShutdown);
        }

        /// <summary>
        /// add a string to the log queue
        /// </summary>
        /// <param name="msg"> the string</param>
        public void addToLog(string msg)
        {
            if (m_pWriteToLogThread == null)
                return;
            try
            {
                string sDate = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString();
                m_pQueueMutex.WaitOne();
                m_lQueue.Add(sDate + " - " + msg);
                m_pQueueMutex.ReleaseMutex();
            }
            catch (Exception)
            {
                // Releasing here when WaitOne was never reached throws ApplicationException from
                // the catch block.
                m_pQueueMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Check for a log re-rotation ( when the file size is too big - create a new ) - called on every queue loop ( every 5 milliseconds )
        /// </summary>
        public void checkLogRotate()
        {
            if (System.IO.File.Exists(this.m_sFilePathName))
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(this.m_sFilePathName);
                if (fi.Length > ((long)this.m_iLogFileSizeMB * 1024 * 1024))
                {
                    closeLog();
                    clearLogFiles(this.m_sFilePath, this.m_sFileName, this.m_iLogFileCount);
                    openLog();
                }
            }
        }

        public void closeLog()
        {
            if (this.m_pStreamWriter != null)
                this.m_pStreamWriter.Close();
        }

        /// <summary>
        /// clear and create the log files
        /// </summary>
        /// <param name="sLogPath"> the log file path</param>
        /// <param name="sLogFile"> the log file</param>
        /// <param name="iLogFileCount"> how many old files sould be ketp handy</param>
        public bool clearLogFiles(string sLogPath, string sLogFile, int iLogFileCount)
        {
            // A "/" separator is appended even though the caller's path ends in a backslash;
            // Windows accepts the mixed separators.
            if (sLogPath.Substring(sLogPath.Length - 1, 1) != "/")
                sLogPath += "/";
            string sOnlyLogFile = "";
            if (sLogFile.Length > 4)
                sOnlyLogFile = sLogFile.Substring(0, sLogFile.Length - 4);
            else
                return false;

            DateTime dt = DateTime.Now;
            // The "20" is emitted as literal text before the two-digit year, giving 14 digits such
            // as 20240301120000 that match the fourteen "?" in the search pattern, so sorting by
            // name also sorts by age.
            string sDate = dt.ToString("20yyMMddHHmmss") + ".log";
            string sSearch = sOnlyLogFile + ".??????????????.log";
            string[] files = System.IO.Directory.GetFiles(sLogPath, sSearch);
            System.Array.Sort(files);
            if ((iLogFileCount - 1) < (files.Length))
            {
                // Deletes the oldest entries so that, with the move below, count history files
                // remain; e.g. count 10 with 12 found deletes indices 0 to 2, leaving 9 plus the
                // new one. Count 0 deletes them all.
                for (int i = 0; i <= (files.Length - Math.Max(iLogFileCount, 1)); i++)
                {
                    System.IO.File.Delete(files[i]);
                }
            }
            // With a count of 0 no history copy is made and the current file is simply deleted.
            if (iLogFileCount > 0)
                System.IO.File.Move(sLogPath + sLogFile, sLogPath + sOnlyLogFile + "." + sDate);
            System.IO.File.Delete(sLogPath + sLogFile);

            return true;
        }
    }
}
