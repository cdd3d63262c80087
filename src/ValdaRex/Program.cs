/*
 * Configures one dimmer device at a given bus address and starts the application. The dialog wraps
 * the shared DaliUSB connection in a DaliMosfet bound to that address. Each setting button calls
 * one setter on it. On success the button saves the settings and reports the result, and it always
 * refreshes the status label. The read button queries the device and refreshes only on success.
 * Main installs the bus enumerator, then creates and runs the main window.
 */
using Dali;
using DaliCtrlDevices;
using DaliUsb;
using DaliUsb.DaliDevices;
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace ValdaRex
{
    public class formMosfet : Form
    {
        DaliCtrlDevices.DaliUSB daliusb;
        DaliMosfet devMosfet;
        private System.ComponentModel.IContainer components;
        private Button brn_settrail;
        private Button btn_setlead;
        private Button btn_setline;
        private Button btn_setlog;
        private Label label1;
        private Button button1;
        private Label label2;
        private Label label3;
        /// <summary>
        /// Default only; the constructor always overwrites it with the caller's address.
        /// </summary>
        byte addr = 1;
        public formMosfet(DaliCtrlDevices.DaliUSB daliusb, byte addr)
        {
            InitializeComponent();
            this.addr = addr;
            this.daliusb = daliusb;
            // Every handler in the form goes through this one device object, built over the
            // caller's connection.
            devMosfet = new DaliMosfet(daliusb, addr);
        }

        /// <summary>
        /// Shows the status cached in Settings without asking the device, so after a failed call it
        /// keeps whatever value was last stored.
        /// </summary>
        void update()
        {
            label2.Text = devMosfet.Settings.dimmerStatus.ToString();
        }


        /// <summary>
        /// SaveSettings runs only when the setter returns true, and the success message depends
        /// only on that setter result.
        /// </summary>
        private void btn_setlog_Click(object sender, EventArgs e)
        {
            if (devMosfet.SetDimmingCurveLog())
            {
                devMosfet.SaveSettings();
                MessageBox.Show("Успешно!", "Результат операции", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else
            {
                MessageBox.Show("Ошибка!", "Результат операции", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // The label is refreshed on both outcomes.
            update();
        }

        /// <summary>
        /// Same pattern as the logarithmic handler, with the linear curve.
        /// </summary>
        private void btn_setline_Click(object sender, EventArgs e)
        {
            if (devMosfet.SetDimmingCurveLine())
            {
                devMosfet.SaveSettings();
                MessageBox.Show("Успешно!", "Результат операции", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else
            {
                MessageBox.Show("Ошибка!", "Результат операции", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            update();
        }

        /// <summary>
        /// Same pattern, selecting leading-edge control.
        /// </summary>
        private void btn_setlead_Click(object sender, EventArgs e)
        {
            if (devMosfet.SetEdgeLeading())
            {
                devMosfet.SaveSettings();
                MessageBox.Show("Успешно!", "Результат операции", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else
            {
                MessageBox.Show("Ошибка!", "Результат операции", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            update();
        }

        /// <summary>
        /// Same pattern, selecting trailing-edge control.
        /// </summary>
        private void brn_settrail_Click(object sender, EventArgs e)
        {
            if (devMosfet.SetEdgeTrailing())
            {
                devMosfet.SaveSettings();
                MessageBox.Show("Успешно!", "Результат операции", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else
            {
                MessageBox.Show("Ошибка!", "Результат операции", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            update();
        }

        /// <summary>
        /// addr is already set by the constructor when Load fires, so the heading shows the real
        /// address.
        /// </summary>
        private void formMosfet_Load(object sender, EventArgs e)
        {
            string addrstr = Dali.Functions.GetStringAdress(addr);
            label1.Text = "Работа с устройством по адресу: " + addrstr;
        }

        /// <summary>
        /// On a failed query the status label keeps its previous text.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (devMosfet.QueryDimmerStatus())
            {
                update();
            }
            else
            {
                MessageBox.Show("Ошибка!", "Результат операции", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// InitializeComponent here never assigns components, so only the base disposal does work.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.brn_settrail = new Button();
            this.btn_setlead = new Button();
            this.btn_setline = new Button();
            this.btn_setlog = new Button();
            this.label1 = new Label();
            this.button1 = new Button();
            this.label2 = new Label();
            this.label3 = new Label();
            this.SuspendLayout();
            // 
            // brn_settrail
            // 
            this.brn_settrail.Font = new Font("Microsoft Sans Serif", 7.8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.brn_settrail.Location = new Point(11, 240);
            this.brn_settrail.Margin = new Padding(2);
            this.brn_settrail.Name = "brn_settrail";
            this.brn_settrail.Size = new Size(371, 26);
            this.brn_settrail.TabIndex = 237;
            this.brn_settrail.Tag = "37";
            this.brn_settrail.Text = "Установить: управление по заднему фронту (Trailing Edge)";
            this.brn_settrail.UseVisualStyleBackColor = true;
            this.brn_settrail.Click += new EventHandler(this.brn_settrail_Click);
            // 
            // btn_setlead
            // 
            this.btn_setlead.Font = new Font("Microsoft Sans Serif", 7.8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.btn_setlead.Location = new Point(11, 270);
            this.btn_setlead.Margin = new Padding(2);
            this.btn_setlead.Name = "btn_setlead";
            this.btn_setlead.Size = new Size(371, 26);
            this.btn_setlead.TabIndex = 236;
            this.btn_setlead.Tag = "37";
            this.btn_setlead.Text = "Установить: управление по переднему фронту (Leading Edge)";
            this.btn_setlead.UseVisualStyleBackColor = true;
            this.btn_setlead.Click += new EventHandler(this.btn_setlead_Click);
            // 
            // btn_setline
            // 
            this.btn_setline.Font = new Font("Microsoft Sans Serif", 7.8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.btn_setline.Location = new Point(11, 202);
            this.btn_setline.Margin = new Padding(2);
            this.btn_setline.Name = "btn_setline";
            this.btn_setline.Size = new Size(371, 26);
            this.btn_setline.TabIndex = 235;
            this.btn_setline.Tag = "37";
            this.btn_setline.Text = "Установить: кривая диммирования = линейная";
            this.btn_setline.UseVisualStyleBackColor = true;
            this.btn_setline.Click += new EventHandler(this.btn_setline_Click);
            // 
            // btn_setlog
            // 
            this.btn_setlog.Font = new Font("Microsoft Sans Serif", 7.8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.btn_setlog.Location = new Point(11, 172);
            this.btn_setlog.Margin = new Padding(2);
            this.btn_setlog.Name = "btn_setlog";
            this.btn_setlog.Size = new Size(371, 26);
            this.btn_setlog.TabIndex = 234;
            this.btn_setlog.Tag = "37";
            this.btn_setlog.Text = "Установить: кривая диммирования = логарифмическая";
            this.btn_setlog.UseVisualStyleBackColor = true;
            this.btn_setlog.Click += new EventHandler(this.btn_setlog_Click);
            // 
            // label1
            // 
            this.label1.Location = new Point(8, 9);
            this.label1.Name = "label1";
            this.label1.Size = new Size(374, 20);
            this.label1.TabIndex = 238;
            this.label1.Text = "Работа с устройством по адресу:";
            // 
            // button1
            // 
            this.button1.Font = new Font("Microsoft Sans Serif", 7.8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.button1.Location = new Point(11, 38);
            this.button1.Margin = new Padding(2);
            this.button1.Name = "button1";
            this.button1.Size = new Size(371, 26);
            this.button1.TabIndex = 239;
            this.button1.Tag = "37";
            this.button1.Text = "Прочитать параметры из устройства";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // label2
            // 
            this.label2.BorderStyle = BorderStyle.FixedSingle;
            this.label2.Location = new Point(12, 98);
            this.label2.Name = "label2";
            this.label2.Size = new Size(370, 45);
            this.label2.TabIndex = 240;
            this.label2.Text = "Неизвестно";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(12, 78);
            this.label3.Name = "label3";
            this.label3.Size = new Size(175, 16);
            this.label3.TabIndex = 241;
            this.label3.Text = "Параметры в устройстве:";
            // 
            // formMosfet
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(393, 309);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.brn_settrail);
            this.Controls.Add(this.btn_setlead);
            this.Controls.Add(this.btn_setline);
            this.Controls.Add(this.btn_setlog);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "formMosfet";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Mosfet Dimmer";
            this.Load += new EventHandler(this.formMosfet_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    static class Program
    {
        /// <summary>
        /// The adapters are those of the DALI bus stand-in (stubs/DaliBusStandIn.cs); the main
        /// window is App.f1.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The enumerator is installed before any form exists, so it is in place for anything
            // the main form does with DaliUSB.
            DaliUSB.Enumerator = new DaliBusStandIn.SimBus();
            // Both calls must precede creation of the first window.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The main window is stored in App.f1 before Run starts the message loop.
            App.f1 = new Form1();
            Application.Run(App.f1);
        }
    }
}
