using System;
using System.Collections.Generic;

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
        private List<uint> Pattern_TX = new List<uint>();

        private void Pattern_Initialize()
        {
            Pattern = new Pattern_Table();
        }

        private bool Read_Digital_IQ_File(string Caption, string File_Path, bool Is_Phase, ref List<uint> Pattern_Data, ref List<uint> IQ_Data, sbyte Amplitude_Shift, short Phase_Shift)
        {
            throw new NotImplementedException("issue 6: digital and phase pattern files");
        }

        private void Make_Final_Pattern(Pattern_Table Table, List<uint> Pattern_Data)
        {
            throw new NotImplementedException("issue 6: digital and phase pattern files");
        }

        private string Return_Binary_String_Length(string Binary, int Length)
        {
            throw new NotImplementedException("issue 6: digital and phase pattern files");
        }
    }
}
