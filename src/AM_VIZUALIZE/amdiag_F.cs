/*
 * Draws a chart into a PictureBox. init copies the parameters, sizes the margins from the box
 * height, and computes the plot rectangle r and the pixel-per-unit scales xq and yq from d_max. It
 * then paints a base bitmap: CIEXYZ.DRAW_XY first, then the grid, the axis labels and the border.
 * update clones that base, overlays the d_2 and d_5 markers when their flags are set, and swaps
 * the clone into the box. When P1 is set, update also draws a dial with a needle for d_1[2] and an
 * optional dashed needle for d_4[0]. init must run before update and before the coordinate
 * helpers.
 */
using System;
using System.Drawing;
#pragma warning disable 0414


namespace AM_VIZUALIZE
{
 public class amdiag_F
 {
	public bool showtext = true;


	public int hist_max = 8192;
	public int CellsPerY = 20;
	public int CellsPerX = 20;
	/// <summary>
	/// Index 0 is the X range and index 1 the Y range behind xq and yq; the X labels are multiples
	/// of d_max[0] / CellsPerX.
	/// </summary>
	double[] d_max = new double[3] { 800, 900, 100 };

	public int[] d_size = new int[3];
	public double[] d_1 = new double[3];
	public double[] d_2 = new double[3];
	public double[] d_3 = new double[3];
	public double[] d_4 = new double[3];
	public double[] d_5 = new double[3];

	/// <summary>
	/// Each flag turns on the update overlay for its array: d2_s the crosshair, d4_s the second
	/// dial needle, d5_s the lime marker.
	/// </summary>
	public bool d2_s;
	public bool d3_s;
	public bool d4_s;
	public bool d5_s;

	System.Windows.Forms.PictureBox P;
	public System.Windows.Forms.PictureBox P1;

		amdiag_P Pr;
		public Bitmap bmp_init;

		public Rectangle r;

		Point TL;
		Point BR;
		public bool isheader;
		public int hist=0;

		int spacing,spacing_right,spacing_left,spacing_bottom;

		int w,h;
		int hw,hh;
		float ws;

		float cell_w;
		float cell_h;

		double xq, yq;

		int fnt_digits_size;
		Font fnt_digits;
		Font fnt_text;
		int fnt_digits_realsize;
		int fnt_digits_realsize_half;
		int fnt_digits_width;
				
		int diagn = 0;


