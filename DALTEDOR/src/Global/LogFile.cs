/*
 * Writes timestamped text lines to a size-rotated log file in the plugin's logs folder. Callers
 * only enqueue lines through addToLog. A background thread started by the constructor drains the
 * shared queue under a mutex on each pass, writes and flushes the lines, echoes them to Trace and
 * checks the file size. Rotation closes the writer, renames the file to a timestamped archive,
 * prunes old archives to the configured count and reopens a fresh file. shutdown stops the thread
 * and closes the file.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Remoting.Channels;
using System.Threading;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using System.Diagnostics;

using DALTEDOR.Global;


namespace DALTEDOR.Global
{
    public class LogFile
    {
        /// <summary>
        /// Number of archives clearLogFiles keeps, and the size in megabytes at which
        /// checkLogRotate rotates.
        /// </summary>
        private int m_iLogFileCount;
        private int m_iLogFileSizeMB;
        private StreamWriter m_pStreamWriter = null;
        private string m_sFilePath = "";
        private string m_sFileName = "";
        private string m_sFilePathName = "";

        /// <summary>
        /// Writer thread, the mutex that guards m_lQueue, and the queue itself; addToLog appends at
        /// the end and prWriteToLog removes from the front.
        /// </summary>
        private Thread m_pWriteToLogThread = null;
        private Mutex m_pQueueMutex = new Mutex();
        private List<string> m_lQueue = new List<string>();

        private bool m_bShutdown = false;

        public LogFile(string filename, int sizeMB = 100, int count = 10)
        {
            m_iLogFileCount = count;
            m_iLogFileSizeMB = sizeMB;

            // A name of four characters or fewer leaves m_sFileName empty and returns before any
            // thread starts, so later addToLog calls are ignored. Longer names gain ".log" unless
            // they already end with it, so "sdcglobal" becomes "sdcglobal.log".
            if (filename.Length > 4)
            {
                if (filename.Substring(filename.Length - 4, 4) != ".log")
                    m_sFileName = filename + ".log";
                else m_sFileName = filename;
            }
            else return;

            // Built from the path that global.init sets, so init has to run before any LogFile is
            // created.
            m_sFilePath = global.Instance.m_sPluginPath + "\\" + "logs" + "\\";
            if (!Directory.Exists(m_sFilePath))
                Directory.CreateDirectory(m_sFilePath);

            m_sFilePathName = m_sFilePath + m_sFileName;

            openLog();
            
            m_pWriteToLogThread = new Thread(this.prWriteToLog);
            m_pWriteToLogThread.Start();
        }

        ~LogFile()
        {
            shutdown();
        }

        public void shutdown()
        {
            m_bShutdown = true;
            // The writer drains the queue and ends on its own; it may be the caller itself.
            if (m_pWriteToLogThread != null && m_pWriteToLogThread != Thread.CurrentThread)
                m_pWriteToLogThread.Join();

            m_bShutdown = true;
            closeLog();
        }


        private void openLog()
        {
            if (m_sFilePathName == "")
                return;
            try
            {
                if (File.Exists(m_sFilePathName))
                {
                    m_pStreamWriter = File.AppendText(m_sFilePathName);
                }
                else
                {
                    m_pStreamWriter = File.CreateText(m_sFilePathName);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// On start the thread closes the file the constructor opened and passes it through
        /// clearLogFiles. Each new LogFile therefore archives the existing file, even one just
        /// created empty, and then writes into a fresh file.
        /// </summary>
        private void prWriteToLog()
        {
            //write to log thread
            try
            {
                closeLog();
                clearLogFiles(m_sFilePath, m_sFileName, m_iLogFileCount);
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
                    System.Threading.Thread.Sleep(5);

                    checkLogRotate();

                    // Lets the global close flag end the writer from inside its own loop; the log is
                    // closed there and the loop ends.
                    if (global.b_background_close)
                        shutdown();

                    // The queue is shared with addToLog, so it is drained under the mutex. Taking
                    // from the front keeps the order in which lines were queued.
                    // A line leaves the queue only once it is written.
                    m_pQueueMutex.WaitOne();
                    try
                    {
                        if (m_lQueue.Count > 0)
                        {
                            while (m_lQueue.Count > 0)
                            {
                                string s = m_lQueue[0];
                                m_pStreamWriter.WriteLine(s); m_lQueue.RemoveAt(0);
                                Trace.WriteLine(s);

                            }
                            m_pStreamWriter.Flush();
                        }
                    }
                    finally
                    {
                        m_pQueueMutex.ReleaseMutex();
                    }
                    if (m_bShutdown) return;

                }
                catch (ThreadAbortException)
                {
                    // Resetting an abort lets the thread return quietly.
                    System.Threading.Thread.ResetAbort();
                    return;
                }
                catch (Exception)
                {
                }
            } while (!m_bShutdown);
        }

        public void addToLog(string msg)
        {
            // without a writer thread nothing would ever take the line
            if (m_pWriteToLogThread == null) return;
            try
            {
                // The timestamp is taken when the line is queued, not when the writer stores it.
                string sTimestamp = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString();
                m_pQueueMutex.WaitOne();
                m_lQueue.Add(sTimestamp + " - " + msg);
                m_pQueueMutex.ReleaseMutex();

            }
            catch (Exception)
            {
                m_pQueueMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Rotates once the file exceeds sizeMB megabytes; 100 means 104,857,600 bytes.
        /// </summary>
        public void checkLogRotate()
        {
            if (File.Exists(m_sFilePathName))
            {
                FileInfo fi = new FileInfo(m_sFilePathName);
                // The cast to long keeps the byte limit from overflowing int for sizes of 2048 MB
                // and above.
                if (fi.Length > ((long)m_iLogFileSizeMB * 1024 * 1024))
                {
                    closeLog();
                    clearLogFiles(m_sFilePath, m_sFileName, m_iLogFileCount);
                    openLog();
                }
            }
        }

        public void closeLog()
        {
            if (m_pStreamWriter != null)
                m_pStreamWriter.Close();
        }

        /// <summary>
        /// Returns false without touching any file when sLogFile has four characters or fewer;
        /// otherwise returns true.
        /// </summary>
        public bool clearLogFiles(string sLogPath, string sLogFile, int iLogFileCount)
        {
            if (sLogPath.Substring(sLogPath.Length - 1, 1) != "/") sLogPath += "/";
            string sOnlyLogFile = "";
            if (sLogFile.Length > 4)
                sOnlyLogFile = sLogFile.Substring(0, sLogFile.Length - 4);
            else
                return false;

            DateTime dt = System.DateTime.Now;
            // "20" is copied literally in front of the two-digit year, giving a 14-digit stamp
            // that fills the 14 '?' wildcards of filemask. Because the stamps have equal length,
            // sorting by name puts the archives in time order, oldest first.
            string sLogfileTimestamp = dt.ToString("20yyMMddHHmmss") + ".log";
            string filemask = sOnlyLogFile + ".??????????????.log";
            string[] files = Directory.GetFiles(sLogPath, filemask);

            // With 10 kept and 12 archives found, the loop deletes indexes 0 to 2, the three
            // oldest, and leaves 9; the archive added below brings the total back to 10. With a
            // count of 0 every archive is deleted.
            Array.Sort(files);
            if ((iLogFileCount - 1) < files.Length)
            {
                for (int i = 0; i <= (files.Length - Math.Max(iLogFileCount, 1)); i++)
                {
                    File.Delete(files[i]);
                }
            }

            // A count of 0 or less skips archiving, and the delete below then removes the current
            // file outright. After a move, File.Delete finds nothing there and does nothing.
            if (iLogFileCount > 0)
                File.Move(sLogPath + sLogFile, sLogPath + sOnlyLogFile + "." + sLogfileTimestamp);

            File.Delete(sLogPath + sLogFile);
            return true;
        }
    }
}
