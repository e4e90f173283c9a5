// Stand-in for NgiInterface, the J board's COM driver, which cannot be had (and Mono has no COM).
// The driver talks to the J board over a serial line with text lines:
// "W <address> <value>" answered "OK", "R <address>" answered with the reading.
using System;
using System.Globalization;
using System.IO.Ports;
using System.Runtime.InteropServices;

namespace NgiInterface
{
    [ComImport, Guid("0F6C2B6E-3D1A-4E55-9C0B-7E0D1E8A4B21"), CoClass(typeof(NgiInterfacesClass))]
    public interface NgiInterfaces
    {
        int openEX(string portName, int baudRate, int parity, int dataBits, int timeout, int retry);
        void close();
        int WriteUint(int address, uint value);
        int ReadFloat(int address, out float value);
    }

    [Guid("670DEDF2-EFE3-4A5F-BA68-29575E984DB3")]
    public class NgiInterfacesClass : NgiInterfaces
    {
        SerialPort port;

        /// <summary>1 打开成功，0 失败</summary>
        public int openEX(string portName, int baudRate, int parity, int dataBits, int timeout, int retry)
        {
            try
            {
                port = new SerialPort(portName, baudRate) { NewLine = "\n", ReadTimeout = 1000, WriteTimeout = 1000 };
                port.Open();
                return 1;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public void close()
        {
            port?.Close();
        }

        /// <summary>0 成功，非 0 无应答</summary>
        public int WriteUint(int address, uint value)
        {
            return Request(string.Format("W {0} {1}", address, value)) == "OK" ? 0 : 1;
        }

        /// <summary>0 成功，非 0 无应答(value 为 0)</summary>
        public int ReadFloat(int address, out float value)
        {
            value = 0;
            string answer = Request(string.Format("R {0}", address));
            return answer != null && float.TryParse(answer, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? 0 : 1;
        }

        string Request(string line)
        {
            try
            {
                port.DiscardInBuffer();
                port.WriteLine(line);
                return port.ReadLine().Trim();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