	public amdiag_F()
	{

	}
	public amdiag_F(System.Windows.Forms.PictureBox Picturebox, amdiag_P Parameter, amdiag_P.ColorScheme override_color = null)
	{		
		init(Picturebox, Parameter, override_color);
	}

		
	public void init(System.Windows.Forms.PictureBox Picturebox, amdiag_P Parameter, amdiag_P.ColorScheme override_color=null)
	{		
		// The parameters are cloned, so the override colour scheme and later changes to the
		// caller's object do not affect each other.
		Pr = (amdiag_P)Parameter.Clone();
		if(override_color != null)
		{
			Pr.colors = override_color;
		}
		
		P = Picturebox;
		//начало кода диаграммы

			if (showtext)
			{
				// Margins scale with the height, with integer division first. A height of 400
				// gives spacing 10, spacing_bottom 40 / 2.5 = 16 and spacing_right 32. A height of
				// 200 gives 5, then 8 raised to the minimum of 12, then 16 raised to 25. When
				// showtext is false the margins keep their previous values, which are zero on the
				// first init.
				spacing = P.Height / 40;
				if (spacing < 4) spacing = 4;
				spacing_bottom = Convert.ToInt32(P.Height/10/2.5 * 1);
				if (spacing_bottom < 12) spacing_bottom = 12;
				spacing_left = spacing;
				spacing_right = Convert.ToInt32(P.Height/10/2.5*2);
				if (spacing_right < 25) spacing_right = 25;
			}

			diagn = 0;


		// With height 400 the plot is 400 - 10 - 16 - 1 = 373 px tall, so each of 20 cells is
		// 18.65 px.
		float ha = P.Height - spacing - spacing_bottom-1;
		h = Convert.ToInt32(ha);

		int wa = P.Width - spacing_left - spacing_right;
		w = wa;
		ws = wa;

		cell_h = ha/ CellsPerY;
		// A 610 pixel width over 20 cells gives 30.5, so the grid keeps to the data scale.
		if(CellsPerX>0)
			cell_w = (float)wa / CellsPerX;
		else
			cell_w = cell_h;

		r.X = spacing_left;
		// With diagn 0 the plot starts one spacing below the top edge.
		r.Y = Convert.ToInt32(h * diagn + spacing * (diagn + 1));
		r.Width = w - 2;
		r.Height = h - 2;

		TL.X = r.X;
		TL.Y = r.Y;
		BR.X = r.X + r.Width;
		BR.Y = r.Y + r.Height;
		
		// Pixels per data unit, for example a 608 px wide rectangle over 800 units gives 0.76;
		// GetX, GetY, GetRX and GetRY all depend on these.
		xq = r.Width / d_max[0];
		yq = r.Height / d_max[1];
		
		hw = spacing_right;
		// hh is the gap between the plot edge and the axis labels.
		hh = spacing_right / 6;


		fnt_digits_size = Convert.ToInt32(cell_h/4);
		if (fnt_digits_size < 8) fnt_digits_size = 8;

		// A repeated init releases the fonts and the base bitmap of the last one.
		fnt_digits?.Dispose(); fnt_text?.Dispose();
		Bitmap old_init = bmp_init;
		fnt_digits = new Font("Consolas", fnt_digits_size);
		fnt_text = new Font("Consolas", Convert.ToInt32(fnt_digits_size * 1.1));

		// fnt_digits_realsize estimates the text height and fnt_digits_width the label width; both
		// are used only to centre labels on grid lines.
		fnt_digits_realsize = Convert.ToInt32((1.4 * fnt_digits_size));
		fnt_digits_realsize_half = fnt_digits_realsize / 2;

		fnt_digits_width = fnt_digits_size * 4;

		bmp_init = new Bitmap(P.Width, P.Height);

		

		CIEXYZ.DRAW_XY(bmp_init, r);




		Graphics gr = Graphics.FromImage(bmp_init);

		Pen pen_grid=new Pen(Pr.colors.f_grid);
		SolidBrush brush_text = new SolidBrush(Pr.colors.f_text);
		//Вертикальные линии 


		int num = 1;
		// The first line is one cell right of the left edge, since the border rectangle already
		// draws the left side.
		float fx = r.X+cell_w;
		while (fx < r.X + r.Width)
		{
			int x = Convert.ToInt32(fx);

			//Линия сетки
			gr.DrawLine(pen_grid, x, r.Y, x, r.Height + r.Y);
			fx += cell_w;
		}
				
				

		if (showtext)
		{
			//Координата Y(Ось X) текст
			int y = r.Height + hh + 6;


			fx = r.X + cell_w;
			while (fx < r.X + r.Width)
			{
				int x = Convert.ToInt32(fx);
				// With d_max[0] 800 and 20 cells, the labels read 40, 80, ..., and a separate "0"
				// marks the left edge.
				gr.DrawString((d_max[0] / CellsPerX * num).ToString(), fnt_digits, brush_text, new Point(x - fnt_digits_width / 2, y));
				num++;
				fx += cell_w;
			}
				

			gr.DrawString("0", fnt_digits, brush_text, new Point(r.X - fnt_digits_width / 8, y));
		}
					



		//Горизонтальные линии
		num = 1;
		// A header chart gets no horizontal lines and no Y labels. Otherwise the lines start at fy
		// = 0, so the bottom edge gets a line too.
		if (!isheader)
		{
			float fy = 0;
			while (fy < (r.Height))
			{
				int y = Convert.ToInt32(fy);
				gr.DrawLine(pen_grid, r.X, r.Y + r.Height - y, r.Width + r.X, r.Y + r.Height - y);
				fy += cell_h;
			}


			if (showtext)
			{
				//Подпись по оси Y
				int x = r.X + r.Width + hh;

				fy = cell_h;
				while (fy < (r.Height))
				{
					int y = Convert.ToInt32(fy);
					// Labels step evenly from data_min to data_max. Data_min 0, data_max 100 and
					// 20 cells give 5, 10, ..., and max and min are written at the top and bottom;
					// the top label is clamped to y = 0.
					gr.DrawString((Pr.data_min + (Pr.data_max - Pr.data_min)/ CellsPerY * num).ToString(), fnt_digits, brush_text, new Point(x, r.Y + r.Height - y - fnt_digits_realsize_half));
					num++;
					fy += cell_h;
				}

				//max
				int yt = r.Y - Convert.ToInt32(fnt_digits_realsize / 1.6); if (yt < 0) yt = 0;
				gr.DrawString(Pr.data_max.ToString(), fnt_digits, brush_text, new Point(x, yt));
				//min
				yt = r.Y + r.Height - Convert.ToInt32(fnt_digits_realsize / 1.6); if (yt < 0) yt = 0;
				gr.DrawString(Pr.data_min.ToString(), fnt_digits, brush_text, new Point(x, yt));
			}
		}



	
		using (Pen pen_border = new Pen(Pr.colors.f_border)) gr.DrawRectangle(pen_border, r);
		gr.Dispose(); pen_grid.Dispose(); brush_text.Dispose();
		// P.Image may hold the previous base or a redraw cloned from it; each is disposed once.
		Image old = P.Image;
		P.Image = bmp_init;
		if (old_init != null) { if (old != old_init) old?.Dispose(); old_init.Dispose(); }

	}

