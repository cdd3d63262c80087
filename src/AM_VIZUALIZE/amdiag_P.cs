/*
 * Holds the settings of one diagram: its identity, captions, value range, line thickness, history
 * length and a ColorScheme of frame and data colours. Instances come from either constructor or
 * from Clone. The nested ColorScheme supplies ready-made palettes through static factory methods,
 * and each method returns a new object.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace AM_VIZUALIZE {
    public class amdiag_P: ICloneable {
        public Color forecolor;
        public int History;
        public int diag_id;
        public string caption_full;
        public string caption_short;
        public string caption_comment;
        public string caption_prefix;
        public int data_int;
        public string data_string;
        public double data_min;
        public bool canbeconverted;
        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares the same ColorScheme object and changing
        /// a colour on one clone changes it on the original too; the strings are shared as well,
        /// but strings are immutable.
        /// </summary>
        public object Clone() { return this.MemberwiseClone(); }
        public ColorScheme colors = new ColorScheme();
        public int diag_thickness = 1;
        public int orderposition = -1;
        /// <summary>
        /// With data_min defaulting to 0, the default value range is 0..255 with a divisor of 1.
        /// </summary>
        public double data_max = 255;
        public double data_division = 1;

        public amdiag_P() {
            forecolor = Color.FromArgb(255, 255, 255);
            data_division = 1;
        }

        /// <summary>
        /// Copies the arguments into the fields. forecolor keeps its default value rather than the
        /// white that the parameterless constructor sets. The given ColorScheme is kept by
        /// reference, so one scheme passed to several diagrams is shared between them.
        /// </summary>
        public amdiag_P(int DiagId, string Caption, int MinValue, int MaxValue, int DiagThickness, int DiagCells, int HistoryMax, amdiag_P.ColorScheme ColorScheme) {
            diag_id = DiagId;
            caption_full = Caption;
            data_min = MinValue;
            data_max = MaxValue;
            diag_thickness = DiagThickness;
            History = HistoryMax;
            colors = ColorScheme;
        }

        /// <summary>
        /// Holds text, border, grid and fill colours plus colours for data, average and header; the
        /// field initialisers form the default palette.
        /// </summary>
        public class ColorScheme {
            public Color f_text = Color.FromArgb(200, 255, 255, 255);
            public Color f_border = Color.FromArgb(128, 128, 128);
            public Color f_grid = Color.FromArgb(32, 32, 32);
            public Color f_fill = Color.FromArgb(8, 8, 8);
            public Color d_data = Color.FromArgb(255, 255, 255);
            public Color d_average = Color.FromArgb(255, 255, 255);
            public Color d_header = Color.FromArgb(255, 255, 255);
            /// <summary>
            /// DEF returns the initialiser values, and DEF1 differs from it only by a brighter grid
            /// (80 instead of 32 per channel) and a fill of 0 instead of 8.
            /// </summary>
            public static ColorScheme DEF() => new ColorScheme();
            public static ColorScheme DEF1() {
                return new ColorScheme() {
                    f_text = Color.FromArgb(200, 255, 255, 255), f_border = Color.FromArgb(128, 128, 128), f_grid = Color.FromArgb(80, 80, 80), f_fill = Color.FromArgb(0, 0, 0),
                    d_data = Color.FromArgb(255, 255, 255), d_average = Color.FromArgb(255, 255, 255), d_header = Color.FromArgb(255, 255, 255)
                };
            }
            /// <summary>
            /// Each coloured preset sets border, grid, fill, data and header at full alpha and
            /// leaves d_average white from the initialisers. It then copies the header colour into
            /// f_text so that captions match the tint.
            /// </summary>
            public static ColorScheme Red() {
                ColorScheme cs = new ColorScheme() {
                    f_border = Color.FromArgb(255, 168, 0, 0),
                    f_grid = Color.FromArgb(255, 96, 0, 0), f_fill = Color.FromArgb(255, 40, 4, 0), d_data = Color.FromArgb(255, 255, 0, 0), d_header = Color.FromArgb(255, 255, 64, 64)
                };
                // Color is a struct, so f_text gets its own copy, and later changes to d_header do
                // not affect it.
                cs.f_text = cs.d_header; return cs;
            }
            public static ColorScheme Orange() {
                ColorScheme cs = new ColorScheme() {
                    f_border = Color.FromArgb(255, 168, 120, 0),
                    f_grid = Color.FromArgb(255, 96, 40, 0), f_fill = Color.FromArgb(255, 40, 20, 0), d_data = Color.FromArgb(255, 255, 128, 0), d_header = Color.FromArgb(255, 255, 168, 64)
                };
                cs.f_text = cs.d_header; return cs;
            }
            public static ColorScheme Yellow() {
                ColorScheme cs = new ColorScheme() {
                    f_border = Color.FromArgb(255, 168, 168, 0),
                    f_grid = Color.FromArgb(255, 96, 96, 0), f_fill = Color.FromArgb(255, 32, 32, 8), d_data = Color.FromArgb(255, 255, 255, 0), d_header = Color.FromArgb(255, 255, 255, 64)
                };
                cs.f_text = cs.d_header; return cs;
            }
            public static ColorScheme Blue() {
                ColorScheme cs = new ColorScheme() {
                    f_border = Color.FromArgb(255, 0, 80, 128),
                    f_grid = Color.FromArgb(255, 0, 40, 96), f_fill = Color.FromArgb(255, 0, 20, 40), d_data = Color.FromArgb(255, 0, 128, 255), d_header = Color.FromArgb(255, 64, 191, 255)
                };
                cs.f_text = cs.d_header; return cs;
            }
            public static ColorScheme Violet() {
                ColorScheme cs = new ColorScheme() {
                    f_border = Color.FromArgb(255, 128, 0, 128),
                    f_grid = Color.FromArgb(255, 80, 0, 80), f_fill = Color.FromArgb(255, 30, 0, 30), d_data = Color.FromArgb(255, 255, 0, 255), d_header = Color.FromArgb(255, 255, 80, 255)
                };
                cs.f_text = cs.d_header; return cs;
            }
            public static ColorScheme Green() {
                ColorScheme cs = new ColorScheme() {
                    f_border = Color.FromArgb(255, 0, 128, 0),
                    f_grid = Color.FromArgb(255, 0, 96, 0), f_fill = Color.FromArgb(255, 0, 40, 0), d_data = Color.FromArgb(255, 0, 255, 64), d_header = Color.FromArgb(255, 64, 255, 64)
                };
                cs.f_text = cs.d_header; return cs;
            }
        }
    }
}
