using System.Reflection;
using System.Windows.Forms;

namespace Helper
{
    public static class Helper
    {
        /// <summary>Turns on the protected DoubleBuffered property of any control.</summary>
        public static void EnableDoubleBuffering(Control control)
        {
            typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(control, true, null);
        }
    }
}