	public double GetRX(int x)
	{			
		return GetRX((double)x);
	}

	public double GetRX(double x)
	{			
		// Inverse of GetX: pixel x back to a data value, measured from the left margin.
		return ((x - spacing_left) / xq);
	}

	public double GetRY(int y)
	{			
		return GetRY((double)y);
	}

	public double GetRY(double y)
	{			
		// Inverse of GetY: pixel y back to a data value, measured upward from spacing_bottom above
		// the box's bottom edge.
		return ((P.Height - y - spacing_bottom) / yq);
	}

	int GetX(double x)
	{		
		return TL.X + Convert.ToInt32(x * xq);
	}

	int GetY(double y)
	{			
		// Screen y grows downward, so data values are subtracted from the bottom edge.
		return BR.Y - Convert.ToInt32(y * yq);
	}

	public double GetRA(double X, double Y)
	{			
		// Angle of (X, Y) around the centre of P1. Atan2 gives 0 to the right; adding 90 moves 0
		// to the top and makes angles grow clockwise, so a point directly left gives 270.
		double ang_gps = (Math.Atan2(Y - P1.Height / 2, X - P1.Width / 2) * 180.0 / Math.PI + 360.0) % 360.0;
		ang_gps += 90;
		if (ang_gps >= 360) ang_gps -= 360;
		return ang_gps;
	}
		
