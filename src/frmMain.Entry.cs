using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using API;

namespace TSG
{
    public partial class frmMain
    {
        #region Input box

        /// <summary>The value button of the shown panel whose Name the input box holds in its Tag, or null.</summary>
        private Button Get_Sender_Button()
        {
            Panel Shown_Panel = Visible_Second_Function_Button_Panel();
            if (Shown_Panel == null)
            {
                return null;
            }
            return Shown_Panel.Controls.OfType<Button>().FirstOrDefault(b => b.Name == Convert.ToString(txtInput.Tag));
        }

        /// <summary>The unit key of a frequency or time unit; any other unit is committed by the first key.</summary>
        private Button Get_Enter_Button(string Unit)
        {
            int Index = Math.Max(Array.IndexOf(Freq_Unit, Unit), Array.IndexOf(Time_Unit, Unit));
            return btnEnter[Math.Max(Index, 0)];
        }

        /// <summary>0 for a frequency unit, 1 for a time unit, 2 for any other.</summary>
        private byte Get_Value_Unit_Type(string Unit)
        {
            if (Freq_Unit.Contains(Unit)) return 0;
            if (Time_Unit.Contains(Unit)) return 1;
            return 2;
        }

        /// <summary>The unit that unit key Index stands for in a unit type; empty for a type without units to choose.</summary>
        private string Return_Value_Uint_String(byte Unit_Type, int Index)
        {
            if (Unit_Type == 0) return Freq_Unit[Index];
            if (Unit_Type == 1) return Time_Unit[Index];
            return string.Empty;
        }

        /// <summary>How many base units (Hz, ns, dB or counts) one of Unit is.</summary>
        private static double Return_Unit_Scale(string Unit)
        {
            int Index = Array.IndexOf(Freq_Unit, Unit);
            if (Index < 0) Index = Array.IndexOf(Time_Unit, Unit);
            return Index < 0 ? 1 : Math.Pow(1000, Index);
        }

        /// <summary>The range, in base units, of the values of a title.</summary>
        private void Return_Value_Range(string Title, out ulong Min, out ulong Max)
        {
            Min = 0;
            Max = ulong.MaxValue;
            int Index = Array.IndexOf(Value_Para_Title, Title);
            switch ((Value_Parameter)Index)
            {
                case Value_Parameter.Frequency: case Value_Parameter.Stop_Freq: case Value_Parameter.Freq_Cal:
                    Min = Frequency_Min_Value; Max = Frequency_Max_Value; break;
                case Value_Parameter.Step_Freq: Min = 1; Max = 1000000000; break;
                case Value_Parameter.Wave_Freq: Min = 1000; Max = Low_Band_Sample_Rate / 2; break;
                case Value_Parameter.Points: Min = 1; Max = Frequency_Cal_Max_Value; break;
                case Value_Parameter.Period:
                    byte Mode = Get_Second_Function_Button_Selected_Index(pnlFunction_Button[0]);
                    Min = Mode == 0 || Mode == 3 ? Time_Period_Min_Value1 : Time_Period_Min_Value2; Max = Time_Period_Max_Value; break;
                case Value_Parameter.Width: Min = Pulse_Width_Min_Value; Max = 5000000000; break;
                case Value_Parameter.Delay: Min = Pulse_Delay_Min_Value; Max = 5000000000; break;
                case Value_Parameter.Pulse_Number: Min = 1; Max = 250; break;
                case Value_Parameter.Amplitude: Max = (ulong)Amp_Max_Value; break;
                case Value_Parameter.ATT: Max = (ulong)ATT_Max_Value; break;
                case Value_Parameter.IQ_Step: Min = 31; Max = 65000; break;
                case Value_Parameter.Amp_Cal: Min = Amp_Cal_Min_Value; Max = Amp_Cal_Max_Value; break;
                case Value_Parameter.Cable_Loss: Max = 100; break;
                case Value_Parameter.Cal_Point: Min = 2; Max = 1001; break;
            }
            if (Title == Offline_Para_Title[0]) Max = 65535;
            else if (Title == Offline_Para_Title[1] || Title == Offline_Para_Title[2]) Max = 65535000000000;
        }

        /// <summary>An entry in Unit converted to base units and clamped to its title's range.</summary>
        private ulong Return_Legal_UnsignedInteger_Number(string Title, double Entry, string Unit)
        {
            ulong Min, Max;
            Return_Value_Range(Title, out Min, out Max);
            double Number = Math.Round(Entry * Return_Unit_Scale(Unit));
            if (Number <= Min) return Min;
            if (Number >= Max) return Max;
            return (ulong)Number;
        }

