using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace TSG.Tests
{
    public class LowBandTests
    {
        /// <summary>The message cos in I (36 samples), Q at zero.</summary>
        static readonly List<uint> Message = Enumerable.Range(0, 36).Select(n => (uint)Math.Round(32768 + 32767 * Math.Cos(2 * Math.PI * n / 36)) << 16 | 32768).ToList();

        const string F9_Name = "btnSencond_Function_Button_F9";

        /// <summary>
        /// Low band files are written and read here, including the LowBand_*.txt files the form
        /// saves.
        /// </summary>
        static string Folder(Harness h) { return Path.Combine(h.Home, "Zenverix Tech", "TSG Signal Generator", "IQ Modulation", "Low Band Modulation"); }

        static API.Generator Gen(Harness h) { return h.Device<API.Generator>("SG62800001"); }

        /// <summary>
        /// Flattens every packet the generator holds under array 5 into 32-bit samples in packet
        /// order, read in the machine's byte order; bytes past the last whole group of 4 in a
        /// packet are dropped.
        /// </summary>
        static List<uint> Uploaded(Harness h) { return Gen(h).Arrays[5].SelectMany(p => Enumerable.Range(0, p.Length / 4).Select(i => BitConverter.ToUInt32(p, i * 4))).ToList(); }

        /// <summary>
        /// Parses each line as decimal "I,Q" and packs it as I &lt;&lt; 16 | Q, the inverse of the
        /// writer in Click_And_Choose; a line without a comma or with a non-number throws.
        /// </summary>
        static List<uint> Read(string File_Path) { return File.ReadAllLines(File_Path).Select(l => uint.Parse(l.Split(',')[0]) << 16 | uint.Parse(l.Split(',')[1])).ToList(); }

        /// <summary>
        /// Phase of a sample with the 32768 offset taken off both halves, Q over I, in (-π, π]:
        /// 0xFFFF8000 (I 65535, Q 32768) gives 0, and I 32768 with Q 65535 gives about π/2.
        /// </summary>
        static double Angle(uint s) { return Math.Atan2((int)(s & 0xFFFF) - 32768, (int)(s >> 16) - 32768); }

        /// <summary>Writes Data as a file of the low band folder, clicks F9 button Index and chooses that file in its dialog.</summary>
        static string Click_And_Choose(Harness h, int Index, List<uint> Data)
        {
            // The name never changes, so each call overwrites the previous raw file.
            string File_Path = Path.Combine(Folder(h), "Raw.txt");
            File.WriteAllLines(File_Path, Data.Select(s => (s >> 16) + "," + (s & 0xFFFF)));
            // The answer must be queued before the click, because the click is what opens the
            // dialog.
            h.Answer_Dialogs(File_Path);
            h.Buttons(F9_Name)[Index].PerformClick();
            return File_Path;
        }

        [Fact]
        public void Low_Band_Switch()
        {
            Harness.Run(Harness.Generator, h =>
            {
                h.Show_Function(9);
                Button Low_Band = h.Buttons(F9_Name)[0];
                Low_Band.PerformClick();
                // The button's Tag holds its switch state, so one click turns low band on.
                Assert.True(((frmMain.Switch)Low_Band.Tag).Status);
                // Low band on shows up as bit 3 (value 8) of the generator's first config byte.
                Assert.Equal(8, Gen(h).Config[0] & 8);
                // Turning low band on also resets related settings: the last F6 value becomes 36,
                // F4 amplitude becomes 0 dB, and only the second of the first three F5 buttons is
                // highlighted.
                Assert.Equal(36UL, ((frmMain.Value)h.Buttons("btnSencond_Function_Button_F6").Last().Tag).Num);
                Assert.Equal(0UL, ((frmMain.Value)h.Buttons("btnSencond_Function_Button_F4")[0].Tag).Num);
                Assert.Equal("Amplitude" + Environment.NewLine + "0 dB", h.Buttons("btnSencond_Function_Button_F4")[0].Text);
                Assert.Equal(new[] { false, true, false }, h.Buttons("btnSencond_Function_Button_F5").Take(3).Select(b => b.BackColor == System.Drawing.Color.LightGreen));
                // The amplitude ceiling is 200 while low band is on and returns to 440 after the
                // second click.
                Assert.Equal(200, h.Get<int>("Amp_Max_Value"));
                Low_Band.PerformClick();
                Assert.Equal(0, Gen(h).Config[0] & 8);
                Assert.Equal(440, h.Get<int>("Amp_Max_Value"));
            });
        }

        [Fact]
        public void Low_Band_File_Is_Remodulated_And_Uploaded()
        {
            Harness.Run(Harness.Generator, h =>
            {
                h.Show_Function(9);
                string Raw = Click_And_Choose(h, 2, Enumerable.Repeat(0xFFFF8000u, 40).ToList());
                List<uint> DDS = h.Get<List<uint>>("DDSData");
                // The upload repeats the one-period DDS table to the file's length: 40 samples
                // over a 36-entry table wrap, so samples 36 to 39 are entries 0 to 3.
                Assert.Equal(Enumerable.Range(0, 40).Select(n => DDS[n % 36]), Uploaded(h));
                // The form keeps the path with backslashes, so the written path is converted
                // before comparing.
                Assert.Equal(Raw.Replace('/', '\\'), h.Get<string>("IQRawData_Path"));
                Assert.Equal(new[] { "Raw" }, h.Control<TeeChart.TChart>("tchIQChart").Header.Text);
            });
        }

        [Fact]
        public void Raw_Low_Band_Data_Is_Kept_And_Uploaded()
        {
            Harness.Run(Harness.Generator, h =>
            {
                h.Show_Function(9);
                // Button 3 keeps the file's samples unchanged: the upload and the kept list both
                // equal Message.
                string Raw = Click_And_Choose(h, 3, Message);
                Assert.Equal(Message, Uploaded(h));
                Assert.Equal(Message, h.Get<List<uint>>("iqLowBandRawData"));
                // LowBandData must return the very same list object as the iqLowBandRawData field,
                // not a copy, so this check is by reference.
                Assert.Same(h.Get<List<uint>>("iqLowBandRawData"), typeof(frmMain).GetProperty("LowBandData", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(h.Form));
                Assert.Equal(Raw.Replace('/', '\\'), h.Get<string>("IQRawData_Path"));

                File.WriteAllLines(Path.Combine(Folder(h), "bad_raw.txt"), new[] { "1,2", "3,4", "5" });
                h.Answer_Dialogs(Path.Combine(Folder(h), "bad_raw.txt"));
                h.Buttons(F9_Name)[3].PerformClick();
                Assert.EndsWith(": line 3 of bad_raw is wrong!", h.Message);
            });
        }

        [Fact]
        public void Low_Band_Frequency_Remodulates_The_Raw_Data()
        {
            Harness.Run(Harness.Generator, h =>
            {
                h.Show_Function(9);
                // Loads 20 samples straight into the low band data, bypassing the file dialog.
                h.Call("Get_RawDataFile_to_LowBandData", Enumerable.Repeat(0xFFFF8000u, 20).ToList());
                Button[] F9 = h.Buttons(F9_Name);
                // With low band off the frequency is only kept.
                h.Enter(F9[1], "2", 2);
                Assert.False(Gen(h).Arrays.ContainsKey(5));

                F9[0].PerformClick();
                // Once low band is on, entering 2 MHz rebuilds the table: 36 MHz / 2 MHz gives 18
                // samples per period.
                h.Enter(F9[1], "2", 2);
                List<uint> DDS = h.Get<List<uint>>("DDSData");
                Assert.Equal(18, DDS.Count);
                // 20 samples over an 18-entry table wrap after entry 17.
                Assert.Equal(Enumerable.Range(0, 20).Select(n => DDS[n % 18]), Uploaded(h));
                // The upload is also saved to LowBand_Modulation.txt, which becomes the raw data
                // path, and the third function radio button becomes checked.
                Assert.Equal(Uploaded(h), Read(Path.Combine(Folder(h), "LowBand_Modulation.txt")));
                Assert.EndsWith("LowBand_Modulation.txt", h.Get<string>("IQRawData_Path"));
                Assert.True(h.Get<RadioButton[]>("rbtFunction")[2].Checked);

                // Above half the sample rate the entry is held to 18 MHz: two samples a period.
                h.Enter(F9[1], "30", 2);
                Assert.Equal(2, h.Get<List<uint>>("DDSData").Count);
            });
        }

        [Fact]
        public void Am_Fm_Pm_Upload_And_Turn_Low_Band_Off()
        {
            Harness.Run(Harness.Generator, h =>
            {
                h.Show_Function(9);
                h.Call("Get_RawDataFile_to_LowBandData", Message);
                Button[] F9 = h.Buttons(F9_Name), F90 = h.Buttons("btnSencond_Function_Button_F90");
                // F9 button 4 opens the modulation submenu in the first second-function panel.
                F9[4].PerformClick();
                Assert.True(h.Get<Panel[]>("pnlSecondFunction_Button")[0].Visible);
                foreach (string Kind in new[] { "AM", "FM", "PM" })
                {
                    // Low band is switched on before each kind because every modulation upload
                    // turns it off again, as the last check in the loop shows.
                    F9[0].PerformClick();
                    F90.First(b => b.Text == Kind).PerformClick();
                    // Each kind saves its samples to LowBand_<kind>.txt, which becomes the raw
                    // data path, and the upload must equal that file's contents.
                    string Saved = Path.Combine(Folder(h), "LowBand_" + Kind + ".txt");
                    Assert.Equal(Saved, h.Get<string>("IQRawData_Path").Replace('\\', '/'));
                    Assert.Equal(Read(Saved), Uploaded(h));
                    Assert.Equal(0, Gen(h).Config[0] & 8);
                }
                // Back returns to the F9 function panel.
                F90.First(b => b.Text == "Back").PerformClick();
                Assert.True(h.Get<Panel[]>("pnlFunction_Button")[9].Visible);
            });
        }

        [Fact]
        public void Am_Fm_Pm_Follow_Depth_And_Deviation()
        {
            // No device is plugged; the modulation methods are called directly.
            Harness.Run("", h =>
            {
                // At depth 0.5, a carrier of amplitude A swings between 1.5A and 0.5A about 32768,
                // so (max - min) / (max + min) gives 0.5, while Q stays at 32768.
                List<uint> AM = (List<uint>)h.Call("Make_AM", Message, 0.5);
                double Max = AM.Max(s => (s >> 16) - 32768.0), Min = AM.Min(s => (s >> 16) - 32768.0);
                Assert.Equal(0.5, (Max - Min) / (Max + Min), 3);
                Assert.All(AM, s => Assert.Equal(32768u, s & 0xFFFF));

                // FM turns the phase on by deviation * message each sample.
                List<uint> FM = (List<uint>)h.Call("Make_FM", Message, 0.1);
                for (int n = 1; n < 36; n++)
                {
                    // IEEERemainder wraps each phase step into [-π, π], so crossing ±π does not
                    // look like a jump of 2π.
                    double Step = Math.IEEERemainder(Angle(FM[n]) - Angle(FM[n - 1]), 2 * Math.PI);
                    // Steps are in cycles: at n = 9 the message is 0, so the phase does not move.
                    Assert.Equal(0.1 * Math.Cos(2 * Math.PI * n / 36), Step / (2 * Math.PI), 3);
                }

                List<uint> PM = (List<uint>)h.Call("Make_PM", Message, 0.25);
                // With 0.25, the phase is 2π · 0.25 · message, so the message at 1, 0 and -1
                // (samples 0, 9 and 18) gives π/2, 0 and -π/2.
                Assert.Equal(new[] { 1.571, 0, -1.571 }, new[] { 0, 9, 18 }.Select(n => Math.Round(Angle(PM[n]), 3)));
            });
        }

        [Fact]
        public void Dds_Array_Is_One_Period()
        {
            // Invoked by reflection as a private static method, so no form is needed.
            MethodInfo DDS = typeof(frmMain).GetMethod("GetLowBandDDSArray", BindingFlags.Static | BindingFlags.NonPublic);
            foreach (int Frequency in new[] { 1000000, 4500000 })
            {
                List<uint> Array = (List<uint>)DDS.Invoke(null, new object[] { (ulong)Frequency });
                // One period at 36 MHz: 1 MHz gives 36 entries and 4.5 MHz gives 8.
                Assert.Equal(36000000 / Frequency, Array.Count);
                Assert.Equal(0xFFFF8000u, Array[0]);
                for (int n = 0; n < Array.Count; n++)
                {
                    // Entry n has phase 2πn/Count wrapped to (-π, π]; with 8 entries, entry 5 is
                    // 5π/4 and is expected as -3π/4.
                    Assert.Equal(Math.IEEERemainder(2 * Math.PI * n / Array.Count, 2 * Math.PI), Angle(Array[n]), 3);
                }
            }
        }
    }
}
