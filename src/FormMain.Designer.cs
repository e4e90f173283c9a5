namespace ModuleCali
{
    partial class FormMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.grpParam = new System.Windows.Forms.GroupBox();
            this.BtnFunc = new System.Windows.Forms.Button();
            this.BtnSaveResult2CSV = new System.Windows.Forms.Button();
            this.BtnSaveResult = new System.Windows.Forms.Button();
            this.BtnStartCali = new System.Windows.Forms.Button();
            this.BtnCaliBoard = new System.Windows.Forms.Button();
            this.BtnPowerBoard = new System.Windows.Forms.Button();
            this.labelCalibrateBoard = new System.Windows.Forms.Label();
            this.cmbCaliBoard = new System.Windows.Forms.ComboBox();
            this.labelPowerBoard = new System.Windows.Forms.Label();
            this.cmbPowerBoard = new System.Windows.Forms.ComboBox();
            this.dView = new System.Windows.Forms.DataGridView();
            this.pnlLog = new System.Windows.Forms.Panel();
            this.tabControlLog = new System.Windows.Forms.TabControl();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.grpParam.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dView)).BeginInit();
            this.pnlLog.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 300F));
            this.tableLayoutPanel1.Controls.Add(this.panel1, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.dView, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.pnlLog, 0, 2);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(1026, 445);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.grpParam);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(729, 3);
            this.panel1.Name = "panel1";
            this.tableLayoutPanel1.SetRowSpan(this.panel1, 2);
            this.panel1.Size = new System.Drawing.Size(294, 290);
            this.panel1.TabIndex = 0;
            // 
            // grpParam
            // 
            this.grpParam.Controls.Add(this.BtnFunc);
            this.grpParam.Controls.Add(this.BtnSaveResult2CSV);
            this.grpParam.Controls.Add(this.BtnSaveResult);
            this.grpParam.Controls.Add(this.BtnStartCali);
            this.grpParam.Controls.Add(this.BtnCaliBoard);
            this.grpParam.Controls.Add(this.BtnPowerBoard);
            this.grpParam.Controls.Add(this.labelCalibrateBoard);
            this.grpParam.Controls.Add(this.cmbCaliBoard);
            this.grpParam.Controls.Add(this.labelPowerBoard);
            this.grpParam.Controls.Add(this.cmbPowerBoard);
            this.grpParam.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpParam.Location = new System.Drawing.Point(0, 0);
            this.grpParam.Name = "grpParam";
            this.grpParam.Size = new System.Drawing.Size(294, 290);
            this.grpParam.TabIndex = 0;
            this.grpParam.TabStop = false;
            this.grpParam.Text = "参数设置";
            // 
            // BtnFunc
            // 
            this.BtnFunc.Location = new System.Drawing.Point(206, 104);
            this.BtnFunc.Name = "BtnFunc";
            this.BtnFunc.Size = new System.Drawing.Size(75, 23);
            this.BtnFunc.TabIndex = 9;
            this.BtnFunc.Text = "函数测试";
            this.BtnFunc.UseVisualStyleBackColor = true;
            this.BtnFunc.Click += new System.EventHandler(this.BtnFunc_Click);
            // 
            // BtnSaveResult2CSV
            // 
            this.BtnSaveResult2CSV.Location = new System.Drawing.Point(13, 75);
            this.BtnSaveResult2CSV.Name = "BtnSaveResult2CSV";
            this.BtnSaveResult2CSV.Size = new System.Drawing.Size(75, 23);
            this.BtnSaveResult2CSV.TabIndex = 8;
            this.BtnSaveResult2CSV.Text = "保存CSV";
            this.BtnSaveResult2CSV.UseVisualStyleBackColor = true;
            this.BtnSaveResult2CSV.Click += new System.EventHandler(this.BtnSaveResult2CSV_Click);
            // 
            // BtnSaveResult
            // 
            this.BtnSaveResult.Location = new System.Drawing.Point(13, 104);
            this.BtnSaveResult.Name = "BtnSaveResult";
            this.BtnSaveResult.Size = new System.Drawing.Size(75, 23);
            this.BtnSaveResult.TabIndex = 7;
            this.BtnSaveResult.Text = "保存结果";
            this.BtnSaveResult.UseVisualStyleBackColor = true;
            this.BtnSaveResult.Click += new System.EventHandler(this.BtnSaveResult_Click);
            // 
            // BtnStartCali
            // 
            this.BtnStartCali.Location = new System.Drawing.Point(206, 75);
            this.BtnStartCali.Name = "BtnStartCali";
            this.BtnStartCali.Size = new System.Drawing.Size(75, 23);
            this.BtnStartCali.TabIndex = 6;
            this.BtnStartCali.Text = "开始校准";
            this.BtnStartCali.UseVisualStyleBackColor = true;
            this.BtnStartCali.Click += new System.EventHandler(this.BtnStartCali_Click);
            // 
            // BtnCaliBoard
            // 
            this.BtnCaliBoard.Location = new System.Drawing.Point(206, 46);
            this.BtnCaliBoard.Name = "BtnCaliBoard";
            this.BtnCaliBoard.Size = new System.Drawing.Size(75, 23);
            this.BtnCaliBoard.TabIndex = 5;
            this.BtnCaliBoard.Text = "连接";
            this.BtnCaliBoard.UseVisualStyleBackColor = true;
            this.BtnCaliBoard.Click += new System.EventHandler(this.BtnCaliBoard_Click);
            // 
            // BtnPowerBoard
            // 
            this.BtnPowerBoard.Location = new System.Drawing.Point(206, 20);
            this.BtnPowerBoard.Name = "BtnPowerBoard";
            this.BtnPowerBoard.Size = new System.Drawing.Size(75, 23);
            this.BtnPowerBoard.TabIndex = 4;
            this.BtnPowerBoard.Text = "连接";
            this.BtnPowerBoard.UseVisualStyleBackColor = true;
            this.BtnPowerBoard.Click += new System.EventHandler(this.BtnPowerBoard_Click);
            // 
            // labelCalibrateBoard
            // 
            this.labelCalibrateBoard.AutoSize = true;
            this.labelCalibrateBoard.Location = new System.Drawing.Point(11, 50);
            this.labelCalibrateBoard.Name = "labelCalibrateBoard";
            this.labelCalibrateBoard.Size = new System.Drawing.Size(65, 12);
            this.labelCalibrateBoard.TabIndex = 3;
            this.labelCalibrateBoard.Text = "校准板串口";
            // 
            // cmbCaliBoard
            // 
            this.cmbCaliBoard.FormattingEnabled = true;
            this.cmbCaliBoard.Location = new System.Drawing.Point(79, 46);
            this.cmbCaliBoard.Name = "cmbCaliBoard";
            this.cmbCaliBoard.Size = new System.Drawing.Size(121, 20);
            this.cmbCaliBoard.TabIndex = 2;
            // 
            // labelPowerBoard
            // 
            this.labelPowerBoard.AutoSize = true;
            this.labelPowerBoard.Location = new System.Drawing.Point(11, 24);
            this.labelPowerBoard.Name = "labelPowerBoard";
            this.labelPowerBoard.Size = new System.Drawing.Size(65, 12);
            this.labelPowerBoard.TabIndex = 1;
            this.labelPowerBoard.Text = "电源板串口";
            // 
            // cmbPowerBoard
            // 
            this.cmbPowerBoard.FormattingEnabled = true;
            this.cmbPowerBoard.Location = new System.Drawing.Point(79, 20);
            this.cmbPowerBoard.Name = "cmbPowerBoard";
            this.cmbPowerBoard.Size = new System.Drawing.Size(121, 20);
            this.cmbPowerBoard.TabIndex = 0;
            // 
            // dView
            // 
            this.dView.AllowUserToAddRows = false;
            this.dView.AllowUserToDeleteRows = false;
            this.dView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.tableLayoutPanel1.SetColumnSpan(this.dView, 2);
            this.dView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dView.Location = new System.Drawing.Point(3, 3);
            this.dView.MultiSelect = false;
            this.dView.Name = "dView";
            this.tableLayoutPanel1.SetRowSpan(this.dView, 2);
            this.dView.RowTemplate.Height = 23;
            this.dView.Size = new System.Drawing.Size(720, 290);
            this.dView.TabIndex = 1;
            this.dView.ColumnHeaderMouseDoubleClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dView_ColumnHeaderMouseDoubleClick);
            this.dView.DataBindingComplete += new System.Windows.Forms.DataGridViewBindingCompleteEventHandler(this.dView_DataBindingComplete);
            // 
            // pnlLog
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.pnlLog, 3);
            this.pnlLog.Controls.Add(this.tabControlLog);
            this.pnlLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlLog.Location = new System.Drawing.Point(3, 299);
            this.pnlLog.Name = "pnlLog";
            this.pnlLog.Size = new System.Drawing.Size(1020, 143);
            this.pnlLog.TabIndex = 2;
            // 
            // tabControlLog
            // 
            this.tabControlLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlLog.Location = new System.Drawing.Point(0, 0);
            this.tabControlLog.Name = "tabControlLog";
            this.tabControlLog.SelectedIndex = 0;
            this.tabControlLog.Size = new System.Drawing.Size(1020, 143);
            this.tabControlLog.TabIndex = 0;
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1026, 445);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormMain";
            this.Text = "6414模组PG校准程序";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMain_FormClosing);
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.grpParam.ResumeLayout(false);
            this.grpParam.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dView)).EndInit();
            this.pnlLog.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.GroupBox grpParam;
        private System.Windows.Forms.Label labelCalibrateBoard;
        private System.Windows.Forms.ComboBox cmbCaliBoard;
        private System.Windows.Forms.Label labelPowerBoard;
        private System.Windows.Forms.ComboBox cmbPowerBoard;
        private System.Windows.Forms.Button BtnCaliBoard;
        private System.Windows.Forms.Button BtnPowerBoard;
        private System.Windows.Forms.Button BtnStartCali;
        private System.Windows.Forms.DataGridView dView;
        private System.Windows.Forms.Button BtnSaveResult;
        private System.Windows.Forms.Button BtnSaveResult2CSV;
        private System.Windows.Forms.Panel pnlLog;
        private System.Windows.Forms.TabControl tabControlLog;
        private System.Windows.Forms.Button BtnFunc;
    }
}
