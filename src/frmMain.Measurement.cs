using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TSG
{
    public partial class frmMain
    {
        private static readonly string[] Measurement_Mode_Name = { "Level", "Relative", "Cable Loss" };
        private Measurement_Para MeasurementPara = new Measurement_Para();
        private Value CalCount = new Value(101, "", Value_Para_Title[(int)Value_Parameter.Cal_Point]);
        private Switch MeasureSwitch = new Switch(false, Switch_Para_Title[4]);
        private Switch ReferenceLineSwitch = new Switch(false, Switch_Para_Title[5]);

        /// <summary>Measures one point a tick while the measurement runs, so the form stays live.</summary>
        private Timer tmrMeasurement;
        private int Measurement_Point;

        /// <summary>Starts the measurement: sweeps from the start to the stop frequency, over and over, until it is aborted.</summary>
        private void Measurement_Init()
        {
            tchSAChart.Series(1).Active = ReferenceLineSwitch.Status;
            Measurement_Point = 0;
            tmrMeasurement = new Timer { Interval = 10 };
            tmrMeasurement.Tick += tmrMeasurement_Tick;
            tmrMeasurement.Start();
        }

        private void Measuremen_Abort()
        {
            tmrMeasurement.Dispose();
        }

        /// <summary>Sets the generator to the next point, reads the analyzer there and adds the result to the chart; stops when a device does not answer.</summary>
        private void tmrMeasurement_Tick(object sender, EventArgs e)
        {
            ulong Frequency = Return_Measurement_Frequency(Measurement_Point);
            double Reading;
            if (!Set_Measurement_Frequency(Frequency) || !Read_Analyzer_Level(Frequency, out Reading))
            {
                tmrMeasurement.Stop();
                Show_Upload_Message(-1, false);
                return;
            }
            if (Measurement_Point == 0)
            {
                Start_Measurement_Sweep();
            }
            tchSAChart.Series(0).AddXY(Frequency / 1e6, Return_Measurement_Result(Reading));
            if (++Measurement_Point >= (int)CalCount.Num)
            {
                Measurement_Point = 0;
            }
        }

        /// <summary>Frequency in Hz of sweep point Index: CalCount points evenly from the start to the stop frequency.</summary>
        private ulong Return_Measurement_Frequency(int Index)
        {
            return (ulong)Math.Round(MeasurementPara.Start_Freq.Num + ((double)MeasurementPara.Stop_Freq.Num - MeasurementPara.Start_Freq.Num) * Index / (CalCount.Num - 1));
        }

        /// <summary>Sends the form's configuration as single frequency CW (low band and IQ off, RF on) at a frequency and the measurement's amplitude.</summary>
        private bool Set_Measurement_Frequency(ulong Frequency)
        {
            List<byte> Data = Return_Configuration_Bytes();
            Data[0] &= 0xC0;
            Data[1] |= 0x80;
            for (int Index = 0; Index < 8; Index++)
            {
                Data[2 + Index] = (byte)(Frequency >> (8 * Index));
            }
            Data[29] = (byte)(MeasurementPara.Amplitude.Num & 0xFF);
            Data[30] = (byte)(MeasurementPara.Amplitude.Num >> 8);
            Make_Command(ref TX_Buffer, (byte)ID.Set_Configuration_To_Dongle, 0x7FFF, Data);
            return Processing_Config_Command(cboTSG_SN.SelectedIndex, TX_Buffer, false);
        }

        /// <summary>Reads the analyzer's level in dBm at a frequency (sent in 8 bytes, answered in 0.1 dBm as a signed 16-bit number).</summary>
        private bool Read_Analyzer_Level(ulong Frequency, out double Level)
        {
            List<byte> Data = new List<byte>();
            int y = 0;
            Add_Data_To_Buffer(Frequency, 8, ref y, ref Data);
            Make_Command(ref TX_Buffer, (byte)ID.Read_Level_From_Analyzer, 0, Data);
            byte[] Answer = new byte[TX_Buffer.Length];
            bool Is_Read = cboTSA_SN.SelectedIndex != -1 && Exchange_Frame(TSADongle[cboTSA_SN.SelectedIndex].Device_Handle, TX_Buffer, Answer);
            Level = (short)Return_Buffer_Number(Answer, (int)enum_Header.Variable_0, 2) / 10.0;
            return Is_Read;
        }

        /// <summary>
        /// The result of a reading in the chosen mode. Loss taken off: the cable to the analyzer
        /// lost MeasurementPara.Loss dB, so that loss is added back to the reading. Mode 0 (Level)
        /// shows the level so found in dBm; mode 1 (Relative) that level less the generator's
        /// output level, the gain in dB of what lies between; mode 2 (Cable Loss) measures a cable
        /// connected alone between generator and analyzer: its loss in dB, the output level less
        /// the reading (the entered loss is not used).
        /// </summary>
        private double Return_Measurement_Result(double Reading)
        {
            long Output = Return_Output_Level(cboTSG_SN.SelectedIndex, MeasurementPara.Amplitude.Num);
            if (MeasurementPara.Mode == 2)
            {
                return Output - Reading;
            }
            return Reading + MeasurementPara.Loss.Num - (MeasurementPara.Mode == 1 ? Output : 0);
        }

        /// <summary>
        /// Clears the chart for a new sweep, draws the reference line (series 1: the result of a
        /// path that loses just the entered cable loss) and shows the values used in the labels.
        /// </summary>
        private void Start_Measurement_Sweep()
        {
            tchSAChart.Header.Text.Clear();
            tchSAChart.Header.Text.Add(Measurement_Mode_Name[MeasurementPara.Mode] + (MeasurementPara.Mode == 0 ? " (dBm)" : " (dB)"));
            tchSAChart.Series(0).Clear();
            tchSAChart.Series(1).Clear();
            double Reference = Return_Measurement_Result(Return_Output_Level(cboTSG_SN.SelectedIndex, MeasurementPara.Amplitude.Num) - (double)MeasurementPara.Loss.Num);
            tchSAChart.Series(1).AddXY(MeasurementPara.Start_Freq.Num / 1e6, Reference);
            tchSAChart.Series(1).AddXY(MeasurementPara.Stop_Freq.Num / 1e6, Reference);
            Value Step = new Value((ulong)Math.Abs((long)Return_Measurement_Frequency(1) - (long)Return_Measurement_Frequency(0)), "MHz", Value_Para_Title[(int)Value_Parameter.Step_Freq]);
            Label[] Value_Label = { lblStart_Freq, lblStop_Freq, lblStep_Freq, lblAmplitude, lblRepeat_Time, lblDuration_Time, lblIQTime };
            object[] Used = { MeasurementPara.Start_Freq, MeasurementPara.Stop_Freq, Step, MeasurementPara.Amplitude, CalCount, MeasurementPara.Loss, MeasurementPara.Mode };
            for (int Index = 0; Index < Value_Label.Length; Index++)
            {
                Value_Label[Index].Text = Return_Button_Text(Used[Index]).Replace(NL, " ");
            }
        }
    }
}
