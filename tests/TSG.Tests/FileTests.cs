/*
 * Tests that drive the main form through a Harness for file-based features: hopping lists, IQ
 * data, calibration, settings folders, mode files, presets and offline sequences. Each test runs
 * inside Harness.Run with a device list, clicks form buttons, and answers file dialogs in advance
 * with prepared paths. It then checks the packets the simulated generator recorded per command
 * byte in Arrays, its Config bytes, and what the form shows. Gen and Folder locate the device and
 * data folders. Uploaded turns recorded packets back into numbers, and Progress must be attached
 * before a click so it captures every upload message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using API;
using Xunit;

namespace TSG.Tests
{
    public class FileTests
    {
        /// <summary>
        /// Serial under which every test looks up the generator device in the harness.
        /// </summary>
        private const string Serial = "SG62800001";

        /// <summary>
        /// Builds the path of one data folder under the harness home, such as Hopping, IQ
        /// Modulation, Calibration, Setting or Offline.
        /// </summary>
        private static string Folder(Harness h, string Name) { return Path.Combine(h.Home, "Zenverix Tech", "TSG Signal Generator", Name); }

        /// <summary>
        /// The device is looked up again on every call, so after Arrays.Clear or a Config change
        /// the same live object is read.
        /// </summary>
        private static Generator Gen(Harness h) { return h.Device<Generator>(Serial); }

        /// <summary>The numbers of Size bytes each that the generator took for an upload.</summary>
        private static List<ulong> Uploaded(Harness h, byte Command, int Size, int Skip)
        {
            // Skips the first Skip packets of command Command, then cuts each remaining packet
            // into Size-byte pieces read with BitConverter; any tail shorter than Size is dropped
            // by the integer division. Any Size other than 8 reads UInt32. Example: a 16-byte
            // packet with Size 8 yields two ulongs.
            return Gen(h).Arrays[Command].Skip(Skip).SelectMany(p => Enumerable.Range(0, p.Length / Size).Select(i => Size == 8 ? BitConverter.ToUInt64(p, i * 8) : BitConverter.ToUInt32(p, i * 4))).ToList();
        }

        /// <summary>The upload progress shown from now on, in percent.</summary>
        private static List<string> Progress(Harness h)
        {
            // The list is returned at once and fills later, as the label's TextChanged events fire
            // during the next clicks.
            List<string> Shown = new List<string>();
            // From a message such as "Uploading 17 %", the second word "17" is kept; other
            // messages are ignored.
            h.Control<Label>("lblMessage").TextChanged += (s, e) => { if (h.Message.StartsWith("Uploading ")) Shown.Add(h.Message.Split(' ')[1]); };
            return Shown;
        }

        [Fact]
        public void Hopping_File_Is_Uploaded_And_Shown_And_A_Wrong_One_Is_Refused()
        {
            Harness.Run(Harness.Generator, h =>
            {
                // Function 2 is the hopping panel; its first button loads the demo list.
                h.Show_Function(2);
                h.Buttons("btnSencond_Function_Button_F2")[0].PerformClick();
                // Expects ten frequencies from 1000000000 upward in steps of 100000000. Skip 1
                // because the first packet of command 4 carries the count, checked on the next
                // line.
                Assert.Equal(Enumerable.Range(0, 10).Select(i => 1000000000UL + (ulong)i * 100000000), Uploaded(h, 4, 8, 1));
                Assert.Equal(10, Gen(h).Arrays[4][0][0]);
                Assert.Equal(10, h.Control<ListBox>("lstHopping").Items.Count);
                Assert.True(h.Get<RadioButton[]>("rbtFunction")[1].Checked);
                Assert.EndsWith("Hopping_Demo.txt", h.Get<string>("HoppingFile_Path"));

                // The second button opens the file named in the dialog answer; three valid lines
                // replace the ten.
                string Chosen = Path.Combine(Folder(h, "Hopping"), "Three.txt");
                File.WriteAllLines(Chosen, new[] { "30000000", "40000000", "50000000" });
                h.Answer_Dialogs(Chosen);
                h.Buttons("btnSencond_Function_Button_F2")[1].PerformClick();
                Assert.Equal(3, h.Control<ListBox>("lstHopping").Items.Count);

                File.WriteAllLines(Chosen, new[] { "30000000", "7000000000" });
                h.Answer_Dialogs(Chosen);
                h.Buttons("btnSencond_Function_Button_F2")[1].PerformClick();
                Assert.Equal("Open File: line 2 of Three is wrong!", h.Message);
                // Command 4's packets still begin with the count 3 from the previous upload, so
                // the refused file sent nothing.
                Assert.Equal(3, Gen(h).Arrays[4][0][0]);
            });
        }

        [Fact]
        public void Analog_IQ_File_Is_Uploaded_And_Drawn_And_A_Wrong_One_Is_Refused()
        {
            Harness.Run(Harness.Generator, h =>
            {
                // Progress is attached before the demo upload so all its percentages are captured.
                h.Show_Function(6);
                List<string> Shown = Progress(h);
                h.Buttons("btnSencond_Function_Button_F6")[0].PerformClick();
                // IQ values go as 32-bit words, so Size is 4 and no count packet is skipped.
                List<ulong> Sent = Uploaded(h, 5, 4, 0);
                Assert.Equal(64, Sent.Count);
                // The expected first word is 62768 in its upper 16 bits and 32768 in its lower 16.
                Assert.Equal((32768UL + 30000) << 16 | 32768, Sent[0]);
                Assert.Equal(64, h.Control<TeeChart.TChart>("tchIQChart").Series(0).Points.Count);
                Assert.Equal(0, h.Control<ComboBox>("cboConstellationMode").SelectedIndex);
                Assert.Equal(64, h.Control<TeeChart.TChart>("tchConstellation").Series(0).Points.Count);
                Assert.EndsWith("Analog_Demo.txt", h.Get<string>("IQRawData_Path"));

                string Chosen = Path.Combine(Folder(h, "IQ Modulation"), "Bad.txt");
                File.WriteAllLines(Chosen, new[] { "1,2", "3,70000" });
                h.Answer_Dialogs(Chosen);
                h.Buttons("btnSencond_Function_Button_F6")[1].PerformClick();
                Assert.Equal("Open File: line 2 of Bad is wrong!", h.Message);
                // Still 64 words: the demo upload is kept and the bad file added none.
                Assert.Equal(64, Uploaded(h, 5, 4, 0).Count);

                // Progress ends at 100 % with six packets and with one.
                File.WriteAllLines(Chosen, new[] { "1,2" });
                h.Answer_Dialogs(Chosen);
                h.Buttons("btnSencond_Function_Button_F6")[1].PerformClick();
                // The demo's six packets give round(n/6·100) for n = 1 to 6, that is 17, 33, 50,
                // 67, 83 and 100. The one-line file adds a single 100, and the refused file added
                // nothing.
                Assert.Equal(new[] { "17", "33", "50", "67", "83", "100", "100" }, Shown);
            });
        }

        [Fact]
        public void Calibration_File_Goes_As_11_Packets_And_An_Unreadable_One_Sends_Nothing()
        {
            Harness.Run(Harness.Generator, h =>
            {
                // The calibration file sits in a subfolder named by the serial.
                string Cal_File = Path.Combine(Folder(h, "Calibration"), Serial, "cal.dat");
                // A 10-byte file is not accepted, and no command-6 packet is recorded at all.
                File.WriteAllBytes(Cal_File, new byte[10]);
                h.Buttons("btnSystem")[1].PerformClick();
                h.Answer_Dialogs(Cal_File);
                h.Buttons("btnSencond_Function_Button_S1")[2].PerformClick();
                Assert.False(Gen(h).Arrays.ContainsKey(6));

                // 528 bytes counting 0 to 255 and wrapping; 528 = 11 × 48.
                byte[] Content = Enumerable.Range(0, 528).Select(i => (byte)i).ToArray();
                File.WriteAllBytes(Cal_File, Content);
                h.Answer_Dialogs(Cal_File);
                h.Buttons("btnSencond_Function_Button_S1")[2].PerformClick();
                Assert.Equal(11, Gen(h).Arrays[6].Count);
                // The packets joined in order give back the file byte for byte.
                Assert.Equal(Content, Gen(h).Arrays[6].SelectMany(p => p));
            });
        }

        [Fact]
        public void Settings_Are_Saved_To_A_Folder_And_Loaded_Back()
        {
            Harness.Run(Harness.Generator, h =>
            {
                h.Show_Function(2);
                h.Buttons("btnSencond_Function_Button_F2")[0].PerformClick();
                h.Show_Function(6);
                h.Buttons("btnSencond_Function_Button_F6")[0].PerformClick();
                h.Buttons("btnSystem")[2].PerformClick();
                // Both dialogs the save raises get empty answers, and the result lands in
                // Setting/Demo with each file prefixed by the folder name.
                h.Answer_Dialogs("", "");
                h.Buttons("btnSencond_Function_Button_S2")[0].PerformClick();
                string Demo = Path.Combine(Folder(h, "Setting"), "Demo");
                Assert.Equal(new[] { "Demo_hopping.txt", "Demo_mode.txt", "Demo_rawdata.txt" }, Directory.GetFiles(Demo).Select(Path.GetFileName).OrderBy(n => n));

                // The record and config byte 2 are cleared so the load has to send everything
                // again.
                Gen(h).Arrays.Clear();
                Gen(h).Config[2] = 0;
                // Load_Setting_File is called directly with the folder path.
                h.Call("Load_Setting_File", Demo);
                Assert.Equal(1000000000UL, Gen(h).Frequency);
                Assert.Equal(10, Uploaded(h, 4, 8, 1).Count);
                Assert.Equal(64, Uploaded(h, 5, 4, 0).Count);

                // A loaded AM FM PM shows on its panel, so saving right after writes the same folder.
                string Mode_File = Path.Combine(Demo, "Demo_mode.txt");
                // AMDepth becomes 0.3 and PMDeviation 0.125; every other line is kept.
                string[] Loaded = File.ReadAllLines(Mode_File).Select(l => l.StartsWith("AMDepth") ? "AMDepth,0.3" : l.StartsWith("PMDeviation") ? "PMDeviation,0.125" : l).ToArray();
                File.WriteAllLines(Mode_File, Loaded);
                h.Answer_Dialogs("");
                h.Buttons("btnSencond_Function_Button_S2")[1].PerformClick();
                // A depth of 0.3 is shown on the F90 button as 30 %.
                Assert.Equal("AM Depth" + Environment.NewLine + "30 %", h.Buttons("btnSencond_Function_Button_F90")[0].Text);
                h.Answer_Dialogs("", "");
                h.Buttons("btnSencond_Function_Button_S2")[0].PerformClick();
                // Saving right after the load writes exactly the edited lines, so both edited
                // values survived.
                Assert.Equal(Loaded, File.ReadAllLines(Mode_File));
            });
        }

        [Fact]
        public void A_Mode_File_With_A_Bad_Line_Is_Rewritten_From_The_Preset()
        {
            Harness.Run(Harness.Generator, h =>
            {
                string Mode_File = Path.Combine(h.Home, "mode.txt");
                string[] Good = File.ReadAllLines(Path.Combine(Folder(h, "Setting"), "Preset", "Preset1", "Preset1_mode.txt"));
                // Each bad line replaces the preset line with the same key before the mode file is
                // read.
                foreach (string Bad in new[] { "StartFreq,7000000000", "Points,0", "PulsedPeriod,10" })
                {
                    File.WriteAllLines(Mode_File, Good.Select(l => l.Split(',')[0] == Bad.Split(',')[0] ? Bad : l));
                    // An args array keeps the List<byte> reachable after the reflective call.
                    object[] Args = { Mode_File, new List<byte>() };
                    // A bad line still returns true; the file is rewritten so it holds the
                    // preset's StartFreq and IQStepCount lines.
                    Assert.True((bool)h.Call("Read_Mode_File", Args));
                    Assert.Contains("StartFreq,1000000000", File.ReadAllLines(Mode_File));
                    Assert.Contains("IQStepCount,100", File.ReadAllLines(Mode_File));
                }
                // An empty path returns false.
                Assert.False((bool)h.Call("Read_Mode_File", "", new List<byte>()));
            });
        }

        [Fact]
        public void Presets_Load_And_The_Last_Setting_Switch_Is_Kept_For_The_Next_Start()
        {
            Harness.Run(Harness.Generator, h =>
            {
                h.Buttons("btnSystem")[3].PerformClick();
                Button[] S3 = h.Buttons("btnSencond_Function_Button_S3");
                // A preset button loads the preset with frequency 2400000000.
                S3[2].PerformClick();
                Assert.Equal(2400000000UL, Gen(h).Frequency);
                S3[6].PerformClick();
                // The toggle is written as the first line of Setting_Config.txt.
                Assert.Equal("LastSetting,True", File.ReadAllLines(Path.Combine(Folder(h, "Setting"), "Setting_Config.txt"))[0]);
                // A second form is created and never shown. Default_Path is pointed at the harness
                // home through reflection before its config is read, so it reads the file just
                // written.
                frmMain Next = new frmMain();
                typeof(frmMain).GetField("Default_Path", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(Next, h.Home);
                typeof(frmMain).GetMethod("Read_Setting_Config_File", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(Next, null);
                Assert.True((bool)typeof(frmMain).GetField("LastSetting", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Next));
                // Disposed here because the form was never run.
                Next.Dispose();
            });
        }

        [Fact]
        public void Offline_Step_Is_Saved_And_A_Sequence_Is_Merged_And_Uploaded()
        {
            Harness.Run(Harness.Generator, h =>
            {
                h.Buttons("btnSencond_Function_Button_F0")[2].PerformClick();
                h.Show_Function(5);
                h.Buttons("btnSencond_Function_Button_F5")[1].PerformClick();
                h.Show_Function(2);
                h.Buttons("btnSencond_Function_Button_F2")[0].PerformClick();
                h.Show_Function(6);
                h.Buttons("btnSencond_Function_Button_F6")[0].PerformClick();
                h.Buttons("btnSystem")[4].PerformClick();
                // Step A is saved into Offline/A from the current mode, hopping and IQ state.
                string Step = Path.Combine(Folder(h, "Offline"), "A");
                h.Answer_Dialogs(Step);
                h.Buttons("btnSencond_Function_Button_S4")[2].PerformClick();
                string[] Mode = File.ReadAllText(Path.Combine(Step, "A_mode.txt")).Trim().Split(',');
                // The mode is one comma-separated line of 41 fields; the hopping and raw-data
                // files hold one line per value.
                Assert.Equal(41, Mode.Length);
                Assert.Equal(10, File.ReadAllLines(Path.Combine(Step, "A_hopping.txt")).Length);
                Assert.Equal(64, File.ReadAllLines(Path.Combine(Step, "A_rawdata.txt")).Length);

                // B has other IQ data, C the same as A: A and C share their start address. The steps
                // go in name order, told apart by byte 39 of their mode.
                string Sequence = Path.GetDirectoryName(Step);
                foreach (string Name in new[] { "C", "B" })
                {
                    Directory.CreateDirectory(Path.Combine(Sequence, Name));
                    // Fields 0 to 38 and 40 are copied from A, and field 39 becomes the character
                    // code: 67 for C, 66 for B.
                    File.WriteAllText(Path.Combine(Sequence, Name, Name + "_mode.txt"), string.Join(",", Mode.Take(39)) + "," + (int)Name[0] + "," + Mode[40]);
                }
                File.WriteAllLines(Path.Combine(Sequence, "B", "B_rawdata.txt"), new[] { "1,2", "3,4" });
                File.Copy(Path.Combine(Step, "A_rawdata.txt"), Path.Combine(Sequence, "C", "C_rawdata.txt"));
                Gen(h).Arrays.Clear();
                h.Answer_Dialogs("");
                h.Buttons("btnSencond_Function_Button_S4")[1].PerformClick();
                // 64 + 2: B's two words follow A's 64, and C adds none because it reuses A's data.
                Assert.Equal(64 + 2, Uploaded(h, 5, 4, 0).Count);
                // In command 7, the first packet's byte 0 is the step count. Each later packet
                // carries mode byte 39, a start at offset 41 and a length at offset 45, both
                // UInt32.
                List<byte[]> Offline = Gen(h).Arrays[7];
                Assert.Equal(3, Offline[0][0]);
                // Steps go in name order A, B, C. A and C both start at 0 with length 64, and B
                // starts at 64 with length 2.
                Assert.Equal(new[] { Mode[39] + " 0+64", "66 64+2", "67 0+64" }, Offline.Skip(1).Select(p => p[39] + " " + BitConverter.ToUInt32(p, 41) + "+" + BitConverter.ToUInt32(p, 45)));
                Assert.Equal("Uploading 100 %", h.Message);

                // With only three fields B's mode is refused, and no command-7 packet goes out for
                // the whole sequence.
                File.WriteAllText(Path.Combine(Sequence, "B", "B_mode.txt"), "1,2,3");
                Gen(h).Arrays.Clear();
                h.Answer_Dialogs("");
                h.Buttons("btnSencond_Function_Button_S4")[1].PerformClick();
                Assert.Equal("Mode file B is wrong!", h.Message);
                Assert.False(Gen(h).Arrays.ContainsKey(7));
            });
        }

        [Fact]
        public void Changing_To_Another_Generator_Clears_Hopping_IQ_And_Charts()
        {
            // A second generator is listed so the combo has an index 1 to switch to.
            Harness.Run(Harness.Generator + "TSG SG62800002\n", h =>
            {
                h.Show_Function(2);
                h.Buttons("btnSencond_Function_Button_F2")[0].PerformClick();
                h.Show_Function(6);
                h.Buttons("btnSencond_Function_Button_F6")[0].PerformClick();
                // Switching the selection empties the hopping list, the IQ data, the IQ chart and
                // the stored raw-data path.
                h.Control<ComboBox>("cboTSG_SN").SelectedIndex = 1;
                Assert.Empty(h.Control<ListBox>("lstHopping").Items);
                Assert.Empty(h.Get<List<uint>>("IQ"));
                Assert.Empty(h.Control<TeeChart.TChart>("tchIQChart").Series(0).Points);
                Assert.Equal("", h.Get<string>("IQRawData_Path"));
            });
        }
    }
}
