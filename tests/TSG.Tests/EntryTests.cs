/*
 * Checks value entry through the keypad and unit keys, and what those values change: the form's
 * records, the button texts and labels, and the values that reach the fake generator and
 * attenuator. The asserts show time values held in ns and frequencies in Hz. Some tests call
 * private conversion methods by name to check clamping at both ends. The last test round-trips
 * every attenuator total through its stage values.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using API;
using Xunit;

namespace TSG.Tests
{
    public class EntryTests
    {
        private const string Serial = "SG62800001";
        private static readonly string NL = Environment.NewLine;

        /// <summary>
        /// Every value button keeps its number in a frmMain.Value held in its Tag.
        /// </summary>
        private static frmMain.Value Tag(Button Item) { return (frmMain.Value)Item.Tag; }

        [Fact]
        public void Keypad_And_Unit_Keys_Convert_Clamp_And_Commit()
        {
            Harness.Run(Harness.Generator, h =>
            {
                h.Show_Function(3);
                Button[] F3 = h.Buttons("btnSencond_Function_Button_F3");
                TextBox Input = h.Control<TextBox>("txtInput");
                F3[1].PerformClick();
                Assert.True(Input.Visible);
                // Opening the width shows its current value in microseconds.
                Assert.Equal("500", Input.Text);
                Assert.Equal("us", h.Control<Label>("lblUnit").Text);
                h.Enter(F3[1], "2", 2);
                // Per the asserts, 2 ms is stored as 2000000, so the width is held in ns.
                Assert.Equal(2000000UL, Tag(F3[1]).Num);
                Assert.Equal("Width" + NL + "2 ms", F3[1].Text);
                h.Enter(F3[1], "9", 3);
                // A width of 9 s is clamped to 5 s, which shows as 5 and is stored as 5000000000.
                Assert.Equal("5", Input.Text);
                Assert.Equal(5000000000UL, Tag(F3[1]).Num);
                h.Enter(F3[1], "", 0);
                // Empty input gives the lower clamp of 20 ns.
                Assert.Equal(20UL, Tag(F3[1]).Num);
                // Another value button first commits the open one: 1000 us typed on to 10007 us.
                F3[0].PerformClick();
                h.Buttons("btnKey").First(k => k.Text == "7").PerformClick();
                F3[1].PerformClick();
                Assert.Equal(10007000UL, Tag(F3[0]).Num);
            });
        }

        [Fact]
        public void Single_Frequency_Is_Sent_And_Raises_A_Low_Amplitude_From_4_GHz()
        {
            Harness.Run(Harness.Generator, h =>
            {
                h.Show_Function(1);
                h.Enter(h.Buttons("btnSencond_Function_Button_F1")[0], "3.5", 3);
                // The generator receives the frequency in Hz, and the label shows it in GHz.
                Assert.Equal(3500000000UL, h.Device<Generator>(Serial).Frequency);
                Assert.Equal("Frequency 3.5 GHz", h.Control<Label>("lblStart_Freq").Text);
                h.Show_Function(4);
                h.Enter(h.Buttons("btnSencond_Function_Button_F4")[0], "20", 0);
                Assert.Equal(20, h.Device<Generator>(Serial).Amplitude);
                // The amplitude is sent as entered, while the level label shows it negated.
                Assert.Equal("Level -20 dBm", h.Control<Label>("lblAmplitude").Text);
                h.Show_Function(1);
                h.Enter(h.Buttons("btnSencond_Function_Button_F1")[0], "4.5", 3);
                Assert.Equal(4500000000UL, h.Device<Generator>(Serial).Frequency);
                // Moving to 4.5 GHz raises the amplitude from 20 to 40 in the device, the record
                // and the button text alike.
                Assert.Equal(40, h.Device<Generator>(Serial).Amplitude);
                Assert.Equal(40UL, Tag(h.Buttons("btnSencond_Function_Button_F4")[0]).Num);
                Assert.Equal("Amplitude" + NL + "40 dB", h.Buttons("btnSencond_Function_Button_F4")[0].Text);
            });
        }

        [Fact]
        public void Sweep_Step_And_Points_Recompute_Points_Or_Stop()
        {
            Harness.Run(Harness.Generator, h =>
            {
                // This selects working mode 1 in F0 before the sweep values are entered.
                h.Buttons("btnSencond_Function_Button_F0")[1].PerformClick();
                h.Show_Function(1);
                Button[] F1 = h.Buttons("btnSencond_Function_Button_F1");
                F1[4].PerformClick();
                h.Enter(F1[1], "2", 3);
                h.Enter(F1[2], "100", 2);
                // 11 points is consistent with a start of 1 GHz: (2 − 1) GHz / 100 MHz + 1 = 11.
                Assert.Equal(11UL, Tag(F1[3]).Num);
                Assert.Equal(2000000000UL, Tag(F1[1]).Num);
                h.Enter(F1[3], "6", 0);
                // With 6 points, the stop is recomputed as 1 GHz + 5 × 100 MHz = 1.5 GHz.
                Assert.Equal(1500000000UL, Tag(F1[1]).Num);
                Assert.Equal("Stop Freq." + NL + "1.5 GHz", F1[1].Text);
            });
        }

        [Fact]
        public void Amplitude_30_dB_Switch_And_ATT_Value_Reach_Their_Devices()
        {
            Harness.Run(Harness.Generator + Harness.Attenuator, h =>
            {
                h.Show_Function(4);
                Button[] F4 = h.Buttons("btnSencond_Function_Button_F4");
                h.Enter(F4[0], "50", 0);
                Assert.Equal(50, h.Device<Generator>(Serial).Amplitude);
                F4[1].PerformClick();
                Assert.True(h.Get<System.Collections.Generic.List<frmMain.Dongle_Para>>("DongleArray")[0].Fix_Att_30dB_Switch.Status);
                // With the 30 dB switch on, the level is shown as −(50 + 30) dBm.
                Assert.Equal("Level -80 dBm", h.Control<Label>("lblAmplitude").Text);
                F4[2].PerformClick();
                Assert.True(F4[3].Enabled);
                h.Enter(F4[3], "101", 0);
                // Entering 101 must send exactly these three stage bytes to the attenuator.
                Assert.Equal(new byte[] { 63, 19, 0 }, h.Device<Attenuator>("ATT1000001").Stages);
                // Reading the attenuator again gives the same total.
                h.Plug(Harness.Generator);
                h.Plug(Harness.Generator + Harness.Attenuator);
                Assert.Equal(101UL, Tag(F4[3]).Num);
            });
        }

        [Fact]
        public void IQ_Step_Count_Sets_Every_Step_Button_And_Is_Sent()
        {
            Harness.Run(Harness.Generator, h =>
            {
                h.Show_Function(7);
                Button[] F7 = h.Buttons("btnSencond_Function_Button_F7");
                h.Enter(F7[F7.Length - 1], "200", 0);
                // The count entered on F7 is copied to the last F6 and F8 buttons.
                Assert.Equal(200UL, Tag(h.Buttons("btnSencond_Function_Button_F6").Last()).Num);
                Assert.Equal(200UL, Tag(h.Buttons("btnSencond_Function_Button_F8").Last()).Num);
                // Byte 31 of the configuration holds the count minus 1, as
                // Return_Configuration_Bytes packs it.
                Assert.Equal(199, h.Device<Generator>(Serial).Config[31]);
            });
        }

        [Fact]
        public void Pulse_Delay_Switch_Enables_Delay_And_Count_And_Period_Is_Clamped()
        {
            Harness.Run(Harness.Generator, h =>
            {
                h.Show_Function(3);
                Button[] F3 = h.Buttons("btnSencond_Function_Button_F3");
                F3[2].PerformClick();
                Assert.True(F3[3].Enabled && F3[4].Enabled);
                // Switching the delay on gives a pulse count of 2.
                Assert.Equal(2UL, Tag(F3[4]).Num);
                F3[2].PerformClick();
                Assert.False(F3[3].Enabled || F3[4].Enabled);
                // Switching it off resets the count to 1, the value Return_Configuration_Bytes
                // sends when the delay is off.
                Assert.Equal(1UL, Tag(F3[4]).Num);
                h.Enter(F3[0], "1", 0);
                // A period of 1 is raised to the 2000 ns lower clamp.
                Assert.Equal(2000UL, Tag(F3[0]).Num);
            });
        }

        [Fact]
        public void Calibration_Points_Are_Written_To_System_Para_And_Read_Back()
        {
            Harness.Run(Harness.Generator, h =>
            {
                h.Buttons("btnSystem")[1].PerformClick();
                Button[] S1 = h.Buttons("btnSencond_Function_Button_S1");
                h.Enter(S1[1], "10", 0);
                string System_Para = Path.Combine(h.Home, "Zenverix Tech", "TSG Signal Generator", "Calibration", Serial, "system_para.txt");
                // Entering a calibration point rewrites system_para.txt through
                // Modify_SystemPara_File.
                Assert.Contains("AmpCal,10", File.ReadAllLines(System_Para));
                Assert.Equal("Level -90 dBm", h.Control<Label>("lblAmplitude").Text);
                // The file is replaced with a single AmpCal line, so reading it back changes only
                // that value.
                File.WriteAllText(System_Para, "AmpCal,12");
                h.Plug(Harness.Generator + "TSG SG62800002\n");
                // Selecting the second generator and then the first again must make the first
                // one's file be read again, which the next assert checks.
                h.Control<ComboBox>("cboTSG_SN").SelectedIndex = 1;
                h.Control<ComboBox>("cboTSG_SN").SelectedIndex = 0;
                Assert.Equal(12UL, Tag(S1[1]).Num);
            });
        }

        [Fact]
        public void Offline_And_Measurement_Values_Are_Kept()
        {
            Harness.Run(Harness.Generator, h =>
            {
                h.Buttons("btnSystem")[4].PerformClick();
                h.Enter(h.Buttons("btnSencond_Function_Button_S4")[3], "2000000", 3);
                // The entered interval must be stored in the generator's record.
                Assert.Equal(2000000000UL, h.Get<System.Collections.Generic.List<frmMain.Dongle_Para>>("DongleArray")[0].Interval_On.Num);
                h.Show_Function(11);
                h.Enter(h.Buttons("btnSencond_Function_Button_F11")[4], "3", 0);
                // The loss value is kept in MeasurementPara rather than in a generator record.
                Assert.Equal(3UL, h.Get<frmMain.Measurement_Para>("MeasurementPara").Loss.Num);
            });
        }

        [Fact]
        public void AM_FM_PM_Parameters_Are_Kept_As_Fractions()
        {
            Harness.Run(Harness.Generator, h =>
            {
                h.Show_Function(9);
                h.Buttons("btnSencond_Function_Button_F9")[4].PerformClick();
                Button[] F90 = h.Buttons("btnSencond_Function_Button_F90");
                frmMain.Dongle_Para Para = h.Get<System.Collections.Generic.List<frmMain.Dongle_Para>>("DongleArray")[0];
                h.Enter(F90[0], "30", 0);
                h.Enter(F90[4], "90", 0);
                h.Enter(F90[2], "0.4", 0);
                // Each entry is stored as a fraction: 30 % becomes 0.3.
                Assert.Equal(new[] { 0.3, 0.4, 0.25 }, new[] { Para.AM_Para, Para.FM_Para, Para.PM_Para });
                Assert.Equal("AM Depth" + NL + "30 %", F90[0].Text);
                h.Enter(F90[0], ".", 0);
                // Per this assert, a lone "." gives an AM depth of 0.5.
                Assert.Equal(0.5, Para.AM_Para);
            });
        }

        [Fact]
        public void Password_Panel_Takes_The_Keypad_And_Closes_And_Version_Shows()
        {
            Harness.Run(Harness.Generator, h =>
            {
                h.Buttons("btnSystem")[1].PerformClick();
                Button[] S1 = h.Buttons("btnSencond_Function_Button_S1");
                S1[3].PerformClick();
                Panel Password = h.Control<Panel>("pnlPassword");
                Assert.True(Password.Visible);
                // While the password panel is open, the keypad types into txtPassword.
                h.Buttons("btnKey").First(k => k.Text == "4").PerformClick();
                h.Buttons("btnKey").First(k => k.Text == "2").PerformClick();
                Assert.Equal("42", h.Control<TextBox>("txtPassword").Text);
                // The panel's only button must close it.
                Password.Controls.OfType<Button>().Single().PerformClick();
                Assert.False(Password.Visible);
                S1[4].PerformClick();
                Assert.StartsWith("TSG Signal Generator, version ", h.Message);
            });
        }

        [Fact]
        public void Units_Convert_Both_Ways_And_Clamp_At_Both_Ends()
        {
            Harness.Run(Harness.Generator, h =>
            {
                // 7 GHz is clamped to the 6 GHz upper limit, and 0.001 Hz is raised to the 25 MHz
                // lower limit.
                Assert.Equal(6000000000UL, h.Call("Return_Legal_UnsignedInteger_Number", "Frequency", 7.0, "GHz"));
                Assert.Equal(25000000UL, h.Call("Return_Legal_UnsignedInteger_Number", "Frequency", 0.001, "Hz"));
                // 1234.567 MHz converts exactly to 1234567000 Hz.
                Assert.Equal(1234567000UL, h.Call("Return_Legal_UnsignedInteger_Number", "Frequency", 1234.567, "MHz"));
                // The conversion also goes the other way: 2500000 ns read in ms is 2.5.
                Assert.Equal(2.5, h.Call("Return_Legal_Double_Number", "Width", 2500000UL, "ms"));
                Assert.Equal(65000UL, h.Call("Return_Legal_UnsignedInteger_Number", "IQ Step", 70000.0, ""));
            });
        }

        [Fact]
        public void ATT_Stage_Values_Give_Back_Their_Total_For_Each_Serial_Kind()
        {
            Harness.Run("", h =>
            {
                foreach (var Kind in new[] { Tuple.Create("ATT1000003", 63), Tuple.Create("ATT1000002", 125), Tuple.Create("ATT1000001", 187) })
                {
                    for (uint Total = 0; Total <= Kind.Item2; Total++)
                    {
                        // The stage values come back in Args[1] to Args[3], and the test passes
                        // them on to Return_ATT_Total_Value.
                        object[] Args = { Total, (byte)0, (byte)0, (byte)0 };
                        h.Call("Return_ATT_Each_Value", Args);
                        // For each serial kind, every total from 0 to that kind's maximum must
                        // give back exactly itself.
                        Assert.Equal(Total, h.Call("Return_ATT_Total_Value", Kind.Item1, Args[1], Args[2], Args[3]));
                    }
                }
            });
        }
    }
}
