/*
 * Drives a power board over a serial port with a framed request/reply protocol: it sends voltage,
 * enable, calibration and EEPROM commands and decodes status and channel readings. Callers first
 * open the port with InitPort. Each public command packs a parameter block and passes it to
 * WriteWithACK, which sends it through Write, waits, then reads the reply through Read, for up to
 * four attempts. Read checks the echoed command and length, then DeCodePack either tests a status
 * byte or fills channelInfo or the private boardStatus. Connected raises PropertyChanged on every
 * assignment.
 */
using CommonLib;
using CommonLib.LOG;
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Threading;
using System.Linq.Expressions;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;

namespace ModuleCali
{
    public class PowerBoard : INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so every instance shares one port list, filled by the first constructor call.
        /// </summary>
        public static string[] Ports { get; private set; }

        const byte Header = 0x68;

        const byte ID = 0x01;
        const byte Tailer = 0x16;

        /// <summary>
        /// Byte offsets within a frame: header, ID, command, sequence number, two length bytes (low
        /// then high), then the data block, followed by a checksum and the tail byte.
        /// </summary>
        const int CmdPos = 2;
        const int SEQPos = 3;
        const int LenPos = 4;
        const int DataPos = 6;

        /// <summary>
        /// When true, Write and Read log every frame as hex; it starts false and nothing here sets
        /// it.
        /// </summary>
        bool EnLog = false;

        bool m_Connected = false;

        SerialPort serialPort = new SerialPort();
        /// <summary>
        /// Incremented once per Write, including retries, and wraps from 255 to 0 because it is a
        /// byte.
        /// </summary>
        byte SEQNo = 0;

        /// <summary>
        /// A reply carries the request's value plus 0x60 in its command byte; Read subtracts 0x60
        /// before matching.
        /// </summary>
        public enum Command : byte
        {
            SetFirmInfo = 0x41,
            FirmPackage = 0x42,
            FirmWareUpdateEnd = 0x43,

            WritePreVoltage = 0x50,
            WriteEnSubChannel = 0x51,
            WriteWarnAndCompensation = 0x52,
            WriteVoltage = 0x53,
            ReadAllVoltageCurrentAlarm = 0x54,
            ReadAlarmVoltageCurrent = 0x55,
            WriteResetCmd = 0x56,
            GetVer1 = 0x57,
            SetVoltageErr = 0x58,
            ReadPreVoltage = 0x59,
            SAVE_PROTECT_SETTING = 0x24,

            ReadCalibrationKB = 0x2f,
            WriteCalibrationREG = 0x30,
            ReadCaliChannelInfo = 0x31,
            WriteCalibrationKB = 0x32,
            WriteEEPromParam = 0x28,
        }

        public ChannelInfo6414 channelInfo { get; private set; } = new ChannelInfo6414();

        public enum Range : byte
        {
            VoltageRange = 0,
            BigRange = 1,
            _1stDAC = 2,
            _2ndDAC = 3,
        }


        BoardStatus boardStatus = new BoardStatus(1);

        /// <summary>
        /// The second four flag constants reuse the bit values of the first four, so which name
        /// applies depends on the status byte being tested.
        /// </summary>
        public struct BoardStatus
        {
            public const byte OCP = 0x01;
            public const byte UCP = 0x02;
            public const byte OVP = 0x04;
            public const byte UVP = 0x08;
            public const byte OFP = 0x01;
            public const byte UFP = 0x02;
            public const byte ODP = 0x04;
            public const byte UDP = 0x08;

            public float[] Voltage;
            public float[] Current;
            public byte[] CVProtectStatus;
            public byte[] TEStatus;
            public float[] IDVoltage;

            /// <summary>
            /// The parameter is ignored; it exists only so the arrays can be allocated in a struct
            /// constructor. Voltage and Current hold 12 entries, enough for the 10 channels the
            /// decoder fills.
            /// </summary>
            public BoardStatus(int i)
            {
                IDVoltage = new float[4];
                TEStatus = new byte[2];
                CVProtectStatus = new byte[14];
                Current = new float[12];
                Voltage = new float[12];
            }
        }

