using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TSG
{
    public partial class frmMain
    {
        /// <summary>
        /// The IQ sample rate of low band: 36 samples a period of the preset wave frequency (1 MHz),
        /// the 36 that low band sets as IQ step count. Wave frequencies run from 1 kHz (a DDS
        /// period of 36000 samples) to half this rate.
        /// </summary>
        private const ulong Low_Band_Sample_Rate = 36000000;

        private List<uint> DDSData = GetLowBandDDSArray(new Dongle_Para().Wave_Freq.Num);
        private List<uint> iqLowBandRawData = new List<uint>();

        /// <summary>The raw low band data (iqLowBandRawData) that AM, FM and PM modulate.</summary>
        private List<uint> LowBandData
        {
            get { return iqLowBandRawData; }
        }

        /// <summary>
        /// The DDS array of a low band frequency: one period of the tone I = cos, Q = sin at
        /// Low_Band_Sample_Rate, Low_Band_Sample_Rate / Frequency samples rounded (36 at 1 MHz).
        /// </summary>
        private static List<uint> GetLowBandDDSArray(ulong Frequency)
        {
            int Count = (int)Math.Round((double)Low_Band_Sample_Rate / Frequency);
            return Enumerable.Range(0, Count).Select(n => Return_Phase_Sample(2 * Math.PI * n / Count)).ToList();
        }

        /// <summary>
        /// Remodulates raw IQ data with the DDS data: each raw sample times the DDS sample of its
        /// index (the DDS repeating), as complex numbers; kept in LowBandFileName[1].
        /// </summary>
        private List<uint> GetLowBandModArray(List<uint> Raw_Data, List<uint> DDS_Data)
        {
            return Save_Low_Band_File(Raw_Data.Select((Sample, n) =>
            {
                double I = Return_IQ_Part(Sample, 16), Q = Return_IQ_Part(Sample, 0);
                double C = Return_IQ_Part(DDS_Data[n % DDS_Data.Count], 16), S = Return_IQ_Part(DDS_Data[n % DDS_Data.Count], 0);
                return Return_IQ_Sample(I * C - Q * S, I * S + Q * C);
            }).ToList(), LowBandFileName[1]);
        }

        /// <summary>Keeps a copy of raw IQ data as the low band data.</summary>
        private void Get_RawDataFile_to_LowBandData(List<uint> Raw_Data)
        {
            iqLowBandRawData = new List<uint>(Raw_Data);
        }

        /// <summary>
        /// AM of the low band data's I part m (-1 to 1): I = (1 + Depth * m) / (1 + Depth), Q = 0;
        /// kept in LowBandFileName[3].
        /// </summary>
        private List<uint> Make_AM(List<uint> Data, double Depth)
        {
            return Save_Low_Band_File(Data.Select(Sample => Return_IQ_Sample((1 + Depth * Return_IQ_Part(Sample, 16)) / (1 + Depth), 0)).ToList(), LowBandFileName[3]);
        }

        /// <summary>
        /// FM of the low band data's I part m: each sample turns the phase on by Deviation * m turns
        /// (Deviation in cycles a sample); kept in LowBandFileName[4].
        /// </summary>
        private List<uint> Make_FM(List<uint> Data, double Deviation)
        {
            double Phase = 0;
            return Save_Low_Band_File(Data.Select(Sample => Return_Phase_Sample(Phase += 2 * Math.PI * Deviation * Return_IQ_Part(Sample, 16))).ToList(), LowBandFileName[4]);
        }

        /// <summary>
        /// PM of the low band data's I part m: the phase is Deviation * m turns; kept in
        /// LowBandFileName[5].
        /// </summary>
        private List<uint> Make_PM(List<uint> Data, double Deviation)
        {
            return Save_Low_Band_File(Data.Select(Sample => Return_Phase_Sample(2 * Math.PI * Deviation * Return_IQ_Part(Sample, 16))).ToList(), LowBandFileName[5]);
        }

        /// <summary>The I (Shift 16) or Q (Shift 0) part of an IQ sample, -1 to 1.</summary>
        private static double Return_IQ_Part(uint Sample, int Shift)
        {
            return ((int)(Sample >> Shift & 0xFFFF) - 32768) / 32767.0;
        }

        /// <summary>The IQ sample of I and Q, each held to -1 to 1.</summary>
        private static uint Return_IQ_Sample(double I, double Q)
        {
            return (uint)Math.Round(32768 + 32767 * Math.Max(-1, Math.Min(1, I))) << 16 | (uint)Math.Round(32768 + 32767 * Math.Max(-1, Math.Min(1, Q)));
        }

        /// <summary>The full-scale IQ sample at a phase.</summary>
        private static uint Return_Phase_Sample(double Phase)
        {
            return Return_IQ_Sample(Math.Cos(Phase), Math.Sin(Phase));
        }

        /// <summary>Writes IQ data as an analog IQ file ("I,Q" a line) of the low band folder and returns it.</summary>
        private List<uint> Save_Low_Band_File(List<uint> IQ_Data, string File_Name)
        {
            File.WriteAllLines(Default_Path + Low_Band_Mod_Path + "\\" + File_Name, IQ_Data.Select(Sample => (Sample >> 16) + "," + (Sample & 0xFFFF)));
            return IQ_Data;
        }
    }
}