        /// <summary>A number of base units shown in Unit.</summary>
        private double Return_Legal_Double_Number(string Title, ulong Num, string Unit)
        {
            return Num / Return_Unit_Scale(Unit);
        }

        private void Return_InputBox_Value(Value Item)
        {
            txtInput.Text = Convert.ToString(Return_Legal_Double_Number(Item.Title, Item.Num, Item.Unit));
            lblUnit.Text = Item.Unit;
        }

        /// <summary>Lays the input box and its unit over the lower half of a value button.</summary>
        private void Set_Input_TextBox_Location_And_Size(Button Value_Button)
        {
            int Left = Value_Button.Parent.Left + Value_Button.Left, Top = Value_Button.Parent.Top + Value_Button.Top + Value_Button.Height - 26;
            txtInput.SetBounds(Left + 4, Top, Value_Button.Width - 66, 22);
            lblUnit.SetBounds(Left + Value_Button.Width - 60, Top + 2, 56, 20);
        }

        #endregion

        #region Writing values to panels

        /// <summary>Gives every IQ step button (the last button of F6, F7 and F8) the same value.</summary>
        private void Set_All_IQ_Step_Time_Button(Value IQ_Step)
        {
            foreach (Button[] IQ_Buttons in new[] { btnSencond_Function_Button_F6, btnSencond_Function_Button_F7, btnSencond_Function_Button_F8 })
            {
                IQ_Buttons[IQ_Buttons.GetUpperBound(0)].Tag = IQ_Step;
                IQ_Buttons[IQ_Buttons.GetUpperBound(0)].Text = Return_Button_Text(IQ_Step);
            }
        }

        /// <summary>The level in dBm generator Index puts out at an amplitude setting: its calibrated level, less the amplitude and the 30 dB attenuator.</summary>
        private long Return_Output_Level(int Index, ulong Amplitude)
        {
            Dongle_Para Para = DongleArray[Index];
            return (long)Para.AMP_Cal.Num - (long)Amplitude - (Para.Fix_Att_30dB_Switch.Status ? 30 : 0);
        }

        private void Update_Amp_Value_Label(int Index)
        {
            lblAmplitude.Text = "Level " + Return_Output_Level(Index, ((Value)btnSencond_Function_Button_F4[0].Tag).Num) + " dBm";
        }

        /// <summary>Shows the mode, frequencies, times and level that generator Index was given.</summary>
        private void Update_Mode_Infomation_Panel(int Index)
        {
            Button Mode_Button = btnSencond_Function_Button_F0[Get_Second_Function_Button_Selected_Index(pnlFunction_Button[0])];
            lblMode.Text = Mode_Button.Text.Replace(NL, " ");
            Label[] Value_Label = { lblStart_Freq, lblStop_Freq, lblStep_Freq, lblRepeat_Time, lblDuration_Time, lblIQTime };
            Button[] Value_Button = { btnSencond_Function_Button_F1[0], btnSencond_Function_Button_F1[1], btnSencond_Function_Button_F1[2], btnSencond_Function_Button_F3[0], btnSencond_Function_Button_F3[1], btnSencond_Function_Button_F7[btnSencond_Function_Button_F7.GetUpperBound(0)] };
            for (int Item = 0; Item < Value_Label.Length; Item++)
            {
                Value_Label[Item].Text = Value_Button[Item].Text.Replace(NL, " ");
            }
            Update_Amp_Value_Label(Index);
        }

