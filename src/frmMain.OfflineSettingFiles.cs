/*
 * Handles the set-function buttons and moves generator settings between folders of text files and
 * the selected dongle. A value button opens the shared input box, a switch button flips its state
 * and uploads one configuration item at once, and the Save/Load file buttons write or replay an
 * offline sequence in which each subfolder holds one step's mode, hopping and raw I/Q files.
 * Loading an offline folder runs three passes in a fixed order: the hopping table, then a merged
 * I/Q block, then one mode record per step that points into that block, so the I/Q offsets must
 * exist before the mode packets are built. Separate helpers upload or save a single setting folder
 * by file suffix, write the mode or preset file as name,value lines, and open folder and file
 * dialogs that remember the last folder chosen. Commands sent to the device are built in the
 * class-level TX_Buffer and go to the dongle at cboTSG_SN.SelectedIndex.
 */
#region include

using System;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using System.Management;
using System.Linq;
using System.Diagnostics;

#endregion

namespace TSG
{
    public partial class frmMain : Form
    {
        #region 2nd Functionality (Set) Button

        /// <summary>
        /// Shared click handler for the second-function buttons, where the button's Tag picks the
        /// behaviour. A Value tag edits a number, a Switch tag toggles and uploads immediately, and
        /// any other tag makes it a file button (Save or Load offline). The sender is cast to
        /// Button, so a sender of another type throws InvalidCastException.
        /// </summary>
        private void btnSencond_Function_Button_S4_Click(object sender, EventArgs e)
        {
            #region 如果之前有按輸入框，則按下Enter

            // If the input box is still open from an earlier value button, its Enter button is
            // clicked first. This commits the pending value before another button takes the box
            // over. The Enter button is located through the unit label's text.
            if (txtInput.Visible)
            {
                Button btnFind = Get_Enter_Button(lblUnit.Text);
                btnFind.PerformClick();
            }

            #endregion // 如果之前有按輸入框，則按下Enter

            #region 數值參數按鈕行為

            if (((Button)sender).Tag is Value) // 數值參數按鈕按下
            {
                // txtInput.Tag remembers which button owns the box. A second click on the same
                // button skips reloading and repositioning and only refocuses, so any text already
                // typed is kept.
                if (Convert.ToString(txtInput.Tag) != ((Button)sender).Name)
                {
                    txtInput.Tag = ((Button)sender).Name;
                    Return_InputBox_Value((Value)((Button)sender).Tag);
                    Set_Input_TextBox_Location_And_Size((Button)sender);
                    lblUnit.Visible = true;
                    txtInput.Visible = true;
                }
                txtInput.Focus();
                // Puts the caret after the last character instead of selecting the existing text.
                txtInput.Select(txtInput.Text.Length, 0);
            }

            #endregion // 數值參數按鈕行為

            #region 開關參數按鈕行為

            else if (((Button)sender).Tag is Switch) // 開關參數按鈕按下
            {
                // With no dongle selected (SelectedIndex -1), a switch click does nothing, not
                // even the toggle, because DongleArray is indexed by the selection.
                if (cboTSG_SN.SelectedIndex != -1)
                {
                    ((Switch)((Button)sender).Tag).Status = !((Switch)((Button)sender).Tag).Status;
                    ((Button)sender).Text = Return_Button_Text(((Button)sender).Tag);
                    // The new state is copied into the dongle's Offline_Switch. A
                    // Set_Configuration command is then sent with a sub-ID derived from this
                    // button's option byte, and the result is reported with -1 in place of a
                    // progress percentage.
                    DongleArray[cboTSG_SN.SelectedIndex].Offline_Switch.Status = ((Switch)((Button)sender).Tag).Status;
                    byte itemIndex = Convert.ToByte(Return_Option_Byte(sender));
                    Make_Command(ref TX_Buffer, Convert.ToByte(ID.Set_Configuration_To_Dongle), Return_SubID(itemIndex));
                    bool Check = Processing_Config_Command(cboTSG_SN.SelectedIndex, TX_Buffer, false);
                    Show_Upload_Message(-1, Check);
                }
            }

            #endregion // 開關參數按鈕行為

            #region 檔案參數按鈕行為

            else // 檔案參數按鈕按下
            {
                // File buttons are identified by their position among the parent's buttons, looked
                // up by their text. Index 2 saves and index 1 loads; any other index does nothing.
                byte Item_Index = Get_Button_Index(((Button)sender).Parent, ((Button)sender).Text);

                #region Choose Folder Path

                if (Item_Index == 2) // Save...按下
                {
                    #region Save File

                    // The dialog is used to pick a name, not a file. The chosen path is created as
                    // a directory, and the step files are written inside it.
                    SaveFileDialog FolderPath = new SaveFileDialog();
                    FolderPath.InitialDirectory = Default_Path + Offline_Path;
                    FolderPath.Filter = "All files|*.*";
                    FolderPath.RestoreDirectory = false;
                    FolderPath.FilterIndex = 1;
                    if (FolderPath.ShowDialog() == DialogResult.OK)
                    {
                        DirectoryInfo FolderInfo = new DirectoryInfo(FolderPath.FileName);
                        FolderInfo.Create();

                        // Takes the last path segment as the base name, accepting either slash.
                        // For example, C:\Offline\Step01 gives Step01, so the files become
                        // Step01_hopping.txt, Step01_rawdata.txt and Step01_mode.txt inside that
                        // folder.
                        string strOfflineName = FolderPath.FileName.Substring(FolderPath.FileName.Replace('/', '\\').LastIndexOf("\\") + 1);

                        #region Hopping Mode

                        // A hopping list is written only when the F9[0] switch is off and the
                        // first panel's selection is 2 or 5. Each frequency goes on its own line.
                        if (!((Switch)btnSencond_Function_Button_F9[0].Tag).Status)
                        {
                            byte sweepMode = Get_Second_Function_Button_Selected_Index(pnlFunction_Button[0]);
                            if ((sweepMode == 2) || (sweepMode == 5))
                            {
                                StreamWriter pathHopping = new StreamWriter(FolderPath.FileName + "\\" + strOfflineName + "_hopping.txt");
                                foreach (ulong item in Hopping_Freq)
                                {
                                    pathHopping.WriteLine(item);
                                }
                                pathHopping.Close();
                            }
                        }

                        #endregion // Hopping Mode

                        #region Analog Mode

                        // When the sixth panel's selection is 1, each packed I/Q word is written
                        // as two decimal halves: the upper 16 bits, a comma, then the lower 16
                        // bits. For example, 0x00030004 is written as 3,4.
                        if (Get_Second_Function_Button_Selected_Index(pnlFunction_Button[5]) == 1)
                        {
                            StreamWriter pathRawData = new StreamWriter(FolderPath.FileName + "\\" + strOfflineName + "_rawdata.txt");
                            foreach (uint item in IQ)
                            {
                                uint value = item;
                                pathRawData.WriteLine(((value >> 16) & 0xFFFF) + "," + (value & 0xFFFF));
                            }
                            pathRawData.Close();
                        }

                        #endregion // Analog Mode

                        #region Save Mode

                        // A fresh local buffer shadows the class-level TX_Buffer inside this
                        // block, so building the command here does not touch the shared buffer.
                        // Make_Command with sub-ID 0xFFFF fills it, and part of its payload is
                        // copied into the file below.
                        byte[] TX_Buffer = new byte[Max_Data_Package_Size + 1];
                        Make_Command(ref TX_Buffer, Convert.ToByte(ID.Set_Configuration_To_Dongle), 0xFFFF);
                        string fileString = string.Empty;
                        // Copies payload bytes 6 through 40 (35 values) as comma-separated
                        // decimals, setting bit 0x40 on byte 7 before it is written. With the six
                        // interval and loop-count bytes added below, the line holds 41 fields,
                        // which is exactly the count the load path requires.
                        for (int i = 0; i < 35; i++)
                        {
                            if (i == 1)
                            {
                                TX_Buffer[i + 6] |= 0x40;
                            }
                            fileString += TX_Buffer[i + 6] + ",";
                        }
                        // The interval values are divided by 1,000,000,000 using integer division,
                        // so 2,500,000,000 becomes 2. Convert.ToUInt16 throws OverflowException if
                        // a quotient or the loop count exceeds 65535. Each 16-bit value is then
                        // written low byte first; for example, 300 becomes 44,1.
                        UInt16 value_I_On = Convert.ToUInt16(DongleArray[cboTSG_SN.SelectedIndex].Interval_On.Num / 1000000000ul);
                        UInt16 value_I_Off = Convert.ToUInt16(DongleArray[cboTSG_SN.SelectedIndex].Interval_Off.Num / 1000000000ul);
                        UInt16 value_LoopCount = Convert.ToUInt16(DongleArray[cboTSG_SN.SelectedIndex].Loop_Count.Num);
                        fileString += value_I_On & 0xFF;
                        fileString += ",";
                        fileString += (value_I_On >> 8) & 0xFF;
                        fileString += ",";
                        fileString += value_I_Off & 0xFF;
                        fileString += ",";
                        fileString += (value_I_Off >> 8) & 0xFF;
                        fileString += ",";
                        fileString += value_LoopCount & 0xFF;
                        fileString += ",";
                        fileString += (value_LoopCount >> 8) & 0xFF;
                        // The mode file holds a single line, and the load path reads only the
                        // first line.
                        StreamWriter pathMode = new StreamWriter(FolderPath.FileName + "\\" + strOfflineName + "_mode.txt");
                        pathMode.WriteLine(fileString);
                        pathMode.Close();

                        #endregion // Save Mode
                    }

                    #endregion // Save File
                }

                #endregion // Choose Folder Path

                #region Load Offline

                else if (Item_Index == 1) // Load...按下
                {
                    #region Get Folder Path

                    // An empty string means the folder dialog was cancelled, in which case nothing
                    // is loaded.
                    string Folder_Path = Return_Selected_Folder("Load Offline");

                    #endregion // Get Folder Path

                    #region Load File

                    if (Folder_Path != "")
                    {
                        #region Initial

                        DirectoryInfo Folder_Info = new DirectoryInfo(Folder_Path);
                        // Each subfolder is one step of the offline sequence; subfolder name order
                        // sets the step index used for the hopping, I/Q and mode passes below.
                        DirectoryInfo[] subDirectory = Folder_Info.GetDirectories().OrderBy(d => d.Name, StringComparer.Ordinal).ToArray();

                        #endregion // Initial

                        #region Hopping File

                        // Hopping pass: only the first 41 subfolders are scanned, and only the
                        // first file whose name contains the hopping suffix is used. Hopping_File
                        // is set as soon as such a file is found, even if reading it failed, so
                        // any later hopping files are ignored.
                        bool Hopping_File = false;
                        for (int i = 0; i < subDirectory.Length; i++)
                        {
                            if (i == 41)
                            {
                                break;
                            }
                            FileInfo[] file = subDirectory[i].GetFiles();
                            for (int j = 0; j < file.Length; j++)
                            {
                                if (file[j].Name.Contains(ConfigFileSuffixName[1]))
                                {
                                    bool Check = Read_Hopping_File(((Button)sender).Text, file[j].FullName, ref Hopping_TX);
                                    if (Check)
                                    {
                                        Check = false;
                                        // The packet count is the number of entries divided into
                                        // groups of six, rounded up, plus one more packet. For
                                        // example, 13 entries give 13/6 = 2, the remainder adds 1,
                                        // and the extra packet makes 4. Sub-IDs carry bit 0x8000
                                        // in this path.
                                        UInt16 Number_Of_TX = Convert.ToUInt16((Hopping_TX.Count / 6) + ((Hopping_TX.Count % 6) == 0 ? 0 : 1) + 1);
                                        for (UInt16 i_Index = 0; i_Index < Number_Of_TX; i_Index++)
                                        {
                                            Make_Command(ref TX_Buffer, Convert.ToByte(ID.Set_Hopping_To_Dongle), Convert.ToUInt16(Return_SubID(i_Index) | 0x8000));
                                            Check = Processing_Array_Command(cboTSG_SN.SelectedIndex, TX_Buffer);
                                            if (!Check)
                                            {
                                                // On failure, progress is reported up to the last
                                                // packet that succeeded and the upload stops. On
                                                // success, progress advances by one packet out of
                                                // Number_Of_TX.
                                                Show_Upload_Message((Convert.ToDouble(i_Index) / Convert.ToDouble(Number_Of_TX)) * 100, Check);
                                                break;
                                            }
                                            Show_Upload_Message((Convert.ToDouble(i_Index + 1) / Convert.ToDouble(Number_Of_TX)) * 100, Check);
                                        }
                                    }
                                    Hopping_File = true;
                                    break;
                                }
                            }
                            if (Hopping_File)
                            {
                                break;
                            }
                        }

                        #endregion // Hopping File

                        #region Calculate IQ Address_Start and Address_End

                        // IQ_Address maps each step index to a (start offset, sample count) pair
                        // within the merged I/Q block. All_IQ holds each distinct sample set once,
                        // keyed by the step that first supplied it. IQ_Address_Start is the
                        // running total of samples stored so far.
                        Dictionary<int, Tuple<uint, uint>> IQ_Address = new Dictionary<int, Tuple<uint, uint>>();
                        Dictionary<int, List<uint>> All_IQ = new Dictionary<int, List<uint>>();
                        uint IQ_Address_Start = 0;
                        for (int i = 0; i < subDirectory.Length; i++)
                        {
                            if (i == 41)
                            {
                                break;
                            }
                            FileInfo[] file = subDirectory[i].GetFiles();
                            bool IQ_File = false;
                            for (int j = 0; j < file.Length; j++)
                            {
                                if (file[j].Name.Contains(ConfigFileSuffixName[3]))
                                {
                                    // Only the first raw-data file that reads successfully counts
                                    // for a step. If a file fails to read, the loop moves on to
                                    // the folder's next file.
                                    bool Check = Read_Analog_IQ_File(((Button)sender).Text, file[j].FullName, ref IQ_TX);
                                    if (Check)
                                    {
                                        bool Conincide = false;
                                        uint Start = IQ_Address_Start;
                                        uint End = Convert.ToUInt32(IQ_TX.Count);
                                        // A step whose samples have the same length and match an
                                        // earlier set element for element reuses that set's start
                                        // offset instead of storing a copy.
                                        foreach (var iq in All_IQ)
                                        {
                                            if (IQ_TX.Count == iq.Value.Count)
                                            {
                                                int index = 0;
                                                bool same = true;
                                                foreach (uint v in iq.Value)
                                                {
                                                    if (v != IQ_TX[index])
                                                    {
                                                        same = false;
                                                        break;
                                                    }
                                                    index++;
                                                }
                                                if (same)
                                                {
                                                    Conincide = true;
                                                    Start = IQ_Address[iq.Key].Item1;
                                                    break;
                                                }
                                            }
                                        }
                                        // A new set is copied value by value, and the running
                                        // start advances by its length.
                                        if (!Conincide)
                                        {
                                            All_IQ.Add(i, new List<uint>());
                                            foreach (uint v in IQ_TX)
                                            {
                                                uint value = v;
                                                All_IQ[i].Add(value);
                                            }
                                            IQ_Address_Start += Convert.ToUInt32(IQ_TX.Count);
                                        }
                                        // Worked example: step 0 has 100 samples and gets (0,100),
                                        // making the total 100. Step 1 has 50 different samples
                                        // and gets (100,50), making the total 150. Step 2 repeats
                                        // step 0, gets (0,100), and the total stays 150. Item2 is
                                        // a length, not an end address.
                                        IQ_Address.Add(i, new Tuple<uint, uint>(Start, End));
                                        IQ_File = true;
                                        break;
                                    }
                                }
                            }
                            // A step with no usable raw-data file still gets an entry of (0,0),
                            // because the mode pass reads IQ_Address[i] for every step it visits.
                            if (!IQ_File)
                            {
                                IQ_Address.Add(i, new Tuple<uint, uint>(0, 0));
                            }
                        }

                        #endregion // Calculate IQ Address_Start and Address_End

                        #region Load Merge IQ and Send to divece

                        // IQ_TX is rebuilt by enumerating All_IQ and concatenating the distinct
                        // sets, so the device receives a single block that the recorded start
                        // offsets index into.
                        IQ_TX.Clear();
                        foreach (var iq in All_IQ)
                        {
                            foreach (uint v in iq.Value)
                            {
                                uint value = v;
                                IQ_TX.Add(value);
                            }
                        }
                        bool Progress_Check = false;
                        // Return_Max_Sequence gives the last packet index for the merged block. If
                        // this upload fails, the pass stops, but the mode pass below still runs.
                        UInt16 i_Max_Sequence = Return_Max_Sequence(IQ_TX);
                        // Sequence indices run from 0 to the maximum inclusive; progress divides
                        // by the number of packets, the maximum + 1.
                        for (UInt16 i_Index = 0; i_Index <= i_Max_Sequence; i_Index++)
                        {
                            Make_Command(ref TX_Buffer, Convert.ToByte(ID.Set_IQ_To_Dongle), Convert.ToUInt16(Return_SubID(i_Index) | 0x8000));
                            Progress_Check = Processing_Array_Command(cboTSG_SN.SelectedIndex, TX_Buffer);
                            if (!Progress_Check)
                            {
                                Show_Upload_Message((Convert.ToDouble(i_Index) / Convert.ToDouble(i_Max_Sequence + 1)) * 100, Progress_Check);
                                break;
                            }
                            Show_Upload_Message((Convert.ToDouble(i_Index + 1) / Convert.ToDouble(i_Max_Sequence + 1)) * 100, Progress_Check);
                        }

                        #endregion // Load Merge IQ and Send to divece

                        #region Load Offline File and Generate Offline Data and Send to divece, if check is true

                        // Mode pass: each step's bytes are stored under key i + 1, because packet
                        // index 0 is reserved for the header that carries the step count.
                        Dictionary<int, List<byte>> Offline_Data = new Dictionary<int, List<byte>>();
                        bool offline_data_process_check = true;
                        for (int i = 0; i < subDirectory.Length; i++)
                        {
                            if (i == 41)
                            {
                                break;
                            }
                            FileInfo[] file = subDirectory[i].GetFiles();
                            bool Mode_File = false;
                            // The list is created before the folder's files are searched, so a
                            // step that fails leaves an empty entry behind. The break below then
                            // abandons the whole send.
                            Offline_Data.Add(i + 1, new List<byte>());
                            for (int j = 0; j < file.Length; j++)
                            {
                                if (file[j].Name.Contains(ConfigFileSuffixName[0]))
                                {
                                    StreamReader fileString = new StreamReader(file[j].FullName);
                                    string strTemp = fileString.ReadLine();
                                    string[] strData = strTemp.Split(',');
                                    // The first line must split into exactly 41 fields, which is
                                    // what the save path writes. Each field must parse as a byte
                                    // (0–255); otherwise Convert.ToByte throws, Mode_File is reset
                                    // and parsing stops.
                                    if (strData.Length == 41)
                                    {
                                        foreach (string item in strData)
                                        {
                                            try
                                            {
                                                Offline_Data[i + 1].Add(Convert.ToByte(item));
                                                Mode_File = true;
                                            }
                                            catch
                                            {
                                                Mode_File = false;
                                                break;
                                            }
                                        }
                                    }
                                    fileString.Close();
                                }
                            }
                            // A valid step gets eight more bytes: the I/Q start offset, then the
                            // sample count, each as four bytes low byte first, giving 41 + 8 = 49
                            // bytes in total. For example, a start of 100 adds 100,0,0,0.
                            if (Mode_File)
                            {
                                Offline_Data[i + 1].Add(Convert.ToByte(IQ_Address[i].Item1 & 0xFF));
                                Offline_Data[i + 1].Add(Convert.ToByte((IQ_Address[i].Item1 >> 8) & 0xFF));
                                Offline_Data[i + 1].Add(Convert.ToByte((IQ_Address[i].Item1 >> 16) & 0xFF));
                                Offline_Data[i + 1].Add(Convert.ToByte((IQ_Address[i].Item1 >> 24) & 0xFF));
                                Offline_Data[i + 1].Add(Convert.ToByte(IQ_Address[i].Item2 & 0xFF));
                                Offline_Data[i + 1].Add(Convert.ToByte((IQ_Address[i].Item2 >> 8) & 0xFF));
                                Offline_Data[i + 1].Add(Convert.ToByte((IQ_Address[i].Item2 >> 16) & 0xFF));
                                Offline_Data[i + 1].Add(Convert.ToByte((IQ_Address[i].Item2 >> 24) & 0xFF));
                            }
                            else
                            {
                                // Any step without a valid mode file stops the mode pass. The
                                // message panel names the subfolder, the show timer is restarted
                                // around it, and no offline packets are sent at all.
                                tmrShow.Enabled = false;
                                lblMessage.Text = "Mode file " + subDirectory[i].Name + " is wrong!";
                                lblMessage.Refresh();
                                Set_Message_Panel_Size_And_Location(lblMessage.Left, lblMessage.Top);
                                pnlMessage.Visible = true;
                                pnlMessage.BringToFront();
                                tmrShow.Enabled = true;
                                offline_data_process_check = false;
                                break;
                            }
                        }
                        if (offline_data_process_check)
                        {
                            // Sends Count + 1 packets: index 0 is a one-byte header holding the
                            // step count, and indices 1 to Count each carry one step's 49 bytes.
                            // The index is sent with bit 0x8000 set, low byte in byte 3 and high
                            // byte in byte 4; index 2 becomes 2,128. Byte 5 holds the length and
                            // the payload starts at byte 6, followed directly by four 0xAA bytes,
                            // then 16 and 3.
                            for (UInt16 i_Index = 0; i_Index <= Offline_Data.Count; i_Index++)
                            {
                                TX_Buffer[1] = 16;
                                TX_Buffer[2] = Convert.ToByte(ID.Set_Offline_To_Dongle);
                                UInt16 tmp = Convert.ToUInt16(i_Index | 0x8000);
                                TX_Buffer[3] = Convert.ToByte(tmp & 0xFF);
                                TX_Buffer[4] = Convert.ToByte((tmp >> 8) & 0xFF);
                                byte Data_Length = 49;
                                if (i_Index == 0)
                                {
                                    Data_Length = 1;
                                    TX_Buffer[6] = Convert.ToByte(Offline_Data.Count);
                                }
                                else
                                {
                                    int array_index = 6;
                                    foreach (byte item in Offline_Data[i_Index])
                                    {
                                        TX_Buffer[array_index++] = item;
                                    }
                                }
                                TX_Buffer[5] = Data_Length;
                                TX_Buffer[Data_Length + 6] = Convert.ToByte(0xAA);
                                TX_Buffer[Data_Length + 7] = Convert.ToByte(0xAA);
                                TX_Buffer[Data_Length + 8] = Convert.ToByte(0xAA);
                                TX_Buffer[Data_Length + 9] = Convert.ToByte(0xAA);
                                TX_Buffer[Data_Length + 10] = 16;
                                TX_Buffer[Data_Length + 11] = Convert.ToByte(3);
                                Progress_Check = Processing_Array_Command(cboTSG_SN.SelectedIndex, TX_Buffer);
                                if (!Progress_Check)
                                {
                                    Show_Upload_Message((Convert.ToDouble(i_Index) / Convert.ToDouble(Offline_Data.Count + 1)) * 100, Progress_Check);
                                    break;
                                }
                                Show_Upload_Message((Convert.ToDouble(i_Index + 1) / Convert.ToDouble(Offline_Data.Count + 1)) * 100, Progress_Check);
                            }
                        }

                        #endregion // Load Offline File and Generate Offline Data and Send to divece, if check is true
                    }

                    #endregion // Load File
                }

                #endregion // Load Offline
            }

            #endregion // 檔案參數按鈕行為
        }

