/*
 * Holds the form's data model: settings classes that keep numbers in a base unit, enums that index
 * frames, panels and title tables, and the paths, limits and state the form works with.
 * Dongle_Para's field initializers read the static title arrays by position, so each array's order
 * must match the enum or the fixed number used to index it. DongleArray keeps one Dongle_Para per
 * generator, ATTDongleArray the attenuator's settings and Preset_Para the preset values. Frames
 * are built in TX_Buffer, whose positions enum_Header names.
 */
using System;
using System.Collections.Generic;

namespace TSG
{
    public partial class frmMain
    {
        #region Types

        /// <summary>
        /// A number kept in its base unit (Hz, ns, dB or a count) with the unit it is shown in and
        /// the title that fixes its range.
        /// </summary>
        public class Value
        {
            /// <summary>
            /// Num is in the base unit and Unit only names the display unit; for example,
            /// Start_Freq's 1000000000 Hz with Unit "MHz" is shown as 1000 MHz.
            /// </summary>
            public ulong Num;
            public string Unit = "";
            public string Title = "";

            /// <summary>
            /// Leaves Num at 0 and Unit and Title empty, so callers must fill them before display.
            /// </summary>
            public Value() { }

            public Value(ulong _Num, string _Unit, string _Title)
            {
                Num = _Num;
                Unit = _Unit;
                Title = _Title;
            }
        }

        /// <summary>
        /// An on/off setting paired with its caption, which Dongle_Para takes from
        /// Switch_Para_Title.
        /// </summary>
        public class Switch
        {
            public bool Status;
            public string Title = "";

            public Switch(bool _Status, string _Title)
            {
                Status = _Status;
                Title = _Title;
            }
        }

        /// <summary>A device found on the USB bus.</summary>
        public class Dongle
        {
            public string Serial_Number;
            /// <summary>
            /// Holds IntPtr.Zero until a handle is assigned.
            /// </summary>
            public IntPtr Device_Handle;
        }

