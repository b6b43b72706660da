/*
 * Carries one controller request, response or event between the managers. m_nCommand names the
 * action, and the other fields hold the values that command uses, such as a model, stick axes, an
 * index, a mode, jog, shuttle or a time.
 */
namespace CommonLib.Control
{
    /// <summary>
    /// The item of a controller request or event.
    /// </summary>
    public class ControllerCtrl
    {
        public CONTROLLER_COMMAND m_nCommand;
        public CONTROLLER_SUBCOMMAND m_nSubCommand;
        public CONTROLLER_MODEL m_nModel;
        public bool m_bEnable;
        public bool m_bConnect;
        public int m_nX;
        public int m_nY;
        public int m_nZ;
        public int m_nIndex;
        public CONTROLLER_MODE m_nMode;
        public CONTROLLER_TARGET_MODE m_nTargetMode;
        public int m_nJog;
        public int m_nShuttle;
        public int m_nHour;
        public int m_nMinute;
    }
}