        #endregion // 2nd Functionality (Set) Button

        #region Upload, Download and Match Setting File

        /// <summary>
        /// Applies one setting folder to the selected dongle. A system parameter file, if present,
        /// is read into the dongle's record and copied to that serial number's calibration folder.
        /// The folder's files are then uploaded by suffix index in the order mode, hopping,
        /// pattern, raw data, and a failed read or upload at any stage breaks out and skips the
        /// later files.
        /// </summary>
        private void Load_Setting_File(string FolderPath)
        {
            string Result = If_Config_File_Exist(FolderPath, ConfigFileSuffixName[4]);
            if (Result != "")
            {
                Read_SystemPara_File(Result, DongleArray[cboTSG_SN.SelectedIndex]);
                File.Copy(Result, Default_Path + "\\Zenverix Tech\\TSG Signal Generator\\Calibration\\" + cboTSG_SN.Text + "\\system_para.txt", true);
            }
            #region Upload File and Set Mode to Device

            // Suffix index 4 reaches none of the branches below, since that file was handled
            // above.
            for (int i = ConfigFileSuffixName.GetLowerBound(0); i < ConfigFileSuffixName.Length; i++)
            {
                Result = If_Config_File_Exist(FolderPath, ConfigFileSuffixName[i]);
                if (Result != "") // 檔案存在
                {
                    #region Upload Mode File

                    // The mode upload is confirmed by querying the configuration back with the
                    // same 0x7FFF sub-ID. The query runs only if the set command succeeded.
                    if (i == 0)
                    {
                        List<byte> modeSetting = new List<byte>();
                        bool Check = Read_Mode_File(Result, ref modeSetting);
                        if (Check)
                        {
                            Make_Command(ref TX_Buffer, Convert.ToByte(ID.Set_Configuration_To_Dongle), Return_SubID(0x7FFF), modeSetting);
                            Check = Processing_Array_Command(cboTSG_SN.SelectedIndex, TX_Buffer);
                            Show_Upload_Message(-1, Check);
                            if (Check)
                            {
                                Make_Command(ref TX_Buffer, Convert.ToByte(ID.Query_Configuration_To_Dongle), 0x7FFF);
                                Check = Processing_Config_Command(cboTSG_SN.SelectedIndex, TX_Buffer, true);
                                Show_Upload_Message(-1, Check);
                            }
                        }
                        if (!Check)
                        {
                            break;
                        }
                    }

                    #endregion // Upload Mode File

                    #region Upload Hopping File

                    else if (i == 1)
                    {
                        // Unlike the offline path, the hopping sub-IDs here are sent without bit
                        // 0x8000. After every packet succeeds, Processing_Packet is called once
                        // more with the buffer and the hopping table is refreshed from the file.
                        bool Check = Read_Hopping_File("Hopping File", Result, ref Hopping_TX);
                        if (Check)
                        {
                            Check = false;
                            UInt16 Number_Of_TX = Convert.ToUInt16((Hopping_TX.Count / 6) + ((Hopping_TX.Count % 6) == 0 ? 0 : 1) + 1);
                            for (UInt16 i_Index = 0; i_Index < Number_Of_TX; i_Index++)
                            {
                                Make_Command(ref TX_Buffer, Convert.ToByte(ID.Set_Hopping_To_Dongle), Return_SubID(i_Index));
                                Check = Processing_Array_Command(cboTSG_SN.SelectedIndex, TX_Buffer);
                                if (!Check)
                                {
                                    Show_Upload_Message((Convert.ToDouble(i_Index) / Convert.ToDouble(Number_Of_TX)) * 100, Check);
                                    break;
                                }
                                Show_Upload_Message((Convert.ToDouble(i_Index + 1) / Convert.ToDouble(Number_Of_TX)) * 100, Check);
                            }
                            if (Check)
                            {
                                Processing_Packet(cboTSG_SN.SelectedIndex, TX_Buffer);
                                Set_Hopping_Table(Result);
                            }
                        }
                        if (!Check)
                        {
                            break;
                        }
                    }

                    #endregion // Upload Hopping File

                    #region Upload Pattern File

                    else if (i == 2)
                    {
                        // The pattern is read using the dongle's amplitude and phase shifts and
                        // fills both Pattern_TX and IQ_TX. Only IQ_TX is uploaded, while
                        // Pattern_TX is used afterwards by Make_Final_Pattern.
                        bool Check = Read_Digital_IQ_File("Pattern File", Result, false, ref Pattern_TX, ref IQ_TX, 
                                                          (sbyte)DongleArray[cboTSG_SN.SelectedIndex].IQ_Amplitude_Shift.Num, 
                                                          (short)DongleArray[cboTSG_SN.SelectedIndex].IQ_Phase_Shift.Num);
                        if (Check)
                        {
                            Check = false;
                            UInt16 Max_Sequence = Return_Max_Sequence(IQ_TX);
                            for (UInt16 i_Index = 0; i_Index <= Max_Sequence; i_Index++)
                            {
                                Make_Command(ref TX_Buffer, Convert.ToByte(ID.Set_IQ_To_Dongle), Convert.ToUInt16(Return_SubID(i_Index) | 0x8000));
                                Check = Processing_Array_Command(cboTSG_SN.SelectedIndex, TX_Buffer);
                                if (!Check)
                                {
                                    Show_Upload_Message((Convert.ToDouble(i_Index) / Convert.ToDouble(Max_Sequence + 1)) * 100, Check);
                                    break;
                                }
                                Show_Upload_Message((Convert.ToDouble(i_Index + 1) / Convert.ToDouble(Max_Sequence + 1)) * 100, Check);
                            }
                            if (Check)
                            {
                                Processing_Packet(cboTSG_SN.SelectedIndex, TX_Buffer);
                                Make_Final_Pattern(Pattern, Pattern_TX);
                                Set_All_Chart(Result);
                                // Recording the pattern path and clearing the raw-data path means
                                // Save_Setting_File will later copy the pattern into a saved
                                // folder and remove any raw-data file there.
                                IQPattern_Path = Result;
                                IQRawData_Path = "";
                                Update_Mode_Infomation_Panel(cboTSG_SN.SelectedIndex);
                            }
                            // Once a pattern file reads successfully, the method returns here, so
                            // a raw-data file in the same folder is not uploaded.
                            return;
                        }
                        if (!Check)
                        {
                            break;
                        }
                    }

                    #endregion // Upload Pattern File

                    #region Upload Raw data File

                    else if (i == 3)
                    {
                        bool Check = Read_Analog_IQ_File("Raw Data File", Result, ref IQ_TX);
                        if (Check)
                        {
                            Check = false;
                            UInt16 Max_Sequence = Return_Max_Sequence(IQ_TX);
                            for (UInt16 i_Index = 0; i_Index <= Max_Sequence; i_Index++)
                            {
                                Make_Command(ref TX_Buffer, Convert.ToByte(ID.Set_IQ_To_Dongle), Convert.ToUInt16(Return_SubID(i_Index) | 0x8000));
                                Check = Processing_Array_Command(cboTSG_SN.SelectedIndex, TX_Buffer);
                                if (!Check)
                                {
                                    Show_Upload_Message((Convert.ToDouble(i_Index) / Convert.ToDouble(Max_Sequence + 1)) * 100, Check);
                                    break;
                                }
                                Show_Upload_Message((Convert.ToDouble(i_Index + 1) / Convert.ToDouble(Max_Sequence + 1)) * 100, Check);
                            }
                            if (Check)
                            {
                                Processing_Packet(cboTSG_SN.SelectedIndex, TX_Buffer);
                                // A raw-data upload clears the pattern state and records this file
                                // as the I/Q source, the reverse of the pattern branch.
                                Pattern_Initialize();
                                Set_All_Chart(Result);
                                IQPattern_Path = "";
                                IQRawData_Path = Result;
                                Update_Mode_Infomation_Panel(cboTSG_SN.SelectedIndex);
                            }
                        }
                        if (!Check)
                        {
                            break;
                        }
                    }

                    #endregion // Upload Raw data File

                }
            }

            #endregion // Upload File and Set Mode to Device
        }