        /// <summary>
        /// Its member count, 10, sets how many voltage/current pairs DeCodeAllVoltageCurrentAlarm
        /// reads, so adding a member changes the reply layout the decoder expects.
        /// </summary>
        public enum PowerChannel
        {
            ELVDD0,
            ELVSS0,
            VCI,
            VEXT4,
            VDDIO,
            VEXT1,
            AVDD,
            VEXT2,
            VPP,
            VEXT3,
        }

        /// <summary>
        /// Enumerates ports only while Ports is null, so later instances reuse the first list even
        /// if ports have since appeared or vanished.
        /// </summary>
        public PowerBoard()
        {
            if (Ports == null)
                Ports = System.IO.Ports.SerialPort.GetPortNames();
        }

        public void Disconnect()
        {
            // Connected is re-read from IsOpen rather than set to false, so listeners see whatever
            // state the port actually reports.
            serialPort.Close();
            Connected = serialPort.IsOpen;
        }

        public bool Connected
        {
            get
            {
                return m_Connected;
            }
            set
            {
                m_Connected = value;
                OnPropertyChanged("Connected");
            }
        }


        public bool InitPort(string PortName)
        {
            // Returns true at once when already connected, so a different PortName is ignored
            // until Disconnect is called.
            if (Connected) return Connected;
            serialPort = new SerialPort();
            serialPort.PortName = PortName;
            serialPort.Parity = Parity.None;
            serialPort.StopBits = StopBits.One;
            serialPort.Handshake = Handshake.None;
            serialPort.BaudRate = 115200;
            serialPort.DataBits = 8;
            // The 50 ms timeout bounds the single Read call that Read makes for each reply.
            serialPort.ReadTimeout = 50;
            serialPort.NewLine = "\r";
            // Open is not wrapped in a try, so a busy or missing port throws to the caller and
            // Connected keeps its previous value.
            serialPort.Open();

            Connected = serialPort.IsOpen;
            return Connected;
        }

        public bool WritePowerVoltage(int Index, bool En, Int16 Voltage, Int16 VoltageOVP = 0, Int16 VoltageUVP = 0, Int16 CurrentOCP = 0, Int16 CurrentUCP = 0)
        {
            bool OK = false;

            Command cmd = Command.WriteVoltage;
            // Layout: channel index, enable byte (0x0F or 0), then five Int16 values in machine
            // byte order: voltage, OVP, UVP, OCP, UCP, filling all 12 bytes.
            byte[] CmdParam = new byte[12];
            int pos = 0;
            CmdParam[pos++] = (byte)Index;
            CmdParam[pos++] = (byte)(En ? 0xf : 0);
            byte[] tmp = BitConverter.GetBytes(Voltage);
            Array.Copy(tmp, 0, CmdParam, pos, 2);
            pos += 2;
            tmp = BitConverter.GetBytes(VoltageOVP);
            Array.Copy(tmp, 0, CmdParam, pos, 2);
            pos += 2;
            tmp = BitConverter.GetBytes(VoltageUVP);
            Array.Copy(tmp, 0, CmdParam, pos, 2);
            pos += 2;
            tmp = BitConverter.GetBytes(CurrentOCP);
            Array.Copy(tmp, 0, CmdParam, pos, 2);
            pos += 2;
            tmp = BitConverter.GetBytes(CurrentUCP);
            Array.Copy(tmp, 0, CmdParam, pos, 2);
            pos += 2;

            OK = WriteWithACK(cmd, CmdParam);

            return OK;
        }


        public bool WritePowerEn(int index, bool En, ushort PreDA = 0, ushort _2ndDA = 0)
        {
            bool OK = false;

            Command cmd = Command.WriteCalibrationREG;
            byte[] CmdParam = new byte[6];
            int pos = 0;
            // The enable flag sets the top two bits and the index fills the rest, so an index
            // above 63 would overlap the flag bits; for example, index 3 enabled gives 0xC3.
            CmdParam[pos++] = ((byte)((En ? 0xc0 : 0)| index));
            CmdParam[pos++] = 0xf;
            byte[] tmp = BitConverter.GetBytes(PreDA);
            Array.Copy(tmp, 0, CmdParam, pos, 2);
            pos += 2;
            tmp = BitConverter.GetBytes(_2ndDA);
            Array.Copy(tmp, 0, CmdParam, pos, 2);
            pos += 2;

            OK = WriteWithACK(cmd, CmdParam);

            return OK;
        }

