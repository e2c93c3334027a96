/*
 * Connects the form to USB devices and talks to the signal generators. Once the form is shown, it
 * lists the "TSG", "TSA" and "ATT" devices and rebuilds the list and combo box of each kind whose
 * set changed. TSGDongle and DongleArray are kept in the same order, so one index names the same
 * generator in both. Commands are packed little-endian into frames, written with USB.WriteFile and
 * answered through USB.ReadFile. A query answer is unpacked into the generator's Dongle_Para
 * record and the panels. Messages show on a panel that tmrShow hides, and each serial's
 * calibration folder holds a system_para.txt of calibration points and IQ shifts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using API;

namespace TSG
{
    public partial class frmMain
    {
        // Working modes 0..5 of the F0 panel and their codes in bits 0-2 of the mode word.
        private static readonly ushort[] Working_Mode_Code = { 0, 1, 2, 4, 5, 6 };

        #region Discovery

        /// <summary>
        /// Sets up folders and settings, leaves the form in its no-generator state and selects the
        /// frequency view. Device scanning and the device timer wait for the Shown event.
        /// </summary>
        private void Start()
        {
            Create_Data_Folders();
            Read_Setting_Config_File();
            Controls_Default();
            rbtFunction[(int)eFunctionType.Frequency].Checked = true;
            // Selecting a device clicks buttons, which only works once the form is shown.
            Shown += (s, e) =>
            {
                // The true argument builds all three combo boxes even when Update_Dongle_List
                // reports no change, which it does whenever the found serials equal the held ones.
                Scan_Devices(true);
                tmrDevice.Enabled = true;
            };
        }

        /// <summary>
        /// Enumerates the devices and, for each kind whose set changed, rebuilds its list (and the
        /// generators' settings records, kept by serial) and its combo box; the first scan rebuilds all three.
        /// </summary>
        private void Scan_Devices(bool Rebuild_All)
        {
            // Update_Dongle_List is the left operand, so the list is refreshed even when
            // Rebuild_All is true; swapping the operands would skip the refresh on a full rebuild.
            if (Update_Dongle_List(TSGDongle, "TSG") || Rebuild_All)
            {
                // Records are rebuilt in TSGDongle order, reusing the old record of each serial so
                // a generator that stays plugged keeps its settings, and dropping the records of
                // removed serials. Held [A, B] and found [B, C] gives [B's old record, a new
                // record for C].
                DongleArray = TSGDongle.Select(d => DongleArray.FirstOrDefault(p => p.Serial_Number == d.Serial_Number) ?? new Dongle_Para { Serial_Number = d.Serial_Number }).ToList();
                Remake_TSG_SN_ComboBox();
            }
            if (Update_Dongle_List(TSADongle, "TSA") || Rebuild_All)
            {
                Remake_TSA_SN_ComboBox();
            }
            if (Update_Dongle_List(ATTDongle, "ATT") || Rebuild_All)
            {
                Remake_ATT_SN_ComboBox();
            }
        }

        /// <summary>
        /// Compares the found serials with the held ones in order, so the same devices in a new
        /// order also count as a change. The list is refilled in place rather than replaced, and
        /// the method returns true only when it was refilled.
        /// </summary>
        private bool Update_Dongle_List(List<Dongle> Dongle_List, string Kind)
        {
            List<KeyValuePair<string, IntPtr>> Found = USB.Find_Devices(Kind);
            if (Found.Select(d => d.Key).SequenceEqual(Dongle_List.Select(d => d.Serial_Number)))
            {
                return false;
            }
            Dongle_List.Clear();
            Dongle_List.AddRange(Found.Select(d => new Dongle { Serial_Number = d.Key, Device_Handle = d.Value }));
            return true;
        }

        /// <summary>
        /// Enables or disables every control that needs a generator: all function panels, system
        /// panel 4 and the frequency and amplitude calibration buttons of S1.
        /// </summary>
        private void Set_Form_Status(bool Status)
        {
            pnlFunction.Enabled = Status;
            foreach (Panel Function_Panel in pnlFunction_Button.Concat(pnlSecondFunction_Button))
            {
                Function_Panel.Enabled = Status;
            }
            pnlSystem_Button[4].Enabled = Status;
            btnSencond_Function_Button_S1[(int)eFreq_Amp_CalPoint_Button.Frequency].Enabled = Status;
            btnSencond_Function_Button_S1[(int)eFreq_Amp_CalPoint_Button.Amplitude].Enabled = Status;
        }

        /// <summary>With no generator: the panels that need one are disabled and hidden, and the generator's view is cleared.</summary>
        private void Controls_Default()
        {
            Set_Form_Status(false);
            Hide_All_Sencond_Function_Button_Panel();
            lblSencond_Function_Title.Text = "";
            lblMain_Title.Text = "TSG Signal Generator";
            picBlockDiagram.Image = null;
            foreach (Label Mode_Label in new[] { lblMode, lblStart_Freq, lblStop_Freq, lblStep_Freq, lblAmplitude, lblRepeat_Time, lblDuration_Time, lblIQTime })
            {
                Mode_Label.Text = "-";
            }
        }

        #endregion

        #region Frames

        /// <summary>Adds the Size lowest bytes of Data, least significant first, and counts them in y.</summary>
        private void Add_Data_To_Buffer(ulong Data, int Size, ref int y, ref List<byte> Buffer)
        {
            // Example: Data 0x1234 with Size 2 appends 0x34 then 0x12. Size must stay at most 8,
            // because C# takes a ulong shift count modulo 64, so a ninth byte would repeat the
            // lowest one.
            for (int Index = 0; Index < Size; Index++)
            {
                Buffer.Add(Convert.ToByte((Data >> (8 * Index)) & 0xFF));
            }
            y += Size;
        }

        /// <summary>
        /// Reverses Add_Data_To_Buffer by reading Size bytes at Offset, least significant first.
        /// The loop starts at the highest byte and shifts left, so 0x34, 0x12 gives 0x1234. Size 0
        /// gives 0.
        /// </summary>
        private static ulong Return_Buffer_Number(byte[] Buffer, int Offset, int Size)
        {
            ulong Number = 0;
            for (int Index = Size - 1; Index >= 0; Index--)
            {
                Number = (Number << 8) | Buffer[Offset + Index];
            }
            return Number;
        }

        /// <summary>
        /// An option's SubID is the option value itself.
        /// </summary>
        private ushort Return_SubID(ushort Option)
        {
            return Option;
        }

        /// <summary>
        /// Any button of btnSystem maps to System_Switch before its parent is looked at. Otherwise
        /// the parent panel's Tag picks the option: F1 and F9 both map to Frequency, and F6 to F8
        /// map to IQ_Step_Count. A missing Tag becomes an empty string and, like any other tag,
        /// gives None.
        /// </summary>
        private SubIDOption Return_Option_Byte(object Sender)
        {
            if (Array.IndexOf(btnSystem, Sender) >= 0)
            {
                return SubIDOption.System_Switch;
            }
            switch (Convert.ToString(((Control)Sender).Parent.Tag))
            {
                case "F0": return SubIDOption.Working_Mode;
                case "F1": return SubIDOption.Frequency;
                case "F3": return SubIDOption.Pulse;
                case "F4": return SubIDOption.Amplitude;
                case "F5": return SubIDOption.IQ_Mode;
                case "F6": case "F7": case "F8": return SubIDOption.IQ_Step_Count;
                case "F9": return SubIDOption.Frequency;
                case "F10": return SubIDOption.Clock;
                case "F11": return SubIDOption.Trigger_Switch;
                case "S4": return SubIDOption.Offline_Switch;
                default: return SubIDOption.None;
            }
        }

        /// <summary>
        /// Timer parameters of a time in microseconds: the main (period) timer counts microseconds;
        /// the signal timers pick the fastest clock in kHz whose count fits 16 bits.
        /// </summary>
        private void Return_Timer_Para(string Timer_Name, UInt32 Time_us, ref UInt32 Data, ref UInt16 Clock_kHz)
        {
            Clock_kHz = 1000;
            if (Timer_Name != "main")
            {
                // The ulong cast keeps Time_us times Clock_kHz from overflowing 32 bits. Example:
                // 500000 us needs 500000 counts at 1000 kHz, which is over 0xFFFF, but only 50000
                // at 100 kHz, so Data becomes 50000 and Clock_kHz 100. The loop stops at 1 kHz
                // whatever the count.
                while (Clock_kHz > 1 && (ulong)Time_us * Clock_kHz / 1000 > 0xFFFF)
                {
                    Clock_kHz /= 10;
                }
            }
            Data = Convert.ToUInt32((ulong)Time_us * Clock_kHz / 1000);
        }

        /// <summary>The delay counter of a short pulse counts 10 ns steps, for the on width and the off delay alike.</summary>
        private void Return_Delay_Para(UInt32 Time_ns, ref UInt32 Data, bool Is_Off_Delay)
        {
            // Integer division drops the remainder: 550 ns gives 55 and 15 ns gives 1.
            // Is_Off_Delay does not change the result.
            Data = Time_ns / 10;
        }

        /// <summary>The time in ns of a width or delay field: a delay count when its clock is 0, else a timer count.</summary>
        private static ulong Return_Pulse_Time(ulong Data, ulong Clock_kHz)
        {
            // A clock of 0 marks a 10 ns delay count, the value Return_Configuration_Bytes writes
            // on that path. Example: Data 50000 at 100 kHz gives 50000 × 1000000 / 100 = 500000000
            // ns (500 ms), and Data 55 at clock 0 gives 550 ns.
            return Clock_kHz == 0 ? Data * 10 : Data * 1000000 / Clock_kHz;
        }

        private UInt16 Return_Max_Sequence(List<uint> IQ_Data)
        {
            // Gives the highest packet index of an IQ upload. Example: 25 samples give (25 − 1) /
            // 12 = 2, so packets 0, 1 and 2 are sent. An empty list gives 0.
            return Convert.ToUInt16(IQ_Data.Count == 0 ? 0 : (IQ_Data.Count - 1) / IQ_Samples_Per_Packet);
        }

        /// <summary>
        /// Each packet's data is 48 bytes: 12 IQ samples of 4 bytes, 6 hopping frequencies of 8
        /// bytes, or 48 calibration bytes.
        /// </summary>
        private const int IQ_Samples_Per_Packet = 12;
        private const int Hopping_Per_Packet = 6;
        private const int Cal_Bytes_Per_Packet = 48;

        /// <summary>The 35 configuration bytes of the form's current values, packed as Read_Mode_File packs a mode file.</summary>
        private List<byte> Return_Configuration_Bytes()
        {
            // The byte offsets are: 0-1 mode word, 2-9 start frequency, 10-13 step, 14-15 points,
            // 16-19 period, 20-21 and 22-23 width count and clock, 24-25 and 26-27 delay count and
            // clock, 28 pulse count, 29-30 amplitude, and 31-34 IQ step count minus 1.
            // Write_Configuration_To_Panel reads the same offsets.
            List<byte> Data = new List<byte>();
            int y = 0;
            byte IQ_Mode = Get_Second_Function_Button_Selected_Index(pnlFunction_Button[5]);
            // Mode word bits: 0-2 hold the working mode code, 3 the F9 switch, 4 or 5 IQ mode 1 or
            // 2, 6 the F11 switch, 12-13 the F10 clock index, and 14 the offline switch. The last
            // system button enters through Return_Switch_Button_Byte with 15, and
            // Write_Configuration_To_Panel reads it back as bit 15. Example: mode index 2 with IQ
            // mode 1 gives 0x0012.
            ulong Mode = Working_Mode_Code[Get_Second_Function_Button_Selected_Index(pnlFunction_Button[0])]
                | (IQ_Mode == 1 ? 1u << 4 : IQ_Mode == 2 ? 1u << 5 : 0)
                | (((Switch)btnSencond_Function_Button_F9[0].Tag).Status ? 1u << 3 : 0)
                | ((ulong)Get_Second_Function_Button_Selected_Index(pnlFunction_Button[10]) << 12)
                | (((Switch)btnSencond_Function_Button_F11[0].Tag).Status ? 1u << 6 : 0)
                | (((Switch)btnSencond_Function_Button_S4[0].Tag).Status ? 1u << 14 : 0)
                | ((ulong)Return_Switch_Button_Byte(btnSystem[btnSystem.GetUpperBound(0)].Text, 15));
            Add_Data_To_Buffer(Mode, 2, ref y, ref Data);
            Add_Data_To_Buffer(((Value)btnSencond_Function_Button_F1[0].Tag).Num, 8, ref y, ref Data);
            // When the step or points button is disabled, 1 is sent in its place.
            Add_Data_To_Buffer(btnSencond_Function_Button_F1[2].Enabled ? ((Value)btnSencond_Function_Button_F1[2].Tag).Num : 1, 4, ref y, ref Data);
            Add_Data_To_Buffer(btnSencond_Function_Button_F1[3].Enabled ? ((Value)btnSencond_Function_Button_F1[3].Tag).Num : 1, 2, ref y, ref Data);
            UInt32 Timer_Data = 0; UInt16 Clock_kHz = 0;
            // The period is held in ns and sent in us, since the main timer counts microseconds;
            // the answer's period is multiplied by 1000 on the way back.
            Return_Timer_Para("main", Convert.ToUInt32(((Value)btnSencond_Function_Button_F3[0].Tag).Num / 1000), ref Timer_Data, ref Clock_kHz);
            Add_Data_To_Buffer(Timer_Data, 4, ref y, ref Data);
            bool Delay_On = ((Switch)btnSencond_Function_Button_F3[2].Tag).Status;
            // With the delay switch off, Pulse_Delay_Min_Value is sent as the delay.
            ulong[] Pulse_Time = { ((Value)btnSencond_Function_Button_F3[1].Tag).Num, Delay_On ? ((Value)btnSencond_Function_Button_F3[3].Tag).Num : Pulse_Delay_Min_Value };
            for (int Index = 0; Index < 2; Index++)
            {
                // The delay path never sets Clock_kHz, so this reset is what makes its clock field
                // 0. Without it, the previous loop pass's clock would be sent and the delay count
                // would be read back as a timer count.
                Clock_kHz = 0;
                // Both values are in ns. Example: a 500000 ns width at or above the threshold is
                // sent as 500 counts at 1000 kHz, while a 550 ns width below it is sent as 55 at
                // clock 0.
                if (Pulse_Time[Index] >= RapidPulseThreshold)
                {
                    Return_Timer_Para(Index == 0 ? "signal_on" : "signal_off", Convert.ToUInt32(Pulse_Time[Index] / 1000), ref Timer_Data, ref Clock_kHz);
                }
                else
                {
                    Return_Delay_Para(Convert.ToUInt32(Pulse_Time[Index]), ref Timer_Data, Index == 1);
                }
                Add_Data_To_Buffer(Timer_Data, 2, ref y, ref Data);
                Add_Data_To_Buffer(Clock_kHz, 2, ref y, ref Data);
            }
            // One byte holds the pulse count, and 1 is sent when the delay is off.
            Add_Data_To_Buffer(Delay_On ? ((Value)btnSencond_Function_Button_F3[4].Tag).Num : 1, 1, ref y, ref Data);
            Add_Data_To_Buffer(((Value)btnSencond_Function_Button_F4[0].Tag).Num, 2, ref y, ref Data);
            // The last F7 button holds the IQ step count, which is sent minus 1: 200 goes out as
            // 199, and the answer gets 1 added back.
            Add_Data_To_Buffer(((Value)btnSencond_Function_Button_F7[btnSencond_Function_Button_F7.GetUpperBound(0)].Tag).Num - 1, 4, ref y, ref Data);
            return Data;
        }

        /// <summary>
        /// Builds the frame of a command from the form's state: the configuration, or packet
        /// SubID &amp; 0x7FFF of the hopping (packet 0 holds the count), IQ or calibration upload.
        /// </summary>
        private void Make_Command(ref byte[] Buffer, byte Command, ushort SubID)
        {
            List<byte> Data = new List<byte>();
            int y = 0;
            // Bit 15 of SubID is not part of the packet index, but SubID still goes into the
            // header unchanged.
            int Index = SubID & 0x7FFF;
            if (Command == (byte)ID.Set_Configuration_To_Dongle)
            {
                Data = Return_Configuration_Bytes();
            }
            else if (Command == (byte)ID.Set_Hopping_To_Dongle)
            {
                if (Index == 0)
                {
                    // Packet 0 carries only the 2-byte count. Packet n carries frequencies (n − 1)
                    // × 6 onward. Example: 14 frequencies give packet 0 = count 14, packet 1 =
                    // 0-5, packet 2 = 6-11 and packet 3 = 12-13.
                    Add_Data_To_Buffer((ulong)Hopping_TX.Count, 2, ref y, ref Data);
                }
                // For packet 0, Skip(−6) skips nothing, so Take(0) is what keeps frequencies out
                // of that packet.
                foreach (ulong Frequency in Hopping_TX.Skip((Index - 1) * Hopping_Per_Packet).Take(Index == 0 ? 0 : Hopping_Per_Packet))
                {
                    Add_Data_To_Buffer(Frequency, 8, ref y, ref Data);
                }
            }
            else if (Command == (byte)ID.Set_IQ_To_Dongle)
            {
                // Packet n holds samples n × 12 onward as 4 bytes each. A packet past the end has
                // no data.
                foreach (uint Sample in IQ_TX.Skip(Index * IQ_Samples_Per_Packet).Take(IQ_Samples_Per_Packet))
                {
                    Add_Data_To_Buffer(Sample, 4, ref y, ref Data);
                }
            }
            else if (Command == (byte)ID.Set_Calibration_To_Dongle)
            {
                Data.AddRange(Cal_File_Array.Skip(Index * Cal_Bytes_Per_Packet).Take(Cal_Bytes_Per_Packet));
            }
            Make_Command(ref Buffer, Command, SubID, Data);
        }

        /// <summary>
        /// The frame: [1] ExID, [2] command, [3] [4] SubID low and high, [5] data length, [6..]
        /// data, then 0xAA 0xAA 0xAA 0xAA, ExID, 3.
        /// </summary>
        private void Make_Command(ref byte[] Buffer, byte Command, ushort SubID, List<byte> Data)
        {
            // The buffer is reused across commands, so clearing it zeroes whatever lies after the
            // new trailer. The buffer must hold Variable_0 plus the data plus 6 trailer bytes, and
            // Convert.ToByte throws on more than 255 data bytes.
            Array.Clear(Buffer, 0, Buffer.Length);
            Buffer[(int)enum_Header.ExID] = Delogger_ExID;
            Buffer[(int)enum_Header.ID] = Command;
            Buffer[(int)enum_Header.SubID_Low] = (byte)(SubID & 0xFF);
            Buffer[(int)enum_Header.SubID_High] = (byte)(SubID >> 8);
            Buffer[(int)enum_Header.Data_Length] = Convert.ToByte(Data.Count);
            Data.CopyTo(Buffer, (int)enum_Header.Variable_0);
            int End = (int)enum_Header.Variable_0 + Data.Count;
            // The trailer follows the data directly, so its position moves with the data length.
            Buffer[End] = Buffer[End + 1] = Buffer[End + 2] = Buffer[End + 3] = 0xAA;
            Buffer[End + 4] = Delogger_ExID;
            Buffer[End + 5] = 3;
        }

        #endregion

        #region Exchange

        /// <summary>Writes a frame to a device and reads its answer, which must repeat ExID, command and SubID.</summary>
        private bool Exchange_Frame(IntPtr Device_Handle, byte[] Buffer, byte[] Answer)
        {
            uint Number_Of_Byte = 0;
            // The whole buffer is written, and the answer is read into an array of the same
            // length.
            if (!USB.WriteFile(Device_Handle, Buffer, Convert.ToUInt32(Buffer.Length), ref Number_Of_Byte, IntPtr.Zero))
            {
                return false;
            }
            Number_Of_Byte = 0;
            if (!USB.ReadFile(Device_Handle, Answer, Convert.ToUInt32(Answer.Length), ref Number_Of_Byte, IntPtr.Zero))
            {
                return false;
            }
            // Only the echoed header bytes from ExID through SubID_High are compared, and one
            // mismatch fails the exchange.
            for (int Index = (int)enum_Header.ExID; Index <= (int)enum_Header.SubID_High; Index++)
            {
                if (Answer[Index] != Buffer[Index]) return false;
            }
            return true;
        }

        /// <summary>Sends a frame to generator Index; a query writes the answered configuration into its record and the panels.</summary>
        private bool Processing_Config_Command(int Index, byte[] Buffer, bool Query)
        {
            // The index must be valid for TSGDongle; Write_Configuration_To_Panel then relies on
            // DongleArray keeping the same order. On a bad index or a failed exchange it returns
            // false and leaves the panels untouched.
            if (Index < 0 || Index >= TSGDongle.Count)
            {
                return false;
            }
            byte[] Answer = new byte[Buffer.Length];
            if (!Exchange_Frame(TSGDongle[Index].Device_Handle, Buffer, Answer))
            {
                return false;
            }
            if (Query)
            {
                Write_Configuration_To_Panel(Index, Answer);
            }
            else if (Buffer[(int)enum_Header.ID] == (byte)ID.Set_Configuration_To_Dongle && !MeasureSwitch.Status)
            {
                Update_Mode_Infomation_Panel(Index);
            }
            return true;
        }

        /// <summary>
        /// Sends an upload packet as a non-query exchange.
        /// </summary>
        private bool Processing_Array_Command(int Index, byte[] Buffer)
        {
            return Processing_Config_Command(Index, Buffer, false);
        }

        /// <summary>The closing exchange of an upload: the last packet once more, which ends it.</summary>
        private bool Processing_Packet(int Index, byte[] Buffer)
        {
            return Processing_Array_Command(Index, Buffer);
        }

        /// <summary>Unpacks an answered configuration (the layout of Return_Configuration_Bytes) into generator Index's record and the panels.</summary>
        private void Write_Configuration_To_Panel(int Index, byte[] Answer)
        {
            // Para is the record held in DongleArray, so the assignments below change that stored
            // record.
            Dongle_Para Para = DongleArray[Index];
            int Data = (int)enum_Header.Variable_0;
            ulong Mode = Return_Buffer_Number(Answer, Data, 2);
            // Codes 3 and 7 are not in Working_Mode_Code, so IndexOf gives −1 and Math.Max turns
            // that into mode 0. Code 4 gives mode 3.
            Para.Working_Mode = (byte)Math.Max(0, Array.IndexOf(Working_Mode_Code, (ushort)(Mode & 0x7)));
            // If both IQ bits are set, bit 4 wins and gives mode 1.
            Para.IQ_Mode = (byte)((Mode & 0x10) != 0 ? 1 : (Mode & 0x20) != 0 ? 2 : 0);
            Para.LowBand.Status = (Mode & 0x8) != 0;
            Para.Clock_Mode = (byte)((Mode >> 12) & 0x3);
            Para.Trigger_Switch.Status = (Mode & 0x40) != 0;
            Para.Offline_Switch.Status = (Mode & 0x4000) != 0;
            Para.System_Switch.Status = (Mode & 0x8000) != 0;
            Para.Start_Freq.Num = Return_Buffer_Number(Answer, Data + 2, 8);
            Para.Step_Freq.Num = Return_Buffer_Number(Answer, Data + 10, 4);
            Para.Scan_Points.Num = Return_Buffer_Number(Answer, Data + 14, 2);
            // Example: start 1 GHz, step 100 MHz and 11 points give a stop of 1 GHz + 10 × 100 MHz
            // = 2 GHz. Zero points are treated as one, so the stop equals the start.
            Para.Stop_Freq.Num = Para.Start_Freq.Num + Para.Step_Freq.Num * (Math.Max(Para.Scan_Points.Num, 1) - 1);
            Para.Pulse_Period.Num = Return_Buffer_Number(Answer, Data + 16, 4) * 1000;
            Para.Pulse_Width.Num = Return_Pulse_Time(Return_Buffer_Number(Answer, Data + 20, 2), Return_Buffer_Number(Answer, Data + 22, 2));
            Para.Pulse_Delay.Num = Return_Pulse_Time(Return_Buffer_Number(Answer, Data + 24, 2), Return_Buffer_Number(Answer, Data + 26, 2));
            Para.Pulse_Number.Num = Answer[Data + 28];
            // The field is read as a signed 16-bit value, and negatives become 0: 0xFFEC (−20)
            // gives 0.
            Para.Amplitude.Num = (ulong)Math.Max((short)Return_Buffer_Number(Answer, Data + 29, 2), (short)0);
            Para.IQ_Step_Count.Num = Return_Buffer_Number(Answer, Data + 31, 4) + 1;
            foreach (Panel Function_Panel in pnlFunction_Button.Concat(pnlSecondFunction_Button))
            {
                Write_Para_To_Panel(Para, Function_Panel);
            }
            Write_Para_To_Panel(Para, pnlSystem_Button[4]);
            Button RF_Button = btnSystem[btnSystem.GetUpperBound(0)];
            // The RF button's text is flipped only when its state, as Return_Switch_Button_Byte
            // gives it, differs from the answered bit 15. This keeps the button in step with the
            // device.
            if (Return_Switch_Button_Byte(RF_Button.Text, 0) != Convert.ToByte(Para.System_Switch.Status))
            {
                RF_Button.Text = Invert_Switch_Button_Text(RF_Button.Text);
            }
            Update_Mode_Infomation_Panel(Index);
        }

        #endregion

        #region Messages

        /// <summary>
        /// Shows a command's result (-1), an upload's progress (0 and up) or a fixed message (other
        /// negative codes) on the message panel, which tmrShow hides again.
        /// </summary>
        private void Show_Upload_Message(double Progress, bool Is_Success)
        {
            // Example: Progress 37.6 with success shows "Uploading 38 %". Only −5 has a fixed
            // text; any other negative code throws KeyNotFoundException.
            string Text;
            if (Progress == -1)
            {
                Text = Is_Success ? "Setting succeeded" : "Setting failed";
            }
            else if (Progress >= 0)
            {
                Text = (Is_Success ? "Uploading " : "Upload failed at ") + Progress.ToString("0") + " %";
            }
            else
            {
                Text = Fixed_Message[(int)-Progress];
            }
            Show_Message(Text);
        }

        private static readonly Dictionary<int, string> Fixed_Message = new Dictionary<int, string>
        {
            { 5, "Cable loss mode: connect the cable between TSG and TSA" }
        };

        private void Show_MessageBox(string Text, MessageBoxType Type)
        {
            // Only ImageHasBeenSaved gets the prefix; every other type shows Text unchanged.
            Show_Message(Type == MessageBoxType.ImageHasBeenSaved ? "Image has been saved!" + Text : Text);
        }

        private void Show_Message(string Text)
        {
            // Turning the timer off and on again restarts its interval, so a new message gets the
            // full display time even if an older one was still showing.
            tmrShow.Enabled = false;
            lblMessage.Text = Text;
            lblMessage.Refresh();
            // The label's own offsets become the margins, so it sits centred in the panel with
            // equal space on every side.
            Set_Message_Panel_Size_And_Location(lblMessage.Left, lblMessage.Top);
            pnlMessage.Visible = true;
            pnlMessage.BringToFront();
            tmrShow.Enabled = true;
        }

        /// <summary>Fits the message panel around its label with the given margins, centred on the form.</summary>
        private void Set_Message_Panel_Size_And_Location(int Margin_Left, int Margin_Top)
        {
            // Example: a 200×20 label at (10, 8) gives a 220×36 panel, which on an 800×600 client
            // area is placed at (290, 282).
            pnlMessage.Size = new System.Drawing.Size(lblMessage.Width + 2 * Margin_Left, lblMessage.Height + 2 * Margin_Top);
            pnlMessage.Location = new System.Drawing.Point((ClientSize.Width - pnlMessage.Width) / 2, (ClientSize.Height - pnlMessage.Height) / 2);
        }

        #endregion

        #region Calibration folder and system parameters

        private void Create_Cal_Directory(string Serial_Number)
        {
            // Directory.CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(Default_Path + Program_Folder + "\\Calibration\\" + Serial_Number);
        }

        /// <summary>Creates a generator's calibration folder and, when absent, its system_para.txt with the preset values.</summary>
        private void Create_Empty_Cal_File(string Folder_Path)
        {
            Directory.CreateDirectory(Folder_Path);
            // An existing file is never overwritten, so values saved earlier survive.
            if (!File.Exists(Folder_Path + "\\system_para.txt"))
            {
                Modify_SystemPara_File(Folder_Path + "\\system_para.txt", Preset_Para);
            }
        }

        /// <summary>system_para.txt holds "name,value" lines: the calibration points and the IQ shifts.</summary>
        private void Modify_SystemPara_File(string File_Path, Dongle_Para Para)
        {
            // Rewrites the whole file. The IQ shifts are cast to long, so a ulong that holds a
            // negative shift is written as a negative number, such as −5. Read_SystemPara_File
            // casts it back.
            File.WriteAllLines(File_Path, new[]
            {
                "FreqCal," + Para.Freq_Cal.Num,
                "AmpCal," + Para.AMP_Cal.Num,
                "IQAmplitudeShift," + (long)Para.IQ_Amplitude_Shift.Num,
                "IQPhaseShift," + (long)Para.IQ_Phase_Shift.Num
            });
        }

        private void Read_SystemPara_File(string File_Path, Dongle_Para Para)
        {
            // A missing file makes File.ReadAllLines throw. Lines that do not split into exactly
            // two parts, or whose value is not a whole number, are skipped, and unknown names are
            // ignored. A later line with the same name wins, and names absent from the file leave
            // the record unchanged, so the file "AmpCal,12" changes only AMP_Cal.
            foreach (string Line in File.ReadAllLines(File_Path))
            {
                string[] Item = Line.Split(',');
                long Number;
                if (Item.Length != 2 || !long.TryParse(Item[1], out Number)) continue;
                if (Item[0] == "FreqCal") Para.Freq_Cal.Num = (ulong)Number;
                else if (Item[0] == "AmpCal") Para.AMP_Cal.Num = (ulong)Number;
                else if (Item[0] == "IQAmplitudeShift") Para.IQ_Amplitude_Shift.Num = (ulong)Number;
                else if (Item[0] == "IQPhaseShift") Para.IQ_Phase_Shift.Num = (ulong)Number;
            }
            Write_Para_To_Panel(Para, pnlSystem_Button[1]);
        }

        #endregion
    }
}