        /// <summary>
        /// Writes the current settings into a setting folder named after its last path segment. The
        /// system parameter file is deleted first and recreated only when a pattern is set. The
        /// mode file is always rewritten, while hopping, pattern and raw-data files are copied from
        /// their remembered paths or removed when no path is held. A copy is skipped when the
        /// source already is the target, because copying a file onto itself fails.
        /// </summary>
        private void Save_Setting_File(string FolderPath, string strTSG_SN_Text)
        {
            #region Initial

            // For example, C:\Settings\Demo gives Demo, and each file name is Demo plus its
            // suffix. Only backslashes are recognised as separators here.
            string strSettingName = FolderPath.Substring(FolderPath.LastIndexOf("\\") + 1);

            #endregion // Initial

            #region Mode File, Rebuild or Remove

            // File.Delete raises no error when the file does not exist, so a folder without a
            // system parameter file passes through.
            File.Delete(FolderPath + "\\" + strSettingName + ConfigFileSuffixName[4]);
            Save_Mode_To_File(FolderPath + "\\" + strSettingName + ConfigFileSuffixName[0]);

            #endregion // Mode File, Rebuild or Remove

            #region Hopping File, Rebuild or Remove

            if (HoppingFile_Path != "")
            {
                if (HoppingFile_Path != FolderPath + "\\" + strSettingName + ConfigFileSuffixName[1])
                {
                    File.Copy(HoppingFile_Path, FolderPath + "\\" + strSettingName + ConfigFileSuffixName[1], true);
                }
            }
            else
            {
                File.Delete(FolderPath + "\\" + strSettingName + ConfigFileSuffixName[1]);
            }

            #endregion // Hopping File, Rebuild or Remove

            #region Pattern File, Rebuild or Remove

            if (IQPattern_Path != "")
            {
                if (IQPattern_Path != FolderPath + "\\" + strSettingName + ConfigFileSuffixName[2])
                {
                    File.Copy(IQPattern_Path, FolderPath + "\\" + strSettingName + ConfigFileSuffixName[2], true);
                }
                // Saving a pattern also stores the serial number's calibration parameter file
                // alongside it. Load_Setting_File reads that file and copies it back when the
                // folder is loaded.
                File.Copy(Default_Path + "\\Zenverix Tech\\TSG Signal Generator\\Calibration\\" + strTSG_SN_Text + "\\system_para.txt", FolderPath + "\\" + strSettingName + ConfigFileSuffixName[4], true);
            }
            else
            {
                // Without a pattern, DeleteDir is given the folder and the pattern file name with
                // its extension cut off.
                DeleteDir(FolderPath, strSettingName + ConfigFileSuffixName[2].Substring(0, (ConfigFileSuffixName[2].LastIndexOf("."))));
            }

            #endregion // Pattern File, Rebuild or Remove

            #region Raw data File, Rebuild or Remove

            if (IQRawData_Path != "")
            {
                if (IQRawData_Path != FolderPath + "\\" + strSettingName + ConfigFileSuffixName[3])
                {
                    File.Copy(IQRawData_Path, FolderPath + "\\" + strSettingName + ConfigFileSuffixName[3], true);
                }
            }
            else
            {
                DeleteDir(FolderPath, strSettingName + ConfigFileSuffixName[3].Substring(0, (ConfigFileSuffixName[2].LastIndexOf("."))));
            }

            #endregion // Raw data File, Rebuild or Remove
        }

