/*
 * Turns input from a joystick, a keypad and a jog dial into controller commands that are sent
 * through one delegate. The constructor and ReconnectDevice look for devices, open the first of
 * each type and wire their callbacks. Joystick movement is only stored, and a Windows Forms timer
 * polls the stored position to send PTZ, tile or mouse-move events according to the current mode.
 * Button, jog and shuttle callbacks are mapped straight to ControllerCtrl records wrapped in an
 * EventObj. Keypad digits collect in a shared buffer that command keys read and reset, and the
 * mode keys change how both the timer and the buttons behave.
 */
using System;

using AxisJoystickModuleLib;

using CommonLib;
using CommonLib.Control;

using LogLib;

namespace DllControlDeviceMan
{
    partial class T8310
    {
        #region Constants
        private const int DEVICE_INTERVER = 5000;
        /// <summary>
        /// Timer interval in milliseconds while the stick is deflected in layout mode, so tile
        /// moves repeat about three times a second while the stick is held.
        /// </summary>
        private const int SCREEN_MOVING_INTERVER = 300;
        /// <summary>
        /// Fast timer interval in milliseconds, used while the stick is deflected in control mode
        /// or mouse mode.
        /// </summary>
        private const int PTZ_MOVING_INTERVER = 10;
        /// <summary>
        /// Idle interval in milliseconds. The timer starts at this value and returns to it once the
        /// stick is back inside the dead zone.
        /// </summary>
        private const int PTZ_STOP_INTERVER = 50;

        private const int JOYSTICKRANGE = 100;
        /// <summary>
        /// Dead-zone limit for the scaled X and Y values, which are raw input divided by 10. A
        /// value must exceed the limit, so raw readings from -109 to 109 count as centred.
        /// </summary>
        private const int STOPMOVERANGE = 10;
        /// <summary>
        /// Dead-zone limit for the scaled Z value in control mode. Scaled Z must exceed 50 before a
        /// zoom is sent or the stick counts as moved.
        /// </summary>
        private const int STOPZOOMRANGE = 50;
        #endregion

        #region Public Variables
        /// <summary>
        /// The single receiver for every event this class produces. Each EVT method builds a new
        /// EventObj and sends nothing when this is null, and the int it returns is ignored.
        /// </summary>
        public DelegateEvent m_deleEvent = null;
        #endregion

        #region Private Variables

        /// <summary>
        /// These handler objects are static, so all instances share one handler per device type.
        /// They are created on first use through m_hJogDial, m_hKeyPad and m_hJoystick.
        /// </summary>
        static AxisJogDialHandlerClass JogDial = null;
        static AxisKeyPadHandlerClass KeyPad = null;
        static AxisJoystickHandlerClass Joystick = null;

        /// <summary>
        /// The first device of each type. These are set only when all three types are found, and
        /// Dispose_Device clears them.
        /// </summary>
        AxisJoystick m_Joystick = null;
        AxisKeyPad m_Keypad = null;
        AxisJogDial m_Jogdial = null;

        /// <summary>
        /// Current mode. It decides how the timer reads the stick and how joystick and keypad
        /// buttons are mapped, and only keypad keys 17 to 19 change it.
        /// </summary>
        CONTROLLER_MODE m_nMode = CONTROLLER_MODE.MODE_LAYOUT;
        /// <summary>
        /// Keypad key 20 toggles this between MEDIA and PICTURE.
        /// </summary>
        CONTROLLER_TARGET_MODE CurrentTargetMode = CONTROLLER_TARGET_MODE.MEDIA;

        /// <summary>
        /// Set once a tick has sent movement, so the first tick back in the dead zone sends a
        /// single stop (control mode) or restores the idle interval exactly once.
        /// </summary>
        bool m_bJoystick_Moved = false;

        /// <summary>
        /// Gates all timer work. It is set after a successful open and cleared on device removal or
        /// on a failed reconnect.
        /// </summary>
        bool m_bDeviceConnected = false;

        /// <summary>
        /// Set through Set_3Axis. In control mode it chooses one combined three-axis event over
        /// separate pan/tilt and zoom events.
        /// </summary>
        bool m_b3AXIS = false;
        /// <summary>
        /// Keypad digit buffer. It starts as "0" and digits are appended, so pressing 1 then 2
        /// gives "012", which parses to 12. Command keys read it and reset it to "0".
        /// </summary>
        string m_strNum = "0";
        
        /// <summary>
        /// Polling timer. The tick handler changes its Interval while it runs to speed polling up
        /// or slow it down.
        /// </summary>
        System.Windows.Forms.Timer m_tmrSetJoystickMove = null;

        /// <summary>
        /// Latest stick position, already scaled by the move handler. The timer reads it and
        /// Reset_Joystick zeroes it.
        /// </summary>
        JoystickPoint m_jPoint;
        /// <summary>
        /// Tick count taken when the last jog event was dispatched. Jog events that arrive within
        /// 200 ms of it are dropped.
        /// </summary>
        long m_nPreviousJogTime = 0;
        #endregion

        #region Constructor & Destructor

        public T8310() 
        {
            // Starts with the stick centred, so the first tick sees no movement.
            m_jPoint.X = 0;
            m_jPoint.Y = 0;
            m_jPoint.Z = 0;

            System.ComponentModel.Container components = new System.ComponentModel.Container();
            this.m_tmrSetJoystickMove = new System.Windows.Forms.Timer(components);
            this.m_tmrSetJoystickMove.Interval = PTZ_STOP_INTERVER;
            this.m_tmrSetJoystickMove.Tick += new System.EventHandler(this.tmrGetJoyStatus_Tick);
            // The timer starts before device detection, so it ticks even when no device is found.
            // Each tick does nothing until m_bDeviceConnected becomes true.
            this.m_tmrSetJoystickMove.Start();

            int jCnt = m_hJoystick.EnumerateJoysticks();
            int kCnt = m_hKeyPad.EnumerateKeyPads();
            int jdCnt = m_hJogDial.EnumerateJogDials();

            // All three device types must report at least one device. If any count is zero,
            // nothing is opened, the instance stays disconnected and no status event is sent.
            if (jCnt > 0 && kCnt > 0 && jdCnt > 0)
            {
                // Only index 0 of each type is used, and any further devices are ignored.
                this.m_Joystick = m_hJoystick.GetJoystick(0);
                this.m_Jogdial = m_hJogDial.GetJogDial(0);
                this.m_Keypad = m_hKeyPad.GetKeyPad(0);

                m_Joystick.Activate();
                m_Jogdial.Activate();
                m_Keypad.Activate();

                InitJoystickEvent(true);
                InitKeyPadEvent(true);
                InitJogDialEvent(true);

                // The connected flag is set last, after the devices are activated and the event
                // wiring calls have run.
                m_bDeviceConnected = true;
                
            }
        }
        
