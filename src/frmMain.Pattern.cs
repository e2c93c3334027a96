using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TSG
{
    public partial class frmMain
    {
        /// <summary>The patterns of a digital or phase pattern file: P bits a pattern, PatternLength samples each, all samples in PatternIQ.</summary>
        public class Pattern_Table
        {
            public int P;
            public int PatternLength;
            public List<uint> PatternIQ = new List<uint>();
        }

        private Pattern_Table Pattern = new Pattern_Table();
        private List<uint[]> Pattern_TX = new List<uint[]>();

        private void Pattern_Initialize()
        {
            Pattern = new Pattern_Table();
        }

        /// <summary>
        /// Reads a pattern file. A line "code,I,Q,I,Q,..." gives pattern number code (P binary digits,
        /// the patterns in order from 0 to 2^P - 1) and its samples, each 0..65535; the other lines
        /// hold the data bits. A digital file sends the pattern of each P data bits; a phase file codes
        /// each bit, from state 00, as MSK (P = 3) or GMSK (P = 5) and sends the pattern of that code. The amplitude
        /// shift (percent) scales Q and the phase shift (0.1 degree) turns Q toward I. A wrong file is
        /// shown and refused.
        /// </summary>
        private bool Read_Digital_IQ_File(string Caption, string File_Path, bool Is_Phase, ref List<uint[]> Pattern_Data, ref List<uint> IQ_Data, sbyte Amplitude_Shift, short Phase_Shift)
        {
            string[] Text = File.Exists(File_Path) ? File.ReadAllLines(File_Path) : new string[0];
            List<uint[]> Patterns = new List<uint[]>();
            string Bits = "";
            int P = 0;
            double Gain = 1 + Amplitude_Shift / 100.0, Angle = Phase_Shift * Math.PI / 1800;
            for (int Line = 0; Line < Text.Length; Line++)
            {
                string[] Field = Text[Line].Trim().Split(',');
                bool Is_Legal = Field[0].All(c => c == '0' || c == '1');
                if (Field.Length == 1)
                {
                    Bits += Field[0];
                }
                else
                {
                    if (Patterns.Count == 0) P = Field[0].Length;
                    uint[] Sample = new uint[Field.Length / 2];
                    Is_Legal = Is_Legal && Field.Length % 2 == 1 && Field[0] == Return_Binary_String_Length(Convert.ToString(Patterns.Count, 2), P) && (Patterns.Count == 0 || Sample.Length == Patterns[0].Length);
                    for (int Index = 0; Is_Legal && Index < Sample.Length; Index++)
                    {
                        ushort I, Q;
                        Is_Legal = ushort.TryParse(Field[2 * Index + 1], out I) & ushort.TryParse(Field[2 * Index + 2], out Q);
                        double Shifted_Q = 32768 + Gain * ((Q - 32768) * Math.Cos(Angle) + (I - 32768) * Math.Sin(Angle));
                        Sample[Index] = (uint)I << 16 | (uint)Math.Round(Math.Min(Math.Max(Shifted_Q, 0), 65535));
                    }
                    Patterns.Add(Sample);
                }
                if (!Is_Legal)
                {
                    Show_Message(Caption + ": line " + (Line + 1) + " of " + Return_FileName(File_Path) + " is wrong!");
                    return false;
                }
            }
            if (Patterns.Count != 1 << P || Bits == "" || (Is_Phase ? P != 3 && P != 5 : Bits.Length % P != 0))
            {
                Show_Message(Caption + ": " + Return_FileName(File_Path) + " needs 2^P patterns and " + (Is_Phase ? "MSK (P = 3) or GMSK (P = 5)" : "whole P-bit symbols") + "!");
                return false;
            }
            List<string> Codes = new List<string>();
            for (int Index = 0; Index < Bits.Length; Index += Is_Phase ? 1 : P)
            {
                Codes.Add(Is_Phase ? Return_Next_MSK_Code(Bits.Substring(Index, 1), Index == 0 ? "000" : Codes[Index - 1]) : Bits.Substring(Index, P));
            }
            if (Is_Phase && P == 5)
            {
                Codes = Codes.Select((Code, Index) => Return_GMSK_Code(Codes, Index)).ToList();
            }
            Pattern_Data = Patterns;
            IQ_Data = Codes.SelectMany(Code => Patterns[Convert.ToInt32(Code, 2)]).ToList();
            return true;
        }

        /// <summary>Makes the table the pattern view and the constellation show from the patterns just uploaded.</summary>
        private void Make_Final_Pattern(Pattern_Table Table, List<uint[]> Pattern_Data)
        {
            Table.P = Convert.ToString(Pattern_Data.Count - 1, 2).Length;
            Table.PatternLength = Pattern_Data[0].Length;
            Table.PatternIQ = Pattern_Data.SelectMany(Sample => Sample).ToList();
        }

        /// <summary>Pads a binary number with leading zeros to Length digits.</summary>
        private string Return_Binary_String_Length(string Binary, int Length)
        {
            return Binary.PadLeft(Length, '0');
        }
    }
}
