/*
 * Acts as the controller-device manager under SystemMan. It keeps one selected controller model
 * and its device object (SPC_2000, T8310 or SPC_7000), creates and disposes those objects on
 * request, and relays their input to SystemMan. Requests from SystemMan arrive through
 * ISystemInputSink, which calls Request here, and Request dispatches the ControllerCtrl command.
 * Devices report back by calling OnEvent through the m_deleEvent delegate set when they are
 * created, and CTRL_DEVICE events go on to m_ISystemSink. That sink is set only by AcceptInput, so
 * until a SystemMan input has been accepted, events and replies get CONNECT_ERROR. USB arrival and
 * removal notices and the SPC_7000 connection-lost handler create or tear down the SPC_7000
 * outside the request path.
 */
using CommonLib;
using CommonLib.IManager;
using CommonLib.Control;
using LogLib;

namespace DllControlDeviceMan
{
    /// <summary>
    /// 상위 - SystemMan
    /// </summary>
    public class ControlDeviceMan : BaseMan
    {
        /// <summary>
        /// Sink toward SystemMan, used for both events and responses. It is null until AcceptInput
        /// receives a SystemMan input, and each later SystemMan input replaces it.
        /// </summary>
        IManInputSink m_ISystemSink = null;

        /// <summary>
        /// m_nModel returns to CONTROLLER_NONE when the controller is disabled.
        /// </summary>
        CONTROLLER_MODEL m_nModel = CONTROLLER_MODEL.CONTROLLER_NONE;
        /// <summary>
        /// Every MODEL_SELECT request sets this first. While it is false, connect-status queries
        /// are answered as not connected, whatever device objects exist.
        /// </summary>
        bool m_bEnable = false;

        /// <summary>
        /// One device object per model. Set_ControllerModel_Enable disposes the other two before
        /// creating the selected one, and ReleaseDeviceModule nulls each after Dispose, so null
        /// means no live instance.
        /// </summary>
        SPC_2000 m_deviceSPC = null;
        T8310 m_deviceT8310 = null;
        SPC_7000 m_devSPC7000 = null;

        public ControlDeviceMan()
        {
            m_nManType = MAN_TYPE.CtrlDeviceMan;
            // The sink made here is registered with the base class but not stored in
            // m_ISystemSink, so it does not make OnEvent or OnResponseEx usable; only AcceptInput
            // does that.
            IManInputSink SystemSink = new ISystemInputSink(this);
            AddInputSink(SystemSink);
        }

        ~ControlDeviceMan()
        {
            Dispose();
        }

        public void Dispose()
        {
            // With false, ReleaseDeviceModule disposes and nulls all three devices whatever model
            // is passed, and the SPC_7000 sends a disconnected status first.
            ReleaseDeviceModule(CONTROLLER_MODEL.CONTROLLER_NONE, false);
        }

        public void Release()
        {
            // Only stops the SPC_7000 read thread. The device objects and the selected model are
            // left as they are, so Dispose is still needed to free them.
            if (m_devSPC7000 != null)
                m_devSPC7000.ReadThreadStop();

        }


