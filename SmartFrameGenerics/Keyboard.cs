using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace SmartFrame.Generic
{
  public abstract class Keyboard
  {

    [Flags]
    enum KeyStates
    {
        None = 0,
        Down = 1,
        Toggled = 2
    }

    [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)] static extern short GetKeyState(int keyCode);
    
    static KeyStates GetKeyState(Keys keyForms)
    {
      KeyStates state = KeyStates.None;

      int keyCode = (int)keyForms;
      // Keys.Alt is a modifier flag and not a virtual-key code, so it is mapped to the Menu key
      // code.
      if (Keys.Alt == keyForms)
      {
        keyCode = 0x12;
      }
      
      short retVal = GetKeyState(keyCode);

      // If the high-order bit is 1, the key is down
      // otherwise, it is up.
      if ((retVal & 0x8000) == 0x8000)
        state |= KeyStates.Down;

      // If the low-order bit is 1, the key is toggled.
      if ((retVal & 1) == 1)
        state |= KeyStates.Toggled;

      return state;
    }

    public static bool IsKeyDown(Keys key)
    {
      // Reads the keyboard state as seen by the calling thread's message queue, not the live
      // hardware state.
      return KeyStates.Down == (GetKeyState(key) & KeyStates.Down);
    }

    public static bool IsKeyToggled(Keys key)
    {
      // Toggled is the lock state for keys like Caps Lock.
      return KeyStates.Toggled == (GetKeyState(key) & KeyStates.Toggled);
    }
  }
}
