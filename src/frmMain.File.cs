using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TeeChart;

namespace TSG
{
    public partial class frmMain
    {
        private List<ulong> Hopping_TX = new List<ulong>();
        private List<ulong> Hopping_Freq = new List<ulong>();
        private List<uint> IQ_TX = new List<uint>();
        private List<uint> IQ = new List<uint>();
        private List<byte> Cal_File_Array = new List<byte>();

        #region Data folders and setting config

        private static readonly string[] Data_Folder = { "\\Calibration", "\\Hardcopy", "\\Setting\\Demo", "\\Offline", "\\Hopping", "\\IQ Modulation\\Analog Modulation", "\\IQ Modulation\\Digital Modulation", "\\IQ Modulation\\Phase Modulation", "\\IQ Modulation\\Low Band Modulation" };

        /// <summary>Creates the program's folders and copies in the files it ships (src/Data) that are not there yet.</summary>
        private void Create_Data_Folders()
        {
            foreach (string Folder in Data_Folder.Select(f => Default_Path + Program_Folder + f).Concat(Setting_PresetPath.Select(f => Default_Path + f)))
            {
                Directory.CreateDirectory(Folder);
            }
            string Shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
            foreach (string Source in Directory.GetFiles(Shipped, "*", SearchOption.AllDirectories))
            {
                string Target = Default_Path + Program_Folder + "\\" + Source.Substring(Shipped.Length + 1).Replace('/', '\\');
                if (!File.Exists(Target))
                {
                    File.Copy(Source, Target);
                }
            }
        }

        /// <summary>The setting config file holds the line "LastSetting,True" or "LastSetting,False".</summary>
        private void Write_Setting_Config_File()
        {
            File.WriteAllText(Default_Path + Setting_Config_File_Path, "LastSetting," + LastSetting + Environment.NewLine);
        }

        private void Read_Setting_Config_File()
        {
            if (File.Exists(Default_Path + Setting_Config_File_Path))
            {
                foreach (string Line in File.ReadAllLines(Default_Path + Setting_Config_File_Path))
                {
                    if (Line.StartsWith("LastSetting,")) bool.TryParse(Line.Substring(12), out LastSetting);
                }
            }
            Button Last_Setting_Button = btnSencond_Function_Button_S3[btnSencond_Function_Button_S3.GetUpperBound(0)];
            if (Return_Switch_Button_Byte(Last_Setting_Button.Text, 0) != Convert.ToInt32(LastSetting))
            {
                Last_Setting_Button.Text = Invert_Switch_Button_Text(Last_Setting_Button.Text);
            }
        }

        #endregion

        #region Dialogs

        private OpenFileDialog OpenFileDialog_Initial(string Path, string Filter)
        {
            OpenFileDialog FilePath = new OpenFileDialog();
            FilePath.InitialDirectory = Path;
            FilePath.Filter = Filter;
            FilePath.RestoreDirectory = false;
            FilePath.FilterIndex = 1;

            return FilePath;
        }

        /// <summary>
        /// The panel's first button takes the shipped demo file; its other file button chooses a
        /// file in Folder, and its value button none. A cancel leaves File_Path empty.
        /// </summary>
        private void Open_File(object sender, string Folder, string Demo_File, ref string File_Path)
        {
            File_Path = "";
            if (((Button)sender).Tag is Value)
            {
                return;
            }
            if (((Button)sender).Name == "0")
            {
                File_Path = Default_Path + Demo_File;
                return;
            }
            OpenFileDialog Open_Dialog = OpenFileDialog_Initial(Default_Path + Folder, "Text File|*.txt");
            if (Open_Dialog.ShowDialog() == DialogResult.OK)
            {
                File_Path = Open_Dialog.FileName.Replace('/', '\\');
            }
        }

        /// <summary>Deletes the files of a folder named Name, whatever their extension.</summary>
        private void DeleteDir(string Folder, string Name)
        {
            foreach (FileInfo Item in new DirectoryInfo(Folder).GetFiles().Where(f => Path.GetFileNameWithoutExtension(f.Name) == Name))
            {
                Item.Delete();
            }
        }

        #endregion

        #region Readers

        /// <summary>
        /// Reads the non-empty lines of a text file, each split on commas into Fields unsigned
        /// numbers from Min to Max; a missing file or a wrong line is shown and refused.
        /// </summary>
        private bool Read_Number_Lines(string Caption, string File_Path, int Fields, ulong Min, ulong Max, List<ulong[]> Lines)
        {
            Lines.Clear();
            string[] Text = File.Exists(File_Path) ? File.ReadAllLines(File_Path) : new string[0];
            for (int Line = 0; Line < Text.Length; Line++)
            {
                if (Text[Line].Trim() == "") continue;
                string[] Field = Text[Line].Split(',');
                ulong[] Number = new ulong[Fields];
                bool Is_Legal = Field.Length == Fields;
                for (int Index = 0; Is_Legal && Index < Fields; Index++)
                {
                    Is_Legal = ulong.TryParse(Field[Index].Trim(), out Number[Index]) && Number[Index] >= Min && Number[Index] <= Max;
                }
                if (!Is_Legal)
                {
                    Show_Message(Caption + ": line " + (Line + 1) + " of " + Return_FileName(File_Path) + " is wrong!");
                    return false;
                }
                Lines.Add(Number);
            }
            if (Lines.Count == 0)
            {
                Show_Message(Caption + ": " + Return_FileName(File_Path) + " holds no data!");
            }
            return Lines.Count != 0;
        }