        #endregion // Upload and Match Setting File

        #region Save File

        /// <summary>
        /// Builds a save dialog limited to .txt files, starting in Path.
        /// </summary>
        private SaveFileDialog SaveFileDialog_Initial(string Path)
        {
            SaveFileDialog FolderPath = new SaveFileDialog();
            FolderPath.InitialDirectory = Path;
            FolderPath.Filter = "Text File|*.txt";
            FolderPath.RestoreDirectory = false;
            FolderPath.FilterIndex = 1;

            return FolderPath;
        }

        /// <summary>
        /// Both refs change only when the user confirms: File_Path becomes the chosen file and
        /// SaveDirPath its directory, so the next dialog opens there. On cancel, both keep their
        /// values.
        /// </summary>
        private void Save_File(ref string SaveDirPath, ref string File_Path)
        {
            SaveFileDialog FolderPath = SaveFileDialog_Initial(SaveDirPath);
            if (FolderPath.ShowDialog() == DialogResult.OK)
            {
                File_Path = FolderPath.FileName;
                SaveDirPath = FolderPath.FileName.Substring(0, FolderPath.FileName.LastIndexOf("\\"));
            }
        }

        /// <summary>
        /// Writes the live UI state as 18 name,value lines using Mode_Name[0] to Mode_Name[17].
        /// Values come from panel selections, Switch tags and Value tags, and each cast throws if a
        /// button's Tag holds a different type.
        /// </summary>
        private void Save_Mode_To_File(string SaveFilePath)
        {
            #region Save to Mode Setting

            StreamWriter pathMode = new StreamWriter(SaveFilePath);
            pathMode.WriteLine(Mode_Name[0] + "," + Get_Second_Function_Button_Selected_Index(pnlFunction_Button[0])); // (F1) Working Mode
            pathMode.WriteLine(Mode_Name[1] + "," + Get_Second_Function_Button_Selected_Index(pnlFunction_Button[5])); // (F6) Analog DA Mode
            pathMode.WriteLine(Mode_Name[2] + "," + Convert.ToInt32(((Switch)btnSencond_Function_Button_F9[0].Tag).Status)); // LowBand
            pathMode.WriteLine(Mode_Name[3] + "," + Get_Second_Function_Button_Selected_Index(pnlFunction_Button[10])); // (S5) Clock Ref
            pathMode.WriteLine(Mode_Name[4] + "," + (byte)Return_Switch_Button_Byte(btnSystem[btnSystem.GetUpperBound(0)].Text, 0)); // (S1) SQWOut

            #region Save to Hopping CW, and Analog Setting

            ulong iStartF = ((Value)btnSencond_Function_Button_F1[0].Tag).Num;
            pathMode.WriteLine(Mode_Name[5] + "," + iStartF);

            // When the step or points button is disabled, 1 is written in place of that button's
            // value.
            ulong iStepF = 1;
            if (btnSencond_Function_Button_F1[2].Enabled)
            {
                iStepF = ((Value)btnSencond_Function_Button_F1[2].Tag).Num;
            }
            pathMode.WriteLine(Mode_Name[6] + "," + iStepF);

            UInt16 iPoints = 1;
            if (btnSencond_Function_Button_F1[3].Enabled)
            {
                iPoints = (UInt16)(((Value)btnSencond_Function_Button_F1[3].Tag).Num);
            }
            pathMode.WriteLine(Mode_Name[7] + "," + iPoints);

            #endregion //Save to Hopping CW, and Analog Setting

            #region Save to Squarewave Output Setting

            pathMode.WriteLine(Mode_Name[8] + "," + ((Value)btnSencond_Function_Button_F3[0].Tag).Num); // PulsedPeriod
            pathMode.WriteLine(Mode_Name[9] + "," + ((Value)btnSencond_Function_Button_F3[1].Tag).Num); // PulsedWidth
            // With the pulse switch off, the delay falls back to Pulse_Delay_Min_Value and the
            // pulse count to 1.
            ulong PulseDelayValue = Pulse_Delay_Min_Value, ulPulsedNumber = 1;
            if ((bool)((Switch)btnSencond_Function_Button_F3[2].Tag).Status)
            {
                PulseDelayValue = ((Value)btnSencond_Function_Button_F3[3].Tag).Num;
                ulPulsedNumber = ((Value)btnSencond_Function_Button_F3[4].Tag).Num;
            }
            pathMode.WriteLine(Mode_Name[10] + "," + PulseDelayValue); // PulsedDelay
            pathMode.WriteLine(Mode_Name[11] + "," + ulPulsedNumber); // PulsedNumber

            #endregion // Save to Squarewave Output Setting

            #region Save to Amplitude and Waveform Setting

            pathMode.WriteLine(Mode_Name[12] + "," + ((Value)btnSencond_Function_Button_F4[0].Tag).Num); // Amplitude
            pathMode.WriteLine(Mode_Name[13] + "," + ((Value)btnSencond_Function_Button_F7[btnSencond_Function_Button_F7.GetUpperBound(0)].Tag).Num); // IQStepCount
            pathMode.WriteLine(Mode_Name[14] + "," + ((Value)btnSencond_Function_Button_F9[1].Tag).Num); // WaveFreq
            pathMode.WriteLine(Mode_Name[15] + "," + Convert.ToDouble(btnSencond_Function_Button_F90[0].Tag)); // AMDepth
            pathMode.WriteLine(Mode_Name[16] + "," + Convert.ToDouble(btnSencond_Function_Button_F90[2].Tag)); // FMDeviation
            pathMode.WriteLine(Mode_Name[17] + "," + Convert.ToDouble(btnSencond_Function_Button_F90[4].Tag)); // PMDeviation

            #endregion // Save to Amplitude and Waveform Setting

            pathMode.Close();

            #endregion // Save to Mode Setting
        }

