namespace satin_support
{
    /// <summary>
    /// Holds one log stream for the object's lifetime, appending to an existing file or creating a
    /// new one; the finalizer closes it. The stream is shared, so another object can open the same
    /// file meanwhile.
    /// </summary>
    class satin_log
    {
        System.IO.FileStream streamLog;
        public satin_log()
        {
            // Relative to the working directory; the tmp folder must already exist or the
            // FileStream constructor throws.
            string LogFileName = @"tmp\logFile.txt";
            if (!(System.IO.File.Exists(LogFileName)))
            {
                streamLog = new System.IO.FileStream(LogFileName, System.IO.FileMode.CreateNew, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);
            }
            else
            {
                streamLog = new System.IO.FileStream(LogFileName, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite);
            }
        }

        public satin_log(string satinLogFile)
        {
            if (!(System.IO.File.Exists(satinLogFile)))
            {
                streamLog = new System.IO.FileStream(satinLogFile, System.IO.FileMode.CreateNew, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);
            }
            else
            {
                streamLog = new System.IO.FileStream(satinLogFile, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite);
            }

        }

        ~satin_log()
        {
            streamLog?.Close();
        }

        public void writeLog(string errStr)
        {
            byte[] logLine = System.Text.Encoding.UTF8.GetBytes(System.DateTime.Now.ToString("yyyy-MM-dd HH\\:mm\\:ss") + " " + errStr + System.Environment.NewLine);
            streamLog.Write(logLine, 0, logLine.Length);
            streamLog.Flush();
        }
    }
}
