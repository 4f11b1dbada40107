/*
 * Lets a user burn subtitles into a video by running an ffmpeg.exe from the subdata folder next to
 * the program. Picking a video runs ffmpeg with only an input and parses its stderr for duration,
 * bitrate, frame rate and frame size. Picking an .srt file fills subs, and Join starts a worker
 * thread that extracts frames and sound into a fresh folder, paints matching subtitle text onto
 * frames and encodes them back together. The steps must run in that order: each group box is
 * enabled only after the previous step succeeds, and later steps read dir, duration, videoWidth
 * and videoHeight set by earlier ones.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace SetSubtitle
{
	public class Form1 : Form
	{
		private IContainer components;

		/// <summary>
		/// Holds boxed sub values; subLoad clears and refills it, and drawSubtitles reads it for
		/// every frame.
		/// </summary>
		public ArrayList subs = new ArrayList();
		
		private GroupBox groupBox1;

		private GroupBox groupBox2;

		private GroupBox groupBox3;

		private TextBox videoInfoBox;

		private TextBox videoFileBox;

		private Button button1;

		private TextBox subtitleFileBox;

		private Button button2;

		private Button button3;

		private TextBox outputFileBox;

		private OpenFileDialog openFileDialog1;

		/// <summary>
		/// One Process object is reused for every ffmpeg run; Arguments and FileName are set again
		/// before each Start, and ExitCode is read after the last run.
		/// </summary>
		private Process process1;

		private Button fontButton;

		/// <summary>
		/// Hidden; holds the frame rate parsed from the probe, which maps frame numbers to times
		/// and is passed to the encoder with -r.
		/// </summary>
		private NumericUpDown frameRateBox;

		private NumericUpDown bitrateBox;

		private ComboBox verticalAlignBox;

		private ComboBox horizontalAlignBox;

		private FontDialog fontDialog1;

		private ComboBox colorBox;

		private Label label1;

		private NumericUpDown paddingBox;

		private StatusStrip statusStrip1;

		private ToolStripStatusLabel statusLabel;

		private ToolStripProgressBar progressBar1;

		private Label bitrateLabel;

		private ToolStripStatusLabel toolStripStatusLabel1;

		/// <summary>
		/// Working folder of the current job: chosen by extract, filled by each step and deleted by
		/// endjob.
		/// </summary>
		private string dir;

		/// <summary>
		/// videoWidth and videoHeight come from the probe and set the text rectangle's size, not
		/// the bitmap's own size.
		/// </summary>
		private float videoWidth;

		private float videoHeight;

		/// <summary>
		/// Total length in seconds from the probe; used as the denominator of every progress
		/// percent.
		/// </summary>
		private float duration;

		private Thread worker;

		public Form1()
		{
			this.InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the layout; groupBox2 and groupBox3 start disabled. process1 redirects stderr
		/// with no shell, so its output can be read line by line. The decimal constructors with
		/// scale flags give frame rate 25.00 and bitrate 800.00 until a probe replaces them.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(Form1));
			this.groupBox1 = new GroupBox();
			this.videoInfoBox = new TextBox();
			this.videoFileBox = new TextBox();
			this.button1 = new Button();
			this.frameRateBox = new NumericUpDown();
			this.groupBox2 = new GroupBox();
			this.label1 = new Label();
			this.paddingBox = new NumericUpDown();
			this.colorBox = new ComboBox();
			this.verticalAlignBox = new ComboBox();
			this.horizontalAlignBox = new ComboBox();
			this.fontButton = new Button();
			this.subtitleFileBox = new TextBox();
			this.button2 = new Button();
			this.groupBox3 = new GroupBox();
			this.bitrateLabel = new Label();
			this.bitrateBox = new NumericUpDown();
			this.outputFileBox = new TextBox();
			this.button3 = new Button();
			this.openFileDialog1 = new OpenFileDialog();
			this.process1 = new Process();
			this.fontDialog1 = new FontDialog();
			this.statusStrip1 = new StatusStrip();
			this.statusLabel = new ToolStripStatusLabel();
			this.progressBar1 = new ToolStripProgressBar();
			this.toolStripStatusLabel1 = new ToolStripStatusLabel();
			this.groupBox1.SuspendLayout();
			this.frameRateBox.BeginInit();
			this.groupBox2.SuspendLayout();
			this.paddingBox.BeginInit();
			this.groupBox3.SuspendLayout();
			this.bitrateBox.BeginInit();
			this.statusStrip1.SuspendLayout();
			base.SuspendLayout();
			this.groupBox1.Controls.Add(this.videoInfoBox);
			this.groupBox1.Controls.Add(this.videoFileBox);
			this.groupBox1.Controls.Add(this.button1);
			this.groupBox1.Font = new System.Drawing.Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 178);
			this.groupBox1.Location = new System.Drawing.Point(12, 12);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(637, 105);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Step1. Input video file (all video files)";
			this.videoInfoBox.Location = new System.Drawing.Point(173, 48);
			this.videoInfoBox.Multiline = true;
			this.videoInfoBox.Name = "videoInfoBox";
			this.videoInfoBox.ReadOnly = true;
			this.videoInfoBox.ScrollBars = ScrollBars.Both;
			this.videoInfoBox.Size = new System.Drawing.Size(458, 48);
			this.videoInfoBox.TabIndex = 5;
			this.videoInfoBox.Text = "Status: Not loaded!";
			this.videoFileBox.Location = new System.Drawing.Point(173, 21);
			this.videoFileBox.Name = "videoFileBox";
			this.videoFileBox.ReadOnly = true;
			this.videoFileBox.Size = new System.Drawing.Size(458, 21);
			this.videoFileBox.TabIndex = 4;
			this.videoFileBox.Text = "Video file location";
			this.button1.Font = new System.Drawing.Font("Tahoma", 11.25f, FontStyle.Bold, GraphicsUnit.Point, 178);
			this.button1.Location = new System.Drawing.Point(7, 21);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(159, 75);
			this.button1.TabIndex = 0;
			this.button1.Text = "Video";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += this.button1_Click;
			this.frameRateBox.DecimalPlaces = 2;
			this.frameRateBox.Location = new System.Drawing.Point(572, 21);
			this.frameRateBox.Maximum = new decimal(new int[]
			{
				1000,
				0,
				0,
				0
			});
			this.frameRateBox.Name = "frameRateBox";
			this.frameRateBox.Size = new System.Drawing.Size(58, 21);
			this.frameRateBox.TabIndex = 16;
			this.frameRateBox.Value = new decimal(new int[]
			{
				2500,
				0,
				0,
				131072
			});
			this.frameRateBox.Visible = false;
			this.groupBox2.Controls.Add(this.label1);
			this.groupBox2.Controls.Add(this.paddingBox);
			this.groupBox2.Controls.Add(this.colorBox);
			this.groupBox2.Controls.Add(this.verticalAlignBox);
			this.groupBox2.Controls.Add(this.horizontalAlignBox);
			this.groupBox2.Controls.Add(this.fontButton);
			this.groupBox2.Controls.Add(this.subtitleFileBox);
			this.groupBox2.Controls.Add(this.button2);
			this.groupBox2.Enabled = false;
			this.groupBox2.Font = new System.Drawing.Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 178);
			this.groupBox2.Location = new System.Drawing.Point(12, 123);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(637, 79);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Step2. Subtitle (Only .srt files)";
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(172, 49);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(69, 13);
			this.label1.TabIndex = 24;
			this.label1.Text = "Padding(px):";
			this.paddingBox.Location = new System.Drawing.Point(242, 46);
			this.paddingBox.Name = "paddingBox";
			this.paddingBox.Size = new System.Drawing.Size(38, 21);
			this.paddingBox.TabIndex = 23;
			this.paddingBox.Value = new decimal(new int[]
			{
				5,
				0,
				0,
				0
			});
			this.colorBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.colorBox.FormattingEnabled = true;
			this.colorBox.Items.AddRange(new object[]
			{
				"White",
				"Black",
				"Blue",
				"Green",
				"Yellow",
				"Red",
				"Pink",
				"Brown"
			});
			this.colorBox.Location = new System.Drawing.Point(468, 46);
			this.colorBox.Name = "colorBox";
			this.colorBox.Size = new System.Drawing.Size(85, 21);
			this.colorBox.TabIndex = 22;
			this.verticalAlignBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.verticalAlignBox.FormattingEnabled = true;
			this.verticalAlignBox.Items.AddRange(new object[]
			{
				"Top",
				"Center",
				"Bottom"
			});
			this.verticalAlignBox.Location = new System.Drawing.Point(377, 46);
			this.verticalAlignBox.Name = "verticalAlignBox";
			this.verticalAlignBox.Size = new System.Drawing.Size(85, 21);
			this.verticalAlignBox.TabIndex = 21;
			this.horizontalAlignBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.horizontalAlignBox.FormattingEnabled = true;
			this.horizontalAlignBox.Items.AddRange(new object[]
			{
				"Left",
				"Center",
				"Right"
			});
			this.horizontalAlignBox.Location = new System.Drawing.Point(286, 46);
			this.horizontalAlignBox.Name = "horizontalAlignBox";
			this.horizontalAlignBox.Size = new System.Drawing.Size(85, 21);
			this.horizontalAlignBox.TabIndex = 20;
			this.fontButton.Location = new System.Drawing.Point(559, 45);
			this.fontButton.Name = "fontButton";
			this.fontButton.Size = new System.Drawing.Size(72, 23);
			this.fontButton.TabIndex = 18;
			this.fontButton.Text = "Font";
			this.fontButton.UseVisualStyleBackColor = true;
			this.fontButton.Click += this.fontButton_Click;
			this.subtitleFileBox.Location = new System.Drawing.Point(173, 21);
			this.subtitleFileBox.Name = "subtitleFileBox";
			this.subtitleFileBox.ReadOnly = true;
			this.subtitleFileBox.Size = new System.Drawing.Size(458, 21);
			this.subtitleFileBox.TabIndex = 2;
			this.subtitleFileBox.Text = "Subtitle file location";
			this.button2.Font = new System.Drawing.Font("Tahoma", 11.25f, FontStyle.Bold, GraphicsUnit.Point, 178);
			this.button2.Location = new System.Drawing.Point(7, 20);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(159, 50);
			this.button2.TabIndex = 1;
			this.button2.Text = "Subtitle";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += this.button2_Click;
			this.groupBox3.Controls.Add(this.bitrateLabel);
			this.groupBox3.Controls.Add(this.bitrateBox);
			this.groupBox3.Controls.Add(this.frameRateBox);
			this.groupBox3.Controls.Add(this.outputFileBox);
			this.groupBox3.Controls.Add(this.button3);
			this.groupBox3.Enabled = false;
			this.groupBox3.Font = new System.Drawing.Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 178);
			this.groupBox3.Location = new System.Drawing.Point(12, 208);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(637, 80);
			this.groupBox3.TabIndex = 2;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Step3. Output video file (You can change file Format)";
			this.bitrateLabel.AutoSize = true;
			this.bitrateLabel.Location = new System.Drawing.Point(173, 49);
			this.bitrateLabel.Name = "bitrateLabel";
			this.bitrateLabel.Size = new System.Drawing.Size(43, 13);
			this.bitrateLabel.TabIndex = 25;
			this.bitrateLabel.Text = "Bitrate:";
			this.bitrateBox.DecimalPlaces = 2;
			this.bitrateBox.Location = new System.Drawing.Point(222, 47);
			this.bitrateBox.Maximum = new decimal(new int[]
			{
				200000,
				0,
				0,
				0
			});
			this.bitrateBox.Name = "bitrateBox";
			this.bitrateBox.Size = new System.Drawing.Size(58, 21);
			this.bitrateBox.TabIndex = 17;
			this.bitrateBox.Value = new decimal(new int[]
			{
				80000,
				0,
				0,
				131072
			});
			this.outputFileBox.Location = new System.Drawing.Point(173, 20);
			this.outputFileBox.Name = "outputFileBox";
			this.outputFileBox.Size = new System.Drawing.Size(458, 21);
			this.outputFileBox.TabIndex = 5;
			this.outputFileBox.Text = "Output file location";
			this.button3.Font = new System.Drawing.Font("Tahoma", 11.25f, FontStyle.Bold, GraphicsUnit.Point, 178);
			this.button3.Location = new System.Drawing.Point(8, 20);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(159, 50);
			this.button3.TabIndex = 2;
			this.button3.Text = "Join";
			this.button3.UseVisualStyleBackColor = true;
			this.button3.Click += this.button3_Click;
			this.openFileDialog1.FileName = "File";
			this.openFileDialog1.Filter = "Supported files|*.*";
			this.process1.StartInfo.CreateNoWindow = true;
			this.process1.StartInfo.Domain = "";
			this.process1.StartInfo.FileName = "C:\\ffmpeg\\ffmpeg.exe";
			this.process1.StartInfo.LoadUserProfile = false;
			this.process1.StartInfo.Password = null;
			this.process1.StartInfo.RedirectStandardError = true;
			this.process1.StartInfo.StandardErrorEncoding = null;
			this.process1.StartInfo.StandardOutputEncoding = null;
			this.process1.StartInfo.UserName = "";
			this.process1.StartInfo.UseShellExecute = false;
			this.process1.SynchronizingObject = this;
			this.fontDialog1.Font = new System.Drawing.Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 178);
			this.statusStrip1.Items.AddRange(new ToolStripItem[]
			{
				this.statusLabel,
				this.progressBar1,
				this.toolStripStatusLabel1
			});
			this.statusStrip1.Location = new System.Drawing.Point(0, 291);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size(661, 22);
			this.statusStrip1.SizingGrip = false;
			this.statusStrip1.TabIndex = 3;
			this.statusStrip1.Text = "statusStrip1";
			this.statusLabel.AutoSize = false;
			this.statusLabel.Name = "statusLabel";
			this.statusLabel.Size = new System.Drawing.Size(185, 17);
			this.statusLabel.Text = "Status";
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(425, 16);
			this.toolStripStatusLabel1.AutoSize = false;
			this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
			this.toolStripStatusLabel1.Size = new System.Drawing.Size(45, 17);
			this.toolStripStatusLabel1.Text = "About";
			this.toolStripStatusLabel1.Click += this.toolStripStatusLabel1_Click;
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.ClientSize = new System.Drawing.Size(661, 313);
			base.Controls.Add(this.statusStrip1);
			base.Controls.Add(this.groupBox3);
			base.Controls.Add(this.groupBox2);
			base.Controls.Add(this.groupBox1);
			base.FormBorderStyle = FormBorderStyle.FixedSingle;
			base.Icon = (Icon)resources.GetObject("$this.Icon");
			base.MaximizeBox = false;
			base.Name = "Form1";
			this.Text = "Subtitle Joiner";
			base.Load += this.Form1_Load;
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.frameRateBox.EndInit();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.paddingBox.EndInit();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.bitrateBox.EndInit();
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		/// <summary>
		/// Reads an SRT file into subs. Timestamps are cut by position. For example, "00:01:02,500
		/// --&gt; 00:01:04,000" gives start 0:1:2 and 500 ms, and end 0:1:4 and 0 ms. A time that
		/// fails to parse leaves its remaining fields at 0, but the entry is still added.
		/// </summary>
		public void subLoad(string path)
		{
			try
			{
				this.subs.Clear();
				StreamReader reader = new StreamReader(path, System.Text.Encoding.Default);
				string line = "";
				while (!reader.EndOfStream)
				{
					// A "-->" line already held from the text loop below is parsed without reading
					// another line, so entries with no blank line between them are kept.
					if (line.IndexOf("-->") < 0)
					{
						line = reader.ReadLine();
					}
					else
					{
						sub entry = default(sub);
						try
						{
							entry.start.hh = short.Parse(line.Substring(0, line.IndexOf(":")));
							line = line.Substring(line.IndexOf(":") + 1);
							entry.start.mm = short.Parse(line.Substring(0, line.IndexOf(":")));
							line = line.Substring(line.IndexOf(":") + 1);
							entry.start.ss = short.Parse(line.Substring(0, 2));
							line = line.Substring(3);
							entry.start.mi = short.Parse(line.Substring(0, 3));
							// The rest starts with a space, as in " 00:01:04,000"; short.Parse
							// accepts leading whitespace.
							line = line.Substring(line.IndexOf("-->") + 3);
							entry.end.hh = short.Parse(line.Substring(0, line.IndexOf(":")));
							line = line.Substring(line.IndexOf(":") + 1);
							entry.end.mm = short.Parse(line.Substring(0, line.IndexOf(":")));
							line = line.Substring(line.IndexOf(":") + 1);
							entry.end.ss = short.Parse(line.Substring(0, 2));
							entry.end.mi = short.Parse(line.Substring(3, 3));
						}
						catch
						{
						}
						if (reader.EndOfStream)
						{
							line = "";
						}
						else
						{
							line = reader.ReadLine();
						}
						entry.text = "";
						// The text ends at a blank line, a single space or the next timestamp
						// line.
						while (!(line == "" | line == " " | line.IndexOf("-->") >= 0))
						{
							if (entry.text != "")
							{
								// Lines of one entry are joined with char 10 followed by char 13.
								entry.text = entry.text + char.ConvertFromUtf32(10) + char.ConvertFromUtf32(13) + line;
							}
							else
							{
								entry.text = line;
							}
							line = reader.EndOfStream ? "" : reader.ReadLine();
						}
						this.subs.Add(entry);
					}
				}
				reader.Close();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Puts the form back in its idle state and deletes the job folder with everything in it.
		/// Any error, including a null dir when no job has run, is ignored.
		/// </summary>
		private void endjob()
		{
			this.progressBar1.Value = 0;
			this.button3.Text = "Join";
			this.groupBox1.Enabled = true;
			this.groupBox2.Enabled = true;
			this.bitrateBox.Enabled = true;
			this.bitrateLabel.Enabled = true;
			this.outputFileBox.Enabled = true;
			try
			{
				Directory.Delete(this.dir, true);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Picks the first dirN folder that does not exist. For example, with dir1 and dir2 present
		/// it uses dir3, so a leftover folder is never reused.
		/// </summary>
		private void extract()
		{
			this.dir = Application.StartupPath + "/subdata/dir";
			int i = 1;
			while (true)
			{
				if (!Directory.Exists(this.dir + i.ToString()))
				{
					break;
				}
				i++;
			}
			this.dir += i.ToString();
			Directory.CreateDirectory(this.dir);
			// Frames are written as img1.jpg, img2.jpg and so on, unpadded; drawSubtitles and
			// putTogether rely on this naming.
			this.process1.StartInfo.Arguments = string.Concat(new string[]
			{
				"-i \"",
				this.videoFileBox.Text,
				"\" -sameq -f image2 \"",
				this.dir,
				"/img%1d.jpg\""
			});
			this.process1.StartInfo.FileName = Application.StartupPath + "\\subdata\\ffmpeg.exe";
			this.Invoke(new MethodInvoker(delegate
			{
				this.statusLabel.Text = "1/4: Extracting frames";
			}));
			this.process1.Start();
			// stderr is read to its end before WaitForExit, so the child never blocks on a full
			// pipe.
			while (!this.process1.StandardError.EndOfStream)
			{
				string line = this.process1.StandardError.ReadLine();
				int timeIndex = line.IndexOf("time=");
				if (timeIndex > 0)
				{
					// Turns "time=00:01:02.50 " into 3722.5 s, then into a percent of duration.
					line = line.Substring(timeIndex + 5);
					line = line.Substring(0, line.IndexOf(" "));
					float seconds = float.Parse(line.Substring(line.LastIndexOf(":") + 1));
					line = line.Substring(0, line.LastIndexOf(":"));
					seconds = float.Parse(line.Substring(line.LastIndexOf(":") + 1)) * 60f + seconds;
					line = line.Substring(0, line.LastIndexOf(":"));
					seconds = float.Parse(line) * 3600f + seconds;
					seconds = seconds / this.duration * 100f;
					this.Invoke(new MethodInvoker(delegate
					{
						// A time past the probed duration, or a duration of 0, shows as 100.
						this.progressBar1.Value = seconds < 100f ? (int)seconds : 100;
					}));
				}
			}
			this.process1.WaitForExit();
			this.Invoke(new MethodInvoker(delegate
			{
				this.progressBar1.Value = 0;
			}));
			// The second run writes the whole sound track to sound.mp3 in the same folder.
			this.process1.StartInfo.Arguments = string.Concat(new string[]
			{
				"-i \"",
				this.videoFileBox.Text,
				"\" \"",
				this.dir,
				"/sound.mp3\""
			});
			this.Invoke(new MethodInvoker(delegate
			{
				this.statusLabel.Text = "2/4: Extracting sound";
			}));
			this.process1.Start();
			while (!this.process1.StandardError.EndOfStream)
			{
				string line = this.process1.StandardError.ReadLine();
				int timeIndex = line.IndexOf("time=");
				if (timeIndex > 0)
				{
					line = line.Substring(timeIndex + 5);
					line = line.Substring(0, line.IndexOf(" "));
					float seconds = float.Parse(line.Substring(line.LastIndexOf(":") + 1));
					line = line.Substring(0, line.LastIndexOf(":"));
					seconds = float.Parse(line.Substring(line.LastIndexOf(":") + 1)) * 60f + seconds;
					line = line.Substring(0, line.LastIndexOf(":"));
					seconds = float.Parse(line) * 3600f + seconds;
					seconds = seconds / this.duration * 100f;
					this.Invoke(new MethodInvoker(delegate
					{
						this.progressBar1.Value = seconds < 100f ? (int)seconds : 100;
					}));
				}
			}
			this.process1.WaitForExit();
		}

		/// <summary>
		/// Walks img1.jpg, img2.jpg, and so on, until a number is missing. Frame n shows at
		/// (n-1)*1000/fps ms. For example, at 25 fps frame 51 is 2000 ms, so ss is 2, mi is 0 and
		/// the other fields are 0. Fractions of a millisecond are truncated by the short casts.
		/// </summary>
		private void drawSubtitles()
		{
			long frame = 1L;
			string file = this.dir + "/img" + frame.ToString() + ".jpg";
			SetSubtitle.Form1.myTime frameTime = default(SetSubtitle.Form1.myTime);
			while (File.Exists(file))
			{
				string text = "";
				decimal time = (frame - 1L) * 1000L;
				time /= this.frameRateBox.Value;
				frameTime.mi = (short)(time % 1000m);
				time /= 1000m;
				frameTime.ss = (short)(time % 60m);
				time /= 60m;
				frameTime.mm = (short)(time % 60m);
				time /= 60m;
				frameTime.hh = (short)time;
				frameTime.normalize();
				foreach (object obj in this.subs)
				{
					SetSubtitle.Form1.sub entry = (SetSubtitle.Form1.sub)obj;
					bool inRange = true;
					// A field-by-field comparison from hours down to milliseconds: the entry is
					// out of range if its start is later than the frame time.
					if (entry.start.hh > frameTime.hh)
					{
						inRange = false;
					}
					else
					{
						if (entry.start.hh == frameTime.hh)
						{
							if (entry.start.mm > frameTime.mm)
							{
								inRange = false;
							}
							else
							{
								if (entry.start.mm == frameTime.mm)
								{
									if (entry.start.ss > frameTime.ss)
									{
										inRange = false;
									}
									else
									{
										if (entry.start.ss == frameTime.ss)
										{
											if (entry.start.mi > frameTime.mi)
											{
												inRange = false;
											}
											else
											{
												inRange = true;
											}
										}
										else
										{
											inRange = true;
										}
									}
								}
								else
								{
									inRange = true;
								}
							}
						}
						else
						{
							inRange = true;
						}
					}
					if (inRange)
					{
						// The same comparison against the end: an end earlier than the frame time
						// drops the entry.
						if (entry.end.hh < frameTime.hh)
						{
							inRange = false;
						}
						else
						{
							if (entry.end.hh == frameTime.hh)
							{
								if (entry.end.mm < frameTime.mm)
								{
									inRange = false;
								}
								else
								{
									if (entry.end.mm == frameTime.mm)
									{
										if (entry.end.ss < frameTime.ss)
										{
											inRange = false;
										}
										else
										{
											if (entry.end.ss == frameTime.ss)
											{
												if (entry.end.mi < frameTime.mi)
												{
													inRange = false;
												}
												else
												{
													inRange = true;
												}
											}
											else
											{
												inRange = true;
											}
										}
									}
									else
									{
										inRange = true;
									}
								}
							}
							else
							{
								inRange = true;
							}
						}
						if (inRange)
						{
							// The text of every matching entry is appended with no separator.
							text += entry.text;
						}
					}
				}
				if (text.Length > 0)
				{
					// The bitmap is loaded from a copy, because GDI+ keeps its source file locked.
					// This lets the original be deleted and saved again. The .jpg1 copy stays in
					// the folder until endjob deletes it.
					File.Copy(file, file + "1", true);
					Bitmap bitmap = new Bitmap(file + "1");
					System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(bitmap);
					StringFormat format = new StringFormat();
					// StringAlignment values Near, Center and Far are 0, 1 and 2, so the combo
					// item orders Left/Center/Right and Top/Center/Bottom map directly.
					format.Alignment = (System.Drawing.StringAlignment)this.horizontalAlignBox.SelectedIndex;
					format.LineAlignment = (System.Drawing.StringAlignment)this.verticalAlignBox.SelectedIndex;
					Brush brush = Brushes.White;
					// Cases follow colorBox item order; an index of -1 keeps white.
					switch (this.colorBox.SelectedIndex)
					{
					case 0:
						brush = Brushes.White;
						break;
					case 1:
						brush = Brushes.Black;
						break;
					case 2:
						brush = Brushes.Blue;
						break;
					case 3:
						brush = Brushes.Green;
						break;
					case 4:
						brush = Brushes.Yellow;
						break;
					case 5:
						brush = Brushes.Red;
						break;
					case 6:
						brush = Brushes.Pink;
						break;
					case 7:
						brush = Brushes.Brown;
						break;
					}
					float pad = (float)this.paddingBox.Value;
					// The rectangle is inset by pad on every side. For example, with pad 5 and
					// 1280x720 it is (5,5,1270,710).
					gr.DrawString(text, this.fontButton.Font, brush, new System.Drawing.RectangleF(pad, pad, this.videoWidth - 2f * pad, this.videoHeight - 2f * pad), format);
					File.Delete(file);
					bitmap.Save(file, ImageFormat.Jpeg);
					gr.Dispose();
					format.Dispose();
					bitmap.Dispose();
					bitmap = null;
				}
				// Updated every 10th frame with integer division. For example, frame 500 at 25 fps
				// with a 40 s duration gives 49900/25 = 1996, then 1996/40 = 49. The frame rate is
				// truncated, so 29.97 counts as 29. A duration of 0 counts as 1.
				if (frame % 10L == 0L)
				{
					int percent = (int)(frame - 1L) * 100;
					percent /= (int)this.frameRateBox.Value;
					percent /= Math.Max((int)(this.duration + 0.1), 1);
					if (percent > 100)
					{
						percent = 100;
					}
					this.Invoke(new MethodInvoker(delegate
					{
						this.progressBar1.Value = percent;
					}));
				}
				frame += 1L;
				file = this.dir + "/img" + frame.ToString() + ".jpg";
			}
		}

		/// <summary>
		/// Encodes the numbered frames at the probed rate and bitrate together with sound.mp3. The
		/// container follows the output name's extension. -y overwrites an existing file, and
		/// quotes are stripped because the path is wrapped in them.
		/// </summary>
		private void putTogether()
		{
			this.process1.StartInfo.Arguments = string.Concat(new string[]
			{
				"-f image2 -b ",
				this.bitrateBox.Value.ToString(),
				" -r ",
				this.frameRateBox.Value.ToString(),
				" -i \"",
				this.dir,
				"/img%1d.jpg\"  -i \"",
				this.dir,
				"/sound.mp3\" -y -sameq \"",
				this.outputFileBox.Text.Replace("\"", ""),
				"\""
			});
			this.process1.StartInfo.FileName = Application.StartupPath + "\\subdata\\ffmpeg.exe";
			this.process1.Start();
			while (!this.process1.StandardError.EndOfStream)
			{
				string line = this.process1.StandardError.ReadLine();
				int timeIndex = line.IndexOf("time=");
				if (timeIndex > 0)
				{
					line = line.Substring(timeIndex + 5);
					line = line.Substring(0, line.IndexOf(" "));
					float seconds = float.Parse(line.Substring(line.LastIndexOf(":") + 1));
					line = line.Substring(0, line.LastIndexOf(":"));
					seconds = float.Parse(line.Substring(line.LastIndexOf(":") + 1)) * 60f + seconds;
					line = line.Substring(0, line.LastIndexOf(":"));
					seconds = float.Parse(line) * 3600f + seconds;
					seconds = seconds / this.duration * 100f;
					this.Invoke(new MethodInvoker(delegate
					{
						this.progressBar1.Value = seconds < 100f ? (int)seconds : 100;
					}));
				}
			}
			this.process1.WaitForExit();
		}

		/// <summary>
		/// Probes the chosen file. ffmpeg given only an input prints stream details to stderr and
		/// exits, and the whole text is read at once. The text up to 15 characters past the first
		/// "mingw" is dropped.
		/// </summary>
		private void button1_Click(object sender, EventArgs e)
		{
			if (this.openFileDialog1.ShowDialog() == DialogResult.OK)
			{
				this.groupBox2.Enabled = false;
				this.outputFileBox.Text = "Output file location";
				this.videoFileBox.Text = this.openFileDialog1.FileName;
				this.process1.StartInfo.Arguments = "-i \"" + this.videoFileBox.Text + "\"";
				this.process1.StartInfo.FileName = Application.StartupPath + "\\subdata\\ffmpeg.exe";
				this.process1.Start();
				string info = this.process1.StandardError.ReadToEnd();
				info = info.Substring(info.IndexOf("mingw") + 15);
				info = info.Replace("At least one output file must be specified", "");
				if (info.IndexOf(": Video:") >= 0)
				{
					// For example, "Duration: 00:01:30.50," gives 30.5 + 60 + 0 = 90.5 seconds.
					info = info.Substring(info.IndexOf("Duration:"));
					string part = info.Substring(10);
					part = part.Substring(0, part.IndexOf(","));
					// "Duration: N/A," (no length known, as in a live recording) counts as 0 seconds.
					part = part.Replace("N/A", "00:00:00");
					this.duration = float.Parse(part.Substring(part.LastIndexOf(":") + 1));
					part = part.Substring(0, part.LastIndexOf(":"));
					this.duration = float.Parse(part.Substring(part.LastIndexOf(":") + 1)) * 60f + this.duration;
					part = part.Substring(0, part.LastIndexOf(":"));
					this.duration = float.Parse(part) * 3600f + this.duration;
					info = info.Replace(char.ConvertFromUtf32(13), "");
					info = info.Replace(char.ConvertFromUtf32(10), "");
					// After the line breaks are removed, each stream starts a new line in the info
					// box.
					info = info.Replace(" Stream #0:", char.ConvertFromUtf32(13) + char.ConvertFromUtf32(10) + " ");
					this.videoInfoBox.Text = info;
					string video = this.videoFileBox.Text;
					// For example, "movie.avi" suggests "movie2.avi".
					this.outputFileBox.Text = video.Substring(0, video.LastIndexOf(".")) + "2" + video.Substring(video.LastIndexOf("."));
					int index = info.IndexOf(": Video:");
					part = info.Substring(0, index);
					// The bitrate is the number after "bitrate: " in the header before the video
					// stream, as 1205 from "bitrate: 1205 kb/s".
					part = part.Substring(part.IndexOf("bitrate: ") + 9);
					part = part.Substring(0, part.IndexOf(" "));
					// "bitrate: N/A" keeps the bitrate already set, which can be changed by hand.
					if (part != "N/A")
					{
						this.bitrateBox.Value = decimal.Parse(part);
					}
					info = info.Substring(index);
					// The frame rate is the tbr value. For example, "…, 25 fps, 25 tbr," leaves
					// "25 ", which decimal.Parse accepts.
					info = info.Substring(0, info.IndexOf("tbr,"));
					index = info.LastIndexOf(",") + 2;
					this.frameRateBox.Value = decimal.Parse(info.Substring(index));
					index = info.IndexOf(",") + 3;
					// Notes in brackets are dropped, as their commas would shift the fields. Example:
					// "yuv420p(tv, progressive), 1280x720" gives "yuv420p, 1280x720".
					part = System.Text.RegularExpressions.Regex.Replace(info.Substring(index), "\\([^)]*\\)", "");
					index = part.IndexOf(",") + 2;
					part = part.Substring(index);
					// Size is read from the field after the second comma of the video stream text.
					// Example: "1280x720 " gives videoWidth 1280 and videoHeight 720.
					this.videoWidth = float.Parse(part.Substring(0, part.IndexOf("x")));
					part = part.Substring(part.IndexOf("x") + 1);
					this.videoHeight = float.Parse(part.Substring(0, part.IndexOf(" ")));
					this.groupBox2.Enabled = true;
				}
				else
				{
					this.videoInfoBox.Text = "not Supported!";
				}
			}
		}

		/// <summary>
		/// Runs on the worker thread. Each step uses files the previous one left in dir, so the
		/// order extract, drawSubtitles, putTogether is fixed.
		/// </summary>
		private void runJob()
		{
			// The controls belong to the window's thread: every change to them is handed to it.
			this.Invoke(new MethodInvoker(delegate
			{
				this.groupBox1.Enabled = false;
				this.groupBox2.Enabled = false;
				this.bitrateBox.Enabled = false;
				this.bitrateLabel.Enabled = false;
				this.outputFileBox.Enabled = false;
			}));
			this.extract();
			this.Invoke(new MethodInvoker(delegate
			{
				this.progressBar1.Value = 0;
				this.statusLabel.Text = "3/4: Joining subtitle";
			}));
			this.drawSubtitles();
			this.Invoke(new MethodInvoker(delegate
			{
				this.progressBar1.Value = 0;
				this.statusLabel.Text = "4/4: Putting together";
			}));
			this.putTogether();
			this.Invoke(new MethodInvoker(delegate
			{
				// The encoder ends with a code other than 0 when no output was written, as for a video
				// with no sound.
				this.statusLabel.Text = this.process1.ExitCode == 0 ? "Completed" : "Failed";
				this.endjob();
			}));
		}

		/// <summary>
		/// The button's text tells which action to take: "Join" starts runJob on a new thread, and
		/// "Cancel" stops it.
		/// </summary>
		private void button3_Click(object sender, EventArgs e)
		{
			// Turns off the check that throws when a control is used from a thread other than its
			// own.
			System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = false;
			if (this.button3.Text == "Cancel")
			{
				// The worker is aborted first and then the running ffmpeg is killed. Kill throws
				// InvalidOperationException when no process is running, which is ignored.
				this.worker.Abort();
				try
				{
					this.process1.Kill();
				}
				catch (InvalidOperationException)
				{
				}
				this.statusLabel.Text = "Canceled";
				this.endjob();
			}
			else
			{
				this.progressBar1.Value = 0;
				this.worker = new Thread(new ThreadStart(this.runJob));
				this.worker.Start();
				this.button3.Text = "Cancel";
			}
		}

		/// <summary>
		/// The output step opens only when subLoad found at least one entry. subs is cleared on
		/// each load, so a failed load leaves it empty.
		/// </summary>
		private void button2_Click(object sender, EventArgs e)
		{
			if (this.openFileDialog1.ShowDialog() == DialogResult.OK)
			{
				this.groupBox3.Enabled = false;
				this.subtitleFileBox.Text = this.openFileDialog1.FileName;
				this.subLoad(this.subtitleFileBox.Text);
				if (this.subs.Count == 0)
				{
					this.subtitleFileBox.Text = "Can't detect any subtitle.";
				}
				else
				{
					this.groupBox3.Enabled = true;
				}
			}
		}

		private void fontButton_Click(object sender, EventArgs e)
		{
			// The dialog gets a copy of the font in use: Mono's dialog disposes the font it holds when
			// another is chosen, while the Font button still paints with it.
			this.fontDialog1.Font = new System.Drawing.Font(this.fontButton.Font, this.fontButton.Font.Style);
			if (this.fontDialog1.ShowDialog() == DialogResult.OK)
			{
				this.fontButton.Font = this.fontDialog1.Font;
			}
		}

		/// <summary>
		/// Sets the defaults Center, Bottom and White. drawSubtitles casts these indexes, so they
		/// must be set before a job runs.
		/// </summary>
		private void Form1_Load(object sender, EventArgs e)
		{
			this.horizontalAlignBox.SelectedIndex = 1;
			this.verticalAlignBox.SelectedIndex = 2;
			this.colorBox.SelectedIndex = 0;
			this.fontButton.Font = this.fontDialog1.Font;
		}

		private void toolStripStatusLabel1_Click(object sender, EventArgs e)
		{
			SubtitleJoiner.Form2 about = new SubtitleJoiner.Form2();
			about.Show();
		}

		/// <summary>
		/// A time of day in hours, minutes, seconds and milliseconds, each held as a short.
		/// </summary>
		private struct myTime
		{
			public short hh;
			public short mm;
			public short ss;
			public short mi;

			/// <summary>
			/// Borrows for negative fields and carries overflow upward. For example, mi -200 with
			/// ss 5 becomes ss 4 with mi 800, and mi 1500 adds 1 to ss and leaves mi 500.
			/// </summary>
			public void normalize()
			{
				while (this.mi < 0)
				{
					this.ss -= 1;
					this.mi += 1000;
				}
				while (this.ss < 0)
				{
					this.mm -= 1;
					this.ss += 60;
				}
				while (this.mm < 0)
				{
					this.hh -= 1;
					this.mm += 60;
				}
				if (this.mi > 999)
				{
					this.ss += (short)(this.mi / 1000);
					this.mi %= 1000;
				}
				if (this.ss > 59)
				{
					this.mm += (short)(this.ss / 60);
					this.ss %= 60;
				}
				if (this.mm > 59)
				{
					this.hh += (short)(this.mm / 60);
					this.mm %= 60;
				}
			}

			/// <summary>
			/// Pads each field, giving "01:02:03.045" with milliseconds or "01:02:03" without.
			/// </summary>
			public string ToString(bool milliseconds)
			{
				string result;
				if (milliseconds)
				{
					result = this.hh.ToString().PadLeft(2, '0') + ":" + this.mm.ToString().PadLeft(2, '0') + ":" + this.ss.ToString().PadLeft(2, '0') + "." + this.mi.ToString().PadLeft(3, '0');
				}
				else
				{
					result = this.hh.ToString().PadLeft(2, '0') + ":" + this.mm.ToString().PadLeft(2, '0') + ":" + this.ss.ToString().PadLeft(2, '0');
				}
				return result;
			}
		}

		/// <summary>
		/// One subtitle entry as read by subLoad.
		/// </summary>
		private struct sub
		{
			public string text;
			/// <summary>
			/// In drawSubtitles(), a frame shows the text from start to end, both inclusive.
			/// </summary>
			public SetSubtitle.Form1.myTime start;
			public SetSubtitle.Form1.myTime end;
		}
	}
}
