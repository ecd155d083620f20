/*
 * Turns a Keys value into the character it would type under the current keyboard and modifier
 * state, and offers modifier tests and a modifier bitmask for KeyEventArgs.
 */
using System.Text;
using System.Windows.Forms;
using PelreLia.Util;

namespace PelreLia.App
{
    internal static class KeyEventExtensions
    {
        public static char GetKeyChar(this Keys key)
        {
            char keyChar = '\0';

            var virtualKey = key;
            // One byte per virtual-key code; the high bit (0x80) marks a key as pressed, which is
            // how Shift is forced on below.
            var keyboardState = new byte[256];
            Win32.GetKeyboardState(keyboardState);
            // For Mono, where that state is read live from X: a Shift already released when the
            // key is handled (typed by a program) still counts, as of the key's own event.
            if ((Control.ModifierKeys & Keys.Shift) != 0) keyboardState[(int)Keys.ShiftKey] |= 0x80;

            var scanCode = Win32.MapVirtualKey((uint)virtualKey, Win32.MapType.MAPVK_VK_TO_VSC);
            var stringBuilder = new StringBuilder(2);

            // Results of -1 and 0 leave '\0'; a result of 1 or more takes the first character
            // written to the two-char buffer, so any second character is dropped.
            switch (Win32.ToUnicode((uint)virtualKey, scanCode, keyboardState, stringBuilder, stringBuilder.Capacity, 0))
            {
                case -1:
                    break;
                case 0:
                    break;
                case 1:
                    keyChar = stringBuilder[0];
                    break;
                default:
                    keyChar = stringBuilder[0];
                    break;
            }

            return keyChar;
        }

        public static bool ControlOnly(this KeyEventArgs e)
        {
            return e.Control && !e.Shift && !e.Alt;
        }

        public static bool ShiftOnly(this KeyEventArgs e)
        {
            return !e.Control && e.Shift && !e.Alt;
        }

        public static bool ControlShift(this KeyEventArgs e)
        {
            return e.Control && e.Shift && !e.Alt;
        }

        public static int Modifiers(this KeyEventArgs e)
        {
            // Control=4, Alt=2, Shift=1; for example Ctrl+Shift gives 5 and Alt alone gives 2.
            return (e.Control ? 4 : 0) | (e.Alt ? 2 : 0) | (e.Shift ? 1 : 0);
        }
    }
}
