/*
 * Collects log rows from any thread into a locked queue of ListViewItems and shows them in a list
 * view. A long-running task, started by the constructor only when a list view is given, calls
 * Flush every refresh_int milliseconds. Flush moves the queued rows into the view on the UI thread
 * through Invoke, trims the view to vis_log_max, updates the count label and scrolls to the end.
 * The log overloads build rows and may also append them to a daily text file. Export and clipboard
 * copy read the rows currently in the view.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace AM
{
    public class Log
    {
        #region public

        /// <summary>
        /// Static, so it is shared by every Log instance; only the row-array log overload
        /// increments it and log_clear resets it.
        /// </summary>
        internal static ulong rcnt = 0;
        public Label label_count;
        Button BtnExport;

        public int vis_log_max = 0;//максимальное количество обьектов в логе, при вставке в него. Устанавливается в 0 для отображения всех элементов
        public bool LogToFile = false;//true - запись лога в файл (папка _logs, сохранение по текущей дате)

        public int refresh_int = 50;//интервал обновления в мс


        //------------------------        
        public Queue<ListViewItem> logs = new Queue<ListViewItem>();
        /// <summary>
        /// True while the mouse is over the list, so Flush leaves the scroll position alone while
        /// the user reads.
        /// </summary>
        bool ScrollPause = false;
        public bool log_autoscroll = true;
        public bool NeedInitColums = true;
        AM_WFCTRL.ListViewNF vis_log = new AM_WFCTRL.ListViewNF();
        /// <summary>
        /// When false, flushLoop skips Flush and rows stay queued until Flush is called directly or
        /// setAutoUpdate(true) is called.
        /// </summary>
        bool AutoUpdate = true;

        /// <summary>
        /// flushLoop reads this field on every pass, so the loop can end only after a token from a
        /// cancellable source is assigned here; the default token is never cancelled.
        /// </summary>
        public CancellationToken token;
        private Task flushTask;

        #endregion
        /// <summary>
        /// Column widths example: columns {Time:80, Src:0, Msg:200} on a 500 px list give Src 10
        /// px, because a zero width becomes 10 and is not added to width_total; width_total is 280;
        /// the last column becomes 500 - (280 - 200) - 22 = 398 px, so it fills the rest of the
        /// list.
        /// </summary>
        public Log(AM_WFCTRL.ListViewNF log = null, Button BtnExport = null, Dictionary<string, int> columns = null)
        {
            if (BtnExport != null)
            {
                this.BtnExport = BtnExport;
                this.BtnExport.Click += BtnExport_click;
            }

            if (log != null)
            {
                vis_log = log;
                vis_log.Columns.Clear();

                if (columns == null)
                {
                    vis_log.Columns.Add("Time", 80);
                    vis_log.Columns.Add("Src", 80);
                    vis_log.Columns.Add("Message", vis_log.Width - 80 - 80 - 22);
                }
                else
                {
                    int width_total = 0;
                    foreach (var item in columns)
                    {
                        int width=item.Value;
                        if (width == 0){ width = 10;} else{width_total += width;}
                        vis_log.Columns.Add(item.Key, width);
                    }
                    // With a single column the given width is kept, since there is nothing to
                    // stretch against.
                    if (vis_log.Columns.Count>1) vis_log.Columns[vis_log.Columns.Count - 1].Width = vis_log.Width - (width_total - columns.Last().Value) - 22;
                }


                vis_log.KeyUp += Vis_log_KeyUp;
                vis_log.MouseEnter += Vis_log_MouseEnter;
                vis_log.MouseLeave += Vis_log_MouseLeave;

                // LongRunning gives the loop its own thread instead of holding a pool thread for
                // the lifetime of the log.
                flushTask = new Task(() => flushLoop(),
                        token,
                        TaskCreationOptions.LongRunning);

                flushTask.Start();
            }



        }
        public void flushLoop()
        {
            while (!token.IsCancellationRequested)
            {
                if (AutoUpdate)
                {
                    if (logs.Count > 0)
                        Flush();
                }
                // Waiting on the token's handle rather than sleeping lets a cancellation wake the
                // loop at once instead of after the full interval.
                token.WaitHandle.WaitOne(refresh_int);
            }
        }

        private void BtnExport_click(object sender, EventArgs e)
        {
            log_exportCSV();
        }

        private void Vis_log_MouseLeave(object s, EventArgs e)
        {
            ScrollPause = false;
        }
        private void Vis_log_MouseEnter(object s, EventArgs e)
        {
            ScrollPause = true;
        }
        private void Vis_log_KeyUp(object s, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.C)
            {
                log_toclipboard();
            }
        }
        /// <summary>
        /// The gray background is shown while the text is built and is set back to white
        /// afterwards. Each cell is followed by "; " and each row by a newline. Selected rows are
        /// copied, or all rows when none are selected.
        /// </summary>
        public void log_toclipboard()
        {
            vis_log.BackColor = System.Drawing.Color.LightGray;
            vis_log.Refresh();
            string text = "";
            if (vis_log.SelectedItems.Count > 0)
            {
                foreach (ListViewItem item in vis_log.SelectedItems)
                {
                    foreach (ListViewItem.ListViewSubItem subitem in item.SubItems)
                    {
                        text += subitem.Text + "; ";
                    }
                    text += "\n";
                }
            }
            else
            {//не выбраны элементы, копируется весь список
                foreach (ListViewItem item in vis_log.Items)
                {
                    foreach (ListViewItem.ListViewSubItem subitem in item.SubItems)
                    {
                        text += subitem.Text + "; ";
                    }
                    text += "\n";
                }
            }
            // Clipboard.SetText throws on an empty string, so an empty list copies nothing.
            if (text != "")
            {
                Clipboard.SetText(text);
            }

            vis_log.BackColor = System.Drawing.Color.White;
            vis_log.Refresh();
        }
        public void log_clear()
        {
            // The queue is emptied first, so a Flush running on the loop thread cannot add old
            // rows back after the view is cleared.
            lock (logs)
            {
                logs.Clear();
            }

            foreach (ListViewItem item in vis_log.Items)
            {
                item.Tag = null;
            }

            // Items are cleared through Invoke, as the list belongs to the UI thread; a list with no
            // window yet has no UI thread to invoke on and is cleared directly.
            if (vis_log.InvokeRequired) vis_log.Invoke(new Action(() => vis_log.Items.Clear())); else vis_log.Items.Clear();
            rcnt = 0;
            if (label_count != null)
            {
                label_count?.Invoke(new Action(() => label_count.Text = "0"));
            }
        }
        /// <summary>
        /// Every field, the last one included, is followed by ';', so each line ends with a
        /// delimiter. Pressing Cancel in the dialog returns without writing anything.
        /// </summary>
        public void log_exportCSV()
        {
            char DlmtRc = ';';
            string output = "TIME" + DlmtRc + "SOURCE" + DlmtRc + "MESSAGE" + DlmtRc + "\n";

            foreach (ListViewItem item in vis_log.Items)
            {
                foreach (ListViewItem.ListViewSubItem subitem in item.SubItems)
                {
                    output += subitem.Text + DlmtRc;
                }
                output += "\n";
            }

            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "Text files(*.scv)|*.csv|Text files(*.txt)|*.txt";
            dlg.FileName = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");

            if (dlg.ShowDialog() == DialogResult.Cancel)
            {
                return;
            }
            File.WriteAllText(dlg.FileName, output);

            if (MessageBox.Show(@"Файл сохранен." + "\n" +
                "Показать в проводнике?",
                "Сохранить файл", MessageBoxButtons.OKCancel,
                MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2) == DialogResult.OK)
            {
                // The /select switch opens the folder in Explorer with the saved file highlighted.
                System.Diagnostics.Process.Start("explorer.exe", string.Format("/select,\"{0}\"", Path.GetFullPath(dlg.FileName)));
            }
        }
        public void log(string module, Exception ex)
        {
            // vismode 1 shows the row in red and, when LogToFile is set, writes it to the separate
            // error file for this source.
            log(module, ex.Message + "|" + ex.Source + "|" + ex.InnerException + "|" + ex.StackTrace, 1, false);
        }
        public void log(Exception ex)
        {
            string module = ex.TargetSite.ToString();
            log(module, ex.Message + "|" + ex.Source + "|" + ex.InnerException + "|" + ex.StackTrace, 1, false);
        }
        /// <summary>
        /// The first string becomes the first column and the rest become sub-items in order. These
        /// rows are only queued for display and are never written to the text file. An empty array
        /// adds nothing.
        /// </summary>
        public void log(string[] rows, System.Drawing.Color c, System.Drawing.Color c1, object tag)
        {
            if (rows.Count() < 1) return;
            ListViewItem li = new ListViewItem();
            li.Tag = tag;
            rcnt++;

            li.Text = rows[0];

            li.ForeColor = c;
            li.BackColor = c1;

            for(int i=1; i<rows.Count(); i++)
            {
                li.SubItems.Add(rows[i]);
            }
            lock (logs)
            {
                logs.Enqueue(li);
            }
        }
        public void log(string Source, string Message, byte vismode = 0, bool nonewline = false)
        {//вывод сообщения в log

            string err_log = "";
            Color c = Color.Black;
            // vismode 1 is red, 2 blue, 3 orange, 4 green and 5 gray; any other value is black.
            if (vismode == 1)
            {
                c = Color.Red; err_log = "_ERROR(" + Source + ")";
            }
            if (vismode == 2) { c = Color.Blue; }
            if (vismode == 3) { c = Color.Orange; }
            if (vismode == 4) { c = Color.Green; }
            if (vismode == 5) { c = Color.Gray; }
            if (vismode == 0) { c = Color.Black; }

            // Line breaks are removed, so a multi-line message or stack trace fits in one list
            // row.
            Message = Message.Replace("\r", "");
            Message = Message.Replace("\n", "");

            // Example: 14:03:07.25 becomes "14:03:07.250", so the timestamp has three fraction
            // digits like a millisecond value.
            string timestamp = DateTime.Now.ToString("HH:mm:ss.ff") + "0";//третий знак всегда не знначимый, 0

            ListViewItem li = new ListViewItem();
            if (LogToFile)
            {
                //текстовый лог
                try
                {
                    // Two GetDirectoryName calls climb from the exe path to the parent of the exe
                    // folder, so C:\app\bin\app.exe writes to C:\app\_logs\yyMMdd.txt; errors go
                    // to yyMMdd_ERROR(Source).txt.
                    string path = System.IO.Path.GetDirectoryName(
                                  System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));

                    string out_f = path + @"\_logs\" + DateTime.Now.ToString("yyMMdd") + err_log + ".txt";
                    string out_s = timestamp + ";" + Source + ";" + Message + "\r\n";

                    // AppendAllText does not create folders, so without a _logs folder the write
                    // throws and the empty catch drops the line.
                    File.AppendAllText(out_f, out_s);
                }
                catch { }
            }


            // With nonewline set, the message goes only to the file and nothing is queued for the
            // list.
            if (!nonewline)
            { //если не установлен ключ записи без перевода строки, строка новая, иначе просто записали лог в файл но на форму не выводим
                li.Text = timestamp;
                li.SubItems.Add(Source);            //source                
                li.SubItems.Add(Message);
                li.ForeColor = c;
                lock (logs)
                {
                    logs.Enqueue(li);
                }
            }

        }
        public void setAutoUpdate(bool val)
        {
            AutoUpdate = val;
        }
        public void ScrollToEnd()
        {
            if (vis_log == null) return;
            if (vis_log.Items.Count == 0) return;
            try
            {
                int lastIndex = vis_log.Items.Count - 1;
                // EnsureVisible runs on the UI thread and scrolls the list so the last row is in
                // view; any error, such as a list with no window, is ignored.
                vis_log.Invoke(new Action<int>(s => vis_log.EnsureVisible(s)), lastIndex);
            }
            catch { }
        }

        /// <summary>
        /// The whole queue is taken under a single lock and added with a single AddRange between
        /// BeginUpdate and EndUpdate, so a burst of rows causes a single repaint instead of one per
        /// row.
        /// </summary>
        public void Flush()
        {
            List<ListViewItem> newItems = new List<ListViewItem>();
            if (vis_log == null) return;
            try
            {
                vis_log?.Invoke(new Action(() => vis_log.BeginUpdate()));

                lock (logs)
                {
                    while (logs.Count > 0)
                    { 
                        newItems.Add(logs.Dequeue()); 
                    }
                }

                if (newItems.Count > 0)
                {
                    vis_log?.Invoke(new Action(() => vis_log.Items.AddRange(newItems.ToArray())));
                }

                if (vis_log_max != 0)
                {
                    // Trimming removes the oldest rows from the top, one Invoke each: with
                    // vis_log_max 1000 and 1030 rows, 30 removals run.
                    while (vis_log.Items.Count > vis_log_max)
                    {
                        try { vis_log?.Invoke(new Action(() => vis_log.Items.RemoveAt(0))); } catch { }
                    }
                }
                if (label_count != null)
                {
                    label_count?.Invoke(new Action(() => label_count.Text = vis_log.Items.Count.ToString()));
                }
                if (!ScrollPause) ScrollToEnd();

            }
            catch { }
            // EndUpdate is outside the first try so it follows every BeginUpdate, even when an
            // error occurs in between; a list with no window yet leaves the rows queued.
            try { vis_log?.Invoke(new Action(() => vis_log.EndUpdate())); } catch { }

        }


    }
}
