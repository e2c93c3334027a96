/*
 * Checks loading IQ pattern files for digital (F7) and phase (F8) modulation. A demo or preset
 * file is parsed into patterns and a bit sequence, the chosen samples are shifted by the dongle's
 * amplitude and phase settings, uploaded as array 5, and drawn in the pattern and constellation
 * charts. Numbered_File builds files where pattern k holds the single sample (k, 0), so the
 * results read back as the pattern codes the bits selected. Read_Digital_IQ_File is also called
 * directly, and its out results come back in the argument array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TeeChart;
using Xunit;

namespace TSG.Tests
{
    public class PatternFileTests
    {
        private static string Folder(Harness h, string Sub)
        {
            return Path.Combine(h.Home, "Zenverix Tech", "TSG Signal Generator", Sub);
        }

        private static List<uint> Sent(Harness h)
        {
            // TryGetValue leaves the list null when nothing was uploaded, and the empty fallback
            // then makes Sent return no samples instead of throwing.
            List<byte[]> Packets;
            h.Device<API.Generator>("SG62800001").Arrays.TryGetValue(5, out Packets);
            return (Packets ?? new List<byte[]>()).SelectMany(p => Enumerable.Range(0, p.Length / 4).Select(i => BitConverter.ToUInt32(p, 4 * i))).ToList();
        }

        /// <summary>A file whose pattern k is the one sample (k, 0).</summary>
        private static string Numbered_File(Harness h, int P, string Bits)
        {
            string File_Path = Path.Combine(h.Home, "numbered.txt");
            // Lines hold the P-digit binary code, then I = k and Q = 0, for all 2^P codes,
            // followed by the bit string: P = 3 gives 000,0,0 through 111,7,0, then the bits.
            File.WriteAllLines(File_Path, Enumerable.Range(0, 1 << P).Select(k => Convert.ToString(k, 2).PadLeft(P, '0') + "," + k + ",0").Concat(new[] { Bits }));
            return File_Path;
        }

        private static void Click_Demo(Harness h, int Function)
        {
            h.Show_Function(Function);
            // A function's first button loads its demo file.
            h.Buttons("btnSencond_Function_Button_F" + Function)[0].PerformClick();
        }

        /// <summary>
        /// Joins the header lines into one string.
        /// </summary>
        private static string Header(TChart Chart) { return string.Join("", Chart.Header.Text); }

        [Fact]
        public void F7_Demo_File_Is_Shifted_Uploaded_And_Drawn()
        {
            Harness.Run(Harness.Generator, h =>
            {
                frmMain.Dongle_Para Para = h.Get<List<frmMain.Dongle_Para>>("DongleArray")[0];
                // The amplitude shift is stored as the unchecked ulong bit pattern of -50; the
                // demo load below reads both shifts from this object.
                Para.IQ_Amplitude_Shift.Num = unchecked((ulong)-50);
                Para.IQ_Phase_Shift.Num = 900;
                Click_Demo(h, 7);
                // 33 bits of 8PSK: 11 symbols of 4 samples; Q turned 90 degrees onto I and halved.
                List<uint> IQ = Sent(h);
                Assert.Equal(44, IQ.Count);
                Assert.All(IQ, s => Assert.Equal(Math.Round(32768 + 0.5 * ((s >> 16) - 32768.0)), s & 0xFFFF));
                Assert.StartsWith("Uploading", h.Message);
                // With 3-bit patterns there are 8 patterns, shown four per group, giving 2 groups;
                // the last chart of group 0 is pattern 011.
                Assert.Equal(2, h.Control<ComboBox>("cboPatternGroup").Items.Count);
                Assert.Equal("011", Header(h.Get<TChart[]>("tchPattern")[3]));
                Assert.EndsWith("Digital_Demo.txt", h.Get<string>("IQPattern_Path"));
            });
        }

        [Fact]
        public void F8_Uploads_An_Msk_And_A_Gmsk_File()
        {
            Harness.Run(Harness.Generator, h =>
            {
                Click_Demo(h, 8);
                Assert.Equal(16 * 4, Sent(h).Count);
                // The demo path holding a GMSK file: 32 patterns, 8 groups.
                File.Copy(Numbered_File(h, 5, "0110"), Folder(h, "IQ Modulation\\Phase Modulation\\Phase_Demo.txt"), true);
                h.Buttons("btnSencond_Function_Button_F8")[0].PerformClick();
                // Four bits with one sample per pattern give 4 samples, and 32 patterns at four
                // per group fill 8 groups.
                Assert.Equal(4, Sent(h).Count);
                Assert.Equal(8, h.Control<ComboBox>("cboPatternGroup").Items.Count);
            });
        }

        [Fact]
        public void Pattern_Group_Shows_Next_Patterns_And_Stairs()
        {
            Harness.Run(Harness.Generator, h =>
            {
                Click_Demo(h, 8);
                TChart[] Rows = h.Get<TChart[]>("tchPattern");
                h.Control<ComboBox>("cboPatternGroup").SelectedIndex = 1;
                // Group 1 holds patterns 4 to 7.
                Assert.Equal(new[] { "100", "101", "110", "111" }, Rows.Select(Header));
                // Pattern 100: bit 1 into state 00, from 270 degrees up, so Q rises from its lowest.
                Assert.Equal(new float[] { 1, 2495, 9598, 20229 }, Rows[0].Series(1).Points.Select(p => p.Y));
                // Stairs hold each value until the next point, so n values become 2n - 1 points: 4
                // become 7.
                h.Control<CheckBox>("chkPatternDataStairs").Checked = true;
                Assert.Equal(new float[] { 1, 1, 2495, 2495, 9598, 9598, 20229 }, Rows[0].Series(1).Points.Select(p => p.Y));
            });
        }

        [Fact]
        public void Constellation_Mode_Redraws_Its_Data()
        {
            Harness.Run(Harness.Generator, h =>
            {
                Click_Demo(h, 7);
                ComboBox Mode = h.Control<ComboBox>("cboConstellationMode");
                TChart Chart = h.Control<TChart>("tchConstellation");
                Mode.SelectedIndex = 0;
                // Raw data mode plots all 44 samples; pattern mode plots one point per 8PSK
                // pattern.
                Assert.Equal("IQ Raw Data" + 44, Header(Chart) + Chart.Series(0).Points.Count);
                Mode.SelectedIndex = 1;
                Assert.Equal("Pattern" + 8, Header(Chart) + Chart.Series(0).Points.Count);
            });
        }

        [Fact]
        public void Setting_Folder_Loads_And_Saves_The_Pattern()
        {
            Harness.Run(Harness.Generator, h =>
            {
                string Pattern_File = Folder(h, "Setting\\Preset\\Preset1\\Preset1_pattern.txt");
                File.Copy(Folder(h, "IQ Modulation\\Digital Modulation\\Digital_Demo.txt"), Pattern_File);
                File.WriteAllText(Folder(h, "Setting\\Preset\\Preset1\\Preset1_system_para.txt"), "IQAmplitudeShift,-50");
                // System button 3 and then S3 button 2 load Preset1: its pattern file and its
                // system parameter amplitude shift of -50.
                h.Buttons("btnSystem")[3].PerformClick();
                h.Buttons("btnSencond_Function_Button_S3")[2].PerformClick();
                // Pattern 000 (0 degrees), then 001 (45 degrees), its Q 55938 halved toward zero.
                List<uint> IQ = Sent(h);
                // (55938 - 32768) / 2 + 32768 = 44353 for the second symbol's first sample.
                Assert.Equal(new uint[] { 44, 32768, 44353 }, new[] { (uint)IQ.Count, IQ[0] & 0xFFFF, IQ[4] & 0xFFFF });
                Assert.EndsWith("Preset1_pattern.txt", h.Get<string>("IQPattern_Path"));

                // Pulling the generator out saves its setting as the last used one.
                h.Plug("");
                string Last = Folder(h, "Setting\\Preset\\LastUsedSetting\\LastUsedSetting");
                // The pattern file is saved unchanged, and the amplitude shift line is kept among
                // the system parameters.
                Assert.Equal(File.ReadAllText(Pattern_File), File.ReadAllText(Last + "_pattern.txt"));
                Assert.Contains("IQAmplitudeShift,-50", File.ReadAllLines(Last + "_system_para.txt"));
            });
        }

        [Fact]
        public void Msk_And_Gmsk_Codes_Pick_The_Patterns()
        {
            Harness.Run(Harness.Generator, h =>
            {
                // Bits 1100 from state 00 give MSK codes 101, 110, 001, 000; GMSK puts the
                // previous, current and next bit before each state: 11101, 11010, 10001, 00100.
                foreach (var Case in new[] { new { P = 3, Codes = new uint[] { 5, 6, 1, 0 } }, new { P = 5, Codes = new uint[] { 29, 26, 17, 4 } } })
                {
                    // Arguments are the modulation kind, the file path, a flag, two slots the call
                    // fills and two zero shifts; Args[4] receives the samples.
                    object[] Args = { "Phase", Numbered_File(h, Case.P, "1100"), true, null, null, (sbyte)0, (short)0 };
                    Assert.True((bool)h.Call("Read_Digital_IQ_File", Args));
                    Assert.Equal(Case.Codes.Select(c => c << 16), (List<uint>)Args[4]);
                }
            });
        }

        [Fact]
        public void Binary_Pattern_Number_Is_Padded_To_P_Digits()
        {
            Harness.Run("", h =>
            {
                // The string is left-padded with zeros to the given length, and one already that
                // long is returned unchanged.
                Assert.Equal("00110", h.Call("Return_Binary_String_Length", "110", 5));
                Assert.Equal("110", h.Call("Return_Binary_String_Length", "110", 3));
            });
        }

        [Fact]
        public void Malformed_File_Is_Refused_And_Nothing_Is_Sent()
        {
            Harness.Run(Harness.Generator, h =>
            {
                File.WriteAllLines(Folder(h, "IQ Modulation\\Digital Modulation\\Digital_Demo.txt"), new[] { "0,1,2", "0,3,4", "0101" });
                // The second line is refused: the message names it and the file without its
                // extension, and nothing is uploaded.
                Click_Demo(h, 7);
                Assert.Equal("Demo File: line 2 of Digital_Demo is wrong!", h.Message);
                Assert.Empty(Sent(h));
                // Three data bits make no whole 2-bit symbol.
                object[] Args = { "Digital", Numbered_File(h, 2, "010"), false, null, null, (sbyte)0, (short)0 };
                Assert.False((bool)h.Call("Read_Digital_IQ_File", Args));
            });
        }
    }
}
