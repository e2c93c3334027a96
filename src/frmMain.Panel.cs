using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TSG
{
    public partial class frmMain
    {
        #region Second-level panels

        private Panel Visible_Second_Function_Button_Panel()
        {
            return pnlFunction_Button.Concat(pnlSecondFunction_Button).Concat(pnlSystem_Button).FirstOrDefault(p => p.Visible);
        }

        private int Return_Second_Function_Button_Amount()
        {
            Panel Shown_Panel = Visible_Second_Function_Button_Panel();
            return Shown_Panel == null ? 0 : Return_Second_Function_Panel_Button_Count(Shown_Panel);
        }

        /// <summary>The index of the button in the first slot of the panel's visible window.</summary>
        private int Return_Sencond_Function_Button_Header_Index(Panel Parent_Panel)
        {
            Button Header = Parent_Panel.Controls.OfType<Button>().FirstOrDefault(b => b.Top == 0);
            return Header == null ? 0 : Convert.ToInt32(Header.Name);
        }

        /// <summary>Shows the buttons Start_Index .. Start_Index + the maximum count - 1, one a slot, and hides the others.</summary>
        private void Relocate_Sencond_Function_Panel_Controls_Location(Panel Parent_Panel, int Start_Index)
        {
            foreach (Button Item in Parent_Panel.Controls.OfType<Button>())
            {
                int Slot = Convert.ToInt32(Item.Name) - Start_Index;
                Item.Top = Slot * 56;
                Item.Visible = Slot >= 0 && Slot < Sencond_Function_Panel_Max_Button_Count;
            }
        }

        private byte Get_Button_Index(Control Parent_Panel, string Button_Text)
        {
            return Convert.ToByte(Parent_Panel.Controls.OfType<Button>().First(b => b.Text == Button_Text).Name);
        }

        /// <summary>Marks the option button Index of a panel as the chosen one: option buttons carry true or false as their Tag.</summary>
        private void Set_Second_Function_Button_Tag(Control Parent_Panel, byte Index)
        {
            foreach (Button Item in Parent_Panel.Controls.OfType<Button>().Where(b => b.Tag == null || b.Tag is bool))
            {
                Item.Tag = Item.Name == Index.ToString();
            }
            if (Convert.ToString(Parent_Panel.Tag) == "F0")
            {
                Set_Frequency_Button_Status(Index);
            }
        }

        /// <summary>Stop, step and points take part only in the working modes that sweep or hop (all but 0 and 3).</summary>
        private void Set_Frequency_Button_Status(byte Working_Mode)
        {
            for (int Index = 1; Index <= 3; Index++)
            {
                btnSencond_Function_Button_F1[Index].Enabled = Working_Mode != 0 && Working_Mode != 3;
            }
        }

        private void Set_Second_Function_Button_Color(Control Parent_Panel, bool Show_Choice)
        {
            foreach (Button Item in Parent_Panel.Controls.OfType<Button>().Where(b => b.Tag is bool))
            {
                Item.BackColor = Show_Choice && (bool)Item.Tag ? Color.LightGreen : SystemColors.Control;
            }
        }

        private byte Get_Second_Function_Button_Selected_Index(Panel Parent_Panel)
        {
            Button Chosen = Parent_Panel.Controls.OfType<Button>().FirstOrDefault(b => b.Tag is bool && (bool)b.Tag);
            return Chosen == null ? (byte)0 : Convert.ToByte(Chosen.Name);
        }

        #endregion

        #region Button texts

        private string Return_Button_Text(object Tag)
        {
            if (Tag is Value)
            {
                Value Item = (Value)Tag;
                return Item.Title + NL + Return_Legal_Double_Number(Item.Title, Item.Num, Item.Unit).ToString("0.#########") + " " + Item.Unit;
            }
            if (Tag is Switch)
            {
                return ((Switch)Tag).Title + NL + (((Switch)Tag).Status ? "ON" : "OFF");
            }
            if (Tag is byte)
            {
                return "Mode" + NL + Measurement_Mode_Name[(byte)Tag];
            }
            return Convert.ToString(Tag);
        }

        /// <summary>Swaps the ending ON and OFF of a toggle button's text.</summary>
        private string Invert_Switch_Button_Text(string Text)
        {
            if (Text.EndsWith("OFF")) return Text.Substring(0, Text.Length - 3) + "ON";
            if (Text.EndsWith("ON")) return Text.Substring(0, Text.Length - 2) + "OFF";
            return Text;
        }

        /// <summary>1 shifted left by Bit when the toggle text ends with ON, else 0.</summary>
        private int Return_Switch_Button_Byte(string Text, int Bit)
        {
            return (Text.EndsWith("ON") ? 1 : 0) << Bit;
        }

        #endregion
    }
}