        /// <summary>
        /// The argument is compared with DBT_Msg device-change values. Any other value does
        /// nothing, not even a log line.
        /// </summary>
        public void OnUsbConnectionChanged(int bConnectinoState)
        {
            if (bConnectinoState ==  (int) DBT_Msg.DBT_DEVICEREMOVECOMPLETE)
            {
                if (m_devSPC7000 != null)
                {
                    // The instance is released only when SPC_7000 is the selected model and it
                    // reports that it is no longer connected, so removing some other USB device
                    // leaves a connected SPC_7000 running.
                    if (m_nModel == CONTROLLER_MODEL.CONTROLLER_SPC_7000 && m_devSPC7000.IsConnected() == false)
                    {
                        if (m_devSPC7000 != null)
                            m_devSPC7000.ReadThreadStop();
                        // With false, every instance is released, but m_nModel stays SPC_7000.
                        // That is what lets the arrival branch below recreate the device when it
                        // is plugged back in.
                        ReleaseDeviceModule(CONTROLLER_MODEL.CONTROLLER_SPC_7000, false);
                    }
                } 
                LogManager.OutputDebugString(LogType.LOG_SERIAL, this, string.Format("OnUsbConnectionChanged DbtDeviceremovecomplete"));
            }
            else if (bConnectinoState == (int) DBT_Msg.DBT_DEVICEARRIVAL)
            {
                if (m_nModel == CONTROLLER_MODEL.CONTROLLER_SPC_7000)
                {
                    if (m_devSPC7000 == null)
                    {
                        m_devSPC7000 = new SPC_7000();
                        m_devSPC7000.m_deleEvent = this.OnEvent;

                        m_devSPC7000.AddConnectionLostEventHandler(new System.EventHandler(ConnectionLostMsg));
                        m_devSPC7000.Evt_DeviceConnectStatus(true);
                    }
                }
                LogManager.OutputDebugString(LogType.LOG_SERIAL, this, string.Format("OnUsbConnectionChanged DbtDevicearrival"));
            }
        }
        public override int Request(ref RequestObj ReqObj)
        {
            // Only CTRL_DEVICE requests carrying at least one item are handled, and the first item
            // is read as a ControllerCtrl. The return value is 0 in every case, including ignored
            // commands, so callers can't tell a handled request from a dropped one.
            if (ReqObj.m_nCommand == REQUEST_TYPE.CTRL_DEVICE && ReqObj.m_lstData.Count > 0)
            {
                ControllerCtrl ctrl = (ControllerCtrl)ReqObj.m_lstData[0];
                switch (ctrl.m_nCommand)
                {
                    case CONTROLLER_COMMAND.MODEL_SELECT:
                        Set_ControllerModel_Enable(ctrl.m_nModel, ctrl.m_bEnable);
                        break;
                    case CONTROLLER_COMMAND.GET_DEVICE_CONNECT_STATUS:
                        Req_Get_Connect_Status(ReqObj);
                        break;
                    case CONTROLLER_COMMAND.RECONNECT:
                        Reconnect_ControllerModel(ctrl.m_nModel);
                        break;
                    case CONTROLLER_COMMAND.SELECT_3AXIS:
                        Set_3AXIS(true);
                        break;
					case CONTROLLER_COMMAND.SELECT_JOYSTICK:
                        Set_3AXIS(false);
                        break;
                    case CONTROLLER_COMMAND.CHANGE_MODE:
                        break;
                }
            }

            return 0;
        }

        public override int OnResponse(RequestObj ResObj)
        {
            return OnResponseEx(ResObj);
        }

        /// <summary>
        /// Devices call this through m_deleEvent for every input they report. Only CTRL_DEVICE
        /// events are passed on; other types return 0 without being forwarded.
        /// </summary>
        public override int OnEvent(EventObj EvtObj)
        {
            // Without a SystemMan sink there is nowhere to send the event, so it is refused with
            // CONNECT_ERROR.
            if (m_ISystemSink == null) return (int)MESSAGE_ERROR.CONNECT_ERROR;

            EVENT_TYPE Command = EvtObj.m_nCommand;
            switch (Command)
            {
                case EVENT_TYPE.CTRL_DEVICE:
                    return OnEventEx(EvtObj);
            }

            return 0;
        }