        /// <summary>
        /// The settings of one generator (DongleArray), of the attenuator (ATTDongleArray) and the
        /// preset values (Preset_Para).
        /// </summary>
        public class Dongle_Para
        {
            public string Serial_Number = "";
            public byte Working_Mode = 0;
            public byte IQ_Mode = 0;
            public byte Clock_Mode = 0;
            /// <summary>
            /// Switch titles are picked by fixed positions in Switch_Para_Title: 6 gives "Low
            /// Band", 7 "RF", 8 "Offline", 3 "Trigger", 1 "ATT 30dB" and 2 "ATT 90dB".
            /// </summary>
            public Switch LowBand = new Switch(false, Switch_Para_Title[6]);
            public Switch System_Switch = new Switch(false, Switch_Para_Title[7]);
            public Switch Offline_Switch = new Switch(false, Switch_Para_Title[8]);
            public Switch Trigger_Switch = new Switch(false, Switch_Para_Title[3]);
            public Switch Fix_Att_30dB_Switch = new Switch(false, Switch_Para_Title[1]);
            public Switch Var_Att_90dB_Switch = new Switch(false, Switch_Para_Title[2]);
            /// <summary>
            /// Value titles are indexed by a Value_Parameter cast to int, so Value_Parameter and
            /// Value_Para_Title must keep the same order (18 entries each).
            /// </summary>
            public Value Var_Att_90dB_Value = new Value(0, "dB", Value_Para_Title[(int)Value_Parameter.ATT]);
            /// <summary>
            /// Start and Stop both default to 1000000000 Hz, so the default sweep has zero width.
            /// </summary>
            public Value Start_Freq = new Value(1000000000, "MHz", Value_Para_Title[(int)Value_Parameter.Frequency]);
            public Value Stop_Freq = new Value(1000000000, "MHz", Value_Para_Title[(int)Value_Parameter.Stop_Freq]);
            public Value Step_Freq = new Value(1000000, "MHz", Value_Para_Title[(int)Value_Parameter.Step_Freq]);
            public Value Scan_Points = new Value(1, "", Value_Para_Title[(int)Value_Parameter.Points]);
            public Value Pulse_Period = new Value(1000000, "us", Value_Para_Title[(int)Value_Parameter.Period]);
            /// <summary>
            /// The default width of 500000 ns is half the default 1000000 ns period.
            /// </summary>
            public Value Pulse_Width = new Value(500000, "us", Value_Para_Title[(int)Value_Parameter.Width]);
            /// <summary>
            /// The delay starts at its 20 ns lower limit rather than at zero.
            /// </summary>
            public Value Pulse_Delay = new Value(Pulse_Delay_Min_Value, "ns", Value_Para_Title[(int)Value_Parameter.Delay]);
            public Value Pulse_Number = new Value(1, "", Value_Para_Title[(int)Value_Parameter.Pulse_Number]);
            public Value Amplitude = new Value(100, "dB", Value_Para_Title[(int)Value_Parameter.Amplitude]);
            public Value IQ_Step_Count = new Value(100, "", Value_Para_Title[(int)Value_Parameter.IQ_Step]);
            public Value Wave_Freq = new Value(1000000, "MHz", Value_Para_Title[(int)Value_Parameter.Wave_Freq]);
            /// <summary>
            /// These three are plain doubles rather than Value objects, so they carry no unit or
            /// title.
            /// </summary>
            public double AM_Para = 0.5;
            public double FM_Para = 0.25;
            public double PM_Para = 0.25;
            public Value Freq_Cal = new Value(1000000000, "MHz", Value_Para_Title[(int)Value_Parameter.Freq_Cal]);
            public Value AMP_Cal = new Value(0, "dB", Value_Para_Title[(int)Value_Parameter.Amp_Cal]);
            public Value IQ_Amplitude_Shift = new Value(0, "", Value_Para_Title[(int)Value_Parameter.IQ_Amplitude_Shift]);
            public Value IQ_Phase_Shift = new Value(0, "", Value_Para_Title[(int)Value_Parameter.IQ_Phase_Shift]);
            /// <summary>
            /// Both intervals default to 1000000000 ns, which is 1 s and is shown as 1000000 us;
            /// titles come from Offline_Para_Title positions 1 and 2, Loop_Count's from position 0.
            /// </summary>
            public Value Interval_On = new Value(1000000000, "us", Offline_Para_Title[1]);
            public Value Interval_Off = new Value(1000000000, "us", Offline_Para_Title[2]);
            public Value Loop_Count = new Value(1, "", Offline_Para_Title[0]);
        }

        /// <summary>The settings of a measurement with the analyzer (F11).</summary>
        public class Measurement_Para
        {
            /// <summary>
            /// The default measurement range is 100000000 Hz to 2000000000 Hz, shown as 100 MHz to
            /// 2000 MHz.
            /// </summary>
            public Value Start_Freq = new Value(100000000, "MHz", Value_Para_Title[(int)Value_Parameter.Frequency]);
            public Value Stop_Freq = new Value(2000000000, "MHz", Value_Para_Title[(int)Value_Parameter.Stop_Freq]);
            public Value Amplitude = new Value(100, "dB", Value_Para_Title[(int)Value_Parameter.Amplitude]);
            public Value Loss = new Value(0, "dB", Value_Para_Title[(int)Value_Parameter.Cable_Loss]);
            public byte Mode = 0;
        }

        /// <summary>Command IDs of the frame's byte 2.</summary>
        public enum ID : byte
        {
            /// <summary>
            /// Each value is written into the frame position enum_Header.ID (byte 2).
            /// </summary>
            Set_Configuration_To_Dongle = 1,
            Query_Configuration_To_Dongle = 2,
            Read_Configuration_To_Dongle = 3,
            Set_Hopping_To_Dongle = 4,
            Set_IQ_To_Dongle = 5,
            Set_Calibration_To_Dongle = 6,
            Set_Offline_To_Dongle = 7,
            Read_Level_From_Analyzer = 8
        }

