// Part of the device stand-ins (see README): reads the lines that are appended to a stand-in's
// text file, the way a device driver delivers its input.
using System;
using System.IO;
using System.Threading;

namespace DeviceStubs
{
    internal class LineFeed
    {
        private string m_strPath;
        private Action<string> m_OnLine;
        private Action m_OnLost;
        private volatile bool m_bStop = false;

        /// <summary>
        /// onLine gets each complete line written after Start. onLost, if given, is called once
        /// when the file is gone, and the feed ends.
        /// </summary>
        public LineFeed(string strPath, Action<string> onLine, Action onLost)
        {
            m_strPath = strPath;
            m_OnLine = onLine;
            m_OnLost = onLost;
        }

        /// <summary>
        /// The complete lines of the file, without a last line that is still being written, or
        /// null when there is no file.
        /// </summary>
        public static string[] ReadLines(string strPath)
        {
            if (strPath == null) return null;
            try
            {
                string text = ReadText(strPath);
                return text.Substring(0, text.LastIndexOf('\n') + 1).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
            catch (IOException)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the file without keeping others from writing or deleting it meanwhile.
        /// </summary>
        public static string ReadText(string strPath)
        {
            using (FileStream stream = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (StreamReader reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        public void Start()
        {
            string[] lines = ReadLines(m_strPath);
            int nSeen = lines == null ? 0 : lines.Length;

            Thread reader = new Thread(() =>
            {
                while (!m_bStop)
                {
                    Thread.Sleep(10);
                    string[] now = ReadLines(m_strPath);
                    if (now == null)
                    {
                        if (m_OnLost == null) continue;
                        if (!m_bStop) m_OnLost();
                        return;
                    }

                    // A file written anew starts the count again.
                    if (now.Length < nSeen) nSeen = now.Length;
                    for (; nSeen < now.Length && !m_bStop; nSeen++)
                        m_OnLine(now[nSeen].Trim());
                }
            });
            reader.IsBackground = true;
            reader.Start();
        }

        /// <summary>
        /// Does not wait for the reader, so it can be called from inside one of its callbacks.
        /// </summary>
        public void Stop()
        {
            m_bStop = true;
        }
    }
}
