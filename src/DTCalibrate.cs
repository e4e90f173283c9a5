/*
 * Keeps per-channel results in one DataTable inside this DataSet and moves them between memory,
 * XML and CSV files. InitDataTable must run first, because AddRow and both loaders work on
 * Tables[0]. Each loader reads its file only if it exists and, when the table is still empty
 * afterwards, seeds one row per channel name through AddRow. Save writes XML to the given path;
 * Save2CSV builds its own file name and optional dated folder.
 */
using CommonLib.IO;
using CommonLib.LOG;
using System;
using System.Data;
using System.IO;
using System.Linq;

namespace ModuleCali
{
    public class DTCalibrate : DataSet
    {
        // 初始化数据表  
        // 在 InitDataTable 方法中，创建一个数据表，并添加了多个列。每列都有一个名称，有些列的名称包含 "En"，表示这些列将用作布尔类型。数据类型为布尔类型的列的默认值设置为 true  
        public void InitDataTable()
        {
            var table = new DataTable();
            string[] colNames = { "Index", "Name", "En","EnBigRange","EnHasLeak",
                "PreDAC1", "PreDAC2","_2ndDAC1", "TrueV1","_2ndDAC2","TrueV2", "KOUT_Voltage", "BOUT_Voltage","CheckV","TrueV", "ErrorV1", "_2ndDACOK",
                "KFEED_Voltage", "BFEED_Voltage", "ReadBackV", "ErrorV2", "VoltageRangeOK", "MaxV",

                "CurrentTestVoltage",
                "BigRangeDAC1","BigRangeADC1","TrueBigRangeC1",
                "BigRangeDAC2","BigRangeADC2","TrueBigRangeC2",
                "K_BigRange", "B_BigRange", "Check_BigRangeDAC", "CheckBigRangeC", "CheckBigRangeADC", "TrueBigRangeC", "ErrorBigRangeC", "BigRangeOK", "MaxBigRangeC",
                "JChannel","ChannelIndex","SubChannelIndex",
                "bEnFlexChannel"
            };

            foreach (var colName in colNames)
            {
                DataColumn dc = null;
                // Contains is case-sensitive, so exactly En, EnBigRange, EnHasLeak and
                // bEnFlexChannel become bool columns defaulting to true; CurrentTestVoltage has
                // only lowercase "en" and stays a string column.
                if (colName.Contains("En"))
                {
                    dc = new DataColumn(colName, typeof(bool));
                    dc.DefaultValue = true;
                }
                else
                {
                    dc = new DataColumn(colName);
                }

                table.Columns.Add(dc);
            }

            Tables.Add(table);
        }
        public void AddRow(string[] channels)
        {
            DataTable dt = this.Tables[0];
            // Appends to any existing rows rather than replacing them; an empty array adds
            // nothing.
            for (int i = 0; i < channels.Count(); i++)
            {
                DataRow dr = dt.NewRow();
                // Index is 1-based: channels {"A","B"} give rows 1/A and 2/B, with the bool
                // columns true and all others empty.
                dr["Index"] = i + 1;
                dr["Name"] = channels[i];
                dt.Rows.Add(dr);
            }
        }

        public bool LoadFromCSV(string FileName, string[] channels)  // 加载 CSV 文件到第一个 DataTable。先检查指定的文件是否存在，如果存在，将 CSV 文件的内容加载到 DataTable 中，如果发生异常则进行日志记录  
        {
            bool result = false;
            try
            {
                // Only the extension changes, so "cal.xml" is read as "cal.csv" in the same
                // folder.
                FileName = Path.ChangeExtension(FileName, "csv");
                if (File.Exists(FileName))
                {
                    DBCSVFile.LoadDataTableFromCSVWithHeader(FileName, this.Tables[0]);
                }
            }
            catch (Exception ex)
            {
                LogStorage.Logs.Add(CommonLib.LOG.LogLevel.Error, string.Format("{0} {1}", ex.Message, ex.StackTrace));
            }
            finally
            {
                //如果是第一次新建文件，加载不加载都是空表，然后添加默认内容
                var dt = Tables[0];
                // Runs even after a failed read, so a missing or broken file still yields one
                // default row per channel.
                if (dt.Rows.Count == 0) AddRow(channels);
            }
            return result;
        }
        //加载文件
        public bool Load(string FileName, string[] channels)
        {
            bool result = false;

            try
            {
                if (File.Exists(FileName))
                {
                    ReadXml(FileName);
                }
            }
            catch (Exception ex)
            {
                LogStorage.Logs.Add(CommonLib.LOG.LogLevel.Warning, string.Format("{0} {1}", ex.Message, ex.StackTrace));
            }
            finally
            {
                //如果是第一次新建文件，加载不加载都是空表，然后添加默认内容
                var dt = Tables[0];
                if (dt.Rows.Count == 0) AddRow(channels);
            }

            return result;
        }
        //保存当前文件
        public bool Save(string FileName)
        {
            bool result = false;
            try
            {
                // WriteXml with only a path writes the data without its schema and overwrites the
                // file.
                WriteXml(FileName);
                result = true;
            }
            catch (Exception ex)
            {
                LogStorage.Logs.Add(CommonLib.LOG.LogLevel.Error, string.Format("{0} {1}", ex.Message, ex.StackTrace));
            }
            return result;
        }
        public bool Save2CSV(string FileName, string strDateTime = "")
        {
            bool result = false;
            try
            {
                // Drops the input's folder as well as its extension, so the CSV is not placed
                // beside the source file.
                FileName = Path.GetFileNameWithoutExtension(FileName);
                FileName = string.Format("{0}-{1}.csv", FileName, strDateTime);

                // With strDateTime "A", "x\cal.xml" becomes "cal-A.csv" in a subfolder named by
                // today's date as yyyyMMdd; with the empty default it is "cal-.csv" in the working
                // directory.
                if (strDateTime != string.Empty)
                {
                    string dirName = DateTime.Now.ToString("yyyyMMdd");
                    if (!Directory.Exists(dirName))
                    {
                        Directory.CreateDirectory(dirName);
                    }
                    FileName = Path.Combine(dirName, FileName);
                }

                DBCSVFile.SaveDataSetToCSVWithHeader(FileName, this);
                result = true;
            }
            catch (Exception ex)
            {
                // Any failure, including a folder that cannot be created, is logged and returns
                // false.
                LogStorage.Logs.Add(CommonLib.LOG.LogLevel.Error, string.Format("{0} {1}", ex.Message, ex.StackTrace));
            }
            return result;
        }
    }
}