        /// <summary>
        /// The configuration option a SubID names. An option plus 8 is its variant that also turns
        /// on the ATT90dB switch.
        /// </summary>
        public enum SubIDOption : byte
        {
            Working_Mode = 0,
            Low_Band = 1,
            Frequency = 2,
            Pulse = 3,
            Amplitude = 4,
            IQ_Step_Count = 5,
            IQ_Mode = 6,
            Clock = 7,
            System_Switch = 9,
            Offline_Switch = 11,
            Trigger_Switch = 12,
            ATT_90DB_Switch = 13,
            /// <summary>
            /// 0xFF lies outside every option value and is used to name no option.
            /// </summary>
            None = 0xFF
        }

        public enum Setting_Command_Index : byte
        {
            /// <summary>
            /// Takes its value from SubIDOption.Low_Band, so the two always stay equal (1).
            /// </summary>
            LOW_BAND = SubIDOption.Low_Band
        }

        /// <summary>Positions in a 65-byte frame; Variable_n is the n-th data byte.</summary>
        public enum enum_Header : byte
        {
            /// <summary>
            /// Report_ID is position 0, so data starts at Variable_0 = 6 and Variable_5 is 11; in a
            /// 65-byte frame this leaves 59 data bytes.
            /// </summary>
            Report_ID = 0, ExID, ID, SubID_Low, SubID_High, Data_Length,
            Variable_0, Variable_1, Variable_2, Variable_3, Variable_4, Variable_5
        }

        /// <summary>
        /// The order matches the twelve function buttons, whose Tag is their index into this list.
        /// </summary>
        public enum eFunctionList { Setting = 0, Frequency, Hopping, Pulse, Amplitude, IQ_Mode, Analog_IQ, Digital_IQ, Phase_IQ, Low_Band, Clock, Measurement }
        /// <summary>
        /// The order matches the six view radio buttons, whose Tag is their index.
        /// </summary>
        public enum eFunctionType { Frequency = 0, Hopping, IQRawData, Pattern, Constellation, Measurement }
        public enum eConstellationMode { IQRawData = 0, Pattern }
        /// <summary>
        /// Indexes 0 to 2 select the matching entries of MainTitleText and TSG_Model.
        /// </summary>
        public enum eMainTitleText { TSG6G1 = 0, TSG4G1, CVSG6G1 }
        /// <summary>
        /// The order matches Setting_PresetPath, six entries each.
        /// </summary>
        public enum eSetting { Settings = 0, LastUsedSetting, Preset1, Preset2, Preset3, Preset4 }
        /// <summary>
        /// Each step is a factor of 1000; an Enter key's Tag selects both a time unit and the
        /// frequency unit at the same index.
        /// </summary>
        public enum eTimeUnit { Nanosecond = 0, Microsecond, Millisecond, Second }
        public enum Freq_Unit_Parameter { Hz = 0, kHz, MHz, GHz }
        public enum e_F9_Button { Switch = 0, Wave_Freq }
        public enum eSencond_Function_Button_Shape { First = 0, Second, Third, Fourth }
        public enum eSencond_Function_Button_Amplitude { Value1 = 0, Enable = 3 }
        /// <summary>
        /// The order matches the nine items of the F11 panel, from the trigger switch down to the
        /// reference-line switch.
        /// </summary>
        public enum eSencond_Function_F11_Button { Switch = 0, Start_Freq, Stop_Freq, Amplitude, Cable_Loss, Cal_Point, Mode, Measure, Reference_Line }
        public enum eFreq_Amp_CalPoint_Button { Frequency = 0, Amplitude }
        /// <summary>
        /// Starts at 3 because Interval_On is the fourth item of the S4 panel, after the offline
        /// switch and the load and save buttons.
        /// </summary>
        public enum eVSASystemSetting_Interval_Button { Interval_On = 3, Interval_Off, Loop_Count }
        /// <summary>
        /// Even values are the button positions of AM_Para, FM_Para and PM_Para in the F90 panel;
        /// the odd positions hold their captions.
        /// </summary>
        public enum eDelogger_Para { AM = 0, FM = 2, PM = 4 }
        public enum MessageBoxType { ImageHasBeenSaved = 0 }
        public enum Value_Parameter
        {
            Frequency = 0, Stop_Freq, Step_Freq, Points, Period, Width, Delay, Pulse_Number, Amplitude, ATT,
            IQ_Step, Wave_Freq, Freq_Cal, Amp_Cal, Cable_Loss, Cal_Point, IQ_Amplitude_Shift, IQ_Phase_Shift
        }

