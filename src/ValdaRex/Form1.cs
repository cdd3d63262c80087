/*
 * Main window that hands user actions to App and shows their results. A device-list rebuild may
 * come from any thread and is moved to the UI thread. While it runs, a flag stops the list's own
 * check and selection events from changing adapters. Save and import go through file dialogs to
 * App; the import returns a BgWork that a 200 ms timer polls for progress and final state until it
 * is no longer busy.
 */
using DaliCtrlDevices;
using myApp;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ValdaRex
{
    /// <summary>
    /// Main window: the adapters, the live DALI event list, the app log, and the buttons that start
    /// every job.
    /// </summary>
    public class Form1 : Form
    {
        private System.ComponentModel.IContainer components;
        internal AM_WFCTRL.ListViewNF listView1;
        internal AM_WFCTRL.ListViewNF listView2;
        internal Label label_logcount;
        internal ListView listView_devices;
        internal Button button_clear;
        internal Button button_save;
        internal Button button_import;
        internal Button button_cancel;
        internal Button button_stat;
        internal NumericUpDown numericUpDown_addr;
        internal Button button_mosfet;
        internal Button button_color;
        internal ComboBox comboBox_testmode;
        internal Button button_testrun;
        internal Button button_test0;
        internal TextBox textBox_testres;
        internal ProgressBar progressBar1;
        internal Label label_bgwork;
        private Label label1;
        private Label label2;
        private System.Windows.Forms.Timer timer_bgwork;
        /// <summary>Set while the device list is rebuilt, so its own events are not taken as the user's.</summary>
        bool deviceListUpdating = false;
        /// <summary>
        /// Holds the running import from its start until the timer sees it finish; cancel and the
        /// timer act only while it is set.
        /// </summary>
        BgWork importJob = null;

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            App.init();
            test1.setTextboxRes(textBox_testres);
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            App.DeInit();
        }

        /// <summary>Shows each adapter, ticked when its events go to the live view; safe from any thread.</summary>
        public void updateDeviceList(List<DaliUSB> DU)
        {
            // A copy is taken first, so the caller's list may change while the rebuild waits for
            // the UI thread.
            var list = DU.ToList();
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => updateDeviceList(list)));
                return;
            }
            // Setting Checked and Selected below raises ItemChecked and SelectedIndexChanged, and
            // this flag makes those handlers return at once.
            deviceListUpdating = true;
            var selected = App.DUselected();
            listView_devices.BeginUpdate();
            listView_devices.Items.Clear();
            foreach (var du in list)
            {
                // The tick mirrors ext_mon as it stands, so a rebuild never changes an adapter's
                // setting.
                var item = new ListViewItem(du.ToString()) { Tag = du, Checked = du.ext_mon };
                item.SubItems.Add(du.Opened ? "открыт" : "закрыт");
                listView_devices.Items.Add(item);
                // Compared by reference with the adapter App reports as selected.
                item.Selected = du == selected;
            }
            listView_devices.EndUpdate();
            deviceListUpdating = false;
        }

        private void listView_devices_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            if (deviceListUpdating) return;
            if (e.Item.Tag is DaliUSB du) du.ext_mon = e.Item.Checked;
        }

        private void listView_devices_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (deviceListUpdating || listView_devices.SelectedIndices.Count == 0) return;
            // The row index is passed as the device ID, so the row order must match App's order of
            // devices.
            App.selectdevicebyID(listView_devices.SelectedIndices[0]);
        }

        public void fileSaveDone2()
        {
            if (InvokeRequired)
            {
                // This may be called off the UI thread; BeginInvoke queues the label update and
                // returns at once.
                BeginInvoke(new Action(fileSaveDone2));
                return;
            }
            label_bgwork.Text = "Файл сохранён";
            App.LOG?.log("Файл", "Файл сохранён", 4);
        }

        private void button_clear_Click(object sender, EventArgs e)
        {
            App.ClearLog();
        }

        private void button_save_Click(object sender, EventArgs e)
        {
            // The default file name is the current local time, to the second.
            using (var dlg = new SaveFileDialog { Filter = "Журнал шины DALI (*.dali)|*.dali", FileName = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                App.fileSave(dlg.FileName);
            }
        }

        private void button_import_Click(object sender, EventArgs e)
        {
            using (var dlg = new OpenFileDialog { Filter = "Журнал шины DALI (*.dali)|*.dali|Все файлы (*.*)|*.*" })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                var result = App.importFile(dlg.FileName);
                // App refuses a second import while one is running; importJob then keeps pointing
                // at the running job.
                if (!result.started)
                {
                    MessageBox.Show("Импорт уже выполняется", "Импорт из файла", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                importJob = result.BgWork;
            }
        }

        private void button_cancel_Click(object sender, EventArgs e)
        {
            // Does nothing when no import is tracked.
            importJob?.Cancel();
        }

        /// <summary>While the import runs its message and progress show; then how it ended.</summary>
        private void timer_bgwork_Tick(object sender, EventArgs e)
        {
            if (importJob == null) return;
            bool busy = importJob.Busy;
            progressBar1.Visible = button_cancel.Visible = busy;
            // ProgressBar throws when Value is above Maximum, so Maximum is set first with a floor
            // of 1 and Value is clamped to it. Example: progressMax 0 and progressVal 0 give 0 of
            // 1.
            progressBar1.Maximum = Math.Max(importJob.progressMax, 1);
            progressBar1.Value = Math.Min(importJob.progressVal, progressBar1.Maximum);
            label_bgwork.Text = importJob.name + ": " + importJob.message;
            // While busy, only progress and message are shown. Once the job stops, its end state
            // is labelled a single time and the job is dropped.
            if (busy) return;
            // Cancellation is reported first. An error keeps the job's own message, which
            // MonFile.load starts with the Ошибка prefix. Anything else counts as finished.
            if (importJob.cancelToken.IsCancellationRequested) label_bgwork.Text = importJob.name + ": отменён";
            else if (!importJob.message.StartsWith("Ошибка")) label_bgwork.Text = importJob.name + ": завершён";
            importJob = null;
        }

        private void button_stat_Click(object sender, EventArgs e)
        {
            new FormStat1(App.stat1).Show(this);
        }

        private void button_mosfet_Click(object sender, EventArgs e)
        {
            // The 0–63 address becomes the byte 2n+1. Example: 5 gives 11, and the maximum 63
            // gives 127, so the cast never overflows.
            using (var form = new formMosfet(App.DUselected(), (byte)(2 * (int)numericUpDown_addr.Value + 1)))
            {
                form.ShowDialog(this);
            }
        }

        private void button_color_Click(object sender, EventArgs e)
        {
            new FormColor().Show(this);
        }

        private void button_testrun_Click(object sender, EventArgs e)
        {
            test1.Run(comboBox_testmode.SelectedIndex);
        }

        private void button_test0_Click(object sender, EventArgs e)
        {
            test1.test0();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the fixed layout and wires every handler. The timer is enabled here and ticks
        /// every 200 ms on the UI thread, doing nothing until an import is set.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.listView1 = new AM_WFCTRL.ListViewNF();
            this.listView2 = new AM_WFCTRL.ListViewNF();
            this.label_logcount = new Label();
            this.listView_devices = new ListView();
            this.button_clear = new Button();
            this.button_save = new Button();
            this.button_import = new Button();
            this.button_cancel = new Button();
            this.button_stat = new Button();
            this.numericUpDown_addr = new NumericUpDown();
            this.button_mosfet = new Button();
            this.button_color = new Button();
            this.comboBox_testmode = new ComboBox();
            this.button_testrun = new Button();
            this.button_test0 = new Button();
            this.textBox_testres = new TextBox();
            this.progressBar1 = new ProgressBar();
            this.label_bgwork = new Label();
            this.label1 = new Label();
            this.label2 = new Label();
            this.timer_bgwork = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_addr)).BeginInit();
            this.SuspendLayout();
            // 
            // listView_devices
            // 
            this.listView_devices.CheckBoxes = true;
            this.listView_devices.Columns.Add("Устройство (галочка: в журнал)", 190);
            this.listView_devices.Columns.Add("Состояние", 90);
            this.listView_devices.FullRowSelect = true;
            this.listView_devices.HideSelection = false;
            this.listView_devices.Location = new Point(8, 8);
            this.listView_devices.MultiSelect = false;
            this.listView_devices.Name = "listView_devices";
            this.listView_devices.Size = new Size(300, 96);
            this.listView_devices.TabIndex = 0;
            this.listView_devices.View = View.Details;
            this.listView_devices.ItemChecked += new ItemCheckedEventHandler(this.listView_devices_ItemChecked);
            this.listView_devices.SelectedIndexChanged += new EventHandler(this.listView_devices_SelectedIndexChanged);
            // 
            // button_clear
            // 
            this.button_clear.Location = new Point(320, 8);
            this.button_clear.Name = "button_clear";
            this.button_clear.Size = new Size(110, 26);
            this.button_clear.TabIndex = 1;
            this.button_clear.Text = "Очистить";
            this.button_clear.UseVisualStyleBackColor = true;
            this.button_clear.Click += new EventHandler(this.button_clear_Click);
            // 
            // button_save
            // 
            this.button_save.Location = new Point(436, 8);
            this.button_save.Name = "button_save";
            this.button_save.Size = new Size(110, 26);
            this.button_save.TabIndex = 2;
            this.button_save.Text = "Сохранить...";
            this.button_save.UseVisualStyleBackColor = true;
            this.button_save.Click += new EventHandler(this.button_save_Click);
            // 
            // button_import
            // 
            this.button_import.Location = new Point(552, 8);
            this.button_import.Name = "button_import";
            this.button_import.Size = new Size(110, 26);
            this.button_import.TabIndex = 3;
            this.button_import.Text = "Импорт...";
            this.button_import.UseVisualStyleBackColor = true;
            this.button_import.Click += new EventHandler(this.button_import_Click);
            // 
            // button_stat
            // 
            this.button_stat.Location = new Point(668, 8);
            this.button_stat.Name = "button_stat";
            this.button_stat.Size = new Size(110, 26);
            this.button_stat.TabIndex = 4;
            this.button_stat.Text = "Статистика";
            this.button_stat.UseVisualStyleBackColor = true;
            this.button_stat.Click += new EventHandler(this.button_stat_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(320, 46);
            this.label1.Name = "label1";
            this.label1.Text = "Адрес:";
            // 
            // numericUpDown_addr
            // 
            this.numericUpDown_addr.Location = new Point(372, 43);
            this.numericUpDown_addr.Maximum = 63;
            this.numericUpDown_addr.Name = "numericUpDown_addr";
            this.numericUpDown_addr.Size = new Size(58, 22);
            this.numericUpDown_addr.TabIndex = 5;
            // 
            // button_mosfet
            // 
            this.button_mosfet.Location = new Point(436, 41);
            this.button_mosfet.Name = "button_mosfet";
            this.button_mosfet.Size = new Size(110, 26);
            this.button_mosfet.TabIndex = 6;
            this.button_mosfet.Text = "MOSFET диммер";
            this.button_mosfet.UseVisualStyleBackColor = true;
            this.button_mosfet.Click += new EventHandler(this.button_mosfet_Click);
            // 
            // button_color
            // 
            this.button_color.Location = new Point(552, 41);
            this.button_color.Name = "button_color";
            this.button_color.Size = new Size(110, 26);
            this.button_color.TabIndex = 7;
            this.button_color.Text = "Цвет (DT8)";
            this.button_color.UseVisualStyleBackColor = true;
            this.button_color.Click += new EventHandler(this.button_color_Click);
            // 
            // comboBox_testmode
            // 
            this.comboBox_testmode.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox_testmode.Items.AddRange(new object[] { "0: символы", "1: адреса", "2: нулевые фреймы" });
            this.comboBox_testmode.Location = new Point(320, 76);
            this.comboBox_testmode.Name = "comboBox_testmode";
            this.comboBox_testmode.SelectedIndex = 0;
            this.comboBox_testmode.Size = new Size(110, 24);
            this.comboBox_testmode.TabIndex = 8;
            // 
            // button_testrun
            // 
            this.button_testrun.Location = new Point(436, 75);
            this.button_testrun.Name = "button_testrun";
            this.button_testrun.Size = new Size(110, 26);
            this.button_testrun.TabIndex = 9;
            this.button_testrun.Text = "Тест шины";
            this.button_testrun.UseVisualStyleBackColor = true;
            this.button_testrun.Click += new EventHandler(this.button_testrun_Click);
            // 
            // textBox_testres
            // 
            this.textBox_testres.Location = new Point(552, 77);
            this.textBox_testres.Name = "textBox_testres";
            this.textBox_testres.ReadOnly = true;
            this.textBox_testres.Size = new Size(110, 22);
            this.textBox_testres.TabIndex = 10;
            // 
            // button_test0
            // 
            this.button_test0.Location = new Point(668, 75);
            this.button_test0.Name = "button_test0";
            this.button_test0.Size = new Size(110, 26);
            this.button_test0.TabIndex = 11;
            this.button_test0.Text = "test0";
            this.button_test0.UseVisualStyleBackColor = true;
            this.button_test0.Click += new EventHandler(this.button_test0_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(800, 14);
            this.label2.Name = "label2";
            this.label2.Text = "Событий:";
            // 
            // label_logcount
            // 
            this.label_logcount.AutoSize = true;
            this.label_logcount.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Bold);
            this.label_logcount.Location = new Point(870, 12);
            this.label_logcount.Name = "label_logcount";
            this.label_logcount.Text = "0";
            // 
            // label_bgwork
            // 
            this.label_bgwork.Location = new Point(800, 40);
            this.label_bgwork.Name = "label_bgwork";
            this.label_bgwork.Size = new Size(195, 32);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new Point(800, 77);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(110, 22);
            this.progressBar1.Visible = false;
            // 
            // button_cancel
            // 
            this.button_cancel.Location = new Point(916, 75);
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.Size = new Size(74, 26);
            this.button_cancel.TabIndex = 12;
            this.button_cancel.Text = "Отмена";
            this.button_cancel.UseVisualStyleBackColor = true;
            this.button_cancel.Visible = false;
            this.button_cancel.Click += new EventHandler(this.button_cancel_Click);
            // 
            // listView2
            // 
            this.listView2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listView2.Font = new Font("Consolas", 9F);
            this.listView2.FullRowSelect = true;
            this.listView2.Location = new Point(8, 112);
            this.listView2.Name = "listView2";
            this.listView2.Size = new Size(984, 400);
            this.listView2.TabIndex = 13;
            this.listView2.View = View.Details;
            // 
            // listView1
            // 
            this.listView1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listView1.FullRowSelect = true;
            this.listView1.Location = new Point(8, 518);
            this.listView1.Name = "listView1";
            this.listView1.Size = new Size(984, 140);
            this.listView1.TabIndex = 14;
            this.listView1.View = View.Details;
            // 
            // timer_bgwork
            // 
            this.timer_bgwork.Enabled = true;
            this.timer_bgwork.Interval = 200;
            this.timer_bgwork.Tick += new EventHandler(this.timer_bgwork_Tick);
            // 
            // Form1
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(1000, 666);
            this.Controls.Add(this.listView_devices);
            this.Controls.Add(this.button_clear);
            this.Controls.Add(this.button_save);
            this.Controls.Add(this.button_import);
            this.Controls.Add(this.button_stat);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.numericUpDown_addr);
            this.Controls.Add(this.button_mosfet);
            this.Controls.Add(this.button_color);
            this.Controls.Add(this.comboBox_testmode);
            this.Controls.Add(this.button_testrun);
            this.Controls.Add(this.textBox_testres);
            this.Controls.Add(this.button_test0);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label_logcount);
            this.Controls.Add(this.label_bgwork);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.button_cancel);
            this.Controls.Add(this.listView2);
            this.Controls.Add(this.listView1);
            this.Name = "Form1";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "DALI монитор";
            this.FormClosing += new FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new EventHandler(this.Form1_Load);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_addr)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