        /// <summary>Writes a settings record into the buttons of one panel (chosen by its Tag).</summary>
        private void Write_Para_To_Panel(Dongle_Para Para, Panel Parent_Panel)
        {
            Button[] Buttons = Parent_Panel.Controls.OfType<Button>().OrderBy(b => Convert.ToInt32(b.Name)).ToArray();
            switch (Convert.ToString(Parent_Panel.Tag))
            {
                case "F0": Set_Second_Function_Button_Tag(Parent_Panel, Para.Working_Mode); Set_Second_Function_Button_Color(Parent_Panel, true); break;
                case "F5": Set_Second_Function_Button_Tag(Parent_Panel, Para.IQ_Mode); Set_Second_Function_Button_Color(Parent_Panel, true); break;
                case "F10": Set_Second_Function_Button_Tag(Parent_Panel, Para.Clock_Mode); Set_Second_Function_Button_Color(Parent_Panel, true); break;
                case "F1":
                    Set_Button_Tags(Buttons, Para.Start_Freq, Para.Stop_Freq, Para.Step_Freq, Para.Scan_Points);
                    Set_Frequency_Button_Status(Para.Working_Mode);
                    break;
                case "F3":
                    Set_Button_Tags(Buttons, Para.Pulse_Period, Para.Pulse_Width, new Switch(Para.Pulse_Number.Num > 1, Switch_Para_Title[0]), Para.Pulse_Delay, Para.Pulse_Number);
                    Buttons[3].Enabled = Buttons[4].Enabled = Para.Pulse_Number.Num > 1;
                    break;
                case "F4": Set_Button_Tags(Buttons, Para.Amplitude, Para.Fix_Att_30dB_Switch); break;
                case "F6": case "F7": case "F8": Set_All_IQ_Step_Time_Button(Para.IQ_Step_Count); break;
                case "F9": Set_Button_Tags(Buttons, Para.LowBand, Para.Wave_Freq); break;
                case "F11": Set_Button_Tags(Buttons, Para.Trigger_Switch); Buttons[(int)eSencond_Function_F11_Button.Mode].Tag = MeasurementPara.Mode; Buttons[(int)eSencond_Function_F11_Button.Mode].Text = Return_Button_Text(MeasurementPara.Mode); break;
                case "F90":
                    // AM is shown in percent, PM in degrees and FM as kept.
                    double[] Para_Value = { Para.AM_Para, Para.FM_Para, Para.PM_Para };
                    double[] Shown_Scale = { 100, 1, 360 };
                    for (int Index = 0; Index < 3; Index++)
                    {
                        Buttons[Index * 2].Tag = Para_Value[Index];
                        Buttons[Index * 2].Text = new[] { "AM Depth", "FM Deviation", "PM Deviation" }[Index] + NL + Para_Value[Index] * Shown_Scale[Index] + new[] { " %", "", " deg" }[Index];
                    }
                    break;
                case "S1": Set_Button_Tags(Buttons, Para.Freq_Cal, Para.AMP_Cal); break;
                case "S4": Set_Button_Tags(Buttons, Para.Offline_Switch, null, null, Para.Interval_On, Para.Interval_Off, Para.Loop_Count); break;
            }
        }

        /// <summary>Gives the buttons of a panel, from the first, these Tags (null leaves one as it is) and their texts.</summary>
        private void Set_Button_Tags(Button[] Buttons, params object[] Tags)
        {
            for (int Index = 0; Index < Tags.Length; Index++)
            {
                if (Tags[Index] == null) continue;
                Buttons[Index].Tag = Tags[Index];
                Buttons[Index].Text = Return_Button_Text(Tags[Index]);
            }
        }

        #endregion

        #region Other views

        private void Show_Version_Infomation()
        {
            Show_Message("TSG Signal Generator, version " + Application.ProductVersion);
        }

        private void Locate_BlockDiagram_Picture()
        {
            picBlockDiagram.Size = picBlockDiagram.Image.Size;
            picBlockDiagram.Location = new System.Drawing.Point((picBlockDiagram.Parent.Width - picBlockDiagram.Width) / 2, (picBlockDiagram.Parent.Height - picBlockDiagram.Height) / 2);
        }

        /// <summary>Sends the ATT value to the attenuator as its three stage values, with its 90 dB switch.</summary>
        private bool Write_ATT_Value_To_Dongle(Value ATT_Value)
        {
            if (cboATT_SN.SelectedIndex == -1)
            {
                return false;
            }
            byte att1 = 0, att2 = 0, att3 = 0;
            Return_ATT_Each_Value(Convert.ToUInt32(ATT_Value.Num), ref att1, ref att2, ref att3);
            List<byte> Data = new List<byte> { Convert.ToByte(ATTDongleArray.Var_Att_90dB_Switch.Status), 0, 0, att1, att2, att3 };
            byte[] Buffer = new byte[Max_Data_Package_Size + 1];
            Make_Command(ref Buffer, (byte)ID.Set_Configuration_To_Dongle, Return_SubID((byte)SubIDOption.ATT_90DB_Switch), Data);
            return Exchange_Frame(ATTDongle[cboATT_SN.SelectedIndex].Device_Handle, Buffer, new byte[Buffer.Length]);
        }

        #endregion
    }
}
