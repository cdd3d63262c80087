using System.Windows.Forms;

namespace AM_WFCTRL
{
    /// <summary>A ListView drawn double buffered, so frequent updates do not flicker.</summary>
    public class ListViewNF : ListView
    {
        public ListViewNF()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        }
    }
}
