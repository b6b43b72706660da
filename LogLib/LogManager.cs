using System.Diagnostics;

namespace LogLib
{
    public enum LogType
    {
        LOG_SERIAL = 1
    }

    public enum SUB_LOG_TYPE
    {
        ERR
    }

    public static class LogManager
    {
        /// <summary>
        /// Writes one line: the log type, the sender's class name and the message.
        /// </summary>
        public static void OutputDebugString(LogType nType, object sender, string strMessage)
        {
            Trace.WriteLine(string.Format("[{0}] {1}: {2}", nType, sender.GetType().Name, strMessage));
        }

        public static void OutputDebugString(LogType nType, object sender, string strMessage, SUB_LOG_TYPE nSubType)
        {
            OutputDebugString(nType, sender, nSubType + " " + strMessage);
        }
    }
}
