/*
 * Declares the values that the managers and controller models share. A RequestObj is tagged with
 * REQUEST_TYPE and stacks MAN_TYPE requestors, and an EventObj is tagged with EVENT_TYPE. The
 * ControllerCtrl that either one carries names its action with CONTROLLER_COMMAND and, where
 * needed, with a CONTROLLER_SUBCOMMAND, CONTROLLER_MODE or CONTROLLER_TARGET_MODE. Manager calls
 * return MESSAGE_ERROR values, and DBT_Msg values are passed as int when USB devices come and go.
 */
namespace CommonLib
{
    /// <summary>
    /// Managers of the client. A request carries the stack of managers it passed through.
    /// </summary>
    public enum MAN_TYPE
    {
        /// <summary>
        /// PopRequestor gives NO_MAN when the requestor stack is empty, and BaseMan and
        /// IManInputSink start with this type until it is set.
        /// </summary>
        NO_MAN,
        SystemMan,
        CtrlDeviceMan
    }

    public enum MESSAGE_ERROR
    {
        /// <summary>
        /// Starting at 1 keeps every error apart from 0, which the tests expect for success. The
        /// tests expect CONNECT_ERROR from OnEvent before any end is joined, and from OnResponseEx
        /// when the requestor is CtrlDeviceMan.
        /// </summary>
        CONNECT_ERROR = 1,
        NOT_CONNECTED_ERROR
    }

    public enum REQUEST_TYPE
    {
        CTRL_DEVICE
    }

    /// <summary>
    /// Every controller model reports the same kind of event: the three names are one value.
    /// </summary>
    public enum EVENT_TYPE
    {
        CTRL_DEVICE,
        CW_CONTROLLER_EVENT = CTRL_DEVICE,
        EVENT_JOYSTICK = CTRL_DEVICE
    }

    /// <summary>
    /// Windows' WM_DEVICECHANGE wParam values.
    /// </summary>
    public enum DBT_Msg
    {
        /// <summary>
        /// The example host and the tests cast these to int for OnUsbConnectionChanged.
        /// </summary>
        DBT_DEVICEARRIVAL = 0x8000,
        DBT_DEVICEREMOVECOMPLETE = 0x8004
    }

    public enum CONTROLLER_MODEL
    {
        CONTROLLER_NONE,
        CONTROLLER_SPC_2000,
        CONTROLLER_Touch_8310,
        CONTROLLER_SPC_7000
    }

