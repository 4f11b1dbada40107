using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using SetSubtitle;
using Xunit;
using static SubtitleJoiner.Tests.Form1Tests;

namespace SubtitleJoiner.Tests
{
	// Video, Join and Cancel run the encoder from subdata/ beside the running program, which is
	// the test host here: the build's copy is put there for the tests, then removed.
	[Collection("WinForms")]
	public class JoinTests : IDisposable
	{
		// Mono's file dialog remembers the folder of the last file picked, and falls back to a
		// Desktop folder that may not exist once that folder is gone: the work folder is kept, empty.
		private readonly string work = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "work");

		private readonly string subdata = Application.StartupPath + "/subdata";

		private readonly bool ownSubdata;

		public JoinTests()
		{
			Directory.CreateDirectory(this.work);
			this.ownSubdata = !File.Exists(this.subdata + "/ffmpeg.exe");
			if (this.ownSubdata)
			{
				Directory.CreateDirectory(this.subdata);
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "subdata/ffmpeg.exe"), this.subdata + "/ffmpeg.exe");
			}
		}

		public void Dispose()
		{
			Directory.Delete(this.work, true);
			Directory.CreateDirectory(this.work);
			if (this.ownSubdata)
			{
				Directory.Delete(this.subdata, true);
			}
		}

		private static string Ffmpeg(string arguments)
		{
			Process p = Process.Start(new ProcessStartInfo("ffmpeg", "-y " + arguments) { UseShellExecute = false, RedirectStandardError = true });
			string log = p.StandardError.ReadToEnd();
			p.WaitForExit();
			return log;
		}

		private string Clip(string name, string video, int seconds)
		{
			string path = Path.Combine(this.work, name);
			Ffmpeg("-f lavfi -i " + video + "=size=320x240:rate=25:duration=" + seconds + " -f lavfi -i sine=frequency=440:duration=" + seconds + " -pix_fmt yuv420p \"" + path + "\"");
			return path;
		}

		// A clip with no sound, written as a live recording: its length and bitrate are unknown.
		private string LiveClip()
		{
			string path = Path.Combine(this.work, "live.mkv");
			Ffmpeg("-f lavfi -i testsrc=size=320x240:rate=25:duration=1 -pix_fmt yuv420p -live 1 \"" + path + "\"");
			return path;
		}

		// Clicks Join and lets the window run until the worker ends; returns the status it ends with.
		private static string Join(Form1 form)
		{
			Field<Button>(form, "button3").PerformClick();
			while (!Field<Thread>(form, "worker").Join(10))
			{
				Application.DoEvents();
			}
			return Field<ToolStripStatusLabel>(form, "statusLabel").Text;
		}

		// Clicks the button, then hands each dialog that is up to the answer until it answers one.
		private static void Answer(Form1 form, string button, Func<Form, bool> answer)
		{
			System.Windows.Forms.Timer wait = new System.Windows.Forms.Timer { Interval = 100 };
			wait.Tick += delegate
			{
				// The dialog is Mono's own window; without a window manager it is never active.
				foreach (Form open in Application.OpenForms)
				{
					if (!(open is Form1) && answer(open))
					{
						wait.Stop();
						return;
					}
				}
			};
			wait.Start();
			Field<Button>(form, button).PerformClick();
			wait.Dispose();
		}

		// Answers the file dialog that the button opens with the given file.
		private static void Pick(Form1 form, string button, string path)
		{
			Field<OpenFileDialog>(form, "openFileDialog1").FileName = path;
			Answer(form, button, dialog => Click(dialog, "Open"));
		}

		// Runs the Video and Subtitle steps on the clip, with one subtitle from 1 s to 2 s.
		private static Form1 Ready(string clip)
		{
			string srt = Path.ChangeExtension(clip, ".srt");
			File.WriteAllText(srt, "1\r\n00:00:01,000 --> 00:00:02,000\r\nHello\r\n");
			Form1 form = ShowForm1();
			Pick(form, "button1", clip);
			Pick(form, "button2", srt);
			return form;
		}

		private static Control Find(Control parent, Predicate<Control> match)
		{
			foreach (Control c in parent.Controls)
			{
				Control found = match(c) ? c : Find(c, match);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		private static bool Click(Form dialog, string button)
		{
			Button found = (Button)Find(dialog, c => c is Button && c.Text == button);
			found?.PerformClick();
			return found != null;
		}

		private static int Bright(Bitmap frame, int top, int bottom)
		{
			int count = 0;
			for (int y = top; y < bottom; y++)
			{
				for (int x = 0; x < frame.Width; x++)
				{
					Color c = frame.GetPixel(x, y);
					if (c.R + c.G + c.B > 384)
					{
						count++;
					}
				}
			}
			return count;
		}

		[Fact]
		public void VideoProbesClipAndRejectsOtherFiles()
		{
			string clip = this.Clip("clip.avi", "testsrc", 3);
			string text = Path.Combine(this.work, "notes.txt");
			File.WriteAllText(text, "not a video");
			using (Form1 form = ShowForm1())
			{
				Pick(form, "button1", clip);
				Assert.InRange(Field<float>(form, "duration"), 3f, 3.1f);
				string bitrate = Ffmpeg("-i \"" + clip + "\"");
				bitrate = bitrate.Substring(bitrate.IndexOf("bitrate: ") + 9);
				Assert.Equal(decimal.Parse(bitrate.Substring(0, bitrate.IndexOf(" "))), Field<NumericUpDown>(form, "bitrateBox").Value);
				Assert.Equal(25m, Field<NumericUpDown>(form, "frameRateBox").Value);
				Assert.Equal(new[] { 320f, 240f }, new[] { Field<float>(form, "videoWidth"), Field<float>(form, "videoHeight") });
				Assert.Equal(Path.Combine(this.work, "clip2.avi"), Field<TextBox>(form, "outputFileBox").Text);
				Assert.True(Field<GroupBox>(form, "groupBox2").Enabled);

				// Duration and bitrate "N/A", and "(tv, progressive)" before the size.
				decimal bitrateSet = Field<NumericUpDown>(form, "bitrateBox").Value;
				Pick(form, "button1", this.LiveClip());
				Assert.Equal(0f, Field<float>(form, "duration"));
				Assert.Equal(bitrateSet, Field<NumericUpDown>(form, "bitrateBox").Value);
				Assert.Equal(new[] { 320f, 240f }, new[] { Field<float>(form, "videoWidth"), Field<float>(form, "videoHeight") });
				Assert.True(Field<GroupBox>(form, "groupBox2").Enabled);

				Pick(form, "button1", text);
				Assert.Equal("not Supported!", Field<TextBox>(form, "videoInfoBox").Text);
				Assert.False(Field<GroupBox>(form, "groupBox2").Enabled);
			}
		}

		[Fact]
		public void FontButtonSetsFontUsedToDraw()
		{
			using (Form1 form = Ready(this.Clip("clip.avi", "testsrc", 1)))
			{
				Button fontButton = Field<Button>(form, "fontButton");
				Font held = fontButton.Font;
				Exception measuring = null;
				Answer(form, "fontButton", dialog =>
				{
					ListBox styles = (ListBox)Find(dialog, c => c is ListBox && ((ListBox)c).Items.Contains("Bold"));
					if (styles == null)
					{
						return false;
					}
					styles.SelectedItem = "Bold";
					// The window behind the dialog still paints the Font button with the font it holds.
					try
					{
						TextRenderer.MeasureText(fontButton.Text, held);
					}
					catch (ArgumentException e)
					{
						measuring = e;
					}
					return Click(dialog, "OK");
				});
				Assert.Null(measuring);
				Assert.True(fontButton.Font.Bold);
			}
		}

		[Fact]
		public void JoinDrawsEachSubtitleOnFramesInItsTimeRange()
		{
			// The re-encoded sound runs a little past the probed duration of an .mp4.
			using (Form1 form = Ready(this.Clip("black.mp4", "color", 3)))
			{
				bool offThread = false;
				Field<ToolStripStatusLabel>(form, "statusLabel").TextChanged += delegate
				{
					offThread |= form.InvokeRequired;
				};
				Assert.Equal("Completed", Join(form));
				Assert.False(offThread);
				Assert.False(Directory.Exists(Field<string>(form, "dir")));
			}
			string frames = Path.Combine(this.work, "frames");
			Directory.CreateDirectory(frames);
			Ffmpeg("-i \"" + Path.Combine(this.work, "black2.mp4") + "\" \"" + frames + "/f%d.png\"");
			Assert.Equal(75, Directory.GetFiles(frames).Length);
			// White text, centred at the bottom, from 1 s to 2 s: frame 38 is at 1.48 s.
			using (Bitmap before = new Bitmap(frames + "/f13.png"), inside = new Bitmap(frames + "/f38.png"), after = new Bitmap(frames + "/f63.png"))
			{
				Assert.Equal(0, Bright(before, 0, 240));
				Assert.Equal(0, Bright(inside, 0, 160));
				Assert.InRange(Bright(inside, 160, 240), 20, 5000);
				Assert.Equal(0, Bright(after, 0, 240));
			}

			// No sound to put back, and a length of 0 for the progress bar.
			using (Form1 form = Ready(this.LiveClip()))
			{
				Assert.Equal("Failed", Join(form));
				Assert.False(Directory.Exists(Field<string>(form, "dir")));
			}
		}

		[Fact]
		public void CancelStopsJoinAndRemovesItsWorkFolder()
		{
			using (Form1 form = Ready(this.Clip("long.mp4", "testsrc", 60)))
			{
				Button join = Field<Button>(form, "button3");
				join.PerformClick();
				Assert.Equal("Cancel", join.Text);
				for (int wait = 0; wait < 1200 && !(Directory.Exists(Field<string>(form, "dir")) && Directory.GetFiles(Field<string>(form, "dir")).Length > 0); wait++)
				{
					Application.DoEvents();
					Thread.Sleep(50);
				}
				join.PerformClick();
				Assert.True(Field<Thread>(form, "worker").Join(10000));
				Assert.Equal("Canceled", Field<ToolStripStatusLabel>(form, "statusLabel").Text);
				Assert.Equal("Join", join.Text);
				Assert.False(Directory.Exists(Field<string>(form, "dir")));
			}
		}
	}
}
