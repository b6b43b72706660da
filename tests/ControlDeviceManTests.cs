/*
 * Runs xUnit tests that drive ControlDeviceMan end to end through the files named by
 * DXINPUT_JOYSTICK, SIMPLEHID_DEVICE and AXIS_T8310. Each test gets its own temporary folder and
 * joins the manager through a SystemMan-typed end. Requests go in through Send, and SystemEnd
 * collects the events and responses. While waiting, Pump processes this thread's window messages,
 * and Next walks the events with a cursor, so each assertion takes events in order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CommonLib;
using CommonLib.Control;
using CommonLib.IManager;
using DllControlDeviceMan;
using Xunit;

// The tests share the stand-ins' environment variables.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DllControlDeviceMan.Tests
{
    /// <summary>
    /// Each test joins ControlDeviceMan as SystemMan does and drives the devices through the
    /// stand-ins' files.
    /// </summary>
    public class ControlDeviceManTests : IDisposable
    {
        /// <summary>
        /// Plays SystemMan's end and keeps each ControllerCtrl it is handed. m_nType can be changed
        /// to offer the manager an end of another type.
        /// </summary>
        class SystemEnd : IManInput
        {
            public MAN_TYPE m_nType = MAN_TYPE.SystemMan;
            public List<ControllerCtrl> m_lstEvents = new List<ControllerCtrl>();
            public List<ControllerCtrl> m_lstResponses = new List<ControllerCtrl>();

            public MAN_TYPE ManType { get { return m_nType; } }

            public int OnEvent(EventObj EvtObj)
            {
                // Next and Count take the same lock, so an event added while they search never
                // meets a list that is half updated.
                lock (m_lstEvents) m_lstEvents.Add((ControllerCtrl)EvtObj.m_lstData[0]);
                return 0;
            }

            public int OnResponse(RequestObj ResObj)
            {
                // This list is not locked; Status reads it on the test thread right after Request
                // returns.
                m_lstResponses.Add((ControllerCtrl)ResObj.m_lstData[0]);
                return 0;
            }
        }

        /// <summary>
        /// The report written after each key or stick report. The tests expect it to release keys,
        /// stop the stick at 0, 0 and set the shuttle back to 0.
        /// </summary>
        const string ZERO = "00 00 00 00 00 00 00 00 00 00 00 00";

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a new folder and no test
        /// sees another's files.
        /// </summary>
        string m_strDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        string m_strJoystick, m_strHid, m_strBoard;
        ControlDeviceMan m_Man = new ControlDeviceMan();
        SystemEnd m_System = new SystemEnd();
        int m_nCursor = 0;

        public ControlDeviceManTests()
        {
            Directory.CreateDirectory(m_strDir);
            m_strJoystick = Path.Combine(m_strDir, "joystick.txt");
            m_strHid = Path.Combine(m_strDir, "hid.txt");
            m_strBoard = Path.Combine(m_strDir, "t8310.txt");
            // The DXINPUT Device reads its variable when it is constructed, so all three are set
            // before any model is selected.
            Environment.SetEnvironmentVariable("DXINPUT_JOYSTICK", m_strJoystick);
            Environment.SetEnvironmentVariable("SIMPLEHID_DEVICE", m_strHid);
            Environment.SetEnvironmentVariable("AXIS_T8310", m_strBoard);
            // 0 is success. The end is joined before any request, so events have somewhere to go.
            Assert.Equal(0, m_Man.AcceptInput(m_System));
        }

        public void Dispose()
        {
            m_Man.Release();
            m_Man.Dispose();
            // The files are deleted last, after the manager has let go of its devices; true
            // removes the folder with everything in it.
            Directory.Delete(m_strDir, true);
        }

        #region Helpers
        /// <summary>
        /// Each request pushes SystemMan as requestor, so a command that answers sends its response
        /// to m_System.
        /// </summary>
        void Send(CONTROLLER_COMMAND nCommand, CONTROLLER_MODEL nModel = CONTROLLER_MODEL.CONTROLLER_NONE, bool bEnable = true)
        {
            ControllerCtrl ctrl = new ControllerCtrl();
            ctrl.m_nCommand = nCommand;
            ctrl.m_nModel = nModel;
            ctrl.m_bEnable = bEnable;
            RequestObj req = new RequestObj();
            req.m_nCommand = REQUEST_TYPE.CTRL_DEVICE;
            req.m_lstData.Add(ctrl);
            req.PushRequestor(MAN_TYPE.SystemMan);
            m_Man.Request(ref req);
        }

        /// <summary>
        /// The connect status that GET_DEVICE_CONNECT_STATUS answers, null with no answer.
        /// </summary>
        bool? Status()
        {
            // Comparing counts, rather than reading Last, keeps an answer left from an earlier
            // call from being taken for this one.
            int nCount = m_System.m_lstResponses.Count;
            Send(CONTROLLER_COMMAND.GET_DEVICE_CONNECT_STATUS);
            return m_System.m_lstResponses.Count > nCount ? m_System.m_lstResponses.Last().m_bConnect : (bool?)null;
        }

        /// <summary>
        /// Waits up to nMilliseconds, or less once done returns true. Every 5 ms it processes this
        /// thread's window messages, so work posted to this thread keeps running.
        /// </summary>
        void Pump(int nMilliseconds, Func<bool> done = null)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < nMilliseconds && (done == null || !done()))
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// The next event of that command after the last one taken.
        /// </summary>
        ControllerCtrl Next(CONTROLLER_COMMAND nCommand)
        {
            ControllerCtrl found = null;
            Pump(10000, () =>
            {
                lock (m_System.m_lstEvents)
                {
                    // The search starts at the cursor, so events taken earlier, and events of
                    // other commands before the match, are skipped. Moving the cursor past the
                    // match means the next call finds only later events, so the order of Next
                    // calls is also checked. If nothing matches within 10 seconds, the test fails.
                    int i = m_System.m_lstEvents.FindIndex(m_nCursor, c => c.m_nCommand == nCommand);
                    if (i < 0) return false;
                    m_nCursor = i + 1;
                    found = m_System.m_lstEvents[i];
                    return true;
                }
            });
            if (found == null) Assert.Fail("no " + nCommand);
            return found;
        }

        int Count(CONTROLLER_COMMAND nCommand)
        {
            lock (m_System.m_lstEvents) return m_System.m_lstEvents.Count(c => c.m_nCommand == nCommand);
        }

        void Joystick(string strState)
        {
            // Writes the whole file, because the joystick's state is its first line; creating the
            // file also plugs the joystick in.
            File.WriteAllText(m_strJoystick, strState + "\n");
        }

        void ConnectSpc2000()
        {
            Joystick("0 0 0");
            Send(CONTROLLER_COMMAND.MODEL_SELECT, CONTROLLER_MODEL.CONTROLLER_SPC_2000);
            Assert.True(Next(CONTROLLER_COMMAND.DEVICE_CONNECT_STATUS).m_bConnect);
        }

        void Board(params string[] lines)
        {
            // Appends, because the board's devices take only the lines added after they were
            // activated.
            File.AppendAllText(m_strBoard, string.Join("", lines.Select(l => l + "\n")));
        }

        void ConnectT8310()
        {
            // An empty board file makes the devices enumerable and leaves no old lines to replay.
            File.WriteAllText(m_strBoard, "");
            Send(CONTROLLER_COMMAND.MODEL_SELECT, CONTROLLER_MODEL.CONTROLLER_Touch_8310);
        }

        /// <summary>
        /// The 12-byte report with one byte set.
        /// </summary>
        static string Report(int nOffset, int nValue)
        {
            // For example, Report(7, 0x02) gives "00 00 00 00 00 00 00 02 00 00 00 00".
            return string.Join(" ", Enumerable.Range(0, 12).Select(i => (i == nOffset ? nValue : 0).ToString("X2")));
        }

        void Hid(params string[] reports)
        {
            File.AppendAllText(m_strHid, string.Join("", reports.Select(r => r + "\n")));
        }

        /// <summary>
        /// Presses and releases each key, given as offset and bit.
        /// </summary>
        void Keys(params int[] offsetBits)
        {
            // Takes pairs of values: Keys(4, 0x10, 7, 0x02) presses and releases the key at byte
            // 4, bit 0x10, then the key at byte 7, bit 0x02.
            for (int i = 0; i < offsetBits.Length; i += 2)
                Hid(Report(offsetBits[i], offsetBits[i + 1]), ZERO);
        }

        void ConnectSpc7000()
        {
            // The first line is the device's product string, and each later line is a report.
            File.WriteAllText(m_strHid, "SPC7000\n");
            Send(CONTROLLER_COMMAND.MODEL_SELECT, CONTROLLER_MODEL.CONTROLLER_SPC_7000);
            Assert.True(Status());
        }
        #endregion

        /// <summary>
        /// A newly selected model replaces the old one. After SPC_7000 is selected, the joystick
        /// gives no PTZ_SYNC. Touch_8310 with no board file reports false, and a HID key gives no
        /// CW_CMD_AUTO_FOCUS. SPC_7000 selected with m_bEnable false also reports false.
        /// </summary>
        [Fact]
        public void ModelSelectionAndStatus()
        {
            ConnectSpc2000();
            Assert.True(Status());

            // Each model selected disposes the one before it.
            ConnectSpc7000();
            Joystick("40 0 0");
            Pump(300);
            Assert.Equal(0, Count(CONTROLLER_COMMAND.PTZ_SYNC));

            Send(CONTROLLER_COMMAND.MODEL_SELECT, CONTROLLER_MODEL.CONTROLLER_Touch_8310);
            Assert.False(Status());
            Keys(7, 0x02);
            Pump(300);
            Assert.Equal(0, Count(CONTROLLER_COMMAND.CW_CMD_AUTO_FOCUS));

            ConnectSpc7000();
            Send(CONTROLLER_COMMAND.MODEL_SELECT, CONTROLLER_MODEL.CONTROLLER_SPC_7000, false);
            Assert.False(Status());
        }

        /// <summary>
        /// In the default mode, X and Y give PTZ_SYNC and then PTZ_AXIS, and Z alone gives
        /// PTZ_ZOOM. Raw Y -60 comes back as 60, so Y's sign is flipped.
        /// </summary>
        [Fact]
        public void Spc2000StickInPtzMode()
        {
            ConnectSpc2000();
            Joystick("30 -60 0");
            ControllerCtrl sync = Next(CONTROLLER_COMMAND.PTZ_SYNC);
            Assert.Equal(new[] { 30, 60 }, new[] { sync.m_nX, sync.m_nY });
            ControllerCtrl axis = Next(CONTROLLER_COMMAND.PTZ_AXIS);
            Assert.Equal(new[] { 30, 60 }, new[] { axis.m_nX, axis.m_nY });

            Joystick("0 0 70");
            Assert.Equal(70, Next(CONTROLLER_COMMAND.PTZ_ZOOM).m_nZ);

            Send(CONTROLLER_COMMAND.SELECT_3AXIS);
            // After SELECT_3AXIS, all three axes come as PTZ_3AXIS. Y 150 comes back as -100: it
            // is limited to 100 and then flipped.
            Joystick("20 150 -80");
            ControllerCtrl three = Next(CONTROLLER_COMMAND.PTZ_3AXIS);
            Assert.Equal(new[] { 20, -100, -80 }, new[] { three.m_nX, three.m_nY, three.m_nZ });

            Joystick("0 0 0");
            Next(CONTROLLER_COMMAND.PTZ_STOP);
            // Centering the stick is expected to give one PTZ_STOP, not one for each read.
            Pump(300);
            Assert.Equal(1, Count(CONTROLLER_COMMAND.PTZ_STOP));

            // A state that can't be read while the stick is deflected stops the camera.
            Joystick("40 0 0");
            Next(CONTROLLER_COMMAND.PTZ_3AXIS);
            // Opening the file with FileShare.None makes the read fail while the stick is
            // deflected. The test expects a false connect status and then PTZ_STOP.
            using (new FileStream(m_strJoystick, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Assert.False(Next(CONTROLLER_COMMAND.DEVICE_CONNECT_STATUS).m_bConnect);
                Next(CONTROLLER_COMMAND.PTZ_STOP);
            }
        }

        /// <summary>
        /// Button index 2 gives preset 3. Button 9 switches to SELECT_LAYOUT_MODE, where a Y of -40
        /// moves the tile down instead of the camera.
        /// </summary>
        [Fact]
        public void Spc2000ButtonsAndLayoutMode()
        {
            ConnectSpc2000();
            Joystick("0 0 0 2");
            Assert.Equal(3, Next(CONTROLLER_COMMAND.PRESET_MOVE).m_nIndex);

            Joystick("0 0 0 9");
            Assert.Equal(CONTROLLER_MODE.SELECT_LAYOUT_MODE, Next(CONTROLLER_COMMAND.CHANGE_MODE).m_nMode);
            Joystick("0 -40 0");
            Assert.Equal(CONTROLLER_SUBCOMMAND.MOVE_DOWN, Next(CONTROLLER_COMMAND.MOVE_TILE).m_nSubCommand);
            Assert.Equal(0, Count(CONTROLLER_COMMAND.PTZ_AXIS));

            File.Delete(m_strJoystick);
            Assert.False(Next(CONTROLLER_COMMAND.DEVICE_CONNECT_STATUS).m_bConnect);
        }

        /// <summary>
        /// Keypad key 17 selects MODE_CONTROL, where a move of 400, -300 on the full scale of 1000
        /// gives 40, 30. Key 19 selects MODE_MOUSE, where joystick button 4 is the left button and
        /// a move of 100, -100 gives 2, -2.
        /// </summary>
        [Fact]
        public void T8310JoystickByMode()
        {
            ConnectT8310();
            Assert.True(Status());
            Board("keypad down 17");
            Assert.Equal(CONTROLLER_MODE.MODE_CONTROL, Next(CONTROLLER_COMMAND.EVT_CHANGE_MODE).m_nMode);

            Board("joystick move 400 -300 0");
            ControllerCtrl sync = Next(CONTROLLER_COMMAND.EVT_PTZ_SYNC);
            Assert.Equal(new[] { 40, 30 }, new[] { sync.m_nX, sync.m_nY });
            Next(CONTROLLER_COMMAND.EVT_PTZ_AXIS);
            Board("joystick move 0 0 0");
            Next(CONTROLLER_COMMAND.EVT_PTZ_STOP);
            Pump(300);
            Assert.Equal(1, Count(CONTROLLER_COMMAND.EVT_PTZ_STOP));

            // Button 0 recalls preset 1. Pressing button 4 gives EVT_FOCUS_FAR, and releasing it
            // gives EVT_PTZ_STOP.
            Board("joystick down 0", "joystick down 4", "joystick up 4");
            Assert.Equal(1, Next(CONTROLLER_COMMAND.EVT_PTZ_PRESET).m_nIndex);
            Next(CONTROLLER_COMMAND.EVT_FOCUS_FAR);
            Next(CONTROLLER_COMMAND.EVT_PTZ_STOP);

            Board("keypad down 19");
            Assert.Equal(CONTROLLER_MODE.MODE_MOUSE, Next(CONTROLLER_COMMAND.EVT_CHANGE_MODE).m_nMode);
            Board("joystick down 4", "joystick move 100 -100 0");
            Assert.Equal(CONTROLLER_SUBCOMMAND.DOWN, Next(CONTROLLER_COMMAND.EVT_MOUSE_LEFT).m_nSubCommand);
            ControllerCtrl move = Next(CONTROLLER_COMMAND.EVT_MOUSE_MOVE);
            Assert.Equal(new[] { 2, -2 }, new[] { move.m_nX, move.m_nY });
        }

        /// <summary>
        /// Key 2 then 14 selects layout 1. After 17, keys 1, 2 then 14 move to preset 12, and 1 4 3
        /// 0 then 15 go to 14:30. Key 20 twice switches the target mode to PICTURE and back to
        /// MEDIA, and key 21 resets alarms.
        /// </summary>
        [Fact]
        public void T8310Keypad()
        {
            ConnectT8310();
            Board("keypad down 2", "keypad down 14");
            Assert.Equal(1, Next(CONTROLLER_COMMAND.EVT_SELECT_LAYOUT).m_nIndex);

            Board("keypad down 17", "keypad down 1", "keypad down 2", "keypad down 14");
            Assert.Equal(12, Next(CONTROLLER_COMMAND.EVT_PTZ_PRESET).m_nIndex);

            Board("keypad down 1", "keypad down 4", "keypad down 3", "keypad down 0", "keypad down 15");
            ControllerCtrl time = Next(CONTROLLER_COMMAND.EVT_GOTO_TIME);
            Assert.Equal(new[] { 14, 30 }, new[] { time.m_nHour, time.m_nMinute });

            Board("keypad down 20", "keypad down 20", "keypad down 21");
            Assert.Equal(CONTROLLER_TARGET_MODE.PICTURE, Next(CONTROLLER_COMMAND.EVT_CHANGE_TARGET_MODE).m_nTargetMode);
            Assert.Equal(CONTROLLER_TARGET_MODE.MEDIA, Next(CONTROLLER_COMMAND.EVT_CHANGE_TARGET_MODE).m_nTargetMode);
            Next(CONTROLLER_COMMAND.EVT_RESET_ALARMS);
        }

        /// <summary>
        /// Two equal jog steps in a row give one EVT_TURN_JOG, and a shuttle of -3 passes through
        /// as -3. Jog dial buttons 1 to 6 give capture, bookmark, seek before, play or pause, seek
        /// after and live, in that order.
        /// </summary>
        [Fact]
        public void T8310JogDialAndBoard()
        {
            ConnectT8310();
            Board("jogdial jog 1", "jogdial jog 1");
            Assert.Equal(1, Next(CONTROLLER_COMMAND.EVT_TURN_JOG).m_nJog);
            Pump(300);
            Assert.Equal(1, Count(CONTROLLER_COMMAND.EVT_TURN_JOG));

            Board("jogdial shuttle -3", "jogdial down 1", "jogdial down 2", "jogdial down 3", "jogdial down 4", "jogdial down 5", "jogdial down 6");
            Assert.Equal(-3, Next(CONTROLLER_COMMAND.EVT_TURN_SHUTTLE).m_nShuttle);
            Next(CONTROLLER_COMMAND.EVT_SCREEN_CAPTURE);
            Next(CONTROLLER_COMMAND.EVT_BOOKMARK);
            Next(CONTROLLER_COMMAND.EVT_SEEK_BEFORE);
            Next(CONTROLLER_COMMAND.EVT_PLAY_PAUSE);
            Next(CONTROLLER_COMMAND.EVT_SEEK_AFTER);
            Next(CONTROLLER_COMMAND.EVT_CHANGE_LIVE);

            // A joystick status change from 0 to 6 is expected to stop the camera and leave the
            // status false until RECONNECT. RECONNECT reports true while the board file exists and
            // false after it is deleted.
            Board("joystick status 0 6");
            Next(CONTROLLER_COMMAND.EVT_PTZ_SYNC);
            Next(CONTROLLER_COMMAND.EVT_PTZ_STOP);
            Assert.False(Status());

            Send(CONTROLLER_COMMAND.RECONNECT, CONTROLLER_MODEL.CONTROLLER_Touch_8310);
            Assert.True(Next(CONTROLLER_COMMAND.EVT_DEVICE_STATUS).m_bConnect);
            Assert.True(Status());

            File.Delete(m_strBoard);
            Send(CONTROLLER_COMMAND.RECONNECT, CONTROLLER_MODEL.CONTROLLER_Touch_8310);
            Assert.False(Next(CONTROLLER_COMMAND.EVT_DEVICE_STATUS).m_bConnect);
            Assert.False(Status());
        }

        /// <summary>
        /// Digits build a number that ENTER calls as a camera, and ENTER with no number gives auto
        /// focus. PRESET and LAYOUT also take the number, with 3 coming back as layout index 2. ESC
        /// drops the digits typed so far.
        /// </summary>
        [Fact]
        public void Spc7000Keys()
        {
            ConnectSpc7000();
            // 1, 2, ENTER; ENTER alone
            Keys(4, 0x10, 4, 0x80, 7, 0x02, 7, 0x02);
            Assert.Equal(12, Next(CONTROLLER_COMMAND.CW_CMD_CAMCALL).m_nIndex);
            Next(CONTROLLER_COMMAND.CW_CMD_AUTO_FOCUS);

            // 5, PRESET; 3, LAYOUT; 7, ESC, ENTER
            Keys(6, 0x02, 8, 0x08, 5, 0x40, 4, 0x01, 5, 0x01, 6, 0x40, 7, 0x02);
            Assert.Equal(5, Next(CONTROLLER_COMMAND.CW_CMD_PRESET_MOVE).m_nIndex);
            Assert.Equal(2, Next(CONTROLLER_COMMAND.CW_CMD_L1).m_nIndex);
            Next(CONTROLLER_COMMAND.CW_CMD_AUTO_FOCUS);

            // ZOOM, RIGHT
            Keys(7, 0x20, 7, 0x04);
            Next(CONTROLLER_COMMAND.CW_CMD_ZOOM_IN);
            Next(CONTROLLER_COMMAND.CW_CMD_ZOOM_STOP);

            // Eleven digits and ENTER don't keep the next number from being called.
            for (int i = 0; i < 11; i++)
                Keys(4, 0x10);
            // The eleven-digit entry is expected to call no camera, so the next CW_CMD_CAMCALL
            // that Next finds is the one for 1.
            Keys(7, 0x02, 4, 0x10, 7, 0x02);
            Assert.Equal(1, Next(CONTROLLER_COMMAND.CW_CMD_CAMCALL).m_nIndex);
        }

        /// <summary>
        /// Bytes 1 and 2 carry the stick. In console mode, X 0x08 and Y 0xDC move the tile down; in
        /// PTZ_MODE, X 0x40 and Y 0xDC give a pan of 100, 50. Centering gives CW_CMD_STOP and no
        /// pan-tilt.
        /// </summary>
        [Fact]
        public void Spc7000StickJogAndShuttle()
        {
            ConnectSpc7000();
            // In console mode the stick moves the tile.
            Hid("00 08 DC 00 00 00 00 00 00 00 00 00", ZERO);
            Assert.Equal(CONTROLLER_SUBCOMMAND.CW_CTRL_SUBCMD_TILE_DOWN, Next(CONTROLLER_COMMAND.CW_CONTROLLER_TILE).m_nSubCommand);

            // PTZ_MODE, then the stick at raw X 0x40 and Y 0xDC
            Keys(8, 0x10);
            Hid("00 40 DC 00 00 00 00 00 00 00 00 00");
            ControllerCtrl pan = Next(CONTROLLER_COMMAND.CW_CMD_PAN);
            Assert.Equal(new[] { 100, 50 }, new[] { pan.m_nX, pan.m_nY });
            Hid(ZERO);
            ControllerCtrl stop = Next(CONTROLLER_COMMAND.CW_CMD_STOP);
            Assert.Equal(new[] { 0, 0 }, new[] { stop.m_nX, stop.m_nY });
            Assert.Equal(0, Count(CONTROLLER_COMMAND.CW_CMD_PANTILT));

            // Bytes 10 and 11 are read as signed bytes, so 0xFF is a jog of -1 and 0xFD is a
            // shuttle of -3. The release report sets the shuttle back to 0.
            Hid(Report(10, 0xFF), ZERO, Report(11, 0xFD), ZERO);
            Assert.Equal(-1, Next(CONTROLLER_COMMAND.CW_CMD_JOG).m_nJog);
            Assert.Equal(-3, Next(CONTROLLER_COMMAND.CW_CMD_SHUTTLE).m_nShuttle);
            Assert.Equal(0, Next(CONTROLLER_COMMAND.CW_CMD_SHUTTLE).m_nShuttle);
        }

        /// <summary>
        /// Deleting the device's file is expected to give a false CW_CTRL_CMD_CONNECT_STATUS. After
        /// arrival, the new device has to report true, answer the status and deliver keys.
        /// </summary>
        [Fact]
        public void Spc7000Plugging()
        {
            ConnectSpc7000();
            File.Delete(m_strHid);
            Assert.False(Next(CONTROLLER_COMMAND.CW_CTRL_CMD_CONNECT_STATUS).m_bConnect);
            // The lost device reports false before it is released; arrival makes it anew only
            // once it is gone, when the status gets no answer.
            Pump(10000, () => Status() == null);
            Assert.Null(Status());

            File.WriteAllText(m_strHid, "SPC7000\n");
            m_Man.OnUsbConnectionChanged((int)DBT_Msg.DBT_DEVICEARRIVAL);
            Assert.True(Next(CONTROLLER_COMMAND.CW_CTRL_CMD_CONNECT_STATUS).m_bConnect);
            Assert.True(Status());
            Keys(7, 0x02);
            Next(CONTROLLER_COMMAND.CW_CMD_AUTO_FOCUS);
        }

        /// <summary>
        /// An end of type CtrlDeviceMan is refused with -1, and a manager with no end returns
        /// CONNECT_ERROR for an event. A response whose requestor is CtrlDeviceMan returns
        /// CONNECT_ERROR without reaching m_System.
        /// </summary>
        [Fact]
        public void ErrorPaths()
        {
            SystemEnd other = new SystemEnd();
            other.m_nType = MAN_TYPE.CtrlDeviceMan;
            Assert.Equal(-1, m_Man.AcceptInput(other));

            ControlDeviceMan unjoined = new ControlDeviceMan();
            Assert.Equal((int)MESSAGE_ERROR.CONNECT_ERROR, unjoined.OnEvent(new EventObj()));

            RequestObj res = new RequestObj();
            res.m_lstData.Add(new ControllerCtrl());
            res.PushRequestor(MAN_TYPE.CtrlDeviceMan);
            Assert.Equal((int)MESSAGE_ERROR.CONNECT_ERROR, m_Man.OnResponseEx(res));
            Assert.Empty(m_System.m_lstResponses);
        }
    }
}
