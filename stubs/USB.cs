// Stand-in for the Win32 USB/HID calls (SetupDi enumeration, CreateFile, WriteFile, ReadFile) and,
// behind them, the instruments. The devices present are the lines "KIND SERIAL" (KIND = TSG, TSA
// or ATT) of the file named by the environment variable TSG_DEVICES, read again at every
// enumeration, so editing the file plugs and unplugs a device. A frame is 65 bytes: [0] report ID,
// [1] ExID, [2] command ID, [3] [4] SubID low and high, [5] data length, [6..] data; the answer
// comes back in the same frame, with command ID 0xFF when the device refuses it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace API
{
    public abstract class Device
    {
        public string Serial_Number;
        public IntPtr Handle;
        public byte[] Answer;

        /// <summary>Takes one frame and leaves its answer, or returns false to refuse it.</summary>
        public abstract bool Receive(byte[] Frame);

        protected static ulong Read_Number(byte[] Data, int Offset, int Length)
        {
            ulong Number = 0;
            for (int i = Length - 1; i >= 0; i--)
            {
                Number = (Number << 8) | Data[Offset + i];
            }
            return Number;
        }
    }

    /// <summary>
    /// The generator: keeps the 35 configuration bytes (mode word, frequency, step, points,
    /// period, width, delay, pulse number, amplitude, IQ step count) and the array uploads.
    /// </summary>
    public class Generator : Device
    {
        public const int Config_Length = 35;
        public byte[] Config = new byte[Config_Length];
        public Dictionary<byte, List<byte[]>> Arrays = new Dictionary<byte, List<byte[]>>();

        // Option -> bits of the mode word (bytes 0 and 1) it sets.
        private static readonly Dictionary<int, ushort> Mode_Bits = new Dictionary<int, ushort>
        {
            { 0, 0x0007 }, { 1, 0x0008 }, { 6, 0x0030 }, { 7, 0x3000 }, { 9, 0x8000 }, { 11, 0x4000 }, { 12, 0x0040 }
        };
        // Option -> ranges (start, length) of the configuration bytes it sets. Option 10 is the
        // frequency with the ATT90dB switch, which also takes the raised amplitude.
        private static readonly Dictionary<int, int[]> Byte_Ranges = new Dictionary<int, int[]>
        {
            { 2, new[] { 2, 14 } }, { 10, new[] { 2, 14, 29, 2 } }, { 3, new[] { 16, 13 } }, { 4, new[] { 29, 2 } }, { 5, new[] { 31, 4 } }
        };

        public ulong Frequency { get { return Read_Number(Config, 2, 8); } }
        public short Amplitude { get { return (short)Read_Number(Config, 29, 2); } }
        public bool RF_On { get { return (Config[1] & 0x80) != 0; } }

        public override bool Receive(byte[] Frame)
        {
            byte Command = Frame[2];
            int SubID = Frame[3] | (Frame[4] << 8);
            Answer = (byte[])Frame.Clone();
            if (Command == 1)
            {
                if (SubID == 0x7FFF)
                {
                    if (Frame[5] != Config_Length) return false;
                    Array.Copy(Frame, 6, Config, 0, Config_Length);
                }
                else if (Mode_Bits.ContainsKey(SubID))
                {
                    ushort Mask = Mode_Bits[SubID];
                    ushort Mode = (ushort)((Config[0] | (Config[1] << 8)) & ~Mask | ((Frame[6] | (Frame[7] << 8)) & Mask));
                    Config[0] = (byte)(Mode & 0xFF);
                    Config[1] = (byte)(Mode >> 8);
                }
                else if (Byte_Ranges.ContainsKey(SubID))
                {
                    int[] Ranges = Byte_Ranges[SubID];
                    for (int i = 0; i < Ranges.Length; i += 2)
                    {
                        Array.Copy(Frame, 6 + Ranges[i], Config, Ranges[i], Ranges[i + 1]);
                    }
                }
                else return false;
                return true;
            }
            if (Command == 2)
            {
                Answer[5] = Config_Length;
                Array.Copy(Config, 0, Answer, 6, Config_Length);
                return true;
            }
            if (Command >= 4 && Command <= 7)
            {
                // Packets come in order from index 0; the last one may come twice, which
                // finishes the upload.
                int Index = SubID & 0x7FFF;
                if (!Arrays.ContainsKey(Command) || Index == 0) Arrays[Command] = new List<byte[]>();
                List<byte[]> Packets = Arrays[Command];
                byte[] Data = new byte[Frame[5]];
                Array.Copy(Frame, 6, Data, 0, Data.Length);
                if (Index == Packets.Count) Packets.Add(Data);
                else if (Index != Packets.Count - 1) return false;
                return true;
            }
            return false;
        }
    }

    /// <summary>The attenuator: three stage values, read with command 3 and set with command 1.</summary>
    public class Attenuator : Device
    {
        public byte Switch;
        public byte[] Stages = new byte[3];

        /// <summary>The attenuation in dB: stage 1, plus stages 2 and 3 at double weight where the serial has them.</summary>
        public int Total
        {
            get
            {
                string Kind = Serial_Number.Substring(5, 5);
                if (Kind == "00003") return Stages[0];
                if (Kind == "00002") return Stages[0] + Stages[1] * 2;
                if (Kind == "00001") return Stages[0] + Stages[1] * 2 + Stages[2] * 2;
                return 0;
            }
        }

        public override bool Receive(byte[] Frame)
        {
            Answer = (byte[])Frame.Clone();
            if (Frame[2] == 3)
            {
                Answer[5] = 6;
                Answer[6] = Switch;
                Array.Copy(Stages, 0, Answer, 9, 3);
                return true;
            }
            if (Frame[2] == 1)
            {
                Switch = Frame[6];
                Array.Copy(Frame, 9, Stages, 0, 3);
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// The analyzer: command 8 with an 8-byte frequency reads the level there, in 0.1 dBm as a
    /// signed 16-bit number: the output of a generator whose RF is on at that frequency (minus its
    /// amplitude setting in dB), less the attenuators, or the noise floor.
    /// </summary>
    public class Analyzer : Device
    {
        public const short Noise_Floor = -1000;

        public override bool Receive(byte[] Frame)
        {
            if (Frame[2] != 8) return false;
            ulong Frequency = Read_Number(Frame, 6, 8);
            int Level = Noise_Floor;
            foreach (Generator Source in USB.Present.OfType<Generator>().Where(g => g.RF_On && g.Frequency == Frequency))
            {
                int Attenuation = USB.Present.OfType<Attenuator>().Sum(a => a.Total);
                Level = Math.Max(Level, -(Source.Amplitude + Attenuation) * 10);
            }
            Answer = (byte[])Frame.Clone();
            Answer[5] = 2;
            Answer[6] = (byte)(Level & 0xFF);
            Answer[7] = (byte)((Level >> 8) & 0xFF);
            return true;
        }
    }

    public static class USB
    {
        private static readonly Dictionary<string, Device> Known = new Dictionary<string, Device>();

        /// <summary>The devices that the devices file lists now.</summary>
        public static List<Device> Present
        {
            get
            {
                List<Device> Devices = new List<Device>();
                string List_File = Environment.GetEnvironmentVariable("TSG_DEVICES");
                if (string.IsNullOrEmpty(List_File) || !File.Exists(List_File)) return Devices;
                foreach (string Line in File.ReadAllLines(List_File))
                {
                    string[] Part = Line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (Part.Length != 2 || Part[1].Length < 10) continue;
                    string Key = List_File + " " + Part[0].ToUpperInvariant() + " " + Part[1];
                    if (!Known.ContainsKey(Key))
                    {
                        Device Made = Part[0].ToUpperInvariant() == "TSG" ? new Generator() : Part[0].ToUpperInvariant() == "TSA" ? (Device)new Analyzer() : Part[0].ToUpperInvariant() == "ATT" ? new Attenuator() : null;
                        if (Made == null) continue;
                        Made.Serial_Number = Part[1];
                        Made.Handle = new IntPtr(Known.Count + 1);
                        Known[Key] = Made;
                    }
                    Devices.Add(Known[Key]);
                }
                return Devices;
            }
        }

        /// <summary>Serial numbers and handles of the devices of one kind (TSG, TSA or ATT) present now.</summary>
        public static List<KeyValuePair<string, IntPtr>> Find_Devices(string Kind)
        {
            Type Wanted = Kind == "TSG" ? typeof(Generator) : Kind == "TSA" ? typeof(Analyzer) : typeof(Attenuator);
            return Present.Where(d => d.GetType() == Wanted).Select(d => new KeyValuePair<string, IntPtr>(d.Serial_Number, d.Handle)).ToList();
        }

        public static Device Find_Device(IntPtr hFile)
        {
            return Present.FirstOrDefault(d => d.Handle == hFile);
        }

        public static bool WriteFile(IntPtr hFile, byte[] lpBuffer, uint nNumberOfBytesToWrite, ref uint lpNumberOfBytesWritten, IntPtr lpOverlapped)
        {
            Device Target = Find_Device(hFile);
            if (Target == null) return false;
            if (!Target.Receive(lpBuffer))
            {
                Target.Answer = (byte[])lpBuffer.Clone();
                Target.Answer[2] = 0xFF;
            }
            lpNumberOfBytesWritten = nNumberOfBytesToWrite;
            return true;
        }

        public static bool ReadFile(IntPtr hFile, byte[] lpBuffer, uint nNumberOfBytesToRead, ref uint lpNumberOfBytesRead, IntPtr lpOverlapped)
        {
            Device Source = Find_Device(hFile);
            if (Source == null || Source.Answer == null) return false;
            lpNumberOfBytesRead = (uint)Math.Min(nNumberOfBytesToRead, Source.Answer.Length);
            Array.Copy(Source.Answer, lpBuffer, lpNumberOfBytesRead);
            Source.Answer = null;
            return true;
        }
    }
}
