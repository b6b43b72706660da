// Stand-in for the USB HID library (namespace SimpleHID) that SPC_7000 uses: there is no HID
// device here. The device is the text file that SIMPLEHID_DEVICE names: while it exists the
// device is plugged in. Its first line is the product string; each line written after the read
// began is one 12-byte input report in hex, e.g. "00 00 00 00 00 00 00 02 00 00 00 00".
using System;
using System.Collections.Generic;
using System.IO;
using DeviceStubs;

namespace SimpleHID
{
    public class HIDInfoSet
    {
        public string ProductString { get; internal set; }
        public string DevicePath { get; internal set; }
    }

    public static class HIDManager
    {
        public static IEnumerable<HIDInfoSet> GetInfoSets()
        {
            string strPath = Environment.GetEnvironmentVariable("SIMPLEHID_DEVICE");
            string[] lines = LineFeed.ReadLines(strPath);
            if (lines != null && lines.Length > 0)
                yield return new HIDInfoSet { ProductString = lines[0].Trim(), DevicePath = strPath };
        }
    }

    public class HIDDevice : IDisposable
    {
        private const int REPORT_LENGTH = 12;

        /// <summary>
        /// Raised from the reader with the report's bytes as sender.
        /// </summary>
        public EventHandler RecvUSBInputMsgEvtHandler;

        private EventHandler m_ConnectionLost;
        private string m_strPath;
        private LineFeed m_Feed;

        public bool Init(string strDevicePath)
        {
            m_strPath = strDevicePath;
            return File.Exists(strDevicePath);
        }

        public void BeginAsyncRead()
        {
            m_Feed = new LineFeed(m_strPath, OnReport, OnConnectionLost);
            m_Feed.Start();
        }

        private void OnReport(string strLine)
        {
            string[] hex = strLine.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            byte[] report = new byte[REPORT_LENGTH];
            for (int i = 0; i < hex.Length && i < REPORT_LENGTH; i++)
                report[i] = Convert.ToByte(hex[i], 16);

            EventHandler handler = RecvUSBInputMsgEvtHandler;
            if (handler != null) handler(report, EventArgs.Empty);
        }

        private void OnConnectionLost()
        {
            EventHandler handler = m_ConnectionLost;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public void AddConnectionLostEventHandler(EventHandler e)
        {
            m_ConnectionLost += e;
        }

        public void RemoveConnectionLostEventHandler()
        {
            m_ConnectionLost = null;
        }

        public void Dispose()
        {
            if (m_Feed != null) m_Feed.Stop();
        }
    }
}