        /// <summary>
        /// The finalizer routes to Dispose, so cleanup also runs when the owner never calls it. On
        /// a second run the timer and device blocks are skipped, because their fields are nulled.
        /// </summary>
        ~T8310() 
        {
            Dispose();
        }

        /// <summary>
        /// Stops and releases the timer first so no further polling events are sent. The event
        /// wiring calls with false then run before Dispose_Device closes the devices.
        /// </summary>
        public void Dispose() 
        {
            if (m_tmrSetJoystickMove != null)
            {
                m_tmrSetJoystickMove.Stop();
                m_tmrSetJoystickMove.Dispose();
                m_tmrSetJoystickMove = null;
            }

            InitJoystickEvent(false);
            InitKeyPadEvent(false);
            InitJogDialEvent(false);
            Dispose_Device();
           
        }

        /// <summary>
        /// Deactivates, then closes, each open device and nulls its field. Calling this again, or
        /// with no devices open, does nothing.
        /// </summary>
        void Dispose_Device()
        {
            if (m_Joystick != null)
            {
                m_Joystick.DeActivate();
                m_Joystick.Close();
                m_Joystick = null;
            }

            if (m_Jogdial != null)
            {
                m_Jogdial.DeActivate();
                m_Jogdial.Close();
                m_Jogdial = null;
            }

            if (m_Keypad != null)
            {
                m_Keypad.DeActivate();
                m_Keypad.Close();
                m_Keypad = null;
            }

        }
      
        /// <summary>
        /// Stores the position scaled down by 10 with truncation toward zero, so raw 57 becomes 5
        /// and raw -57 becomes -5. No event is sent here; the timer picks the value up on its next
        /// tick.
        /// </summary>
        void m_Joystick_JoystickMove(int joystickId, int xValue, int yValue, int zValue)
        {
            int nx = (int)(xValue / 10.0f);
            int ny = (int)(yValue / 10.0f);
            int nz = (int)(zValue / 10.0f);

            m_jPoint.X = nx;
            m_jPoint.Y = ny;
            m_jPoint.Z = nz;
        }

        /// <summary>
        /// Both joystick button edges go to EVT_JOYSTICK_BUTTON, with a flag saying whether the
        /// button is down.
        /// </summary>
        void m_Joystick_ButtonDown(int joystickId, int buttonIndex)
        {
            EVT_JOYSTICK_BUTTON(true, buttonIndex);
        }

        void m_Joystick_ButtonUp(int joystickId, int buttonIndex)
        {
            EVT_JOYSTICK_BUTTON(false, buttonIndex);
        }

        void m_Joystick_StatusChange(int joystickId, int oldStatus, int newStatus)
        {
            if (newStatus == 6) // remove
            {
                // Clearing the flag stops the timer from acting, and Reset_Joystick sends a sync
                // and a stop at zero so any running PTZ move is halted.
                m_bDeviceConnected = false;
                Reset_Joystick();
            }
        }
       
        /// <summary>
        /// Keypad edges go to EVT_KEYPAD_BUTTON, where only the down edge has any effect.
        /// </summary>
        void m_Keypad_ButtonDown(int keyPadId, int buttonIndex)
        {
            EVT_KEYPAD_BUTTON(true, buttonIndex);
        }

        void m_Keypad_ButtonUp(int keyPadId, int buttonIndex)
        {
            EVT_KEYPAD_BUTTON(false, buttonIndex);
        }

        /// <summary>
        /// Shuttle positions are passed straight through, without the throttle and separate thread
        /// used for jog movement.
        /// </summary>
        void m_Jogdial_ShuttleMove(int jogDialId, int DialState)
        {
            EVT_TURN_SHUTTLE(DialState);
        }

        /// <summary>
        /// Throttles jog input. An event arriving 0 to 200 ms after the last dispatched one is
        /// dropped, and the timestamp advances only when an event is dispatched, so steady spinning
        /// gives about one event every 200 ms. A negative interval is not treated as too soon.
        /// </summary>
        void m_Jogdial_JogMove(int jogDialId, int joggState)
        {
            long nCurTime = Win32API.GetTickCount();
            long nInterval = nCurTime - m_nPreviousJogTime;
            if (nInterval >= 0 && nInterval <= 200)
                return;

            // Each accepted jog event is delivered on a new thread, so for jog events m_deleEvent
            // is called off the caller's thread. The state is passed as an object and turned back
            // into an int in EVT_TURN_JOG.
            System.Threading.Thread nTestThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(EVT_TURN_JOG));

            nTestThread.Start(joggState);

            m_nPreviousJogTime = nCurTime;
        }
            
        /// <summary>
        /// Only the press is handled; the release handler below has an empty body.
        /// </summary>
        void m_Jogdial_ButtonDown(int jogDialId, int buttonIndex)
        {
            EVT_JOGDIAL_BUTTON(true, buttonIndex);
        }

        void m_Jogdial_ButtonUp(int jogDialId, int buttonIndex)
        {
        }
        
