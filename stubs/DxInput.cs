// Stand-in for the DirectInput joystick library (namespace DxInput) that SPC_2000 uses: there is
// no DirectInput and no joystick here. The joystick is the text file that DXINPUT_JOYSTICK names:
// while it exists the joystick is plugged in. Its one line is X Y Z and then the indices of the
// buttons held down, e.g. "30 -60 0 2".
using System;
using System.IO;
using DeviceStubs;

namespace DxInput
{
    public enum DeviceDataFormat
    {
        Joystick
    }

    public class InputException : Exception { }
    public class InputLostException : InputException { }
    public class NotAcquiredException : InputException { }

    public class DeviceProperties
    {
        internal int m_nMin = int.MinValue;
        internal int m_nMax = int.MaxValue;

        public void SetRange(int nMin, int nMax)
        {
            m_nMin = nMin;
            m_nMax = nMax;
        }
    }

    public class JoystickState
    {
        private byte[] m_Buttons = new byte[32];

        public int X { get; private set; }
        public int Y { get; private set; }
        public int Z { get; private set; }

        /// <summary>
        /// One byte a button, 0x80 while it is held.
        /// </summary>
        public byte[] GetButtons()
        {
            return m_Buttons;
        }

        internal JoystickState(string strLine, DeviceProperties range)
        {
            string[] words = strLine.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            int[] axes = new int[3];
            for (int i = 0; i < words.Length; i++)
            {
                int n = int.Parse(words[i]);
                if (i < 3)
                    axes[i] = Math.Max(range.m_nMin, Math.Min(range.m_nMax, n));
                else if (n >= 0 && n < m_Buttons.Length)
                    m_Buttons[n] = 0x80;
            }
            X = axes[0];
            Y = axes[1];
            Z = axes[2];
        }
    }

    public class Device : IDisposable
    {
        private string m_strPath = Environment.GetEnvironmentVariable("DXINPUT_JOYSTICK");

        public Device()
        {
            Properties = new DeviceProperties();
            DiDevice = File.Exists(m_strPath) ? new IntPtr(1) : IntPtr.Zero;
        }

        /// <summary>
        /// The device's handle, IntPtr.Zero when no joystick is plugged in.
        /// </summary>
        public IntPtr DiDevice { get; private set; }

        public DeviceProperties Properties { get; private set; }

        public void SetDataFormat(DeviceDataFormat format)
        {
        }

        public void Poll()
        {
            if (!File.Exists(m_strPath)) throw new InputLostException();
        }

        public void Acquire()
        {
            if (!File.Exists(m_strPath)) throw new NotAcquiredException();
        }

        public JoystickState CurrentJoystickState
        {
            get
            {
                string strLine;
                try
                {
                    strLine = LineFeed.ReadText(m_strPath).Split('\n')[0];
                }
                catch (IOException)
                {
                    throw new InputLostException();
                }
                return new JoystickState(strLine, Properties);
            }
        }

        public void Dispose()
        {
            DiDevice = IntPtr.Zero;
        }
    }
}
