using System.Runtime.InteropServices;
using System.Text;

internal sealed class IniFile
{
	private string filePath;

	[DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
	private static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder returnedString, int size, string fileName);

	[DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
	private static extern long WritePrivateProfileString(string section, string key, string value, string fileName);

	public IniFile(string path)
	{
		filePath = path;
	}

	public string ReadString(string section, string key, string defaultValue)
	{
		string result = defaultValue;
		StringBuilder stringBuilder = new StringBuilder(32767);
		// Returns defaultValue when the key or file is missing. Values longer than 32767
		// characters are cut off.
		GetPrivateProfileString(section, key, defaultValue, stringBuilder, 32767, filePath);
		result = stringBuilder.ToString();
		return result;
	}

	public int ReadInt(string section, string key, int defaultValue)
	{
		int result = defaultValue;
		string text = ReadString(section, key, string.Empty);
		// A missing or empty key returns defaultValue. A non-empty value that does not parse gives
		// 0, because TryParse overwrites result.
		if (text != string.Empty)
		{
			int.TryParse(text, out result);
		}
		return result;
	}

	public bool ReadBool(string section, string key, bool defaultValue)
	{
		bool result = defaultValue;
		string text = ReadString(section, key, string.Empty);
		if (text != string.Empty)
		{
			// Any non-empty value other than the false token reads as true, so "0" or "no" would
			// count as true unless they are that token.
			result = (text != StringTable.wd(1285507549));
		}
		return result;
	}

	public decimal ReadDecimal(string section, string key, decimal defaultValue)
	{
		decimal result = defaultValue;
		string text = ReadString(section, key, string.Empty);
		if (text != string.Empty)
		{
			// Parses with the current culture, as WriteDecimal formats with it; a file written
			// under another culture may read as 0.
			decimal.TryParse(text, out result);
		}
		return result;
	}

	/// <summary>
	/// Returns true whatever the API reports, so a failed write goes unnoticed.
	/// </summary>
	public bool WriteString(string section, string key, string value)
	{
		WritePrivateProfileString(section, key, value, filePath);
		return true;
	}

	public bool WriteInt(string section, string key, int value)
	{
		WritePrivateProfileString(section, key, value.ToString(), filePath);
		return true;
	}

	public bool WriteBool(string section, string key, bool value)
	{
		string text = StringTable.wd(1285507549);
		if (value)
		{
			text = StringTable.wd(1285507525);
		}
		WritePrivateProfileString(section, key, text, filePath);
		return true;
	}

	public bool WriteDecimal(string section, string key, decimal value)
	{
		WritePrivateProfileString(section, key, value.ToString(), filePath);
		return true;
	}

	public string GetFilePath()
	{
		return filePath;
	}

	protected void SetFilePath(string value)
	{
		filePath = value;
	}
}