        /// <summary>
        /// Closes everything, waits one second on the calling thread, then repeats the
        /// constructor's detection. Unlike the constructor, it reports the result through
        /// Evt_DeviceConnectStatus on both success and failure.
        /// </summary>
        public void ReconnectDevice() 
        {
            InitJoystickEvent(false);
            InitKeyPadEvent(false);
            InitJogDialEvent(false);

            Dispose_Device();

            System.Threading.Thread.Sleep(1000);


            int jCnt = m_hJoystick.EnumerateJoysticks();
            int kCnt = m_hKeyPad.EnumerateKeyPads();
            int jdCnt = m_hJogDial.EnumerateJogDials();

            if (jCnt > 0 && kCnt > 0 && jdCnt > 0)
            {
                this.m_Joystick = m_hJoystick.GetJoystick(0);
                this.m_Jogdial = m_hJogDial.GetJogDial(0);
                this.m_Keypad = m_hKeyPad.GetKeyPad(0);

                m_Joystick.Activate();
                m_Jogdial.Activate();
                m_Keypad.Activate();

                InitJoystickEvent(true);
                InitKeyPadEvent(true);
                InitJogDialEvent(true);

                m_bDeviceConnected = true;
            }
            else
            {
                LogManager.OutputDebugString(LogType.LOG_SERIAL, this, "[EXCEPTION] Reconnect Failed: joystick(" + m_Joystick + ") jogdial(" + m_Jogdial + ") keypad(" + m_Keypad + ")", SUB_LOG_TYPE.ERR);
                // With the flag cleared, the timer sends no stick events until a later reconnect
                // succeeds.
                m_bDeviceConnected = false;
            }

            // The status is always reported; on failure it is false.
            Evt_DeviceConnectStatus(m_bDeviceConnected);
        }

        /// <summary>
        /// Runs on each timer tick, and Windows Forms timers raise Tick on the thread that runs the
        /// message loop. It reads the stored position and, for the current mode, sends movement
        /// events, shortens the interval while the stick is deflected and restores
        /// PTZ_STOP_INTERVER once the stick returns.
        /// </summary>
        private void tmrGetJoyStatus_Tick(object sender, EventArgs e)
        {
            if (m_bDeviceConnected)
            {
                // The position is copied into a local so every check in this tick uses the same
                // values.
                JoystickPoint xyz;
                xyz.X = m_jPoint.X;
                xyz.Y = m_jPoint.Y;
                xyz.Z = m_jPoint.Z;

                if (m_nMode == CONTROLLER_MODE.MODE_CONTROL)
                {
                    // In control mode, movement means X or Y beyond 10, or Z beyond 50. A sync
                    // carrying X and Y is sent on every such tick, before the axis or zoom event.
                    if (Math.Abs(xyz.X) > STOPMOVERANGE || Math.Abs(xyz.Y) > STOPMOVERANGE || Math.Abs(xyz.Z) > STOPZOOMRANGE)
                    {
                        EVT_PTZ_SYNC(xyz.X, xyz.Y);

                        // While the stick is moving, the timer polls every 10 ms so PTZ commands
                        // follow the stick closely.
                        m_tmrSetJoystickMove.Interval = PTZ_MOVING_INTERVER;

                        if (m_b3AXIS)
                        {
                            if (Math.Abs(xyz.X) <= STOPMOVERANGE && Math.Abs(xyz.Y) <= STOPMOVERANGE && Math.Abs(xyz.Z) <= STOPZOOMRANGE) return;

                            EVT_PTZ_3AXIS(xyz.X, xyz.Y, xyz.Z);
                        }                      
                        else // 2, 1 axis
                        {
                            // With 3-axis off, zoom takes priority. Pan/tilt is sent only while Z
                            // stays inside its dead zone, so (20, 0, 60) sends only a zoom of 60
                            // and (20, 0, 0) sends only pan/tilt.
                            if ((Math.Abs(xyz.X) > STOPMOVERANGE || Math.Abs(xyz.Y) > STOPMOVERANGE) && Math.Abs(xyz.Z) <= STOPZOOMRANGE)
                                EVT_PTZ_AXIS(xyz.X, xyz.Y);

                            if (Math.Abs(xyz.Z) > STOPZOOMRANGE)
                                EVT_PTZ_ZOOM(xyz.Z);
                        }

                        m_bJoystick_Moved = true;
                    }
                    else
                    {
                        // The first centred tick after movement sends one stop and returns to the
                        // slower interval. Later centred ticks send nothing.
                        if (m_bJoystick_Moved)
                        {
                            EVT_PTZ_STOP(0, 0);
                            m_bJoystick_Moved = false;
                            m_tmrSetJoystickMove.Interval = PTZ_STOP_INTERVER;
                        }
                    }
                }
                else if (m_nMode == CONTROLLER_MODE.MODE_LAYOUT)
                {
                    // Layout mode ignores Z. A deflection beyond 10 on X or Y moves the tile
                    // selection every 300 ms while the stick is held.
                    if (Math.Abs(xyz.X) > STOPMOVERANGE || Math.Abs(xyz.Y) > STOPMOVERANGE)
                    {
                        m_tmrSetJoystickMove.Interval = SCREEN_MOVING_INTERVER;
                        if (Math.Abs(xyz.X) > STOPMOVERANGE || Math.Abs(xyz.Y) > STOPMOVERANGE)
                            EVT_MOVE_TILE(xyz.X, xyz.Y);

                        m_bJoystick_Moved = true;
                    }
                    else
                    {
                        // Returning to the dead zone only restores the idle interval; layout mode
                        // sends no stop event.
                        if (m_bJoystick_Moved)
                        {
                            m_tmrSetJoystickMove.Interval = PTZ_STOP_INTERVER;
                            m_bJoystick_Moved = false;
                        }
                    }
                }
                else if (m_nMode == CONTROLLER_MODE.MODE_MOUSE)
                {
                    // Mouse mode uses a much smaller dead zone of 2 on each axis, Z included, and
                    // sends pointer moves every 10 ms.
                    if (Math.Abs(xyz.X) > 2 || Math.Abs(xyz.Y) > 2 || Math.Abs(xyz.Z) > 2)
                    {
                        m_tmrSetJoystickMove.Interval = PTZ_MOVING_INTERVER;
                        EVT_MOUSE_MOVE(xyz.X, xyz.Y);
                        m_bJoystick_Moved = true;
                    }
                    else
                    {
                        if (m_bJoystick_Moved)
                        {
                            m_tmrSetJoystickMove.Interval = PTZ_STOP_INTERVER;
                            m_bJoystick_Moved = false;
                        }
                    }
                }
            }
        }
        #endregion

        #region Joystick Events