        /// <summary>A hopping file holds one frequency in Hz a line.</summary>
        private bool Read_Hopping_File(string Caption, string File_Path, ref List<ulong> Hopping)
        {
            List<ulong[]> Lines = new List<ulong[]>();
            bool Is_Read = Read_Number_Lines(Caption, File_Path, 1, Frequency_Min_Value, Frequency_Max_Value, Lines);
            Hopping = Lines.Select(l => l[0]).ToList();
            return Is_Read;
        }

        /// <summary>An analog IQ (raw data) file holds "I,Q" a line, each 0..65535; a sample packs I in its upper 16 bits.</summary>
        private bool Read_Analog_IQ_File(string Caption, string File_Path, ref List<uint> IQ_Data)
        {
            List<ulong[]> Lines = new List<ulong[]>();
            bool Is_Read = Read_Number_Lines(Caption, File_Path, 2, 0, 0xFFFF, Lines);
            IQ_Data = Lines.Select(l => (uint)(l[0] << 16 | l[1])).ToList();
            return Is_Read;
        }

        /// <summary>A calibration file holds the 11 packets of 48 bytes the generator takes; any other file gives nothing.</summary>
        private void Read_Cal_File(string File_Path, ref List<byte> Cal_Data)
        {
            Cal_Data = new List<byte>();
            byte[] Content = File.Exists(File_Path) ? File.ReadAllBytes(File_Path) : new byte[0];
            if (Content.Length == 11 * Cal_Bytes_Per_Packet)
            {
                Cal_Data.AddRange(Content);
            }
        }

        #endregion

        #region Views

        private void Set_Hopping_Table(string File_Path)
        {
            HoppingFile_Path = File_Path;
            Hopping_Freq = File_Path == "" ? new List<ulong>() : new List<ulong>(Hopping_TX);
            lstHopping.Items.Clear();
            for (int Index = 0; Index < Hopping_Freq.Count; Index++)
            {
                lstHopping.Items.Add((Index + 1) + ":  " + Hopping_Freq[Index] + " Hz");
            }
        }

        /// <summary>Clears the IQ data, the pattern, the charts and the IQ file paths.</summary>
        private void Reset_All_IQ_Panel()
        {
            Pattern_Initialize();
            Set_All_Chart("");
            IQPattern_Path = "";
            IQRawData_Path = "";
        }

        /// <summary>
        /// Draws the IQ data just uploaded (IQ_TX) under the name of its file, the pattern view and
        /// the constellation; an empty path clears them.
        /// </summary>
        private void Set_All_Chart(string File_Path)
        {
            IQ = File_Path == "" ? new List<uint>() : new List<uint>(IQ_TX);
            tchIQChart.Header.Text.Clear();
            tchIQChart.Header.Text.Add(Return_FileName(File_Path));
            Set_IQ_Chart(IQ, false, tchIQChart, 16);
            cboPatternGroup.Items.Clear();
            for (int Group = 0; Group * tchPattern.Length < Pattern.PatternIQ.Count / Math.Max(Pattern.PatternLength, 1); Group++)
            {
                cboPatternGroup.Items.Add("Group " + (Group + 1));
            }
            foreach (TChart Pattern_Chart in tchPattern)
            {
                Pattern_Chart.Header.Text.Clear();
                Set_IQ_Chart(new List<uint>(), false, Pattern_Chart, 16);
            }
            if (cboPatternGroup.Items.Count != 0)
            {
                cboPatternGroup.SelectedIndex = 0;
            }
            int Mode = Pattern.PatternIQ.Count != 0 ? (int)eConstellationMode.Pattern : (int)eConstellationMode.IQRawData;
            if (cboConstellationMode.SelectedIndex == Mode)
            {
                cboConstellationMode_SelectedIndexChanged(cboConstellationMode, EventArgs.Empty);
            }
            cboConstellationMode.SelectedIndex = Mode;
        }

        /// <summary>Draws I (the bits above Shift) as series 0 and Q (the bits below) as series 1, as lines or as stairs.</summary>
        private void Set_IQ_Chart(List<uint> IQ_Data, bool Is_Stairs, TChart Chart, int Shift)
        {
            for (int Part = 0; Part < 2; Part++)
            {
                Chart.Series(Part).Clear();
                for (int Index = 0; Index < IQ_Data.Count; Index++)
                {
                    uint Sample = Part == 0 ? IQ_Data[Index] >> Shift : IQ_Data[Index] & ((1u << Shift) - 1);
                    if (Is_Stairs && Index != 0) Chart.Series(Part).AddXY(Index, Chart.Series(Part).Points.Last().Y);
                    Chart.Series(Part).AddXY(Index, Sample);
                }
            }
        }

        /// <summary>Draws each sample as the point (I, Q); a pattern's points each stand alone.</summary>
        private void Set_Constellation_Chart(List<uint> IQ_Data, TChart Chart, bool Is_Pattern)
        {
            Chart.Header.Text.Clear();
            Chart.Header.Text.Add(Is_Pattern ? "Pattern" : "IQ Raw Data");
            Chart.Series(0).Clear();
            foreach (uint Sample in Is_Pattern ? IQ_Data.Distinct() : IQ_Data)
            {
                Chart.Series(0).AddXY(Sample >> 16, Sample & 0xFFFF);
            }
        }

        #endregion
    }
}