        /// <summary>
        /// Writes the stored preset in the same 18-line name,value layout as Save_Mode_To_File, but
        /// copies every field as is, with no fallbacks for disabled controls.
        /// </summary>
        private void Save_Preset_To_File(string SaveFilePath)
        {
            #region Save to Mode Setting

            StreamWriter pathMode = new StreamWriter(SaveFilePath);
            pathMode.WriteLine(Mode_Name[0] + "," + Preset_Para.Working_Mode); // Working Mode
            pathMode.WriteLine(Mode_Name[1] + "," + Preset_Para.IQ_Mode); // Analog DA Mode
            pathMode.WriteLine(Mode_Name[2] + "," + Convert.ToInt32(Preset_Para.LowBand.Status)); // LowBand
            pathMode.WriteLine(Mode_Name[3] + "," + Preset_Para.Clock_Mode); // Clock Ref
            pathMode.WriteLine(Mode_Name[4] + "," + Convert.ToInt32(Preset_Para.System_Switch.Status)); // SQWOut
            
            #region Save to Hopping CW, Analog Setting

            pathMode.WriteLine(Mode_Name[5] + "," + Preset_Para.Start_Freq.Num);
            pathMode.WriteLine(Mode_Name[6] + "," + Preset_Para.Step_Freq.Num);
            pathMode.WriteLine(Mode_Name[7] + "," + Preset_Para.Scan_Points.Num);
            

            #endregion // Save to Hopping CW, Anslog Setting

            #region Save to Squarewave Output Setting

            pathMode.WriteLine(Mode_Name[8] + "," + Preset_Para.Pulse_Period.Num); // PulsedPeriod
            pathMode.WriteLine(Mode_Name[9] + "," + Preset_Para.Pulse_Width.Num); // PulsedWidth
            pathMode.WriteLine(Mode_Name[10] + "," + Preset_Para.Pulse_Delay.Num); // PulsedDelay
            pathMode.WriteLine(Mode_Name[11] + "," + Preset_Para.Pulse_Number.Num); // PulsedNumber

            #endregion // Save to Squarewave Output Setting

            #region Save to Amplitude and Waveform Setting

            pathMode.WriteLine(Mode_Name[12] + "," + Preset_Para.Amplitude.Num); // Amplitude
            pathMode.WriteLine(Mode_Name[13] + "," + Preset_Para.IQ_Step_Count.Num); // IQStepCount
            pathMode.WriteLine(Mode_Name[14] + "," + Preset_Para.Wave_Freq.Num); // WaveFreq
            pathMode.WriteLine(Mode_Name[15] + "," + Preset_Para.AM_Para); // AMDepth
            pathMode.WriteLine(Mode_Name[16] + "," + Preset_Para.FM_Para); // FMDeviation
            pathMode.WriteLine(Mode_Name[17] + "," + Preset_Para.PM_Para); // PMDeviation

            #endregion // Save to Amplitude and Waveform Setting

            pathMode.Close();

            #endregion // Save to Mode Setting
        }

