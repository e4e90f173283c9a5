/*
 * Tests that need no boards: they seed the calibration table and round-trip it through XML and
 * CSV, round-trip the parameters and fall back to defaults on a broken file, and check that
 * power-board commands fail without an open port. Every file name here is relative, so each test
 * reads and writes in the current directory.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ModuleCali.Tests
{
    /// <summary>不需要板子的功能</summary>
    public class OfflineTests : WorkingDirectory
    {
        static readonly string[] Channels = Enum.GetNames(typeof(PowerBoard.PowerChannel));

        [Fact]
        public void CalibrationTable_SeedsChannels_AndRoundTripsThroughXmlAndCsv()
        {
            var cali = new PowerBoardCali();
            var dt = cali.dsCalibrate.Tables[0];
            // A new PowerBoardCali with no saved data is expected to hold one row per PowerChannel
            // name, in enum order.
            Assert.Equal(Channels, dt.Rows.Cast<System.Data.DataRow>().Select(r => (string)r["Name"]));

            // A value stored as text must come back as the same text after both round-trips.
            dt.Rows[2]["KOUT_Voltage"] = "4.07";
            // The comma and the quotes force the CSV writer to quote the field and double the
            // quotes.
            dt.Rows[3]["Name"] = "VEXT4, \"B\"";
            dt.Rows[4]["En"] = false;
            cali.SaveResult();
            cali.SaveResult2CSV();

            var reloaded = new PowerBoardCali().dsCalibrate.Tables[0];
            Assert.Equal(10, reloaded.Rows.Count);
            Assert.Equal("4.07", reloaded.Rows[2]["KOUT_Voltage"]);
            Assert.Equal(false, reloaded.Rows[4]["En"]);

            // Single requires exactly one CSV matching this pattern in today's folder.
            string csv = Directory.GetFiles(DateTime.Now.ToString("yyyyMMdd"), "PowerBoardCali-*.csv").Single();
            var fromCsv = new DTCalibrate();
            fromCsv.InitDataTable();
            fromCsv.LoadFromCSV(csv, Channels);
            var table = fromCsv.Tables[0];
            Assert.Equal(10, table.Rows.Count);
            Assert.Equal("4.07", table.Rows[2]["KOUT_Voltage"]);
            Assert.Equal("VEXT4, \"B\"", table.Rows[3]["Name"]);
            Assert.Equal(false, table.Rows[4]["En"]);
        }

        [Fact]
        public void Param_RoundTrips_AndFallsBackToDefaultsOnBrokenFile()
        {
            var param = new CParam { PowerBoardPort = "/dev/ttyUSB0", RelayDelay = 20, _2ndDACMaxError = 5f };
            param.SaveParam();
            var loaded = CParam.LoadParam();
            Assert.Equal("/dev/ttyUSB0", loaded.PowerBoardPort);
            Assert.Equal(20, loaded.RelayDelay);
            Assert.Equal(5f, loaded._2ndDACMaxError);

            // Truncated JSON that cannot be parsed.
            File.WriteAllText("Param.json", "{ \"RelayDelay\": ");
            var defaults = CParam.LoadParam();
            // Falls back to defaults rather than throwing, and the values saved above are lost.
            Assert.Equal("COM5", defaults.PowerBoardPort);
            Assert.Equal(400, defaults.RelayDelay);
        }

        [Fact]
        public void PowerBoardCommands_WithoutConnection_ReturnFalse()
        {
            // InitPort is never called, so every command must return false instead of throwing.
            var board = new PowerBoard();
            Assert.False(board.WritePowerEn(1, true));
            Assert.False(board.ReadChannelInfo(1, out _));
            Assert.False(board.WriteEEProm());
        }
    }
}
