using System;
using System.Collections.Generic;
using System.IO;

namespace Dali
{
    /// <summary>One row of the command table.</summary>
    public class Command
    {
        public byte code;
        public string short_desc = "";
        public string type = "";
        public bool isSpecial = false;
        public bool needDtr0 = false;
        public bool needDtr1 = false;
        public bool needDtr2 = false;
        /// <summary>1 when the second frame byte is a value.</summary>
        public int needData = 0;
    }

    public static class CommandList
    {
        static Dictionary<byte, Command> standard = new Dictionary<byte, Command>();
        static Dictionary<byte, Command> special = new Dictionary<byte, Command>();
        static Command dapc = null;

        /// <summary>
        /// Reads the table: a header line, then kind;code;name;type;dtr0;dtr1;dtr2;data per row,
        /// kind S a standard command by its opcode, X a special command by its first byte, D
        /// direct arc power.
        /// </summary>
        public static void Load_from_resource(string csv)
        {
            standard.Clear();
            special.Clear();
            dapc = null;
            using (var reader = new StringReader(csv))
            {
                reader.ReadLine();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var f = line.Split(';');
                    if (f.Length < 8) continue;
                    var c = new Command
                    {
                        short_desc = f[2],
                        type = f[3],
                        isSpecial = f[0] == "X",
                        needDtr0 = f[4] == "1",
                        needDtr1 = f[5] == "1",
                        needDtr2 = f[6] == "1",
                        needData = f[7] == "1" ? 1 : 0
                    };
                    if (f[0] == "D") { dapc = c; continue; }
                    c.code = byte.Parse(f[1]);
                    (c.isSpecial ? special : standard)[c.code] = c;
                }
            }
        }

        /// <summary>The command of a 16-bit forward frame, or null when the table has none.</summary>
        public static Command GetCommand(byte addr, byte cmd)
        {
            Command c;
            if (addr >= 0xA1 && addr <= 0xCB && (addr & 1) == 1)
            {
                return special.TryGetValue(addr, out c) ? c : null;
            }
            if ((addr & 1) == 0) return dapc;
            return standard.TryGetValue(cmd, out c) ? c : null;
        }
    }

    public static class Functions
    {
        /// <summary>The address of a forward frame's first byte: A0..A63, G0..G15 or broadcast.</summary>
        public static string GetStringAdress(byte addr)
        {
            if (addr < 0x80) return "A" + (addr >> 1);
            if (addr < 0xA0) return "G" + ((addr >> 1) & 0x0F);
            if (addr == 0xFE || addr == 0xFF) return "Broadcast";
            if (addr == 0xFC || addr == 0xFD) return "Broadcast unaddressed";
            return "*";
        }
    }
}
