/*
 * Lets the user pick a CIE x,y point on a diagram and sends it as a colour to one DT8 lamp. Load
 * builds the diagram over the picture box. Each click converts the pixel to diagram units clamped
 * to 0–1000, marks the point, shows x and y, and sends both scaled to 0–65535 to the address
 * chosen in the box.
 */
using AM_VIZUALIZE;
using DaliCtrlDevices;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ValdaRex
{
    /// <summary>
    /// Sets a DT8 lamp's colour by its CIE x,y: a click on the diagram marks the point and sends it
    /// to the lamp at the chosen address. The diagram's ranges are thousandths of x and y.
    /// </summary>
    public class FormColor : Form
    {
        private System.ComponentModel.IContainer components;
        private PictureBox pictureBox1;
        private NumericUpDown numericUpDown_addr;
        private Label label1;
        private Label label_xy;
        amdiag_F diagram;

        public FormColor()
        {
            InitializeComponent();
        }

        private void FormColor_Load(object sender, EventArgs e)
        {
            // The diagram exists only after Load, and the click handler uses it directly.
            diagram = new amdiag_F(pictureBox1, new amdiag_P { data_min = 0, data_max = 900 });
        }

        private void pictureBox1_MouseClick(object sender, MouseEventArgs e)
        {
            // GetRX and GetRY can return values outside the plot, so both are clamped to 0–1000
            // before use.
            double x = Math.Max(0, Math.Min(1000, diagram.GetRX(e.X)));
            double y = Math.Max(0, Math.Min(1000, diagram.GetRY(e.Y)));
            diagram.d_2[0] = x;
            diagram.d_2[1] = y;
            diagram.d2_s = true;
            diagram.update();
            label_xy.Text = $"x = {x / 1000:0.000}, y = {y / 1000:0.000}";
            // Same address byte as the main window: box value n gives 2n+1, so 0 gives 1 and 63
            // gives 127.
            byte addr = (byte)(2 * (int)numericUpDown_addr.Value + 1);
            // Each value is scaled from thousandths to 0–65535 and truncated. Example: 313 gives
            // 0.313 × 65535 = 20512, and 1000 gives 65535.
            if (!DaliCtrlHelper.SendRGBW(App.DUselected(), (int)(x / 1000 * 65535), (int)(y / 1000 * 65535), addr))
            {
                label_xy.Text += ": нет подключенного устройства";
            }
        }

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
            this.pictureBox1 = new PictureBox();
            this.numericUpDown_addr = new NumericUpDown();
            this.label1 = new Label();
            this.label_xy = new Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_addr)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(8, 12);
            this.label1.Name = "label1";
            this.label1.Text = "Адрес:";
            // 
            // numericUpDown_addr
            // 
            this.numericUpDown_addr.Location = new Point(60, 9);
            this.numericUpDown_addr.Maximum = 63;
            this.numericUpDown_addr.Name = "numericUpDown_addr";
            this.numericUpDown_addr.Size = new Size(58, 22);
            this.numericUpDown_addr.TabIndex = 0;
            // 
            // label_xy
            // 
            this.label_xy.Location = new Point(130, 12);
            this.label_xy.Name = "label_xy";
            this.label_xy.Size = new Size(390, 20);
            this.label_xy.Text = "Выберите точку на диаграмме";
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = Color.FromArgb(8, 8, 8);
            this.pictureBox1.Location = new Point(8, 40);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(512, 560);
            this.pictureBox1.TabStop = false;
            this.pictureBox1.MouseClick += new MouseEventHandler(this.pictureBox1_MouseClick);
            // 
            // FormColor
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(528, 608);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.numericUpDown_addr);
            this.Controls.Add(this.label_xy);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "FormColor";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Цвет DT8 (CIE x, y)";
            this.Load += new EventHandler(this.FormColor_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_addr)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
