// Stand-in for CommonLib.LOG of the maker's shared library CommonLib, which cannot be had:
// an in-memory log store and a grid that shows it.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CommonLib.LOG
{
    public enum LogLevel { Info, Warning, Error }

    public class LogEntry
    {
        public DateTime Time;
        public LogLevel Level;
        public string Text;
    }

    /// <summary>线程安全的日志存储</summary>
    public class LogStorage
    {
        public static LogStorage Logs { get; } = new LogStorage();

        readonly List<LogEntry> entries = new List<LogEntry>();

        public void Add(LogLevel level, string text)
        {
            lock (entries)
                entries.Add(new LogEntry { Time = DateTime.Now, Level = level, Text = text });
        }

        /// <summary>从 start 开始的日志</summary>
        public LogEntry[] From(int start)
        {
            lock (entries)
                return entries.GetRange(start, Math.Max(0, entries.Count - start)).ToArray();
        }
    }

    /// <summary>按级别显示日志的表格，定时刷新</summary>
    public class LogView : DataGridView
    {
        readonly Timer timer = new Timer();
        int shown;

        public LogStorage Logs { get; set; }
        /// <summary>-1 显示全部级别</summary>
        public int Level { get; set; } = -1;
        /// <summary>显示最新一行</summary>
        public bool AutoScroll { get; set; } = true;
        public int Interval { get => timer.Interval; set => timer.Interval = value; }

        public LogView()
        {
            ReadOnly = true;
            AllowUserToAddRows = false;
            RowHeadersVisible = false;
            Columns.Add("Time", "时间");
            Columns.Add("Text", "内容");
            Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            timer.Tick += (s, e) => RefreshLogs();
            timer.Start();
        }

        void RefreshLogs()
        {
            if (Logs == null) return;
            var entries = Logs.From(shown);
            shown += entries.Length;
            foreach (var entry in entries)
            {
                if (Level != -1 && Level != (int)entry.Level) continue;
                int row = Rows.Add(entry.Time.ToString("HH:mm:ss.fff"), entry.Text);
                if (entry.Level == LogLevel.Error) Rows[row].DefaultCellStyle.ForeColor = System.Drawing.Color.Red;
            }
            if (AutoScroll && RowCount > 0) FirstDisplayedScrollingRowIndex = RowCount - 1;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
