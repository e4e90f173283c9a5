// Stand-in for the two boards ModuleCali drives, which this machine lacks: the 6414 PG power board
// and the J calibration board, wired together, each answering on its own serial line.
// Usage: mono Rig.exe <power board line> <J board line>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace Rig
{
    class Channel
    {
        public bool On;
        public ushort PreDA, Dac;
        // 线性物理：真实输出 mV = Gain * Dac + Offset；负载电流 AD = (I - CurrentOffset) / CurrentGain
        public float Gain, Offset, CurrentGain, CurrentOffset;
        // (子通道, 量程) -> K, B
        public Dictionary<(int, int), (float K, float B)> KB = new Dictionary<(int, int), (float, float)>();

        public (float K, float B) GetKB(int sub, int range)
        {
            if (KB.TryGetValue((sub, range), out var kb)) return kb;
            // 未写入前的标称值
            switch (range)
            {
                case 0: return (Program.NominalGain, 0);
                case 1: return (Program.NominalCurrentGain, 0);
                default: return (1 / Program.NominalGain, 0);
            }
        }
    }

    class Program
    {
        public const float NominalGain = 0.25f, NominalCurrentGain = 0.1f;
        const int VoltageRange = 0, BigRange = 1, _2ndDAC = 3;

        static readonly object sync = new object();
        static readonly Channel[] channels = Enumerable.Range(0, 10).Select(c => new Channel
        {
            Gain = NominalGain * (1 + (c - 4.5f) * 0.004f),
            Offset = c * 7 % 31 - 15,
            CurrentGain = NominalCurrentGain * (1 - (c - 4.5f) * 0.003f),
            CurrentOffset = c % 3 - 1,
        }).ToArray();
        // J板寄存器：0 通道，1 电流DA，2 校准类型
        static readonly uint[] jRegisters = new uint[8];

        static void Main(string[] args)
        {
            new Thread(() => Serve(args[0], PowerReply)) { IsBackground = true }.Start();
            Serve(args[1], JReply);
        }

        static FileStream OpenLine(string path)
        {
            return new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
        }

        static Channel OnChannel()
        {
            return channels.FirstOrDefault(c => c.On);
        }

        static float TrueVoltage(Channel c)
        {
            return c.On ? c.Gain * c.Dac + c.Offset : 0;
        }

        /// <summary>J板拉的负载电流 mA：选了电流类型时跟随寄存器1，从打开的通道流出</summary>
        static float LoadCurrent(Channel c)
        {
            bool currentType = jRegisters[2] == 1 || jRegisters[2] == 2;
            return currentType && c == OnChannel() ? jRegisters[1] / 10f : 0;
        }

        static ushort Code(double value)
        {
            return (ushort)Math.Max(0, Math.Min(ushort.MaxValue, Math.Round(value)));
        }

        /// <summary>服务一条线：收到的字节交给 nextReply，每个应答一次写出</summary>
        static void Serve(string path, Func<List<byte>, byte[]> nextReply)
        {
            using (var line = OpenLine(path))
            {
                var pending = new List<byte>();
                var buffer = new byte[512];
                while (true)
                {
                    int n = line.Read(buffer, 0, buffer.Length);
                    if (n <= 0) { Thread.Sleep(10); continue; }
                    pending.AddRange(buffer.Take(n));
                    byte[] reply;
                    while ((reply = nextReply(pending)) != null)
                    {
                        line.Write(reply, 0, reply.Length);
                        line.Flush();
                    }
                }
            }
        }

        // ---------------------------------------------------------------- 电源板
        static byte[] PowerReply(List<byte> pending)
        {
            byte[] frame = TakeFrame(pending);
            return frame == null ? null : Answer(frame);
        }

        /// <summary>取出一帧：0x68 0x01 命令 序号 长度(低,高) 数据 和校验 0x16；校验或帧尾错误的丢弃</summary>
        static byte[] TakeFrame(List<byte> pending)
        {
            while (pending.Count >= 6)
            {
                int total = (pending[4] | pending[5] << 8) + 8;
                if (pending[0] != 0x68 || pending[1] != 0x01) { pending.RemoveAt(0); continue; }
                if (pending.Count < total) return null;
                byte[] frame = pending.Take(total).ToArray();
                byte sum = (byte)frame.Take(total - 2).Sum(b => b);
                if (frame[total - 2] != sum || frame[total - 1] != 0x16)
                {
                    Console.WriteLine("PWR 帧错误 {0}", BitConverter.ToString(frame));
                    pending.RemoveAt(0);
                    continue;
                }
                pending.RemoveRange(0, total);
                return frame;
            }
            return null;
        }

        static byte[] Answer(byte[] frame)
        {
            byte cmd = frame[2];
            byte[] data = frame.Skip(6).Take(frame.Length - 8).ToArray();
            var payload = new List<byte> { 0 };
            string text;
            lock (sync)
                text = Handle(cmd, data, payload);
            Console.WriteLine("PWR 0x{0:X2} {1}", cmd, text);

            var reply = new List<byte> { 0x68, 0x01, (byte)(cmd + 0x60), frame[3], (byte)payload.Count, (byte)(payload.Count >> 8) };
            reply.AddRange(payload);
            reply.Add((byte)reply.Sum(b => b));
            reply.Add(0x16);
            return reply.ToArray();
        }

        static string Handle(byte cmd, byte[] data, List<byte> payload)
        {
            int index = cmd == 0x30 ? data[0] & 0x3f : data.Length > 0 ? data[0] : 0;
            bool channelCmd = cmd == 0x30 || cmd == 0x31 || cmd == 0x32 || cmd == 0x53;
            if (channelCmd && index >= channels.Length)
            {
                payload[0] = 1;
                return string.Format("通道{0}不存在", index);
            }
            Channel c = channelCmd ? channels[index] : null;
            switch (cmd)
            {
                case 0x30: // WriteCalibrationREG
                    c.On = (data[0] & 0xc0) == 0xc0;
                    c.PreDA = BitConverter.ToUInt16(data, 2);
                    c.Dac = BitConverter.ToUInt16(data, 4);
                    return string.Format("通道{0} {1} PreDA={2} 2ndDA={3} 输出={4}mV", index, c.On ? "打开" : "关闭", c.PreDA, c.Dac, TrueVoltage(c));
                case 0x53: // WriteVoltage
                    short mV = BitConverter.ToInt16(data, 2);
                    var kb = c.GetKB(0, _2ndDAC);
                    c.On = data[1] != 0;
                    c.Dac = Code(kb.K * mV + kb.B);
                    return string.Format("通道{0} {1} 设置{2}mV 2ndDA={3} 输出={4}mV", index, c.On ? "打开" : "关闭", mV, c.Dac, TrueVoltage(c));
                case 0x32: // WriteCalibrationKB
                    c.KB[(data[1], data[2])] = (BitConverter.ToSingle(data, 3), BitConverter.ToSingle(data, 7));
                    return string.Format("通道{0} 子通道{1} 量程{2} K={3} B={4}", index, data[1], data[2], c.KB[(data[1], data[2])].K, c.KB[(data[1], data[2])].B);
                case 0x31: // ReadCaliChannelInfo
                    float v = TrueVoltage(c), i = LoadCurrent(c);
                    ushort adV = Code((v - c.Offset) / c.Gain), adC = Code((i - c.CurrentOffset) / c.CurrentGain);
                    var values = new List<ushort> { c.PreDA, c.PreDA, c.PreDA, c.PreDA };
                    values.AddRange(Enumerable.Repeat(adV, 4));
                    values.AddRange(Enumerable.Range(0, 4).Select(sub => Code(c.GetKB(sub, VoltageRange).K * adV + c.GetKB(sub, VoltageRange).B)));
                    values.AddRange(Enumerable.Repeat(adC, 4));
                    values.AddRange(Enumerable.Range(0, 4).Select(sub => Code(c.GetKB(sub, BigRange).K * adC + c.GetKB(sub, BigRange).B)));
                    foreach (ushort value in values) payload.AddRange(BitConverter.GetBytes(value));
                    return string.Format("读通道{0} 输出={1}mV AD={2} 回读={3}mV 电流={4}mA AD={5} 回读={6}mA", index, v, adV, values[8], i, adC, values[16]);
                case 0x54: // ReadAllVoltageCurrentAlarm
                    payload.AddRange(new byte[7]);
                    foreach (Channel ch in channels)
                    {
                        payload.AddRange(BitConverter.GetBytes(TrueVoltage(ch)));
                        payload.AddRange(BitConverter.GetBytes(LoadCurrent(ch)));
                    }
                    return "读全部电压电流";
                default:
                    return "OK";
            }
        }

        // ---------------------------------------------------------------- J板
        /// <summary>一行请求，应答一行</summary>
        static byte[] JReply(List<byte> pending)
        {
            int end = pending.IndexOf((byte)'\n');
            if (end < 0) return null;
            string request = System.Text.Encoding.ASCII.GetString(pending.GetRange(0, end).ToArray()).Trim();
            pending.RemoveRange(0, end + 1);
            string answer;
            lock (sync)
                answer = JAnswer(request.Split(' '));
            Console.WriteLine("J {0} -> {1}", request, answer);
            return System.Text.Encoding.ASCII.GetBytes(answer + "\n");
        }

        static string JAnswer(string[] request)
        {
            uint address;
            if (request.Length < 2 || !uint.TryParse(request[1], out address) || address >= jRegisters.Length) return "ERR";
            if (request[0] == "W" && request.Length == 3 && uint.TryParse(request[2], out jRegisters[address])) return "OK";
            if (request[0] != "R") return "ERR";
            if (address != 6) return jRegisters[address].ToString();

            // 寄存器6：测量打开的电源板通道
            Channel c = OnChannel();
            float value = 0;
            if (c != null)
            {
                switch (jRegisters[2])
                {
                    case 0: value = TrueVoltage(c); break;
                    case 1: value = LoadCurrent(c) / 1000; break;
                    case 2: value = LoadCurrent(c); break;
                }
            }
            return value.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}