        /// <summary>
        /// Each EVT method wraps one ControllerCtrl in a new EventObj tagged EVENT_JOYSTICK and
        /// passes it to m_deleEvent. The PTZ events send Y negated, so a positive stick Y arrives
        /// as a negative value.
        /// </summary>
        private void EVT_PTZ_SYNC(int X, int Y)
        {
            if (m_deleEvent != null)
            {
                EventObj ptzEvt = new EventObj();
                ptzEvt.m_nCommand = EVENT_TYPE.EVENT_JOYSTICK;

                ControllerCtrl controlData = new ControllerCtrl();
                controlData.m_nCommand = CONTROLLER_COMMAND.EVT_PTZ_SYNC;
                controlData.m_nX = X;
                controlData.m_nY = -Y;

                ptzEvt.m_lstData.Add(controlData);
                m_deleEvent(ptzEvt);
            }
        }

        /// <summary>
        /// Pan/tilt event used in control mode when 3-axis is off; it carries X and the negated Y.
        /// </summary>
        private void EVT_PTZ_AXIS(int X, int Y)
        {
            if (m_deleEvent != null)
            {
                EventObj ptzEvt = new EventObj();
                ptzEvt.m_nCommand = EVENT_TYPE.EVENT_JOYSTICK;

                ControllerCtrl controlData = new ControllerCtrl();
                controlData.m_nCommand = CONTROLLER_COMMAND.EVT_PTZ_AXIS;
                controlData.m_nX = X;
                controlData.m_nY = -Y;

                ptzEvt.m_lstData.Add(controlData);
                m_deleEvent(ptzEvt);
            }
        }

        /// <summary>
        /// A single event carrying all three axes, used when m_b3AXIS is set. Only Y is negated.
        /// </summary>
        private void EVT_PTZ_3AXIS(int X, int Y, int Z)
        {
            if (m_deleEvent != null)
            {
                EventObj ptzEvt = new EventObj();
                ptzEvt.m_nCommand = EVENT_TYPE.EVENT_JOYSTICK;

                ControllerCtrl controlData = new ControllerCtrl();
                controlData.m_nCommand = CONTROLLER_COMMAND.EVT_PTZ_THREE;
                controlData.m_nX = X;
                controlData.m_nY = -Y;
                controlData.m_nZ = Z;

                ptzEvt.m_lstData.Add(controlData);
                m_deleEvent(ptzEvt);
            } 
        }

        /// <summary>
        /// Zoom only. Z is sent unchanged, not negated.
        /// </summary>
        private void EVT_PTZ_ZOOM(int Z)
        {
            if (m_deleEvent != null)
            {
                EventObj ptzEvt = new EventObj();
                ptzEvt.m_nCommand = EVENT_TYPE.EVENT_JOYSTICK;

                ControllerCtrl controlData = new ControllerCtrl();
                controlData.m_nCommand = CONTROLLER_COMMAND.EVT_PTZ_ZOOM;
                controlData.m_nZ = Z;

                ptzEvt.m_lstData.Add(controlData);
                m_deleEvent(ptzEvt);
            } 
        }

        /// <summary>
        /// Every caller in this class passes (0, 0).
        /// </summary>
        private void EVT_PTZ_STOP(int X, int Y)
        {
            if (m_deleEvent != null)
            {
                EventObj ptzEvt = new EventObj();
                ptzEvt.m_nCommand = EVENT_TYPE.EVENT_JOYSTICK;

                ControllerCtrl controlData = new ControllerCtrl();
                controlData.m_nCommand = CONTROLLER_COMMAND.EVT_PTZ_STOP;
                controlData.m_nX = X;
                controlData.m_nY = -Y;

                ptzEvt.m_lstData.Add(controlData);
                m_deleEvent(ptzEvt);
            }
        }

        /// <summary>
        /// Preset numbers are 1-based here. Joystick buttons 0 to 3 send 1 to 4, and keypad key 14
        /// sends the typed number as it is.
        /// </summary>
        private void EVT_PRESET(int nPresetId)
        {
            if (m_deleEvent != null)
            {
                EventObj ptzEvt = new EventObj();
                ptzEvt.m_nCommand = EVENT_TYPE.EVENT_JOYSTICK;

                ControllerCtrl controlData = new ControllerCtrl();
                controlData.m_nCommand = CONTROLLER_COMMAND.EVT_PTZ_PRESET;
                controlData.m_nIndex = nPresetId;

                ptzEvt.m_lstData.Add(controlData);
                m_deleEvent(ptzEvt);
            }
        }

        /// <summary>
        /// Scales both values down by 5 with integer division before sending, so 12 becomes 2 and
        /// -4 becomes 0. Unlike the PTZ events, Y is not negated.
        /// </summary>
        private void EVT_MOUSE_MOVE(int X, int Y)
        {
            X = X / 5;
            Y = Y / 5;
            if (m_deleEvent != null)
            {
                EventObj ptzEvt = new EventObj();
                ptzEvt.m_nCommand = EVENT_TYPE.EVENT_JOYSTICK;

                ControllerCtrl controlData = new ControllerCtrl();
                controlData.m_nCommand = CONTROLLER_COMMAND.EVT_MOUSE_MOVE;
                controlData.m_nX = X;
                controlData.m_nY = Y;

                ptzEvt.m_lstData.Add(controlData);
                m_deleEvent(ptzEvt);
            }
                
        }

        /// <summary>
        /// bLeft picks the left or right button command, and bDown picks the DOWN or UP subcommand.
        /// </summary>
        private void EVT_MOUSE_BUTTON(bool bLeft, bool bDown)
        {
            if (m_deleEvent != null)
            {
                EventObj ptzEvt = new EventObj();
                ptzEvt.m_nCommand = EVENT_TYPE.EVENT_JOYSTICK;

                ControllerCtrl controlData = new ControllerCtrl();

                if (bLeft) controlData.m_nCommand = CONTROLLER_COMMAND.EVT_MOUSE_LEFT;
                else controlData.m_nCommand = CONTROLLER_COMMAND.EVT_MOUSE_RIGHT;
                if (bDown) controlData.m_nSubCommand = CONTROLLER_SUBCOMMAND.DOWN;
                else controlData.m_nSubCommand = CONTROLLER_SUBCOMMAND.UP;

                ptzEvt.m_lstData.Add(controlData);
                m_deleEvent(ptzEvt);
            }
        }

