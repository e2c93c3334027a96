/*
 * Handles the main form's button, key and combo-box events: it switches which second-function
 * panel is visible, applies values typed into the shared input box, and rebuilds the device serial
 * lists. An entered value goes from txtInput through Modify_Value_Num and the range-limiting
 * helpers into the edited button's Value tag. For some buttons it then goes into a configuration
 * command built in the shared TX_Buffer and sent to the dongle selected in cboTSG_SN. Most
 * handlers call Exit_Input_TextBox first, so an open entry is dropped before the view changes.
 * Choosing a serial loads its calibration and setting files, and resets hopping and IQ data when
 * the index differs from PreSelectedIndex.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO.Ports;
using System.Diagnostics;
using Microsoft.Win32;
using System.Management;
using DevComponents.Instrumentation;
using Tools;
using API;
using TSG.Properties;
using ScreenCapture;


namespace TSG
{
    public partial class frmMain : Form
    {
        /* Private Method */

        private void Exit_Input_TextBox()
        {
            // Empties and hides the entry box and its unit label. The Tag is overwritten, so the
            // box no longer holds the value of the last button that was edited.
            txtInput.Text = "";
            txtInput.Tag = 0xFF;
            lblUnit.Text = "";
            lblUnit.Visible = false;
            txtInput.Visible = false;
        }

        /// <summary>
        /// Hides every panel in all three panel arrays, walking each one from its lower to its
        /// upper bound, so the caller can then show exactly one panel.
        /// </summary>
        private void Hide_All_Sencond_Function_Button_Panel()
        {
            for (int Index = pnlFunction_Button.GetLowerBound(0); Index <= pnlFunction_Button.GetUpperBound(0); Index++)
            {
                pnlFunction_Button[Index].Visible = false;
            }
            for (int Index = pnlSystem_Button.GetLowerBound(0); Index <= pnlSystem_Button.GetUpperBound(0); Index++)
            {
                pnlSystem_Button[Index].Visible = false;
            }
            for (int Index = pnlSecondFunction_Button.GetLowerBound(0); Index <= pnlSecondFunction_Button.GetUpperBound(0); Index++)
            {
                pnlSecondFunction_Button[Index].Visible = false;
            }
        }

        /// <summary>
        /// Counts only the direct Button children of the panel. Labels and controls nested in child
        /// containers are not counted, so the result matches the buttons that scroll inside this
        /// panel.
        /// </summary>
        private int Return_Second_Function_Panel_Button_Count(Panel ParentPanel)
        {
            int Return_Value = 0;
            foreach (Control Ctrl in ParentPanel.Controls)
            {
                if (Ctrl is Button)
                {
                    Return_Value++;
                }
            }
            return Return_Value;
        }

        /// <summary>
        /// The clicked button's Tag is the index into pnlFunction_Button, and it must convert to
        /// Int16. The chosen panel is shown only after every panel has been hidden. Both scroll
        /// buttons are enabled only when the panel holds more buttons than
        /// Sencond_Function_Panel_Max_Button_Count. For example, with a maximum of 8, a panel of 9
        /// buttons enables scrolling and a panel of 8 disables it.
        /// </summary>
        private void btnFunction_Click(object sender, EventArgs e)
        {
            Hide_All_Sencond_Function_Button_Panel();
            pnlFunction_Button[Convert.ToInt16(((Button)sender).Tag)].Visible = true;
            lblSencond_Function_Title.Text = ((Button)sender).Text;
            Exit_Input_TextBox();
            if (Return_Second_Function_Panel_Button_Count(pnlFunction_Button[Convert.ToInt16(((Button)sender).Tag)]) > Sencond_Function_Panel_Max_Button_Count)
            {
                btnSencond_Function_Scroll[0].Enabled = true;
                btnSencond_Function_Scroll[1].Enabled = true;
            }
            else
            {
                btnSencond_Function_Scroll[0].Enabled = false;
                btnSencond_Function_Scroll[1].Enabled = false;
            }
        }

        /// <summary>
        /// A Tag above the last pnlSystem_Button index marks an action button, which is told apart
        /// by its text. A lower Tag selects a system sub-panel. pnlSystem[1].Enabled gates every
        /// action except Hard Copy.
        /// </summary>
        private void btnSystem_Click(object sender, EventArgs e)
        {
            bool Is_System_Panel_Enable = pnlSystem[1].Enabled;
            if (Convert.ToInt16(((Button)sender).Tag) > pnlSystem_Button.GetUpperBound(0))
            {
                if (((Button)sender).Text == "Hard Copy")
                {
                    Random rd = new Random();
                    // The name is the local time stamp plus a random suffix from 1000 to 9999.
                    // Because "hh" is a 12-hour clock, only the suffix separates two captures
                    // taken at the same clock time twelve hours apart.
                    string FileName = DateTime.Now.ToString("yyyyMMddhhmmss") + "_" + rd.Next(1000, 10000);
                    string FilePath = Default_Path + "\\Zenverix Tech\\TSG Signal Generator\\Hardcopy\\" + FileName + ".jpg";
                    ScreenCapture.ScreenCapture screenCapture = new ScreenCapture.ScreenCapture();
                    // Only the pnlCenter window is captured, not the whole form, and it is written
                    // as JPEG to the Hardcopy folder under Default_Path.
                    screenCapture.CaptureWindowToFile(pnlCenter.Handle, FilePath, System.Drawing.Imaging.ImageFormat.Jpeg);
                    Show_MessageBox("", MessageBoxType.ImageHasBeenSaved);
                }
                else if (((Button)sender).Text.Substring(0, 2) == "RF")
                {
                    // The RF switch changes only while the system panel is enabled.
                    if (Is_System_Panel_Enable == true)
                    {
                        // A selection is needed because SelectedIndex indexes DongleArray. The
                        // button text is inverted before the status is read from it, so the stored
                        // status matches the new state.
                        if (cboTSG_SN.SelectedIndex != -1)
                        {
                            ((Button)sender).Text = Invert_Switch_Button_Text(((Button)sender).Text);
                            // The status becomes true only when Return_Switch_Button_Byte reports
                            // 1 for the new text.
                            DongleArray[cboTSG_SN.SelectedIndex].System_Switch.Status = Return_Switch_Button_Byte(((Button)sender).Text, 0) == 1;
                            // The option byte is derived from the sender, turned into a SubID and
                            // packed into the shared TX_Buffer. Processing_Config_Command sends it
                            // to the selected dongle, and a progress of -1 makes
                            // Show_Upload_Message report only success or failure.
                            byte Option_Byte = Convert.ToByte(Return_Option_Byte(sender));
                            Make_Command(ref TX_Buffer, Convert.ToByte(ID.Set_Configuration_To_Dongle), Return_SubID(Option_Byte));
                            bool Is_Success = Processing_Config_Command(cboTSG_SN.SelectedIndex, TX_Buffer, false);
                            Show_Upload_Message(-1, Is_Success);
                        }
                    }
                }
                else if (((Button)sender).Text.Substring(0, 5) == "Flash")
                {
                    // For Flash, only the button text is flipped; no command is built here.
                    if (Is_System_Panel_Enable == true)
                    {
                        ((Button)sender).Text = Invert_Switch_Button_Text(((Button)sender).Text);
                    }
                }
            }
            else
            {
                // When the system panel is disabled, a system tab click changes nothing except
                // closing the input box below.
                if (Is_System_Panel_Enable == true)
                {
                    Hide_All_Sencond_Function_Button_Panel();
                    pnlSystem_Button[Convert.ToInt16(((Button)sender).Tag)].Visible = true;
                    lblSencond_Function_Title.Text = ((Button)sender).Text;
                }
            }
            // Runs on every path, so any pending entry is dropped after a system button is
            // pressed.
            Exit_Input_TextBox();
        }

        private Value Modify_Value_Num(string _Title, string _Num, string _Unit)
        {
            Value Return_Value = new Value();
            Return_Value.Unit = _Unit;
            Return_Value.Title = _Title;
            Return_Value.Num = Return_Legal_UnsignedInteger_Number(_Title, Convert.ToDouble(_Num), _Unit);
            return Return_Value;
        }

        /// <summary>
        /// A key button's Name is taken as a virtual-key code. The first visible box among
        /// txtInput, txtPassword and txtNewSN gets focus, and keybd_event with flags 0 then sends a
        /// key-down that lands in it. If none is visible, nothing happens. A Name that is not a
        /// byte value throws.
        /// </summary>
        private void btnKey_Click(object sender, EventArgs e)
        {
            if (txtInput.Visible == true)
            {
                txtInput.Focus();
                Other.keybd_event(Convert.ToByte(((Button)sender).Name), 0, 0, 0);
            }
            else if (txtPassword.Visible == true)
            {
                txtPassword.Focus();
                Other.keybd_event(Convert.ToByte(((Button)sender).Name), 0, 0, 0);
            }
            else if (txtNewSN.Visible == true)
            {
                txtNewSN.Focus();
                Other.keybd_event(Convert.ToByte(((Button)sender).Name), 0, 0, 0);
            }
        }

        /// <summary>
        /// Looks at every F1 button except the last. It returns true only when index 0 is enabled
        /// and all the others checked are disabled. For example, enabled states [on, off, off, x]
        /// give true, while [on, on, off, x] or [off, off, off, x] give false.
        /// </summary>
        private bool If_Single_Frequency()
        {
            bool Is_True = true;
            for (int Index = btnSencond_Function_Button_F1.GetLowerBound(0); Index <= btnSencond_Function_Button_F1.GetUpperBound(0) - 1; Index++)
            {
                if (btnSencond_Function_Button_F1[Index].Enabled == true)
                {
                    if (Index != 0)
                    {
                        Is_True = false;
                    }
                }
                else
                {
                    if (Index == 0)
                    {
                        Is_True = false;
                    }
                }
            }
            return Is_True;
        }

        private bool If_Need_Modify_Input_Text(TextBox Input_TextBox, double Compare_Value)
        {
            bool Is_True = false;
            if (Input_TextBox.Text != Convert.ToString(Compare_Value) && (Convert.ToDouble(Input_TextBox.Text) != Compare_Value))
            {
                Is_True = true;
            }
            return Is_True;
        }

        /// <summary>
        /// Get_Sender_Button supplies the button being edited. The clicked Enter key's own Tag
        /// picks the unit. The value is limited, written back to the box, the edited button and its
        /// Tag, and then either sent to a device or used to update related buttons, depending on
        /// the edited button's option and panel.
        /// </summary>
        private void btnEnter_Click(object sender, EventArgs e)
        {
            txtInput.Focus();
            Button Sender_Button = Get_Sender_Button();
            if (Sender_Button != null)
            {
                if (Sender_Button.Tag is Value)
                {
                    // The unit type comes from the edited value's current unit. The Enter key's
                    // Tag selects the unit string within that type.
                    byte Value_Unit_Tag = Get_Value_Unit_Type(((Value)Sender_Button.Tag).Unit);
                    string Unit = lblUnit.Text;
                    string Return_Unit_String = string.Empty;
                    try
                    {
                        // A failed conversion or lookup is swallowed, which leaves the string
                        // empty so the unit already shown in lblUnit is kept.
                        Return_Unit_String = Return_Value_Uint_String(Value_Unit_Tag, Convert.ToInt32(((Button)sender).Tag));
                    }
                    catch { }
                    if (Return_Unit_String != string.Empty)
                    {
                        Unit = Return_Unit_String;
                    }
                    // An empty entry is treated as 0, so the parsing below does not throw.
                    if (txtInput.Text == "")
                    {
                        txtInput.Text = "0";
                    }
                    // These two offline parameters are always forced to microseconds, whatever
                    // unit key was pressed.
                    if (((Value)Sender_Button.Tag).Title == Offline_Para_Title[1] || ((Value)Sender_Button.Tag).Title == Offline_Para_Title[2])
                    {
                        Unit = Time_Unit[(int)eTimeUnit.Microsecond];
                    }
                    // There are two passes. Modify_Value_Num stores the limited Num, and
                    // Return_Legal_Double_Number turns it back into a number in the chosen unit,
                    // which is what the box shows if it differs from what was typed.
                    Value Temp_Hold = Modify_Value_Num(((Value)Sender_Button.Tag).Title, txtInput.Text, Unit);
                    double Double_Number = Return_Legal_Double_Number(Temp_Hold.Title, Temp_Hold.Num, Temp_Hold.Unit);
                    if (If_Need_Modify_Input_Text(txtInput, Double_Number))
                    {
                        txtInput.Text = System.Convert.ToString(Double_Number);
                        // The caret moves to the end so that further key presses append to the
                        // corrected text.
                        txtInput.SelectionStart = txtInput.Text.Length;
                    }
                    lblUnit.Text = Unit;
                    // The box is placed over the edited button again, since the button text may
                    // have changed length.
                    Set_Input_TextBox_Location_And_Size(Sender_Button);
                    // 設置單頻設定模式下,所有IQLength按鈕的時間參數
                    if (((Value)Sender_Button.Tag).Title == Value_Para_Title[10])
                    {
                        // For this title the edited button's own Tag is not replaced here; the new
                        // value goes to every IQ step time button through
                        // Set_All_IQ_Step_Time_Button.
                        Set_All_IQ_Step_Time_Button(Temp_Hold);
                    }
                    else
                    {
                        // A new Value replaces the Tag, and the text is rebuilt from it so the
                        // label and the stored number agree.
                        Sender_Button.Tag = Temp_Hold;
                        Sender_Button.Text = Return_Button_Text(Sender_Button.Tag);
                    }
                    // 修改參數
                    if (Return_Option_Byte(Sender_Button) == frmMain.SubIDOption.Frequency && Convert.ToInt32(Sender_Button.Name) == (int)eSencond_Function_Button_Shape.First && If_Single_Frequency() == true
                        || Return_Option_Byte(Sender_Button) == frmMain.SubIDOption.IQ_Step_Count && (Sender_Button).Tag is Value
                        || (Return_Option_Byte(Sender_Button) == frmMain.SubIDOption.Amplitude && Convert.ToInt32(Sender_Button.Name) == (int)eSencond_Function_Button_Amplitude.Value1))
                    {
                        // Only three cases upload at once: the first frequency button in
                        // single-frequency mode, the IQ step count, and amplitude Value1. The
                        // other branches below only adjust local buttons, records or other
                        // devices.
                        bool Need_Send_ATT90dB_Switch_Command = false;
                        if (Return_Option_Byte(Sender_Button) == frmMain.SubIDOption.Frequency && Convert.ToInt32(Sender_Button.Name) == (int)eSencond_Function_Button_Shape.First && If_Single_Frequency() == true)
                        {
                            // Example: entering 4,200,000,000 while the F4[0] amplitude is 25
                            // raises that amplitude to 40, both in DongleArray and on the button.
                            // It also sets the flag that changes the option byte. Amplitudes of 40
                            // or more are left as they are.
                            if (Temp_Hold.Num >= 4000000000)
                            {
                                if (((Value)btnSencond_Function_Button_F4[0].Tag).Num < 40)
                                {
                                    DongleArray[cboTSG_SN.SelectedIndex].Amplitude.Num = 40;
                                    ((Value)btnSencond_Function_Button_F4[0].Tag).Num = DongleArray[cboTSG_SN.SelectedIndex].Amplitude.Num;
                                    btnSencond_Function_Button_F4[0].Text = Return_Button_Text(btnSencond_Function_Button_F4[0].Tag);
                                    Need_Send_ATT90dB_Switch_Command = true;
                                }
                            }
                        }
                        byte Option_Byte = Convert.ToByte(Convert.ToByte(Return_Option_Byte(Sender_Button)) + (Need_Send_ATT90dB_Switch_Command ? 8 : 0)); // 修改Frequency時加上8,則會送出ATT90dB Switch開啟指令
                        // The command is built in the shared TX_Buffer and sent to the dongle at
                        // cboTSG_SN.SelectedIndex, so a serial must be selected.
                        Make_Command(ref TX_Buffer, Convert.ToByte(ID.Set_Configuration_To_Dongle), Return_SubID(Option_Byte));
                        bool Is_Success = Processing_Config_Command(cboTSG_SN.SelectedIndex, TX_Buffer, false);
                        Show_Upload_Message(-1, Is_Success);
                    }
                    else if (Return_Option_Byte(Sender_Button) == frmMain.SubIDOption.Frequency && Convert.ToInt32(Sender_Button.Name) == (int)eSencond_Function_Button_Shape.Third)
                    {
                        ((Value)btnSencond_Function_Button_F1[3].Tag).Num = (((Value)btnSencond_Function_Button_F1[1].Tag).Num - ((Value)btnSencond_Function_Button_F1[0].Tag).Num) / ((Value)Sender_Button.Tag).Num + 1;
                        // Changing the step recomputes the point count as (stop − start) / step +
                        // 1. For example, start 1000, stop 2000 and step 250 give a count of 5.
                        btnSencond_Function_Button_F1[3].Text = Return_Button_Text(btnSencond_Function_Button_F1[3].Tag);
                        // 調整Stop Frequency
                        ((Value)btnSencond_Function_Button_F1[1].Tag).Num = ((Value)btnSencond_Function_Button_F1[0].Tag).Num + ((Value)Sender_Button.Tag).Num * (((Value)btnSencond_Function_Button_F1[3].Tag).Num - 1);
                        // The stop is then set to start + step × (count − 1), so it lands on a
                        // whole step. In the example above it stays at 2000.
                        btnSencond_Function_Button_F1[1].Text = Return_Button_Text(btnSencond_Function_Button_F1[1].Tag);
                    }
                    else if (Return_Option_Byte(Sender_Button) == frmMain.SubIDOption.Frequency && Convert.ToInt32(Sender_Button.Name) == (int)eSencond_Function_Button_Shape.Fourth)
                    {
                        // 調整Stop Frequency
                        ((Value)btnSencond_Function_Button_F1[1].Tag).Num = ((Value)btnSencond_Function_Button_F1[0].Tag).Num + ((Value)btnSencond_Function_Button_F1[2].Tag).Num * (((Value)Sender_Button.Tag).Num - 1);
                        // Changing the count keeps the start and step and moves the stop. For
                        // example, start 1000, step 250 and count 3 give a stop of 1500.
                        btnSencond_Function_Button_F1[1].Text = Return_Button_Text(btnSencond_Function_Button_F1[1].Tag);
                    }
                    else if (Convert.ToString(Sender_Button.Parent.Tag) == "F9")
                    {
                        // Only frequency entries are handled on the F9 panel. When the
                        // low-frequency mode switch is on, the DDS data and IQ_TX are rebuilt from
                        // iqLowBandRawData for the new frequency before they are uploaded.
                        if (Return_Option_Byte(Sender_Button) == frmMain.SubIDOption.Frequency)
                        {
                            Switch LowFreqModeSwitch = ((Switch)btnSencond_Function_Button_F9[(int)e_F9_Button.Switch].Tag);
                            if (LowFreqModeSwitch.Status == true)
                            {
                                this.DDSData = GetLowBandDDSArray(Temp_Hold.Num);
                                this.IQ_TX = GetLowBandModArray(this.iqLowBandRawData, this.DDSData);

                                bool result = false;
                                // Sends sequences 0 through EndSequence inclusive, with the top
                                // bit of the SubID set. Progress counts completed sequences, and
                                // the loop stops at the first failure. For example, with
                                // EndSequence 9, a failure at index 4 shows 40%, while success at
                                // index 4 shows 50%.
                                for (ushort SequenceIndex = 0, EndSequence = Return_Max_Sequence(IQ_TX); SequenceIndex <= EndSequence; SequenceIndex++)
                                {
                                    Make_Command(ref TX_Buffer, Convert.ToByte(ID.Set_IQ_To_Dongle), Convert.ToUInt16(Return_SubID(SequenceIndex) | 0x8000));
                                    result = Processing_Array_Command(cboTSG_SN.SelectedIndex, TX_Buffer);
                                    if (result == false)
                                    {
                                        Show_Upload_Message(Convert.ToDouble(SequenceIndex) / Convert.ToDouble(EndSequence + 1) * 100, result);
                                        break;
                                    }
                                    else
                                    {
                                        Show_Upload_Message(Convert.ToDouble(SequenceIndex + 1) / Convert.ToDouble(EndSequence + 1) * 100, result);
                                    }
                                }
                                // Only a complete upload sends the closing packet, resets the
                                // pattern, and reloads the charts from the second low-band file.
                                // It then clears the pattern path, records that file as the raw
                                // data path, and switches to the IQ raw data view.
                                if (result == true)
                                {
                                    Processing_Packet(cboTSG_SN.SelectedIndex, TX_Buffer);
                                    Pattern_Initialize();
                                    Set_All_Chart(Default_Path + "\\Zenverix Tech\\TSG Signal Generator\\IQ Modulation\\Low Band Modulation\\" + this.LowBandFileName[1]);
                                    IQPattern_Path = "";
                                    IQRawData_Path = Default_Path + "\\Zenverix Tech\\TSG Signal Generator\\IQ Modulation\\Low Band Modulation\\" + this.LowBandFileName[1];
                                    Update_Mode_Infomation_Panel(cboTSG_SN.SelectedIndex);
                                    rbtFunction[(int)eFunctionType.IQRawData].PerformClick();
                                }
                            }

                            // The input closes after any F9 frequency entry, whether or not the
                            // low-frequency switch is on.
                            Exit_Input_TextBox();
                        }

                    }
                    else if (Convert.ToString(Sender_Button.Parent.Tag) == "S1")
                    {
                        // The calibration frequency and amplitude are taken from the S1 buttons
                        // into the selected dongle's record. The record is written to
                        // system_para.txt in that serial's calibration folder, and then the
                        // amplitude label is refreshed.
                        DongleArray[cboTSG_SN.SelectedIndex].Freq_Cal = (Value)btnSencond_Function_Button_S1[(int)eFreq_Amp_CalPoint_Button.Frequency].Tag;
                        DongleArray[cboTSG_SN.SelectedIndex].AMP_Cal = (Value)btnSencond_Function_Button_S1[(int)eFreq_Amp_CalPoint_Button.Amplitude].Tag;
                        Modify_SystemPara_File(Default_Path + "\\Zenverix Tech\\TSG Signal Generator\\Calibration\\" + cboTSG_SN.Text + "\\system_para.txt", DongleArray[cboTSG_SN.SelectedIndex]);
                        Update_Amp_Value_Label(cboTSG_SN.SelectedIndex);
                    }
                    else if (Convert.ToString(Sender_Button.Parent.Tag) == "F11")
                    {
                        // A new start frequency refreshes only the amplitude button's text from
                        // its existing Tag.
                        if (Sender_Button.Name == ((int)eSencond_Function_F11_Button.Start_Freq).ToString())
                        {
                            btnSencond_Function_Button_F11[(int)eSencond_Function_F11_Button.Amplitude].Text = Return_Button_Text(btnSencond_Function_Button_F11[(int)eSencond_Function_F11_Button.Amplitude].Tag);
                            
                        }
                        
                        // All five F11 values are read again from their buttons, whichever F11
                        // button was edited, so MeasurementPara and CalCount always match the
                        // panel.
                        MeasurementPara.Loss = (Value)btnSencond_Function_Button_F11[(int)eSencond_Function_F11_Button.Cable_Loss].Tag;
                        MeasurementPara.Start_Freq = (Value)btnSencond_Function_Button_F11[(int)eSencond_Function_F11_Button.Start_Freq].Tag;
                        MeasurementPara.Stop_Freq = (Value)btnSencond_Function_Button_F11[(int)eSencond_Function_F11_Button.Stop_Freq].Tag;
                        MeasurementPara.Amplitude = (Value)btnSencond_Function_Button_F11[(int)eSencond_Function_F11_Button.Amplitude].Tag;
                        CalCount = (Value)btnSencond_Function_Button_F11[(int)eSencond_Function_F11_Button.Cal_Point].Tag;
                    }
                    else if (Return_Option_Byte(Sender_Button) == frmMain.SubIDOption.Amplitude && Convert.ToInt32(Sender_Button.Name) == (int)eSencond_Function_Button_Amplitude.Enable)
                    {
                        // This value goes to the attenuator record and is written to the
                        // attenuator through Write_ATT_Value_To_Dongle, not through the main
                        // dongle's configuration command.
                        ATTDongleArray.Var_Att_90dB_Value = (Value)Sender_Button.Tag;
                        Show_Upload_Message(-1, Write_ATT_Value_To_Dongle(ATTDongleArray.Var_Att_90dB_Value));
                    }
                    else if (Convert.ToString(Sender_Button.Parent.Tag) == "S4")
                    {
                        // The S4 interval values are stored on the selected dongle's record only;
                        // nothing is sent here.
                        DongleArray[cboTSG_SN.SelectedIndex].Interval_On = (Value)btnSencond_Function_Button_S4[(int)eVSASystemSetting_Interval_Button.Interval_On].Tag;
                        DongleArray[cboTSG_SN.SelectedIndex].Interval_Off = (Value)btnSencond_Function_Button_S4[(int)eVSASystemSetting_Interval_Button.Interval_Off].Tag;
                        DongleArray[cboTSG_SN.SelectedIndex].Loop_Count = (Value)btnSencond_Function_Button_S4[(int)eVSASystemSetting_Interval_Button.Loop_Count].Tag;
                    }
                }
                else if (Sender_Button.Tag is double)
                {
                    // Buttons whose Tag is a double are the AM, FM and PM parameters. Text that is
                    // not a number falls back to the preset value, unscaled. A typed number is
                    // scaled: AM is divided by 100 and PM by 360, while FM is unchanged. For
                    // example, AM 50 gives 0.5 and PM 90 gives 0.25.
                    double Temp = 0;
                    bool Is_Digit = double.TryParse(txtInput.Text, out Temp);
                    if (Is_Digit == false)
                    {
                        if (Sender_Button.Name == ((int)eDelogger_Para.AM).ToString())
                        {
                            Temp = Preset_Para.AM_Para;
                        }
                        else if (Sender_Button.Name == ((int)eDelogger_Para.FM).ToString())
                        {
                            Temp = Preset_Para.FM_Para;
                        }
                        else if (Sender_Button.Name == ((int)eDelogger_Para.PM).ToString())
                        {
                            Temp = Preset_Para.PM_Para;
                        }
                    }
                    else
                    {
                        if (Sender_Button.Name == ((int)eDelogger_Para.AM).ToString())
                        {
                            Temp = Temp / 100;
                        }
                        else if (Sender_Button.Name == ((int)eDelogger_Para.FM).ToString())
                        {

                        }
                        else if (Sender_Button.Name == ((int)eDelogger_Para.PM).ToString())
                        {
                            Temp = Temp / 360;
                        }
                    }
                    // The result is stored in the field that matches the button Name. For a Name
                    // that matches none of the three, nothing is stored, but the panel is still
                    // rewritten.
                    if (Sender_Button.Name == ((int)eDelogger_Para.AM).ToString())
                    {
                        DongleArray[cboTSG_SN.SelectedIndex].AM_Para = Temp;
                    }
                    else if (Sender_Button.Name == ((int)eDelogger_Para.FM).ToString())
                    {
                        DongleArray[cboTSG_SN.SelectedIndex].FM_Para = Temp;
                    }
                    else if (Sender_Button.Name == ((int)eDelogger_Para.PM).ToString())
                    {
                        DongleArray[cboTSG_SN.SelectedIndex].PM_Para = Temp;
                    }
                    // The panel that holds F90[0] is rewritten from the dongle record, so it shows
                    // the stored values rather than the raw text.
                    Write_Para_To_Panel(DongleArray[cboTSG_SN.SelectedIndex], (Panel)btnSencond_Function_Button_F90[0].Parent);
                }
            }
        }

        /// <summary>
        /// Scrolling applies only when the visible panel has more buttons than fit. The two scroll
        /// buttons are told apart by their Text, so their texts must differ.
        /// </summary>
        private void btnSencond_Function_Scroll_Click(object sender, EventArgs e)
        {
            Exit_Input_TextBox();
            int Second_Function_Button_Amount = Return_Second_Function_Button_Amount();
            if (Second_Function_Button_Amount > Sencond_Function_Panel_Max_Button_Count)
            {
                Panel Second_Function_Button_Panel = Visible_Second_Function_Button_Panel();
                int Start_Index = Return_Sencond_Function_Button_Header_Index(Second_Function_Button_Panel);
                /* Up : 按下上拉鈕  Down : 按下下拉鈕 */
                if (btnSencond_Function_Scroll[0].Text == ((Button)sender).Text)
                {   // Up
                    // Start_Index is the index of the first button shown. The up button moves it
                    // forward and the down button moves it back.
                    Start_Index++;
                }
                else if (btnSencond_Function_Scroll[1].Text == ((Button)sender).Text)
                {   // Down
                    Start_Index--;
                }

                // Clamps the index to the range 0 to amount − maximum. For example, with 12
                // buttons and a maximum of 8, the range is 0–4, and pressing up at 4 stays at 4.
                if (Start_Index < 0)
                {
                    Start_Index = 0;
                }
                else if (Start_Index > Second_Function_Button_Amount - Sencond_Function_Panel_Max_Button_Count)
                {
                    Start_Index = Second_Function_Button_Amount - Sencond_Function_Panel_Max_Button_Count;
                }
                Relocate_Sencond_Function_Panel_Controls_Location(Second_Function_Button_Panel, Start_Index);
            }
        }

        /// <summary>
        /// Rebuilds the serial list from the connected dongles while keeping the previous selection
        /// when it is still present. Each listed serial is cut to its first 10 characters and gets
        /// a calibration folder.
        /// </summary>
        private void Remake_TSG_SN_ComboBox()
        {
            Exit_Input_TextBox();
            // The current text is captured before Items.Clear, because clearing loses it.
            string Serial_Number = cboTSG_SN.Text;
            int Select_Index = 0;
            cboTSG_SN.Items.Clear();
            cboTPM_SN.Items.Clear();
            lblDevice[1].Text = "";
            lblLink_Status[1].Text = "";
            Boolean isSerialNumberFound = false;
            for (int i = 0; i < DongleArray.Count; i++)
            {
                // A serial shorter than 10 characters makes Substring throw.
                string sn = TSGDongle[i].Serial_Number.Substring(0, 10);

                cboTSG_SN.Items.Add(sn);

                Create_Cal_Directory(sn);

                if (Serial_Number == sn)
                {
                    Select_Index = i;
                    isSerialNumberFound = true;
                }
            }
            // The last-used settings are saved under the old serial only when one was selected and
            // it is no longer listed.
            if (Serial_Number != "" && isSerialNumberFound == false)
            {
                string Setting_File_Path = Default_Path + Setting_PresetPath[(int)eSetting.LastUsedSetting];
                Save_Setting_File(Setting_File_Path, Serial_Number);
            }
            if (cboTSG_SN.Items.Count != 0)
            {
                // PreSelectedIndex is set before the selection is assigned, so the selection
                // handler can compare against it. A value of -1 makes that handler treat the
                // selection as new and reload the settings.
                if (isSerialNumberFound == true)
                {
                    PreSelectedIndex = Select_Index;
                }
                else
                {
                    PreSelectedIndex = -1;
                }
                Set_Form_Status(true);
                cboTSG_SN.SelectedIndex = Select_Index;
            }
            else
            {
                // With no devices, the controls return to their defaults and the labels show
                // dashes.
                Controls_Default();
                lblDevice[0].Text = "-";
                lblLink_Status[0].Text = "-";
                PreSelectedIndex = -1;
            }
        }

        /// <summary>
        /// Follows the same pattern as the main serial list. If the old serial is gone, the first
        /// entry is selected, and no settings are saved.
        /// </summary>
        private void Remake_TSA_SN_ComboBox()
        {
            Exit_Input_TextBox();
            string Serial_Number = cboTSA_SN.Text;
            int Select_Index = 0;
            cboTSA_SN.Items.Clear();
            for (int Index = 0; Index < TSADongle.Count; Index++)
            {
                cboTSA_SN.Items.Add(TSADongle[Index].Serial_Number.Substring(0, 10));
                if (Serial_Number == TSADongle[Index].Serial_Number.Substring(0, 10))
                {
                    Select_Index = Index;
                }
            }
            if (cboTSA_SN.Items.Count != 0)
            {
                cboTSA_SN.SelectedIndex = Select_Index;
            }
            else
            {
                lblDevice[2].Text = "-";
                lblLink_Status[2].Text = "-";
            }
        }

        /// <summary>
        /// Follows the same pattern for attenuators. When none is connected, the two F4 attenuator
        /// buttons are also disabled.
        /// </summary>
        private void Remake_ATT_SN_ComboBox()
        {
            Exit_Input_TextBox();
            string Serial_Number = cboATT_SN.Text;
            int Select_Index = 0;
            cboATT_SN.Items.Clear();
            for (int Index = 0; Index < ATTDongle.Count; Index++)
            {
                cboATT_SN.Items.Add(ATTDongle[Index].Serial_Number.Substring(0, 10));
                if (Serial_Number == ATTDongle[Index].Serial_Number.Substring(0, 10))
                {
                    Select_Index = Index;
                }
            }
            if (cboATT_SN.Items.Count != 0)
            {
                cboATT_SN.SelectedIndex = Select_Index;
            }
            else
            {
                lblDevice[3].Text = "-";
                lblLink_Status[3].Text = "-";
                btnSencond_Function_Button_F4[2].Enabled = false;
                btnSencond_Function_Button_F4[3].Enabled = false;
            }
        }

        private string Return_TSG_Model(string Serial_Number)
        {
            // Characters 2–4 pick the family. For "628", character 5 then splits the model, so a
            // serial needs at least 6 characters. Any other code returns "Unknown".
            if (Serial_Number.Substring(2, 3) == "628") // VSG6G1
            {
                if (Convert.ToString(Serial_Number[5]) == "0" || Convert.ToString(Serial_Number[5]) == "1" || Convert.ToString(Serial_Number[5]) == "2") // 0 Normal, 1 Customer, 2 Modification(機台整備用)
                {
                    return TSG_Model[(int)eMainTitleText.TSG6G1];
                }
                else
                {
                    return TSG_Model[(int)eMainTitleText.CVSG6G1]; // 3 Calibrate Only
                }
            }
            else if (Serial_Number.Substring(2, 3) == "428") // TSG4G1
            {
                return TSG_Model[(int)eMainTitleText.TSG4G1];
            }
            else
            return "Unknown";
        }

        /// <summary>
        /// Makes sure the calibration files exist, reads system_para.txt into the selected
        /// DongleArray entry, and shows the model. The model then sets the block diagram,
        /// Amp_Max_Value and the frequency limits. A model that matches none of the three leaves
        /// the previous limits in place.
        /// </summary>
        private void cboTSG_SN_SelectedIndexChanged(object sender, EventArgs e)
        {
            Create_Empty_Cal_File(Default_Path + "\\Zenverix Tech\\TSG Signal Generator\\Calibration\\" + cboTSG_SN.Text);
            int TSG_SelectedIndex = ((ComboBox)sender).SelectedIndex;
            int Preselected_Index = TSG_SelectedIndex;
            Read_SystemPara_File(Default_Path + "\\Zenverix Tech\\TSG Signal Generator\\Calibration\\" + cboTSG_SN.Text + "\\system_para.txt", DongleArray[TSG_SelectedIndex]);
            lblDevice[0].Text = Return_TSG_Model(TSGDongle[TSG_SelectedIndex].Serial_Number);
            lblLink_Status[0].Text = "Connected";
            if (lblDevice[0].Text == TSG_Model[0])
            {
                lblMain_Title.Text = MainTitleText[0];
                picBlockDiagram.Image = (System.Drawing.Image)global::TSG.Properties.Resources.ResourceManager.GetObject("VSG6G1_BlockDiagram");
                Locate_BlockDiagram_Picture();
                Amp_Max_Value = 440;
                Frequency_Max_Value = Frequency_6G_Max_Value;
                Frequency_Min_Value = Frequency_6G_Min_Value;
            }
            else if (lblDevice[0].Text == TSG_Model[1])
            {
                lblMain_Title.Text = MainTitleText[1];
                picBlockDiagram.Image = (System.Drawing.Image)global::TSG.Properties.Resources.ResourceManager.GetObject("TSG4G1_BlockDiagram");
                Locate_BlockDiagram_Picture();
                Amp_Max_Value = 31;
                Frequency_Max_Value = Frequency_4G_Max_Value;
                Frequency_Min_Value = 1;
            }
            else if (lblDevice[0].Text == TSG_Model[2])
            {
                lblMain_Title.Text = MainTitleText[2];
                picBlockDiagram.Image = (System.Drawing.Image)global::TSG.Properties.Resources.ResourceManager.GetObject("VSG6G1_BlockDiagram");
                Locate_BlockDiagram_Picture();
                Amp_Max_Value = 440;
                Frequency_Max_Value = Frequency_12G_Max_Value;
                Frequency_Min_Value = 1;
            }

            // The local copy is compared with PreSelectedIndex. They differ on a real change of
            // selection, or after Remake_TSG_SN_ComboBox stored -1. In that case hopping, IQ and
            // chart data are cleared and the default or last-used settings file is loaded,
            // depending on LastSetting.
            if (Preselected_Index != PreSelectedIndex)
            {
                Hopping_Freq.Clear();
                Set_Hopping_Table("");

                IQ.Clear();
                Pattern_Initialize();
                Set_All_Chart("");
                IQPattern_Path = "";
                IQRawData_Path = "";

                string Setting_File_Path = "";
                if (LastSetting == false)
                {
                    Setting_File_Path = Default_Path + Setting_PresetPath[(int)eSetting.Settings];
                }
                else
                {
                    Setting_File_Path = Default_Path + Setting_PresetPath[(int)eSetting.LastUsedSetting];
                }
                Load_Setting_File(Setting_File_Path);
            }
            // The index is recorded before the clicks below, so any nested selection handling sees
            // it as unchanged.
            PreSelectedIndex = Preselected_Index;
            btnFunction[(int)eFunctionList.Setting].PerformClick();
            rbtFunction[(int)eFunctionType.Frequency].PerformClick();
        }

        private string Return_TSA_Model(string Serial_Number)
        {
            // Characters 2–4 select the model text; any other code returns "Unknown".
            if (Serial_Number.Substring(2, 3) == "218") return "TSA12G1";
            else if (Serial_Number.Substring(2, 3) == "418") return "TSA4G1";
            else if (Serial_Number.Substring(2, 3) == "518") return "TSA5G1";
            else if (Serial_Number.Substring(2, 3) == "618") return "TSA6G1";
            else if (Serial_Number.Substring(2, 3) == "818") return "TSA8G1";
            else return "Unknown";
        }

        private void cboTSA_SN_SelectedIndexChanged(object sender, EventArgs e)
        {
            Exit_Input_TextBox();
            // Serials in cboTSA_SN keep the order of TSADongle, so the combo index maps straight
            // to the dongle list.
            lblDevice[2].Text = Return_TSA_Model(TSADongle[((ComboBox)sender).SelectedIndex].Serial_Number);
            lblLink_Status[2].Text = "Connected";
        }

        private UInt32 Return_ATT_Total_Value(string _Serial_Number, byte att1, byte att2, byte att3)
        {
            UInt32 Result;
            Result = 0;
            // Characters 5–9 of the serial decide how many stages count. "00003" uses att1 only,
            // "00002" uses att1 + 2·att2, and "00001" uses att1 + 2·att2 + 2·att3. Any other
            // suffix gives 0. For example, "00002" with 63 and 31 gives 125, and "00001" with 63,
            // 31 and 31 gives 187.
            if (_Serial_Number.Substring(5, 5) == "00003")
            {
                Result = att1;
            }
            else if (_Serial_Number.Substring(5, 5) == "00002")
            {
                Result = Convert.ToUInt32(att1 + att2 * 2);
            }
            else if (_Serial_Number.Substring(5, 5) == "00001")
            {
                Result = Convert.ToUInt32(att1 + att2 * 2 + att3 * 2);
            }

            return Result;
        }

        /// <summary>
        /// This is the reverse of Return_ATT_Total_Value. Totals up to 63 go into att1 alone. Above
        /// that, att1 becomes 63 or 62 to match the parity of the total, so the remainder is even
        /// for the stages weighted by 2. Totals above 189 leave all three at 0.
        /// </summary>
        private void Return_ATT_Each_Value(UInt32 att, ref byte att1, ref byte att2, ref byte att3)
        {
            att1 = 0;
            att2 = 0;
            att3 = 0;
            if (att <= 63)
            {
                att1 = Convert.ToByte(att);
            }
            else if (att <= (63 + 62))
            {
                // Example: 100 gives att1 62 and att2 19, since 62 + 38 = 100. 101 gives att1 63
                // and att2 19.
                if (att % 2 == 1)
                    att1 = 63;
                else
                    att1 = 62;
                att2 = Convert.ToByte((att - att1) / 2);
            }
            else if (att <= (63 + 63 + 63))
            {
                if (att % 2 == 1)
                    att1 = 63;
                else
                    att1 = 62;
                // Example: 150 gives att1 62, att2 31 and att3 (150 − 62 − 62) / 2 = 13.
                att2 = 31;
                att3 = Convert.ToByte((att - att2 * 2 - att1) / 2);
            }
        }

        /// <summary>
        /// The 90 dB switch is reset to off, so the value button F4[3] starts disabled. The maximum
        /// comes from the serial suffix and matches the totals in Return_ATT_Total_Value. The
        /// current stage values are then read from the attenuator to fill the value button.
        /// </summary>
        private void cboATT_SN_SelectedIndexChanged(object sender, EventArgs e)
        {
            Exit_Input_TextBox();
            lblDevice[3].Text = "Attenuator";
            lblLink_Status[3].Text = "Connected";
            btnSencond_Function_Button_F4[2].Enabled = ((ComboBox)sender).Parent.Enabled;
            ATTDongleArray.Var_Att_90dB_Switch.Status = false;

            btnSencond_Function_Button_F4[2].Tag = ATTDongleArray.Var_Att_90dB_Switch;
            btnSencond_Function_Button_F4[2].Text = Return_Button_Text(ATTDongleArray.Var_Att_90dB_Switch);
            btnSencond_Function_Button_F4[3].Enabled = ((Switch)btnSencond_Function_Button_F4[2].Tag).Status;

            if (ATTDongle[((ComboBox)sender).SelectedIndex].Serial_Number.Substring(5, 5) == "00003")
            {
                ATT_Max_Value = 63;
            }
            else if (ATTDongle[((ComboBox)sender).SelectedIndex].Serial_Number.Substring(5, 5) == "00002")
            {
                ATT_Max_Value = 125;
            }
            else if (ATTDongle[((ComboBox)sender).SelectedIndex].Serial_Number.Substring(5, 5) == "00001")
            {
                ATT_Max_Value = 187;
            }

            // 65-byte buffers are sent and read whole. Byte 0 is left as 0, and the command fields
            // start at byte 1.
            byte[] Input_Buffer = new byte[65];
            uint Number_Of_Byte_Read = 0; /* 會變動的輸入Buffer長度0~報告長度,函式將寫到Buffer的最大長度(Report_Length + Report_ID),FT_READ的Report_ID都為0 */
            ushort subid = Return_SubID((byte)frmMain.SubIDOption.ATT_90DB_Switch);
            Input_Buffer[1] = Delogger_ExID;
            Input_Buffer[2] = (byte)ID.Read_Configuration_To_Dongle;
            // The SubID is sent low byte first. For example, 0x1234 goes out as 0x34 and then
            // 0x12.
            Input_Buffer[3] = (byte)((subid) & 0xFF); //= Low byte
            Input_Buffer[4] = (byte)((subid >> 8) & 0xFF); //= High byte
            Input_Buffer[5] = 0;
            Input_Buffer[6] = 0xAA; /* Preset(Header) */
            Input_Buffer[7] = 0xAA; /* Preset(Header) */
            Input_Buffer[8] = Delogger_ExID; /* Preset(Header) : Switch order*/
            Input_Buffer[9] = 0x03; /* Preset(Header) */
            bool result = API.USB.WriteFile(this.ATTDongle[((ComboBox)sender).SelectedIndex].Device_Handle, Input_Buffer, Convert.ToUInt32(Input_Buffer.Length), ref Number_Of_Byte_Read, IntPtr.Zero);
            byte[] Output_Buffer = new byte[65];
            Number_Of_Byte_Read = 0; /* 會變動的輸入Buffer長度0~報告長度,函式將寫到Buffer的最大長度(Report_Length + Report_ID),FT_READ的Report_ID都為0 */
            result = API.USB.ReadFile(this.ATTDongle[((ComboBox)sender).SelectedIndex].Device_Handle, Output_Buffer, Convert.ToUInt32(Output_Buffer.Length), ref Number_Of_Byte_Read, IntPtr.Zero);

            // Three reply bytes at the header positions Variable_3 to Variable_5 are the stage
            // values, combined by the same serial-suffix rule into the total shown on F4[3].
            ATTDongleArray.Var_Att_90dB_Value.Num = Return_ATT_Total_Value(ATTDongle[((ComboBox)sender).SelectedIndex].Serial_Number, Output_Buffer[(byte)enum_Header.Variable_3], Output_Buffer[(byte)enum_Header.Variable_4], Output_Buffer[(byte)enum_Header.Variable_5]);

            btnSencond_Function_Button_F4[3].Tag = ATTDongleArray.Var_Att_90dB_Value;
            btnSencond_Function_Button_F4[3].Text = Return_Button_Text(btnSencond_Function_Button_F4[3].Tag);
        }

        private void cboPatternGroup_SelectedIndexChanged(object sender, EventArgs e)
        {
            // This local IQ hides the form's IQ field and is refilled for each chart row.
            List<uint> IQ = new List<uint>();
            for (int Row = tchPattern.GetLowerBound(0); Row < tchPattern.GetLength(0); Row++)
            {
                IQ.Clear();
                tchPattern[Row].Header.Text.Clear();
                // The row header is the pattern number g·rows + r written in binary and padded to
                // Pattern.P. For example, group 1 with 4 rows gives row 2 the number 6, or "110"
                // before padding.
                tchPattern[Row].Header.Text.Add(Return_Binary_String_Length(Convert.ToString(((ComboBox)cboPatternGroup).SelectedIndex * tchPattern.Length + Row, 2), Pattern.P));
                for (int index = 0; index < Pattern.PatternLength; index++)
                {
                    // Group g, row r and sample i map to PatternIQ index g·(rows·PatternLength) +
                    // r·PatternLength + i. For example, with 4 rows and a PatternLength of 16,
                    // group 1, row 2, sample 3 gives 64 + 32 + 3 = 99. Indexes past the end are
                    // skipped, so the last group's charts may be short.
                    if (((ComboBox)cboPatternGroup).SelectedIndex * (tchPattern.Length * Pattern.PatternLength) + (index + Pattern.PatternLength * Row) < Pattern.PatternIQ.Count)
                    {
                        IQ.Add(Pattern.PatternIQ[((ComboBox)cboPatternGroup).SelectedIndex * (tchPattern.Length * Pattern.PatternLength) + (index + Pattern.PatternLength * Row)]);
                    }
                }
                Set_IQ_Chart(IQ, ((CheckBox)chkPatternDataStairs).Checked, tchPattern[Row], 16);
            }
        }

        private void cboConstellationMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Raw data uses the form's IQ list and pattern mode uses Pattern.PatternIQ, with the
            // flag differing between them. Any other index leaves the chart unchanged.
            if (((ComboBox)sender).SelectedIndex == (int)eConstellationMode.IQRawData)
            {
                Set_Constellation_Chart(IQ, tchConstellation, false);
            }
            else if (((ComboBox)sender).SelectedIndex == (int)eConstellationMode.Pattern)
            {
                Set_Constellation_Chart(Pattern.PatternIQ, tchConstellation, true);
            }
        }

        private void rbtFunction_CheckedChanged(object sender, EventArgs e)
        {
            Exit_Input_TextBox();
            // Every detail panel is hidden, and then the one indexed by the sender's Tag is shown.
            // The handler does not test Checked, so it acts the same for a button gaining or
            // losing its check.
            for (int Index = pnlFunction_Area_Details.GetLowerBound(0); Index <= pnlFunction_Area_Details.GetUpperBound(0); Index++)
            {
                pnlFunction_Area_Details[Index].Visible = false;
            }
            pnlFunction_Area_Details[Convert.ToInt32(((RadioButton)sender).Tag)].Visible = true;
        }
    }
}
