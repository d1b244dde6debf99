// Stand-in for the EC2726 electricity meter, which does not exist here. It answers the program's
// frames on a serial line from its own state: a memory image, the five energy totals, the ROM
// version, a clock that runs from the time it was set, and the display mode. It answers only
// inside a session ("USt. Dol;" until 73 73) and never a frame whose last byte is not the XOR of
// the others. It prints each frame it gets and what it did.
// Run: mono MeterStandIn.exe PORT DATAFILE   (the data file: stubs/meter.txt)
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Text;

namespace EC2726.Stubs
{
    public class Meter2726
    {
        public byte[] Memory = new byte[0x10000];
        public uint[] Totals = new uint[5];
        public byte Rom = 0x23;
        public byte Mode;
        // An unset clock (a meter whose clock was lost) answers FF for every clock byte.
        public bool ClockUnset;
        public TextWriter Log = Console.Out;
        private DateTime clock = DateTime.Now;
        private Stopwatch sinceSet = Stopwatch.StartNew();
        private bool session;

        public Meter2726()
        {
            // Unwritten memory reads 0xFF, which the program shows as an empty entry.
            for (int i = 0; i < Memory.Length; i++)
            {
                Memory[i] = 0xFF;
            }
        }

        public DateTime Clock
        {
            get { return clock + sinceSet.Elapsed; }
            set { clock = value; sinceSet.Restart(); ClockUnset = false; }
        }