        /// <summary>
        /// When enabled, a response is sent only if the selected model's instance exists. With no
        /// instance, or with CONTROLLER_NONE, the requester gets no answer. When disabled, the
        /// answer is always "not connected".
        /// </summary>
        private void Req_Get_Connect_Status(RequestObj ReqObj )
        {
            if (m_bEnable)
            {
                if (ReqObj.m_lstData.Count > 0)
                {
                    ControllerCtrl ctrl = (ControllerCtrl)ReqObj.m_lstData[0];
                    // The reply reuses the request: m_bConnect is written into the caller's own
                    // ControllerCtrl, and the same RequestObj is sent back through OnResponse.
                    switch (m_nModel)
                    {
                        case CONTROLLER_MODEL.CONTROLLER_SPC_2000:
                            if (m_deviceSPC != null)
                            {
                                ctrl.m_bConnect = m_deviceSPC.bConnected;
                                OnResponse(ReqObj);
                            }
                            break;
                        case CONTROLLER_MODEL.CONTROLLER_Touch_8310:
                            if (m_deviceT8310 != null)
                            {
                                ctrl.m_bConnect = m_deviceT8310.bConnected;
                                OnResponse(ReqObj);
                            }
                            break;
                        case CONTROLLER_MODEL.CONTROLLER_SPC_7000:
                            if (m_devSPC7000 != null)
                            {
                                ctrl.m_bConnect = m_devSPC7000.bConnected;
                                OnResponse(ReqObj);
                            }
                            break;
                        case CONTROLLER_MODEL.CONTROLLER_NONE :
                            break;
                    }
                }
            }
            else
            {
                if (ReqObj.m_lstData.Count > 0)
                {
                    ControllerCtrl ctrl = (ControllerCtrl)ReqObj.m_lstData[0];
                    ctrl.m_bConnect = false;
                    OnResponse(ReqObj);
                }
            }

        }

        /// <summary>
        /// The choice here decides which device object exists. Example: with T8310 selected,
        /// enabling SPC_2000 disposes the T8310 and any SPC_7000, sets m_nModel and creates a new
        /// SPC_2000. Disabling, with any model, disposes all three and resets m_nModel.
        /// </summary>
        private void Set_ControllerModel_Enable(CONTROLLER_MODEL nModel, bool bEnable)
        {
            m_bEnable = bEnable;

            if (bEnable == false)
            {
                // The read thread is stopped only when the current model is SPC_7000, and before
                // ReleaseDeviceModule disposes it.
                if (m_nModel == CONTROLLER_MODEL.CONTROLLER_SPC_7000)
                {
                    if (m_devSPC7000 != null)
                    {
                        m_devSPC7000.ReadThreadStop();
                    }
                }

                ReleaseDeviceModule(nModel, bEnable);
                m_nModel = CONTROLLER_MODEL.CONTROLLER_NONE;
            }
            else
            {
                // Selecting the model already in m_nModel returns at once, even when its instance
                // was released by a USB removal or a lost connection. For SPC_7000 the arrival
                // path then creates the instance.
                if (m_nModel == nModel) return;

                switch (nModel)
                {
                    case CONTROLLER_MODEL.CONTROLLER_SPC_2000:
                        // With bEnable true, the other of SPC_2000/T8310 and the SPC_7000 are
                        // disposed, so only a leftover instance of the same kind can survive.
                        ReleaseDeviceModule(nModel, bEnable);
                        ReleaseDeviceModule(CONTROLLER_MODEL.CONTROLLER_SPC_7000, bEnable);

                        if (m_deviceSPC == null)
                        {
                            m_nModel = nModel;
                            m_deviceSPC = new SPC_2000();
                            m_deviceSPC.m_deleEvent = this.OnEvent;
                        }
                        break;
                    case CONTROLLER_MODEL.CONTROLLER_Touch_8310:
                        ReleaseDeviceModule(nModel, bEnable);
                        ReleaseDeviceModule(CONTROLLER_MODEL.CONTROLLER_SPC_7000, bEnable);

                        if (m_deviceT8310 == null)
                        {
                            m_nModel = nModel;
                            m_deviceT8310 = new T8310();
                            m_deviceT8310.m_deleEvent = this.OnEvent;
                        }
                        break;
                    case CONTROLLER_MODEL.CONTROLLER_SPC_7000:
                        // m_nModel is set even when an instance already exists. Unlike the arrival
                        // path, no connect status is reported here. Naming SPC_2000 disposes the
                        // T8310 and naming T8310 the SPC_2000.
                        ReleaseDeviceModule(CONTROLLER_MODEL.CONTROLLER_SPC_2000, bEnable);
                        ReleaseDeviceModule(CONTROLLER_MODEL.CONTROLLER_Touch_8310, bEnable);
                        m_nModel = nModel;
                        if (m_devSPC7000 == null)
                        {
                            m_devSPC7000 = new SPC_7000();
                            m_devSPC7000.AddConnectionLostEventHandler(new System.EventHandler(ConnectionLostMsg));
                            m_devSPC7000.m_deleEvent = this.OnEvent;
                        }
                        break;
                    case CONTROLLER_MODEL.CONTROLLER_NONE :
                        break;
                }
            }
        }

