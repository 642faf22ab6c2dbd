using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

public sealed partial class NativeBridge
{
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	private delegate uint AcquireDelegate32(uint arg);

	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	private delegate void ReleaseDelegate32(uint arg);

	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	private delegate void ReleaseDelegate64(ulong arg);

	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	private delegate ulong AcquireDelegate64(ulong arg);

	private AcquireDelegate32 acquire32;

	private AcquireDelegate64 acquire64;

	private ReleaseDelegate32 release32;

	private ReleaseDelegate64 release64;

	private IntPtr moduleHandle;

	private byte[] session;

	[DllImport("kernel32", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Unicode)]
	private static extern int GetPrivateProfileString(string lpApplicationName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);

	[DllImport("Kernel32.dll", EntryPoint = "LoadLibrary")]
	private static extern IntPtr LoadLibrary(string lpFileName);

	[DllImport("Kernel32.dll", EntryPoint = "GetProcAddress")]
	private static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

	[DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
	private static extern bool FreeLibrary(IntPtr hLibModule);

	/// <summary>
	/// Search order: common program files, its x86 twin on a 64-bit OS, then program files and its
	/// x86 twin. The first existing library wins, and an empty string means none was found.
	/// </summary>
	public string FindInstallPath(NltHelper nltHelper)
	{
		string text = string.Empty;
		if (string.IsNullOrEmpty(text))
		{
			text = SearchCommonFolder(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), nltHelper);
		}
		if (string.IsNullOrEmpty(text) && Environment.Is64BitOperatingSystem)
		{
			text = SearchCommonFolder(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), nltHelper);
		}
		if (string.IsNullOrEmpty(text))
		{
			text = SearchProgramFolder(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), nltHelper);
		}
		if (string.IsNullOrEmpty(text) && Environment.Is64BitOperatingSystem)
		{
			text = SearchProgramFolder(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), nltHelper);
		}
		return text;
	}

	private string SearchCommonFolder(string folder, NltHelper nltHelper)
	{
		string text = string.Empty;
		if (!string.IsNullOrEmpty(folder))
		{
			if (string.IsNullOrEmpty(text))
			{
				text = SearchVendorFolder(Path.Combine(folder, StringTable.wd(1285507960)), nltHelper);
			}
			if (string.IsNullOrEmpty(text))
			{
				text = SearchVendorFolder(Path.Combine(folder, StringTable.wd(1285507946)), nltHelper);
			}
		}
		return text;
	}

	private string SearchVendorFolder(string folder, NltHelper nltHelper)
	{
		string text = string.Empty;
		if (!string.IsNullOrEmpty(folder))
		{
			if (string.IsNullOrEmpty(text))
			{
				text = ResolveLibrary(folder, nltHelper);
			}
			if (string.IsNullOrEmpty(text))
			{
				text = ReadPathFromIni(Path.Combine(folder, StringTable.wd(1285507972), StringTable.wd(1285508021)), nltHelper);
			}
			if (string.IsNullOrEmpty(text))
			{
				text = ReadPathFromIni(Path.Combine(folder, StringTable.wd(1285507972), StringTable.wd(1285508005)), nltHelper);
			}
		}
		return text;
	}

	/// <summary>
	/// A missing INI gives an empty result. The value read is treated as a folder and resolved like
	/// the other search places. Values over 65535 characters are truncated by the API.
	/// </summary>
	private string ReadPathFromIni(string iniPath, NltHelper nltHelper)
	{
		if (string.IsNullOrEmpty(iniPath) || !File.Exists(iniPath))
		{
			return string.Empty;
		}
		StringBuilder stringBuilder = new StringBuilder(65535);
		GetPrivateProfileString(StringTable.wd(1285508053), StringTable.wd(1285508036), string.Empty, stringBuilder, 65535, iniPath);
		return ResolveLibrary(stringBuilder.ToString(), nltHelper);
	}

	private string SearchProgramFolder(string folder, NltHelper nltHelper)
	{
		string text = string.Empty;
		if (!string.IsNullOrEmpty(folder))
		{
			if (string.IsNullOrEmpty(text))
			{
				text = ResolveLibrary(Path.Combine(folder, StringTable.wd(1285508084)), nltHelper);
			}
			if (string.IsNullOrEmpty(text))
			{
				text = ResolveLibrary(Path.Combine(folder, StringTable.wd(1285508077)), nltHelper);
			}
		}
		return text;
	}

	private string ResolveLibrary(string folder, NltHelper nltHelper)
	{
		if (!string.IsNullOrEmpty(folder))
		{
			// The file name depends on the helper kind and on process bitness, because a process
			// can only load a DLL of its own bitness.
			string text = (nltHelper != NltHelper.Alternate) ? ((!Environment.Is64BitProcess) ? Path.Combine(folder, StringTable.wd(1285507657)) : Path.Combine(folder, StringTable.wd(1285507666))) : ((!Environment.Is64BitProcess) ? Path.Combine(folder, StringTable.wd(1285507640)) : Path.Combine(folder, StringTable.wd(1285507598)));
			// A path is returned only if the file exists, so callers can treat an empty result as
			// "try the next place".
			if (File.Exists(text))
			{
				return text;
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Frees any module already loaded, so calling Initialize again replaces the library instead of
	/// leaking the old handle.
	/// </summary>
	public void Initialize(string nltPath, string workingDir, NltHelper nltHelper)
	{
		Unload();
		if (string.IsNullOrWhiteSpace(nltPath) || !File.Exists(nltPath))
		{
			throw new NativeLoadException(ErrorCode.FileNotFound, nltPath);
		}
		moduleHandle = LoadLibrary(nltPath);
		if (moduleHandle == IntPtr.Zero)
		{
			throw new NativeLoadException(ErrorCode.LoadFailed, nltPath);
		}
		try
		{
			IntPtr acquireProc = GetProcAddress(moduleHandle, StringTable.wd(1285507680));
			IntPtr releaseProc = GetProcAddress(moduleHandle, StringTable.wd(1285507730));
			if (acquireProc == IntPtr.Zero || releaseProc == IntPtr.Zero)
			{
				throw new NativeLoadException(ErrorCode.LoadFailed, nltPath);
			}
			try
			{
				// Only the delegate pair for the current process bitness is set here; the other
				// pair stays null, and Acquire and Release pick the same pair.
				if (Environment.Is64BitProcess)
				{
					acquire64 = (AcquireDelegate64)Marshal.GetDelegateForFunctionPointer(acquireProc, typeof(AcquireDelegate64));
					release64 = (ReleaseDelegate64)Marshal.GetDelegateForFunctionPointer(releaseProc, typeof(ReleaseDelegate64));
				}
				else
				{
					acquire32 = (AcquireDelegate32)Marshal.GetDelegateForFunctionPointer(acquireProc, typeof(AcquireDelegate32));
					release32 = (ReleaseDelegate32)Marshal.GetDelegateForFunctionPointer(releaseProc, typeof(ReleaseDelegate32));
				}
			}
			catch
			{
				throw new NativeLoadException(ErrorCode.LoadFailed, nltPath);
			}
			// Session stays null until the first channel returns, so if that call fails, Unload
			// skips the closing call and only frees the library.
			session = null;
			BinaryStream channel = CreateChannel(StringTable.wd(1285507712), false);
			channel.Write(1u);
			channel.Write(workingDir);
			channel.Write(nltPath);
			channel.Write(FindInstallPath(nltHelper));
			channel.Send();
			session = channel.ReadBytes();
		}
		catch
		{
			Unload();
			throw;
		}
	}

	public void Unload()
	{
		if (moduleHandle == IntPtr.Zero)
		{
			return;
		}
		// The closing call goes out while the module is still loaded, because the channel calls
		// into it; it is skipped when no session was opened.
		if (session != null)
		{
			BinaryStream channel = CreateChannel(StringTable.wd(1285507762), true);
			channel.Send();
		}
		FreeLibrary(moduleHandle);
		moduleHandle = IntPtr.Zero;
		acquire32 = null;
		release32 = null;
		acquire64 = null;
		release64 = null;
		session = null;
	}

	public string QueryText()
	{
		BinaryStream channel = CreateChannel(StringTable.wd(1285507746), false);
		channel.Send();
		return channel.ReadString();
	}

	public void SendText(string text)
	{
		BinaryStream channel = CreateChannel(StringTable.wd(1285507795), false);
		channel.Write(text);
		channel.Send();
	}

	public PageClient QueryPayload()
	{
		BinaryStream channel = CreateChannel(StringTable.wd(1285507777), false);
		channel.Send();
		byte[] data = channel.ReadBytes();
		return new PageClient(this, data);
	}

	public RecordStore QueryConnection()
	{
		BinaryStream channel = CreateChannel(StringTable.wd(1285507832), false);
		channel.Send();
		byte[] data = channel.ReadBytes();
		return new RecordStore(this, data);
	}

	public ResponseBlock QueryDetails()
	{
		BinaryStream channel = CreateChannel(StringTable.wd(1285508368), false);
		channel.Send();
		byte[] data = channel.ReadBytes();
		return new ResponseBlock(this, data);
	}

	private BinaryStream CreateChannel(string name, bool isDispose)
	{
		return CreateChannel(name, null, isDispose);
	}

	public BinaryStream CreateChannel(string name, byte[] payload, bool isDispose)
	{
		// Every call except the closing one needs a loaded module; without one this throws
		// NotInitialized instead of calling through null delegates.
		if (moduleHandle == IntPtr.Zero && !isDispose)
		{
			throw new NativeLoadException(ErrorCode.NotInitialized, string.Empty);
		}
		return new BinaryStream(this, session, payload, name, isDispose);
	}

	public IntPtr Acquire(IntPtr handle)
	{
		IntPtr result;
		if (Environment.Is64BitProcess)
		{
			result = (IntPtr)(long)acquire64((ulong)handle.ToInt64());
		}
		else
		{
			uint value = (uint)handle.ToInt32();
			uint num = acquire32(value);
			result = (IntPtr)(int)num;
		}
		return result;
	}

	public void Release(IntPtr handle)
	{
		if (Environment.Is64BitProcess)
		{
			release64((ulong)handle.ToInt64());
			return;
		}
		uint value = (uint)handle.ToInt32();
		release32(value);
	}
}