        private bool WriteWithACK(Command Cmd, byte[] CmdParam)
        {
            int retrycnt = 0;

            bool OK = false;
            // The post-increment check allows attempts with retrycnt at 0, 1 and 2 to retry, so at
            // most four attempts are made; a lost connection stops the loop with false.
            do
            {
                if (!Connected) break;

                OK = Write(Cmd, CmdParam);

                if (OK)
                {
                    // The pause gives the board time to answer before the single Read; the EEPROM
                    // write is given an extra second.
                    Thread.Sleep(100);
                    if (Cmd == Command.WriteEEPromParam)
                        Thread.Sleep(1000);
                    OK = Read(Cmd);
                }
            } while (!OK && retrycnt++ < 3);

            return OK;
        }

        public bool WriteKBValue(int index, int subChannel, Range range, float K1, float B1, float K2 = 0, float B2 = 0)
        {
            string message = string.Empty;

            bool OK = false;

            Command cmd = Command.WriteCalibrationKB;

            // Three one-byte selectors followed by four 4-byte floats, K1, B1, K2, B2, for 19
            // bytes in total; K2 and B2 are always sent, as 0 when omitted.
            byte[] CmdParam = new byte[1 + 1 + 1 + 4 + 4 + 4 + 4];

            int pos = 0;
            CmdParam[pos++] = ((byte)(index));
            CmdParam[pos++] = ((byte)(subChannel));
            CmdParam[pos++] = ((byte)(range));

            byte[] arr = BitConverter.GetBytes(K1);
            Array.Copy(arr, 0, CmdParam, pos, arr.Length);
            pos += arr.Length;
            arr = BitConverter.GetBytes(B1);
            Array.Copy(arr, 0, CmdParam, pos, arr.Length);
            pos += arr.Length;
            {
                arr = BitConverter.GetBytes(K2);
                Array.Copy(arr, 0, CmdParam, pos, arr.Length);
                pos += arr.Length;
                arr = BitConverter.GetBytes(B2);
                Array.Copy(arr, 0, CmdParam, pos, arr.Length);
                pos += arr.Length;
            }


            OK = WriteWithACK(cmd, CmdParam);

            // The same message is logged either way, at Info on success and at Error on failure.
            if (OK)
            {
                message = string.Format("{0}通道{1}子通道{2}量程 K1:{3} B1:{4} K2:{5} B2:{6}写入成功",
                index,
                subChannel,
                range.ToString(),
                K1,
                B1,
                K2,
                B2
                );
                LogStorage.Logs.Add(LogLevel.Info, message);
            }
            else
            {
                message = string.Format("{0}通道{1}子通道{2}量程 K1:{3} B1:{4} K2:{5} B2:{6}写入失败",
                index,
                subChannel,
                range.ToString(),
                K1,
                B1,
                K2,
                B2
                );
                LogStorage.Logs.Add(LogLevel.Error, message);
            }
            return OK;
        }

        public bool WriteEEProm()
        {
            bool OK = false;

            Command cmd = Command.WriteEEPromParam;

            // A single zero byte is sent as the parameter; WriteWithACK adds the longer wait for
            // this command.
            byte[] CmdParam = new byte[1];

            OK = WriteWithACK(cmd, CmdParam);

            return OK;
        }

        public bool ReadAllVoltageCurrentAlarm()
        {
            bool OK = false;
            Command cmd = Command.ReadAllVoltageCurrentAlarm;
            byte[] CmdParam = new byte[1];
            OK = WriteWithACK(cmd, CmdParam);

            return OK;
        }

        public bool ReadChannelInfo(int Index, out ChannelInfo6414 channelInfo)
        {
            bool OK = false;

            Command cmd = Command.ReadCaliChannelInfo;
            // The out value is taken from this.channelInfo, which DeCodeChannelInfo fills when the
            // reply arrives.
            channelInfo = this.channelInfo;
            byte[] CmdParam = new byte[1];
            CmdParam[0] = ((byte)Index);
            channelInfo.Index = Index;

            OK = WriteWithACK(cmd, CmdParam);

            return OK;
        }

