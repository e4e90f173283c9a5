/*
 * Runs a power-board calibration over the rows of a table loaded from PowerBoardCali.xml and
 * writes the results back into those rows. StartCalibration runs Calibrate on a thread-pool
 * thread, so both events are raised on that thread and not on the UI thread. For each enabled row,
 * CalibrateRow drives the power board and reads the J board to fit three K/B lines, writes each
 * line to the board and then checks it. Report stores each check in the row and raises
 * EventResultNotify. A failed board call is turned into an exception by Must; it ends that row
 * only, and the next row still runs. The board's EEPROM is written once, after every row has been
 * handled.
 */
using CommonLib.LOG;
using System;
using System.Data;
using System.Drawing;
using System.Threading.Tasks;

namespace ModuleCali
{
    /// <summary>
    /// 校准结果通知：Index 为表格行，ResultName 为结果列名
    /// </summary>
    public class PowerBoardCaliResult : EventArgs
    {
        /// <summary>
        /// Row index in Tables[0], counted over all rows, including disabled ones.
        /// </summary>
        public int Index { get; set; }
        public string ResultName { get; set; }
        /// <summary>
        /// LightGreen for a passed check, Red for a failed one.
        /// </summary>
        public Color BackColor { get; set; }
    }

    /// <summary>
    /// 电源板校准流程：用J板测量真实输出，计算KB值写入电源板，结果写入校准表
    /// </summary>
    public class PowerBoardCali
    {
        /// <summary>
        /// Relative path, so it resolves against the current working directory; the same name is
        /// used to load the table and to save it.
        /// </summary>
        const string CaliFileName = "PowerBoardCali.xml";

        /// <summary>
        /// Loaded once at construction; the port setters below change it in memory only, and
        /// SaveParam persists it.
        /// </summary>
        public CParam param = CParam.LoadParam();
        public PowerBoard powerBoard = new PowerBoard();
        public JBoard jBoard = new JBoard();
        public DTCalibrate dsCalibrate = new DTCalibrate();

        /// <summary>正在校准的表格行</summary>
        public event EventHandler<int> RowSelectChangedHandler;
        /// <summary>
        /// The sender passed by Report is the calibration DataTable, not this object.
        /// </summary>
        public event EventHandler<PowerBoardCaliResult> EventResultNotify;

        public PowerBoardCali()
        {
            // The table must exist before Load fills it; Load also gets the PowerChannel names,
            // which the tests expect as one row per name, in enum order.
            dsCalibrate.InitDataTable();
            dsCalibrate.Load(CaliFileName, Enum.GetNames(typeof(PowerBoard.PowerChannel)));
        }

        public bool AllConnect
        {
            // True only when both serial links are open; Connect reports failures only through the
            // log.
            get { return powerBoard.Connected && jBoard.Connected; }
        }

        public void InitPowerBoardPort(string port)
        {
            // The port is stored even if opening it fails, as RigTests expects.
            param.PowerBoardPort = port;
            Connect(() => powerBoard.InitPort(port), "电源板", port);
        }

        public void InitCaliBoardPort(string port)
        {
            param.JPort = port;
            Connect(() => jBoard.InitPort(port), "校准板", port);
        }

        /// <summary>
        /// Never throws. A false return and an exception both become one Error log line with the
        /// reason, and success becomes an Info line.
        /// </summary>
        void Connect(Func<bool> initPort, string boardName, string port)
        {
            string error = null;
            try
            {
                if (!initPort()) error = "无法打开串口";
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            LogStorage.Logs.Add(error == null ? LogLevel.Info : LogLevel.Error,
                string.Format("{0}连接{1}{2}", boardName, port, error == null ? "成功" : "失败 " + error));
        }

        public void DisconnectPowerBoard()
        {
            powerBoard.Disconnect();
        }

        public void DisconnectCaliBoard()
        {
            jBoard.Disconnect();
        }

        public void SaveResult()
        {
            dsCalibrate.Save(CaliFileName);
        }

        public void SaveResult2CSV()
        {
            dsCalibrate.Save2CSV(CaliFileName, DateTime.Now.ToString("HHmmss"));
        }

        public void SaveParam()
        {
            param.SaveParam();
        }

        public Task StartCalibration()
        {
            // The returned task faults only on exceptions outside the per-row catch, such as from
            // WriteEEProm or a missing column.
            return Task.Run(() => Calibrate());
        }

        void Calibrate()
        {
            DataTable dt = dsCalibrate.Tables[0];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow row = dt.Rows[i];
                // Only a boxed true enables a row; DBNull, false or any non-bool value skips it.
                if (!(row["En"] is bool en && en)) continue;

                // Raised before any board call, so a UI can highlight the row while it runs.
                RowSelectChangedHandler?.Invoke(this, i);
                // Stays -1 if ChannelIndex cannot be converted; then the cleanup below is skipped,
                // because no channel was switched on.
                int ch = -1;
                try
                {
                    // Value goes through float and a truncating cast, so "3.9" gives channel 3.
                    ch = (int)Value(row, "ChannelIndex");
                    CalibrateRow(i, row, ch);
                }
                catch (Exception ex)
                {
                    LogStorage.Logs.Add(LogLevel.Error, string.Format("{0}通道校准失败 {1}", row["Name"], ex.Message));
                    // Overwrites any check that already passed earlier in this row, so a row that
                    // throws is shown fully red.
                    Report(i, row, "_2ndDACOK", false);
                    Report(i, row, "VoltageRangeOK", false);
                    // BigRangeOK is touched only for rows that have big-range calibration enabled,
                    // matching CalibrateRow.
                    if (row["EnBigRange"] is bool big && big) Report(i, row, "BigRangeOK", false);
                }
                if (ch >= 0)
                {
                    // Runs after both success and failure, so the next row starts with the J board
                    // released and this channel off; the result of the power-off call is ignored.
                    jBoard.DisconnectJ();
                    powerBoard.WritePowerEn(ch, false);
                }
            }

            // Runs even when no row was enabled or every row failed; the outcome is only logged.
            bool saved = powerBoard.WriteEEProm();
            LogStorage.Logs.Add(saved ? LogLevel.Info : LogLevel.Error, saved ? "校准参数保存到EEPROM成功" : "校准参数保存到EEPROM失败");
        }

