/*
 * Collects bus events into a three-level grouping and shows it as a tree in a statistics window.
 * Stat1.Add turns each event into three string keys according to its type. It files the event
 * through _add into dat, Group and SubGroup, and each level counts its events and keeps the
 * largest p_w for colouring. A refresh of the window clears the data and the tree, then calls
 * App.LogToStat, then rebuilds the tree with UpdateForm. dat is locked on itself by every reader
 * and writer shown here. All TreeView changes in Stat1 go through Invoke.
 */
using Dali;
using static Dali.Const;
using DaliCtrlDevices;
using Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ValdaRex
{
	// окно статистики/анализа событий на шине
	public class FormStat1 : Form
	{
		public FormStat1(Stat1 stat1)
		{
			this.stat1 = stat1;
			InitializeComponent();
		}

		/// <summary>
		/// The order matters: clear empties the data and the tree first, and UpdateForm then draws
		/// only what dat holds after App.LogToStat returns.
		/// </summary>
		void update()
		{
			stat1.clear(treeView1);
			App.LogToStat();
			stat1.UpdateForm(treeView1);
		}

		Stat1 stat1;
		private System.ComponentModel.IContainer components;
		private TreeView treeView1;
		private Button button22;
		private System.Windows.Forms.Timer timer1;
		private CheckBox checkBox_autoupdate;
		private Panel panel2;
		internal TextBox textBox2;
		internal PictureBox pictureBox1;
		public Label label3;

		private void FormStat1_Load(object sender, EventArgs e)
		{
            // Double buffering is switched on before the first fill of the tree.
            Helper.Helper.EnableDoubleBuffering(treeView1);
            update();
        }


        private void button22_Click(object sender, EventArgs e)
		{
			update();
		}

		/// <summary>
		/// The timer fires every 1000 ms, but the checkbox is hidden and starts unchecked, so it
		/// updates only if code sets it.
		/// </summary>
		private void timer1_Tick(object sender, EventArgs e)
		{
			if (checkBox_autoupdate.Checked)
			{
				update();
			}
		}

		private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
		{
			// Turning auto-update off stops a tick from rebuilding the tree, which would discard
			// the selected node.
			checkBox_autoupdate.Checked = false;
			// Leaf nodes carry their DaliEvent as Tag. Top nodes carry their key string, and
			// middle nodes carry no Tag.
			FormFunctions.SelectedTreeNodeToFrameInfo(treeView1.SelectedNode, pictureBox1, textBox2, null); // дополнительная инфа
		}

		private void FormStat1_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Releases the collected data and the tree nodes when the window closes.
			stat1.clear(treeView1);
		}

		private void pictureBox1_Click(object sender, EventArgs e)
		{
			FormFunctions.OpenFdiForm(pictureBox1);
		}

		private void label3_Click(object sender, EventArgs e)
		{
			FormFunctions.showinfo1();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.treeView1 = new TreeView();
			this.button22 = new Button();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.checkBox_autoupdate = new CheckBox();
			this.panel2 = new Panel();
			this.label3 = new Label();
			this.textBox2 = new TextBox();
			this.pictureBox1 = new PictureBox();
			this.panel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// treeView1
			// 
			this.treeView1.Font = new System.Drawing.Font("Consolas", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.treeView1.FullRowSelect = true;
			this.treeView1.Location = new System.Drawing.Point(6, 41);
			this.treeView1.Name = "treeView1";
			this.treeView1.Size = new System.Drawing.Size(720, 322);
			this.treeView1.TabIndex = 8;
			this.treeView1.AfterSelect += new TreeViewEventHandler(this.treeView1_AfterSelect);
			// 
			// button22
			// 
			this.button22.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.button22.Location = new System.Drawing.Point(6, 7);
			this.button22.Margin = new Padding(2);
			this.button22.Name = "button22";
			this.button22.Size = new System.Drawing.Size(153, 28);
			this.button22.TabIndex = 236;
			this.button22.Text = "Обновить";
			this.button22.UseVisualStyleBackColor = true;
			this.button22.Click += new EventHandler(this.button22_Click);
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Interval = 1000;
			this.timer1.Tick += new EventHandler(this.timer1_Tick);
			// 
			// checkBox_autoupdate
			// 
			this.checkBox_autoupdate.AutoSize = true;
			this.checkBox_autoupdate.Location = new System.Drawing.Point(175, 11);
			this.checkBox_autoupdate.Name = "checkBox_autoupdate";
			this.checkBox_autoupdate.Size = new System.Drawing.Size(110, 17);
			this.checkBox_autoupdate.TabIndex = 237;
			this.checkBox_autoupdate.Text = "Автообновление";
			this.checkBox_autoupdate.UseVisualStyleBackColor = true;
			this.checkBox_autoupdate.Visible = false;
			// 
			// panel2
			// 
			this.panel2.BackColor = System.Drawing.Color.FromArgb(32, 32, 32);
			this.panel2.BorderStyle = BorderStyle.FixedSingle;
			this.panel2.Controls.Add(this.label3);
			this.panel2.Controls.Add(this.textBox2);
			this.panel2.Controls.Add(this.pictureBox1);
			this.panel2.Location = new System.Drawing.Point(6, 404);
			this.panel2.Margin = new Padding(2, 1, 2, 1);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(720, 239);
			this.panel2.TabIndex = 238;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.BackColor = System.Drawing.Color.FromArgb(16, 16, 16);
			this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.label3.ForeColor = System.Drawing.Color.Cyan;
			this.label3.Location = new System.Drawing.Point(641, 217);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(70, 13);
			this.label3.TabIndex = 239;
			this.label3.Text = "Информация";
			this.label3.Click += new EventHandler(this.label3_Click);
			// 
			// textBox2
			// 
			this.textBox2.BackColor = System.Drawing.Color.FromArgb(16, 16, 16);
			this.textBox2.BorderStyle = BorderStyle.None;
			this.textBox2.Font = new System.Drawing.Font("Consolas", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.textBox2.ForeColor = System.Drawing.Color.White;
			this.textBox2.Location = new System.Drawing.Point(4, 95);
			this.textBox2.Margin = new Padding(2, 1, 2, 1);
			this.textBox2.Multiline = true;
			this.textBox2.Name = "textBox2";
			this.textBox2.ReadOnly = true;
			this.textBox2.Size = new System.Drawing.Size(708, 138);
			this.textBox2.TabIndex = 230;
			// 
			// pictureBox1
			// 
			this.pictureBox1.BackColor = System.Drawing.Color.FromArgb(16, 16, 16);
			this.pictureBox1.BorderStyle = BorderStyle.FixedSingle;
			this.pictureBox1.ImageLocation = "a;";
			this.pictureBox1.Location = new System.Drawing.Point(3, 4);
			this.pictureBox1.Margin = new Padding(2, 1, 2, 1);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(711, 90);
			this.pictureBox1.TabIndex = 231;
			this.pictureBox1.TabStop = false;
			this.pictureBox1.Click += new EventHandler(this.pictureBox1_Click);
			// 
			// FormStat1
			// 
			this.AutoScaleMode = AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(731, 646);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.treeView1);
			this.Controls.Add(this.checkBox_autoupdate);
			this.Controls.Add(this.button22);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormStat1";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Статистика событий на шине";
			this.FormClosing += new FormClosingEventHandler(this.FormStat1_FormClosing);
			this.Load += new EventHandler(this.FormStat1_Load);
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}

	/// <summary>
	/// Groups events in three levels: dat key, then Group.Instances key, then SubGroup.Instances
	/// key. Each SubGroup key holds the list of matching events.
	/// </summary>
	public class Stat1
	{			
		public bool enabled = false;
		/// <summary>
		/// treeView is optional. With null, only the data and node list are cleared, as the batch
		/// Add does on failure.
		/// </summary>
		public void clear(TreeView treeView = null)
		{
			lock (dat)
			{
				dat.Clear();
			}
			foreach (var n in nodes)
			{
				// Tags are nulled so that the dropped nodes no longer reference events.
				n.Tag = null;
			}
			nodes.Clear();
			treeView?.Invoke(new Action(() => treeView.Nodes.Clear()));
		}
		

		/// <summary>
		/// Every TreeNode that UpdateForm creates, kept so clear can detach their Tags.
		/// </summary>
		List<TreeNode> nodes = new List<TreeNode>();
		public class Group
		{
			public int Count = 0;
			public string Name = "";
			/// <summary>
			/// Starting at -1 means the first event with a p_w of 0 or more replaces it; events
			/// with p_w 2 then 5 leave 5.
			/// </summary>
			public int max_pw = -1;
			public Dictionary<string, SubGroup> Instances = new Dictionary<string, SubGroup>();
			public Group(string name) { Name = name; }
			public bool ContainsKey(string key)
			{
				return Instances.ContainsKey(key);
			}
			/// <summary>
			/// A new SubGroup takes key1 as its Name. Later adds under the same key keep that first
			/// Name.
			/// </summary>
			public void Add(string key, string key1, DaliEvent r)
			{
				if (!Instances.ContainsKey(key))
				{
					// With keys "A", "x", "y", "y" added in turn, one SubGroup named "x" is
					// created, and its "y" list holds two events.
					Instances.Add(key, new SubGroup(key1));
				}
				Instances[key].Add(key1, r);
				if (r.p_w > max_pw) max_pw = r.p_w;
				// Count is the number of events, not the number of subgroups.
				Count++;
			}
		}
		public class SubGroup
		{
			public int Count = 0;
			public string Name = "";
			public int max_pw = -1;
			public Dictionary<string, List<DaliEvent>> Instances = new Dictionary<string, List<DaliEvent>>();
			public SubGroup(string name) { Name = name; }
			public void Add(string inst, DaliEvent r)
			{
				if (!Instances.ContainsKey(inst))
				{
					Instances.Add(inst, new List<DaliEvent>());
				}
				Instances[inst].Add(r);
				if (r.p_w > max_pw) max_pw = r.p_w;
				Count++;
			}
		}
		public Dictionary<string, Group> dat = new Dictionary<string, Group>();
		/// <summary>
		/// key1 selects the Group, key2 its SubGroup and key3 the event list; groups are created on
		/// first use.
		/// </summary>
		void _add(string key1, string key2, string key3, DaliEvent r)
		{
			lock (dat)
			{
				if (!dat.ContainsKey(key1))
				{
					dat.Add(key1, new Group(key1));
				}
				dat[key1].Add(key2, key3, r);
			}
		}

		/// <summary>
		/// Groups are sorted by Name, which equals their key. Subgroups and event lists are sorted
		/// by descending Count, and the whole build runs under the dat lock.
		/// </summary>
		public void UpdateForm(TreeView treeView)
		{
			treeView?.Invoke(new Action(() => treeView.BeginUpdate()));
			treeView?.Invoke(new Action(() => treeView.Nodes.Clear()));

			// dat is read under the lock its writers take.
			lock (dat) foreach (var itemmain in dat.OrderBy(ord => ord.Value.Name))
			{
				var key1 = itemmain.Key;
				var rootNode = new TreeNode();
				rootNode.Text = string.Format("[{0}] {1}", itemmain.Value.Count, key1);
				rootNode.BackColor = DaliEvent.getColorByPW(itemmain.Value.max_pw);
				rootNode.Tag = key1;

				foreach (var item0 in itemmain.Value.Instances.OrderByDescending(ord => ord.Value.Count))
				{
					var rootNode0 = new TreeNode();
					rootNode0.Text = string.Format("[{0}] {1}", item0.Value.Count, item0.Key);
					rootNode0.BackColor = DaliEvent.getColorByPW(item0.Value.max_pw);

					foreach (var item1 in item0.Value.Instances.OrderByDescending(ord => ord.Value.Count))
					{
						var rootNode1 = new TreeNode();
						rootNode1.Text = string.Format("[{0}] {1}", item1.Value.Count, item1.Key);
						rootNode1.BackColor = rootNode0.BackColor;
						// Lists are created only when an event is added, so here Count is at least
						// 1 and the colour comes from the first event.
						if (item1.Value.Count > 0) rootNode1.BackColor = DaliEvent.getColorByPW(item1.Value[0].p_w);
						foreach (var item2 in item1.Value)
						{
							var rootNode2 = new TreeNode();
							// Leaves show the event's timestamp and are coloured with its own
							// p_wc.
							rootNode2.BackColor = item2.p_wc;
							rootNode2.Text = item2.p_TimeStamp;
							rootNode2.Tag = item2;
							rootNode1.Nodes.Add(rootNode2);
							nodes.Add(rootNode2);
						}
						rootNode0.Nodes.Add(rootNode1);
						nodes.Add(rootNode1);
					}

					rootNode.Nodes.Add(rootNode0);
					nodes.Add(rootNode0);
				}


				// Each top node is attached as soon as its subtree is complete, between
				// BeginUpdate and EndUpdate.
				treeView?.Invoke(new Action(() => treeView.Nodes.Add(rootNode)));
				nodes.Add(rootNode);
			}
			treeView?.Invoke(new Action(() => treeView.EndUpdate()));
		}
		/// <summary>
		/// Any exception clears all collected data, including events added earlier in the batch,
		/// but leaves the tree alone.
		/// </summary>
		public void Add(List<DaliEvent> eventList) 
		{
			try
			{
				for (int i = 0; i < eventList.Count; i++)
				{
					Add(eventList[i]);
				}
			}
			catch (Exception ex)
			{
				clear();
			}
		}
		public void Add(DaliEvent r)
		{
			// Only bad frames, answers with a previous frame and sent frames are recorded; other
			// events are ignored.
			switch (r.Type)
			{
				case DaliEvent.RType.BusInfo: // инфо окончания фрейма

					if (r.BusState== DaliEvent.RBus.FrameErr)
					{						
						string addr = "?";
						string cmdstr = "?";							
						// A bad frame is filed as an answer to the previous frame only if it came
						// before AnswerStartMax. r.Time is in 0.1 ms, AnswerStartMax in us.
						// Otherwise it is filed under "BUS".
						if (r.previous != null && r.Time * 100 < FrameTimingUs.AnswerStartMax)
						{
							addr = r.previous.p_Addr;
							cmdstr = "Ответ~ на " + r.previous.p_CmdShort + " (" + r.previous.p_FrameHEX + "): BAD FRAME";
						}
						else
						{
							addr = "BUS";
							cmdstr = "BAD FRAME";
						}
						// A bad frame from device 2 ends up under the key "BAD FRAME (USB2)".
						_add(addr, cmdstr, "BAD FRAME" + string.Format(" (USB{0})", r.devid), r);							
					}
					break;
				case DaliEvent.RType.Answer:
					// The first answer byte in two hex digits, so 0x0A gives "0A".
					string answer = r.Frame[0].ToString("X2");
					string addrans = "?";
					string ansstr = "?";
					// An answer with no previous frame has nothing to attach to, so it is not
					// recorded.
					if (r.previous != null)
					{
						addrans = r.previous.p_Addr;
						ansstr = "Ответ на " + r.previous.p_CmdShort + " (" + r.previous.p_FrameHEX + "): 0x" + answer;
						_add(addrans, ansstr, r.p_Q + string.Format(" (USB{0})", r.devid), r);
					}						
					break;
				case DaliEvent.RType.Sended:
					// Frames seen on the bus count as Master and show their p_Q; others count as
					// Host and are shown as sent.
					string origin = (r.Source== DaliEvent.RSrc.BUS ? " Master" :" Host");
					string status = (r.Source == DaliEvent.RSrc.BUS ? r.p_Q : "отправлено");
					_add(
						origin + " " + r.p_CmdType,
						r.p_Addr + " " + r.p_CmdShort + " (0x" + r.p_FrameHEX + ")",
						status + string.Format(" (USB{0})", r.devid), r);						
					break;
				case DaliEvent.RType.NoAnswer:
				default: break;
			}
		}
	}
}
