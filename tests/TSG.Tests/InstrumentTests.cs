/*
 * Tests for device handling and command framing in the main form, driven through the Harness. Plug
 * rewrites the listed devices and lets the form enumerate again. The tests check that generators,
 * an analyzer and an attenuator are listed, selected and cleared, and that settings are loaded and
 * saved on plug and pull. Click_Sends compares the generator's Config before and after a click
 * against Return_Configuration_Bytes, so each option button is shown to change only its own mode
 * bits and byte range. Make_Command, Read_Mode_File and Processing_Array_Command are called by
 * reflection to check frame layout, byte packing and a refused upload.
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
    public class InstrumentTests
    {
        private const string Serial = "SG62800001";

        /// <summary>
        /// Same data root as in the file tests.
        /// </summary>
        private static string Data_Folder(Harness h, string Folder)
        {
            return Path.Combine(h.Home, "Zenverix Tech", "TSG Signal Generator", Folder);
        }

        [Fact]
        public void Plugging_Generators_Lists_Selects_And_Loads_Their_Settings()
        {
            // Starts with no devices so that plugging triggers the whole connect path.
            Harness.Run("", h =>
            {
                h.Plug(Harness.Generator);
                ComboBox Combo = h.Control<ComboBox>("cboTSG_SN");
                Assert.Equal(0, Combo.SelectedIndex);
                Assert.True(h.Control<Panel>("pnlFunction").Enabled);
                // Connecting creates system_para.txt in the serial's calibration folder.
                Assert.True(File.Exists(Path.Combine(Data_Folder(h, "Calibration"), Serial, "system_para.txt")));
                Assert.Equal("VSG6G1", h.Get<Label[]>("lblDevice")[0].Text);
                Assert.Equal("Connected", h.Get<Label[]>("lblLink_Status")[0].Text);
                Assert.Equal("VSG6G1 Vector Signal Generator", h.Control<Label>("lblMain_Title").Text);
                Assert.NotNull(h.Control<PictureBox>("picBlockDiagram").Image);
                Assert.Equal(6000000000UL, h.Get<ulong>("Frequency_Max_Value"));
                // The default setting went out as one configuration and came back into the panels.
                Generator Device = h.Device<Generator>(Serial);
                // The default setting reached the device as frequency 1000000000 and is shown as
                // 1000 MHz.
                Assert.Equal(1000000000UL, Device.Frequency);
                Assert.Equal(100, Device.Amplitude);
                Assert.Equal("Frequency" + Environment.NewLine + "1000 MHz", h.Buttons("btnSencond_Function_Button_F1")[0].Text);

                h.Plug(Harness.Generator + "TSG SG42800002\n");
                Assert.Equal(2, Combo.Items.Count);
                Combo.SelectedIndex = 1;
                // Pump lets the form handle the selection change before the labels are read.
                h.Pump();
                Assert.Equal("TSG4G1", h.Get<Label[]>("lblDevice")[0].Text);
                Assert.Equal(4400000000UL, h.Get<ulong>("Frequency_Max_Value"));
                // The newly selected generator also receives the default frequency.
                Assert.Equal(1000000000UL, h.Device<Generator>("SG42800002").Frequency);
            });
            // A serial longer than the ten characters listed: the selected unit stays, with its settings.
            Harness.Run("TSG SG628000011\n", h =>
            {
                h.Show_Function(1);
                h.Enter(h.Buttons("btnSencond_Function_Button_F1")[0], "3100", 2);
                h.Plug("TSG SG42800002\nTSG SG628000011\n");
                Assert.Equal("SG62800001", h.Control<ComboBox>("cboTSG_SN").Text);
                Assert.Equal("Frequency" + Environment.NewLine + "3100 MHz", h.Buttons("btnSencond_Function_Button_F1")[0].Text);
            });
        }

        [Fact]
        public void Pulling_The_Generator_Resets_The_Panels_And_Saves_The_Last_Setting()
        {
            string Second = "TSG SG62800002\n";
            // Pulled alone, or with a second generator left listed.
            foreach (string Left in new[] { "", Second })
            {
                Harness.Run(Harness.Generator + Left, h =>
                {
                    h.Buttons("btnSencond_Function_Button_F0")[1].PerformClick();
                    h.Show_Function(1);
                    Button[] F1 = h.Buttons("btnSencond_Function_Button_F1");
                    h.Enter(F1[0], "3100", 2);
                    h.Enter(F1[2], "5", 2);
                    h.Enter(F1[3], "21", 0);
                    h.Plug(Left);
                    // Only when nothing is left does the panel disable and the device label become
                    // "-".
                    Assert.Equal(Left == "" ? 0 : 1, h.Control<ComboBox>("cboTSG_SN").Items.Count);
                    Assert.Equal(Left == "", !h.Control<Panel>("pnlFunction").Enabled && h.Get<Label[]>("lblDevice")[0].Text == "-");
                    string Mode_File = Path.Combine(Data_Folder(h, "Setting"), "Preset", "LastUsedSetting", "LastUsedSetting_mode.txt");
                    Assert.Equal(new[] { "StartFreq,3100000000", "StepFreq,5000000", "Points,21" }, File.ReadAllLines(Mode_File).Skip(5).Take(3));
                });
            }
        }

        [Fact]
        public void Analyzer_Shows_Its_Model_Until_Pulled()
        {
            Harness.Run(Harness.Analyzer, h =>
            {
                Assert.Equal("TSA4G1", h.Get<Label[]>("lblDevice")[2].Text);
                Assert.Equal("Connected", h.Get<Label[]>("lblLink_Status")[2].Text);
                h.Plug("");
                // Pulling the analyzer resets its label at index 2.
                Assert.Equal("-", h.Get<Label[]>("lblDevice")[2].Text);
            });
        }

        [Fact]
        public void Attenuator_Shows_The_Total_Of_Its_Stages_Until_Pulled()
        {
            Harness.Run(Harness.Generator, h =>
            {
                Button[] F4 = h.Buttons("btnSencond_Function_Button_F4");
                Assert.False(F4[2].Enabled || F4[3].Enabled);
                // The device file is written first so the attenuator exists in the harness before
                // its Stages are set.
                File.WriteAllText(h.Devices, Harness.Generator + Harness.Attenuator);
                h.Device<Attenuator>("ATT1000001").Stages = new byte[] { 10, 5, 3 };
                h.Plug(Harness.Generator + Harness.Attenuator);
                // With these stages the value button shows 26 dB and ATT_Max_Value becomes 187.
                Assert.Equal("ATT Value" + Environment.NewLine + "26 dB", F4[3].Text);
                Assert.Equal(187, h.Get<int>("ATT_Max_Value"));
                Assert.True(F4[2].Enabled);
                Assert.False(F4[3].Enabled);
                h.Plug(Harness.Generator);
                // Pulling the attenuator disables both of its buttons again.
                Assert.False(F4[2].Enabled || F4[3].Enabled);
            });
        }

        /// <summary>Clicks a button and checks that the generator took the form's bytes of that option and kept the others.</summary>
        private static void Click_Sends(Harness h, Button Sender, ushort Mode_Mask, int Start, int Length)
        {
            // Cloned because After reads the device's live array.
            byte[] Before = (byte[])h.Device<Generator>(Serial).Config.Clone();
            Sender.PerformClick();
            h.Pump();
            byte[] After = h.Device<Generator>(Serial).Config;
            byte[] Form = ((List<byte>)h.Call("Return_Configuration_Bytes")).ToArray();
            Assert.Equal("Setting succeeded", h.Message);
            // The mode word is bytes 0 and 1, low byte first.
            int Mode(byte[] b) => b[0] | b[1] << 8;
            // Masked bits must equal the form's and unmasked bits stay as before.
            Assert.Equal(Mode(Form) & Mode_Mask, Mode(After) & Mode_Mask);
            Assert.Equal(Mode(Before) & ~Mode_Mask, Mode(After) & ~Mode_Mask);
            // Bytes from 2 on equal the form's inside [Start, Start+Length) and stay as before
            // elsewhere. Length 0 checks mode bits only.
            for (int i = 2; i < After.Length; i++)
            {
                Assert.Equal(i >= Start && i < Start + Length ? Form[i] : Before[i], After[i]);
            }
        }

        [Fact]
        public void Option_Buttons_Send_Only_Their_Option()
        {
            Harness.Run(Harness.Generator, h =>
            {
                h.Show_Function(1);
                Button[] F1 = h.Buttons("btnSencond_Function_Button_F1");
                ((frmMain.Value)F1[0].Tag).Num = 2000000000;
                h.Show_Function(0);
                Click_Sends(h, h.Buttons("btnSencond_Function_Button_F0")[1], 0x0007, 0, 0);
                // The 0x0007 mode click does not carry the new frequency.
                Assert.Equal(1000000000UL, h.Device<Generator>(Serial).Frequency);
                h.Show_Function(1);
                // Bytes 2 to 15 go out, so the frequency 2000000000 now reaches the device.
                Click_Sends(h, F1[4], 0, 2, 14);
                Assert.Equal(2000000000UL, h.Device<Generator>(Serial).Frequency);
                h.Show_Function(3);
                ((frmMain.Value)h.Buttons("btnSencond_Function_Button_F3")[0].Tag).Num = 3000000;
                // The F3 button sends bytes 16 to 28 only.
                Click_Sends(h, h.Buttons("btnSencond_Function_Button_F3")[5], 0, 16, 13);
                h.Show_Function(5);
                Click_Sends(h, h.Buttons("btnSencond_Function_Button_F5")[2], 0x0030, 0, 0);
                h.Show_Function(10);
                Click_Sends(h, h.Buttons("btnSencond_Function_Button_F10")[1], 0x3000, 0, 0);
                h.Show_Function(9);
                Click_Sends(h, h.Buttons("btnSencond_Function_Button_F9")[0], 0x0008, 0, 0);
                h.Show_Function(11);
                Click_Sends(h, h.Buttons("btnSencond_Function_Button_F11")[0], 0x0040, 0, 0);
                // F11's button toggles and now ends in ON.
                Assert.EndsWith("ON", h.Buttons("btnSencond_Function_Button_F11")[0].Text);
                h.Buttons("btnSystem")[4].PerformClick();
                Click_Sends(h, h.Buttons("btnSencond_Function_Button_S4")[0], 0x4000, 0, 0);
                // The last system button changes only mode bit 0x8000 and turns RF on.
                Click_Sends(h, h.Buttons("btnSystem").Last(), 0x8000, 0, 0);
                Assert.True(h.Device<Generator>(Serial).RF_On);
            });
        }

        [Fact]
        public void A_Command_Without_Its_Generator_Fails_And_Says_So()
        {
            Harness.Run(Harness.Generator, h =>
            {
                // Index -1 names no generator, so the call returns false.
                Assert.False((bool)h.Call("Processing_Config_Command", -1, new byte[65], false));
                // Pulled out, and not yet enumerated again.
                File.WriteAllText(h.Devices, "");
                h.Show_Function(0);
                h.Buttons("btnSencond_Function_Button_F0")[1].PerformClick();
                Assert.Equal("Setting failed", h.Message);
            });
        }

        [Fact]
        public void Frame_Holds_Header_SubID_Data_And_Trailer()
        {
            Harness.Run("", h =>
            {
                // An args array lets the frame filled by Make_Command be read back.
                object[] Args = { new byte[65], (byte)5, (ushort)0x8102, new List<byte> { 7, 8, 9 } };
                h.Call("Make_Command", Args);
                byte[] Frame = (byte[])Args[0];
                // Byte 2 is the ID 5 and bytes 3 to 4 are 0x8102 low byte first. Byte 5 is the
                // data count 3, then the data, four 0xAA bytes, and 16, 3, 0.
                Assert.Equal(new byte[] { 0, 16, 5, 0x02, 0x81, 3, 7, 8, 9, 0xAA, 0xAA, 0xAA, 0xAA, 16, 3, 0 }, Frame.Take(16));
            });
        }

        [Fact]
        public void Configuration_Bytes_Are_Packed_As_Read_Mode_File_Packs_Them()
        {
            Harness.Run(Harness.Generator, h =>
            {
                // Preset 3 is a pulse with a delay below the rapid-pulse threshold.
                h.Buttons("btnSystem")[3].PerformClick();
                h.Buttons("btnSencond_Function_Button_S3")[4].PerformClick();
                string Mode_File = Path.Combine(h.Home, "mode.txt");
                // The form's mode is saved, then read back into the byte list.
                h.Call("Save_Mode_To_File", Mode_File);
                object[] Args = { Mode_File, new List<byte>() };
                h.Call("Read_Mode_File", Args);
                Assert.Equal((List<byte>)Args[1], (List<byte>)h.Call("Return_Configuration_Bytes"));
                // After this preset the generator's byte 28 is 2.
                Assert.Equal(2, h.Device<Generator>(Serial).Config[28]);
            });
        }

        [Fact]
        public void An_Answer_That_Refuses_The_Packet_Fails_The_Upload()
        {
            Harness.Run(Harness.Generator, h =>
            {
                byte[] Frame = new byte[65];
                // Frame for Set_IQ_To_Dongle with SubID 0x8005 and no data list.
                object[] Args = { Frame, (byte)frmMain.ID.Set_IQ_To_Dongle, (ushort)0x8005 };
                h.Call("Make_Command", Args);
                // Processing_Array_Command reports false for this frame.
                Assert.False((bool)h.Call("Processing_Array_Command", 0, Args[0]));
            });
        }
    }
}