        /// <summary>
        /// Raised by the SPC_7000 when it loses its connection. It stops the read thread and
        /// releases every device with false. m_nModel is not reset, so a later USB arrival
        /// recreates the SPC_7000. Exceptions during teardown are only logged with their stack
        /// trace.
        /// </summary>
        private void ConnectionLostMsg(object sender, System.EventArgs e)
        {
            try
            {
                if (m_devSPC7000 != null)
                {
                    m_devSPC7000.ReadThreadStop();
                }
                ReleaseDeviceModule(CONTROLLER_MODEL.CONTROLLER_SPC_7000, false);
            }
            catch (System.Exception ex)
            {
                LogManager.OutputDebugString(LogType.LOG_SERIAL, this, string.Format("ConnectionLostMsg : {0}", ex.StackTrace));
            }
        }


        /// <summary>
        /// Forwards the axis mode to the current model's instance; with CONTROLLER_NONE or no
        /// instance, nothing happens. The choice is not stored here, so a device created later
        /// starts with its own default, which for SPC_2000 is joystick (false).
        /// </summary>
        private void Set_3AXIS(bool b3Axis)
        {
            switch (m_nModel)
            {
                case CONTROLLER_MODEL.CONTROLLER_SPC_2000:
                    if (m_deviceSPC != null)
                    {
                        m_deviceSPC.Set_3Axis(b3Axis);
                    }
                    break;
                case CONTROLLER_MODEL.CONTROLLER_Touch_8310:
                    if (m_deviceT8310 != null)
                    {
                        m_deviceT8310.Set_3Axis(b3Axis);
                    }
                    break;
                case CONTROLLER_MODEL.CONTROLLER_SPC_7000:
                    if (m_devSPC7000 != null)
                    {
                        m_devSPC7000.Set_3Axis(b3Axis);
                    }
                    break;
            }
        }

        /// <summary>
        /// Only the T8310 has a reconnect action; requests for other models do nothing. The
        /// SPC_2000 retries on its own through its 5 s connect timer.
        /// </summary>
        private void Reconnect_ControllerModel(CONTROLLER_MODEL nModel)
        {
            switch (nModel)
            {
                case CONTROLLER_MODEL.CONTROLLER_SPC_2000 :
                    break;
                case CONTROLLER_MODEL.CONTROLLER_Touch_8310 :
                    if (m_deviceT8310 != null)
                    {
                        m_deviceT8310.ReconnectDevice();
                    }
                    break;
                case CONTROLLER_MODEL.CONTROLLER_SPC_7000:
                    break;
            }
        }

