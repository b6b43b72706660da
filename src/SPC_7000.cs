/*
 * Reads an SPC6001 or SPC7000 HID joystick keyboard and turns its input reports into CommonLib
 * controller events, which it hands to the m_deleEvent delegate. RecvUSBMsg runs once per report.
 * It scales bytes 1 to 3 into JoystickPos, decodes the jog, shuttle and key bytes, and passes each
 * key to ExcuteFunction, which keeps the shift, focus, iris and zoom modifiers and the typed
 * digits before it sends commands. A thread started by ConnectDevice polls JoystickPos every 10
 * ms, or every second in screen mode, and emits pan, tilt, zoom, mouse-move or tile events
 * according to CurrentMode. The callback and the thread share JoystickPos, the first-move state
 * under locker, and the digit list under numlocker. ReadThreadStop ends the thread and Dispose
 * releases the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SimpleHID;
using System.Threading;

namespace DllControlDeviceMan
{
    /// <summary>
    /// An instance connects in its constructor. Assign m_deleEvent afterwards; every emit method
    /// drops its event while the delegate is null, so reports that arrive before then have no
    /// effect beyond changing internal state.
    /// </summary>
    class SPC_7000
    {
        /// <summary>
        /// The HID connection. It is null until ConnectDevice finds a matching product and again
        /// after Dispose. Its input reports arrive in RecvUSBMsg.
        /// </summary>
        private HIDDevice m_Spc7000JoyStick;

        //Define Key.
        #region Define Key
        public enum KeyDefine
        {
            /// <summary>
            /// These numbers are this class's own key codes, not the device's bit layout.
            /// RecvUSBMsg maps each byte offset and bit to one of them. SetNumber casts the int
            /// back to KeyDefine, so the digit members must keep distinct values.
            /// </summary>
            LAYOUT				= 0,
            LIVE_PLAYBACK		= 1,
            FREEZE_ALARAM		= 2,
            SHOW_CAMREA			= 3,
            NUMBER_1			= 4,
            NUMBER_6			= 5,
            RECORDER_SSM		= 6,
            NUMBER_2			= 7,
            NUMBER_7			= 8,
            VM_MODE				= 9,
            MOUSE_MODE			= 10,
            NUMBER_4			= 11,
            NUMBER_9			= 12,
            CONSOLE_MODE		= 13,
            NUMBER_3			= 14,
            NUMBER_8			= 15,
            CAM_MTX				= 16,
            NUMBER_5			= 17,
            NUMBER_0			= 18,
            SHIFT				= 19,
            UP_BUTTON			= 20,
            DOWN_BUTTON			= 21,
            ESC					= 22,
            FAVORITE			= 23,
            LEFT_BUTTON			= 24,
            ENTER				= 25,
            RIGHT_BUTTON		= 26,
            FOCUS_NEAR_FAR		= 27,
            MOUSE_LEFT_DOWN		= 28,
            ZOOM				= 29,
            MOUSE_RIGHT_DOWN	= 30,
            IRIS_CLOSE_OPEN		= 31,
            AF					= 32,
            TRACE_PATTERN		= 33,
            GROUP_SCAN			= 34,
            PRESET				= 35,
            PTZ_MODE			= 36,
            FORWARD				= 37,
            STOP				= 38,
            BACKWARD			= 39,
            LOCAL_RECORDING     = 40,
            PLAY				= 41,
            SHAPSHOT			= 42,
            RESET_EVENT_STATUS  = 43,
            PAUSE               = 44,
            SHUTTLE_WHEEL       = 45,
            JOG_WHEEL           = 46,
            NONE                = 47
        };
        #endregion

        //Define Device Mode.
        private CommonLib.CONTROLLER_MODE CurrentMode { get; set; }

        /// <summary>
        /// The polling thread that runs ProcessPanTiltZoomJogData. It is created only when
        /// ConnectDevice connects.
        /// </summary>
        private Thread m_JoystickThread;
        /// <summary>
        /// Guards bFirstMove and lastJoystickPos. In screen mode both the HID callback and the
        /// polling thread read and write them.
        /// </summary>
        private object locker = new object();

        #region variable.
        /// <summary>
        /// Set while any of bytes 1 to 3 is nonzero. The first report with all three at zero clears
        /// it, so the reset in RecvUSBMsg runs once per return to centre.
        /// </summary>
        private bool bXYZChanged = false;
        /// <summary>
        /// Set when a shuttle report arrives, so that the next all-zero report sends one shuttle
        /// value of 0.
        /// </summary>
        private bool m_bShuttleMoved = false;
        /// <summary>
        /// The key decoded from the last report that had a nonzero byte. It keeps its value through
        /// all-zero reports, and the release handling in RecvUSBMsg reads it to decide what to
        /// stop.
        /// </summary>
        private KeyDefine m_PreKeyDeinfe = KeyDefine.NONE;
        /// <summary>
        /// True after the stick first leaves the 3-unit box in screen mode. Until then the polling
        /// thread sends no tile moves. It is cleared when the axes return to zero.
        /// </summary>
        private bool bFirstMove = false;
        
        #endregion variable.

        //bind Event
        #region Delegate Define
        public delegate int DelegateEvent(CommonLib.EventObj EvtObj);      // Delegate method define
        /// <summary>
        /// The sink for every event. Each emit method checks it for null and drops the event when
        /// it is unset. It is invoked on the HID callback thread or on the polling thread, and its
        /// int result is ignored.
        /// </summary>
        public DelegateEvent m_deleEvent = null;  // Define the delegate Entity. "m_deleEvent"
        #endregion

        #region Define const INT
        /// <summary>
        /// Returned by GetNumber when no digits are typed or they don't parse. Callers compare
        /// against it before sending an indexed command.
        /// </summary>
        private readonly int NUM_NOT_FOUND	        = -1;
        /// <summary>
        /// Milliseconds ReadThreadStop waits for the polling thread before it aborts it.
        /// </summary>
        private readonly int DEVICE_INTERVER		= 5000;
        private readonly int SCREEN_MOVING_INTERVER = 300;
        /// <summary>
        /// Sleep between polls in PTZ mode, mouse mode and idle modes.
        /// </summary>
        private readonly int PTZ_MOVING_INTERVER	= 10;
        private readonly int PTZ_STOP_INTERVER      = 50;
        /// <summary>
        /// Full deflection after scaling. Axis bytes map to about -100..100, and values outside the
        /// two scaled byte ranges are stored raw.
        /// </summary>
        private readonly int JOYSTICKRANGE			= 100;
        /// <summary>
        /// Dead zone for X and Y.
        /// </summary>
        private readonly int STOPMOVERANGE			= 10;
        /// <summary>
        /// Zoom dead zone. |Z| must exceed 50 before zoom is sent, a wider band than the X/Y dead
        /// zone of 10.
        /// </summary>
        private readonly int STOPZOOMRANGE          = 50;
        #endregion

        #region variable define
        /// <summary>
        /// Set by the polling thread when it sends a PTZ or mouse move. It is cleared by
        /// Reset_Joystick, or when the stick returns to centre in mouse mode.
        /// </summary>
        private bool m_bJoystick_Moved = false;
        private bool m_bPTZMode = true;
        private bool m_bDeviceConnected = false;
        /// <summary>
        /// Set by Set_3Axis. True sends one combined pan-tilt-zoom command per poll; false sends
        /// pan and zoom as separate commands.
        /// </summary>
        private bool m_b3AXIS = false;
        /// <summary>
        /// Loop flag for the polling thread. Only ReadThreadStop sets it and nothing here clears
        /// it, so a thread started by a later ConnectDevice leaves its loop at once.
        /// </summary>
        private bool m_bExit = false;
        #endregion variable define

        /// <summary>
        /// Byte indexes of the X, Y and Z axes within an input report.
        /// </summary>
        private readonly int X_KEY_PRESSED = 1;
        private readonly int Y_KEY_PRESSED = 2;
        private readonly int Z_KEY_PRESSED = 3;
        /// <summary>
        /// Byte index of the jog wheel. SHUTTLE is the index of the shuttle ring.
        /// </summary>
        private readonly int JOG = 10;
        private readonly int SHUTTLE = 11;

        //JoyStick Position.
        #region JoyStick Position.
        public struct JoyStickPoistion {
            /// <summary>
            /// Axis values after scaling in RecvUSBMsg, about -100..100. HandlePTZ negates Y for
            /// PTZ commands but not for mouse moves.
            /// </summary>
            public int X;
            public int Y;
            public int Z;
        }
        /// <summary>
        /// Written by RecvUSBMsg and read by the polling thread. Only the screen-mode code takes
        /// locker around it; the PTZ and mouse branches read it without a lock.
        /// </summary>
        private JoyStickPoistion JoystickPos = new JoyStickPoistion();
        /// <summary>
        /// The position at the first screen-mode move. The polling thread compares against it. It
        /// is only rewritten after the stick returns to centre and moves again.
        /// </summary>
        private JoyStickPoistion lastJoystickPos = new JoyStickPoistion();
        #endregion JoyStick Position.

        /// <summary>
        /// The index of the last nonzero byte in the current report, or -1 when every byte is zero.
        /// RecvUSBMsg overwrites the initial 4 on every report.
        /// </summary>
        private int nKeyDataOffset = 4;
        /// <summary>
        /// Guards m_lstNumList, the digits typed since the last number was consumed or ESC cleared
        /// them. Number keys add to it and indexed commands read it.
        /// </summary>
        private object numlocker = new object();
        private List<int> m_lstNumList = new List<int>();
        /// <summary>
        /// The target mode that VM_MODE or CONSOLE_MODE with shift sets. The playback and jog keys
        /// act only in console target mode.
        /// </summary>
        private CommonLib.CONTROLLER_TARGET_MODE CurrentTargetMode = CommonLib.CONTROLLER_TARGET_MODE.CW_CONTROLLER_CONSOLE_MODE;
        /// <summary>
        /// Focus, iris and zoom are modifiers for LEFT_BUTTON and RIGHT_BUTTON. Turning one on in
        /// ExcuteFunction clears the other two, so at most one steers the arrow keys.
        /// </summary>
        private bool m_bPressedFocusNearFar = false;
        private bool m_bPressedIrisCloseOpen = false;
        /// <summary>
        /// Mouse button states, kept so that the next all-zero report in mouse mode can send the
        /// matching button-up.
        /// </summary>
        private bool m_bMouseLeftDown = false;
        private bool m_bMouseRightDown = false;
        /// <summary>
        /// Shift applies to the next key only. ExcuteFunction clears it after any other key except
        /// ZOOM, which returns before the clear.
        /// </summary>
        private bool m_bShiftKeyPressed = false;
        private bool m_bZoomPressed = false;

        /// <summary>
        /// Connecting starts the polling thread before CurrentMode is set to console on the next
        /// line.
        /// </summary>
        public SPC_7000()
        {
            //Check connect device.
            ConnectDevice();
            CurrentMode = CommonLib.CONTROLLER_MODE.CW_MODE_CONSOLE;
        }

        /// <summary>
        /// Takes the first HID device whose product string is SPC6001 or SPC7000. The search stops
        /// at that device even if Init fails, so a second matching device is never tried and the
        /// flag stays false.
        /// </summary>
        public void ConnectDevice()
        {
            //1. Ready to connect device.
            #region Connect device.
            IEnumerable<HIDInfoSet> infoSets = HIDManager.GetInfoSets();

            foreach (HIDInfoSet infoSet in infoSets) {
                if (infoSet.ProductString == "SPC6001" || infoSet.ProductString == "SPC7000")
                {
                    m_Spc7000JoyStick = new HIDDevice();
                    if (m_Spc7000JoyStick.Init(infoSet.DevicePath)) 
                    {
                        // Attaches RecvUSBMsg only when no handler is present yet, so this device
                        // object never delivers each report to it twice.
                        if (m_Spc7000JoyStick.RecvUSBInputMsgEvtHandler == null)
                        {
                            m_Spc7000JoyStick.RecvUSBInputMsgEvtHandler += new EventHandler(RecvUSBMsg);
                        }
                        m_bDeviceConnected = true;
                    }
                    break;
                }
            }
            #endregion Connect device.

            //2. Connecte device vs callback read function.
            #region Make connect.
            if (m_Spc7000JoyStick != null && m_bDeviceConnected)
            {
                // Asynchronous reads start before the polling thread, so reports begin filling
                // JoystickPos. The thread then runs until m_bExit is set.
                m_Spc7000JoyStick.BeginAsyncRead();
                //Make a thread to read pan, tilt, zoom parameter.
                m_JoystickThread = null;
                m_JoystickThread = new Thread(ProcessPanTiltZoomJogData);
                m_JoystickThread.Start();
            }
            #endregion Make connect.
        }

        #region EventCount

        #region Handle the event
        /// <summary>
        /// Does nothing when no device is connected, so it must be called after a successful
        /// ConnectDevice to take effect.
        /// </summary>
        public void AddConnectionLostEventHandler(EventHandler e) {
            if (m_Spc7000JoyStick != null) {
                m_Spc7000JoyStick.AddConnectionLostEventHandler(e);
            }
        }

        /// <summary>
        /// Only checks that some device with a matching product string is present in the system,
        /// not that it is the one opened here. It returns false once Dispose has cleared the
        /// device.
        /// </summary>
        public bool IsConnected() {
            if (m_Spc7000JoyStick != null) {
                IEnumerable<HIDInfoSet> infoSets = HIDManager.GetInfoSets();
                bool bRet = false;
                foreach (HIDInfoSet infoSet in infoSets) {
                    if (infoSet.ProductString == "SPC6001" || infoSet.ProductString == "SPC7000") {
                        bRet = true;
                        break;
                    }
                }
                return bRet;
            }
            else
                return false;
        }
        #endregion Handle the event
        #endregion EventCount

        ~SPC_7000() {
            
        }
        /// <summary>
        /// Releases the device and unsubscribes RecvUSBMsg. It does not stop the polling thread;
        /// ReadThreadStop does that.
        /// </summary>
        public void Dispose()
        {
            if (m_Spc7000JoyStick != null)
            {
                m_Spc7000JoyStick.Dispose();
                // A new delegate for the same method and target compares equal to the one added in
                // ConnectDevice, so this removes that handler.
                m_Spc7000JoyStick.RecvUSBInputMsgEvtHandler -= new EventHandler(RecvUSBMsg);
                m_Spc7000JoyStick.RemoveConnectionLostEventHandler();
                m_bDeviceConnected = false;
                m_Spc7000JoyStick = null;
            }
        }

        #region Read Thread
        /// <summary>
        /// The polling loop. It reads CurrentMode on every pass, so a mode change takes effect
        /// within one sleep. Any exception in a pass is swallowed and the loop continues.
        /// </summary>
        public void ProcessPanTiltZoomJogData()
        {
            while(!m_bExit)
            {
                try
                {
                    if (CurrentMode == CommonLib.CONTROLLER_MODE.CW_MODE_DIGITAL_PTZ)		//When start PTZ, Control pan, tilt, zoom.
                    {
                        // Proceeds when X or Y is past the dead zone of 10, or |Z| exceeds 50. For
                        // example, X=5, Y=-8, Z=40 sends nothing, while X=12 with the same Y and Z
                        // sends.
                        if (!(System.Math.Abs(JoystickPos.X) <= STOPMOVERANGE && System.Math.Abs(JoystickPos.Y) <= STOPMOVERANGE && !(System.Math.Abs(JoystickPos.Z) > STOPZOOMRANGE)))
                        {
                            if (m_b3AXIS)
                            {
                                if (!(System.Math.Abs(JoystickPos.X) <= STOPMOVERANGE && System.Math.Abs(JoystickPos.Y) <= STOPMOVERANGE && !(System.Math.Abs(JoystickPos.Z) > STOPZOOMRANGE)))
                                {
                                    HandlePTZ(CommonLib.CONTROLLER_COMMAND.CW_CMD_PANTILT_ZOOM, JoystickPos);
                                }
                            }
                            else
                            {
                                // Pans only when X or Y is outside the dead zone and zoom is
                                // inside its band. While |Z| > 50 only zoom is sent, so pan and
                                // zoom never go out in the same pass.
                                if (!(System.Math.Abs(JoystickPos.X) <= STOPMOVERANGE && System.Math.Abs(JoystickPos.Y) <= STOPMOVERANGE) && !(System.Math.Abs(JoystickPos.Z) > STOPZOOMRANGE))
                                {
                                    HandlePTZ(CommonLib.CONTROLLER_COMMAND.CW_CMD_PAN, JoystickPos);
                                }

                                if (System.Math.Abs(JoystickPos.Z) > STOPZOOMRANGE)
                                {
                                    HandlePTZ(CommonLib.CONTROLLER_COMMAND.CW_CMD_ZOOM, JoystickPos);
                                }
                            }

                            m_bJoystick_Moved = true;
                        }

                        // 10 ms between passes, so a held stick sends at most about 100 commands a
                        // second.
                        Thread.Sleep(PTZ_MOVING_INTERVER);
                    }
                    else if (CurrentMode == CommonLib.CONTROLLER_MODE.CW_MODE_SCREEN) {
                        bool bLocked = false;
                        try {
                            Monitor.Enter(locker, ref bLocked);
                            // Acts only after RecvUSBMsg has sent the first tile move. It then
                            // repeats a move once a second while the stick rests at a position
                            // other than that first snapshot.
                            if (bFirstMove) {
                                if (!(lastJoystickPos.X == JoystickPos.X && lastJoystickPos.Y == JoystickPos.Y)) {
                                    //해당 값이 3보다 작을때 뒤에 명령을 줄 경우 smooth시간에 걸려서 화면이 tile되는 명령이 날라갈 수 있다.
                                    if (!(System.Math.Abs(JoystickPos.X) < 3 && System.Math.Abs(JoystickPos.Y) < 3)) {
                                        EVT_MOVE_TILE(JoystickPos.X, JoystickPos.Y);
                                    }
                                }
                            }
                        } finally { if (bLocked) Monitor.Exit(locker); }
                        // One second between repeated tile moves in screen mode.
                        Thread.Sleep(1000);
                    }
                    else if(CurrentMode == CommonLib.CONTROLLER_MODE.CW_MODE_MOUSE) {
                        // Moves the pointer when |X| > 2 or |Y| > 2. For example, X=2, Y=-3 moves,
                        // while X=2, Y=2 does not.
                        if (!(System.Math.Abs(JoystickPos.X) <= 2 && !(System.Math.Abs(JoystickPos.Y) > 2)))
                        {
                            HandlePTZ(CommonLib.CONTROLLER_COMMAND.CW_CMD_MOUSE_MOVE, JoystickPos);
                            m_bJoystick_Moved = true;
                        }
                        else {
                            // Stick at rest: clear the moved flag set by an earlier pass.
                            if (m_bJoystick_Moved)
                            {
                                m_bJoystick_Moved = false;
                            }
                        }
                        Thread.Sleep(PTZ_MOVING_INTERVER);
                    }
                    else {
                        // Console mode and any other mode only idle here; their work happens in
                        // RecvUSBMsg.
                        Thread.Sleep(PTZ_MOVING_INTERVER);
                    }
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// Takes an object and parses its text, so a caller passes a boxed int. For example, a jog
        /// byte of 0xff arrives here as -1. Text that isn't an integer would throw.
        /// </summary>
        private void EVT_TURN_JOG(object jogValue) {
            int nValue = int.Parse(jogValue.ToString());
            if (m_deleEvent != null) {
                CommonLib.EventObj evtObj = new CommonLib.EventObj();
                evtObj.m_nCommand = CommonLib.EVENT_TYPE.CW_CONTROLLER_EVENT;
                CommonLib.Control.ControllerCtrl evtCtrl = new CommonLib.Control.ControllerCtrl();
                evtCtrl.m_nCommand = CommonLib.CONTROLLER_COMMAND.CW_CMD_JOG;
                evtCtrl.m_nJog = nValue;
                evtObj.m_lstData.Add(evtCtrl);
                m_deleEvent.Invoke(evtObj);
            }
        }
        #endregion Read Thread

        //Read thread stop.
        #region Read thread stop
        public void ReadThreadStop()
        {
            try
            {
                if (m_JoystickThread != null)
                {
                    // Signals the loop, which exits after its current sleep: within about one
                    // second in screen mode and 10 ms otherwise, well inside the 5 s join.
                    m_bExit = true;

                    //5초내에 정상종료 되지 않으면 강제 종료한다.
                    if (m_JoystickThread.Join(DEVICE_INTERVER) == false)
                    {
                        if (m_JoystickThread.IsAlive == true)
                        {
                            // Thread.Abort works only on .NET Framework. On .NET Core and later it
                            // throws PlatformNotSupportedException, which the catch below logs.
                            m_JoystickThread.Abort();
                            m_JoystickThread.Join();
                        }
                    }
                    m_JoystickThread = null;
                }
            }
            catch (Exception e) {
                // Logs and returns. If Join or Abort threw, m_JoystickThread stays set.
                System.Diagnostics.Trace.WriteLine(string.Format("[SPC_7000 ReadThreadStop]Exception : {0}", e.Message.ToString()));
            }
        }
        #endregion Read thread stop

        //Handling the device Message from device.
        #region Handle Device Message
        private void RecvUSBMsg(Object sender, EventArgs e)
        {
            // The HID layer passes the report bytes as the sender. The buffer must hold at least 4
            // bytes for the axis checks, and offsets 10 and 11 carry jog and shuttle.
            byte[] buf = (byte[])sender;
            KeyDefine KeyValue = KeyDefine.NONE;
            // Reset for each report. The scan below leaves it at the last nonzero byte, or at -1
            // when the report is all zero.
            nKeyDataOffset = -1;

            int Loopcount = 0;
            //Find XYZ Offset.
            #region Reset XYZ
            for (Loopcount = 0; Loopcount < buf.Length; Loopcount++) {
                if (buf[Loopcount] != 0x00)
                {
                    nKeyDataOffset = Loopcount;
                }
                //Reset all Joystick data.
                if (buf[X_KEY_PRESSED] == 0 && buf[Y_KEY_PRESSED] == 0 && buf[Z_KEY_PRESSED] == 0)
                {
                    if (bXYZChanged)
                    {
                        bXYZChanged = false;
                        bFirstMove = false;
                        JoystickPos.X = 0;
                        JoystickPos.Y = 0;
                        JoystickPos.Z = 0;

                        // Stops PTZ motion when the stick returns to centre. STOP carries X=0 and
                        // Y=0 because the position was just zeroed.
                        if (CurrentMode == CommonLib.CONTROLLER_MODE.CW_MODE_DIGITAL_PTZ)		//When stop, Send Message to stop pan, tilt, zoom.
                            HandlePTZ(CommonLib.CONTROLLER_COMMAND.CW_CMD_STOP, JoystickPos);
                    }
                }
            }
            #endregion Reset XYZ

            // Scales each of the three axis bytes. bXYZChanged arms the reset above for the report
            // where all three return to zero.
            if (buf[X_KEY_PRESSED] != 0 || buf[Y_KEY_PRESSED] != 0 || buf[Z_KEY_PRESSED] != 0) 
            {
                bXYZChanged = true;
                for (int i = X_KEY_PRESSED; i < (Z_KEY_PRESSED + 1); i++)
                {
                    int pan = buf[i];
                    // Bytes 2..64 are positive deflection. Subtract 8 for a dead band, then scale
                    // 56 steps to 100: 36 → 28 → 50, 64 → 100, and 2..8 → 0. The int cast
                    // truncates before Round, so 20 → 12 → 21.43 → 21.
                    if (pan > 1 && pan < 65)
                    {
                        pan = pan - 8;
                        if (pan < 0) pan = 0;
                        float fTmpPan = (int)(((float)pan / (float)56) * JOYSTICKRANGE);
                        pan = (int)System.Math.Round(fTmpPan);
                    }
                    else if (pan > 191 && pan < 256)
                    {
                        // Bytes 192..255 are negative deflection in two's complement. For example,
                        // 220 → -36, past the 8-step band → -28 → -50, and 250 → -6 → 0. Bytes 0,
                        // 1 and 65..191 are stored unchanged.
                        pan = pan - 256;
                        if (pan <= -8)
                        {
                            pan += 8;
                        }
                        else {
                            pan = 0;
                        }
                        float fTmpPan = (int)(((float)pan / (float)56) * JOYSTICKRANGE);
                        pan = (int)System.Math.Round(fTmpPan);
                    }

                    if (i == X_KEY_PRESSED) {
                        JoystickPos.X = pan;
                    }

                    if (i == Y_KEY_PRESSED) {
                        JoystickPos.Y = pan;
                    }

                    if (i == Z_KEY_PRESSED) {
                        JoystickPos.Z = pan;
                    }
                }
                
                // In screen mode, the first move past the 3-unit box sends one tile move at once
                // and records the snapshot. Later repeats are left to the polling thread.
                if (CurrentMode == CommonLib.CONTROLLER_MODE.CW_MODE_SCREEN)
                {
                    bool bLocked = false;
                    try
                    {
                        Monitor.Enter(locker, ref bLocked);
                        if (!bFirstMove)
                        {
                            if (!(System.Math.Abs(JoystickPos.X) < 3 && System.Math.Abs(JoystickPos.Y) < 3))
                            {
                                bFirstMove = true;
                                EVT_MOVE_TILE(JoystickPos.X, JoystickPos.Y);
                                // Struct assignment copies the values, so later writes to
                                // JoystickPos don't change the snapshot.
                                lastJoystickPos = JoystickPos;
                            }
                        }
                    }
                    finally { if (bLocked) Monitor.Exit(locker); }
                }
            }

            // Runs whenever any byte is nonzero, axis bytes included. A report with only stick
            // movement decodes to NONE and still passes through ExcuteFunction and m_PreKeyDeinfe.
            if (nKeyDataOffset != -1)
            {
                // Shuttle values 248..255 become -8..-1; for example, 0xFA → -6. Other values pass
                // as read.
                if (nKeyDataOffset == SHUTTLE)	//Shuttle handling.
                {
                    m_bShuttleMoved = true;
                    //Preprocess the scale.
                    int nShuttle = buf[nKeyDataOffset];
                    if (nShuttle > 247 && nShuttle < 256)
                    {
                        nShuttle = nShuttle - 256;
                    }
                    EVT_TURN_SHUTTLE(nShuttle);
                }

                // A jog byte of 0xff is one step back; other values go through as read. A shuttle
                // report is not at JOG, so it also falls into the key decoding below and yields
                // NONE.
                if (nKeyDataOffset == JOG)		//Jog handling.
                {
                    //Return jog value.
                    int nJog = buf[nKeyDataOffset];
                    if (nJog == 0xff)
                        nJog = -1;
                    EVT_TURN_JOG(nJog);
                }
                else
                {
                    // Each key is one bit in bytes 4 to 9: the byte value picks the bit and the
                    // offset picks the bank. A byte with two bits set, or an unlisted offset,
                    // leaves NONE.
                    if (buf[nKeyDataOffset] == 0x01)		//Key handling.
                    {
                        if (nKeyDataOffset == 4)
                            KeyValue = KeyDefine.LAYOUT;
                        else if (nKeyDataOffset == 5)
                            KeyValue = KeyDefine.NUMBER_7;
                        else if (nKeyDataOffset == 6)
                            KeyValue = KeyDefine.CAM_MTX;
                        else if (nKeyDataOffset == 7)
                            KeyValue = KeyDefine.LEFT_BUTTON;
                        else if (nKeyDataOffset == 8)
                            KeyValue = KeyDefine.AF;
                        else if (nKeyDataOffset == 9)
                            KeyValue = KeyDefine.LOCAL_RECORDING;
                        else
                        {
                            //Not defined.
                        }
                    }
                    else if (buf[nKeyDataOffset] == 0x02)
                    {
                        if (nKeyDataOffset == 4)
                            KeyValue = KeyDefine.LIVE_PLAYBACK;
                        else if (nKeyDataOffset == 5)
                            KeyValue = KeyDefine.VM_MODE;
                        else if (nKeyDataOffset == 6)
                            KeyValue = KeyDefine.NUMBER_5;
                        else if (nKeyDataOffset == 7)
                            KeyValue = KeyDefine.ENTER;
                        else if (nKeyDataOffset == 8)
                            KeyValue = KeyDefine.TRACE_PATTERN;
                        else if (nKeyDataOffset == 9)
                            KeyValue = KeyDefine.PAUSE;
                        else
                        {
                            //Not defined.
                        }
                    }
                    else if (buf[nKeyDataOffset] == 0x04)
                    {
                        if (nKeyDataOffset == 4)
                            KeyValue = KeyDefine.FREEZE_ALARAM;
                        else if (nKeyDataOffset == 5)
                            KeyValue = KeyDefine.MOUSE_MODE;
                        else if (nKeyDataOffset == 6)
                            KeyValue = KeyDefine.NUMBER_0;
                        else if (nKeyDataOffset == 7)
                            KeyValue = KeyDefine.RIGHT_BUTTON;
                        else if (nKeyDataOffset == 8)
                            KeyValue = KeyDefine.GROUP_SCAN;
                        else if (nKeyDataOffset == 9)
                        {
                        }
                        else
                        {
                            //Not defined.
                        }
                    }
                    else if (buf[nKeyDataOffset] == 0x08)
                    {
                        if (nKeyDataOffset == 4)
                            KeyValue = KeyDefine.SHOW_CAMREA;
                        else if (nKeyDataOffset == 5)
                            KeyValue = KeyDefine.NUMBER_4;
                        else if (nKeyDataOffset == 6)
                            KeyValue = KeyDefine.SHIFT;
                        else if (nKeyDataOffset == 7)
                            KeyValue = KeyDefine.FOCUS_NEAR_FAR;
                        else if (nKeyDataOffset == 8)
                            KeyValue = KeyDefine.PRESET;
                        else if (nKeyDataOffset == 9)
                            KeyValue = KeyDefine.SHAPSHOT;
                        else
                        {
                            //Not defined.
                        }
                    }
                    else if (buf[nKeyDataOffset] == 0x10)
                    {
                        if (nKeyDataOffset == 4)
                            KeyValue = KeyDefine.NUMBER_1;
                        else if (nKeyDataOffset == 5)
                            KeyValue = KeyDefine.NUMBER_9;
                        else if (nKeyDataOffset == 6)
                            KeyValue = KeyDefine.UP_BUTTON;
                        else if (nKeyDataOffset == 7)
                            KeyValue = KeyDefine.MOUSE_LEFT_DOWN;
                        else if (nKeyDataOffset == 8)
                            KeyValue = KeyDefine.PTZ_MODE;
                        else if (nKeyDataOffset == 9)
                            KeyValue = KeyDefine.RESET_EVENT_STATUS;
                        else
                        {
                            //Not defined.
                        }
                    }
                    else if (buf[nKeyDataOffset] == 0x20)
                    {
                        if (nKeyDataOffset == 4)
                            KeyValue = KeyDefine.NUMBER_6;
                        else if (nKeyDataOffset == 5)
                            KeyValue = KeyDefine.CONSOLE_MODE;
                        else if (nKeyDataOffset == 6)
                            KeyValue = KeyDefine.DOWN_BUTTON;
                        else if (nKeyDataOffset == 7)
                            KeyValue = KeyDefine.ZOOM;
                        else if (nKeyDataOffset == 8)
                            KeyValue = KeyDefine.FORWARD;
                        else
                        {
                            //Not defined.
                        }
                    }
                    else if (buf[nKeyDataOffset] == 0x40)
                    {
                        if (nKeyDataOffset == 4)
                            KeyValue = KeyDefine.RECORDER_SSM;
                        else if (nKeyDataOffset == 5)
                            KeyValue = KeyDefine.NUMBER_3;
                        else if (nKeyDataOffset == 6)
                            KeyValue = KeyDefine.ESC;
                        else if (nKeyDataOffset == 7)
                            KeyValue = KeyDefine.MOUSE_RIGHT_DOWN;
                        else if (nKeyDataOffset == 8)
                            KeyValue = KeyDefine.STOP;
                        else
                        {
                            //Not defined.
                        }
                    }
                    else if (buf[nKeyDataOffset] == 0x80)
                    {
                        if (nKeyDataOffset == 4)
                            KeyValue = KeyDefine.NUMBER_2;
                        else if (nKeyDataOffset == 5)
                            KeyValue = KeyDefine.NUMBER_8;
                        else if (nKeyDataOffset == 6)
                            KeyValue = KeyDefine.FAVORITE;
                        else if (nKeyDataOffset == 7)
                            KeyValue = KeyDefine.IRIS_CLOSE_OPEN;
                        else if (nKeyDataOffset == 8)
                            KeyValue = KeyDefine.BACKWARD;
                        else
                        {
                            //Not defined.
                        }
                    }
                    // Recorded before running, so the release branch knows which key was let go.
                    m_PreKeyDeinfe = KeyValue;
                    ExcuteFunction(KeyValue);
                }
            }
            else {
                //each special case(Ex. zoom etc) handle.

                //When shuttle moved and back to centre.
                if (m_bShuttleMoved) {
                    // The ring is back at centre, so shuttle 0 is sent once.
                    m_bShuttleMoved = false;
                    EVT_TURN_SHUTTLE(0);
                }

                //When key release, Reset all special key to initializing of all value.
                if ((m_PreKeyDeinfe != KeyDefine.ZOOM) &&
                    (m_PreKeyDeinfe != KeyDefine.FOCUS_NEAR_FAR) &&
                    (m_PreKeyDeinfe != KeyDefine.IRIS_CLOSE_OPEN))
                {
                    // Releasing any key other than ZOOM, FOCUS_NEAR_FAR or IRIS_CLOSE_OPEN ends
                    // those modifiers. The exceptions are LEFT_BUTTON and RIGHT_BUTTON, whose
                    // release stops the running zoom, focus or iris instead. m_PreKeyDeinfe is not
                    // cleared here, so each further all-zero report repeats this step.
                    ResetSpecialKey(m_PreKeyDeinfe);
                    if (m_PreKeyDeinfe == KeyDefine.RIGHT_BUTTON || m_PreKeyDeinfe == KeyDefine.LEFT_BUTTON) {
                        if (m_bZoomPressed) {
                            SendCommand(CommonLib.CONTROLLER_COMMAND.CW_CMD_ZOOM_STOP);
                        }
                        else
                        {
                            if (m_bPressedFocusNearFar || m_bPressedIrisCloseOpen)
                            {
                                SendCommand(CommonLib.CONTROLLER_COMMAND.CW_CMD_STOP);
                            }
                        }
                    }
                }

                // Releases the right button first. A left button that is also held is released on
                // the next all-zero report.
                if (CurrentMode == CommonLib.CONTROLLER_MODE.CW_MODE_MOUSE) {
                    if (m_bMouseRightDown) {
                        EVT_MOUSE_BUTTON(CommonLib.CONTROLLER_COMMAND.CW_CMD_MOUSE_RIGHT_BTN, false);
                        m_bMouseRightDown = false;
                    }
                    else if (m_bMouseLeftDown)
                    {
                        EVT_MOUSE_BUTTON(CommonLib.CONTROLLER_COMMAND.CW_CMD_MOUSE_LEFT_BTN, false);
                        m_bMouseLeftDown = false;
                    }
                }
            }
        }

        /// <summary>
        /// Sends the shuttle position: negative for one direction, positive for the other, 0 when
        /// centred.
        /// </summary>
        private void EVT_TURN_SHUTTLE(int nShuttle) {
            if (m_deleEvent != null) {
                CommonLib.EventObj evtObj = new CommonLib.EventObj();
                evtObj.m_nCommand = CommonLib.EVENT_TYPE.CW_CONTROLLER_EVENT;
                CommonLib.Control.ControllerCtrl evtCtrl = new CommonLib.Control.ControllerCtrl();
                evtCtrl.m_nCommand = CommonLib.CONTROLLER_COMMAND.CW_CMD_SHUTTLE;
                evtCtrl.m_nShuttle = nShuttle;
                evtObj.m_lstData.Add(evtCtrl);
                m_deleEvent.Invoke(evtObj);
            }
        }

        /// <summary>
        /// Picks one tile direction. Vertical wins only when |Y| is strictly larger, so X=40, Y=40
        /// gives RIGHT and X=30, Y=-50 gives DOWN. With X and Y both 0 the subcommand keeps its
        /// default value.
        /// </summary>
        public void EVT_MOVE_TILE(int X, int Y) {
            CommonLib.CONTROLLER_SUBCOMMAND nSubCommand = default(CommonLib.CONTROLLER_SUBCOMMAND);
            if (Y > 0 && (System.Math.Abs(Y) > System.Math.Abs(X))) {
                nSubCommand = CommonLib.CONTROLLER_SUBCOMMAND.CW_CTRL_SUBCMD_TILE_UP;
            }
            else if (Y < 0 && (System.Math.Abs(Y) > System.Math.Abs(X))) {
                nSubCommand = CommonLib.CONTROLLER_SUBCOMMAND.CW_CTRL_SUBCMD_TILE_DOWN;
            }
            else if (X > 0) {
                nSubCommand = CommonLib.CONTROLLER_SUBCOMMAND.uPAL_CTRL_SUBCMD_TILE_RIGHT;
            }
            else if (X < 0) {
                nSubCommand = CommonLib.CONTROLLER_SUBCOMMAND.CW_CTRL_SUBCMD_TILE_LEFT;
            }

            if (m_deleEvent != null) {
                CommonLib.EventObj evtObj = new CommonLib.EventObj();
                evtObj.m_nCommand = CommonLib.EVENT_TYPE.CW_CONTROLLER_EVENT;
                CommonLib.Control.ControllerCtrl evtCtrl = new CommonLib.Control.ControllerCtrl();
                evtCtrl.m_nCommand = CommonLib.CONTROLLER_COMMAND.CW_CONTROLLER_TILE;
                evtCtrl.m_nSubCommand = nSubCommand;
                // Tile events always carry index -1.
                evtCtrl.m_nIndex = -1;
                evtObj.m_lstData.Add(evtCtrl);
                m_deleEvent.Invoke(evtObj);
            }
        }

        public void Reset_Joystick() {
            m_bJoystick_Moved = false;
        }

        /// <summary>
        /// Returns early when no delegate is set. Only the fields that suit the command are filled;
        /// the rest keep their defaults.
        /// </summary>
        private void HandlePTZ(CommonLib.CONTROLLER_COMMAND command, JoyStickPoistion PtzState)
        {
            if (m_deleEvent == null)
                return;

            int pan = 0, tilt = 0, zoom = 0;
            //SetValue
            CommonLib.EventObj evtObj = new CommonLib.EventObj();
            evtObj.m_nCommand = CommonLib.EVENT_TYPE.CW_CONTROLLER_EVENT;
            CommonLib.Control.ControllerCtrl evtCtrl = new CommonLib.Control.ControllerCtrl();
            evtCtrl.m_nCommand = command;
            pan = PtzState.X;
            if (command == CommonLib.CONTROLLER_COMMAND.CW_CMD_MOUSE_MOVE)
            {
                tilt = PtzState.Y;
            }
            else {
                // PTZ commands get Y negated; mouse moves keep the stick's sign.
                tilt = -PtzState.Y;
            }
            zoom = PtzState.Z;
            switch (command) {
                //pan, tilt
                case CommonLib.CONTROLLER_COMMAND.CW_CMD_PANTILT:
                case CommonLib.CONTROLLER_COMMAND.CW_CMD_PAN:
                case CommonLib.CONTROLLER_COMMAND.CW_CMD_STOP:
                    evtCtrl.m_nX = pan;
                    evtCtrl.m_nY = tilt;
                    break;
                //pan, tilt, zoom
                case CommonLib.CONTROLLER_COMMAND.CW_CMD_PANTILT_ZOOM:
                    evtCtrl.m_nX = pan;
                    evtCtrl.m_nY = tilt;
                    evtCtrl.m_nZ = zoom;
                    break;
                //zoom
                case CommonLib.CONTROLLER_COMMAND.CW_CMD_ZOOM:
                    evtCtrl.m_nZ = zoom;
                    break;
                //mouse
                case CommonLib.CONTROLLER_COMMAND.CW_CMD_MOUSE_MOVE:
                    // Mouse moves are scaled down by integer division: 50 → 10, 4 → 0, -7 → -1.
                    evtCtrl.m_nX = pan / 5;
                    evtCtrl.m_nY = tilt / 5;
                    
                    break;
            }
            evtObj.m_lstData.Add(evtCtrl);
            m_deleEvent.Invoke(evtObj);
        }

        /// <summary>
        /// Public, so the owner can report a connect or disconnect through the same delegate as the
        /// device events.
        /// </summary>
        public void Evt_DeviceConnectStatus(bool bConnect) {
            if (m_deleEvent != null) {
                CommonLib.EventObj evtObj = new CommonLib.EventObj();
                evtObj.m_nCommand = CommonLib.EVENT_TYPE.CW_CONTROLLER_EVENT;
                CommonLib.Control.ControllerCtrl evtCtrl = new CommonLib.Control.ControllerCtrl();
                evtCtrl.m_nCommand = CommonLib.CONTROLLER_COMMAND.CW_CTRL_CMD_CONNECT_STATUS;
                evtCtrl.m_bConnect = bConnect;
                evtObj.m_lstData.Add(evtCtrl);
                m_deleEvent.Invoke(evtObj);
            }
        }

        /// <summary>
        /// PTZ_MODE and MOUSE_MODE each toggle between their own mode and console, and from mouse
        /// mode PTZ_MODE goes straight to PTZ. VM_MODE and CONSOLE_MODE change the target mode
        /// instead and announce it.
        /// </summary>
        private void SetCurrentMode(KeyDefine KeyValue) {
            switch (KeyValue) {
                case KeyDefine.PTZ_MODE:
                    if (CurrentMode == CommonLib.CONTROLLER_MODE.CW_MODE_DIGITAL_PTZ)
                        CurrentMode = CommonLib.CONTROLLER_MODE.CW_MODE_CONSOLE;
                    else
                        CurrentMode = CommonLib.CONTROLLER_MODE.CW_MODE_DIGITAL_PTZ;
                    break;
                case KeyDefine.MOUSE_MODE:
                    if (CurrentMode == CommonLib.CONTROLLER_MODE.CW_MODE_MOUSE)
                        CurrentMode = CommonLib.CONTROLLER_MODE.CW_MODE_CONSOLE;
                    else
                        CurrentMode = CommonLib.CONTROLLER_MODE.CW_MODE_MOUSE;
                    break;
                case KeyDefine.VM_MODE:
                    CurrentTargetMode = CommonLib.CONTROLLER_TARGET_MODE.CW_CONTROLLER_VM_MODE;
                    EVT_CHANGE_TARGET_MODE(CommonLib.CONTROLLER_TARGET_MODE.CW_CONTROLLER_VM_MODE);
                    break;
                case KeyDefine.CONSOLE_MODE:
                    CurrentTargetMode = CommonLib.CONTROLLER_TARGET_MODE.CW_CONTROLLER_CONSOLE_MODE;
                    EVT_CHANGE_TARGET_MODE(CommonLib.CONTROLLER_TARGET_MODE.CW_CONTROLLER_CONSOLE_MODE);
                    break;
                case KeyDefine.NUMBER_4:
                    break;
                case KeyDefine.NUMBER_9:
                    break;
                default:
                    break;
            }
        }

        private void EVT_CHANGE_TARGET_MODE(CommonLib.CONTROLLER_TARGET_MODE nMode) {
            if (m_deleEvent != null) {
                CommonLib.EventObj evtObj = new CommonLib.EventObj();
                evtObj.m_nCommand = CommonLib.EVENT_TYPE.CW_CONTROLLER_EVENT;
                CommonLib.Control.ControllerCtrl evtCtrl = new CommonLib.Control.ControllerCtrl();
                evtCtrl.m_nCommand = CommonLib.CONTROLLER_COMMAND.CW_CMD_CHANGE_TARGET_MODE;
                evtCtrl.m_nTargetMode = nMode;
                evtObj.m_lstData.Add(evtCtrl);
                m_deleEvent.Invoke(evtObj);
            }
        }

        /// <summary>
        /// Applies one decoded key. Shift, the typed digits and the focus, iris and zoom modifiers
        /// persist between calls, and the indexed keys consume the digit list through GetNumber.
        /// RecvUSBMsg never decodes PLAY, SHUTTLE_WHEEL or JOG_WHEEL; they arrive only through
        /// direct calls.
        /// </summary>
        public void ExcuteFunction(KeyDefine nButtonIndex)
        {
            //Command setting
            switch (nButtonIndex)
            {
                // Toggles shift and returns, skipping the one-shot clear at the end.
                case KeyDefine.SHIFT:
                    if (m_bShiftKeyPressed)
                        m_bShiftKeyPressed = false;
                    else
                        m_bShiftKeyPressed = true;
                    return;
                // With shift, selects VM target mode. Without shift, calls the typed VM: digits 1,
                // 2 then VM_MODE send VMCALL 12. With no digits typed, nothing is sent.
                case KeyDefine.VM_MODE:
                    if (m_bShiftKeyPressed)
                    {
                        SetCurrentMode(nButtonIndex);
                    }
                    else
                    {
                        int nVM = GetNumber();
                        if (nVM != NUM_NOT_FOUND)
                        {
                            SendCommand(CommonLib.CONTROLLER_COMMAND.CW_CMD_VMCALL, nVM);
                        }
                    }
                    break;
                case KeyDefine.CONSOLE_MODE:
                    if (m_bShiftKeyPressed)
                    {
                        SetCurrentMode(nButtonIndex);
                    }
                    else {
                        int nConsole = GetNumber();
                        if (nConsole != NUM_NOT_FOUND)
                        {
                            SendCommand(CommonLib.CONTROLLER_COMMAND.CW_CMD_CONCALL, nConsole);
                        }
                    }
                    break;
                // PTZ_MODE toggles only without shift; MOUSE_MODE toggles only with it.
                case KeyDefine.PTZ_MODE:
                    if (m_bShiftKeyPressed == false)
                        SetCurrentMode(nButtonIndex);
                    break;
                case KeyDefine.MOUSE_MODE:
                    if (m_bShiftKeyPressed)
                        SetCurrentMode(nButtonIndex);
                    break;
                case KeyDefine.NUMBER_1:
                case KeyDefine.NUMBER_6:
                case KeyDefine.NUMBER_2:
                case KeyDefine.NUMBER_7:
                case KeyDefine.NUMBER_4:
                case KeyDefine.NUMBER_9:
                case KeyDefine.NUMBER_3:
                case KeyDefine.NUMBER_8:
                case KeyDefine.NUMBER_5:
                case KeyDefine.NUMBER_0:
                    // Passes the enum value, and SetNumber maps it back to the digit; for example,
                    // NUMBER_6 (5) → 6.
                    SetNumber((int)nButtonIndex);
                    break;
                // Acts only in console mode. A typed number calls that camera; otherwise Enter
                // sends auto focus.
                case KeyDefine.ENTER:
                    if (CurrentMode == CommonLib.CONTROLLER_MODE.CW_MODE_CONSOLE)
                    {
                        int nCam = GetNumber();
                        if (nCam != NUM_NOT_FOUND)
                        {
                            SendCommand(CommonLib.CONTROLLER_COMMAND.CW_CMD_CAMCALL, nCam);
                        }
                        else
                        {

                            SendCommand(CommonLib.CONTROLLER_COMMAND.CW_CMD_AUTO_FOCUS);
                        }
                    }
                    break;
                case KeyDefine.ESC:
                    // Discards the typed digits, so the next indexed key finds no number.
                    lock (numlocker)
                    {
                        if (m_lstNumList.Count != 0)
                            m_lstNumList.Clear();
                    }
                    break;
                // Toggles focus. Turning it on clears iris and zoom; turning it off leaves them as
                // they are.
                case KeyDefine.FOCUS_NEAR_FAR:
                    m_bPressedFocusNearFar = !m_bPressedFocusNearFar;
                    if (m_bPressedFocusNearFar)
                    {
                        m_bPressedIrisCloseOpen = false;
                        m_bZoomPressed = false;
                    }
                    break;
                case KeyDefine.IRIS_CLOSE_OPEN:
                    m_bPressedIrisCloseOpen = !m_bPressedIrisCloseOpen;
                    if (m_bPressedIrisCloseOpen)
                    {
                        m_bPressedFocusNearFar = false;
                        m_bZoomPressed = false;
                    }
                    break;
                // Sends the left action of whichever modifier is active. With none active, nothing
                // is sent.
                case KeyDefine.LEFT_BUTTON:
                    if (m_bPressedFocusNearFar)
                    {
                        SendCommand(CommonLib.CONTROLLER_COMMAND.CW_CMD_FOCUS_FAR);
                    }
                    else if (m_bPressedIrisCloseOpen)
                    {
                        SendCommand(CommonLib.CONTROLLER_COMMAND.CW_CMD_IRIS_OPEN);
                    }
                    else if (m_bZoomPressed)
                    {
                        SendCommand(CommonLib.CONTROLLER_COMMAND.CW_CMD_ZOOM_OUT);
                    }
                    break;
                case KeyDefine.RIGHT_BUTTON:
                    if (m_bPressedFocusNearFar)
                    {
                        SendCommand(CommonLib.CONTROLLER_COMMAND.CW_CMD_FOCUS_NEAR);
                    }
                    else if (m_bPressedIrisCloseOpen)
                    {
                        SendCommand(CommonLib.CONTROLLER_COMMAND.CW_CMD_IRIS_CLOSE);
                    }
                    else if (m_bZoomPressed)
                    {
                        SendCommand(CommonLib.CONTROLLER_COMMAND.CW_CMD_ZOOM_IN);
                    }
                    break;
                case KeyDefine.RESET_EVENT_STATUS:
                    SendCommand(CommonLib.CONTROLLER_COMMAND.CW_CTRL_CMD_EVENT_RESET);
                    break;
                // Moves to the typed preset, then ends the zoom and focus modifiers even when no
                // number was typed. Iris stays as it was.
                case KeyDefine.PRESET:
                    int nPreset = GetNumber();
                    if (nPreset != NUM_NOT_FOUND)
                    {
                        SendCommand(CommonLib.CONTROLLER_COMMAND.CW_CMD_PRESET_MOVE, nPreset);
                    }
                    m_bZoomPressed = false;
                    m_bPressedFocusNearFar = false;
                    break;
                case KeyDefine.GROUP_SCAN:
                    int nGroup = GetNumber();
                    if (nGroup != NUM_NOT_FOUND)
                    {
                        SendCommand(CommonLib.CONTROLLER_COMMAND.CW_CMD_GROUP_PATTERN, nGroup);
                    }
                    break;
                case KeyDefine.TRACE_PATTERN:
                    int nTrace = GetNumber();
                    if (nTrace != NUM_NOT_FOUND)
                    {
                        SendCommand(CommonLib.CONTROLLER_COMMAND.CW_CMD_TRACE_PATTERN, nTrace);
                    }
                    break;
                case KeyDefine.LOCAL_RECORDING:
                    SendCommand(CommonLib.CONTROLLER_COMMAND.CW_CMD_RECORDING);
                    break;
                // Typed 4 sends layout 3. Typed 0 gives -1, which SendCommand treats as no index.
                case KeyDefine.LAYOUT:
                    int nLayout = GetNumber();
                    if (nLayout != NUM_NOT_FOUND)
                    {
                        nLayout--;//Because numeric 1 is layout 0, 2 is layout 1, ....
                        SendCommand(CommonLib.CONTROLLER_COMMAND.CW_CMD_L1, nLayout);
                    }
                    break;
                case KeyDefine.PLAY:
                    if (CurrentTargetMode == CommonLib.CONTROLLER_TARGET_MODE.CW_CONTROLLER_CONSOLE_MODE)
                    {
                        SendCommand(CommonLib.CONTROLLER_COMMAND.CW_CMD_PLAYBACK_FORWARD);
                    }
                    break;
                case KeyDefine.PAUSE:
                    if (CurrentTargetMode == CommonLib.CONTROLLER_TARGET_MODE.CW_CONTROLLER_CONSOLE_MODE)
                    {
                        SendCommand(CommonLib.CONTROLLER_COMMAND.CW_CMD_PLAYBACK_FORWARD);
                    }
                    break;
                case KeyDefine.STOP:
                    if (CurrentTargetMode == CommonLib.CONTROLLER_TARGET_MODE.CW_CONTROLLER_CONSOLE_MODE)
                    {
                        SendCommand(CommonLib.CONTROLLER_COMMAND.CW_CMD_PLAYBACK_STOP);
                    }
                    break;
                case KeyDefine.SHUTTLE_WHEEL:
                    if (CurrentTargetMode == CommonLib.CONTROLLER_TARGET_MODE.CW_CONTROLLER_CONSOLE_MODE)
                    {
                    }
                    break;
                case KeyDefine.JOG_WHEEL:
                    if (CurrentTargetMode == CommonLib.CONTROLLER_TARGET_MODE.CW_CONTROLLER_CONSOLE_MODE)
                    {
                        SendCommand(CommonLib.CONTROLLER_COMMAND.CW_CMD_JOG);
                    }
                    break;
                case KeyDefine.LIVE_PLAYBACK:
                    if (CurrentTargetMode == CommonLib.CONTROLLER_TARGET_MODE.CW_CONTROLLER_CONSOLE_MODE)
                    {
                        SendCommand(CommonLib.CONTROLLER_COMMAND.CW_CMD_LIVE_PLAYBACK);
                    }
                    break;
                case KeyDefine.MOUSE_LEFT_DOWN:
                    if (CurrentMode == CommonLib.CONTROLLER_MODE.CW_MODE_MOUSE)
                    {
                        m_bMouseLeftDown = true;
                        EVT_MOUSE_BUTTON(CommonLib.CONTROLLER_COMMAND.CW_CMD_MOUSE_LEFT_BTN, true);
                    }
                    break;
                case KeyDefine.MOUSE_RIGHT_DOWN:
                    if (CurrentMode == CommonLib.CONTROLLER_MODE.CW_MODE_MOUSE)
                    {
                        m_bMouseRightDown = true;
                        EVT_MOUSE_BUTTON(CommonLib.CONTROLLER_COMMAND.CW_CMD_MOUSE_RIGHT_BTN, true);
                    }
                    break;
                case KeyDefine.CAM_MTX:
                    int nMTX = GetNumber();
                    if (nMTX != NUM_NOT_FOUND)
                    {
                        SendCommand(CommonLib.CONTROLLER_COMMAND.CW_CMD_MTXCAMCALL, nMTX);
                    }
                    break;
                case KeyDefine.FORWARD:
                    break;
                case KeyDefine.BACKWARD:
                    break;
                case KeyDefine.FAVORITE:
                    break;
                // Returns before the shift clear, so a pending shift survives ZOOM.
                case KeyDefine.ZOOM:
                    m_bZoomPressed = true;
                    m_bPressedFocusNearFar = false;
                    m_bPressedIrisCloseOpen = false;
                    return;
                case KeyDefine.SHAPSHOT:
                    EVT_SCREEN_CAPTURE();
                    break;
                default:
                    break;
            }
            //shift function will be called once.
            if (m_bShiftKeyPressed)
            {
                // Any key but SHIFT uses up a pending shift, including NONE from a stick-only
                // report.
                if (nButtonIndex != KeyDefine.SHIFT)
                {
                    m_bShiftKeyPressed = false;
                }
            }
        }

        /// <summary>
        /// Clears zoom, focus and iris for any key except LEFT_BUTTON and RIGHT_BUTTON. Shift is
        /// tested but not cleared here.
        /// </summary>
        private void ResetSpecialKey(KeyDefine Key) {
            if (m_bZoomPressed || m_bShiftKeyPressed || m_bPressedFocusNearFar || m_bPressedIrisCloseOpen) {
                if (Key != KeyDefine.RIGHT_BUTTON && Key != KeyDefine.LEFT_BUTTON)
                {
                    m_bZoomPressed = false;
                    m_bPressedFocusNearFar = false;
                    m_bPressedIrisCloseOpen = false;
                }
            }
        }

        private void EVT_SCREEN_CAPTURE() {
            if (m_deleEvent != null) {
                CommonLib.EventObj evtObj = new CommonLib.EventObj();
                evtObj.m_nCommand = CommonLib.EVENT_TYPE.CW_CONTROLLER_EVENT;
                CommonLib.Control.ControllerCtrl evtCtrl = new CommonLib.Control.ControllerCtrl();
                evtCtrl.m_nCommand = CommonLib.CONTROLLER_COMMAND.CW_CMD_CAPTURE;
                evtObj.m_lstData.Add(evtCtrl);
                m_deleEvent.Invoke(evtObj);
            }
        }

        /// <summary>
        /// bDown picks the down subcommand, otherwise the up one.
        /// </summary>
        private void EVT_MOUSE_BUTTON(CommonLib.CONTROLLER_COMMAND command, bool bDown) {
            if (m_deleEvent != null) {
                CommonLib.EventObj evtObj = new CommonLib.EventObj();
                evtObj.m_nCommand = CommonLib.EVENT_TYPE.CW_CONTROLLER_EVENT;
                CommonLib.Control.ControllerCtrl evtCtrl = new CommonLib.Control.ControllerCtrl();
                evtCtrl.m_nCommand = command;
                if (bDown)
                    evtCtrl.m_nSubCommand = CommonLib.CONTROLLER_SUBCOMMAND.CW_CTRL_SUBCMD_MOUSE_DOWN;
                else
                    evtCtrl.m_nSubCommand = CommonLib.CONTROLLER_SUBCOMMAND.CW_CTRL_SUBCMD_MOUSE_UP;
                evtObj.m_lstData.Add(evtCtrl);
                m_deleEvent.Invoke(evtObj);
            }
        }

        /// <summary>
        /// Appends one digit under numlocker. A code that is not a number key appends 0.
        /// </summary>
        private void SetNumber(int nButtonIdx)
        {
            lock (numlocker)
            {
                int tmp = 0;
                switch ((KeyDefine)nButtonIdx)
                {
                    case KeyDefine.NUMBER_0:
                        tmp = 0;
                        break;
                    case KeyDefine.NUMBER_1:
                        tmp = 1;
                        break;
                    case KeyDefine.NUMBER_2:
                        tmp = 2;
                        break;
                    case KeyDefine.NUMBER_3:
                        tmp = 3;
                        break;
                    case KeyDefine.NUMBER_4:
                        tmp = 4;
                        break;
                    case KeyDefine.NUMBER_5:
                        tmp = 5;
                        break;
                    case KeyDefine.NUMBER_6:
                        tmp = 6;
                        break;
                    case KeyDefine.NUMBER_7:
                        tmp = 7;
                        break;
                    case KeyDefine.NUMBER_8:
                        tmp = 8;
                        break;
                    case KeyDefine.NUMBER_9:
                        tmp = 9;
                        break;
                    default:
                        break;
                }
                m_lstNumList.Add(tmp);
            }
        }

        /// <summary>
        /// Joins the typed digits in order and clears them. Digits 0, 1, 2 give 12, so leading
        /// zeros are dropped. An empty list, or a value past Int32.MaxValue, gives NUM_NOT_FOUND.
        /// </summary>
        private int GetNumber()
        {
            lock (numlocker)
            {
                if (m_lstNumList.Count != 0)
                {
                    System.Text.StringBuilder sb = new StringBuilder();
                    sb.Clear();

                    foreach (int j in m_lstNumList)
                    {
                        // Append writes each digit's decimal text, so digits 1, 0 build "10".
                        sb.Append(j);
                    }
                    string tmpStr = sb.ToString();

                    int nNum;
                    if (!int.TryParse(tmpStr, out nNum))
                        nNum = NUM_NOT_FOUND;

                    m_lstNumList.Clear();

                    return nNum;
                }
                else
                {
                    return NUM_NOT_FOUND;
                }
            }
        }

        /// <summary>
        /// -1 means no index: m_nIndex is then not set, so an index of -1 can't be sent through
        /// this method.
        /// </summary>
        private void SendCommand(CommonLib.CONTROLLER_COMMAND command, int nIndex = -1)
        {            
            if (m_deleEvent == null) return;

            CommonLib.EventObj evtObj = new CommonLib.EventObj();
            evtObj.m_nCommand = CommonLib.EVENT_TYPE.CW_CONTROLLER_EVENT;
            CommonLib.Control.ControllerCtrl evtCtrl = new CommonLib.Control.ControllerCtrl();
            evtCtrl.m_nCommand = command;
            // Indexed commands such as CAMCALL and PRESET_MOVE carry the typed number here.
            if (nIndex != -1)
            {
                evtCtrl.m_nIndex = nIndex;
            }
            evtObj.m_lstData.Add(evtCtrl);
            m_deleEvent.Invoke(evtObj);
        }
        #endregion Handle Device Message

        /// <summary>
        /// Takes effect on the polling thread's next pass in PTZ mode.
        /// </summary>
        public void Set_3Axis(bool b3Axis) {
            m_b3AXIS = b3Axis;
        }

        /// <summary>
        /// Reflects ConnectDevice's success and Dispose. Unlike IsConnected, it does not rescan the
        /// devices.
        /// </summary>
        public bool bConnected {
            get
            {
                return m_bDeviceConnected;
            }
        }
    }
}
