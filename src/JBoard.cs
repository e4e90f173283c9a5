/*
 * Drives a calibration board over a serial port through an NgiInterfaces connection, and raises
 * change notifications for its connection state. InitPort opens the port. ReadJTrueValue maps a PG
 * pin to a board channel, writes the channel, the calibration type and, for current types, a DA
 * value to numbered registers, waits, then reads a float from register 6. Disconnect writes a
 * value chosen by board type to register 0 and zeroes register 1 before it closes the port. For
 * JOMF8910D, the pin mapping tracks the attached side in bJOMF8910D_TOP and shows a message box to
 * ask for a cable switch.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ModuleCali

{
    public class JBoard : INotifyPropertyChanged
    {

        public bool Connected
        {
            get { return m_Connected; }
            // Only InitPort and Disconnect change this, and every assignment raises
            // PropertyChanged, even when the value is unchanged.
            private set
            {
                m_Connected = value;
                OnPropertyChanged();

            }
        }

        /// <summary>
        /// This is a plain field, so changing it raises no notification; it selects both the
        /// register 0 value in DisconnectJ and the pin mapping.
        /// </summary>
        public JBoardType JBoardType = JBoardType.JOMF6904;
        private NgiInterface.NgiInterfaces J_Conn = new NgiInterface.NgiInterfaces();
        private bool m_Connected = false;

        public bool InitPort(string PortName)
        {
            // A call made while already connected returns true without reopening the port.
            if (Connected) return Connected;
            int Baudrate = 115200;

            int JConnected = J_Conn.openEX(PortName, Baudrate,0, 4, 500, 3);
            // Only a positive openEX result counts as connected.
            Connected = JConnected > 0;
            return Connected;
        }

        public void Disconnect()
        {
            DisconnectJ();
            J_Conn.close();
            Connected = false;
        }

        public void DisconnectJ()
        {
            switch (JBoardType)
            {
                case JBoardType.JOMF6904:
                    J_Conn.WriteUint(0, 0x3c);
                    break;

                case JBoardType.JOMF6908:
                    J_Conn.WriteUint(0, 0x46);
                    break;

                case JBoardType.JOMF8910:
                case JBoardType.JOMF8910D:
                    J_Conn.WriteUint(0, 0x98);
                    break;
            }

            // Runs for every board type; a value outside the four enum members skips the register
            // 0 write but still reaches this line.
            J_Conn.WriteUint(1, 0x00);
            System.Threading.Thread.Sleep(100);
        }


        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// JOMF6908 and JOMF8910 return the pin unchanged. For JOMF6904, pin 48 becomes 50 and pin
        /// 56 stays 56.
        /// </summary>
        private int PG2JPINMatrix(int PGPinIndex)
        {
            switch (JBoardType)
            {
                case JBoardType.JOMF6904:
                    if (PGPinIndex >= 48 && PGPinIndex <= 51) PGPinIndex = PGPinIndex + 2;  //POWER 需要替延

                    else if (PGPinIndex >= 52 && PGPinIndex <= 55) PGPinIndex = PGPinIndex + 3;//DC 需要替延 + 3
                    else if (PGPinIndex >= 58 && PGPinIndex <= 61) PGPinIndex = PGPinIndex - 8;  //VBUS 需要替延
                    else if (PGPinIndex >= 62 && PGPinIndex <= 65) PGPinIndex = PGPinIndex - 7;    //VCONN 需要替延  
                    break;

                case JBoardType.JOMF6908:
                    break;
                case JBoardType.JOMF8910:
                    break;

                case JBoardType.JOMF8910D:

                    // True for pins 75–109 and 132–151; the XOR with the stored flag detects that
                    // the other side is needed.
                    bool TopBottomIndex = ((PGPinIndex >= 75 && PGPinIndex < 110) || (PGPinIndex >= 132 && PGPinIndex < 152));

                    // The message box blocks until the operator acknowledges it, and the flag is
                    // then updated so the prompt repeats only on the next side change.
                    if (TopBottomIndex ^ bJOMF8910D_TOP)
                    {
                       string TopIndexName = TopBottomIndex ? "B接口" : "A接口";
                       string DCPowerName = ((PGPinIndex >= 75 && PGPinIndex < 112) || (PGPinIndex >= 40 && PGPinIndex < 75)) ? "DC" : "POWER";
                       System.Windows.Forms.MessageBox.Show($"请将{DCPowerName}校准排线切换到{TopIndexName}", "提示", System.Windows.Forms.MessageBoxButtons.OK);
                       bJOMF8910D_TOP = TopBottomIndex;
                    }

                    // After the check above, the flag matches the pin's range. For example, pin 80
                    // becomes 45, pin 140 becomes 120, and other pins stay unchanged.
                    if (bJOMF8910D_TOP)
                    {
                       if (PGPinIndex >= 75 && PGPinIndex < 110)//SHIFT     +3  ----->     POWER
                       { 
                          PGPinIndex = PGPinIndex - 35;
                       }
                       else
                        if (PGPinIndex >= 132 && PGPinIndex < 152)//VBUS    +1  ----->     DC
                       {
                          PGPinIndex = PGPinIndex - 20;
                       }
                    }

                    break;
            }
            return PGPinIndex;

        }

        public float ReadJTrueValue(int Channel,JCalType calType, int DelayTime, uint CurrentDAValue = 3000)
        {
            float data=0.0f;
            Channel = PG2JPINMatrix(Channel);
            if (JCalType.CalBigCurrent == calType || JCalType.CalMidCurrent == calType)
            {
                J_Conn.WriteUint(1, 0); // 清除电流
            }

            J_Conn.WriteUint(0, (uint)Channel);

            J_Conn.WriteUint(2, (uint)calType);

            // 如果是大 中 电流 需要先设置 电流档位 ，否则 大 中电流读数失败
            if (JCalType.CalBigCurrent == calType || JCalType.CalMidCurrent == calType)
            {
                System.Threading.Thread.Sleep(30);
                J_Conn.WriteUint(1, CurrentDAValue);// 电流值 可选择 扩大电流倍数      
            }

            // Waits DelayTime ms before reading the result from register 6.
            System.Threading.Thread.Sleep(DelayTime);

            J_Conn.ReadFloat(6, out data);

            if (JCalType.CalBigCurrent == calType)
            {
                // Big-current readings are multiplied by 1000, so 0.25 becomes 250. Mid-current
                // and voltage readings are returned as read.
                data = data * 1000;
            }
            return data;
        }

        /// <summary>
        /// Starts true, so the first JOMF8910D read of a pin outside 75–109 and 132–151 prompts for
        /// a switch.
        /// </summary>
        private bool bJOMF8910D_TOP = true;
    }

    public enum JBoardType { JOMF6904, JOMF6908, JOMF8910, JOMF8910D }

    /// <summary>写入J板寄存器2的校准类型</summary>
    public enum JCalType { CalVoltage = 0, CalBigCurrent = 1, CalMidCurrent = 2 }
}
