// Stand-in for the C runtime that the native module links against: operator new and delete, its
// error exits, exception_ptr, the clock, and string search.
using System;
using System.Runtime.InteropServices;

internal static partial class Module1
{
	internal unsafe static tm* localTimeResult = (tm*)Marshal.AllocHGlobal(36);

	internal unsafe static void* @new(uint _Size)
	{
		return Marshal.AllocHGlobal(new IntPtr((void*)_Size)).ToPointer();
	}

	internal unsafe static void delete(void* _Block, uint _Size)
	{
		Marshal.FreeHGlobal(new IntPtr(_Block));
	}

	internal static void _Throw_bad_array_new_length()
	{
		throw new OutOfMemoryException("The requested array size cannot be allocated.");
	}

	internal unsafe static void _invoke_watson(ushort* _Expression, ushort* _FunctionName, ushort* _FileName, uint _LineNo, uint _Reserved)
	{
		Environment.FailFast("Invalid parameter: the C runtime ends the process.");
	}

	internal unsafe static void __ExceptionPtrCopy(void* _Dest, void* _Src)
	{
		*(long*)_Dest = *(long*)_Src;
	}

	internal unsafe static void __ExceptionPtrDestroy(void* _Ptr)
	{
		*(long*)_Ptr = 0;
	}

	internal unsafe static long _time64(long* _Time)
	{
		long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		if (_Time != null)
		{
			*_Time = now;
		}
		return now;
	}

	/// <summary>
	/// As in C, every call fills and returns the same tm.
	/// </summary>
	internal unsafe static tm* _localtime64(long* _Time)
	{
		DateTime local = DateTimeOffset.FromUnixTimeSeconds(*_Time).LocalDateTime;
		int* fields = (int*)localTimeResult;
		fields[0] = local.Second;
		fields[1] = local.Minute;
		fields[2] = local.Hour;
		fields[3] = local.Day;
		fields[4] = local.Month - 1;
		fields[5] = local.Year - 1900;
		fields[6] = (int)local.DayOfWeek;
		fields[7] = local.DayOfYear - 1;
		fields[8] = TimeZoneInfo.Local.IsDaylightSavingTime(local) ? 1 : 0;
		return localTimeResult;
	}

	internal unsafe static int _wcsicmp(ushort* _String1, ushort* _String2)
	{
		int difference;
		do
		{
			difference = char.ToLowerInvariant((char)*_String1) - char.ToLowerInvariant((char)*_String2);
		}
		while (difference == 0 && *_String1++ != 0 && *_String2++ != 0);
		return difference;
	}

	/// <summary>
	/// The C runtime's string searches, kept apart from Module1's overloads of the same names.
	/// </summary>
	internal static class Crt
	{
		// The last occurrence; the terminator can be found.
		internal unsafe static ushort* wcsrchr(ushort* _String, ushort _C)
		{
			ushort* found = null;
			do
			{
				if (*_String == _C)
				{
					found = _String;
				}
			}
			while (*_String++ != 0);
			return found;
		}

		// The first occurrence; the terminator can be found.
		internal unsafe static ushort* wcschr(ushort* _String, ushort _C)
		{
			for (; *_String != _C; _String++)
			{
				if (*_String == 0)
				{
					return null;
				}
			}
			return _String;
		}

		// The first occurrence; an empty needle matches at the start.
		internal unsafe static ushort* wcsstr(ushort* _String, ushort* _SubStr)
		{
			for (; ; _String++)
			{
				ushort* text = _String;
				ushort* needle = _SubStr;
				while (*needle != 0 && *text == *needle)
				{
					text++;
					needle++;
				}
				if (*needle == 0)
				{
					return _String;
				}
				if (*_String == 0)
				{
					return null;
				}
			}
		}

		[DllImport("msvcrt.dll")]
		internal unsafe static extern sbyte* strchr(sbyte* _String, int _Ch);

		[DllImport("msvcrt.dll")]
		internal unsafe static extern sbyte* strrchr(sbyte* _String, int _Ch);

		[DllImport("msvcrt.dll")]
		internal unsafe static extern sbyte* strstr(sbyte* _String, sbyte* _SubString);
	}
}
