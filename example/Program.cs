// Example host: plays SystemMan, the client's core that loads ControlDeviceMan, and no more.
// Each line of standard input becomes a request or a USB message; every event and response that
// comes back is printed on one line.
using System;
using System.Threading;
using System.Windows.Forms;
using CommonLib;
using CommonLib.Control;
using CommonLib.IManager;
using DllControlDeviceMan;

namespace Example
{
    /// <summary>
    /// This is the end that ControlDeviceMan hands its events and responses to. Its ManType has to
    /// be SystemMan, because the tests expect AcceptInput to refuse an end of type CtrlDeviceMan
    /// with -1.
    /// </summary>
    class SystemManInput : IManInput
    {
        public MAN_TYPE ManType { get { return MAN_TYPE.SystemMan; } }

        public int OnEvent(EventObj EvtObj)
        {
            // Each event and response is read as carrying its ControllerCtrl as the first item of
            // m_lstData.
            ControllerCtrl c = (ControllerCtrl)EvtObj.m_lstData[0];
            Console.WriteLine("event {0} {1} sub={2} x={3} y={4} z={5} index={6} mode={7} target={8} jog={9} shuttle={10} hour={11} minute={12} connect={13}",
                EvtObj.m_nCommand, c.m_nCommand, c.m_nSubCommand, c.m_nX, c.m_nY, c.m_nZ, c.m_nIndex, c.m_nMode,
                c.m_nTargetMode, c.m_nJog, c.m_nShuttle, c.m_nHour, c.m_nMinute, c.m_bConnect);
            return 0;
        }

        public int OnResponse(RequestObj ResObj)
        {
            ControllerCtrl c = (ControllerCtrl)ResObj.m_lstData[0];
            Console.WriteLine("response {0} connect={1}", c.m_nCommand, c.m_bConnect);
            return 0;
        }
    }

    static class Program
    {
        static ControlDeviceMan m_Man = new ControlDeviceMan();

        static void Main()
        {
            m_Man.AcceptInput(new SystemManInput());

            // The devices' timers tick on this thread only, so each line is carried out here.
            Control ui = new Control();
            // Reading Handle creates the window handle here, on the thread that will run the
            // message loop. BeginInvoke from the input thread needs that handle, and it runs each
            // posted call on this thread.
            IntPtr hWnd = ui.Handle;
            Thread input = new Thread(() =>
            {
                string line;
                // The loop ends at the end of input or at quit. Lines are trimmed, so blanks
                // around a verb don't matter.
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                    ui.BeginInvoke(new Action<string>(Execute), line.Trim());
                // Quit is posted after every line, so it runs only once the lines before it have
                // been carried out.
                ui.BeginInvoke(new Action(Quit));
            });
            // As a background thread, a reader still blocked in ReadLine does not keep the process
            // alive after the loop ends.
            input.IsBackground = true;
            input.Start();

            // Runs a message loop with no form until Quit calls ExitThread.
            Application.Run();
        }

        static void Quit()
        {
            // The manager is released and disposed on the loop's thread, before the loop stops.
            m_Man.Release();
            m_Man.Dispose();
            Application.ExitThread();
        }

        static CONTROLLER_MODEL? Model(string strName)
        {
            switch (strName)
            {
                case "SPC_2000": return CONTROLLER_MODEL.CONTROLLER_SPC_2000;
                case "T8310": return CONTROLLER_MODEL.CONTROLLER_Touch_8310;
                case "SPC_7000": return CONTROLLER_MODEL.CONTROLLER_SPC_7000;
            }
            return null;
        }

        static void Execute(string line)
        {
            string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string verb = w.Length > 0 ? w[0] : "";
            // An unknown model name gives null, which makes select and reconnect fall through to
            // unknown command.
            CONTROLLER_MODEL? model = w.Length > 1 ? Model(w[1]) : null;

            ControllerCtrl ctrl = new ControllerCtrl();
            RequestObj req = new RequestObj();
            req.m_nCommand = REQUEST_TYPE.CTRL_DEVICE;
            req.m_lstData.Add(ctrl);

            if (verb == "select" && model != null && (w.Length == 2 || (w.Length == 3 && w[2] == "off")))
            {
                ctrl.m_nCommand = CONTROLLER_COMMAND.MODEL_SELECT;
                ctrl.m_nModel = model.Value;
                // "select MODEL" enables that model; "select MODEL off" sends the same command
                // with m_bEnable false.
                ctrl.m_bEnable = w.Length == 2;
            }
            else if (verb == "status" && w.Length == 1)
            {
                ctrl.m_nCommand = CONTROLLER_COMMAND.GET_DEVICE_CONNECT_STATUS;
                // Only status pushes a requestor, so only its answer comes back to OnResponse; the
                // other requests go out with an empty requestor stack.
                req.PushRequestor(MAN_TYPE.SystemMan);
            }
            else if (verb == "3axis" && w.Length == 1)
                ctrl.m_nCommand = CONTROLLER_COMMAND.SELECT_3AXIS;
            else if (verb == "joystick" && w.Length == 1)
                ctrl.m_nCommand = CONTROLLER_COMMAND.SELECT_JOYSTICK;
            else if (verb == "reconnect" && model != null && w.Length == 2)
            {
                ctrl.m_nCommand = CONTROLLER_COMMAND.RECONNECT;
                ctrl.m_nModel = model.Value;
            }
            else if (line == "usb arrival" || line == "usb removal")
            {
                // A usb line is handed to the manager as a WM_DEVICECHANGE wParam value and sends
                // no request.
                m_Man.OnUsbConnectionChanged((int)(w[1] == "arrival" ? DBT_Msg.DBT_DEVICEARRIVAL : DBT_Msg.DBT_DEVICEREMOVECOMPLETE));
                return;
            }
            else
            {
                Console.WriteLine("unknown command: {0}", line);
                return;
            }

            m_Man.Request(ref req);
        }
    }
}