    public enum CONTROLLER_COMMAND
    {
        /// <summary>
        /// Requests come first. In the tests the plain names such as PTZ_AXIS and
        /// DEVICE_CONNECT_STATUS come from SPC_2000, the CW_ names from SPC_7000 and the EVT_ names
        /// from Touch_8310.
        /// </summary>
        MODEL_SELECT,
        GET_DEVICE_CONNECT_STATUS,
        RECONNECT,
        SELECT_3AXIS,
        SELECT_JOYSTICK,
        CHANGE_MODE,
        PTZ_SYNC,
        PTZ_AXIS,
        PTZ_3AXIS,
        PTZ_ZOOM,
        PTZ_STOP,
        FOCUS_IN,
        FOCUS_OUT,
        PRESET_MOVE,
        SELECT_LAYOUT,
        MOVE_TILE,
        SELECT_SCREEN,
        DEVICE_CONNECT_STATUS,
        CW_CMD_PANTILT,
        CW_CMD_PANTILT_ZOOM,
        CW_CMD_PAN,
        CW_CMD_ZOOM,
        CW_CMD_MOUSE_MOVE,
        CW_CMD_JOG,
        CW_CMD_STOP,
        CW_CMD_ZOOM_STOP,
        CW_CMD_MOUSE_RIGHT_BTN,
        CW_CMD_MOUSE_LEFT_BTN,
        CW_CMD_SHUTTLE,
        CW_CONTROLLER_TILE,
        CW_CTRL_CMD_CONNECT_STATUS,
        CW_CMD_CHANGE_TARGET_MODE,
        CW_CMD_VMCALL,
        CW_CMD_CONCALL,
        CW_CMD_CAMCALL,
        CW_CMD_AUTO_FOCUS,
        CW_CMD_FOCUS_FAR,
        CW_CMD_IRIS_OPEN,
        CW_CMD_ZOOM_OUT,
        CW_CMD_FOCUS_NEAR,
        CW_CMD_IRIS_CLOSE,
        CW_CMD_ZOOM_IN,
        CW_CTRL_CMD_EVENT_RESET,
        CW_CMD_PRESET_MOVE,
        CW_CMD_GROUP_PATTERN,
        CW_CMD_TRACE_PATTERN,
        CW_CMD_RECORDING,
        CW_CMD_L1,
        CW_CMD_PLAYBACK_FORWARD,
        CW_CMD_PLAYBACK_STOP,
        CW_CMD_LIVE_PLAYBACK,
        CW_CMD_MTXCAMCALL,
        CW_CMD_CAPTURE,
        EVT_PTZ_SYNC,
        EVT_PTZ_AXIS,
        EVT_PTZ_THREE,
        EVT_PTZ_ZOOM,
        EVT_PTZ_STOP,
        EVT_PTZ_PRESET,
        EVT_MOUSE_MOVE,
        EVT_MOUSE_LEFT,
        EVT_MOUSE_RIGHT,
        EVT_FOCUS_NEAR,
        EVT_FOCUS_FAR,
        EVT_MOVE_TILE,
        EVT_SELECT_SCREEN,
        EVT_SELECT_LAYOUT,
        EVT_FULL_SCREEN,
        EVT_RESET_ALARMS,
        EVT_SELECT_PATTERN,
        EVT_MEDIA_OPEN,
        EVT_GOTO_TIME,
        EVT_CHANGE_MODE,
        EVT_TURN_JOG,
        EVT_TURN_SHUTTLE,
        EVT_CHANGE_LIVE,
        EVT_BOOKMARK,
        EVT_PLAY_PAUSE,
        EVT_SEEK_AFTER,
        EVT_SEEK_BEFORE,
        EVT_SCREEN_CAPTURE,
        EVT_DEVICE_STATUS,
        EVT_CHANGE_TARGET_MODE
    }

    public enum CONTROLLER_SUBCOMMAND
    {
        NONE,
        NON = NONE,
        UP,
        DOWN,
        LEFT,
        RIGHT,
        MOVE_UP,
        MOVE_DOWN,
        MOVE_LEFT,
        MOVE_RIGHT,
        FULLSCREEN,
        CONTENTS,
        CW_CTRL_SUBCMD_TILE_UP,
        CW_CTRL_SUBCMD_TILE_DOWN,
        CW_CTRL_SUBCMD_TILE_LEFT,
        uPAL_CTRL_SUBCMD_TILE_RIGHT,
        CW_CTRL_SUBCMD_MOUSE_DOWN,
        CW_CTRL_SUBCMD_MOUSE_UP
    }

    /// <summary>
    /// SPC_7000's console mode, the one its mode keys return to, is the mode in which its stick
    /// moves the tile: CW_MODE_SCREEN is another name of it.
    /// </summary>
    public enum CONTROLLER_MODE
    {
        /// <summary>
        /// In the tests SPC_2000 switches to SELECT_LAYOUT_MODE, Touch_8310 switches between
        /// MODE_CONTROL and MODE_MOUSE, and SPC_7000 switches from its console mode to PTZ_MODE.
        /// </summary>
        PTZ_MODE,
        SELECT_LAYOUT_MODE,
        MODE_CONTROL,
        MODE_LAYOUT,
        MODE_MOUSE,
        CW_MODE_CONSOLE,
        CW_MODE_DIGITAL_PTZ,
        CW_MODE_MOUSE,
        CW_MODE_SCREEN = CW_MODE_CONSOLE
    }

    public enum CONTROLLER_TARGET_MODE
    {
        /// <summary>
        /// The tests expect Touch_8310 to step from MEDIA to PICTURE and back when the same key is
        /// pressed again.
        /// </summary>
        MEDIA,
        PICTURE,
        CW_CONTROLLER_CONSOLE_MODE,
        CW_CONTROLLER_VM_MODE
    }
}
