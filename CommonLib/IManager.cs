using System.Collections.Generic;

namespace CommonLib.IManager
{
    /// <summary>
    /// The end of another manager that AcceptInput receives.
    /// </summary>
    public interface IManInput
    {
        MAN_TYPE ManType { get; }
        int OnEvent(EventObj EvtObj);
        int OnResponse(RequestObj ResObj);
    }

    /// <summary>
    /// A manager of the client. Requests come in through Request, responses and events go out
    /// through the sinks of the managers it accepted.
    /// </summary>
    public abstract class BaseMan
    {
        public MAN_TYPE m_nManType = MAN_TYPE.NO_MAN;

        protected List<IManInputSink> m_lstInputSink = new List<IManInputSink>();

        public void AddInputSink(IManInputSink Sink)
        {
            m_lstInputSink.Add(Sink);
        }

        public abstract int Request(ref RequestObj ReqObj);
        public abstract int OnResponse(RequestObj ResObj);
        public abstract int OnResponseEx(RequestObj ResObj);
        public abstract int OnEvent(EventObj EvtObj);
        public abstract int AcceptInput(IManInput Input);
        public abstract int StartService();
        public abstract int StopService();
    }

    /// <summary>
    /// Joins a manager (m_BaseMan, of m_nManType) to the manager of m_nDestManType. Events and
    /// responses go to the end that AcceptInput kept; requests go to the owning manager.
    /// </summary>
    public abstract class IManInputSink
    {
        public MAN_TYPE m_nManType = MAN_TYPE.NO_MAN;
        public MAN_TYPE m_nDestManType = MAN_TYPE.NO_MAN;
        public BaseMan m_BaseMan = null;

        protected IManInput m_Input = null;

        public void AcceptInput(IManInput Input)
        {
            m_Input = Input;
        }

        public int OnEvent(EventObj EvtObj)
        {
            return m_Input.OnEvent(EvtObj);
        }

        public int OnResponse(RequestObj ResObj)
        {
            return m_Input.OnResponse(ResObj);
        }

        public abstract int Request(ref RequestObj ReqObj);
    }
}
