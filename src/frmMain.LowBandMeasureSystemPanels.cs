/*
 * Click handlers for the second-function button panels on the main form: a low-band switch and
 * modulation-file uploads, AM/FM/PM generation, option selection, starting and stopping
 * measurement, calibration upload, password and version, and setting files. Most handlers first
 * commit any pending edit by clicking the Enter button that matches lblUnit. They then branch on
 * the button's Tag type. A Value opens the shared txtInput editor over the button, and a Switch
 * toggles and sends a configuration command. Other buttons are told apart by Name or Text. Uploads
 * fill IQ_TX, send numbered packets through the shared TX_Buffer to the dongle selected in
 * cboTSG_SN, and refresh charts and the info panel only when every packet succeeded.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.Data;

namespace TSG
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Handles the low-band panel buttons: a Value tag opens the editor, a Switch tag toggles
        /// low band, and names "2", "3" and "4" load files or open the AM FM PM panel.
        /// </summary>
        private void btnSencond_Function_Button_F9_Click(object sender, EventArgs e)
        {
            // Applies any half-typed value from another button before this click changes state, so
            // that edit is not lost when txtInput is re-targeted.
            if (txtInput.Visible)
            {
                Button btn_Enter = Get_Enter_Button(lblUnit.Text);
                btn_Enter.PerformClick();
            }

            if (((Button)sender).Tag is Value)
            {
                // txtInput.Tag holds the name of the button the editor serves. When it already
                // matches, the box is only refocused, so the typed text is kept rather than
                // reloaded from the Value.
                if (Convert.ToString(txtInput.Tag) != ((Button)sender).Name)
                {
                    txtInput.Tag = ((Button)sender).Name;

                    Return_InputBox_Value((Value)((Button)sender).Tag);

                    Set_Input_TextBox_Location_And_Size(((Button)sender));

                    lblUnit.Visible = true;
                    txtInput.Visible = true;
                }

                txtInput.Focus();
                // Puts the caret after the last character so typing appends to the shown value.
                txtInput.Select(txtInput.Text.Length, 0);
            }
            else
            {
                Byte Subit_Data;
                Boolean Comm_Result;

                if (((Button)sender).Tag is Switch)
                {
                    // Low band state lives on the selected dongle, so each serial in cboTSG_SN
                    // keeps its own setting.
                    DongleArray[cboTSG_SN.SelectedIndex].LowBand.Status = !DongleArray[cboTSG_SN.SelectedIndex].LowBand.Status;

                    // Turning low band on selects option 1 in the F5 panel and sets the IQ step
                    // count to 36. It caps amplitude at the calibration maximum and resets
                    // amplitude to 0, mirroring that on the F4 button so the panel matches the
                    // dongle record.
                    if (DongleArray[cboTSG_SN.SelectedIndex].LowBand.Status)
                    {
                        Set_Second_Function_Button_Tag(btnSencond_Function_Button_F5[0].Parent, 1);
                        Set_Second_Function_Button_Color(btnSencond_Function_Button_F5[0].Parent, true);
                        DongleArray[cboTSG_SN.SelectedIndex].IQ_Step_Count.Num = 36;
                        Set_All_IQ_Step_Time_Button(DongleArray[cboTSG_SN.SelectedIndex].IQ_Step_Count);
                        Amp_Max_Value = Amp_Cal_Max_Value;
                        DongleArray[cboTSG_SN.SelectedIndex].Amplitude.Num = 0;
                        ((Value)btnSencond_Function_Button_F4[0].Tag).Num = DongleArray[cboTSG_SN.SelectedIndex].Amplitude.Num;
                        btnSencond_Function_Button_F4[0].Text = Return_Button_Text(btnSencond_Function_Button_F4[0].Tag);
                    }
                    else
                    {
                        // With low band off the amplitude ceiling is 240 above the calibration
                        // maximum.
                        Amp_Max_Value = (Amp_Cal_Max_Value + 240);
                    }

                    // Reassigning the Tag to the dongle's LowBand object lets Return_Button_Text
                    // render the new status.
                    btnSencond_Function_Button_F9[0].Tag = DongleArray[cboTSG_SN.SelectedIndex].LowBand;
                    btnSencond_Function_Button_F9[0].Text = Return_Button_Text(btnSencond_Function_Button_F9[0].Tag);

                    // The sub-ID comes from the LOW_BAND setting index. Show_Upload_Message gets
                    // -1 instead of a percentage because this is a single command, not a progress
                    // step.
                    Subit_Data = (Byte)(Setting_Command_Index.LOW_BAND);
                    Make_Command(ref TX_Buffer, Convert.ToByte(ID.Set_Configuration_To_Dongle), Return_SubID(Subit_Data));
                    Comm_Result = Processing_Config_Command(cboTSG_SN.SelectedIndex, TX_Buffer, false);
                    Show_Upload_Message(-1, Comm_Result);
                }
                else if (((Button)sender).Name == "2")
                {
                    // Name "2" loads a text file, reads it into IQ_TX and replaces IQ_TX with
                    // GetLowBandModArray built from it and DDSData, then uploads the result.
                    string SetModeFile = "";
                    OpenFileDialog SetMode = OpenFileDialog_Initial(Default_Path + Low_Band_Mod_Path, "Text File|*.txt");
                    if (SetMode.ShowDialog() == DialogResult.OK)
                    {
                        // Normalises forward slashes so the stored path uses backslashes
                        // throughout.
                        SetModeFile = SetMode.FileName.Replace('/', '\\');
                    }
                    else
                    {
                        SetModeFile = "";
                    }
                    // A cancelled dialog leaves SetModeFile empty, so nothing is read or sent.
                    if (SetModeFile != "")
                    {
                        Boolean LoadFileStatus = Read_Analog_IQ_File(((Button)sender).Text, SetModeFile, ref IQ_TX);
                        if (LoadFileStatus)
                        {
                            IQ_TX = GetLowBandModArray(IQ_TX, DDSData);
                            // Comm_Result starts false, but the loop always runs at least once
                            // because i starts at 0 and the test is inclusive.
                            Comm_Result = false;
                            UInt16 IQ_Max_Sequence = Return_Max_Sequence(IQ_TX);

                            // The loop is inclusive, so Max_Sequence + 1 packets are sent and
                            // progress divides by that count.
                            for (UInt16 i = 0; i <= IQ_Max_Sequence; i++)
                            {
                                // Each packet's sub-ID is the sequence number from Return_SubID
                                // with bit 15 set by the OR with 0X8000.
                                Make_Command(ref TX_Buffer, Convert.ToByte(ID.Set_IQ_To_Dongle), (Convert.ToUInt16(Return_SubID(i) | 0X8000)));
                                Comm_Result = Processing_Array_Command(cboTSG_SN.SelectedIndex, TX_Buffer);

                                if (!Comm_Result)
                                {
                                    // On failure the percentage counts only the packets completed
                                    // before i. With Max_Sequence 9 there are 10 packets, so
                                    // failing at i = 3 reports 30%, while success at i = 3 reports
                                    // 40%.
                                    Show_Upload_Message(Convert.ToDouble(i) / Convert.ToDouble(IQ_Max_Sequence + 1) * 100, Comm_Result);
                                    break;
                                }
                                else
                                {
                                    Show_Upload_Message(Convert.ToDouble(i + 1) / Convert.ToDouble(IQ_Max_Sequence + 1) * 100, Comm_Result);
                                }
                            }
                            if (Comm_Result)
                            {
                                // Runs only after every packet succeeded, and is passed TX_Buffer
                                // still holding the last sequence command.
                                Processing_Packet(cboTSG_SN.SelectedIndex, TX_Buffer);

                                // Resets the pattern view, redraws the charts from the loaded file
                                // and records it as the raw-data source, clearing the pattern path
                                // so only one source is current. It then clicks function tab 2.
                                Pattern_Initialize();
                                Set_All_Chart(SetModeFile);
                                IQPattern_Path = "";
                                IQRawData_Path = SetModeFile;

                                Update_Mode_Infomation_Panel(cboTSG_SN.SelectedIndex);
                                rbtFunction[2].PerformClick();
                            }
                        }
                    }
                }
                else if (((Button)sender).Name == "3")
                {
                    // Name "3" follows the same path as "2", except IQ_TX is handed to
                    // Get_RawDataFile_to_LowBandData and is not replaced by GetLowBandModArray
                    // before upload.
                    string SetModeFile = "";
                    OpenFileDialog SetMode = OpenFileDialog_Initial(Default_Path + Low_Band_Mod_Path, "Text File|*.txt");
                    if (SetMode.ShowDialog() == DialogResult.OK)
                    {
                        SetModeFile = SetMode.FileName.Replace('/', '\\');
                    }
                    else
                    {
                        SetModeFile = "";
                    }
                    if (SetModeFile != "")
                    {
                        Boolean LoadFileStatus = Read_Analog_IQ_File(((Button)sender).Text, SetModeFile, ref IQ_TX);
                        if (LoadFileStatus)
                        {
                            Get_RawDataFile_to_LowBandData(IQ_TX);

                            Comm_Result = false;
                            UInt16 IQ_Max_Sequence = Return_Max_Sequence(IQ_TX);

                            for (UInt16 i = 0; i <= IQ_Max_Sequence; i++)
                            {
                                Make_Command(ref TX_Buffer, Convert.ToByte(ID.Set_IQ_To_Dongle), (Convert.ToUInt16(Return_SubID(i) | 0X8000)));
                                Comm_Result = Processing_Array_Command(cboTSG_SN.SelectedIndex, TX_Buffer);

                                if (!Comm_Result)
                                {
                                    Show_Upload_Message(Convert.ToDouble(i) / Convert.ToDouble(IQ_Max_Sequence + 1) * 100, Comm_Result);
                                    break;
                                }
                                else
                                {
                                    Show_Upload_Message(Convert.ToDouble(i + 1) / Convert.ToDouble(IQ_Max_Sequence + 1) * 100, Comm_Result);
                                }
                            }
                            if (Comm_Result)
                            {
                                Processing_Packet(cboTSG_SN.SelectedIndex, TX_Buffer);

                                Pattern_Initialize();
                                Set_All_Chart(SetModeFile);
                                IQPattern_Path = "";
                                IQRawData_Path = SetModeFile;
                                Update_Mode_Infomation_Panel(cboTSG_SN.SelectedIndex);
                                rbtFunction[2].PerformClick();
                            }
                        }
                    }
                }
                else if (((Button)sender).Name == "4")
                {
                    // Name "4" swaps in the first second-function panel under the "AM FM PM" title
                    // and closes any open editor.
                    Hide_All_Sencond_Function_Button_Panel();

                    pnlSecondFunction_Button[0].Visible = true;

                    lblSencond_Function_Title.Text = "AM FM PM";

                    Exit_Input_TextBox();

                    // Scroll buttons are enabled only when the panel holds more buttons than
                    // Sencond_Function_Panel_Max_Button_Count.
                    if (Return_Second_Function_Panel_Button_Count(pnlSecondFunction_Button[0]) > Sencond_Function_Panel_Max_Button_Count)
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
            }
        }

        /// <summary>
        /// Handles the AM/FM/PM panel. Double-tagged buttons open the editor, names "1", "3" and
        /// "5" generate and upload a waveform, and the rest forward to btnFunction[9].
        /// </summary>
        private void btnSencond_Function_Button_F90_Click(object sender, EventArgs e)
        {
            if (txtInput.Visible)
            {
                Button btn_Enter = Get_Enter_Button(lblUnit.Text);
                btn_Enter.PerformClick();
            }

            if (((Button)sender).Tag is double)
            {
                // As in the other handlers, the editor text is loaded only when the editor is
                // moving to a different button.
                if (Convert.ToString(txtInput.Tag) != ((Button)sender).Name)
                {
                    txtInput.Tag = ((Button)sender).Name;

                    double Tmp = Convert.ToDouble(((Button)sender).Tag);

                    // Stored fractions are shown scaled: button "0" is multiplied by 100 and "4"
                    // by 360. A tag of 0.25 therefore shows 25 on "0" and 90 on "4". The unit
                    // label is cleared.
                    if (((Button)sender).Name == "0")
                    {
                        Tmp = Tmp * 100;
                    }
                    else if (((Button)sender).Name == "4")
                    {
                        Tmp = Tmp * 360;
                    }

                    txtInput.Text = Convert.ToString(Tmp);
                    lblUnit.Text = String.Empty;

                    Set_Input_TextBox_Location_And_Size(((Button)sender));

                    lblUnit.Visible = true;
                    txtInput.Visible = true;
                }

                txtInput.Focus();
                txtInput.Select(txtInput.Text.Length, 0);
            }
            else
            {
                // Each name builds IQ_TX from LowBandData with the selected dongle's matching
                // parameters. It also picks a file name from LowBandFileName entries 3, 4 or 5,
                // which is used here only for the chart source and IQRawData_Path.
                if (((Button)sender).Name == "1" || ((Button)sender).Name == "3" || ((Button)sender).Name == "5")
                {
                    string FileName = "";
                    if (((Button)sender).Name == "1")
                    {
                        IQ_TX = Make_AM(LowBandData, DongleArray[cboTSG_SN.SelectedIndex].AM_Para);
                        FileName = LowBandFileName[3];
                    }
                    else if (((Button)sender).Name == "3")
                    {
                        IQ_TX = Make_FM(LowBandData, DongleArray[cboTSG_SN.SelectedIndex].FM_Para);
                        FileName = LowBandFileName[4];
                    }
                    else if (((Button)sender).Name == "5")
                    {
                        IQ_TX = Make_PM(LowBandData, DongleArray[cboTSG_SN.SelectedIndex].PM_Para);
                        FileName = LowBandFileName[5];
                    }

                    bool Comm_Result = false;
                    // Same upload loop as the file branches: Max_Sequence + 1 packets, with
                    // progress out of that count.
                    UInt16 IQ_Max_Sequence = Return_Max_Sequence(IQ_TX);

                    for (UInt16 i = 0; i <= IQ_Max_Sequence; i++)
                    {
                        Make_Command(ref TX_Buffer, Convert.ToByte(ID.Set_IQ_To_Dongle), (Convert.ToUInt16(Return_SubID(i) | 0X8000)));
                        Comm_Result = Processing_Array_Command(cboTSG_SN.SelectedIndex, TX_Buffer);

                        if (!Comm_Result)
                        {
                            Show_Upload_Message(Convert.ToDouble(i) / Convert.ToDouble(IQ_Max_Sequence + 1) * 100, Comm_Result);
                            break;
                        }
                        else
                        {
                            Show_Upload_Message(Convert.ToDouble(i + 1) / Convert.ToDouble(IQ_Max_Sequence + 1) * 100, Comm_Result);
                        }
                    }
                    if (Comm_Result)
                    {
                        Processing_Packet(cboTSG_SN.SelectedIndex, TX_Buffer);

                        Pattern_Initialize();
                        // The chart and raw-data path point at a fixed Low Band Modulation folder
                        // under Default_Path joined with the chosen name.
                        Set_All_Chart(Default_Path + @"\Zenverix Tech\TSG Signal Generator\IQ Modulation\Low Band Modulation\" + FileName);
                        IQPattern_Path = "";
                        IQRawData_Path = Default_Path + @"\Zenverix Tech\TSG Signal Generator\IQ Modulation\Low Band Modulation\" + FileName;

                        Update_Mode_Infomation_Panel(cboTSG_SN.SelectedIndex);
                        rbtFunction[2].PerformClick();

                        //===============================================================
                        DongleArray[cboTSG_SN.SelectedIndex].LowBand.Status = false;
                        btnSencond_Function_Button_F9[0].Tag = DongleArray[cboTSG_SN.SelectedIndex].LowBand;
                        btnSencond_Function_Button_F9[0].Text = Return_Button_Text(btnSencond_Function_Button_F9[0].Tag);
                        Byte Subit_Data = 1;
                        Make_Command(ref TX_Buffer, Convert.ToByte(ID.Set_Configuration_To_Dongle), Return_SubID(Subit_Data));
                        Comm_Result = Processing_Config_Command(cboTSG_SN.SelectedIndex, TX_Buffer, false);
                    }
                }
                else
                {
                    // Any other untagged button in this panel acts as a click on function button
                    // 9.
                    btnFunction[9].PerformClick();
                }
            }
        }

        /// <summary>
        /// Selects an option: the clicked button's Name, parsed as a byte, becomes the panel's
        /// selected index. The panel is recoloured, and the option byte from Return_Option_Byte
        /// goes out as a configuration command. A Name that is not a number from 0 to 255 makes
        /// Convert.ToByte throw.
        /// </summary>
        private void btnSencond_Function_Button_F10_Click(object sender, EventArgs e)
        {
            Set_Second_Function_Button_Tag(((Button)sender).Parent, Convert.ToByte(((Button)sender).Name));

            Set_Second_Function_Button_Color(((Button)sender).Parent, true);

            Byte Subit_Data = Convert.ToByte(Return_Option_Byte(sender));

            Make_Command(ref TX_Buffer, Convert.ToByte(ID.Set_Configuration_To_Dongle), Return_SubID(Subit_Data));

            Boolean Comm_Result = Processing_Config_Command(cboTSG_SN.SelectedIndex, TX_Buffer, false);

            Show_Upload_Message(-1, Comm_Result);
        }

        /// <summary>
        /// Handles the measurement panel. Switch tags are told apart by Title against
        /// Switch_Para_Title entries 3 to 5, byte tags cycle the measurement mode, and Value tags
        /// open the editor.
        /// </summary>
        private void btnSencond_Function_Button_F11_Click(object sender, EventArgs e)
        {
            if (txtInput.Visible)
            {
                Button btn_Enter = Get_Enter_Button(lblUnit.Text);
                btn_Enter.PerformClick();
            }

            if (((Button)sender).Tag is Switch)
            {
                // Title 3 toggles the switch, updates its text and sends the option byte to the
                // dongle.
                if (((Switch)(((Button)sender).Tag)).Title == Switch_Para_Title[3])
                {
                    ((Switch)(((Button)sender).Tag)).Status = !((Switch)(((Button)sender).Tag)).Status;

                    ((Button)sender).Text = Return_Button_Text(((Button)sender).Tag);

                    Byte Subit_Data = Convert.ToByte(Return_Option_Byte(sender));

                    Make_Command(ref TX_Buffer, Convert.ToByte(ID.Set_Configuration_To_Dongle), Return_SubID(Subit_Data));

                    Boolean Comm_Result = Processing_Config_Command(cboTSG_SN.SelectedIndex, TX_Buffer, false);

                    Show_Upload_Message(-1, Comm_Result);
                }
                else if (((Switch)(((Button)sender).Tag)).Title == Switch_Para_Title[4])
                {
                    // Title 4 does nothing unless cboTSA_SN lists at least one device. Otherwise
                    // it toggles, updates the text and clicks function tab 5 before starting or
                    // stopping.
                    if (cboTSA_SN.Items.Count != 0)
                    {
                        ((Switch)(((Button)sender).Tag)).Status = !((Switch)(((Button)sender).Tag)).Status;

                        ((Button)sender).Text = Return_Button_Text(((Button)sender).Tag);

                        rbtFunction[5].PerformClick();

                        // When MeasureSwitch is on, the system switch is first turned on by
                        // clicking the last btnSystem button if the dongle's System_Switch is off.
                        if (MeasureSwitch.Status)
                        {
                            if (!DongleArray[cboTSG_SN.SelectedIndex].System_Switch.Status)
                            {
                                btnSystem[btnSystem.GetUpperBound(0)].PerformClick();
                            }

                            lblStart_Freq.Text = "-";
                            lblStop_Freq.Text = "-";
                            lblStep_Freq.Text = "-";
                            lblAmplitude.Text = "-";
                            lblRepeat_Time.Text = "-";
                            lblDuration_Time.Text = "-";

                            // Splitting on the characters of Environment.NewLine turns "\r\n" into
                            // two separators, leaving an empty entry between lines. For "A\r\nB"
                            // the array is ["A","","B"], so Mode[2] is the second visible line.
                            String[] Mode = btnSencond_Function_Button_F0[0].Text.Split(Environment.NewLine.ToCharArray());
                            lblMode.Text = Mode[0] + " " + Mode[2];

                            lblIQTime.Text = "-";

                            // While measuring, the F11 first button, function panel, link panels
                            // and system panel 1 are disabled so settings cannot change before
                            // Measurement_Init runs.
                            btnSencond_Function_Button_F11[0].Enabled = false;

                            pnlFunction.Enabled = false;
                            pnlLink[0].Enabled = false;
                            pnlLink[1].Enabled = false;
                            pnlSystem[1].Enabled = false;

                            Measurement_Init();
                        }
                        else
                        {
                            // Stopping aborts the measurement and queries the dongle's
                            // configuration with sub-ID 0X7FFF, passing true to
                            // Processing_Config_Command. It then re-enables the controls that were
                            // disabled on start.
                            Measuremen_Abort();

                            Make_Command(ref TX_Buffer, Convert.ToByte(ID.Query_Configuration_To_Dongle), 0X7FFF);

                            Processing_Config_Command(cboTSG_SN.SelectedIndex, TX_Buffer, true);

                            pnlFunction.Enabled = true;
                            pnlLink[0].Enabled = true;
                            pnlLink[1].Enabled = true;
                            pnlSystem[1].Enabled = true;

                            btnSencond_Function_Button_F11[0].Enabled = true;
                        }
                    }
                }
                else if (((Switch)(((Button)sender).Tag)).Title == Switch_Para_Title[5])
                {
                    ((Switch)(((Button)sender).Tag)).Status = !((Switch)(((Button)sender).Tag)).Status;

                    ((Button)sender).Text = Return_Button_Text(((Button)sender).Tag);

                    // Title 5 shows or hides chart series 1 according to
                    // ReferenceLineSwitch.Status.
                    tchSAChart.Series(1).Active = ReferenceLineSwitch.Status;
                }
            }
            else if (((Button)sender).Tag is byte)
            {
                // Byte-tagged buttons step MeasurementPara.Mode through 0, 1, 2 and back to 0. The
                // panel is rewritten from the selected dongle after each step.
                MeasurementPara.Mode++;

                if (MeasurementPara.Mode > 2)
                {
                    MeasurementPara.Mode = 0;
                }

                Write_Para_To_Panel(DongleArray[cboTSG_SN.SelectedIndex], ((Panel)(btnSencond_Function_Button_F11[0].Parent)));

                // Mode 2 shows message code -5, and modes 0 and 1 hide pnlMessage.
                if (MeasurementPara.Mode == 2)
                {
                    Show_Upload_Message(-5, false);
                }
                else
                {
                    pnlMessage.Visible = false;
                }
            }
            else if (((Button)sender).Tag is Value)
            {
                // Value-tagged buttons open the shared editor exactly as in the other handlers.
                if (Convert.ToString(txtInput.Tag) != ((Button)sender).Name)
                {
                    txtInput.Tag = ((Button)sender).Name;

                    Return_InputBox_Value((Value)((Button)sender).Tag);

                    Set_Input_TextBox_Location_And_Size(((Button)sender));

                    lblUnit.Visible = true;
                    txtInput.Visible = true;
                }

                txtInput.Focus();
                txtInput.Select(txtInput.Text.Length, 0);
            }
        }

        private void btnSencond_Function_Button_S0_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Handles the system panel. Value tags open the editor, and other buttons close it and are
        /// matched by Text against S1 buttons 2, 3 and 4.
        /// </summary>
        private void btnSencond_Function_Button_S1_Click(object sender, EventArgs e)
        {
            if (txtInput.Visible)
            {
                Button btn_Enter = Get_Enter_Button(lblUnit.Text);
                btn_Enter.PerformClick();
            }

            if (((Button)sender).Tag is Value)
            {
                if (Convert.ToString(txtInput.Tag) != ((Button)sender).Name)
                {
                    txtInput.Tag = ((Button)sender).Name;

                    Return_InputBox_Value((Value)((Button)sender).Tag);

                    Set_Input_TextBox_Location_And_Size(((Button)sender));

                    lblUnit.Visible = true;
                    txtInput.Visible = true;
                }

                txtInput.Focus();
                txtInput.Select(txtInput.Text.Length, 0);
            }
            else
            {
                Exit_Input_TextBox();
                if (((Button)sender).Text == btnSencond_Function_Button_S1[2].Text) //Read Calibration File
                {
                    // The calibration upload needs a selected TSG. The dialog opens in a
                    // Calibration folder named after the selected serial, and Read_Cal_File fills
                    // Cal_File_Array.
                    if (cboTSG_SN.SelectedIndex != -1)
                    {
                        OpenFileDialog Open_Cal_File = OpenFileDialog_Initial(Default_Path + @"\Zenverix Tech\TSG Signal Generator\Calibration\" + cboTSG_SN.Text, "Data File|*.dat");

                        if (Open_Cal_File.ShowDialog() == DialogResult.OK)
                        {
                            Read_Cal_File(Open_Cal_File.FileName, ref Cal_File_Array);

                            if (Cal_File_Array.Count != 0)
                            {
                                bool Comm_Result = false;
                                // Unlike the IQ uploads this loop is exclusive and fixed at 11
                                // packets, sub-IDs 0 to 10 with bit 15 set. Progress divides by
                                // 11, so a failure at i = 4 reports about 36.4%.
                                UInt16 IQ_Max_Sequence = 11;

                                for (UInt16 i = 0; i < IQ_Max_Sequence; i++)
                                {
                                    Make_Command(ref TX_Buffer, Convert.ToByte(ID.Set_Calibration_To_Dongle), Convert.ToUInt16(i | 0X8000));
                                    Comm_Result = Processing_Array_Command(cboTSG_SN.SelectedIndex, TX_Buffer);

                                    if (!Comm_Result)
                                    {
                                        Show_Upload_Message(Convert.ToDouble(i) / Convert.ToDouble(IQ_Max_Sequence) * 100, Comm_Result);
                                        break;
                                    }
                                    else
                                    {
                                        Show_Upload_Message(Convert.ToDouble(i + 1) / Convert.ToDouble(IQ_Max_Sequence) * 100, Comm_Result);
                                    }
                                }

                                if (Comm_Result)
                                {
                                    // Runs only after all 11 packets succeed, with TX_Buffer still
                                    // holding the last calibration command.
                                    Processing_Packet(cboTSG_SN.SelectedIndex, TX_Buffer);
                                }
                            }
                        }
                    }
                }
                else if (((Button)sender).Text == btnSencond_Function_Button_S1[3].Text) //password
                {
                    // The password panel opens if any of the TSG, ATT or TPM lists has a
                    // selection. It is brought to the front and its text box is emptied.
                    if (cboTSG_SN.SelectedIndex != -1 || cboATT_SN.SelectedIndex != -1 || cboTPM_SN.SelectedIndex != -1)
                    {
                        pnlPassword.Visible = true;
                        pnlPassword.BringToFront();
                        txtPassword.Text = "";
                    }
                }
                else if (((Button)sender).Text == btnSencond_Function_Button_S1[4].Text)
                {
                    Show_Version_Infomation();
                }
            }
        }

        /// <summary>
        /// Saves or loads setting files for the selected TSG. The button's position in its parent,
        /// found by its Text, picks the action: 0 saves and 1 loads.
        /// </summary>
        private void btnSencond_Function_Button_S2_Click(object sender, EventArgs e)
        {
            if (cboTSG_SN.SelectedIndex != -1)
            {
                Byte Btn_Index = Get_Button_Index(((Button)sender).Parent, ((Button)sender).Text);

                string Set_File_Path;

                if (Btn_Index == 0)
                {
                    Set_File_Path = Return_Selected_Folder("Save");

                    // An empty string from Return_Selected_Folder means no folder was chosen, so
                    // nothing is saved or loaded. Only a save shows a confirmation box.
                    if (Set_File_Path != "")
                    {
                        Save_Setting_File(Set_File_Path, cboTSG_SN.Text);

                        MessageBox.Show("Files have been save!!!", "Exclamation", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                }
                else if (Btn_Index == 1)
                {
                    Set_File_Path = Return_Selected_Folder("Load");

                    if (Set_File_Path != "")
                    {
                        Load_Setting_File(Set_File_Path);
                    }
                }
            }
        }

        /// <summary>
        /// Tag 6 toggles LastSetting, flips the button text and writes the setting config file at
        /// once. Any other tag indexes Setting_PresetPath, and that preset is loaded from under
        /// Default_Path when a TSG is selected.
        /// </summary>
        private void btnSencond_Function_Button_S3_Click(object sender, EventArgs e)
        {
            if (Convert.ToInt32(((Button)sender).Tag) == 6)
            {
                LastSetting = !LastSetting;
                ((Button)sender).Text = Invert_Switch_Button_Text(((Button)sender).Text);
                Write_Setting_Config_File();
            }
            else
            {
                if (cboTSG_SN.SelectedIndex != -1)
                {
                    string Set_File_Path = Default_Path + Setting_PresetPath[Convert.ToInt32(((Button)sender).Tag)];
                    Load_Setting_File(Set_File_Path);
                }
            }
        }
        /// <summary>
        /// Walks a directory tree depth-first, writing each file's full path to the console and
        /// then recursing into each subdirectory after printing its path. The prefixes are the
        /// Chinese words for "file" and "directory". Exceptions from GetFiles or GetDirectories
        /// propagate to the caller.
        /// </summary>
        private void FindFile(DirectoryInfo di)
        {
            FileInfo[] files = di.GetFiles();
            for (int i = 0; i < files.Length; i++)
            {
                Console.WriteLine("文件：" + files[i].FullName);
            }
            DirectoryInfo[] dis = di.GetDirectories();
            for (int j = 0; j < dis.Length; j++)
            {
                Console.WriteLine("目录：" + dis[j].FullName);
                FindFile(dis[j]);

            }
        }

      
    }
}
