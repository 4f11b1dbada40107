/*
 * Checks the main window by reading its private fields through reflection with Field. The tests
 * cover its title, icon and default alignment and colour choices, and check that clicking the
 * status label opens the About window. They also check that subLoad turns a subtitle file into
 * entries with parsed start and end times and text. ShowForm1 shows the form and handles pending
 * messages once before a test reads it.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SetSubtitle;
using Xunit;

namespace SubtitleJoiner.Tests
{
	// WinForms under Mono shares one X display: the tests run one at a time.
	[Collection("WinForms")]
	public class Form1Tests
	{
		internal static T Field<T>(object owner, string name)
		{
			// Searches the runtime type for an instance field of any visibility; an unknown name
			// makes GetField return null, so the call throws.
			return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner);
		}

		internal static Form1 ShowForm1()
		{
			Form1 form = new Form1();
			form.Show();
			Application.DoEvents();
			return form;
		}

		[Fact]
		public void StartShowsMainWindowWithIconAndDefaults()
		{
			using (Form1 form = ShowForm1())
			{
				Assert.Equal("Subtitle Joiner", form.Text);
				Assert.NotNull(form.Icon);
				Assert.Equal("Center", Field<ComboBox>(form, "horizontalAlignBox").Text);
				Assert.Equal("Bottom", Field<ComboBox>(form, "verticalAlignBox").Text);
				Assert.Equal("White", Field<ComboBox>(form, "colorBox").Text);
			}
		}

		[Fact]
		public void AboutLabelOpensAboutWindow()
		{
			using (Form1 form = ShowForm1())
			{
				Field<ToolStripStatusLabel>(form, "toolStripStatusLabel1").PerformClick();
				// Single fails unless exactly one About window is open.
				Form about = Application.OpenForms.Cast<Form>().Single(f => f is Form2);
				Assert.Equal("About", about.Text);
				about.Close();
			}
		}

		[Fact]
		public void SubLoadReadsTimesAndTextOfEachEntry()
		{
			string path = Path.GetTempFileName();
			string none = Path.GetTempFileName();
			using (Form1 form = new Form1())
			{
				// The last entry has two lines and no blank line after it.
				File.WriteAllText(path, "1\r\n00:00:01,250 --> 00:00:02,000\r\nHello\r\n\r\n2\r\n01:02:03,045 --> 01:02:04,500\r\nFirst\r\nSecond\r\n");
				form.subLoad(path);
				Assert.Equal(2, form.subs.Count);
				Assert.Equal(new object[] { "Hello", "0:0:1.250", "0:0:2.0" }, Entry(form.subs[0]));
				// The lines of one entry are joined with \n\r, and 045 ms is stored as 45.
				Assert.Equal(new object[] { "First\n\rSecond", "1:2:3.45", "1:2:4.500" }, Entry(form.subs[1]));

				// button2_Click says "Can't detect any subtitle." when nothing is loaded.
				File.WriteAllText(none, "1\r\nno timing line here\r\n");
				form.subLoad(none);
				Assert.Empty(form.subs);
			}
			File.Delete(path);
			File.Delete(none);
		}

		private static object[] Entry(object sub)
		{
			return new object[] { Field<string>(sub, "text"), Time(Field<object>(sub, "start")), Time(Field<object>(sub, "end")) };
		}

		private static string Time(object t)
		{
			// The parts print without padding, so 00:00:02,000 reads 0:0:2.0.
			return Field<short>(t, "hh") + ":" + Field<short>(t, "mm") + ":" + Field<short>(t, "ss") + "." + Field<short>(t, "mi");
		}
	}
}