        /// <summary>
        /// Near or far is carried in the command itself; no amount is sent.
        /// </summary>
        private void EVT_FOCUS(bool bNear)
        {
            if (m_deleEvent != null)
            {
                EventObj ptzEvt = new EventObj();
                ptzEvt.m_nCommand = EVENT_TYPE.EVENT_JOYSTICK;

                ControllerCtrl controlData = new ControllerCtrl();

                if (bNear) controlData.m_nCommand = CONTROLLER_COMMAND.EVT_FOCUS_NEAR;
                else controlData.m_nCommand = CONTROLLER_COMMAND.EVT_FOCUS_FAR;

                ptzEvt.m_lstData.Add(controlData);
                m_deleEvent(ptzEvt);
            }
        }

        /// <summary>
        /// Picks one direction from the dominant axis. Vertical wins only when |Y| is strictly
        /// larger, so a tie such as (15, -15) gives RIGHT. Positive Y maps to DOWN. With both
        /// values zero, the subcommand stays NONE. The index is always -1.
        /// </summary>
        public void EVT_MOVE_TILE(int X, int Y)
        {
            CONTROLLER_SUBCOMMAND nSubType = CONTROLLER_SUBCOMMAND.NONE;
            if (Y > 0 && Math.Abs(Y) > Math.Abs(X))
            {
                nSubType = CONTROLLER_SUBCOMMAND.DOWN;
            }
            else if (Y < 0 && Math.Abs(Y) > Math.Abs(X))
            {
                nSubType = CONTROLLER_SUBCOMMAND.UP;
            }
            else if (X > 0)
            {
                nSubType = CONTROLLER_SUBCOMMAND.RIGHT;
            }
            else if (X < 0)
            {
                nSubType = CONTROLLER_SUBCOMMAND.LEFT;
            }

            if (m_deleEvent != null)
            {
                EventObj ptzEvt = new EventObj();
                ptzEvt.m_nCommand = EVENT_TYPE.EVENT_JOYSTICK;

                ControllerCtrl controlData = new ControllerCtrl();
                controlData.m_nCommand = CONTROLLER_COMMAND.EVT_MOVE_TILE;
                controlData.m_nSubCommand = nSubType;
                controlData.m_nIndex = -1;

                ptzEvt.m_lstData.Add(controlData);
                m_deleEvent(ptzEvt);
            }
        }

        /// <summary>
        /// Public, so it can also be raised from outside the device handlers. Joystick buttons 4
        /// and 5 use it in layout mode.
        /// </summary>
        public void EVT_SELECT_SCREEN(CONTROLLER_SUBCOMMAND nSubCommand)
        {
            if (m_deleEvent != null)
            {
                EventObj ptzEvt = new EventObj();
                ptzEvt.m_nCommand = EVENT_TYPE.EVENT_JOYSTICK;

                ControllerCtrl controlData = new ControllerCtrl();
                controlData.m_nCommand = CONTROLLER_COMMAND.EVT_SELECT_SCREEN;
                controlData.m_nSubCommand = nSubCommand;

                ptzEvt.m_lstData.Add(controlData);
                m_deleEvent(ptzEvt);
            }      
        }

        /// <summary>
        /// The index is 0-based. Joystick buttons pass 0 to 3, and keypad key 14 passes the typed
        /// number minus one.
        /// </summary>
        private void EVT_SELECT_LAYOUT(int Index)
        {
            if (m_deleEvent != null)
            {
                EventObj ptzEvt = new EventObj();
                ptzEvt.m_nCommand = EVENT_TYPE.EVENT_JOYSTICK;

                ControllerCtrl controlData = new ControllerCtrl();
                controlData.m_nCommand = CONTROLLER_COMMAND.EVT_SELECT_LAYOUT;
                controlData.m_nIndex = Index;

                ptzEvt.m_lstData.Add(controlData);
                m_deleEvent(ptzEvt);
            }        
        }

        /// <summary>
        /// Sent by keypad key 10.
        /// </summary>
        private void EVT_FULL_SCREEN()
        {
            if (m_deleEvent != null)
            {
                EventObj ptzEvt = new EventObj();
                ptzEvt.m_nCommand = EVENT_TYPE.EVENT_JOYSTICK;

                ControllerCtrl controlData = new ControllerCtrl();
                controlData.m_nCommand = CONTROLLER_COMMAND.EVT_FULL_SCREEN;

                ptzEvt.m_lstData.Add(controlData);
                m_deleEvent(ptzEvt);
            }           
        }

        /// <summary>
        /// Sent by keypad key 21, and it carries the EVT_RESET_ALARMS command.
        /// </summary>
        private void EVT_RESET_EVENT()
        {
            if (m_deleEvent != null)
            {
                EventObj ptzEvt = new EventObj();
                ptzEvt.m_nCommand = EVENT_TYPE.EVENT_JOYSTICK;

                ControllerCtrl controlData = new ControllerCtrl();
                controlData.m_nCommand = CONTROLLER_COMMAND.EVT_RESET_ALARMS;

                ptzEvt.m_lstData.Add(controlData);
                m_deleEvent(ptzEvt);
            }
        }

        /// <summary>
        /// Receives the number typed before keypad key 12.
        /// </summary>
        private void EVT_SELECT_PATTERN(int PatternNum)
        {
            if (m_deleEvent != null)
            {
                EventObj ptzEvt = new EventObj();
                ptzEvt.m_nCommand = EVENT_TYPE.EVENT_JOYSTICK;

                ControllerCtrl controlData = new ControllerCtrl();
                controlData.m_nCommand = CONTROLLER_COMMAND.EVT_SELECT_PATTERN;
                controlData.m_nIndex = PatternNum;

                ptzEvt.m_lstData.Add(controlData);
                m_deleEvent(ptzEvt);
            }         
        }

        /// <summary>
        /// Receives the number typed before keypad key 13.
        /// </summary>
        private void EVT_MEDIA_OPEN(int CameraNum)
        {
            if (m_deleEvent != null)
            {
                EventObj ptzEvt = new EventObj();
                ptzEvt.m_nCommand = EVENT_TYPE.EVENT_JOYSTICK;

                ControllerCtrl controlData = new ControllerCtrl();
                controlData.m_nCommand = CONTROLLER_COMMAND.EVT_MEDIA_OPEN;
                controlData.m_nIndex = CameraNum;

                ptzEvt.m_lstData.Add(controlData);
                m_deleEvent(ptzEvt);
            }      
        }

