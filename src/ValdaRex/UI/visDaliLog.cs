/*
 * Wraps an AM.Log over a list view to show DALI events as rows. The constructor sets eight
 * columns. Add writes either an event's display fields with its colour and the event itself, or a
 * plain row on white. The other members pass batching and clearing straight through.
 */
using System.Collections.Generic;
using System.Drawing;
using DaliCtrlDevices;

namespace ValdaRex.UI
{
    /// <summary>The DALI event list: one row per event, coloured by its timing quality.</summary>
    public class visDaliLog
    {
        readonly AM.Log log;

        public visDaliLog(AM_WFCTRL.ListViewNF listView)
        {
            // Column order must match the field order in Add; the last column is given width 0
            // here.
            log = new AM.Log(listView, null, new Dictionary<string, int>
            {
                { "Время", 90 }, { "Источник", 95 }, { "N", 30 }, { "Пауза", 60 },
                { "Фрейм", 70 }, { "Тип", 75 }, { "Адрес", 75 }, { "Команда", 0 }
            });
        }

        public void Add(DaliEvent r)
        {
            log.log(new[] { r.p_TimeStamp, r.p_Source, r.p_QN, r.p_Time, r.p_FrameHEX, r.p_CmdType, r.p_Addr, r.p_CmdShort },
                Color.Black, r.p_wc, r);
        }

        public void Add(string[] row)
        {
            // A plain row has no event attached, so it carries null where an event row carries its
            // DaliEvent.
            log.log(row, Color.Black, Color.White, null);
        }

        public void Flush() => log.Flush();
        public void beginUpdate() => log.setAutoUpdate(false);
        public void endUpdate() => log.setAutoUpdate(true);
        public void Clear() => log.log_clear();
    }
}
