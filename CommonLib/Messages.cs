using System;
using System.Collections.Generic;

namespace CommonLib
{
    /// <summary>
    /// An event sent up from a manager. m_lstData holds its items, a ControllerCtrl for a
    /// controller event.
    /// </summary>
    public class EventObj
    {
        public EVENT_TYPE m_nCommand;
        public List<object> m_lstData = new List<object>();
    }

    /// <summary>
    /// A request sent down to a manager. Each manager that wants the response pushes itself as
    /// requestor; the response goes back to the last one pushed.
    /// </summary>
    public class RequestObj
    {
        public REQUEST_TYPE m_nCommand;
        public List<object> m_lstData = new List<object>();

        private Stack<MAN_TYPE> m_stkRequestor = new Stack<MAN_TYPE>();

        public void PushRequestor(MAN_TYPE Type)
        {
            m_stkRequestor.Push(Type);
        }

        public void PopRequestor(ref MAN_TYPE Type)
        {
            Type = m_stkRequestor.Count > 0 ? m_stkRequestor.Pop() : MAN_TYPE.NO_MAN;
        }
    }

    public static class Win32API
    {
        /// <summary>
        /// Milliseconds since the system started, wrapping like Windows' GetTickCount.
        /// </summary>
        public static uint GetTickCount()
        {
            return (uint)Environment.TickCount;
        }
    }
}
