/*
 * Runs the whole form on a Windows Forms message loop and checks start-up, closing and the
 * navigation buttons. Harness supplies the device sets (a generator, an analyzer, none) and
 * reaches controls and fields by name. The tests check which panels are visible or enabled, how
 * far scrolling goes, and what the hard-copy and flash buttons produce.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace TSG.Tests
{
    public class BuildTests
    {
        [Fact]
        public void Starts_Without_Devices_And_Closing_Ends_The_Program()
        {
            // TSG_DEVICES is pointed at a file that does not exist, so the form starts with no
            // devices.
            Environment.SetEnvironmentVariable("TSG_DEVICES", Path.Combine(Path.GetTempPath(), "no-such-devices.txt"));
            bool Shown = false;
            // Windows Forms needs an STA thread, and Application.Run blocks until the form closes,
            // so the form runs on its own thread.
            Thread Main_Thread = new Thread(() =>
            {
                frmMain Form = new frmMain();
                // BeginInvoke queues the close until after the Shown handler returns, so closing
                // goes through the normal message loop.
                Form.Shown += (s, e) => { Shown = Form.Visible; Form.BeginInvoke(new Action(Form.Close)); };
                Application.Run(Form);
            });
            Main_Thread.SetApartmentState(ApartmentState.STA);
            Main_Thread.Start();
            // The join times out after 20 seconds, which fails the test if closing the form does
            // not end Application.Run.
            Assert.True(Main_Thread.Join(20000));
            Assert.True(Shown);
        }

        [Fact]
        public void Function_Button_Shows_Its_Panel_And_Scrolls_Within_Bounds()
        {
            Harness.Run(Harness.Generator, h =>
            {
                h.Show_Function(4);
                Panel[] Panels = h.Get<Panel[]>("pnlFunction_Button");
                // Exactly one function panel, number 4, may be visible.
                Assert.Equal(new[] { 4 }, Enumerable.Range(0, 12).Where(i => Panels[i].Visible));
                Assert.Equal("Amplitude", h.Control<Label>("lblSencond_Function_Title").Text);
                Button[] Scroll = h.Buttons("btnSencond_Function_Scroll");
                // When every button fits, scrolling back is disabled.
                Assert.False(Scroll[0].Enabled);

                // F11 holds nine buttons, two more than fit.
                h.Show_Function(11);
                Button[] F11 = h.Buttons("btnSencond_Function_Button_F11");
                Assert.True(Scroll[0].Enabled);
                Assert.True(F11[0].Visible && !F11[7].Visible);
                // Four clicks try to scroll four steps, but only two are possible, so the view
                // must stop with buttons 2 to 8 shown.
                for (int i = 0; i < 4; i++) Scroll[0].PerformClick();
                Assert.True(!F11[1].Visible && F11[2].Visible && F11[8].Visible);
                // Four clicks back must stop at the start, with buttons 0 to 6 shown.
                for (int i = 0; i < 4; i++) Scroll[1].PerformClick();
                Assert.True(F11[0].Visible && F11[6].Visible && !F11[7].Visible);
            });
        }

        [Fact]
        public void System_Buttons_Show_Panels_Hard_Copy_And_Toggle_Flash()
        {
            Harness.Run("", h =>
            {
                Button[] System_Button = h.Buttons("btnSystem");
                System_Button[3].PerformClick();
                Assert.True(h.Get<Panel[]>("pnlSystem_Button")[3].Visible);
                Assert.Equal("Preset", h.Control<Label>("lblSencond_Function_Title").Text);

                System_Button.First(b => b.Text == "Hard Copy").PerformClick();
                // The hard copy must leave exactly one non-empty image file in the Hardcopy folder
                // under the test home, and show the saved message.
                string[] Images = Directory.GetFiles(Path.Combine(h.Home, "Zenverix Tech", "TSG Signal Generator", "Hardcopy"));
                Assert.Single(Images);
                Assert.True(new FileInfo(Images[0]).Length > 0);
                Assert.Equal("Image has been saved!", h.Message);

                Button Flash = System_Button.First(b => b.Text.StartsWith("Flash"));
                Flash.PerformClick();
                Assert.EndsWith("ON", Flash.Text);
                Flash.PerformClick();
                Assert.EndsWith("OFF", Flash.Text);
            });
        }

        [Fact]
        public void View_Buttons_Show_Exactly_One_Details_Panel()
        {
            Harness.Run("", h =>
            {
                RadioButton[] Views = h.Get<RadioButton[]>("rbtFunction");
                Panel[] Details = h.Get<Panel[]>("pnlFunction_Area_Details");
                // Each view is selected in turn from last to first, and after each click only its
                // own details panel may be visible.
                for (int View = Views.Length - 1; View >= 0; View--)
                {
                    Views[View].PerformClick();
                    Assert.Equal(new[] { View }, Enumerable.Range(0, Details.Length).Where(i => Details[i].Visible));
                }
            });
        }

        [Fact]
        public void Without_A_Generator_Its_Panels_Are_Disabled_And_Clicks_Do_Nothing()
        {
            // With only an analyzer plugged, Controls_Default's disabled state must hold. Opening
            // a function shows no panel, and the RF button stays OFF without showing any message.
            Harness.Run(Harness.Analyzer, h =>
            {
                Assert.False(h.Control<Panel>("pnlFunction").Enabled);
                Assert.All(h.Get<Panel[]>("pnlFunction_Button"), p => Assert.False(p.Enabled));
                h.Show_Function(1);
                Assert.All(h.Get<Panel[]>("pnlFunction_Button"), p => Assert.False(p.Visible));
                Button RF = h.Buttons("btnSystem").Last();
                RF.PerformClick();
                Assert.EndsWith("OFF", RF.Text);
                Assert.False(h.Control<Panel>("pnlMessage").Visible);
            });
        }
    }
}