        /// <summary>
        /// Writes each measured value into the row as soon as it has it, so a row that throws
        /// partway keeps its partial measurements.
        /// </summary>
        void CalibrateRow(int index, DataRow row, int ch)
        {
            int sub = (int)Value(row, "SubChannelIndex");
            int j = (int)Value(row, "JChannel");
            // The same delay is passed to every J-board read in this row.
            int delay = param.RelayDelay;
            ChannelInfo6414 channelInfo;
            float k, b;

            // 两点：二次DAC输出电压，J板测真实电压，电源板读AD
            float[] dac = new float[2], trueV = new float[2], adV = new float[2];
            // Point n uses the row's PreDACn and _2ndDACn codes. The J board measures the real
            // output, and the power board reports its own AD voltage for this sub-channel at the
            // same setting.
            for (int n = 0; n < 2; n++)
            {
                dac[n] = Value(row, "_2ndDAC" + (n + 1));
                Must(powerBoard.WritePowerEn(ch, true, (ushort)Value(row, "PreDAC" + (n + 1)), (ushort)dac[n]), "打开通道");
                trueV[n] = jBoard.ReadJTrueValue(j, JCalType.CalVoltage, delay);
                row["TrueV" + (n + 1)] = trueV[n];
                Must(powerBoard.ReadChannelInfo(ch, out channelInfo), "读取通道信息");
                adV[n] = channelInfo.ADVoltage[sub];
            }

            // DAC = K * V + B
            Line(trueV[0], dac[0], trueV[1], dac[1], out k, out b);
            // Fitted with x = true mV and y = DAC code, so K maps a wanted voltage to a code: 1000
            // mV at code 4000 and 2000 mV at code 8000 give K = 4, B = 0.
            row["KOUT_Voltage"] = k;
            row["BOUT_Voltage"] = b;
            Must(powerBoard.WriteKBValue(ch, sub, PowerBoard.Range._2ndDAC, k, b), "写入二次DAC KB");

            // V = K * AD + B
            Line(adV[0], trueV[0], adV[1], trueV[1], out k, out b);
            // Fitted with x = AD reading and y = true mV: AD 900 at 1000 mV and AD 1800 at 2000 mV
            // give K = 1000/900 ≈ 1.111 and B = 1000 − 1.111·900 ≈ 0.
            row["KFEED_Voltage"] = k;
            row["BFEED_Voltage"] = b;
            Must(powerBoard.WriteKBValue(ch, sub, PowerBoard.Range.VoltageRange, k, b), "写入电压量程 KB");

            // 验证二次DAC输出
            float checkV = Value(row, "CheckV");
            // The target is sent in mV, truncated to short, rather than as a raw code. errorV1 is
            // positive when the J board measures more than was asked for.
            Must(powerBoard.WritePowerVoltage(ch, true, (short)checkV), "设置电压");
            float trueVCheck = jBoard.ReadJTrueValue(j, JCalType.CalVoltage, delay);
            float errorV1 = trueVCheck - checkV;
            row["TrueV"] = trueVCheck;
            row["ErrorV1"] = errorV1;
            // Later checks use &=, which does not short-circuit, so every check is still run and
            // reported after an earlier one fails.
            bool ok = Report(index, row, "_2ndDACOK", Math.Abs(errorV1) <= param._2ndDACMaxError);

            // 验证电压回读
            Must(powerBoard.ReadChannelInfo(ch, out channelInfo), "读取通道信息");
            // Compared against the J board's measurement, not against checkV, so this error
            // isolates the feedback line from the output error.
            float readBackV = channelInfo._2ndVoltage[sub];
            float errorV2 = readBackV - trueVCheck;
            row["ReadBackV"] = readBackV;
            row["ErrorV2"] = errorV2;
            // The voltage limit is stored in the row for display only.
            row["MaxV"] = param.VoltageRangeMaxError;
            ok &= Report(index, row, "VoltageRangeOK", Math.Abs(errorV2) <= param.VoltageRangeMaxError);

            string bigRangeText = string.Empty;
            if (row["EnBigRange"] is bool big && big)
            {
                // The output is set to the row's test voltage before the J board starts drawing
                // current.
                Must(powerBoard.WritePowerVoltage(ch, true, (short)Value(row, "CurrentTestVoltage")), "设置电压");

                // 两点：J板拉电流并测真实电流，电源板读电流AD
                float[] trueC = new float[2], adC = new float[2];
                for (int n = 0; n < 2; n++)
                {
                    // The J board draws a load set by BigRangeDACn and returns the real current.
                    // The power board's current AD at that load gives the x value.
                    trueC[n] = jBoard.ReadJTrueValue(j, JCalType.CalBigCurrent, delay, (uint)Value(row, "BigRangeDAC" + (n + 1)));
                    Must(powerBoard.ReadChannelInfo(ch, out channelInfo), "读取通道信息");
                    adC[n] = channelInfo.ADCurrent[sub];
                    row["TrueBigRangeC" + (n + 1)] = trueC[n];
                    row["BigRangeADC" + (n + 1)] = adC[n];
                }

                // C = K * ADC + B
                Line(adC[0], trueC[0], adC[1], trueC[1], out k, out b);
                row["K_BigRange"] = k;
                row["B_BigRange"] = b;
                Must(powerBoard.WriteKBValue(ch, sub, PowerBoard.Range.BigRange, k, b), "写入大电流量程 KB");

                // 验证大电流量程
                float trueCCheck = jBoard.ReadJTrueValue(j, JCalType.CalBigCurrent, delay, (uint)Value(row, "Check_BigRangeDAC"));
                Must(powerBoard.ReadChannelInfo(ch, out channelInfo), "读取通道信息");
                float checkC = channelInfo.Current[sub];
                float errorC = checkC - trueCCheck;
                // The limit is the larger of an absolute and a relative bound: with 5 and 0.01, a
                // current of 1000 allows 10, and a current of 100 allows 5.
                float maxC = Math.Max(param.BigRangeMaxErrorCurrent, param.BigRangeMaxErrorPercent * Math.Abs(trueCCheck));
                row["TrueBigRangeC"] = trueCCheck;
                // The check's raw AD is kept alongside the scaled current so that both can be
                // inspected.
                row["CheckBigRangeADC"] = channelInfo.ADCurrent[sub];
                row["CheckBigRangeC"] = checkC;
                row["ErrorBigRangeC"] = errorC;
                row["MaxBigRangeC"] = maxC;
                ok &= Report(index, row, "BigRangeOK", Math.Abs(errorC) <= maxC);
                bigRangeText = string.Format(" 大电流误差:{0}mA", errorC);
            }

            // One summary line per row that finished; it is logged as Error if any of its checks
            // failed.
            LogStorage.Logs.Add(ok ? LogLevel.Info : LogLevel.Error, string.Format("{0}通道校准{1} 二次DAC误差:{2}mV 回读误差:{3}mV{4}",
                row["Name"], ok ? "合格" : "不合格", errorV1, errorV2, bigRangeText));
        }

        /// <summary>
        /// Stores the check result in the row, notifies listeners and passes ok through so that
        /// callers can accumulate it.
        /// </summary>
        bool Report(int index, DataRow row, string resultName, bool ok)
        {
            row[resultName] = ok;
            EventResultNotify?.Invoke(dsCalibrate.Tables[0], new PowerBoardCaliResult { Index = index, ResultName = resultName, BackColor = ok ? Color.LightGreen : Color.Red });
            return ok;
        }

        /// <summary>过两点 (x1,y1) (x2,y2) 的直线 y = k * x + b</summary>
        static void Line(float x1, float y1, float x2, float y2, out float k, out float b)
        {
            // Uses float division, so two equal x values give an infinite or NaN k and b instead
            // of an exception.
            k = (y2 - y1) / (x2 - x1);
            b = y1 - k * x1;
        }

        static float Value(DataRow row, string columnName)
        {
            // Uses the current culture for strings; DBNull or an empty cell throws, and Calibrate
            // catches that for the row.
            return Convert.ToSingle(row[columnName]);
        }

        static void Must(bool ok, string what)
        {
            // The message is the step name followed by 失败; Calibrate logs it with the channel
            // name.
            if (!ok) throw new InvalidOperationException(what + "失败");
        }
    }
}
