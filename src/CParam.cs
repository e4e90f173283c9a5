/*
 * Holds serial-port, baud-rate, relay-delay and error-limit settings as properties with built-in
 * defaults and persists them as JSON in Param.json, resolved against the current working
 * directory. LoadParam starts from a default instance and replaces it only when the file exists
 * and deserializes, so a missing or unreadable file leaves the defaults. SaveParam writes the
 * current values back to the same file for the next LoadParam.
 */
using CommonLib.LOG;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;

namespace ModuleCali
{
    public class CParam
    {
        //******************************************************** PowerBoard端口********************************************************
        public string PowerBoardPort { get; set; } = "COM5";
        //******************************************************** J端口********************************************************
        public string JPort { get; set; } = "COM6";
        //******************************************************** 波特率********************************************************
        public int BaudRate { get; set; } = 115200;
        public int RelayDelay { get; set; } = 400;



        //********************************************************大量程最大误差百分比 ********************************************************
        public float BigRangeMaxErrorPercent { get; set; } = 0.01f;

        //********************************************************大量程最大误差电流 ********************************************************
        public float BigRangeMaxErrorCurrent { get; set; } = 1f;


        //******************************************************** 最大电压差 ********************************************************
        public float VoltageRangeMaxError { get; set; } = 10f;//V：10mV

        //二次DAC的误差
        public float _2ndDACMaxError { get; set; } = 10f;//mV 2ndDAC误差 10mV

        public bool SaveParam()
        {
            bool result = false;
            try
            {
                string jsonText = JsonConvert.SerializeObject(this); //  序列化
                StringBuilder strSB = new StringBuilder(jsonText);
                // Puts a newline after each comma so members sit on separate lines; JSON ignores
                // that whitespace, so LoadParam still parses the file.
                strSB.Replace(",", ",\n"); //  结束符换行
                jsonText = strSB.ToString();
                // Overwrites any existing file, with the same encoding LoadParam reads.
                File.WriteAllText("Param.json", jsonText, Encoding.Default);//  保存参数
                result = true;
            }
            catch (Exception ex)
            {
                // Failures such as a read-only file are logged and return false instead of
                // throwing.
                LogStorage.Logs.Add(CommonLib.LOG.LogLevel.Error, string.Format("{0} {1}", ex.Message, ex.StackTrace));
            }
            return result;
        }
        public static  CParam LoadParam()
        {
            string jsonFileName = "Param.json";
            CParam result = new CParam();
            try
            {
                if (File.Exists(jsonFileName))
                {
                    string jsonText = File.ReadAllText(jsonFileName, Encoding.Default);
                    // Properties missing from the file keep their initializer defaults, since
                    // Newtonsoft.Json only sets members it finds.
                    result = JsonConvert.DeserializeObject<CParam>(jsonText);
                }
            }
            catch (Exception ex)
            {
                LogStorage.Logs.Add(CommonLib.LOG.LogLevel.Error, string.Format("{0} {1}", ex.Message, ex.StackTrace));
            }

            return result;
        }
    }
}