        private bool Write(Command cmd, byte[] CmdParam)
        {
            bool OK = false;
            try
            {
                int Datalen = CmdParam.Length;
                // Eight bytes of framing surround the data: six header bytes, a checksum and the
                // tail. A 1-byte parameter with sequence 0 for ReadAllVoltageCurrentAlarm gives 68
                // 01 54 00 01 00 00 BE 16.
                int Framelen = Datalen + 8;
                byte[] tmp = new byte[Framelen];
                int pos = 0;
                tmp[pos++] = Header;
                tmp[pos++] = ID;
                tmp[pos++] = (byte)cmd;
                tmp[pos++] = SEQNo++;
                tmp[pos++] = (byte)(Datalen & 0xff);
                tmp[pos++] = (byte)(Datalen >> 8);
                Array.Copy(CmdParam, 0, tmp, pos, Datalen);
                pos += Datalen;
                // pos is the index just past the data here, so the checksum covers every byte from
                // the header through the data.
                tmp[pos++] = GetSUM(tmp, pos);
                tmp[pos++] = Tailer;

                if (EnLog)
                {
                    string s = string.Format("{0}发送{1} {2}"
                    , serialPort.PortName
                    , cmd
                    , BitConverter.ToString(tmp)
                    );
                    LogStorage.Logs.Add(LogLevel.Info, s);
                }

                serialPort.Write(tmp, 0, pos);

                OK = true;
            }
            catch (Exception E)
            {
                LogStorage.Logs.Add(LogLevel.Error, string.Format("{0} {1}", E.Message, E.StackTrace));
            }

            return OK;
        }

        private bool Read(Command Cmd)
        {
            bool OK = false;

            int Framelen = 255;
            byte[] buffer;
            int Datalen = 0;
            Command cmd = 0;
            try
            {
                buffer = new byte[Framelen];
                // One Read returns whatever bytes have arrived, up to 255, so the whole reply must
                // be present by then to pass the length check below.
                Framelen = serialPort.Read(buffer, 0, Framelen);
                cmd = (Command)(byte)(buffer[CmdPos] - 0x60);
                // The length field is read in machine byte order and must equal the bytes received
                // minus eight framing bytes; for example, a 9-byte reply needs a length of 1.
                Datalen = BitConverter.ToInt16(buffer, LenPos);

                if (Cmd == cmd && Datalen == Framelen - 8)
                {
                    OK = DeCodePack(cmd, buffer, Datalen);

                    if (EnLog)
                    {
                        string s = string.Format("{0}接收  {1}"
                        , serialPort.PortName
                        , BitConverter.ToString(buffer, 0, Framelen)
                        );
                        LogStorage.Logs.Add(LogLevel.Info, s);
                    }
                }
            }
            catch (Exception E)
            {
                LogStorage.Logs.Add(LogLevel.Info, string.Format("{0} {1}", E.Message, E.StackTrace));
            }
            return OK;
        }

        private bool DeCodePack(Command Cmd, byte[] buffer, int Datalen)
        {
            bool OK = false;
            // Write commands succeed when the first data byte is zero. ReadCalibrationKB and any
            // unlisted command fall through with false, so WriteWithACK retries them until its
            // attempts run out.
            switch (Cmd)
            {
                case Command.WriteWarnAndCompensation:
                case Command.WriteCalibrationREG:
                case Command.WriteCalibrationKB:
                case Command.SAVE_PROTECT_SETTING:
                case Command.WriteEEPromParam:
                case Command.SetFirmInfo:
                case Command.FirmPackage:
                case Command.FirmWareUpdateEnd:
                case Command.WritePreVoltage:
                case Command.WriteVoltage:
                case Command.WriteResetCmd:
                case Command.SetVoltageErr:
                    if (buffer[DataPos] == 0)
                        OK = true;
                    else
                    {
                        DecodeWriteEEPromErrorInfo(buffer);
                    }
                    break;
                case Command.ReadCalibrationKB:
                    break;
                case Command.ReadAllVoltageCurrentAlarm:
                    OK = DeCodeAllVoltageCurrentAlarm(buffer, Datalen);
                    break;
                case Command.ReadCaliChannelInfo:
                    OK = DeCodeChannelInfo(buffer, Datalen);
                    break;
                default:
                    break;
            }
            return OK;
        }

