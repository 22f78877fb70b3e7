/*
 * Code-behind for a setup page whose text boxes type the plus and minus keys as whatever character
 * the current keyboard layout produces for them. The character is found through user32 calls.
 */
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows.Input;
using Privobex.BuildMaster.Setup.Properties;
using Privobex.Installer;
using Privobex.Installer.UI;
using Privobex.Installer.UI.Windows;
using Microsoft.Win32;

namespace Privobex.BuildMaster.Setup.UI
{
    public partial class BackupDatabasePage : InstallerPageBase
    {
        public BackupDatabasePage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Only the numpad and OEM plus and minus keys are handled, and every other key passes
        /// through untouched.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Subtract:
                case Key.Add:
                case Key.OemMinus:
                case Key.OemPlus:
                    var ch = GetCharFromKey(e.Key);
                    if (ch != null)
                    {
                        var txt = (TextBox)sender;
                        // The character replaces any selection, and the caret then moves one
                        // further with nothing selected. Marking the event handled stops default
                        // key processing from acting as well.
                        txt.SelectedText = ch.ToString();
                        txt.Select(txt.CaretIndex + 1, 0);
                        e.Handled = true;
                    }
                    break;
            }
        }
        private static char? GetCharFromKey(Key key)
        {
            // Translates a key using the current layout and modifier state: WPF key to virtual
            // key, virtual key to scan code, then ToUnicode into a two-character buffer.
            var vk = KeyInterop.VirtualKeyFromKey(key);
            var keyboardState = new byte[256];
            NativeMethods.GetKeyboardState(keyboardState); 

            uint scanCode = NativeMethods.MapVirtualKey((uint)vk, MapType.MAPVK_VK_TO_VSC);
            StringBuilder stringBuilder = new StringBuilder(2);

            int result = NativeMethods.ToUnicode((uint)vk, scanCode, keyboardState, stringBuilder, stringBuilder.Capacity, 0);
            // ToUnicode returns zero when the key yields no character and a negative value for a
            // dead key, and both cases give null.
            if (result < 1)
                return null;

            return stringBuilder[0];
        }

        private enum MapType : uint
        {
            MAPVK_VK_TO_VSC = 0x0,
            MAPVK_VSC_TO_VK = 0x1,
            MAPVK_VK_TO_CHAR = 0x2,
            MAPVK_VSC_TO_VK_EX = 0x3,
        }

        /// <summary>
        /// P/Invoke declarations for user32. The StringBuilder is marshalled as a wide string so
        /// ToUnicode can write UTF-16 characters into it.
        /// </summary>
        private static class NativeMethods
        {
            [System.Runtime.InteropServices.DllImport("user32.dll")]
            public static extern int ToUnicode(
                uint wVirtKey,
                uint wScanCode,
                byte[] lpKeyState,
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            System.Text.StringBuilder pwszBuff,
                int cchBuff,
                uint wFlags);

            [System.Runtime.InteropServices.DllImport("user32.dll")]
            public static extern bool GetKeyboardState(byte[] lpKeyState);

            [System.Runtime.InteropServices.DllImport("user32.dll")]
            public static extern uint MapVirtualKey(uint uCode, MapType uMapType);
        } 
    }
}