        private void EVT_GOTO_TIME(int nH, int nM)
        {
            if (m_deleEvent != null)
            {
                EventObj ptzEvt = new EventObj();
                ptzEvt.m_nCommand = EVENT_TYPE.EVENT_JOYSTICK;

                ControllerCtrl controlData = new ControllerCtrl();
                controlData.m_nCommand = CONTROLLER_COMMAND.EVT_GOTO_TIME;
                controlData.m_nHour = nH;
                controlData.m_nMinute = nM;

                ptzEvt.m_lstData.Add(controlData);
                m_deleEvent(ptzEvt);
            }
        }

        /// <summary>
        /// Raised after m_nMode has been updated, so receivers see the new mode.
        /// </summary>
        private void EVT_CHANGE_MODE(CONTROLLER_MODE nMode)
        {
            if (m_deleEvent != null)
            {
                EventObj ptzEvt = new EventObj();
                ptzEvt.m_nCommand = EVENT_TYPE.EVENT_JOYSTICK;

                ControllerCtrl controlData = new ControllerCtrl();
                controlData.m_nCommand = CONTROLLER_COMMAND.EVT_CHANGE_MODE;
                controlData.m_nMode = nMode;

                ptzEvt.m_lstData.Add(controlData);
                m_deleEvent(ptzEvt);
            }
        }

        /// <summary>
        /// Runs on the thread started by m_Jogdial_JogMove. The passed int is turned back into an
        /// int by parsing its text.
        /// </summary>
        private void EVT_TURN_JOG(object jogValue)
        {
            int temp = int.Parse(jogValue.ToString());
            if (m_deleEvent != null)
            {
                EventObj ptzEvt = new EventObj();
                ptzEvt.m_nCommand = EVENT_TYPE.EVENT_JOYSTICK;

                ControllerCtrl controlData = new ControllerCtrl();
                controlData.m_nCommand = CONTROLLER_COMMAND.EVT_TURN_JOG;
                controlData.m_nJog = temp;

                ptzEvt.m_lstData.Add(controlData);
                m_deleEvent(ptzEvt);
            }
        }

        private void EVT_TURN_SHUTTLE(int nShuttle)
        {
            if (m_deleEvent != null)
            {
                EventObj ptzEvt = new EventObj();
                ptzEvt.m_nCommand = EVENT_TYPE.EVENT_JOYSTICK;

                ControllerCtrl controlData = new ControllerCtrl();
                controlData.m_nCommand = CONTROLLER_COMMAND.EVT_TURN_SHUTTLE;
                controlData.m_nShuttle = nShuttle;

                ptzEvt.m_lstData.Add(controlData);
                m_deleEvent(ptzEvt);
            }
        }

        /// <summary>
        /// Sent by jog dial button 6.
        /// </summary>
        private void EVT_CHANGE_LIVE_PLAYBACK()
        {
            if (m_deleEvent != null)
            {
                EventObj ptzEvt = new EventObj();
                ptzEvt.m_nCommand = EVENT_TYPE.EVENT_JOYSTICK;

                ControllerCtrl controlData = new ControllerCtrl();
                controlData.m_nCommand = CONTROLLER_COMMAND.EVT_CHANGE_LIVE;

                ptzEvt.m_lstData.Add(controlData);
                m_deleEvent(ptzEvt);
            }
        }

        /// <summary>
        /// Sent by jog dial button 2.
        /// </summary>
        private void EVT_BOOKMARK()
        {
            if (m_deleEvent != null)
            {
                EventObj ptzEvt = new EventObj();
                ptzEvt.m_nCommand = EVENT_TYPE.EVENT_JOYSTICK;

                ControllerCtrl controlData = new ControllerCtrl();
                controlData.m_nCommand = CONTROLLER_COMMAND.EVT_BOOKMARK;

                ptzEvt.m_lstData.Add(controlData);
                m_deleEvent(ptzEvt);
            }
        }

        /// <summary>
        /// Sent by jog dial button 4.
        /// </summary>
        private void EVT_PLAY_PAUSE()
        {
            if (m_deleEvent != null)
            {
                EventObj ptzEvt = new EventObj();
                ptzEvt.m_nCommand = EVENT_TYPE.EVENT_JOYSTICK;

                ControllerCtrl controlData = new ControllerCtrl();
                controlData.m_nCommand = CONTROLLER_COMMAND.EVT_PLAY_PAUSE;

                ptzEvt.m_lstData.Add(controlData);
                m_deleEvent(ptzEvt);
            }
        }

        /// <summary>
        /// bAfter selects seeking after or before. Jog dial button 5 sends true and button 3 sends
        /// false.
        /// </summary>
        private void EVT_SEEK_DAY(bool bAfter)
        {
            if (m_deleEvent != null)
            {
                EventObj ptzEvt = new EventObj();
                ptzEvt.m_nCommand = EVENT_TYPE.EVENT_JOYSTICK;

                ControllerCtrl controlData = new ControllerCtrl();

                if (bAfter) controlData.m_nCommand = CONTROLLER_COMMAND.EVT_SEEK_AFTER;
                else controlData.m_nCommand = CONTROLLER_COMMAND.EVT_SEEK_BEFORE;

                ptzEvt.m_lstData.Add(controlData);
                m_deleEvent(ptzEvt);
            }
        }

        /// <summary>
        /// Builds the same EVT_GOTO_TIME command as EVT_GOTO_TIME, filled from the keypad time
        /// entry on key 15.
        /// </summary>
        private void EVT_SEEK_Time(int nHour, int nMin)
        {
            if (m_deleEvent != null)
            {
                EventObj ptzEvt = new EventObj();
                ptzEvt.m_nCommand = EVENT_TYPE.EVENT_JOYSTICK;

                ControllerCtrl controlData = new ControllerCtrl();
                controlData.m_nCommand = CONTROLLER_COMMAND.EVT_GOTO_TIME;
                controlData.m_nHour = nHour;
                controlData.m_nMinute = nMin;

                ptzEvt.m_lstData.Add(controlData);
                m_deleEvent(ptzEvt);
            }
        }

