using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace ModuleCali.Tests
{
    /// <summary>经虚拟串口连接板子替身(stubs/rig.sh)的功能</summary>
    public class RigTests : WorkingDirectory
    {
        const string PowerLine = "/dev/ttyUSB0", JLine = "/dev/ttyUSB1";

        PowerBoardCali ConnectedCali()
        {
            // File.Copy throws if the file already exists, so each test needs a directory without
            // it.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PowerBoardCali.xml"), "PowerBoardCali.xml");
            var cali = new PowerBoardCali();
            // Changed in memory only, to shorten each J read; it is not saved.
            cali.param.RelayDelay = 20;
            cali.InitPowerBoardPort(PowerLine);
            cali.InitCaliBoardPort(JLine);
            Assert.True(cali.AllConnect);
            return cali;
        }

        static async Task<List<PowerBoardCaliResult>> Calibrate(PowerBoardCali cali)
        {
            var results = new List<PowerBoardCaliResult>();
            // The list is filled from the calibration thread, and it is only read after the task
            // has been awaited.
            cali.EventResultNotify += (sender, e) => results.Add(e);
            try
            {
                // Exceptions that escape the per-row catch come out here, and the finally block
                // still closes both lines.
                await cali.StartCalibration();
            }
            finally
            {
                cali.DisconnectPowerBoard();
                cali.DisconnectCaliBoard();
            }
            return results;
        }

        [Fact]
        public async Task Calibration_FillsKB_AndPassesEveryCheck()
        {
            var cali = ConnectedCali();
            var selected = new List<int>();
            cali.RowSelectChangedHandler += (sender, row) => selected.Add(row);

            var results = await Calibrate(cali);

            var rows = cali.dsCalibrate.Tables[0].Rows;
            // Every row in the copied table must be enabled, or its index would be missing here.
            Assert.Equal(Enumerable.Range(0, rows.Count), selected);
            for (int i = 0; i < rows.Count; i++)
            {
                var columns = new List<string> { "KOUT_Voltage", "BOUT_Voltage", "KFEED_Voltage", "BFEED_Voltage" };
                var checks = new List<string> { "_2ndDACOK", "VoltageRangeOK" };
                if ((bool)rows[i]["EnBigRange"])
                {
                    columns.AddRange(new[] { "K_BigRange", "B_BigRange" });
                    checks.Add("BigRangeOK");
                }
                foreach (var column in columns)
                    Assert.False(rows[i].IsNull(column), rows[i]["Name"] + " " + column);
                foreach (var check in checks)
                {
                    // The check cells are compared with the text "True", not with a bool.
                    Assert.Equal("True", rows[i][check]);
                    Assert.Contains(results, r => r.Index == i && r.ResultName == check && r.BackColor == Color.LightGreen);
                }
            }
        }

        [Fact]
        public async Task Calibration_RowWithFailingBoardCall_IsRed_AndNextRowGoesOn()
        {
            var cali = ConnectedCali();
            var rows = cali.dsCalibrate.Tables[0].Rows;
            foreach (DataRow row in rows) row["En"] = false;
            rows[0]["En"] = true;
            // WritePowerEn then fails, Must throws, and the row ends in the catch with ch = 12, so
            // the cleanup still targets channel 12.
            rows[0]["ChannelIndex"] = 12; // 电源板没有的通道
            rows[1]["En"] = true;

            var results = await Calibrate(cali);

            foreach (var check in new[] { "_2ndDACOK", "VoltageRangeOK", "BigRangeOK" })
            {
                // Expecting BigRangeOK here requires row 0 to have EnBigRange set in the copied
                // table.
                Assert.Equal("False", rows[0][check]);
                Assert.Contains(results, r => r.Index == 0 && r.ResultName == check && r.BackColor == Color.Red);
                // Row 1 passing shows that the failed row's cleanup left the boards usable.
                Assert.Equal("True", rows[1][check]);
            }
        }

        [Fact]
        public void Connect_ToMissingLine_LeavesAllConnectFalse()
        {
            var cali = new PowerBoardCali();
            // A line that does not exist, so the open must fail.
            cali.InitPowerBoardPort("/dev/ttyUSB9");
            cali.InitCaliBoardPort(JLine);
            Assert.False(cali.powerBoard.Connected);
            Assert.False(cali.AllConnect);
            // The chosen port is kept even though connecting failed.
            Assert.Equal("/dev/ttyUSB9", cali.param.PowerBoardPort);
            // Closes the J line opened above before trying a missing one.
            cali.DisconnectCaliBoard();

            cali.InitCaliBoardPort("/dev/ttyUSB8");
            Assert.False(cali.jBoard.Connected);

            // 没有选串口时点连接按钮什么也不做
            using (var form = new FormMain())
                foreach (var click in new[] { "BtnPowerBoard_Click", "BtnCaliBoard_Click" })
                    typeof(FormMain).GetMethod(click, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, EventArgs.Empty });
        }

        [Fact]
        public void Boards_ReadChannelInfo_AndJTrueValues()
        {
            var power = new PowerBoard();
            var j = new JBoard();
            // Uses the board classes directly, without PowerBoardCali or its table.
            Assert.True(power.InitPort(PowerLine));
            Assert.True(j.InitPort(JLine));
            try
            {
                // Switches channel 1 on with PreDAC 1000 and second DAC 8000.
                Assert.True(power.WritePowerEn(1, true, 1000, 8000));
                float trueV = j.ReadJTrueValue(49, JCalType.CalVoltage, 20);
                Assert.True(power.ReadChannelInfo(1, out var info));
                Assert.Equal(1, info.Index);
                // The AD voltage is expected to lie near the 8000 code that was written.
                Assert.InRange(info.ADVoltage[0], 7000, 9000);
                Assert.InRange(info._2ndVoltage[0], trueV * 0.95, trueV * 1.05);

                float trueC = j.ReadJTrueValue(49, JCalType.CalBigCurrent, 20, 3000);
                Assert.True(power.ReadChannelInfo(1, out info));
                // A 5 % band plus 1 mA of slack for small currents.
                Assert.InRange(info.Current[0], trueC * 0.95 - 1, trueC * 1.05 + 1);
                Assert.True(trueC > 10, "大电流应为 mA");

                Assert.False(power.WritePowerEn(12, true), "不存在的通道应返回失败");

                // JOMF6904 的 POWER 引脚 50 只移一次，J板选通道 52
                j.ReadJTrueValue(50, JCalType.CalVoltage, 0);
                // Reads JBoard's private J_Conn field by reflection, so renaming that field breaks
                // this test.
                var driver = (NgiInterface.NgiInterfaces)typeof(JBoard).GetField("J_Conn", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(j);
                Assert.Equal(0, driver.ReadFloat(0, out float jChannel));
                Assert.Equal(52, jChannel);
            }
            finally
            {
                // Releases the J board first, then switches channel 1 off and closes the power
                // line.
                j.Disconnect();
                power.WritePowerEn(1, false);
                power.Disconnect();
            }
        }
    }
}
