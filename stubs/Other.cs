// Stand-in for user32's keybd_event, which does not exist under Mono: it types the key of a
// virtual-key code (digits, point, minus, backspace) into the text box that has the focus, found
// through Application.OpenForms and ActiveControl, at its caret.
using System.Windows.Forms;

namespace Tools
{
    public static class Other
    {
        public static void keybd_event(byte bVk, byte bScan, uint dwFlags, uint dwExtraInfo)
        {
            foreach (Form Open_Form in Application.OpenForms)
            {
                Control Focused = Open_Form;
                while (Focused is ContainerControl && ((ContainerControl)Focused).ActiveControl != null)
                {
                    Focused = ((ContainerControl)Focused).ActiveControl;
                }
                TextBox Box = Focused as TextBox;
                if (Box == null || !Box.Focused)
                {
                    continue;
                }
                string Key = null;
                if (bVk >= 48 && bVk <= 57) Key = ((char)bVk).ToString();
                else if (bVk == 190) Key = ".";
                else if (bVk == 189) Key = "-";
                int Start = Box.SelectionStart;
                if (bVk == 8)
                {
                    if (Box.SelectionLength == 0 && Start > 0)
                    {
                        Box.Text = Box.Text.Remove(Start - 1, 1);
                        Box.SelectionStart = Start - 1;
                    }
                    else if (Box.SelectionLength > 0)
                    {
                        Box.Text = Box.Text.Remove(Start, Box.SelectionLength);
                        Box.SelectionStart = Start;
                    }
                }
                else if (Key != null)
                {
                    Box.Text = Box.Text.Remove(Start, Box.SelectionLength).Insert(Start, Key);
                    Box.SelectionStart = Start + 1;
                }
                return;
            }
        }
    }
}