        #endregion

        #region Titles, units and names

        public static readonly string[] Value_Para_Title = { "Frequency", "Stop Freq.", "Step Freq.", "Points", "Period", "Width", "Delay", "Pulse Number", "Amplitude", "ATT Value", "IQ Step", "Wave Freq.", "Cal. Freq.", "Cal. Amp.", "Cable Loss", "Cal. Points", "IQ Amp. Shift", "IQ Phase Shift" };
        /// <summary>
        /// Indexed by fixed numbers in Dongle_Para and in the panel setup rather than by an enum.
        /// </summary>
        public static readonly string[] Switch_Para_Title = { "Delay", "ATT 30dB", "ATT 90dB", "Trigger", "Measure", "Ref. Line", "Low Band", "RF", "Offline" };
        public static readonly string[] Offline_Para_Title = { "Loop Count", "Interval On", "Interval Off" };
        public static readonly string[] Freq_Unit = { "Hz", "kHz", "MHz", "GHz" };
        public static readonly string[] Time_Unit = { "ns", "us", "ms", "s" };
        public static readonly string[] TSG_Model = { "VSG6G1", "TSG4G1", "CVSG6G1" };
        public static readonly string[] MainTitleText = { "VSG6G1 Vector Signal Generator", "TSG4G1 Signal Generator", "CVSG6G1 Calibration Signal Generator" };
        public static readonly string[] Mode_Name = { "WorkingMode", "AnalogDAMode", "LowBand", "ClockRef", "SQWOut", "StartFreq", "StepFreq", "Points", "PulsedPeriod", "PulsedWidth", "PulsedDelay", "PulsedNumber", "Amplitude", "IQStepCount", "WaveFreq", "AMDepth", "FMDeviation", "PMDeviation" };
        public static readonly string[] ConfigFileSuffixName = { "_mode.txt", "_hopping.txt", "_pattern.txt", "_rawdata.txt", "_system_para.txt" };
        private readonly string[] LowBandFileName = { "LowBand_RawData.txt", "LowBand_Modulation.txt", "LowBand_DDS.txt", "LowBand_AM.txt", "LowBand_FM.txt", "LowBand_PM.txt" };

        #endregion

        #region Paths (below Default_Path)

        /// <summary>
        /// Begins with a backslash because it is appended to Default_Path.
        /// </summary>
        private const string Program_Folder = "\\Zenverix Tech\\TSG Signal Generator";
        /// <summary>
        /// Entries follow eSetting's order.
        /// </summary>
        private static readonly string[] Setting_PresetPath = { Program_Folder + "\\Setting\\Preset\\Settings", Program_Folder + "\\Setting\\Preset\\LastUsedSetting", Program_Folder + "\\Setting\\Preset\\Preset1", Program_Folder + "\\Setting\\Preset\\Preset2", Program_Folder + "\\Setting\\Preset\\Preset3", Program_Folder + "\\Setting\\Preset\\Preset4" };
        private const string Setting_Path = Program_Folder + "\\Setting";
        private const string Setting_DemoPath = Program_Folder + "\\Setting\\Demo";
        private const string Offline_Path = Program_Folder + "\\Offline";
        private const string Hopping_Path = Program_Folder + "\\Hopping";
        private const string Hopping_Demo_File_Path = Hopping_Path + "\\Hopping_Demo.txt";
        private const string Analog_Mod_Path = Program_Folder + "\\IQ Modulation\\Analog Modulation";
        private const string Analog_Mod_Demo_File_Path = Analog_Mod_Path + "\\Analog_Demo.txt";
        private const string Digital_Mod_Path = Program_Folder + "\\IQ Modulation\\Digital Modulation";
        private const string Digital_Mod_Demo_File_Path = Digital_Mod_Path + "\\Digital_Demo.txt";
        private const string Phase_Mod_Path = Program_Folder + "\\IQ Modulation\\Phase Modulation";
        private const string Phase_Mod_Demo_File_Path = Phase_Mod_Path + "\\Phase_Demo.txt";
        private const string Low_Band_Mod_Path = Program_Folder + "\\IQ Modulation\\Low Band Modulation";
        private const string Setting_Config_File_Path = Program_Folder + "\\Setting\\Setting_Config.txt";

