using System;
using System.Drawing;
using System.Windows.Forms;
using TeeChart;

namespace TSG
{
    public partial class frmMain
    {
        private static readonly string NL = Environment.NewLine;

        private Label lblMain_Title, lblSencond_Function_Title, lblUnit, lblMessage;
        private Label lblStart_Freq, lblStop_Freq, lblStep_Freq, lblAmplitude, lblRepeat_Time, lblDuration_Time, lblMode, lblIQTime;
        private Label[] lblDevice = new Label[4], lblLink_Status = new Label[4];
        private ComboBox cboTSG_SN, cboTPM_SN, cboTSA_SN, cboATT_SN, cboPatternGroup, cboConstellationMode;
        private TextBox txtInput, txtPassword, txtNewSN;
        private CheckBox chkPatternDataStairs;
        private PictureBox picBlockDiagram;
        private ListBox lstHopping;
        private Panel pnlCenter, pnlFunction, pnlSecond, pnlMessage, pnlPassword;
        private Panel[] pnlLink = new Panel[2], pnlSystem = new Panel[2];
        private Panel[] pnlFunction_Button = new Panel[12], pnlSecondFunction_Button = new Panel[1], pnlSystem_Button = new Panel[5];
        private Panel[] pnlFunction_Area_Details = new Panel[6];
        private RadioButton[] rbtFunction = new RadioButton[6];
        private Button[] btnFunction = new Button[12], btnSystem = new Button[8], btnSencond_Function_Scroll = new Button[2];
        private Button[] btnKey, btnEnter = new Button[4];
        private Button[] btnSencond_Function_Button_F0, btnSencond_Function_Button_F1, btnSencond_Function_Button_F2, btnSencond_Function_Button_F3;
        private Button[] btnSencond_Function_Button_F4, btnSencond_Function_Button_F5, btnSencond_Function_Button_F6, btnSencond_Function_Button_F7;
        private Button[] btnSencond_Function_Button_F8, btnSencond_Function_Button_F9, btnSencond_Function_Button_F10, btnSencond_Function_Button_F11;
        private Button[] btnSencond_Function_Button_F90, btnSencond_Function_Button_S1, btnSencond_Function_Button_S2, btnSencond_Function_Button_S3, btnSencond_Function_Button_S4;
        private TChart tchSAChart, tchConstellation, tchIQChart;
        private TChart[] tchPattern = new TChart[4];
        private Timer tmrShow, tmrDevice;

        public frmMain()
        {
            InitializeComponent();
            Start();
        }

        private T Add<T>(Control Parent, T Item, int Left, int Top, int Width, int Height, string Text) where T : Control
        {
            Item.SetBounds(Left, Top, Width, Height);
            Item.Text = Text;
            Parent.Controls.Add(Item);
            return Item;
        }

        /// <summary>
        /// Fills a second-level panel: each item is a caption, or the Tag (Value, Switch, byte,
        /// double) the button's text comes from. A button's Name is its index.
        /// </summary>
        private Button[] Make_Second_Function_Panel(Panel Parent_Panel, string Panel_Tag, EventHandler Click, params object[] Items)
        {
            Parent_Panel.Tag = Panel_Tag;
            Add(pnlSecond, Parent_Panel, 5, 64, 200, Sencond_Function_Panel_Max_Button_Count * 56, "").Visible = false;
            Button[] Buttons = new Button[Items.Length];
            for (int Index = 0; Index < Items.Length; Index++)
            {
                Buttons[Index] = Add(Parent_Panel, new Button(), 0, 0, 200, 52, Items[Index] as string);
                Buttons[Index].Name = Index.ToString();
                if (!(Items[Index] is string))
                {
                    Buttons[Index].Tag = Items[Index];
                    Buttons[Index].Text = Return_Button_Text(Items[Index]);
                }
                Buttons[Index].Click += Click;
            }
            Relocate_Sencond_Function_Panel_Controls_Location(Parent_Panel, 0);
            return Buttons;
        }