	public bool update()
	{//Переотрисовка элементов диаграммы после её построения
			Pen mainpen = new Pen(Color.Red, 5);
			Pen ln_s = new Pen(Color.White, 1);
			bool ok = true;

			try
			{
					// Drawing goes onto a clone, so bmp_init stays free of overlays and each
					// update starts from the bare grid.
					Bitmap tmp_bmp = (Bitmap)bmp_init.Clone();
					Graphics gr = Graphics.FromImage(tmp_bmp);

					if (d2_s)
					{//POINT
						Pen p = new Pen(Color.FromArgb(128,128,128), 1);					
						p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;

						// A dashed crosshair through d_2, reaching 10 px past the plot edges, with
						// a white and a black square drawn 2 px apart as an outline.
						gr.DrawLine(p, TL.X - 10, GetY(d_2[1]), BR.X + 10, GetY(d_2[1]));
						gr.DrawLine(p, GetX(d_2[0]), TL.Y, GetX(d_2[0]), BR.Y);
						p.Dispose();

							
						using (Pen pw = new Pen(Color.FromArgb(128, 255,255,255), 2)) gr.DrawRectangle(pw, GetX(d_2[0]) - 20, GetY(d_2[1] + 20), 40, 40);
						using (Pen pb = new Pen(Color.FromArgb(128, 0, 0, 0), 2)) gr.DrawRectangle(pb, GetX(d_2[0]) - 22, GetY(d_2[1] + 22), 40, 40);

					}

					if (d5_s)
					{
						Pen p = new Pen(Color.Lime, 1);
						gr.DrawEllipse(p, GetX(d_5[0]) - 3, GetY(d_5[1] + 3), 6, 6);
						gr.DrawLine(p, GetX(d_5[0]) - 6, GetY(d_5[1]), GetX(d_5[0]) + 6, GetY(d_5[1]));
						gr.DrawLine(p, GetX(d_5[0]), GetY(d_5[1]) + 6, GetX(d_5[0]), GetY(d_5[1]) - 6);
						p.Dispose();
					}

					// The previous redraw is released; bmp_init stays as the base for the next.
					Image old = P.Image;
					P.Image = tmp_bmp;
					if (old != bmp_init) old?.Dispose();
					gr.Dispose();

			}
			catch (Exception ex)
			{	
				ok = false;
			}

			if (P1 != null)
			{//Диаграмма углов
				try	
				{
					// d_1[2] is scaled by 3.6, so 25 gives 90 degrees and 100 a full turn; num is
					// degrees per radian.
					int ang = (int)(d_1[2] * 3.6);
					double ang_gps = d_4[0];
					double num = 57.2958;

					System.Drawing.Bitmap b = new System.Drawing.Bitmap(P1.Width, P1.Height);
					Graphics e = Graphics.FromImage(b);
					Pen p = new Pen(Color.White);

					p.Width = 3;
					//Draw shaft of the needle
					Point[] points = new Point[2];
					Point point2 = new Point();
					point2.X = P1.Width / 2;
					point2.Y = P1.Height / 2;
					points[0] = point2;
					Point point3 = new Point();

					// The needle length is half the shorter side minus 10, so it ends on the ring
					// drawn 10 px inside the image.
					int cnt = P1.Width <= P1.Height ? P1.Width / 2 - 10 : P1.Height / 2 - 10;


					// Sine for x and minus cosine for y make 0 point up and angles grow clockwise,
					// matching GetRA.
					point3.X = Convert.ToInt32(points[0].X + Math.Sin(ang / num) * cnt);
					point3.Y = Convert.ToInt32(points[0].Y - Math.Cos(ang / num) * cnt);
					points[1] = point3;

					// Drawing the 5 px red stroke first and the 1 px white stroke over it gives a
					// red-edged line with a white core.
					e.DrawEllipse(mainpen, 10, 10, P1.Width - 20, P1.Height - 20);
					e.DrawEllipse(ln_s, 10, 10, P1.Width - 20, P1.Height - 20);
					e.DrawLine(mainpen, points[0].X, points[0].Y, points[1].X, points[1].Y);
					e.DrawLine(ln_s, points[0].X, points[0].Y, points[1].X, points[1].Y);

					if (d4_s)
					{//-------ANGLE GPS------
						Point[] points_gps = new Point[2];

						Point point2_gps = new Point();
						point2_gps.X = P1.Width / 2;
						point2_gps.Y = P1.Height / 2;
						points_gps[0] = point2_gps;
						Point point3_gps = new Point();
						point3_gps.X = Convert.ToInt32(points_gps[0].X + Math.Sin(ang_gps / num) * cnt);
						point3_gps.Y = Convert.ToInt32(points_gps[0].Y - Math.Cos(ang_gps / num) * cnt);
						points_gps[1] = point3_gps;

						Pen p_gps = new Pen(Color.FromArgb(80, 128, 168), 1);
						p_gps.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;

						e.DrawLine(p_gps, points_gps[0].X, points_gps[0].Y, points_gps[1].X, points_gps[1].Y);
						p_gps.Dispose();
					}

					P1.Image = b;
					e.Dispose();
					p.Dispose();

				}
				catch (Exception ex)
				{ 
					ok = false;
				}
			}
			mainpen.Dispose(); ln_s.Dispose();
			// Returns false if either the chart overlay or the dial threw; the other part is still
			// attempted.
			return ok;
	}


 }
}