        /// <summary>
        /// With false, all three instances are disposed and nulled. With true, a device is disposed
        /// depending on nModel: enabling SPC_2000 disposes the T8310, enabling T8310 disposes the
        /// SPC_2000, and naming SPC_7000 stops the read thread and disposes the SPC_7000 itself.
        /// </summary>
        private void ReleaseDeviceModule(CONTROLLER_MODEL nModel, bool bEnable)
        {
            if (bEnable == false)
            {
                if (m_deviceSPC != null)
                {
                    m_deviceSPC.Dispose();
                    m_deviceSPC = null;
                }

                if (m_deviceT8310 != null)
                {
                    m_deviceT8310.Dispose();
                    m_deviceT8310 = null;
                }

                if (m_devSPC7000 != null)
                {
                    // The disconnected status is sent before Dispose, while the instance is still
                    // usable. This branch does not stop the read thread; callers that stop it do
                    // so before calling here.
                    m_devSPC7000.Evt_DeviceConnectStatus(false);
                    m_devSPC7000.Dispose();
                    m_devSPC7000 = null;
                }
            }
            else
            {
                switch (nModel)
                {
                    case CONTROLLER_MODEL.CONTROLLER_SPC_2000 :
                        if (m_deviceT8310 != null)
                        {
                            m_deviceT8310.Dispose();
                            m_deviceT8310 = null;
                        }
                        break;
                    case CONTROLLER_MODEL.CONTROLLER_Touch_8310 :
                        if (m_deviceSPC != null)
                        {
                            m_deviceSPC.Dispose();
                            m_deviceSPC = null;
                        }
                        break;
                    case CONTROLLER_MODEL.CONTROLLER_SPC_7000:
                        if (m_devSPC7000 != null)
                        {
                            m_devSPC7000.ReadThreadStop();
                            m_devSPC7000.Evt_DeviceConnectStatus(false);
                            m_devSPC7000.Dispose();
                            m_devSPC7000 = null;
                        }
                        break;
                }
            }
        }

        private int OnEventEx(EventObj EvtObj)
        {
            IManInputSink Device = m_ISystemSink;

            if (m_ISystemSink == null)
                return (int)MESSAGE_ERROR.NOT_CONNECTED_ERROR;

            return Device.OnEvent(EvtObj);
        }

        private int RequestEx(ref RequestObj ReqObj, uint nUID)
        {
            return 0;
        }

        public override int OnResponseEx(RequestObj ResObj)
        {

            MAN_TYPE Type = MAN_TYPE.NO_MAN;
            // Type starts as NO_MAN and is filled by PopRequestor. Only replies whose requestor is
            // SystemMan reach the sink; anything else gets CONNECT_ERROR.
            ResObj.PopRequestor(ref Type);

            if (m_ISystemSink != null && Type == MAN_TYPE.SystemMan)
                return m_ISystemSink.OnResponse(ResObj);

            return (int)MESSAGE_ERROR.CONNECT_ERROR;
        }

        public override int AcceptInput(IManInput Input)
        {


            // Only a SystemMan input is accepted: a new sink is created, registered, stored in
            // m_ISystemSink and handed the input. Each further SystemMan input replaces the stored
            // sink and registers one more. Any other manager type returns -1.
            switch (Input.ManType)
            {
                case MAN_TYPE.SystemMan:
                    m_ISystemSink = new ISystemInputSink(this);
                    AddInputSink(m_ISystemSink);
                    m_ISystemSink.AcceptInput(Input);
                    break;
                default:
                    return -1;
            }

            return 0;
        }

        public override int StartService()
        {
            return 0;
        }

        public override int StopService()
        {
            return 0;
        }
    }

    /// <summary>
    /// Links this manager to SystemMan. It identifies itself as CtrlDeviceMan with SystemMan as its
    /// destination, and its Request passes incoming requests straight to the owning manager's
    /// Request.
    /// </summary>
    class ISystemInputSink : IManInputSink
    {
        public ISystemInputSink(BaseMan baseMan)
            : base()
        {
            m_nManType = MAN_TYPE.CtrlDeviceMan;
            m_nDestManType = MAN_TYPE.SystemMan;
            m_BaseMan = baseMan;
        }

        public override int Request(ref RequestObj ReqObj) { return m_BaseMan.Request(ref ReqObj); }
    }
}