        /// <summary>
        /// Resolves to the user's Documents folder when the form is constructed.
        /// </summary>
        private string Default_Path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        private string DefaultFolderPath = "";
        private string IQPattern_Path = "";
        private string IQRawData_Path = "";
        private string HoppingFile_Path = "";

        #endregion

        #region Limits

        /// <summary>
        /// Frequency limits in Hz: 25 MHz to 6 GHz, with 4.4 GHz and 12 GHz as other upper limits.
        /// </summary>
        private const ulong Frequency_6G_Max_Value = 6000000000;
        private const ulong Frequency_6G_Min_Value = 25000000;
        private const ulong Frequency_4G_Max_Value = 4400000000;
        private const ulong Frequency_12G_Max_Value = 12000000000;
        private const int Frequency_Cal_Max_Value = 10000;
        private const int Amp_Cal_Max_Value = 200;
        private const int Amp_Cal_Min_Value = 0;
        /// <summary>
        /// Time limits in ns: minimum periods of 2 us and 100 us, and a maximum of 1000 s.
        /// </summary>
        private const ulong Time_Period_Min_Value1 = 2000;
        private const ulong Time_Period_Min_Value2 = 100000;
        private const ulong Time_Period_Max_Value = 1000000000000;
        /// <summary>
        /// Both minima are 20 ns; Dongle_Para's default delay uses the delay minimum.
        /// </summary>
        private const ulong Pulse_Width_Min_Value = 20;
        private const ulong Pulse_Delay_Min_Value = 20;
        private const ulong RapidPulseThreshold = 100000;
        /// <summary>
        /// Sets each second-level panel's height to 7 × 56 = 392 px and places the Down scroll
        /// button below it.
        /// </summary>
        private const int Sencond_Function_Panel_Max_Button_Count = 7;
        /// <summary>
        /// TX_Buffer is one byte longer so that the report ID at position 0 precedes the 64-byte
        /// payload.
        /// </summary>
        private const int Max_Data_Package_Size = 64;
        private const byte Delogger_ExID = 16;

        /// <summary>
        /// These are instance fields, unlike the constants above, so the active range can change at
        /// run time; they start at the 6 GHz limits.
        /// </summary>
        private ulong Frequency_Max_Value = Frequency_6G_Max_Value;
        private ulong Frequency_Min_Value = Frequency_6G_Min_Value;
        private int Amp_Max_Value = 440;
        private int ATT_Max_Value = 187;

        #endregion

        #region State

        private byte[] TX_Buffer = new byte[Max_Data_Package_Size + 1];
        /// <summary>
        /// The devices found so far, kept as separate lists for the generator, analyzer and
        /// attenuator kinds.
        /// </summary>
        private List<Dongle> TSGDongle = new List<Dongle>();
        private List<Dongle> TSADongle = new List<Dongle>();
        private List<Dongle> ATTDongle = new List<Dongle>();
        /// <summary>
        /// Holds one Dongle_Para per generator.
        /// </summary>
        private List<Dongle_Para> DongleArray = new List<Dongle_Para>();
        private Dongle_Para ATTDongleArray = new Dongle_Para();
        private Dongle_Para Preset_Para = new Dongle_Para();
        /// <summary>
        /// A value of -1 means no device has been selected yet.
        /// </summary>
        private int PreSelectedIndex = -1;
        private bool LastSetting = false;

        #endregion
    }
}
