/*
 * Runs Module1's versions of Win32 and C runtime calls against the real system and compares each
 * result with what the file system, a WinForms control or the .NET runtime reports for the same
 * input. File and folder checks work inside a temporary folder made for each test. Other checks
 * cover INI lookup, system message text, a message box, window messages, text metrics, C string
 * search, the clock and local time conversion, and whitespace trimming.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Xunit;
using static Native;

public unsafe class SystemTests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so every test gets its own folder named by a new
	/// GUID.
	/// </summary>
	private readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

	private string At(string path) => Path.Combine(root, path);

	[Fact]
	public void FileCallsDoTheWork()
	{
		File.WriteAllText(At("a.txt"), "a");
		// Any nonzero result means success; CopyFile's third argument of 1 still succeeds here
		// because the target does not exist yet.
		Assert.NotEqual(0, Module1.CreateDirectory(Wide(At("sub")), null));
		Assert.NotEqual(0, Module1.CopyFile(Wide(At("a.txt")), Wide(At("sub/b.txt")), 1));
		Assert.NotEqual(0, Module1.MoveFile(Wide(At("sub/b.txt")), Wide(At("sub/c.txt"))));
		// MoveFile also moves a whole folder with its contents.
		Assert.NotEqual(0, Module1.MoveFile(Wide(At("sub")), Wide(At("moved"))));
		Assert.Equal("a", File.ReadAllText(At("moved/c.txt")));
		Assert.NotEqual(0, Module1.DeleteFile(Wide(At("moved/c.txt"))));
		Assert.Empty(Directory.GetFileSystemEntries(At("moved")));
		string before = Environment.CurrentDirectory;
		Assert.NotEqual(0, Module1.SetCurrentDirectory(Wide(At("moved"))));
		Assert.Equal(At("moved"), Environment.CurrentDirectory);
		// The process current directory is shared by every test, so it is put back.
		Environment.CurrentDirectory = before;
	}

	[Fact]
	public void FileCallsReturnZeroOnFailure()
	{
		File.WriteAllText(At("a.txt"), "a");
		File.WriteAllText(At("b.txt"), "b");
		// Creating an existing folder fails, and so does creating one whose parent is missing,
		// since parents are not made.
		Assert.Equal(0, Module1.CreateDirectory(Wide(root), null));
		Assert.Equal(0, Module1.CreateDirectory(Wide(At("missing/sub")), null));
		// With a third argument of 1 an existing target is kept; with 0 it is overwritten, as
		// b.txt then holds a.
		Assert.Equal(0, Module1.CopyFile(Wide(At("a.txt")), Wide(At("b.txt")), 1));
		Assert.Equal("b", File.ReadAllText(At("b.txt")));
		Assert.NotEqual(0, Module1.CopyFile(Wide(At("a.txt")), Wide(At("b.txt")), 0));
		Assert.Equal("a", File.ReadAllText(At("b.txt")));
		Assert.Equal(0, Module1.CopyFile(Wide(At("missing.txt")), Wide(At("c.txt")), 0));
		// Moving onto an existing file fails for files and folders alike, as do moves, deletes and
		// directory changes that name something missing.
		Assert.Equal(0, Module1.MoveFile(Wide(At("a.txt")), Wide(At("b.txt"))));
		Directory.CreateDirectory(At("sub"));
		Assert.Equal(0, Module1.MoveFile(Wide(At("sub")), Wide(At("b.txt"))));
		Assert.Equal(0, Module1.MoveFile(Wide(At("missing.txt")), Wide(At("c.txt"))));
		Assert.Equal(0, Module1.DeleteFile(Wide(At("missing.txt"))));
		Assert.Equal(0, Module1.SetCurrentDirectory(Wide(At("missing"))));
	}

	[Fact]
	public void PruneDownClimbsEmptyFolders()
	{
		Directory.CreateDirectory(At("a/b/c"));
		File.WriteAllText(At("keep.txt"), "");
		// The empty folder c is removed, then b and a as each becomes empty; root stays because
		// keep.txt is in it.
		Module1.PruneDown(Wide(At("a/b/c")));
		Assert.False(Directory.Exists(At("a")));
		Assert.True(Directory.Exists(root));
	}

	[Fact]
	public void PruneDownStopsAtAFolderThatHoldsAnything()
	{
		Directory.CreateDirectory(At("a/b/c"));
		Directory.CreateDirectory(At("a/b/d"));
		// Removing c leaves b holding d, so the climb stops there; x likewise keeps its file, and
		// a missing path removes nothing.
		Module1.PruneDown(At("a/b/c"));
		Assert.False(Directory.Exists(At("a/b/c")));
		Assert.True(Directory.Exists(At("a/b/d")));
		Directory.CreateDirectory(At("x/y"));
		File.WriteAllText(At("x/file.txt"), "");
		Module1.PruneDown(At("x/y"));
		Assert.False(Directory.Exists(At("x/y")));
		Assert.True(File.Exists(At("x/file.txt")));
		Module1.PruneDown(At("missing"));
		Assert.True(Directory.Exists(root));
	}

	private string Profile(string app, string key, string fallback, uint size, out uint copied)
	{
		// Both sections hold a Title key, and Width has spaces around the equals sign.
		File.WriteAllText(At("settings.ini"), "[Other]\nTitle=Wrong\n[Page]\nWidth = 640\nTitle=Home\n");
		// The buffer holds 16 UTF-16 units, and size says how many of them the call may use,
		// terminator included.
		ushort* buffer = stackalloc ushort[16];
		copied = Module1.GetPrivateProfileString(Wide(app), Wide(key), fallback == null ? null : Wide(fallback), buffer, size, Wide(At("settings.ini")));
		return Read(buffer);
	}

	[Fact]
	public void GetPrivateProfileStringReadsTheKeyOfItsSection()
	{
		// Section and key names match regardless of case, and the Title of [Page] is chosen over
		// the one in [Other]; copied counts characters without the terminator.
		Assert.Equal("Home", Profile("page", "title", "none", 16, out uint copied));
		Assert.Equal(4u, copied);
		// The spaces around the equals sign are trimmed from the value.
		Assert.Equal("640", Profile("Page", "Width", "none", 16, out copied));
	}

	[Fact]
	public void GetPrivateProfileStringGivesTheDefaultAndTruncates()
	{
		Assert.Equal("none", Profile("Page", "Height", "none", 16, out uint copied));
		Assert.Equal("none", Profile("Missing", "Title", "none", 16, out copied));
		// A missing key with a null default yields an empty string and 0.
		Assert.Equal("", Profile("Page", "Height", null, 16, out copied));
		Assert.Equal(0u, copied);
		// A size of 3 leaves room for two characters plus the terminator, so Title is cut to Ho
		// and 2 is returned.
		Assert.Equal("Ho", Profile("Page", "Title", "none", 3, out copied));
		Assert.Equal(2u, copied);
	}

	[Fact]
	public void FormatMessageWritesTheSystemText()
	{
		ushort* buffer = stackalloc ushort[256];
		// 0x1000 is FORMAT_MESSAGE_FROM_SYSTEM, 2 is the Win32 file-not-found error, and the
		// result is the length written.
		uint length = Module1.FormatMessage(0x1000, null, 2, 0, buffer, 256, null);
		Assert.True(length > 0);
		Assert.Equal(new System.ComponentModel.Win32Exception(2).Message, Read(buffer));
		// A 2-character buffer cannot hold the text, so the call returns 0.
		Assert.Equal(0u, Module1.FormatMessage(0x1000, null, 2, 0, buffer, 2, null));
	}

	[Fact]
	public void MessageBoxReturnsTheButtonPressed()
	{
		// A WinForms timer ticks on this thread while the box runs its message loop, finds it in
		// Application.OpenForms and closes it with No.
		Timer timer = new Timer { Interval = 200 };
		timer.Tick += (sender, e) =>
		{
			if (Application.OpenForms.Count > 0)
			{
				timer.Stop();
				Application.OpenForms[0].DialogResult = DialogResult.No;
			}
		};
		timer.Start();
		// Style 4 asks for Yes and No buttons, and 7 is the Win32 code for No.
		Assert.Equal(7, Module1.MessageBox(null, Wide("Save?"), Wide("Test"), 4));
		timer.Dispose();
	}

	private class Window : Control
	{
		protected override void WndProc(ref Message m)
		{
			// 0x8001 lies in the range Win32 leaves for application messages; the sum becomes
			// SendMessage's result, 5 for 2 and 3.
			if (m.Msg == 0x8001)
			{
				m.Result = (IntPtr)((int)m.WParam + (int)m.LParam);
				return;
			}
			base.WndProc(ref m);
		}
	}

	[Fact]
	public void MessagesReachTheWindow()
	{
		using (Window window = new Window())
		using (Form form = new Form())
		{
			Assert.Equal(5, Module1.SendMessage((HWND__*)window.Handle, 0x8001, 2, 3));
			bool closed = false;
			form.FormClosed += (sender, e) => closed = true;
			form.Show();
			// Seven ints lay out a tagMSG: window handle, message, wParam, lParam, time and point.
			// 0x0010 is WM_CLOSE, and dispatching it to the shown form closes it, which raises
			// FormClosed.
			int* message = stackalloc int[7];
			message[0] = (int)form.Handle;
			message[1] = 0x0010;
			Module1.DispatchMessage((tagMSG*)message);
			Assert.True(closed);
		}
	}

	[Fact]
	public void GetTextMetricsMeasuresTheDefaultFont()
	{
		using (Bitmap bitmap = new Bitmap(10, 10))
		using (Graphics graphics = Graphics.FromImage(bitmap))
		{
			// 15 ints span the 60-byte TEXTMETRICW, with height at 0, ascent at 1, descent at 2
			// and average character width at 5.
			int* metrics = stackalloc int[15];
			IntPtr hdc = graphics.GetHdc();
			Assert.NotEqual(0, Module1.GetTextMetrics((HDC__*)hdc, (tagTEXTMETRICW*)metrics));
			graphics.ReleaseHdc(hdc);
			Assert.True(metrics[1] > 0 && metrics[2] > 0 && metrics[5] > 0);
			// GDI defines the height as ascent plus descent.
			Assert.Equal(metrics[1] + metrics[2], metrics[0]);
		}
	}

	[Fact]
	public void StringSearchFindsFirstAndLast()
	{
		// Fixing a string gives its characters followed by a null, so wide is terminated just like
		// narrow.
		fixed (byte* narrow = Encoding.ASCII.GetBytes("a/b/c\0"))
		fixed (char* wide = "a/b/c")
		{
			ushort* text = (ushort*)wide;
			// Results are pointer differences: the first slash sits at 1, the last at 3, and b/
			// starts at 2.
			Assert.Equal(1, Module1.strchr((sbyte*)narrow, '/') - (sbyte*)narrow);
			Assert.Equal(3, Module1.strrchr((sbyte*)narrow, '/') - (sbyte*)narrow);
			fixed (byte* needle = Encoding.ASCII.GetBytes("b/\0"))
			{
				Assert.Equal(2, Module1.strstr((sbyte*)narrow, (sbyte*)needle) - (sbyte*)narrow);
			}
			Assert.Equal(1, Module1.wcschr(text, '/') - text);
			Assert.Equal(3, Module1.wcsrchr(text, '/') - text);
			Assert.Equal(2, Module1.wcsstr(text, Wide("b/")) - text);
		}
	}

	[Fact]
	public void StringSearchFollowsCRules()
	{
		fixed (byte* narrow = Encoding.ASCII.GetBytes("abc\0"))
		fixed (char* wide = "abc")
		{
			ushort* text = (ushort*)wide;
			Assert.True(Module1.strchr((sbyte*)narrow, 'x') == null);
			Assert.True(Module1.strrchr((sbyte*)narrow, 'x') == null);
			Assert.True(Module1.wcschr(text, 'x') == null);
			Assert.True(Module1.wcsrchr(text, 'x') == null);
			Assert.True(Module1.wcsstr(text, Wide("bd")) == null);
			Assert.True(Module1.wcsstr(text, Wide("abcd")) == null);
			// The terminator itself can be found, at index 3, by both searches.
			Assert.Equal(3, Module1.wcschr(text, 0) - text);
			Assert.Equal(3, Module1.wcsrchr(text, 0) - text);
			// An empty needle matches at the start.
			Assert.True(Module1.wcsstr(text, Wide("")) == text);
			ushort* repeated = Wide("aab");
			// In aab the match begun at index 0 fails on the second a, so the search has to retry
			// from index 1 to find ab.
			Assert.Equal(1, Module1.wcsstr(repeated, Wide("ab")) - repeated);
		}
	}

	[Fact]
	public void ClockGivesNowAndLocalTime()
	{
		long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		long stored;
		// GetTime returns Unix seconds and also stores them through the pointer, and the 5-second
		// window allows for a slow run; GetCurrentTime accepts null and only returns the value.
		Assert.InRange(Module1.GetTime(&stored), now, now + 5);
		Assert.InRange(stored, now, now + 5);
		Assert.InRange(Module1.GetCurrentTime(null), now, now + 5);
		long day = 86400;
		// 86400 is one day after the epoch; the returned struct tm holds, in local time and in
		// this order, seconds, minutes, hours, day, month from 0, years since 1900, weekday and
		// day of year from 0.
		int* tm = (int*)Module1.LocalTime(&day);
		DateTime local = DateTimeOffset.FromUnixTimeSeconds(day).LocalDateTime;
		Assert.Equal(new[] { local.Second, local.Minute, local.Hour, local.Day, local.Month - 1, local.Year - 1900, (int)local.DayOfWeek, local.DayOfYear - 1 },
			new[] { tm[0], tm[1], tm[2], tm[3], tm[4], tm[5], tm[6], tm[7] });
	}

	[Fact]
	public void LtrimSkipsWhitespace()
	{
		// Space, tab, carriage return and newline are the four skipped characters, so the cursor
		// ends on a, 4 units in.
		ushort* text = Wide(" \t\r\nab ");
		ushort* cursor = text;
		Module1.ltrim(&cursor);
		Assert.Equal(4, cursor - text);
		// isSpaceChar tests only the character the pointer points at.
		Assert.True(Module1.isSpaceChar(text));
		Assert.False(Module1.isSpaceChar(cursor));
	}
}