        /// <summary>
        /// Sent by jog dial button 1.
        /// </summary>
        private void EVT_SCREEN_CAPTURE()
        {
            if (m_deleEvent != null)
            {
                EventObj ptzEvt = new EventObj();
                ptzEvt.m_nCommand = EVENT_TYPE.EVENT_JOYSTICK;

                ControllerCtrl controlData = new ControllerCtrl();
                controlData.m_nCommand = CONTROLLER_COMMAND.EVT_SCREEN_CAPTURE;

                ptzEvt.m_lstData.Add(controlData);
                m_deleEvent(ptzEvt);
            }       
        }

        /// <summary>
        /// Reports the connection state. Only ReconnectDevice calls it, so the constructor's
        /// initial detection is not reported.
        /// </summary>
        private void Evt_DeviceConnectStatus(bool bConnect)
        {
            if (m_deleEvent != null)
            {
                EventObj ptzEvt = new EventObj();
                ptzEvt.m_nCommand = EVENT_TYPE.EVENT_JOYSTICK;

                ControllerCtrl controlData = new ControllerCtrl();
                controlData.m_nCommand = CONTROLLER_COMMAND.EVT_DEVICE_STATUS;
                controlData.m_bConnect = bConnect;

                ptzEvt.m_lstData.Add(controlData);
                m_deleEvent(ptzEvt);
            }
        }

        /// <summary>
        /// Zeroes the stored position so the next tick sees a centred stick, then sends a sync and
        /// a stop at zero whatever the mode. It clears the moved flag so no second stop follows. It
        /// runs on device removal and when keypad key 18 or 19 switches to layout or mouse mode.
        /// </summary>
        public void Reset_Joystick()
        {
            m_jPoint.X = 0;
            m_jPoint.Y = 0;
            m_jPoint.Z = 0;

            EVT_PTZ_SYNC(0, 0);
            EVT_PTZ_STOP(0, 0);

            m_bJoystick_Moved = false;
        }

