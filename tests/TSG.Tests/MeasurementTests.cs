/*
 * Checks the F11 measurement sweep, which needs both a generator and an analyzer. Starting a
 * measurement turns RF on, disables the other panels, and plots readings on the spectrum chart;
 * stopping it restores the panels and reads the frequency back. Most tests open F11 through a
 * helper that scrolls to the last buttons and start measuring with button 7. They then poll the
 * chart while pumping Windows messages, because points keep arriving while the form runs. With
 * only the generator plugged, the same click leaves everything off and the chart empty.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using TeeChart;
using Xunit;

namespace TSG.Tests
{
    public class MeasurementTests
    {
        /// <summary>
        /// Joins both device strings so a run has a generator and an analyzer.
        /// </summary>
        private const string Both = Harness.Generator + Harness.Analyzer;

        /// <summary>Shows F11 scrolled down to its last button and returns its buttons.</summary>
        private static Button[] F11(Harness h)
        {
            h.Show_Function(11);
            // Two scroll clicks bring the last buttons into view, because callers index buttons up
            // to 8.
            h.Buttons("btnSencond_Function_Scroll")[0].PerformClick();
            h.Buttons("btnSencond_Function_Scroll")[0].PerformClick();
            return h.Buttons("btnSencond_Function_Button_F11");
        }

        private static ChartSeries Series(Harness h, int Index) { return h.Control<TChart>("tchSAChart").Series(Index); }

        /// <summary>
        /// Polls the condition while pumping the message loop and gives up after 10 seconds; the
        /// final assert turns a timeout into a failure instead of a hang.
        /// </summary>
        private static void Wait(Func<bool> Done)
        {
            Stopwatch Clock = Stopwatch.StartNew();
            while (!Done() && Clock.ElapsedMilliseconds < 10000) Application.DoEvents();
            Assert.True(Done());
        }

        [Fact]
        public void Measure_On_Turns_RF_On_Disables_Panels_And_Fills_The_Chart()
        {
            Harness.Run(Both, h =>
            {
                Button[] Buttons = F11(h);
                h.Enter(Buttons[3], "20", 0);
                Buttons[7].PerformClick();
                // Before the first reading arrives, the start label shows "-".
                Assert.Equal("-", h.Control<Label>("lblStart_Freq").Text);
                Assert.EndsWith("ON", h.Buttons("btnSystem").Last().Text);
                Assert.True(h.Device<API.Generator>("SG62800001").RF_On);
                Assert.Equal("Single CW", h.Control<Label>("lblMode").Text);
                // While measuring, the function panel, the second link and system panels and the
                // first F11 button must all be disabled.
                Assert.False(h.Control<Panel>("pnlFunction").Enabled || h.Get<Panel[]>("pnlLink")[1].Enabled || h.Get<Panel[]>("pnlSystem")[1].Enabled || Buttons[0].Enabled);
                Wait(() => Series(h, 0).Points.Count >= 3);
                // With no loss entered, every reading is -20, the negated 20 dB amplitude; the
                // sweep test shows the loss moving it.
                Assert.All(Series(h, 0).Points, p => Assert.Equal(-20, p.Y));
                Assert.Equal("Frequency 100 MHz", h.Control<Label>("lblStart_Freq").Text);
                Assert.Equal("Amplitude 20 dB", h.Control<Label>("lblAmplitude").Text);
            });
        }

        [Fact]
        public void Measure_Off_Stops_Queries_The_Generator_And_Enables_Panels()
        {
            Harness.Run(Both, h =>
            {
                Button[] Buttons = F11(h);
                Buttons[7].PerformClick();
                Wait(() => Series(h, 0).Points.Count >= 2);
                Buttons[7].PerformClick();
                int Count = Series(h, 0).Points.Count;
                // Pumping messages after the stop must add no more points.
                h.Pump();
                Assert.Equal(Count, Series(h, 0).Points.Count);
                // Stopping reads the generator's frequency back into the F1 value.
                Assert.Equal(h.Device<API.Generator>("SG62800001").Frequency, ((frmMain.Value)h.Buttons("btnSencond_Function_Button_F1")[0].Tag).Num);
                Assert.True(h.Control<Panel>("pnlFunction").Enabled && h.Get<Panel[]>("pnlLink")[1].Enabled && h.Get<Panel[]>("pnlSystem")[1].Enabled && Buttons[0].Enabled);
            });
        }

        [Fact]
        public void Without_An_Analyzer_Measure_Does_Nothing()
        {
            Harness.Run(Harness.Generator, h =>
            {
                Button[] Buttons = F11(h);
                // Without an analyzer, the click changes nothing: the button and RF stay OFF,
                // panels stay enabled and no point is drawn.
                Buttons[7].PerformClick();
                h.Pump();
                Assert.EndsWith("OFF", Buttons[7].Text);
                Assert.EndsWith("OFF", h.Buttons("btnSystem").Last().Text);
                Assert.True(h.Control<Panel>("pnlFunction").Enabled);
                Assert.Empty(Series(h, 0).Points);
            });
        }

        [Fact]
        public void Mode_Button_Cycles_And_Mode_2_Shows_Its_Message()
        {
            Harness.Run(Both, h =>
            {
                h.Show_Function(11);
                Button Mode = h.Buttons("btnSencond_Function_Button_F11")[6];
                Mode.PerformClick();
                // The button text uses CR-LF breaks, so the CRs are removed before comparing.
                Assert.Equal("Mode\nRelative", Mode.Text.Replace("\r", ""));
                Mode.PerformClick();
                // The Tag counts modes 0, 1 and 2 and wraps to 0 on the third click; mode 2 opens
                // the message panel and leaving it hides the panel.
                Assert.Equal((byte)2, Mode.Tag);
                Assert.True(h.Control<Panel>("pnlMessage").Visible);
                Assert.StartsWith("Cable loss mode", h.Message);
                Mode.PerformClick();
                Assert.Equal((byte)0, Mode.Tag);
                Assert.False(h.Control<Panel>("pnlMessage").Visible);
            });
        }

        [Fact]
        public void Reference_Line_Switch_Shows_And_Hides_Series_1()
        {
            Harness.Run(Both, h =>
            {
                Button[] Buttons = F11(h);
                // Button 8 toggles series 1, the reference line, and its text ends in OFF when
                // hidden.
                Buttons[8].PerformClick();
                Assert.True(Series(h, 1).Active);
                Buttons[8].PerformClick();
                Assert.False(Series(h, 1).Active);
                Assert.EndsWith("OFF", Buttons[8].Text);
            });
        }

        [Fact]
        public void Sweep_Points_Follow_Start_Stop_And_Count_With_The_Loss_Taken_Off()
        {
            Harness.Run(Both, h =>
            {
                Button[] Buttons = F11(h);
                // Stop 200 MHz, amplitude 20, loss 3 and 5 points, with the start left at the 100
                // MHz default.
                h.Enter(Buttons[2], "200", 2);
                h.Enter(Buttons[3], "20", 0);
                h.Enter(Buttons[4], "3", 0);
                h.Enter(Buttons[5], "5", 0);
                Buttons[7].PerformClick();
                Wait(() => Series(h, 0).Points.Count == 5);
                // The step is (200 - 100) / (5 - 1) = 25 MHz.
                Assert.Equal("Step Freq. 25 MHz", h.Control<Label>("lblStep_Freq").Text);
                Buttons[7].PerformClick();
                Assert.Equal(new[] { 100f, 125f, 150f, 175f, 200f }, Series(h, 0).Points.Select(p => p.X));
                // 20 dB amplitude less 3 dB loss gives -17 at every point.
                Assert.All(Series(h, 0).Points, p => Assert.Equal(-17, p.Y));
            });
        }

        [Fact]
        public void Unplugging_The_Analyzer_Stops_The_Sweep()
        {
            Harness.Run(Both, h =>
            {
                F11(h)[7].PerformClick();
                Wait(() => Series(h, 0).Points.Count >= 1);
                // Re-plugging with only the generator removes the analyzer mid-sweep, so points
                // stop and the form reports a failure.
                h.Plug(Harness.Generator);
                int Count = Series(h, 0).Points.Count;
                h.Pump();
                Assert.Equal(Count, Series(h, 0).Points.Count);
                Assert.Equal("Setting failed", h.Message);
            });
        }
    }
}