        private void InitializeComponent()
        {
            Text = "TSG Signal Generator";
            ClientSize = new Size(1140, 700);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Font = new Font(FontFamily.GenericSansSerif, 8.25f);
            lblMain_Title = Add(this, new Label(), 10, 5, 860, 30, "TSG Signal Generator");
            lblMain_Title.Font = new Font(FontFamily.GenericSansSerif, 14f, FontStyle.Bold);

            // Devices: generator and power meter, analyzer and attenuator.
            string[] Kind = { "TSG", "TPM", "TSA", "ATT" };
            ComboBox[] Combo = { cboTSG_SN = new ComboBox(), cboTPM_SN = new ComboBox(), cboTSA_SN = new ComboBox(), cboATT_SN = new ComboBox() };
            for (int Index = 0; Index < 4; Index++)
            {
                if (Index % 2 == 0) pnlLink[Index / 2] = Add(this, new Panel(), 10, 40 + Index / 2 * 75, 270, 70, "");
                int Top = 5 + Index % 2 * 32;
                Add(pnlLink[Index / 2], new Label(), 0, Top + 3, 35, 20, Kind[Index]);
                Add(pnlLink[Index / 2], Combo[Index], 35, Top, 100, 24, "").DropDownStyle = ComboBoxStyle.DropDownList;
                lblDevice[Index] = Add(pnlLink[Index / 2], new Label(), 140, Top + 3, 60, 20, "-");
                lblLink_Status[Index] = Add(pnlLink[Index / 2], new Label(), 200, Top + 3, 70, 20, "-");
            }
            cboTSG_SN.SelectedIndexChanged += cboTSG_SN_SelectedIndexChanged;
            cboTSA_SN.SelectedIndexChanged += cboTSA_SN_SelectedIndexChanged;
            cboATT_SN.SelectedIndexChanged += cboATT_SN_SelectedIndexChanged;

            // Function buttons, each showing the second-level panel of its Tag.
            string[] Function_Text = { "Working" + NL + "Mode", "Frequency", "Hopping", "Pulse", "Amplitude", "IQ Mode", "Analog IQ", "Digital IQ", "Phase IQ", "Low Band", "Clock", "Measure" };
            pnlFunction = Add(this, new Panel(), 10, 195, 270, 300, "");
            for (int Index = 0; Index < btnFunction.Length; Index++)
            {
                btnFunction[Index] = Add(pnlFunction, new Button(), Index % 2 * 135, Index / 2 * 49, 130, 45, Function_Text[Index]);
                btnFunction[Index].Tag = Index;
                btnFunction[Index].Click += btnFunction_Click;
            }

            // System buttons: Tags 0..4 show S0..S4; the others are actions and toggles.
            string[] System_Text = { "Device", "System", "Setting", "Preset", "Offline", "Hard Copy", "Flash" + NL + "OFF", "RF" + NL + "OFF" };
            pnlSystem[0] = Add(this, new Panel(), 10, 500, 270, 50, "");
            pnlSystem[1] = Add(this, new Panel(), 10, 552, 270, 100, "");
            for (int Index = 0; Index < btnSystem.Length; Index++)
            {
                if (Index == 5) btnSystem[Index] = Add(pnlSystem[0], new Button(), 0, 0, 130, 45, System_Text[Index]);
                else btnSystem[Index] = Add(pnlSystem[1], new Button(), (Index > 5 ? Index - 1 : Index) % 4 * 67, (Index > 5 ? Index - 1 : Index) / 4 * 49, 63, 45, System_Text[Index]);
                btnSystem[Index].Tag = Index;
                btnSystem[Index].Click += btnSystem_Click;
            }

            // Centre: views, mode information and details panels.
            pnlCenter = Add(this, new Panel(), 290, 40, 600, 650, "");
            pnlCenter.BorderStyle = BorderStyle.FixedSingle;
            string[] View_Text = { "Frequency", "Hopping", "IQ", "Pattern", "Constellation", "Measurement" };
            Label[] Mode_Label = { lblMode = new Label(), lblStart_Freq = new Label(), lblStop_Freq = new Label(), lblStep_Freq = new Label(), lblAmplitude = new Label(), lblRepeat_Time = new Label(), lblDuration_Time = new Label(), lblIQTime = new Label() };
            for (int Index = 0; Index < 6; Index++)
            {
                rbtFunction[Index] = Add(pnlCenter, new RadioButton(), 5 + Index * 98, 5, 96, 22, View_Text[Index]);
                rbtFunction[Index].Tag = Index;
                rbtFunction[Index].CheckedChanged += rbtFunction_CheckedChanged;
                pnlFunction_Area_Details[Index] = Add(pnlCenter, new Panel(), 5, 85, 588, 558, "");
                pnlFunction_Area_Details[Index].Visible = false;
            }
            for (int Index = 0; Index < Mode_Label.Length; Index++)
            {
                Add(pnlCenter, Mode_Label[Index], 5 + Index % 4 * 147, 32 + Index / 4 * 24, 145, 22, "-");
            }
            picBlockDiagram = Add(pnlFunction_Area_Details[0], new PictureBox(), 0, 0, 320, 200, "");
            lstHopping = Add(pnlFunction_Area_Details[1], new ListBox(), 0, 0, 588, 550, "");
            tchIQChart = Add(pnlFunction_Area_Details[2], new TChart(), 0, 0, 588, 550, "");
            cboPatternGroup = Add(pnlFunction_Area_Details[3], new ComboBox(), 0, 0, 120, 24, "");
            cboPatternGroup.DropDownStyle = ComboBoxStyle.DropDownList;
            cboPatternGroup.SelectedIndexChanged += cboPatternGroup_SelectedIndexChanged;
            chkPatternDataStairs = Add(pnlFunction_Area_Details[3], new CheckBox(), 130, 0, 100, 24, "Stairs");
            chkPatternDataStairs.CheckedChanged += cboPatternGroup_SelectedIndexChanged;
            for (int Index = 0; Index < tchPattern.Length; Index++)
            {
                tchPattern[Index] = Add(pnlFunction_Area_Details[3], new TChart(), 0, 30 + Index * 130, 588, 125, "");
            }
            cboConstellationMode = Add(pnlFunction_Area_Details[4], new ComboBox(), 0, 0, 120, 24, "");
            cboConstellationMode.DropDownStyle = ComboBoxStyle.DropDownList;
            cboConstellationMode.Items.AddRange(new object[] { "IQ Raw Data", "Pattern" });
            cboConstellationMode.SelectedIndexChanged += cboConstellationMode_SelectedIndexChanged;
            tchConstellation = Add(pnlFunction_Area_Details[4], new TChart(), 0, 30, 520, 520, "");
            tchSAChart = Add(pnlFunction_Area_Details[5], new TChart(), 0, 0, 588, 550, "");

            // Second-level panels, with their title, scroll buttons and input box.
            pnlSecond = Add(this, new Panel(), 900, 30, 230, 490, "");
            lblSencond_Function_Title = Add(pnlSecond, new Label(), 5, 0, 220, 30, "");
            btnSencond_Function_Scroll[0] = Add(pnlSecond, new Button(), 5, 32, 200, 28, "Up");
            btnSencond_Function_Scroll[1] = Add(pnlSecond, new Button(), 5, 66 + Sencond_Function_Panel_Max_Button_Count * 56, 200, 28, "Down");
            btnSencond_Function_Scroll[0].Click += btnSencond_Function_Scroll_Click;
            btnSencond_Function_Scroll[1].Click += btnSencond_Function_Scroll_Click;
            txtInput = Add(pnlSecond, new TextBox(), 0, 0, 140, 22, "");
            lblUnit = Add(pnlSecond, new Label(), 0, 0, 55, 22, "");
            txtInput.Visible = false;
            lblUnit.Visible = false;
            txtInput.Tag = 0xFF;
            for (int Index = 0; Index < pnlFunction_Button.Length; Index++) pnlFunction_Button[Index] = new Panel();
            pnlSecondFunction_Button[0] = new Panel();
            for (int Index = 0; Index < pnlSystem_Button.Length; Index++) pnlSystem_Button[Index] = new Panel();
            Dongle_Para P = new Dongle_Para();
            btnSencond_Function_Button_F0 = Make_Second_Function_Panel(pnlFunction_Button[0], "F0", btnSencond_Function_Button_F0_Click, "Single" + NL + "Freq." + NL + "CW", "Sweep", "Hopping", "Pulsed" + NL + "Single", "Pulsed" + NL + "Sweep", "Pulsed" + NL + "Hopping");
            btnSencond_Function_Button_F1 = Make_Second_Function_Panel(pnlFunction_Button[1], "F1", btnSencond_Function_Button_F1_Click, P.Start_Freq, P.Stop_Freq, P.Step_Freq, P.Scan_Points, "Apply");
            btnSencond_Function_Button_F2 = Make_Second_Function_Panel(pnlFunction_Button[2], "F2", btnSencond_Function_Button_F2_Click, "Demo File", "Open File");
            btnSencond_Function_Button_F3 = Make_Second_Function_Panel(pnlFunction_Button[3], "F3", btnSencond_Function_Button_F3_Click, P.Pulse_Period, P.Pulse_Width, new Switch(false, Switch_Para_Title[0]), P.Pulse_Delay, P.Pulse_Number, "Apply");
            btnSencond_Function_Button_F4 = Make_Second_Function_Panel(pnlFunction_Button[4], "F4", btnSencond_Function_Button_F4_Click, P.Amplitude, P.Fix_Att_30dB_Switch, ATTDongleArray.Var_Att_90dB_Switch, ATTDongleArray.Var_Att_90dB_Value);
            btnSencond_Function_Button_F5 = Make_Second_Function_Panel(pnlFunction_Button[5], "F5", btnSencond_Function_Button_F5_Click, "IQ Off", "Analog IQ", "Digital IQ");
            btnSencond_Function_Button_F6 = Make_Second_Function_Panel(pnlFunction_Button[6], "F6", btnSencond_Function_Button_F6_Click, "Demo File", "Open File", P.IQ_Step_Count);
            btnSencond_Function_Button_F7 = Make_Second_Function_Panel(pnlFunction_Button[7], "F7", btnSencond_Function_Button_F7_Click, "Demo File", "Open File", P.IQ_Step_Count);
            btnSencond_Function_Button_F8 = Make_Second_Function_Panel(pnlFunction_Button[8], "F8", btnSencond_Function_Button_F8_Click, "Demo File", "Open File", P.IQ_Step_Count);
            btnSencond_Function_Button_F9 = Make_Second_Function_Panel(pnlFunction_Button[9], "F9", btnSencond_Function_Button_F9_Click, P.LowBand, P.Wave_Freq, "Low Band" + NL + "File", "Raw Low" + NL + "Band Data", "AM FM PM");
            btnSencond_Function_Button_F10 = Make_Second_Function_Panel(pnlFunction_Button[10], "F10", btnSencond_Function_Button_F10_Click, "Internal", "External" + NL + "10 MHz", "External" + NL + "100 MHz");
            btnSencond_Function_Button_F11 = Make_Second_Function_Panel(pnlFunction_Button[11], "F11", btnSencond_Function_Button_F11_Click, P.Trigger_Switch, MeasurementPara.Start_Freq, MeasurementPara.Stop_Freq, MeasurementPara.Amplitude, MeasurementPara.Loss, CalCount, MeasurementPara.Mode, MeasureSwitch, ReferenceLineSwitch);
            btnSencond_Function_Button_F90 = Make_Second_Function_Panel(pnlSecondFunction_Button[0], "F90", btnSencond_Function_Button_F90_Click, P.AM_Para, "AM", P.FM_Para, "FM", P.PM_Para, "PM", "Back");
            Make_Second_Function_Panel(pnlSystem_Button[0], "S0", btnSencond_Function_Button_S0_Click);
            btnSencond_Function_Button_S1 = Make_Second_Function_Panel(pnlSystem_Button[1], "S1", btnSencond_Function_Button_S1_Click, P.Freq_Cal, P.AMP_Cal, "Read Cal." + NL + "File", "Password", "Version");
            btnSencond_Function_Button_S2 = Make_Second_Function_Panel(pnlSystem_Button[2], "S2", btnSencond_Function_Button_S2_Click, "Save" + NL + "Setting", "Load" + NL + "Setting");
            btnSencond_Function_Button_S3 = Make_Second_Function_Panel(pnlSystem_Button[3], "S3", btnSencond_Function_Button_S3_Click, "Default", "Last Used", "Preset 1", "Preset 2", "Preset 3", "Preset 4", "Last Setting" + NL + "OFF");
            for (int Index = 0; Index < btnSencond_Function_Button_S3.Length; Index++) btnSencond_Function_Button_S3[Index].Tag = Index;
            btnSencond_Function_Button_S4 = Make_Second_Function_Panel(pnlSystem_Button[4], "S4", btnSencond_Function_Button_S4_Click, P.Offline_Switch, "Load" + NL + "Offline", "Save" + NL + "Offline", P.Interval_On, P.Interval_Off, P.Loop_Count);
            Write_Para_To_Panel(P, pnlSecondFunction_Button[0]);
            txtInput.BringToFront();
            lblUnit.BringToFront();

            // Keypad: each key's Name is its virtual-key code, each unit key's Tag its unit index.
            Panel pnlKeypad = Add(this, new Panel(), 900, 515, 230, 175, "");
            string[] Key_Text = { "7", "8", "9", "4", "5", "6", "1", "2", "3", "0", ".", "-", "<-" };
            string[] Key_Code = { "55", "56", "57", "52", "53", "54", "49", "50", "51", "48", "190", "189", "8" };
            btnKey = new Button[Key_Text.Length];
            for (int Index = 0; Index < btnKey.Length; Index++)
            {
                btnKey[Index] = Add(pnlKeypad, new Button(), Index % 3 * 45, Index / 3 * 34, 43, 32, Key_Text[Index]);
                btnKey[Index].Name = Key_Code[Index];
                btnKey[Index].Click += btnKey_Click;
            }
            for (int Index = 0; Index < btnEnter.Length; Index++)
            {
                btnEnter[Index] = Add(pnlKeypad, new Button(), 140, (3 - Index) * 34, 88, 32, Freq_Unit[Index] + " / " + Time_Unit[Index]);
                btnEnter[Index].Tag = Index;
                btnEnter[Index].Click += btnEnter_Click;
            }

            // Message and password panels over the form.
            pnlMessage = Add(this, new Panel(), 0, 0, 300, 60, "");
            pnlMessage.BorderStyle = BorderStyle.FixedSingle;
            pnlMessage.BackColor = Color.LightYellow;
            pnlMessage.Visible = false;
            lblMessage = Add(pnlMessage, new Label(), 20, 20, 260, 20, "");
            lblMessage.AutoSize = true;
            tmrShow = new Timer { Interval = 2000 };
            tmrShow.Tick += (s, e) => { tmrShow.Enabled = false; pnlMessage.Visible = false; };
            pnlPassword = Add(this, new Panel(), 420, 250, 300, 130, "");
            pnlPassword.BorderStyle = BorderStyle.FixedSingle;
            pnlPassword.Visible = false;
            Add(pnlPassword, new Label(), 10, 12, 80, 20, "Password");
            txtPassword = Add(pnlPassword, new TextBox(), 90, 10, 190, 22, "");
            txtPassword.PasswordChar = '*';
            txtNewSN = Add(pnlPassword, new TextBox(), 90, 40, 190, 22, "");
            txtNewSN.Visible = false;
            Add(pnlPassword, new Button(), 190, 85, 90, 32, "Close").Click += (s, e) => pnlPassword.Visible = false;

            tmrDevice = new Timer { Interval = 1000 };
            tmrDevice.Tick += (s, e) => Scan_Devices(false);
            FormClosing += (s, e) => { tmrDevice.Enabled = false; tmrShow.Enabled = false; };
        }
    }
}