        /// <summary>
        /// Maps joystick buttons by mode. Buttons 0 to 3 act only in control and layout mode.
        /// Buttons 4 and 5 mean mouse left/right in mouse mode, focus far/near in control mode and
        /// screen down/up in layout mode. Their release sends a mouse up or a PTZ stop, and nothing
        /// in layout mode. Other indices do nothing.
        /// </summary>
        private void EVT_JOYSTICK_BUTTON(bool bDown, int nBtnIndex)
        {
            if (bDown)
            {
                switch (nBtnIndex)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                        if (m_nMode == CONTROLLER_MODE.MODE_CONTROL)
                        {
                            EVT_PRESET(nBtnIndex + 1);
                        }
                        else if (m_nMode == CONTROLLER_MODE.MODE_LAYOUT)
                        {
                            EVT_SELECT_LAYOUT(nBtnIndex);
                        }
                        break;
                    case 4:
                        if (m_nMode == CONTROLLER_MODE.MODE_MOUSE)
                        {
                            EVT_MOUSE_BUTTON(true, true);
                        }
                        else if (m_nMode == CONTROLLER_MODE.MODE_CONTROL)
                        {
                            EVT_FOCUS(false);
                        }
                        else if (m_nMode == CONTROLLER_MODE.MODE_LAYOUT)
                        {
                            EVT_SELECT_SCREEN(CONTROLLER_SUBCOMMAND.DOWN);
                        }
                        break;
                    case 5:
                        if (m_nMode == CONTROLLER_MODE.MODE_MOUSE)
                        {
                            EVT_MOUSE_BUTTON(false, true);
                        }
                        else if (m_nMode == CONTROLLER_MODE.MODE_CONTROL)
                        {
                            EVT_FOCUS(true);
                        }
                        else if (m_nMode == CONTROLLER_MODE.MODE_LAYOUT)
                        {
                            EVT_SELECT_SCREEN(CONTROLLER_SUBCOMMAND.UP);
                        }
                        break;
                }
            }
            else
            {
                switch (nBtnIndex)
                {
                    case 4:
                        if (m_nMode == CONTROLLER_MODE.MODE_MOUSE)
                        {
                            EVT_MOUSE_BUTTON(true, false);
                        }
                        else if (m_nMode == CONTROLLER_MODE.MODE_CONTROL)
                        {
                            EVT_PTZ_STOP(0, 0);
                        }
                        break;
                    case 5:
                        if (m_nMode == CONTROLLER_MODE.MODE_MOUSE)
                        {
                            EVT_MOUSE_BUTTON(false, false);
                        }
                        else if (m_nMode == CONTROLLER_MODE.MODE_CONTROL)
                        {
                            EVT_PTZ_STOP(0, 0);
                        }
                        break;
                    case 10:
                        break;
                    case 11:
                        break;
                }
            }

        }

        /// <summary>
        /// Keypad mapping: digits 0 to 9 go into m_strNum, and command keys read that buffer. Only
        /// presses have an effect; the release switch does nothing.
        /// </summary>
        private void EVT_KEYPAD_BUTTON(bool bDown, int nBtnIndex)
        {
            if (bDown)
            {
                switch (nBtnIndex)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case 8:
                    case 9:
                        // There is no length limit. A number too large for int makes TryParse fail
                        // further on, so the command is skipped and the buffer is still reset.
                        m_strNum += nBtnIndex.ToString();
                        break;
                    case 10:
                        EVT_FULL_SCREEN();
                        break;
                    case 11:
                        break;
                    case 12:
                        {
                            //숫자키 입력된 순번으로 장기패턴 호출
                            int num = 0;
                            // If parsing fails, no event is sent, but the buffer is reset either
                            // way.
                            if (int.TryParse(m_strNum, out num))
                                EVT_SELECT_PATTERN(num);
                            m_strNum = "0";
                        } break;
                    case 13:
                        {
                            // 카메라 번호 입력 후 Media여부에 따라 Import 
                            int num = 0;
                            if (int.TryParse(m_strNum, out num))
                                EVT_MEDIA_OPEN(num);
                            m_strNum = "0";
                        } break;
                    // What key 14 does depends on the mode. It sends a preset in control mode and
                    // a 0-based layout in layout mode, so typing 2 selects layout 1. In mouse mode
                    // nothing happens and the typed digits are kept.
                    case 14:
                        if (m_nMode == CONTROLLER_MODE.MODE_CONTROL)
                        {
                            int num = 0;
                            if (int.TryParse(m_strNum, out num))
                                EVT_PRESET(num);

                            m_strNum = "0";
                        }
                        else if (m_nMode == CONTROLLER_MODE.MODE_LAYOUT)
                        {
                            int num = 0;
                            if (int.TryParse(m_strNum, out num))
                                EVT_SELECT_LAYOUT(num - 1);
                            m_strNum = "0";
                        }
                        break;
                    // Time entry. The buffer keeps its leading "0", so typing 1, 2, 3, 0 gives
                    // "01230", read as hour "12" from positions 1 and 2 and minute "30" from
                    // positions 3 and 4. Fewer than four digits sends nothing, and any digits
                    // after the fourth are ignored.
                    case 15:
                        {
                            int tempnum = 0;
                            if (int.TryParse(m_strNum, out tempnum))
                            {
                                string snum = m_strNum;
                                if (snum.Length >= 5)
                                {
                                    string hour = snum.Substring(1, 2);
                                    string min = snum.Substring(3, 2);
                                    EVT_SEEK_Time(int.Parse(hour), int.Parse(min));
                                }
                            }
                            m_strNum = "0";
                        } break;
                    case 16:
                        break;
                    // Key 17 clears the digit buffer but leaves the stick state alone. Keys 18 and
                    // 19 reset the stick but keep the buffer.
                    case 17:
                        m_strNum = "0";
                        m_nMode = CONTROLLER_MODE.MODE_CONTROL;
                        EVT_CHANGE_MODE(m_nMode);
                        break;
                    case 18:
                        m_nMode = CONTROLLER_MODE.MODE_LAYOUT;
                        Reset_Joystick();
                        EVT_CHANGE_MODE(m_nMode);
                        break;
                    case 19:
                        m_nMode = CONTROLLER_MODE.MODE_MOUSE;
                        Reset_Joystick();
                        EVT_CHANGE_MODE(m_nMode);
                        break;
                    case 20:
                        // Flips the target mode and reports the new value; any other current value
                        // is left as it is.
                        if (CurrentTargetMode == CONTROLLER_TARGET_MODE.MEDIA)
                        {
                            CurrentTargetMode = CONTROLLER_TARGET_MODE.PICTURE;
                            EVT_CHANGE_TARGET_MODE(CONTROLLER_TARGET_MODE.PICTURE);
                        }
                        else if (CurrentTargetMode == CONTROLLER_TARGET_MODE.PICTURE)
                        {
                            CurrentTargetMode = CONTROLLER_TARGET_MODE.MEDIA;
                            EVT_CHANGE_TARGET_MODE(CONTROLLER_TARGET_MODE.MEDIA);
                        }
                        break;
                    case 21:
                        EVT_RESET_EVENT();
                        break;
                }
            }
            else
            {
                switch (nBtnIndex)
                {
                    case 4:
                        break;
                    case 5:
                        break;
                    case 10:
                        break;
                    case 11:
                        break;
                }
            }
        }

        /// <summary>
        /// Reports the target mode chosen by keypad key 20.
        /// </summary>
        private void EVT_CHANGE_TARGET_MODE(CONTROLLER_TARGET_MODE nMode)
        {
            if (m_deleEvent != null)
            {
                EventObj evtObj = new EventObj();
                evtObj.m_nCommand = EVENT_TYPE.EVENT_JOYSTICK;

                ControllerCtrl controlData = new ControllerCtrl();
                controlData.m_nCommand = CONTROLLER_COMMAND.EVT_CHANGE_TARGET_MODE;
                controlData.m_nTargetMode = nMode;

                evtObj.m_lstData.Add(controlData);
                m_deleEvent(evtObj);
            }

        }

        /// <summary>
        /// Jog dial buttons 1 to 6 map to capture and playback actions on press. Other indices and
        /// all releases do nothing.
        /// </summary>
        private void EVT_JOGDIAL_BUTTON(bool bDown, int nBtnIndex)
        {
             if (bDown)
             {
                switch (nBtnIndex)
			    {
                    case 1:
                        // 캡쳐
                        EVT_SCREEN_CAPTURE(); break;
                    case 2:
                        // Bookmarking
                        EVT_BOOKMARK(); break;
                    case 3:
                        // 이전 일자
                        EVT_SEEK_DAY(false); break;
                    case 4:
                        // Play/Pause
                        EVT_PLAY_PAUSE(); break;
                    case 5:
                        // 다음 일자
                        EVT_SEEK_DAY(true); break;
                    case 6:
                        // NormalPlay <-> Live
                        EVT_CHANGE_LIVE_PLAYBACK(); break;
			    }
             }
             else
             {
                 
             }
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Can be changed at any time; the next control-mode tick uses the new choice.
        /// </summary>
        public void Set_3Axis(bool b3Axis)
        {
            m_b3AXIS = b3Axis;
        }

        /// <summary>
        /// Reflects m_bDeviceConnected, which becomes false on device removal or a failed
        /// reconnect.
        /// </summary>
        public bool bConnected
        {
            get {
                return m_bDeviceConnected;
            }
        }
        #endregion

        #region Handle Functions
        /// <summary>
        /// Creates the shared static handler on first use and returns the same object afterwards;
        /// the keypad and joystick properties below follow the same pattern.
        /// </summary>
        private AxisJogDialHandlerClass m_hJogDial
        {
            get
            {
                if (JogDial == null)
                {
                    JogDial = new AxisJogDialHandlerClass();
                }

                return JogDial;
            }
        }

        private AxisKeyPadHandlerClass m_hKeyPad
        {
            get
            {
                if (KeyPad == null)
                {
                    KeyPad = new AxisKeyPadHandlerClass();
                }

                return KeyPad;
            }
        }

        private AxisJoystickHandlerClass m_hJoystick
        {
            get
            {
                if (Joystick == null)
                {
                    Joystick = new AxisJoystickHandlerClass();
                }

                return Joystick;
            }
        }
        #endregion

        /// <summary>
        /// Signature of the receiver stored in m_deleEvent. Its int result is not used by this
        /// class.
        /// </summary>
        public delegate int DelegateEvent(EventObj EvtObj);

        /// <summary>
        /// Scaled stick position. Being a value type, assigning it copies all three fields.
        /// </summary>
        public struct JoystickPoint
        {
            public int X;
            public int Y;
            public int Z;
        }
    }
}