        #endregion // Save File

        #region Select Folder

        /// <summary>
        /// Builds a folder dialog for one of three modes. "Load" reopens the last folder chosen, or
        /// the default setting path the first time. "Save" starts at the demo path and allows new
        /// folders, and "Load Offline" starts at the offline path; any other mode string gets a
        /// dialog with only its root set.
        /// </summary>
        private FolderBrowserDialog FolderBrowserDialog_Initial(string FolderBrowserDialogMode)
        {
            FolderBrowserDialog FolderPath = new FolderBrowserDialog();
            FolderPath.RootFolder = System.Environment.SpecialFolder.MyComputer;
            if (FolderBrowserDialogMode == "Load")
            {
                if (DefaultFolderPath != "")
                {
                    FolderPath.SelectedPath = DefaultFolderPath;
                }
                else
                {
                    FolderPath.SelectedPath = Default_Path + Setting_Path;
                }
                FolderPath.ShowNewFolderButton = false;
                FolderPath.Description = "Select TSG configuration folder to load";
            }
            else if (FolderBrowserDialogMode == "Save")
            {
                FolderPath.SelectedPath = Default_Path + Setting_DemoPath;
                FolderPath.ShowNewFolderButton = true;
                FolderPath.Description = "Select TSG configuration folder to save";
            }
            else if (FolderBrowserDialogMode == "Load Offline")
            {
                FolderPath.SelectedPath = Default_Path + Offline_Path;
                FolderPath.ShowNewFolderButton = false;
                FolderPath.Description = "Select TSG offline folder to load";
            }

            return FolderPath;
        }

