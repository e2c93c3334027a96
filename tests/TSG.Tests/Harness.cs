using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TSG.Tests
{
    /// <summary>
    /// Builds frmMain as Main does, on a thread of its own, with its own data folder and devices
    /// file, shows it and hands it to a test body; private members are reached by reflection.
    /// </summary>
    public class Harness
    {
        public frmMain Form;
        public string Home;
        public string Devices;

        public static void Run(string Device_Lines, Action<Harness> Body)
        {
            Exception Failure = null;
            Thread Ui = new Thread(() =>
            {
                Harness H = new Harness();
                try
                {
                    H.Home = Path.Combine(Path.GetTempPath(), "tsg-" + Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(H.Home);
                    H.Devices = Path.Combine(H.Home, "devices.txt");
                    File.WriteAllText(H.Devices, Device_Lines);
                    Environment.SetEnvironmentVariable("TSG_DEVICES", H.Devices);
                    H.Form = new frmMain();
                    // Each test keeps its files in a folder of its own.
                    H.Set("Default_Path", H.Home);
                    H.Call("Create_Data_Folders");
                    H.Call("Read_Setting_Config_File");
                    H.Form.StartPosition = FormStartPosition.Manual;
                    H.Form.Location = System.Drawing.Point.Empty;
                    H.Form.Show();
                    H.Pump();
                    Body(H);
                }
                catch (Exception e)
                {
                    Failure = e;
                }
                finally
                {
                    if (H.Form != null) H.Form.Close();
                }
            });
            Ui.SetApartmentState(ApartmentState.STA);
            Ui.Start();
            Ui.Join();
            if (Failure != null) throw new Exception(Failure.Message, Failure);
        }

        public void Pump()
        {
            for (int i = 0; i < 5; i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>Rewrites the devices file and lets the program enumerate, as its timer does.</summary>
        public void Plug(string Device_Lines)
        {
            File.WriteAllText(Devices, Device_Lines);
            Call("Scan_Devices", false);
            Pump();
        }

        private static FieldInfo Field(string Name)
        {
            return typeof(frmMain).GetField(Name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
        }

        public T Get<T>(string Name) { return (T)Field(Name).GetValue(Form); }

        public void Set(string Name, object Value) { Field(Name).SetValue(Form, Value); }

        public object Call(string Name, params object[] Args)
        {
            MethodInfo Method = typeof(frmMain).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .First(m => m.Name == Name && m.GetParameters().Length == Args.Length);
            try { return Method.Invoke(Form, Args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        public Button[] Buttons(string Name) { return Get<Button[]>(Name); }

        public T Control<T>(string Name) { return Get<T>(Name); }

        /// <summary>The simulated device of a serial in this test's devices file.</summary>
        public T Device<T>(string Serial) where T : API.Device
        {
            return API.USB.Present.OfType<T>().First(d => d.Serial_Number == Serial);
        }

        /// <summary>Clicks a function button by its index, so its panel shows.</summary>
        public void Show_Function(int Index)
        {
            Buttons("btnFunction")[Index].PerformClick();
            Pump();
        }

        /// <summary>Opens a value button's input box, types the text on the keypad and commits it with unit key Unit_Index.</summary>
        public void Enter(Button Value_Button, string Text, int Unit_Index)
        {
            Value_Button.PerformClick();
            TextBox Input = Control<TextBox>("txtInput");
            Input.SelectAll();
            Input.SelectedText = "";
            Button[] Keys = Buttons("btnKey");
            foreach (char Key in Text)
            {
                string Code = Key == '.' ? "190" : Key == '-' ? "189" : ((int)Key).ToString();
                Keys.First(k => k.Name == Code).PerformClick();
            }
            Buttons("btnEnter")[Unit_Index].PerformClick();
            Pump();
        }

        /// <summary>
        /// Answers the dialogs that open next, in order: a file dialog gets the path typed in and
        /// is opened or saved, a folder dialog or a message box is confirmed (its path is unused).
        /// </summary>
        public void Answer_Dialogs(params string[] Paths)
        {
            Queue<string> Left = new Queue<string>(Paths);
            HashSet<Form> Answered = new HashSet<Form>();
            System.Windows.Forms.Timer Answer = new System.Windows.Forms.Timer { Interval = 100 };
            Answer.Tick += (s, e) =>
            {
                Form Dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != Form && !Answered.Contains(f));
                if (Dialog == null) return;
                Answered.Add(Dialog);
                string File_Path = Left.Dequeue();
                if (Left.Count == 0) Answer.Stop();
                ComboBox Name_Box = Dialog.Controls.OfType<ComboBox>().FirstOrDefault(c => c.Text == "");
                if (Name_Box != null) Name_Box.Text = File_Path;
                Dialog.Controls.OfType<Button>().First(b => new[] { "Open", "Save", "OK" }.Contains(b.Text.Replace("&", ""))).PerformClick();
            };
            Answer.Start();
        }

        public string Message { get { return Control<Label>("lblMessage").Text; } }

        public const string Generator = "TSG SG62800001\n";
        public const string Analyzer = "TSA SA41800001\n";
        public const string Attenuator = "ATT ATT1000001\n";
    }
}
