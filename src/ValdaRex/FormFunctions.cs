using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DaliCtrlDevices;
using static Dali.Const;

namespace ValdaRex
{
    /// <summary>Frame details of a chosen event, shared by the windows that list events.</summary>
    static class FormFunctions
    {
        /// <summary>
        /// Shows the event held by node: its text, quality and measured lengths in text, its frame
        /// as bus levels in picture, its quality in quality when given. Other nodes clear both.
        /// </summary>
        public static void SelectedTreeNodeToFrameInfo(TreeNode node, PictureBox picture, TextBox text, Label quality)
        {
            var r = node?.Tag as DaliEvent;
            if (r == null)
            {
                text.Text = "";
                picture.Image = null;
                return;
            }
            var lengths = r.fdi != null ? r.fdi.lengths : NominalLengths(r);
            text.Text = r.p_FullString + "\r\n" + "Качество: " + r.p_Q
                + (r.fdi != null ? $" (p1 = {r.fdi.p1}%)\r\nИзмеренные длительности, мкс: " + string.Join(" ", lengths)
                                 : "\r\nНет измерений: показаны номинальные длительности");
            if (quality != null)
            {
                quality.Text = r.p_Q;
                quality.BackColor = r.p_wc;
            }
            picture.Image = DrawLevels(lengths, picture.Width, picture.Height);
        }

        /// <summary>Nominal lengths of the frame's Manchester levels (start bit, then the bits; a one is low then high).</summary>
        static int[] NominalLengths(DaliEvent r)
        {
            if (r.Frame == null) return new int[0];
            int bits = Math.Min(r.FrameLen, r.Frame.Length * 8);
            var levels = new List<bool> { false, true };
            for (int i = bits - 1; i >= 0; i--)
            {
                bool one = ((r.Frame[r.Frame.Length - 1 - i / 8] >> (i % 8)) & 1) != 0;
                levels.Add(!one);
                levels.Add(one);
            }
            var runs = new List<int>();
            int len = 1;
            for (int i = 1; i <= levels.Count; i++)
            {
                if (i < levels.Count && levels[i] == levels[i - 1]) { len++; continue; }
                // The last high level joins the idle bus and has no length of its own.
                if (i < levels.Count || !levels[i - 1]) runs.Add(len == 1 ? BitUs.RXHalfBitNorm : BitUs.RXDoubleHalfBitNorm);
                len = 1;
            }
            return runs.ToArray();
        }

        /// <summary>The levels from the idle (high) bus on, each segment red when out of tolerance.</summary>
        static Bitmap DrawLevels(int[] lengths, int width, int height)
        {
            var bmp = new Bitmap(Math.Max(width, 1), Math.Max(height, 1));
            using (var g = Graphics.FromImage(bmp))
            using (var font = new Font("Consolas", 7))
            {
                g.Clear(Color.FromArgb(16, 16, 16));
                int margin = 10, high = 20, low = height - 20;
                double total = lengths.Sum() + 2 * BitUs.RXDoubleHalfBitNorm;
                double scale = (width - 2 * margin) / total;
                double x = margin + BitUs.RXDoubleHalfBitNorm * scale;
                g.DrawLine(Pens.White, margin, high, (float)x, high);
                bool level = false;
                foreach (var us in lengths)
                {
                    int y = level ? high : low;
                    var pen = FrameDetailedInfo.Deviation(us) < 100 ? Pens.White : Pens.Red;
                    g.DrawLine(pen, (float)x, high, (float)x, low);
                    g.DrawLine(pen, (float)x, y, (float)(x + us * scale), y);
                    if (us * scale > 22) g.DrawString(us.ToString(), font, Brushes.Gray, (float)x + 1, (high + low) / 2 - 6);
                    x += us * scale;
                    level = !level;
                }
                g.DrawLine(Pens.White, (float)x, high, (float)x, low);
                g.DrawLine(Pens.White, (float)x, high, width - margin, high);
            }
            return bmp;
        }

        /// <summary>Opens the frame picture large in a window of its own.</summary>
        public static void OpenFdiForm(PictureBox picture)
        {
            if (picture.Image == null) return;
            var form = new Form { Text = "Фрейм", ClientSize = new Size(picture.Width, picture.Height * 3), WindowState = FormWindowState.Maximized };
            var big = new PictureBox { Dock = DockStyle.Fill, Image = (Image)picture.Image.Clone(), SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.FromArgb(16, 16, 16) };
            form.Controls.Add(big);
            form.Show();
        }

        /// <summary>What the colours of the events mean.</summary>
        public static void showinfo1()
        {
            MessageBox.Show(
                "Цвет события - качество фрейма по измеренным длительностям полубитов:\r\n\r\n" +
                "Зелёный: OK (отклонение до 50% допуска)\r\n" +
                "Жёлтый: Длина бита в допуске 50-75%\r\n" +
                "Оранжевый: Длина бита в допуске 75-99%\r\n" +
                "Красный: Длина бита вне допуска, или Ошибка в процессе рассчета\r\n" +
                "Тёмно-красный: Ошибка фрейма!\r\n" +
                "Белый: нет измерений (Неизвестно)",
                "Информация", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
