using System.IO;

namespace DaliUsb.Properties
{
    /// <summary>Data files shipped in the assembly.</summary>
    internal static class Resources
    {
        /// <summary>The DALI command table, src/DaliUsb/Resources/dali.csv.</summary>
        internal static string dali_csv
        {
            get
            {
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("dali.csv"))
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