        private void DecodeWriteEEPromErrorInfo(byte[] buffer)
        {
            // Recovers the command name from the reply's command byte and logs it with the
            // non-zero status byte.
            LogStorage.Logs.Add(LogLevel.Error, string.Format("{0}命令返回错误 状态:0x{1:X2}", (Command)(byte)(buffer[CmdPos] - 0x60), buffer[DataPos]));
        }

        private bool DeCodeChannelInfo(byte[] buffer, int datalen)
        {
            int i = 0;
            bool OK = false;
            int pos = DataPos;
            if (buffer[DataPos] == 0)
            {
                OK = true;

                // Pre-increment skips the status byte, so fields start at offset 7: four UInt16
                // values, then four arrays of four UInt16 values, 40 bytes in all.
                channelInfo.ADPreVoltage1 = BitConverter.ToUInt16(buffer, ++pos);
                pos += 2;
                channelInfo.PreVoltage1 = BitConverter.ToUInt16(buffer, pos);
                pos += 2;
                channelInfo.ADPreVoltage2 = BitConverter.ToUInt16(buffer, pos);
                pos += 2;
                channelInfo.PreVoltage2 = BitConverter.ToUInt16(buffer, pos);
                pos += 2;

                for (i = 0; i < 4; i++)
                {
                    channelInfo.ADVoltage[i] = BitConverter.ToUInt16(buffer, pos);
                    pos += 2;
                }

                for (i = 0; i < 4; i++)
                {
                    channelInfo._2ndVoltage[i] = BitConverter.ToUInt16(buffer, pos);
                    pos += 2;
                }

                for (i = 0; i < 4; i++)
                {
                    channelInfo.ADCurrent[i] = BitConverter.ToUInt16(buffer, pos);
                    pos += 2;
                }

                for (i = 0; i < 4; i++)
                {
                    channelInfo.Current[i] = BitConverter.ToUInt16(buffer, pos);
                    pos += 2;
                }
            }
            return OK;
        }

        private bool DeCodeAllVoltageCurrentAlarm(byte[] buffer, int Datalen)
        {
            bool OK = false;
            int pos = DataPos;
            if (buffer[DataPos] == 0)
            {
                OK = true;
                pos++;
                // Seven bytes unpack into 14 nibbles, low nibble first; for example, 0x21 gives
                // entry 2i the value 1 and entry 2i+1 the value 2.
                for (int i = 0; i < 7; i++)
                {
                    byte U = (byte)((buffer[pos] >> 4) & 0xf);
                    byte L = (byte)((buffer[pos]) & 0xf);
                    boardStatus.CVProtectStatus[i * 2] = L;
                    boardStatus.CVProtectStatus[i * 2 + 1] = U;
                    pos++;
                }
                int ChannelCnt = Enum.GetNames(typeof(PowerChannel)).Count();
                // Each channel takes a 4-byte voltage float followed by a 4-byte current float, so
                // 10 channels read 80 bytes starting right after the seven status bytes.
                for (int i = 0; i < ChannelCnt; i++)
                {
                    boardStatus.Voltage[i] = BitConverter.ToSingle(buffer, pos);
                    pos += 4;
                    boardStatus.Current[i] = BitConverter.ToSingle(buffer, pos);
                    pos += 4;
                }

            }
            return OK;
        }


        private bool WriteCommand(Command cmd, byte[] CmdParam)
        {
            bool OK = false;
            CmdParam = new byte[] { };
            return OK;
        }

        private bool ReadCommand(Command cmd, out byte[] CmdParam)
        {
            bool OK = false;
            CmdParam = new byte[] { };
            return OK;
        }


        /// <summary>
        /// Adds the first Len bytes in a byte variable, so the sum wraps modulo 256; for example,
        /// 0x68 + 0x01 + 0x54 + 0x01 gives 0xBE.
        /// </summary>
        private byte GetSUM(byte[] Buffer, int Len)
        {
            byte SUM = 0;
            for (int i = 0; i < Len; i++)
            {
                SUM += Buffer[i];
            }
            return SUM;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the caller's name when no argument is passed; the Connected
        /// setter passes its name explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
