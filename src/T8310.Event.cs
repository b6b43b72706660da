/*
 * Subscribes the T8310 class's handler methods to the events of its joystick, keypad and jog dial,
 * or unsubscribes them, with one Init method per device. The joystick feeds moves, buttons and
 * status changes, the keypad feeds only buttons, and the jog dial feeds jog, shuttle and buttons.
 * Subscriptions add up, so a second true call without a false between them would deliver every
 * device event twice.
 */
using AxisJoystickModuleLib;

namespace DllControlDeviceMan
{
    partial class T8310
    {
        #region Device Events
        /// <summary>
        /// true attaches the handlers of T8310.cs to the device, false detaches them. A device that
        /// is not open is skipped.
        /// </summary>
        void InitJoystickEvent(bool bInit)
        {
            if (m_Joystick == null) return;

            if (bInit)
            {
                m_Joystick.JoystickMove += new JoystickMoveEventHandler(m_Joystick_JoystickMove);
                m_Joystick.ButtonDown += new ButtonEventHandler(m_Joystick_ButtonDown);
                m_Joystick.ButtonUp += new ButtonEventHandler(m_Joystick_ButtonUp);
                m_Joystick.StatusChange += new StatusChangeEventHandler(m_Joystick_StatusChange);
            }
            else
            {
                // Removing through a new delegate works because delegates that wrap the same
                // method on the same instance compare equal. Removing a handler that was never
                // added does nothing.
                m_Joystick.JoystickMove -= new JoystickMoveEventHandler(m_Joystick_JoystickMove);
                m_Joystick.ButtonDown -= new ButtonEventHandler(m_Joystick_ButtonDown);
                m_Joystick.ButtonUp -= new ButtonEventHandler(m_Joystick_ButtonUp);
                m_Joystick.StatusChange -= new StatusChangeEventHandler(m_Joystick_StatusChange);
            }
        }

        void InitKeyPadEvent(bool bInit)
        {
            if (m_Keypad == null) return;

            if (bInit)
            {
                m_Keypad.ButtonDown += new ButtonEventHandler(m_Keypad_ButtonDown);
                m_Keypad.ButtonUp += new ButtonEventHandler(m_Keypad_ButtonUp);
            }
            else
            {
                m_Keypad.ButtonDown -= new ButtonEventHandler(m_Keypad_ButtonDown);
                m_Keypad.ButtonUp -= new ButtonEventHandler(m_Keypad_ButtonUp);
            }
        }

        void InitJogDialEvent(bool bInit)
        {
            if (m_Jogdial == null) return;

            if (bInit)
            {
                m_Jogdial.ShuttleMove += new DialEventHandler(m_Jogdial_ShuttleMove);
                m_Jogdial.JogMove += new DialEventHandler(m_Jogdial_JogMove);
                m_Jogdial.ButtonDown += new ButtonEventHandler(m_Jogdial_ButtonDown);
                m_Jogdial.ButtonUp += new ButtonEventHandler(m_Jogdial_ButtonUp);
            }
            else
            {
                m_Jogdial.ShuttleMove -= new DialEventHandler(m_Jogdial_ShuttleMove);
                m_Jogdial.JogMove -= new DialEventHandler(m_Jogdial_JogMove);
                m_Jogdial.ButtonDown -= new ButtonEventHandler(m_Jogdial_ButtonDown);
                m_Jogdial.ButtonUp -= new ButtonEventHandler(m_Jogdial_ButtonUp);
            }
        }
        #endregion
    }
}
