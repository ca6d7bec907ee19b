// Stand-in for Win32 (kernel32 and user32): files and folders, INI settings, system error text, the
// message box and window messages, over .NET and Windows Forms. Nonzero is success and 0 failure.
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

internal static partial class Module1
{
	internal unsafe static int CreateDirectoryW(ushort* lpPathName, _SECURITY_ATTRIBUTES* lpSecurityAttributes)
	{
		string path = Path.GetFullPath(new string((char*)lpPathName));
		if (File.Exists(path) || Directory.Exists(path) || !Directory.Exists(Path.GetDirectoryName(path)))
		{
			return 0;
		}
		return Succeeds(() => Directory.CreateDirectory(path));
	}

	internal unsafe static int DeleteFileW(ushort* lpFileName)
	{
		string path = new string((char*)lpFileName);
		return File.Exists(path) ? Succeeds(() => File.Delete(path)) : 0;
	}

	internal unsafe static int MoveFileW(ushort* lpExistingFileName, ushort* lpNewFileName)
	{
		string from = new string((char*)lpExistingFileName);
		string to = new string((char*)lpNewFileName);
		// As in Win32, a folder moves with its contents.
		return Succeeds(() =>
		{
			if (Directory.Exists(from))
			{
				Directory.Move(from, to);
			}
			else
			{
				File.Move(from, to);
			}
		});
	}

	internal unsafe static int CopyFileW(ushort* lpExistingFileName, ushort* lpNewFileName, int bFailIfExists)
	{
		string from = new string((char*)lpExistingFileName);
		string to = new string((char*)lpNewFileName);
		return Succeeds(() => File.Copy(from, to, bFailIfExists == 0));
	}

	internal unsafe static int SetCurrentDirectoryW(ushort* lpPathName)
	{
		string path = new string((char*)lpPathName);
		return Succeeds(() => Directory.SetCurrentDirectory(path));
	}

	internal static int Succeeds(Action call)
	{
		try
		{
			call();
			return 1;
		}
		catch (IOException)
		{
			return 0;
		}
		catch (UnauthorizedAccessException)
		{
			return 0;
		}
	}

	/// <summary>
	/// Reads key=value under [app] of the INI file; section and key names are case-insensitive.
	/// </summary>
	internal unsafe static uint GetPrivateProfileStringW(ushort* lpAppName, ushort* lpKeyName, ushort* lpDefault, ushort* lpReturnedString, uint nSize, ushort* lpFileName)
	{
		string value = lpDefault == null ? "" : new string((char*)lpDefault);
		string path = new string((char*)lpFileName);
		string app = "[" + new string((char*)lpAppName) + "]";
		string key = new string((char*)lpKeyName);
		bool inSection = false;
		foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
		{
			string text = line.Trim();
			int equals = text.IndexOf('=');
			if (text.StartsWith("["))
			{
				inSection = string.Equals(text, app, StringComparison.OrdinalIgnoreCase);
			}
			else if (inSection && equals > 0 && string.Equals(text.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
			{
				value = text.Substring(equals + 1).Trim();
				break;
			}
		}
		if (nSize == 0)
		{
			return 0;
		}
		int length = Math.Min(value.Length, (int)nSize - 1);
		return (uint)CopyText(value, length, lpReturnedString);
	}

	internal unsafe static int CopyText(string text, int length, ushort* buffer)
	{
		for (int i = 0; i < length; i++)
		{
			buffer[i] = text[i];
		}
		buffer[length] = 0;
		return length;
	}

	/// <summary>
	/// With FORMAT_MESSAGE_FROM_SYSTEM (0x1000), writes the text of error dwMessageId; 0 when it
	/// does not fit.
	/// </summary>
	internal unsafe static uint FormatMessageW(uint dwFlags, void* lpSource, uint dwMessageId, uint dwLanguageId, ushort* lpBuffer, uint nSize, sbyte** Arguments)
	{
		string text = new Win32Exception((int)dwMessageId).Message;
		if ((dwFlags & 0x1000) == 0 || text.Length >= nSize)
		{
			return 0;
		}
		return (uint)CopyText(text, text.Length, lpBuffer);
	}

	internal unsafe static int MessageBoxW(HWND__* hWnd, ushort* lpText, ushort* lpCaption, uint uType)
	{
		string text = lpText == null ? "" : new string((char*)lpText);
		string caption = lpCaption == null ? "" : new string((char*)lpCaption);
		return (int)System.Windows.Forms.MessageBox.Show(text, caption, (MessageBoxButtons)(uType & 0xF), (MessageBoxIcon)(uType & 0xF0));
	}

	/// <summary>
	/// Delivers the message to the WndProc of the Windows Forms control whose Handle is hWnd; 0 when
	/// there is none.
	/// </summary>
	internal unsafe static int SendMessageW(HWND__* hWnd, uint Msg, uint wParam, int lParam)
	{
		Control control = Control.FromHandle((IntPtr)hWnd);
		if (control == null)
		{
			return 0;
		}
		object[] message = { Message.Create((IntPtr)hWnd, (int)Msg, (IntPtr)(int)wParam, (IntPtr)lParam) };
		typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, message);
		return (int)((Message)message[0]).Result;
	}

	internal unsafe static int DispatchMessageW(tagMSG* lpMsg)
	{
		return SendMessageW((HWND__*)*(int*)lpMsg, *(uint*)((byte*)lpMsg + 4), *(uint*)((byte*)lpMsg + 8), *(int*)((byte*)lpMsg + 12));
	}
}
