/*
 * Polls a DirectInput joystick on two Windows Forms timers and turns its axes and buttons into
 * CTRL_DEVICE events sent through m_deleEvent. While no device is connected, the connect timer
 * runs every 5 s and creates, configures and acquires the device. The input timer reads the
 * device's state once the connection flag is set and clears that flag on loss, so the two timers
 * hand the device back and forth. Axis motion outside a dead zone becomes PTZ events in PTZ mode
 * or tile moves in layout mode, and the input tick shortens or lengthens its own interval while
 * the stick is held. Buttons are tracked one at a time and turned into preset, layout, mode, focus
 * and screen events.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using DxInput;
using CommonLib;
using CommonLib.Control;

namespace DllControlDeviceMan
{
    class SPC_2000 
    {
        /// <summary>
        /// Timer intervals in milliseconds: 5000 for connection retries, 300 between tile moves
        /// while the stick is held in layout mode, 10 between PTZ moves, and 50 as the idle input
        /// polling rate.
        /// </summary>
        private int DEVICE_INTERVER = 5000;
        private int SCREEN_MOVING_INTERVER = 300;

        private int PTZ_MOVING_INTERVER = 10;
        private int PTZ_STOP_INTERVER = 50;
        /// <summary>
        /// Axes are scaled to -100..100. X and Y count as moved only beyond ±10, and Z only beyond
        /// ±50, so small drift near the center sends nothing.
        /// </summary>
        private int JOYSTICKRANGE = 100;
        private int STOPMOVERANGE = 10;
        private int STOPZOOMRANGE = 50;

        public DelegateEvent m_deleEvent = null;

        //dx input device
        private Device m_DiDevice = null;

        // For Distinguish PTZ from StopMove(Stop Button or when joystick is centered)
        private bool m_bJoystick_Moved = false;

        // true: PTZMode , false: Select Layout Mode
        private bool m_bPTZMode = true;
        /// <summary>
        /// Shared between the two timers. The connect tick sets it once the device is acquired, and
        /// the input tick clears it on a lost device; each tick does its work only in its own
        /// state.
        /// </summary>
        private bool m_bDeviceConnected = false;

        /// <summary>
        /// Chooses between one 3-axis PTZ event and separate axis and zoom events. It is set
        /// through Set_3Axis and read on the next input tick.
        /// </summary>
        private bool m_b3AXIS = false;

        // Save pushed button index.
        // button_0 ~ button_7: 0~7
        // button_8 ~ ptz_mode
        // button_9 ~ select_layout_mode
        // button_10 ~ focus_out
        // button_11 ~ focus_in
        private int m_nPushedButton = -1;

        private System.Windows.Forms.Timer m_tmrGetConnectStatus = null;
        private System.Windows.Forms.Timer m_tmrGetInputStatus = null;

        public SPC_2000()
            : base()
        {
            // m_DiDevice is still null here, so both timers are always created and started, and
            // the connect tick opens the device later. Windows Forms timers tick on the UI message
            // loop, so the two handlers never run at the same time as each other.
            if (m_DiDevice == null)
            {   //get device status timer
                m_tmrGetConnectStatus = new System.Windows.Forms.Timer();
                m_tmrGetConnectStatus.Interval = DEVICE_INTERVER;
                m_tmrGetConnectStatus.Tick += new EventHandler(tmrGetConnectStatus_Tick);
                m_tmrGetConnectStatus.Start();

                //get joystick event timer
                m_tmrGetInputStatus = new System.Windows.Forms.Timer();
                // Input polling starts at the idle 50 ms rate; the tick changes it while the stick
                // is held.
                m_tmrGetInputStatus.Interval = PTZ_STOP_INTERVER;
                m_tmrGetInputStatus.Tick += new EventHandler(tmrGetJoyStatus_Tick);
                m_tmrGetInputStatus.Start();
                Trace.WriteLine("[EXCUTE]: Joystice Status Timer Started!!");
            }
        }

        ~SPC_2000()
        {
            Dispose();
        }

        public void Dispose()
        {
            // The timers are stopped and released before the device, so no further tick runs
            // against the device being disposed. Every member is nulled, so a second call finds
            // nothing left to release.
            if (m_tmrGetConnectStatus != null)
            {
                m_tmrGetConnectStatus.Stop();
                m_tmrGetConnectStatus.Dispose();
                m_tmrGetConnectStatus = null;
            }

            if (m_tmrGetInputStatus != null)
            {
                m_tmrGetInputStatus.Stop();
                m_tmrGetInputStatus.Dispose();
                m_tmrGetInputStatus = null;
            }

            if (m_DiDevice != null)
            {
                lock (m_DiDevice)
                {
                    m_DiDevice.Dispose();
                    m_DiDevice = null;
                }
            }

            // joystick button disabled
            m_nPushedButton = -1;
        }

        private void tmrGetConnectStatus_Tick(object sender, EventArgs e)
        {
            // Once connected, this tick does nothing until the input tick clears
            // m_bDeviceConnected. A device object kept after a loss is reused rather than
            // recreated, and its format and range are set again.
            if (m_bDeviceConnected == false)
            {
                if (m_DiDevice == null)
                {
                    m_DiDevice = new Device();

                    if (m_DiDevice == null)
                    {
                        // no input device error..
                        return;
                    }
                }

                lock (m_DiDevice)
                {
                    // A zero handle means no joystick was found. Dropping the object makes the
                    // next tick, 5 s later, open a fresh one.
                    if (m_DiDevice.DiDevice == IntPtr.Zero)
                    {
                        //this will ensure we get the device when we plug it in
                        m_DiDevice.Dispose();
                        m_DiDevice = null;
                        return;
                    }

                    m_DiDevice.SetDataFormat(DeviceDataFormat.Joystick);

                    // all joystick axes values are between -100~100
                    m_DiDevice.Properties.SetRange(-JOYSTICKRANGE, JOYSTICKRANGE);

                    try
                    {
                        // Poll is tried first. If it throws, Acquire is tried, and only if that
                        // also fails is the object discarded for a retry on the next tick.
                        m_DiDevice.Poll();
                    }
                    catch (InputException)
                    {
                        //Otherwise, just try to aquire it
                        try
                        {
                            m_DiDevice.Acquire();
                        }
                        catch (InputException)
                        {
                            m_DiDevice.Dispose();
                            m_DiDevice = null;
                            return;
                        }
                    }

                    m_bDeviceConnected = true;
                    Evt_DeviceConnectStatus(m_bDeviceConnected);
                }
            }
        }

        private void tmrGetJoyStatus_Tick(object sender, EventArgs e)
        {
            // joystick(device) is disconnected
            if (m_bDeviceConnected != true) return;

            // Reset_Joystick, which EVT_BUTTON's case 9 also calls, locks the same object again
            // from inside this block. That works because a Monitor lock is reentrant for the
            // thread that holds it.
            lock (m_DiDevice)
            {
                try
                {
                    m_DiDevice.Poll();
                }
                catch (InputException inputex)
                {
                    // Only a not-acquired or lost device counts as a disconnect: the flag is
                    // cleared, status false is sent, PTZ is reset to zero and the held button is
                    // forgotten without a button-up event. Any other InputException from Poll is
                    // ignored, and the state is still read.
                    if (inputex is NotAcquiredException || inputex is InputLostException)
                    {
                        m_bDeviceConnected = false;
                        Evt_DeviceConnectStatus(m_bDeviceConnected);

                        Reset_Joystick();

                        m_nPushedButton = -1;
                        return;
                    }
                }

                JoystickState TemState = null;

                try
                {
                    TemState = m_DiDevice.CurrentJoystickState;

                    if (TemState != null)
                    {

						if (m_bPTZMode == true)
						{
							// PTZ_SYNC is sent on every tick the stick is outside the dead zone,
							// and the interval drops to 10 ms. Example in joystick mode: X=30,
							// Y=0, Z=0 sends PTZ_SYNC, then PTZ_AXIS(30, 0). X=30, Y=0, Z=60 sends
							// PTZ_SYNC, then only PTZ_ZOOM(60), because the axis event needs Z
							// inside its dead zone.
							if ((Math.Abs(TemState.X) > STOPMOVERANGE || Math.Abs(TemState.Y) > STOPMOVERANGE || Math.Abs(TemState.Z) > STOPZOOMRANGE))
							{
								EVT_PTZ_SYNC(TemState.X, TemState.Y);
								m_tmrGetInputStatus.Interval = PTZ_MOVING_INTERVER;

								if (m_b3AXIS == true)
								{
									// This repeats the outer test, so in 3-axis mode every moving
									// tick sends PTZ_3AXIS with all three values.
									if ((Math.Abs(TemState.X) > STOPMOVERANGE || Math.Abs(TemState.Y) > STOPMOVERANGE || Math.Abs(TemState.Z) > STOPZOOMRANGE))
									{
										EVT_PTZ_3AXIS(TemState.X, TemState.Y, TemState.Z);
									}
								}
								else
								{
									// position changed only x or y values
									if ((Math.Abs(TemState.X) > STOPMOVERANGE || Math.Abs(TemState.Y) > STOPMOVERANGE) && Math.Abs(TemState.Z) <= STOPZOOMRANGE)
									{
										EVT_PTZ_AXIS(TemState.X, TemState.Y);
									}

									// position changed only z value.
									if (Math.Abs(TemState.Z) > STOPZOOMRANGE)
									{
										EVT_PTZ_ZOOM(TemState.Z);
									}
								}

								m_bJoystick_Moved = true;
							}
							else
							{
								// m_bJoystick_Moved makes centering send one PTZ_STOP and restore
								// the 50 ms rate, instead of a stop on every idle tick.
								if (m_bJoystick_Moved == true)
								{
									// Y is negated here and again inside EVT_PTZ_STOP, so this
									// stop carries the raw Y, while the move events carry -Y.
									EVT_PTZ_STOP(TemState.X, -TemState.Y);
									m_bJoystick_Moved = false;

									m_tmrGetInputStatus.Interval = PTZ_STOP_INTERVER;
								}
							}
						}
						else
						{
							// Layout mode ignores Z. While X or Y is beyond ±10, a MOVE_TILE is
							// sent every 300 ms, and centering restores the 50 ms rate without any
							// stop event.
							if (m_bPTZMode != true)
							{
								// screen moving
								if (Math.Abs(TemState.X) > STOPMOVERANGE || Math.Abs(TemState.Y) > STOPMOVERANGE)
								{
									// tick time setting
									m_tmrGetInputStatus.Interval = SCREEN_MOVING_INTERVER;
									if (Math.Abs(TemState.X) > STOPMOVERANGE || Math.Abs(TemState.Y) > STOPMOVERANGE)
									{
										EVT_MOVE_TILE(TemState.X, TemState.Y);
									}
									m_bJoystick_Moved = true;
								}
								else
								{
									// true condition : timer's tick interval not equal to PTZ_STOP_INTERVER
									if (m_bJoystick_Moved == true)
									{
										m_tmrGetInputStatus.Interval = PTZ_STOP_INTERVER;
										m_bJoystick_Moved = false;
									}
								}
							}
						} //if (m_bPTZMode == true)


						//button
						byte[] buttons = TemState.GetButtons();
						int nPushedButton = -1;

						// A set high bit (0x80) marks a pressed button. The loop keeps the last
						// pressed index but stops at the one already held, so a held button keeps
						// priority. Example: with 5 held and 3 newly pressed, i=3 gives 3, then
						// i=5 gives 5 and breaks, so nothing changes. With nothing held and
						// buttons 2 and 6 pressed, 6 is taken.
						for (int i = 0; i < buttons.Length; i++)
						{
							if ((buttons[i] & 0x80) != 0)
							{
								nPushedButton = i;

								if (nPushedButton == m_nPushedButton)
									break;
							}
						}

						// Switching from one held button to another sends an up for the old one
						// and a down for the new one.
						if (nPushedButton >= 0 && nPushedButton != m_nPushedButton)
						{
							if (m_nPushedButton >= 0) EVT_BUTTON(false, m_nPushedButton);

							// button down
							EVT_BUTTON(true, nPushedButton);

							m_nPushedButton = nPushedButton;
						}
						else if (nPushedButton < 0 && m_nPushedButton >= 0)
						{
							// button up
							EVT_BUTTON(false, m_nPushedButton);

							m_nPushedButton = nPushedButton;
						}
					}// if (TemState != null)
                }
                catch (InputException)
                {
                    m_bDeviceConnected = false;
                    Evt_DeviceConnectStatus(m_bDeviceConnected);
                    Reset_Joystick();
                    m_nPushedButton = -1;
                    return;
                }
            } //lock (m_DiDevice)

        }// tmrGetJoyStatus_Tick

        /// <summary>
        /// Each EVT_ method builds one CTRL_DEVICE EventObj holding a single ControllerCtrl and
        /// passes it to m_deleEvent at once; nothing is sent while the delegate is null. SYNC,
        /// AXIS, 3AXIS and STOP send Y negated, and Z is passed as read.
        /// </summary>
        private void EVT_PTZ_SYNC(int X, int Y)
        {
            if (m_deleEvent != null)
            {
                EventObj evtObj = new EventObj();
                evtObj.m_nCommand = EVENT_TYPE.CTRL_DEVICE;
                ControllerCtrl subItem = new ControllerCtrl();
                subItem.m_nCommand = CONTROLLER_COMMAND.PTZ_SYNC;
                subItem.m_nX = X;
                subItem.m_nY = -Y;
                evtObj.m_lstData.Add(subItem);
                m_deleEvent(evtObj);
            }
        }

        private void EVT_PTZ_AXIS(int X, int Y)
        {
            if (m_deleEvent != null)
            {
                EventObj evtObj = new EventObj();
                evtObj.m_nCommand = EVENT_TYPE.CTRL_DEVICE;
                ControllerCtrl subItem = new ControllerCtrl();
                subItem.m_nCommand = CONTROLLER_COMMAND.PTZ_AXIS;
                subItem.m_nX = X;
                subItem.m_nY = -Y;
                evtObj.m_lstData.Add(subItem);
                m_deleEvent(evtObj);
            }
        }

        private void EVT_PTZ_3AXIS(int X, int Y, int Z)
        {
            if (m_deleEvent != null)
            {
                EventObj evtObj = new EventObj();
                evtObj.m_nCommand = EVENT_TYPE.CTRL_DEVICE;
                ControllerCtrl subItem = new ControllerCtrl();
                subItem.m_nCommand = CONTROLLER_COMMAND.PTZ_3AXIS;
                subItem.m_nX = X;
                subItem.m_nY = -Y;
                subItem.m_nZ = Z;
                evtObj.m_lstData.Add(subItem);
                m_deleEvent(evtObj);
            }
        }

        private void EVT_PTZ_ZOOM(int Z)
        {
            if (m_deleEvent != null)
            {
                EventObj evtObj = new EventObj();
                evtObj.m_nCommand = EVENT_TYPE.CTRL_DEVICE;
                ControllerCtrl subItem = new ControllerCtrl();
                subItem.m_nCommand = CONTROLLER_COMMAND.PTZ_ZOOM;
                subItem.m_nZ = Z;
                evtObj.m_lstData.Add(subItem);
                m_deleEvent(evtObj);
            }
        }
        
        private void EVT_PTZ_STOP(int X, int Y)
        {
            if (m_deleEvent != null)
            {
                EventObj evtObj = new EventObj();
                evtObj.m_nCommand = EVENT_TYPE.CTRL_DEVICE;
                ControllerCtrl subItem = new ControllerCtrl();
                subItem.m_nCommand = CONTROLLER_COMMAND.PTZ_STOP;
                subItem.m_nX = X;
                subItem.m_nY = -Y;
                evtObj.m_lstData.Add(subItem);
                m_deleEvent(evtObj);
            }
        }

        private void EVT_FOCUS(bool bNear)
        {
            if (m_deleEvent != null)
            {
                EventObj evtObj = new EventObj();
                evtObj.m_nCommand = EVENT_TYPE.CTRL_DEVICE;
                ControllerCtrl subItem = new ControllerCtrl();
                if (bNear == true) subItem.m_nCommand = CONTROLLER_COMMAND.FOCUS_IN;
                else subItem.m_nCommand = CONTROLLER_COMMAND.FOCUS_OUT;
                evtObj.m_lstData.Add(subItem);
                m_deleEvent(evtObj);
            }
        }

        private void EVT_PRESET(int nPresetId)
        {
            if (m_deleEvent != null)
            {
                EventObj evtObj = new EventObj();
                evtObj.m_nCommand = EVENT_TYPE.CTRL_DEVICE;
                ControllerCtrl subItem = new ControllerCtrl();
                subItem.m_nCommand = CONTROLLER_COMMAND.PRESET_MOVE;
                subItem.m_nIndex = nPresetId;
                evtObj.m_lstData.Add(subItem);
                m_deleEvent(evtObj);
            }
        }

        private void EVT_CHANGE_MODE(CONTROLLER_MODE nMode)
        {
            if (m_deleEvent != null)
            {
                EventObj evtObj = new EventObj();
                evtObj.m_nCommand = EVENT_TYPE.CTRL_DEVICE;
                ControllerCtrl subItem = new ControllerCtrl();
                subItem.m_nCommand = CONTROLLER_COMMAND.CHANGE_MODE;
                subItem.m_nMode = nMode;
                evtObj.m_lstData.Add(subItem);
                m_deleEvent(evtObj);
            }
        }

        private void EVT_SELECT_LAYOUT(int Index)
        {
            if (m_deleEvent != null)
            {
                EventObj evtObj = new EventObj();
                evtObj.m_nCommand = EVENT_TYPE.CTRL_DEVICE;
                ControllerCtrl subItem = new ControllerCtrl();
                subItem.m_nCommand = CONTROLLER_COMMAND.SELECT_LAYOUT;
                subItem.m_nIndex = Index;
                evtObj.m_lstData.Add(subItem);
                m_deleEvent(evtObj);
            }
        }

        public void EVT_MOVE_TILE(int X, int Y)
        {
            // The input tick calls this only when X or Y is beyond ±10, so from there subCommand
            // always becomes one of the four directions.
            CONTROLLER_SUBCOMMAND subCommand = CONTROLLER_SUBCOMMAND.NON;

            // Vertical wins only when |Y| is strictly greater than |X|, so a tie goes horizontal.
            // For example, X=20, Y=20 gives MOVE_LEFT. Positive X maps to MOVE_LEFT.
            if (Y > 0 && Math.Abs(Y) > Math.Abs(X))
            {
                subCommand = CONTROLLER_SUBCOMMAND.MOVE_UP;
            }
            else if (Y < 0 && Math.Abs(Y) > Math.Abs(X))
            {
                subCommand = CONTROLLER_SUBCOMMAND.MOVE_DOWN;
            }
            else if (X > 0)
            {
                subCommand = CONTROLLER_SUBCOMMAND.MOVE_LEFT;
            }
            else if (X < 0)
            {
                subCommand = CONTROLLER_SUBCOMMAND.MOVE_RIGHT;
            }

            if (m_deleEvent != null)
            {
                EventObj evtObj = new EventObj();
                evtObj.m_nCommand = EVENT_TYPE.CTRL_DEVICE;
                ControllerCtrl subItem = new ControllerCtrl();
                subItem.m_nCommand = CONTROLLER_COMMAND.MOVE_TILE;
                subItem.m_nSubCommand = subCommand;
                subItem.m_nIndex = -1; // 리스트 중에서 선택한 값으로 사용.
                evtObj.m_lstData.Add(subItem);
                m_deleEvent(evtObj);
            }
        }

        public void EVT_SELECT_SCREEN(CONTROLLER_SUBCOMMAND nSubCommand)
        {
            if (m_deleEvent != null)
            {
                EventObj evtObj = new EventObj();
                evtObj.m_nCommand = EVENT_TYPE.CTRL_DEVICE;
                ControllerCtrl subItem = new ControllerCtrl();
                subItem.m_nCommand = CONTROLLER_COMMAND.SELECT_SCREEN;
                subItem.m_nSubCommand = nSubCommand;
                evtObj.m_lstData.Add(subItem);
                m_deleEvent(evtObj);
            }
        }

        /// <summary>
        /// Sends a zero PTZ_SYNC and a zero PTZ_STOP and clears m_bJoystick_Moved, so a move in
        /// progress ends and the next centered tick sends no second stop. It locks m_DiDevice, so a
        /// device object must exist.
        /// </summary>
        public void Reset_Joystick()
        {
            lock (m_DiDevice)
            {
                // use to master mode
                EVT_PTZ_SYNC(0, 0);

                // use to slave mode
                EVT_PTZ_STOP(0, 0);

                m_bJoystick_Moved = false;

            }
        }

        /// <summary>
        /// Buttons 0–7 send preset 1–8 in PTZ mode (index plus one) or layout 0–7 in layout mode.
        /// Release events matter only for 10 and 11 in PTZ mode, where PTZ_STOP(0, 0) ends the
        /// focus move. Indexes above 11 are ignored.
        /// </summary>
        private void EVT_BUTTON(bool bDown, int nBtnIndex)
        {
            if (bDown == true)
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
                        if (m_bPTZMode == true)
                        {
                            EVT_PRESET(nBtnIndex + 1);
                        }
                        else
                        {
                            EVT_SELECT_LAYOUT(nBtnIndex);
                        }
                        break;

                    case 8:
                        m_bPTZMode = true;
                        EVT_CHANGE_MODE(CONTROLLER_MODE.PTZ_MODE);
                        break;
                    // Leaving PTZ mode first resets the PTZ movement and restores the 50 ms rate,
                    // so a shortened interval from a held stick does not carry over into layout
                    // mode.
                    case 9:
                        m_bPTZMode = false;
                        Reset_Joystick();
                        m_tmrGetInputStatus.Interval = PTZ_STOP_INTERVER;
                        EVT_CHANGE_MODE(CONTROLLER_MODE.SELECT_LAYOUT_MODE);
                        break;

                    case 10:
                        if (m_bPTZMode == true)
                        {
                            EVT_FOCUS(false);
                        }
                        else
                        {
                            EVT_SELECT_SCREEN(CONTROLLER_SUBCOMMAND.FULLSCREEN);
                        }
                        break;

                    case 11:
                        if (m_bPTZMode == true)
                        {
                            EVT_FOCUS(true);
                        }
                        else
                        {
                            EVT_SELECT_SCREEN(CONTROLLER_SUBCOMMAND.CONTENTS);
                        }
                        break;
                }
            }
            else
            {
                switch (nBtnIndex)
                {
                    case 10:
                    case 11:
                        if (m_bPTZMode == true)
                        {
                            EVT_PTZ_STOP(0, 0);
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        private void Evt_DeviceConnectStatus(bool bConnect)
        {
            if (m_deleEvent != null)
            {
                EventObj evtObj = new EventObj();
                evtObj.m_nCommand = EVENT_TYPE.CTRL_DEVICE;
                ControllerCtrl subItem = new ControllerCtrl();
                subItem.m_nCommand = CONTROLLER_COMMAND.DEVICE_CONNECT_STATUS;
                subItem.m_bConnect = bConnect;
                evtObj.m_lstData.Add(subItem);
                m_deleEvent(evtObj);
            }
        }

		public void Set_3Axis(bool b3Axis)
		{
			m_b3AXIS = b3Axis;
		}

        public bool bConnected { get { return m_bDeviceConnected; } }

        /// <summary>
        /// ControlDeviceMan assigns its OnEvent, which has this signature, to m_deleEvent. The int
        /// result is not used anywhere in this class.
        /// </summary>
        public delegate int DelegateEvent(EventObj EvtObj);

    }
}
