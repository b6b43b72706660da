// Stand-in for the COM SDK of the joystick, keypad and jog dial board (AxisJoystickModuleLib)
// that T8310 uses: there is no board here. The board is the text file that AXIS_T8310 names:
// while it exists one joystick, one keypad and one jog dial are found. Each line written after a
// device was activated is one event of it: "joystick move X Y Z" (1000 is full scale),
// "joystick down N", "joystick up N", "joystick status OLD NEW", "keypad down N", "keypad up N",
// "jogdial jog N", "jogdial shuttle N", "jogdial down N", "jogdial up N".
using System;
using System.Linq;
using DeviceStubs;

namespace AxisJoystickModuleLib
{
    public delegate void JoystickMoveEventHandler(int joystickId, int xValue, int yValue, int zValue);
    public delegate void StatusChangeEventHandler(int joystickId, int oldStatus, int newStatus);
    public delegate void ButtonEventHandler(int deviceId, int buttonIndex);
    public delegate void DialEventHandler(int jogDialId, int value);

    /// <summary>
    /// One device of the board. While activated, it raises an event for each line of its kind.
    /// </summary>
    public abstract class AxisDevice
    {
        private string m_strKind;
        private int m_nId;
        private LineFeed m_Feed = null;

        public event ButtonEventHandler ButtonDown;
        public event ButtonEventHandler ButtonUp;

        internal static string BoardPath
        {
            get { return Environment.GetEnvironmentVariable("AXIS_T8310"); }
        }

        internal static int Enumerate()
        {
            return LineFeed.ReadLines(BoardPath) != null ? 1 : 0;
        }

        protected AxisDevice(string strKind, int nId)
        {
            m_strKind = strKind;
            m_nId = nId;
        }

        public void Activate()
        {
            DeActivate();
            m_Feed = new LineFeed(BoardPath, OnLine, null);
            m_Feed.Start();
        }

        public void DeActivate()
        {
            if (m_Feed != null)
            {
                m_Feed.Stop();
                m_Feed = null;
            }
        }

        public void Close()
        {
            DeActivate();
        }

        private void OnLine(string strLine)
        {
            string[] words = strLine.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 2 || words[0] != m_strKind) return;

            int[] values = words.Skip(2).Select(int.Parse).ToArray();
            if (words[1] == "down" && ButtonDown != null) ButtonDown(m_nId, values[0]);
            else if (words[1] == "up" && ButtonUp != null) ButtonUp(m_nId, values[0]);
            else Raise(m_nId, words[1], values);
        }

        protected abstract void Raise(int nId, string strEvent, int[] values);
    }

    public class AxisJoystick : AxisDevice
    {
        public event JoystickMoveEventHandler JoystickMove;
        public event StatusChangeEventHandler StatusChange;

        internal AxisJoystick(int nId) : base("joystick", nId) { }

        protected override void Raise(int nId, string strEvent, int[] values)
        {
            if (strEvent == "move" && JoystickMove != null) JoystickMove(nId, values[0], values[1], values[2]);
            else if (strEvent == "status" && StatusChange != null) StatusChange(nId, values[0], values[1]);
        }
    }

    public class AxisKeyPad : AxisDevice
    {
        internal AxisKeyPad(int nId) : base("keypad", nId) { }

        protected override void Raise(int nId, string strEvent, int[] values)
        {
        }
    }

    public class AxisJogDial : AxisDevice
    {
        public event DialEventHandler JogMove;
        public event DialEventHandler ShuttleMove;

        internal AxisJogDial(int nId) : base("jogdial", nId) { }

        protected override void Raise(int nId, string strEvent, int[] values)
        {
            if (strEvent == "jog" && JogMove != null) JogMove(nId, values[0]);
            else if (strEvent == "shuttle" && ShuttleMove != null) ShuttleMove(nId, values[0]);
        }
    }

    public class AxisJoystickHandlerClass
    {
        public int EnumerateJoysticks() { return AxisDevice.Enumerate(); }
        public AxisJoystick GetJoystick(int nIndex) { return new AxisJoystick(nIndex); }
    }

    public class AxisKeyPadHandlerClass
    {
        public int EnumerateKeyPads() { return AxisDevice.Enumerate(); }
        public AxisKeyPad GetKeyPad(int nIndex) { return new AxisKeyPad(nIndex); }
    }

    public class AxisJogDialHandlerClass
    {
        public int EnumerateJogDials() { return AxisDevice.Enumerate(); }
        public AxisJogDial GetJogDial(int nIndex) { return new AxisJogDial(nIndex); }
    }
}
