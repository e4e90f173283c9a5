/*
 * Connects the window to one PowerBoardCali object that holds the board connections, the
 * calibration table and the saved port settings. On load it fills both port lists, binds the grid
 * to the first table of the calibration data set and subscribes to the calibration object's
 * events. Events that may arrive off the UI thread are re-sent through Invoke before they touch
 * the grid. The connect buttons decide between connecting and disconnecting by their own text,
 * which the board PropertyChanged handlers keep in step with each board's Connected flag. Closing
 * asks for confirmation and then saves the parameters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;

using Newtonsoft.Json;

using CommonLib.Translate;

namespace ModuleCali
{
    public partial class FormMain : Form
    {
        Translate translate = new Translate();
        /// <summary>
        /// Every button and event handler on the form works through this single instance, so its
        /// boards, table and parameters are shared state for the whole window.
        /// </summary>
        PowerBoardCali powerBoardCali = new PowerBoardCali();


        public FormMain()
        {
            InitializeComponent();
        }

        private void FormMain_Load(object sender, EventArgs e)
        {
            Init();

            InitLog();
        }

        void Init()
        {
            // Both combo boxes offer the same port list, so either board can be put on any listed
            // port.
            cmbPowerBoard.Items.AddRange(PowerBoard.Ports);
            cmbCaliBoard.Items.AddRange(PowerBoard.Ports);

            // Binding the grid here raises DataBindingComplete, which sets up the headers, frozen
            // columns and widths.
            dView.DataSource = powerBoardCali.dsCalibrate.Tables[0];
            powerBoardCali.RowSelectChangedHandler += new EventHandler<int>(RowSelectChangedHandler);

            powerBoardCali.powerBoard.PropertyChanged += new PropertyChangedEventHandler(PowerBoard_PropertyChanged);
            powerBoardCali.jBoard.PropertyChanged += new PropertyChangedEventHandler(JBoard_PropertyChanged);

            powerBoardCali.EventResultNotify += EventResultNotify;

            // Restores the saved ports, which relies on the items having been added just above.
            cmbCaliBoard.SelectedItem = powerBoardCali.param.JPort;
            cmbPowerBoard.SelectedItem = powerBoardCali.param.PowerBoardPort;

            dView.DoubleBuffered(true);

            // Mono 的 DataGridView 不触发 ColumnHeaderMouseDoubleClick，由 MouseDoubleClick 转发
            if (Type.GetType("Mono.Runtime") != null)
                dView.MouseDoubleClick += (s, e) =>
                {
                    // The forwarded event uses row index -1, which the column-double-click handler
                    // ignores anyway since it only reads the column index.
                    var hit = dView.HitTest(e.X, e.Y);
                    if (hit.Type == DataGridViewHitTestType.ColumnHeader)
                        dView_ColumnHeaderMouseDoubleClick(s, new DataGridViewCellMouseEventArgs(hit.ColumnIndex, -1, e.X, e.Y, e));
                };
        }

        /// <summary>
        /// 校准结果通知
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void EventResultNotify(object sender, PowerBoardCaliResult e)
        {
            // Invoke blocks the raising thread until the UI thread has run this method again with
            // the same arguments.
            var dataGridView = dView;
            if(dataGridView.InvokeRequired)
            {
                EventHandler <PowerBoardCaliResult>call = EventResultNotify;
                dataGridView.Invoke(call, new object[] { sender, e });
                return;
            }

            // The row is addressed by its position in dView and the cell by column name, so the
            // grid rows must stay in the same order as the calibration table rows.
            dataGridView.Rows[e.Index].Cells[e.ResultName].Style.BackColor = e.BackColor;

        }

        public void InitLog()
        {
            // Only one log tab is built, and it is labelled "All".
            TabPage tabPage1 = MakeLogTabPage(-1);
            tabPage1.Text = "All";
            tabControlLog.Controls.Add(tabPage1);
        }

        TabPage MakeLogTabPage(int LogLevel)
        {
            var log = new CommonLib.LOG.LogView();
            log.Interval = 100;
            log.Dock = DockStyle.Fill;
            // The view reads the shared log store and polls it on the interval set above.
            log.Logs = CommonLib.LOG.LogStorage.Logs;
            log.Level = LogLevel;
            log.AutoScroll = false;
            log.BringToFront();
            log.Columns[0].Resizable = DataGridViewTriState.False;
            log.Columns[1].Resizable = DataGridViewTriState.False;
            log.Columns[1].SortMode = DataGridViewColumnSortMode.Automatic;

            TabPage tabPage = new TabPage();
            tabPage.Dock = DockStyle.Fill;
            tabPage.Controls.Add(log);

            return tabPage;
        }

        void JBoard_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var caliBoard = sender as JBoard;
            // The click handlers compare against the exact text "断开连接" to choose disconnect, so
            // these strings must match them.
            BtnCaliBoard.Text = caliBoard.Connected ? "断开连接" : "开始连接";
        }

        void PowerBoard_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var powerBoard = sender as PowerBoard;
            BtnPowerBoard.Text = powerBoard.Connected ? "断开连接" : "开始连接";
        }

        void RowSelectChangedHandler(object sender, int e)
        {
            // Same marshalling as EventResultNotify; then the row at index e is highlighted in the
            // grid.
            if (this.dView.InvokeRequired)
            {
                EventHandler<int> call = RowSelectChangedHandler;
                this.Invoke(call, new object[] { sender, e });
                return;
            }

            dView.Rows[e].Selected = true;
        }

        private void BtnPowerBoard_Click(object sender, EventArgs e)
        {
            // With no port selected the click does nothing.
            if (cmbPowerBoard.SelectedItem != null)
            {
                if (BtnPowerBoard.Text == "断开连接")
                {
                    powerBoardCali.DisconnectPowerBoard();
                }
                else
                {
                    string port = cmbPowerBoard.SelectedItem.ToString();
                    powerBoardCali.InitPowerBoardPort(port);
                }
            }
        }

        private void BtnCaliBoard_Click(object sender, EventArgs e)
        {
            if (cmbCaliBoard.SelectedItem != null)
            {
                if (BtnCaliBoard.Text == "断开连接")
                {
                    powerBoardCali.DisconnectCaliBoard();
                }
                else
                {
                    string port = cmbCaliBoard.SelectedItem.ToString();
                    powerBoardCali.InitCaliBoardPort(port);
                }
            }
        }

        private async void BtnStartCali_Click(object sender, EventArgs e)
        {
            // Calibration needs both boards connected.
            if(!powerBoardCali.AllConnect)
            {
                MessageBox.Show("没有连接设备");
                return;
            }

            // The button is disabled while the awaited calibration runs, which stops a second run
            // from being started from the still-responsive window.
            BtnStartCali.Text = "正在校准";
            BtnStartCali.Enabled = false;
            await powerBoardCali.StartCalibration();
            MessageBox.Show("校准完成!");
            BtnStartCali.Text = "开始校准";
            BtnStartCali.Enabled = true;
        }


        private void dView_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            // From a worker thread, only Reset notifications are forwarded to the UI thread, and
            // any other kind is dropped.
            if (this.InvokeRequired)
            {
                if (e.ListChangedType != ListChangedType.Reset)
                    return;
                DataGridViewBindingCompleteEventHandler call = dView_DataBindingComplete;
                this.Invoke(call, new object[] { sender, e });
                return;
            }

            DataGridView dataGridView = sender as DataGridView;

            CommonLib.Windows.CustomWindows.EnableColumnSort(dataGridView, false);

            foreach (DataGridViewColumn column in dataGridView.Columns)
            {
                // Each header is replaced by the translation of its bound field name.
                column.HeaderText = translate.GetTranslate(column.DataPropertyName);
            }



            //冻结前3列
            if (dataGridView.ColumnCount > 2)
            {
                dataGridView.Columns[0].Frozen = true;
                dataGridView.Columns[1].Frozen = true;
                dataGridView.Columns[2].Frozen = true;
            }

            // Sizing runs last so that the widths fit the translated header text.
            CommonLib.Windows.CustomWindows.AutoColumnSize(dataGridView);
        }


        private void BtnSaveResult_Click(object sender, EventArgs e)
        {
            powerBoardCali.SaveResult();
        }

        private void BtnSaveResult2CSV_Click(object sender, EventArgs e)
        {
            powerBoardCali.SaveResult2CSV();
        }

        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancel keeps the form open, and parameters are saved only when the user confirms.
            if (MessageBox.Show("确认退出?", "提示", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
            {
                e.Cancel = true;
            }
            else
            {
                powerBoardCali.SaveParam();
            }
        }

        /// <summary>
        /// 函数功能测试
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnFunc_Click(object sender, EventArgs e)
        {
             // Turns on power for channel 1, then reads that channel's information; the result
             // read back is not used further.
             powerBoardCali.powerBoard.WritePowerEn(1, true);
            ChannelInfo6414 channelInfo;
            powerBoardCali.powerBoard.ReadChannelInfo(1,out channelInfo);
        }

        /// <summary>
        /// 按列赋值
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dView_ColumnHeaderMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            int columnIndex = e.ColumnIndex;
            string columnName = dView.Columns[columnIndex].Name;

            DataTable dt = dView.DataSource as DataTable;
            // Only columns whose name contains "En" are toggled. Row 0 decides the new value for
            // the whole column: if it shows "True", every row is set to false, and if its text
            // does not parse as a bool, enable stays false and every row becomes true. The values
            // are written to the bound DataTable, so the grid updates through its binding.
            if(columnName.Contains("En"))
            {
                bool enable = false;
                string firstValue = dView.Rows[0].Cells[columnName].Value.ToString();
                bool.TryParse(firstValue,out enable);
                foreach (DataRow dataRow in dt.Rows)
                {
                    dataRow[columnName] = !enable;
                }
            }


        }
    }

    public static class ExtensionMethods
    {
        public static void DoubleBuffered(this DataGridView dgv, bool setting)
        {
            Type dgvType = dgv.GetType();
            // DoubleBuffered is a non-public Control property, so it is reached by reflection, and
            // the new setting is applied to this grid instance only.
            System.Reflection.PropertyInfo pi = dgvType.GetProperty("DoubleBuffered",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            pi.SetValue(dgv, setting, null);
        }
    }
}