        /// <summary>
        /// Data file lines: "clock YYYY-MM-DD HH:MM:SS", "rom BCD", "totals T0 T1 T2 T3 T4" (Wh,
        /// decimal), "mem ADDR BYTE ..." (hex); '#' starts a comment.
        /// </summary>
        public void Load(string path)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                string[] w = line.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0)
                {
                    continue;
                }
                switch (w[0])
                {
                    case "clock":
                        Clock = DateTime.ParseExact(w[1] + " " + w[2], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                        break;
                    case "rom":
                        Rom = Convert.ToByte(w[1], 16);
                        break;
                    case "totals":
                        for (int i = 0; i < 5; i++)
                        {
                            Totals[i] = uint.Parse(w[i + 1]);
                        }
                        break;
                    case "mem":
                        int address = Convert.ToInt32(w[1], 16);
                        for (int i = 2; i < w.Length; i++)
                        {
                            Memory[address + i - 2] = Convert.ToByte(w[i], 16);
                        }
                        break;
                    default:
                        throw new FormatException("Неизвестная строка: " + line);
                }
            }
        }

        /// <summary>
        /// The reply to one frame, or null where the meter keeps silent.
        /// </summary>
        public virtual byte[] Answer(byte[] f)
        {
            byte xor = 0;
            for (int i = 0; i + 1 < f.Length; i++)
            {
                xor ^= f[i];
            }
            if (f.Length < 2 || xor != f[f.Length - 1])
            {
                return Done(f, "неверная контрольная сумма, ответа нет", null);
            }
            if (Encoding.ASCII.GetString(f) == "USt. Dol;")
            {
                session = true;
                return Done(f, "сеанс открыт", new byte[] { 0x55, 0x55 });
            }
            if (!session)
            {
                return Done(f, "сеанс не открыт, ответа нет", null);
            }
            switch (f[0])
            {
                case 0x73:
                    session = false;
                    return Done(f, "сеанс закрыт", new byte[] { 0x73, 0x73 });
                case 0x74:
                    return Done(f, "чтение часов", ClockFrame(f[1]));
                case 0x77:
                    DateTime now = Clock;
                    if (f[1] == 0x01)
                    {
                        Clock = new DateTime(2000 + FromBcd(f[4]), FromBcd(f[3]), FromBcd(f[2])) + now.TimeOfDay;
                    }
                    else
                    {
                        Clock = now.Date + new TimeSpan(FromBcd(f[4]), FromBcd(f[3]), FromBcd(f[2]));
                    }
                    return Done(f, "часы установлены: " + Clock.ToString("yyyy-MM-dd HH:mm:ss"), ClockFrame(f[1]));
                case 0x72:
                    int address = f[1] | f[2] << 8;
                    return Done(f, "чтение памяти " + address.ToString("X4"), WithXor(0x72, f[1], f[2], Memory[address]));
                case 0x66:
                    uint v = Totals[f[1]];
                    return Done(f, "чтение накопления " + f[1], WithXor(0x66, f[1], (byte)v, (byte)(v >> 8), (byte)(v >> 16), (byte)(v >> 24)));
                case 0x76:
                    return Done(f, "чтение версии ПЗУ", WithXor(0x76, Rom, 0x00));
                case 0x5A:
                    Mode = f[1];
                    return Done(f, "режим индикации: " + ModeName(), null);
            }
            return Done(f, "неизвестная команда, ответа нет", null);
        }

        private string ModeName()
        {
            switch (Mode)
            {
                case 0x00: return "обычный";
                case 0x01: return "тест индикации";
                case 0x02: return "метки таймера";
                case 0x04: return "отображение секунд";
            }
            return Mode.ToString("X2");
        }

        // The reply to 74 01 (date: day, month, year) or 74 00 (time: second, minute, hour), in BCD.
        private byte[] ClockFrame(byte type)
        {
            DateTime t = Clock;
            if (ClockUnset)
            {
                return WithXor(0x74, type, 0xFF, 0xFF, 0xFF, 0x00);
            }
            if (type == 0x01)
            {
                return WithXor(0x74, type, ToBcd(t.Day), ToBcd(t.Month), ToBcd(t.Year % 100), 0x00);
            }
            return WithXor(0x74, type, ToBcd(t.Second), ToBcd(t.Minute), ToBcd(t.Hour), 0x00);
        }

        private static byte ToBcd(int value)
        {
            return (byte)(value / 10 * 16 + value % 10);
        }

        private static int FromBcd(byte value)
        {
            return (value >> 4) * 10 + (value & 0x0F);
        }

        private static byte[] WithXor(params byte[] bytes)
        {
            byte[] frame = new byte[bytes.Length + 1];
            bytes.CopyTo(frame, 0);
            foreach (byte b in bytes)
            {
                frame[bytes.Length] ^= b;
            }
            return frame;
        }

        private byte[] Done(byte[] frame, string action, byte[] reply)
        {
            Log.WriteLine("<< {0}  {1}{2}", Hex(frame), action, reply == null ? "" : "  >> " + Hex(reply));
            return reply;
        }

        private static string Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        /// <summary>
        /// Serves the line until it closes. The program sends a frame, then pauses 110 ms, so a
        /// frame ends where the line stays quiet for 30 ms.
        /// </summary>
        public void Serve(SerialPort port)
        {
            byte[] buffer = new byte[256];
            while (true)
            {
                port.ReadTimeout = SerialPort.InfiniteTimeout;
                int count = port.Read(buffer, 0, buffer.Length);
                port.ReadTimeout = 30;
                try
                {
                    while (count < buffer.Length)
                    {
                        count += port.Read(buffer, count, buffer.Length - count);
                    }
                }
                catch (TimeoutException)
                {
                }
                byte[] frame = new byte[count];
                Array.Copy(buffer, frame, count);
                byte[] reply;
                try
                {
                    reply = Answer(frame);
                }
                catch (IndexOutOfRangeException)
                {
                    reply = Done(frame, "неполная команда, ответа нет", null);
                }
                if (reply != null)
                {
                    port.Write(reply, 0, reply.Length);
                }
            }
        }

        static void Main(string[] args)
        {
            Meter2726 meter = new Meter2726();
            meter.Load(args[1]);
            SerialPort port = new SerialPort(args[0], 4800);
            port.Open();
            Console.WriteLine("Счетчик ЕС2726 (стенд) на " + args[0]);
            meter.Serve(port);
        }
    }
}
