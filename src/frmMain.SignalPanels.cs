/*
 * Handles the main form's secondary function buttons, each acting on the device selected in
 * cboTSG_SN and sending through the shared TX_Buffer. A click on a Value-tagged button opens the
 * shared txtInput box over that button, whose Tag holds the name of the button being edited. A
 * Switch-tagged button flips its status. Other buttons build a Set_Configuration_To_Dongle command
 * and send it. The hopping and IQ buttons parse a chosen file, send the data packet by packet with
 * progress and stop at the first failure. Only when every packet succeeds do they call
 * Processing_Packet and refresh tables or charts.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.IO;
using System.Windows.Forms;
using DevComponents.Instrumentation;
using TeeChart;

namespace TSG
{
    public partial class frmMain : System.Windows.Forms.Form
    {
        #region 特別功能按鍵 - 设置IQ数据
        /// <summary>
        /// Appends a new two-bit state to CurChar: a "1" steps the state in characters 1 and 2 of
        /// CurMSKCode up by one modulo 4, and a "0" steps it down. For example, ("1", "x11") gives
        /// "100" and ("0", "x00") gives "011".
        /// </summary>
        private string Return_Next_MSK_Code(string CurChar, string CurMSKCode)
        {
            string Return_Code = "";
            // CurMSKCode needs at least three characters, or Substring(1, 2) throws; any state or
            // CurChar not matched below leaves the empty string as the result.
            if (CurMSKCode.Substring(1, 2) == "00")
            {
                if (CurChar == "0") { Return_Code = CurChar + "11"; }
                else if (CurChar == "1") { Return_Code = CurChar + "01"; }
            }
            else if (CurMSKCode.Substring(1, 2) == "01")
            {
                if (CurChar == "0") { Return_Code = CurChar + "00"; }
                else if (CurChar == "1") { Return_Code = CurChar + "10"; }
            }
            else if (CurMSKCode.Substring(1, 2) == "10")
            {
                if (CurChar == "0") { Return_Code = CurChar + "01"; }
                else if (CurChar == "1") { Return_Code = CurChar + "11"; }
            }
            else if (CurMSKCode.Substring(1, 2) == "11")
            {
                if (CurChar == "0") { Return_Code = CurChar + "10"; }
                else if (CurChar == "1") { Return_Code = CurChar + "00"; }
            }
            return Return_Code;
        }
        /// <summary>
        /// Frames the leading bit of the current entry with the leading bits of its neighbours,
        /// then appends the rest of the current entry.
        /// </summary>
        private string Return_GMSK_Code(List<string> DataStreamString, int CurDataStreamIndex)
        {
            string Return_Code = "";
            // At either end of the stream the missing neighbour defaults to "1".
            string PreviousChar = "1"; string NextChar = "1";
            if (CurDataStreamIndex != 0) PreviousChar = DataStreamString[CurDataStreamIndex - 1].Substring(0, 1);
            if (CurDataStreamIndex != DataStreamString.Count - 1) NextChar = DataStreamString[CurDataStreamIndex + 1].Substring(0, 1);
            // Example: for ["011","110","000"], index 1 gives prev "0", current "1", next "0" and
            // tail "10", so "01010". Index 0 gives "10111".
            Return_Code = PreviousChar + DataStreamString[CurDataStreamIndex].Substring(0, 1) + NextChar + DataStreamString[CurDataStreamIndex].Substring(1);
            return Return_Code;
        }

        #endregion

        #region 副功能按鍵
        /// <summary>
        /// Marks the clicked button as the chosen option within its parent panel, then sends that
        /// option to the selected device in one configuration command.
        /// </summary>
        private void btnSencond_Function_Button_F0_Click(object sender, EventArgs e)
        {
            // The button's Name must be a numeric string that fits in a byte, or Convert.ToByte
            // throws.
            Set_Second_Function_Button_Tag(((Button)sender).Parent, Convert.ToByte(((Button)sender).Name));
            Set_Second_Function_Button_Color(((Button)sender).Parent, true);
            byte cmdIdx = Convert.ToByte(Return_Option_Byte(sender));
            Make_Command(ref TX_Buffer, (byte)ID.Set_Configuration_To_Dongle, Return_SubID(cmdIdx));
            bool returnData = Processing_Config_Command(cboTSG_SN.SelectedIndex, TX_Buffer, false);
            // -1 is passed where the file upload handlers pass a percentage, because this is a
            // single command with no progress to show.
            Show_Upload_Message(-1, returnData);
        }

        /// <summary>
        /// Three cases by the button's Tag: a Value opens or refocuses the input box, and anything
        /// else closes the box and sends a configuration command.
        /// </summary>
        private void btnSencond_Function_Button_F1_Click(object sender, EventArgs e)
        {
            // A pending edit in the open input box is first committed by clicking the Enter button
            // that matches the current unit label, so switching buttons does not lose a typed
            // value.
            if (txtInput.Visible == true)
            {
                Button enterButton = Get_Enter_Button(lblUnit.Text);

                enterButton.PerformClick();
            }

            if (((Button)sender).Tag is Value)
            {
                // txtInput.Tag names the button whose value is being edited; the box is only
                // repositioned and reloaded when a different button is clicked.
                if (Convert.ToString(txtInput.Tag) != ((Button)sender).Name)
                {
                    txtInput.Tag = ((Button)sender).Name;
                    Return_InputBox_Value((Value)((Button)sender).Tag);
                    Set_Input_TextBox_Location_And_Size((Button)sender);
                    lblUnit.Visible = true;
                    txtInput.Visible = true;
                }
                txtInput.Focus();
                // A second click on the same button only refocuses the box and puts the caret
                // after the last character.
                txtInput.Select(txtInput.Text.Length, 0);
            }
            else
            {
                Exit_Input_TextBox();
                byte cmdIdx = Convert.ToByte(Return_Option_Byte(sender));
                Make_Command(ref TX_Buffer, (byte)ID.Set_Configuration_To_Dongle, Return_SubID(cmdIdx));
                bool returnData = Processing_Config_Command(cboTSG_SN.SelectedIndex, TX_Buffer, false);
                Show_Upload_Message(-1, returnData);
            }
        }

        /// <summary>
        /// Uploads a hopping file to the selected device, then shows the resulting hopping table.
        /// </summary>
        private void btnSencond_Function_Button_F2_Click(object sender, EventArgs e)
        {
            Set_Second_Function_Button_Tag(((Button)sender).Parent, Convert.ToByte(((Button)sender).Name));
            Set_Second_Function_Button_Color(((Button)sender).Parent, true);

            string file_path = "";
            // file_path stays empty when no file is chosen, and then nothing further happens.
            Open_File(sender, Hopping_Path, Hopping_Demo_File_Path, ref file_path);
            if (file_path != "")
            {
                if (Read_Hopping_File(((Button)sender).Text, file_path, ref Hopping_TX))               //將Hopping 檔案轉換
                {
                    bool returnData = false;
                    // Packet count is the number of six-entry groups, rounded up, plus one more
                    // packet. For example, 13 entries give 2 + 1 + 1 = 4 packets, 12 give 3, and 0
                    // give 1.
                    ushort allPacket = Convert.ToUInt16(Hopping_TX.Count / 6 + ((Hopping_TX.Count % 6) == 0 ? 0 : 1) + 1);
                    for (ushort CurPacket = 0; CurPacket < allPacket; CurPacket++)
                    {
                        // Bit 15 is set on every packet's sub ID; the packet index itself is
                        // encoded by Return_SubID.
                        Make_Command(ref TX_Buffer, (byte)ID.Set_Hopping_To_Dongle, (ushort)(Return_SubID(CurPacket) | 0x8000));
                        returnData = Processing_Array_Command(cboTSG_SN.SelectedIndex, TX_Buffer);
                        if (returnData == false)
                        {
                            // On failure the percentage counts only the packets already confirmed.
                            // For example, a failure on packet 2 of 4 shows 50 before the loop
                            // stops.
                            Show_Upload_Message(Convert.ToDouble(CurPacket) / Convert.ToDouble(allPacket) * 100, returnData);
                            break;
                        }
                        // After each confirmed packet the progress reaches (CurPacket + 1) /
                        // allPacket, so the last packet shows 100.
                        Show_Upload_Message(Convert.ToDouble(CurPacket + 1) / Convert.ToDouble(allPacket) * 100, returnData);
                    }
                    // returnData holds the result of the last packet sent, so this branch runs
                    // only when the loop completed without breaking.
                    if (returnData == true)
                    {
                        // TX_Buffer still holds the last packet's command at this point.
                        Processing_Packet(cboTSG_SN.SelectedIndex, TX_Buffer);
                        Set_Hopping_Table(file_path);
                        // Switches the main view to the second function tab once the table is
                        // loaded.
                        rbtFunction[1].PerformClick();
                    }
                }
            }
        }

        /// <summary>
        /// Same input-box handling as F1; a Switch tag toggles locally without sending anything,
        /// and any other tag sends a configuration command.
        /// </summary>
        private void btnSencond_Function_Button_F3_Click(object sender, EventArgs e)
        {
            if (txtInput.Visible == true)
            {
                Button enterButton = Get_Enter_Button(lblUnit.Text);

                enterButton.PerformClick();
            }

            if (((Button)sender).Tag is Value)
            {
                if (Convert.ToString(txtInput.Tag) != ((Button)sender).Name)
                {
                    txtInput.Tag = ((Button)sender).Name;
                    Return_InputBox_Value((Value)((Button)sender).Tag);
                    Set_Input_TextBox_Location_And_Size((Button)sender);
                    lblUnit.Visible = true;
                    txtInput.Visible = true;
                }
                txtInput.Focus();
                txtInput.Select(txtInput.Text.Length, 0);
            }
            else
            {
                Exit_Input_TextBox();

                // Flipping the Switch only changes the button's object and text; no command is
                // built on this path.
                if (((Button)sender).Tag is Switch)
                {
                    ((Switch)((Button)sender).Tag).Status = !((Switch)((Button)sender).Tag).Status;
                    ((Button)sender).Text = Return_Button_Text(((Button)sender).Tag);
                    // The first switch title gates buttons 3 and 4 of this panel and forces button
                    // 4's value to 2 when on and 1 when off.
                    if (((Switch)((Button)sender).Tag).Title == Switch_Para_Title[0])
                    {
                        btnSencond_Function_Button_F3[3].Enabled = ((Switch)((Button)sender).Tag).Status;
                        btnSencond_Function_Button_F3[4].Enabled = ((Switch)((Button)sender).Tag).Status;
                        if (((Switch)((Button)sender).Tag).Status)
                        {
                            ((Value)btnSencond_Function_Button_F3[4].Tag).Num = 2;
                        }
                        else
                        {
                            ((Value)btnSencond_Function_Button_F3[4].Tag).Num = 1;
                        }
                        // The button text is rebuilt from the modified Value so it shows the
                        // forced number.
                        btnSencond_Function_Button_F3[4].Text = Return_Button_Text(btnSencond_Function_Button_F3[4].Tag);
                    }
                }
                else
                {//Bool

                    byte cmdIdx = Convert.ToByte(Return_Option_Byte(sender));
                    Make_Command(ref TX_Buffer, (byte)ID.Set_Configuration_To_Dongle, Return_SubID(cmdIdx));
                    bool returnData = Processing_Config_Command(cboTSG_SN.SelectedIndex, TX_Buffer, false);
                    Show_Upload_Message(-1, returnData);
                }
            }
        }

        /// <summary>
        /// Same input-box handling as F1; Switch buttons mirror their new status into device state,
        /// and other tags do nothing.
        /// </summary>
        private void btnSencond_Function_Button_F4_Click(object sender, EventArgs e)
        {
            if (txtInput.Visible == true)
            {
                Button enterButton = Get_Enter_Button(lblUnit.Text);

                enterButton.PerformClick();
            }

            if (((Button)sender).Tag is Value)
            {
                if (Convert.ToString(txtInput.Tag) != ((Button)sender).Name)
                {
                    txtInput.Tag = ((Button)sender).Name;
                    Return_InputBox_Value((Value)((Button)sender).Tag);
                    Set_Input_TextBox_Location_And_Size((Button)sender);
                    lblUnit.Visible = true;
                    txtInput.Visible = true;
                }
                txtInput.Focus();
                txtInput.Select(txtInput.Text.Length, 0);
            }
            else
            {
                Exit_Input_TextBox();

                if (((Button)sender).Tag is Switch)
                {
                    ((Switch)((Button)sender).Tag).Status = !((Switch)((Button)sender).Tag).Status;
                    ((Button)sender).Text = Return_Button_Text(((Button)sender).Tag);

                    if (((Switch)((Button)sender).Tag).Title == Switch_Para_Title[1])
                    {
                        // The 30 dB switch is copied into the currently selected device's record,
                        // and the amplitude label is recomputed so it reflects the change.
                        DongleArray[cboTSG_SN.SelectedIndex].Fix_Att_30dB_Switch.Status = ((Switch)((Button)sender).Tag).Status;
                        Update_Amp_Value_Label(cboTSG_SN.SelectedIndex);
                    }
                    else if (((Switch)((Button)sender).Tag).Title == Switch_Para_Title[2])
                    {
                        // The 90 dB switch lives on the single ATTDongleArray object rather than
                        // per device, and it enables or disables button 3 of this panel.
                        ATTDongleArray.Var_Att_90dB_Switch.Status = ((Switch)((Button)sender).Tag).Status;
                        btnSencond_Function_Button_F4[3].Enabled = ((Switch)((Button)sender).Tag).Status;
                    }
                }
                else
                {//Bool

                    //判斷不做

                }
            }
        }

        /// <summary>
        /// Identical in behaviour to the F0 handler: marks the chosen option and sends it as one
        /// configuration command.
        /// </summary>
        private void btnSencond_Function_Button_F5_Click(object sender, EventArgs e)
        {
            Set_Second_Function_Button_Tag(((Button)sender).Parent, Convert.ToByte(((Button)sender).Name));
            Set_Second_Function_Button_Color(((Button)sender).Parent, true);
            byte cmdIdx = Convert.ToByte(Return_Option_Byte(sender));
            Make_Command(ref TX_Buffer, (byte)ID.Set_Configuration_To_Dongle, Return_SubID(cmdIdx));
            bool returnData = Processing_Config_Command(cboTSG_SN.SelectedIndex, TX_Buffer, false);
            Show_Upload_Message(-1, returnData);
        }

        /// <summary>
        /// Reads 18 "name,value" lines in the fixed Mode_Name order, checks each value's range and
        /// packs the device fields into _Mode. An empty path returns false. Any other failure
        /// rewrites the file with Save_Preset_To_File and parses it again, and this repeats until
        /// a pass succeeds.
        /// </summary>
        private bool Read_Mode_File(string File_Path, ref List<byte> _Mode)
        {
            // Holds the pass result; each retry starts again at true.
            bool boolReturn = true;
            UInt16 freq = 0;
            ulong Time_Period_MinValue = 0;
            do
            {
                boolReturn = true;
                if (File_Path != "")
                {
                    // _Mode is cleared at the start of each pass, so bytes from a failed pass
                    // never carry into the next one.
                    _Mode.Clear();
                    //防止 table ID 還有packet ID 跑掉
                    int y = 1;
                    StreamReader sr = new StreamReader(File_Path);
                    // i is the index of the next expected line in Mode_Name and advances only on a
                    // successful line; y is a running position shared with Add_Data_To_Buffer.
                    int i = 0;
                    do
                    {
                        string line = sr.ReadLine();
                        // A null line at the start or middle of the file fails the pass.
                        if (line == null) boolReturn = false;

                        if (boolReturn)
                        {
                            string[] s = line.Split(new Char[] { ',' });
                            // A value containing a comma yields more than two fields and fails the
                            // pass.
                            boolReturn = (s.GetLength(0) == 2);

                            if (boolReturn)
                            {
                                // Once boolReturn is false it is never reset within a pass, so the
                                // remaining lines are still read but skipped, and the pass fails
                                // after the whole file has been read.
                                if (Mode_Name[i] == s[0])
                                {
                                    if (i == 0)
                                    {
                                        // Convert.ToInt32 throws on a non-numeric value; such an
                                        // exception leaves the method instead of triggering the
                                        // rewrite-and-retry path.
                                        if (Convert.ToInt32(s[1]) <= 5 && Convert.ToInt32(s[1]) >= 0)
                                        {
                                            // Values 0..5 map to low bits 0, 1, 2, 4, 5 and 6,
                                            // skipping 3. Values 0 and 3 choose
                                            // Time_Period_Min_Value1 as the period floor, and the
                                            // others choose Time_Period_Min_Value2.
                                            if (Convert.ToInt32(s[1]) == 0) { freq = 0; Time_Period_MinValue = Time_Period_Min_Value1; }
                                            else if (Convert.ToInt32(s[1]) == 1) { freq = 1; Time_Period_MinValue = Time_Period_Min_Value2; }
                                            else if (Convert.ToInt32(s[1]) == 2) { freq = 2; Time_Period_MinValue = Time_Period_Min_Value2; }
                                            else if (Convert.ToInt32(s[1]) == 3) { freq = 4; Time_Period_MinValue = Time_Period_Min_Value1; }
                                            else if (Convert.ToInt32(s[1]) == 4) { freq = 5; Time_Period_MinValue = Time_Period_Min_Value2; }
                                            else if (Convert.ToInt32(s[1]) == 5) { freq = 6; Time_Period_MinValue = Time_Period_Min_Value2; }
                                        }
                                        else boolReturn = false;
                                    }
                                    else if (i == 1)
                                    {
                                        // Values 0 to 3 are accepted; 1 sets bit 4 and 2 sets bit
                                        // 5, while 0 and 3 add no bits.
                                        if (Convert.ToInt32(s[1]) <= 3 && Convert.ToInt32(s[1]) >= 0)
                                        {
                                            if (Convert.ToInt32(s[1]) == 0) { }
                                            else if (Convert.ToInt32(s[1]) == 1) { freq = Convert.ToUInt16(freq | ((int)(0x1 << 4))); }
                                            else if (Convert.ToInt32(s[1]) == 2) { freq = Convert.ToUInt16(freq | ((int)(0x1 << 5))); }
                                        }
                                        else boolReturn = false;
                                    }
                                    else if (i == 2)
                                    {
                                        // A value of 1 sets bit 3.
                                        if (Convert.ToInt32(s[1]) <= 1 && Convert.ToInt32(s[1]) >= 0)
                                        {
                                            if (Convert.ToInt32(s[1]) == 1) { freq = Convert.ToUInt16(freq | ((int)(0x1 << 3))); }
                                        }
                                        else boolReturn = false;
                                    }
                                    else if (i == 3)
                                    {
                                        if (Convert.ToInt32(s[1]) <= 2 && Convert.ToInt32(s[1]) >= 0)
                                        {
                                            // The value is shifted into bits 12 and 13, so 2
                                            // becomes 0x2000.
                                            freq = Convert.ToUInt16(freq | Convert.ToInt16(s[1]) << 12);
                                        }
                                        else boolReturn = false;
                                    }
                                    else if (i == 4)
                                    {
                                        if (Convert.ToInt32(s[1]) <= 1 && Convert.ToInt32(s[1]) >= 0)
                                        {
                                            if (Convert.ToInt32(s[1]) == 0) { }
                                            else if (Convert.ToInt32(s[1]) == 1) { freq = Convert.ToUInt16(freq | 0x8000); }
                                            _Mode.Add(Convert.ToByte(freq & 0xFF));
                                            _Mode.Add(Convert.ToByte((freq >> 8) & 0xFF));
                                        }
                                        else boolReturn = false;
                                    }
                                    else if (i == 5)
                                    {
                                        if (Convert.ToUInt64(s[1]) <= Frequency_Max_Value && Convert.ToUInt64(s[1]) >= Frequency_Min_Value)
                                        {
                                            // Written as eight bytes, least significant first; for
                                            // example 2400000000 (0x8F0D1800) would be stored as
                                            // 00 18 0D 8F 00 00 00 00.
                                            ulong frequency_value = Convert.ToUInt64(s[1]);
                                            _Mode.Add(Convert.ToByte(frequency_value & 0xFF));             //→Output frequency
                                            _Mode.Add(Convert.ToByte((frequency_value >> 8) & 0xFF));
                                            _Mode.Add(Convert.ToByte((frequency_value >> 16) & 0xFF));
                                            _Mode.Add(Convert.ToByte((frequency_value >> 24) & 0xFF));
                                            _Mode.Add(Convert.ToByte((frequency_value >> 32) & 0xFF));
                                            _Mode.Add(Convert.ToByte((frequency_value >> 40) & 0xFF));
                                            _Mode.Add(Convert.ToByte((frequency_value >> 48) & 0xFF));
                                            _Mode.Add(Convert.ToByte((frequency_value >> 56) & 0xFF));
                                            // These appends bypass Add_Data_To_Buffer, so y is set
                                            // by hand to the value the later helper calls continue
                                            // from.
                                            y = 10;
                                        }
                                        else boolReturn = false;
                                    }
                                    else if (i == 6)
                                    {
                                        if (Convert.ToInt32(s[1]) <= 1000000000 && Convert.ToInt32(s[1]) >= 1)
                                        {
                                            // Range 1 to 1000000000, written as four bytes through
                                            // the shared helper.
                                            Add_Data_To_Buffer(Convert.ToUInt32(s[1]), 4, ref y, ref _Mode);
                                        }
                                        else boolReturn = false;
                                    }
                                    else if (i == 7)
                                    {
                                        // The lower bound is 1 and the upper bound is the
                                        // calibration maximum; the value is written as two bytes.
                                        if (Convert.ToInt32(s[1]) <= Frequency_Cal_Max_Value && Convert.ToInt32(s[1]) >= 1)
                                        {
                                            Add_Data_To_Buffer(Convert.ToUInt32(s[1]), 2, ref y, ref _Mode);
                                        }
                                        else boolReturn = false;
                                    }
                                    else if (i == 8)
                                    {
                                        if (Convert.ToUInt64(s[1]) <= Time_Period_Max_Value && Convert.ToUInt64(s[1]) >= Time_Period_MinValue)
                                        {
                                            UInt32 data = 0; UInt16 freqKHz = 0;
                                            Return_Timer_Para("main", Convert.ToUInt32(Convert.ToUInt64(s[1]) / 1000), ref data, ref freqKHz);
                                            Add_Data_To_Buffer(data, 4, ref y, ref _Mode);
                                        }
                                        else boolReturn = false;
                                    }
                                    else if (i == 9)
                                    {
                                        if ((Convert.ToUInt64(s[1]) <= 5000000000UL) && (Convert.ToUInt64(s[1]) >= Pulse_Width_Min_Value))
                                        {
                                            UInt16 freqKHz = 0; UInt32 data = 0;
                                            // Widths at or above RapidPulseThreshold are converted
                                            // as timer settings from value/1000, and shorter ones
                                            // as a delay from the full value.
                                            if (Convert.ToUInt64(s[1]) >= RapidPulseThreshold)
                                            {
                                                Return_Timer_Para("signal_on", Convert.ToUInt32(Convert.ToUInt64(s[1]) / 1000), ref data, ref freqKHz);
                                            }
                                            else
                                            {
                                                // On the delay path freqKHz stays 0, so the second
                                                // two-byte field is written as zero.
                                                Return_Delay_Para(Convert.ToUInt32(Convert.ToUInt64(s[1])), ref data, false);
                                            }
                                            // Both paths write two bytes of data followed by two
                                            // bytes of freqKHz, so the packed length does not
                                            // depend on which path was taken.
                                            Add_Data_To_Buffer(data, 2, ref y, ref _Mode);
                                            Add_Data_To_Buffer(freqKHz, 2, ref y, ref _Mode);
                                        }
                                        else boolReturn = false;
                                    }
                                    else if (i == 10)
                                    {
                                        // Same scheme as the pulse width, with its own minimum,
                                        // the "signal_off" timer name and true passed to the delay
                                        // conversion.
                                        if ((Convert.ToUInt64(s[1]) <= 5000000000UL) && (Convert.ToUInt64(s[1]) >= Pulse_Delay_Min_Value))
                                        {
                                            UInt16 freqKHz = 0; UInt32 data = 0;
                                            if (Convert.ToUInt64(s[1]) >= RapidPulseThreshold)
                                            {
                                                Return_Timer_Para("signal_off", Convert.ToUInt32(Convert.ToUInt64(s[1]) / 1000), ref data, ref freqKHz);
                                            }
                                            else
                                            {
                                                Return_Delay_Para(Convert.ToUInt32(Convert.ToUInt64(s[1])), ref data, true);
                                            }
                                            Add_Data_To_Buffer(data, 2, ref y, ref _Mode);
                                            Add_Data_To_Buffer(freqKHz, 2, ref y, ref _Mode);
                                        }
                                        else boolReturn = false;
                                    }
                                    else if (i == 11)
                                    {
                                        // Range 1 to 250, written as a single byte.
                                        if (Convert.ToInt32(s[1]) <= 250 && Convert.ToInt32(s[1]) >= 1)
                                        {
                                            Add_Data_To_Buffer(Convert.ToUInt32(s[1]), 1, ref y, ref _Mode);
                                        }
                                        else boolReturn = false;
                                    }
                                    else if (i == 12)
                                    {
                                        // The value is written as the low two bytes of an int; a
                                        // negative value, if the range allows one, is stored in
                                        // two's complement, so -5 would give 0xFB then 0xFF.
                                        if (Convert.ToInt32(s[1]) <= Amp_Cal_Max_Value && Convert.ToInt32(s[1]) >= Amp_Cal_Min_Value)
                                        {
                                            _Mode.Add(Convert.ToByte((Convert.ToInt32(s[1]) & 0xFF)));
                                            _Mode.Add(Convert.ToByte((Convert.ToInt32(s[1]) >> 8) & 0xFF));
                                            y += 2;
                                        }
                                        else boolReturn = false;
                                    }
                                    else if (i == 13)
                                    {
                                        // Accepted from 31 to 65000 and stored minus one, so 100
                                        // is written as 99 in four bytes.
                                        if (Convert.ToInt32(s[1]) <= 65000 && Convert.ToInt32(s[1]) >= 31)
                                        {
                                            Add_Data_To_Buffer(Convert.ToUInt32(s[1]) - 1, 4, ref y, ref _Mode);
                                        }
                                        else boolReturn = false;
                                    }
                                    else if (i == 14)
                                    {
                                        DongleArray[cboTSG_SN.SelectedIndex].Wave_Freq = new Value(Convert.ToUInt64(s[1]), Freq_Unit[(int)Freq_Unit_Parameter.MHz], Value_Para_Title[(int)Value_Parameter.Wave_Freq]);

                                    }
                                    else if (i == 15)
                                    {
                                        DongleArray[cboTSG_SN.SelectedIndex].AM_Para = Convert.ToDouble(s[1]);

                                    }
                                    else if (i == 16)
                                    {
                                        DongleArray[cboTSG_SN.SelectedIndex].FM_Para = Convert.ToDouble(s[1]);

                                    }
                                    else if (i == 17)
                                    {
                                        DongleArray[cboTSG_SN.SelectedIndex].PM_Para = Convert.ToDouble(s[1]);

                                    }
                                }
                                else boolReturn = false;
                            }
                            // i advances only when the line passed, so the count checked below
                            // equals the number of leading valid lines.
                            if (boolReturn) { i++; }
                        }
                    }
                    while (!sr.EndOfStream);
                    // The reader is closed only after the loop ends normally.
                    sr.Close();
                    // A file with fewer than the 18 expected lines fails the pass even if every
                    // line read was valid.
                    if (i != 18) boolReturn = false;
                }
                else return false;

                if (!boolReturn)
                {
                    // The file is rewritten in place so the next pass parses the regenerated
                    // content.
                    Save_Preset_To_File(File_Path);
                }
            }
            while (!boolReturn);

            return boolReturn;
        }

        #endregion

        #region 副功能按鍵
        /// <summary>
        /// Returns the file name without folder or extension. For example, "a\\b\\wave.csv" gives
        /// "wave", and an empty path gives an empty string.
        /// </summary>
        private string Return_FileName(string FilePathString)
        {
            if (FilePathString == "") return "";
            else return Path.GetFileNameWithoutExtension(FilePathString.Substring(FilePathString.LastIndexOf("\\") + 1));
        }
        #endregion


        #region 特別功能按鍵
        /// <summary>
        /// Shared first step of the IQ buttons: commits any pending edit, then either opens the
        /// input box for a Value-tagged button or clears all IQ panel data and marks the button as
        /// selected.
        /// </summary>
        private void IQ_Mode_Panel_Button_Click(object sender)
        {
            if (txtInput.Visible == true)
            {
                Button enterButton = Get_Enter_Button(lblUnit.Text);

                enterButton.PerformClick();
            }

            // On the Value path the IQ panel is left intact and the button selection is not
            // changed.
            if (((Button)sender).Tag is Value)
            {
                if (Convert.ToString(txtInput.Tag) != ((Button)sender).Name)
                {
                    txtInput.Tag = ((Button)sender).Name;
                    Return_InputBox_Value((Value)((Button)sender).Tag);
                    Set_Input_TextBox_Location_And_Size((Button)sender);
                    lblUnit.Visible = true;
                    txtInput.Visible = true;
                }
                txtInput.Focus();
                txtInput.Select(txtInput.Text.Length, 0);
            }
            else
            {
                Exit_Input_TextBox();
                //Clear Data & Chart
                Reset_All_IQ_Panel();

                Set_Second_Function_Button_Tag(((Button)sender).Parent, Convert.ToByte(((Button)sender).Name));
                Set_Second_Function_Button_Color(((Button)sender).Parent, true);
            }
        }

        /// <summary>
        /// Uploads an analog IQ file and, on full success, redraws the charts and switches to the
        /// third function tab.
        /// </summary>
        private void btnSencond_Function_Button_F6_Click(object sender, EventArgs e)
        {
            IQ_Mode_Panel_Button_Click(sender);

            string file_path = "";
            // Open_File is reached whichever branch the shared helper took.
            Open_File(sender, Analog_Mod_Path, Analog_Mod_Demo_File_Path, ref file_path);
            if (file_path != "")
            {
                if (Read_Analog_IQ_File(((Button)sender).Text, file_path, ref IQ_TX))
                {
                    bool returnData = false;
                    // Return_Max_Sequence gives the highest packet index, not a count, so the loop
                    // below is inclusive and sends allPacket + 1 packets.
                    ushort allPacket = Return_Max_Sequence(IQ_TX);
                    for (ushort CurPacket = 0; CurPacket <= allPacket; CurPacket++)
                    {
                        Make_Command(ref TX_Buffer, (byte)ID.Set_IQ_To_Dongle, (ushort)(Return_SubID(CurPacket) | 0x8000));
                        returnData = Processing_Array_Command(cboTSG_SN.SelectedIndex, TX_Buffer);
                        if (returnData == false)
                        {
                            // Progress uses allPacket + 1 as the total. For example, with a
                            // maximum index of 4, a failure on packet 2 shows 40 and the third
                            // confirmed packet shows 60.
                            Show_Upload_Message(Convert.ToDouble(CurPacket) / Convert.ToDouble(allPacket + 1) * 100, returnData);
                            break;
                        }
                        Show_Upload_Message(Convert.ToDouble(CurPacket + 1) / Convert.ToDouble(allPacket + 1) * 100, returnData);
                    }
                    if (returnData == true)
                    {
                        Processing_Packet(cboTSG_SN.SelectedIndex, TX_Buffer);
                        //Clear Data & Chart     
                        Pattern_Initialize();
                        Set_All_Chart(file_path);
                        // Only one of the two IQ source paths is kept: analog uploads record the
                        // raw-data path and clear the pattern path, and F7 and F8 do the reverse.
                        IQPattern_Path = "";IQRawData_Path = file_path;
                        Update_Mode_Infomation_Panel(cboTSG_SN.SelectedIndex);
                        rbtFunction[2].PerformClick();
                    }
                }
            }
        }

        /// <summary>
        /// Uploads a digital IQ file using the selected device's amplitude and phase shift values,
        /// then builds the final pattern and redraws the charts.
        /// </summary>
        private void btnSencond_Function_Button_F7_Click(object sender, EventArgs e)
        {
            IQ_Mode_Panel_Button_Click(sender);

            string file_path = "";
            Open_File(sender, Digital_Mod_Path, Digital_Mod_Demo_File_Path, ref file_path);
            if (file_path != "")
            {
                // The false flag selects the digital reading mode; F8 passes true for phase
                // modulation. The shift values are narrowed to sbyte and short before the call.
                if (Read_Digital_IQ_File(((Button)sender).Text, file_path, false, ref Pattern_TX, ref IQ_TX, (sbyte)DongleArray[cboTSG_SN.SelectedIndex].IQ_Amplitude_Shift.Num,(short)DongleArray[cboTSG_SN.SelectedIndex].IQ_Phase_Shift.Num))
                {
                    bool returnData = false;
                    ushort allPacket = Return_Max_Sequence(IQ_TX);
                    for (ushort CurPacket = 0; CurPacket <= allPacket; CurPacket++)
                    {
                        Make_Command(ref TX_Buffer, (byte)ID.Set_IQ_To_Dongle, (ushort)(Return_SubID(CurPacket) | 0x8000));
                        returnData = Processing_Array_Command(cboTSG_SN.SelectedIndex, TX_Buffer);
                        if (returnData == false)
                        {
                            Show_Upload_Message(Convert.ToDouble(CurPacket) / Convert.ToDouble(allPacket + 1) * 100, returnData);
                            break;
                        }
                        Show_Upload_Message(Convert.ToDouble(CurPacket + 1) / Convert.ToDouble(allPacket + 1) * 100, returnData);
                    }
                    if (returnData == true)
                    {
                        Processing_Packet(cboTSG_SN.SelectedIndex, TX_Buffer);
                        // The final pattern is built from Pattern_TX only after every packet has
                        // been accepted.
                        Make_Final_Pattern(Pattern, Pattern_TX);
                        Set_All_Chart(file_path);
                        IQPattern_Path = file_path;IQRawData_Path = "";
                        Update_Mode_Infomation_Panel(cboTSG_SN.SelectedIndex);
                        rbtFunction[2].PerformClick();
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as F7, but reads the phase modulation file location and passes true to the IQ
        /// file reader.
        /// </summary>
        private void btnSencond_Function_Button_F8_Click(object sender, EventArgs e)
        {
            IQ_Mode_Panel_Button_Click(sender);

            string file_path = "";
            Open_File(sender, Phase_Mod_Path, Phase_Mod_Demo_File_Path, ref file_path);
            if (file_path != "")
            {
                if (Read_Digital_IQ_File(((Button)sender).Text, file_path, true, ref Pattern_TX, ref IQ_TX, (sbyte)DongleArray[cboTSG_SN.SelectedIndex].IQ_Amplitude_Shift.Num, (short)DongleArray[cboTSG_SN.SelectedIndex].IQ_Phase_Shift.Num))
                {
                    bool returnData = false;
                    ushort allPacket = Return_Max_Sequence(IQ_TX);
                    for (ushort CurPacket = 0; CurPacket <= allPacket; CurPacket++)
                    {
                        Make_Command(ref TX_Buffer, (byte)ID.Set_IQ_To_Dongle, (ushort)(Return_SubID(CurPacket) | 0x8000));
                        returnData = Processing_Array_Command(cboTSG_SN.SelectedIndex, TX_Buffer);
                        if (returnData == false)
                        {
                            Show_Upload_Message(Convert.ToDouble(CurPacket) / Convert.ToDouble(allPacket + 1) * 100, returnData);
                            break;
                        }
                        Show_Upload_Message(Convert.ToDouble(CurPacket + 1) / Convert.ToDouble(allPacket + 1) * 100, returnData);
                    }
                    if (returnData == true)
                    {
                        Processing_Packet(cboTSG_SN.SelectedIndex, TX_Buffer);
                        Make_Final_Pattern(Pattern, Pattern_TX);
                        Set_All_Chart(file_path);
                        IQPattern_Path = file_path;IQRawData_Path = "";
                        Update_Mode_Infomation_Panel(cboTSG_SN.SelectedIndex);
                        rbtFunction[2].PerformClick();
                    }
                }
            }
        }
        #endregion
    }
}
