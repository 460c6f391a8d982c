// LoggerNxLib: the in-house logger. Each logMsg call appends one line (time, severity, text) to
// <LogName>.log in the folder that LoggerNxINI names, or in the working folder when it names none.
using System;
using System.IO;
using StructNxLib;

namespace LoggerNxLib
{
    public class LoggerNxLib
    {
        readonly object m_lock = new object();
        readonly string m_file;

        public LoggerNxLib(LoggerNxINI oLoggerobj, DBConfigNxINI oDBConfig, string LogName)
        {
            string folder = oLoggerobj == null || string.IsNullOrEmpty(oLoggerobj.Folder) ? "." : oLoggerobj.Folder;
            Directory.CreateDirectory(folder);
            m_file = Path.Combine(folder, LogName + ".log");
        }

        public void logMsg(string Msg, LogItemSeverity Severity)
        {
            lock (m_lock)
                File.AppendAllText(m_file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + Severity + "] " + Msg + Environment.NewLine);
        }
    }
}
