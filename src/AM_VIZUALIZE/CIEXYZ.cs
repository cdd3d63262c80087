/*
 * Paints a colour field into a rectangle of a bitmap. DRAW_XY samples a grid of points, GetRGBW
 * turns each point into three channel values that add up to a fixed total, and ct255 scales them
 * to byte range before each cell is filled. A white dot is drawn last, on top of the field.
 */
using System.Drawing;

namespace AM_VIZUALIZE {
    public static class CIEXYZ {
        /// <summary>
        /// Doubles the value and clamps it to 0..255, so 100 gives 200, 140 gives 280 and then 255,
        /// and negatives give 0.
        /// </summary>
        static int ct255(double c) { int t = (int)(c * 2); if (t < 0) t = 0; if (t > 255) t = 255; return t; }
        private class cdata { public double x, y, l, r, g, b; }
        static cdata GetRGBW(double x, double y, double l) {
            cdata c = new cdata() { x = x, y = y, l = l };
            // Zero inputs become 1 because y is a divisor below, while c.x and c.y keep the values
            // passed in.
            if (x == 0) x = 1; //white W
            if (y == 0) y = 1; //white y;
            double cmax, cw, ck, magic, dxw, dxc, dxk;
            uint[] d = { 65534, 1000, 1000, 1000, // xyz W
            3240, 1537, 496, // RGB CIExyz XYZ2RGB
            1875, 41, 969, // RGB CIExyz XYZ2RGB
            55, 204, 1057, 254} ; // RGB CIExyz XYZ2RGB
            cmax = d[0] - x;
            if (cmax > y) cmax -= y; else cmax = 0;
            cw = d[1]; ck = d[2];
            dxw = d[3];
            cw = cw * x / y;
            dxw = dxw * cmax / y;
            dxc = cw * d[4] - ck * d[5] - dxw * d[6];
            magic = dxc;
            dxk = ck * d[7] + dxw * d[8] - cw * d[9];
            if (dxk < magic) magic = dxk;
            dxw = cw * d[10] - ck * d[11] + dxw * d[12];
            if (dxw < magic) magic = dxw;
            // Shifting all three by the most negative one makes the smallest channel exactly zero.
            if (magic < 0) { dxc -= magic; dxk -= magic; dxw -= magic; } //minus - color black
            // Dividing by sum/l makes the three channels add up to l, so with l = 250 no channel
            // exceeds 250 before ct255 doubles it.
            magic = (dxc + dxk + dxw) / l;
            dxc /= magic; dxk /= magic; dxw /= magic;
            c.r = dxc; c.g = dxk; c.b = dxw;
            return c;
        }
        public static void DRAW_XY(Bitmap bmp1, Rectangle r) {
            int ww = r.Width, hh = r.Height, xx = r.X, yy = r.Y;
            double l = 250, xmax = 0xCCCC, ymax = 0xE666, xdiv = 200, ydiv = 225;
            Graphics g = Graphics.FromImage(bmp1);
            Pen pen1 = new Pen(Color.FromArgb(255, 0, 0), 1);
            double pxw = ww / xdiv, pyh = hh / ydiv, sx = xmax / xdiv, sy = ymax / ydiv;
            double cx = xx + ww * 0.48, cy = yy + hh - hh * 0.37;
            double r1 = (ww + hh) / 200;
            for (int row = 0; row <= xdiv; row++) {
                for (int line = 0; line <= ydiv; line++) {
                    cdata c = GetRGBW(row * sx, line * sy, l);
                    Color cl1 = Color.FromArgb(ct255(c.r), ct255(c.g), ct255(c.b));
                    // Each cell is one pixel wider and taller than the truncated step so that
                    // truncation leaves no gaps, and line index 0 is drawn at the bottom edge of
                    // the rectangle.
                    using (SolidBrush brush = new SolidBrush(cl1))
                        g.FillRectangle(brush, xx + (int)(row * pxw), yy + (int)(hh - pyh - line * pyh), (int)pxw + 1, (int)pyh + 1);
                }
            }
            g.FillEllipse(new SolidBrush(Color.White), (int)(cx - r1), (int)(cy - r1), (int)(r1 * 2), (int)(r1 * 2));
            g.Dispose();
        }
    }
}