        /// <summary>
        /// Shows the dialog and stores the choice in DefaultFolderPath, which the next "Load"
        /// dialog opens at regardless of the mode used now. Returns the path with forward slashes
        /// changed to backslashes, or an empty string on cancel, which callers check for.
        /// </summary>
        private string Return_Selected_Folder(string FolderBrowserDialogMode)
        {
            FolderBrowserDialog FolderPath = FolderBrowserDialog_Initial(FolderBrowserDialogMode);
            if (FolderPath.ShowDialog() == DialogResult.OK)
            {
                DefaultFolderPath = FolderPath.SelectedPath;
                return FolderPath.SelectedPath.Replace('/', '\\');
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the full path of the first file, in the order GetFiles returns them, whose name
        /// contains the suffix anywhere, not only at the end. Returns an empty string when none
        /// match, and subfolders are not searched.
        /// </summary>
        private string If_Config_File_Exist(string _Folder, string _ConfigFileSuffixName)
        {
            DirectoryInfo Config_Folder = new DirectoryInfo(_Folder);
            foreach (FileInfo Find_Files in Config_Folder.GetFiles())
            {
                if (Find_Files.Name.Contains(_ConfigFileSuffixName))
                {
                    return Find_Files.FullName.Replace('/', '\\');
                }
            }

            return "";
        }

        #endregion // Select Folder
    }
}
