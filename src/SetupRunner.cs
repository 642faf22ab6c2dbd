using System;
using System.Diagnostics;

internal sealed class SetupRunner
{
	private AppHost context;

	private SetupMode mode;

	private AppSettings settings;

	private string lastError;

	public SetupRunner(AppHost context, SetupMode mode)
	{
		SetContext(context);
		SetMode(mode);
	}

	public AppHost GetContext()
	{
		return context;
	}

	public void SetContext(AppHost value)
	{
		context = value;
	}

	public SetupMode GetMode()
	{
		return mode;
	}

	public void SetMode(SetupMode value)
	{
		mode = value;
	}

	public AppSettings GetSettings()
	{
		return settings;
	}

	public void SetSettings(AppSettings value)
	{
		settings = value;
	}

	public string GetLastError()
	{
		return lastError;
	}

	private void SetLastError(string value)
	{
		lastError = value;
	}

	/// <summary>
	/// Writes a uniquely named INI, runs the helper elevated with that file name as its only
	/// argument, and reads back what the helper wrote.
	/// </summary>
	public bool Run()
	{
		bool result = false;
		// A new Guid per run keeps concurrent or repeated runs from sharing a settings file.
		string iniName = string.Format(StringTable.wd(1285490971), GetContext().GetWorkFolder(), Guid.NewGuid().ToString());
		GetContext().GetTempFiles().Add(iniName);
		ConfigStore config = new ConfigStore(iniName, true);
		config.Write(StringTable.wd(1285514949), StringTable.wd(1285538701), StringTable.wd(1285538750), false);
		string modeName = string.Empty;
		switch (GetMode())
		{
		case SetupMode.Setup:
			modeName = StringTable.wd(1285538774);
			break;
		case SetupMode.Update:
			modeName = StringTable.wd(1285538761);
			break;
		case SetupMode.Verify:
			modeName = StringTable.wd(1285538812);
			break;
		case SetupMode.Remove:
			modeName = StringTable.wd(1285538794);
			break;
		}
		config.Write(StringTable.wd(1285514949), StringTable.wd(1285538320), modeName, false);
		if (GetMode() == SetupMode.Setup)
		{
			string argumentText = string.Empty;
			// Only Setup writes the argument text; its placeholders are replaced with the
			// formatted setting value and the host folder.
			argumentText = ((GetSettings().GetTarget() != 0) ? ResourceStrings.GetScheduledText() : ResourceStrings.GetImmediateText());
			argumentText = argumentText.Replace(StringTable.wd(1285538316), GetSettings().GetTime().ToString(StringTable.wd(1285538367)));
			argumentText = argumentText.Replace(StringTable.wd(1285538336), string.Format(StringTable.wd(1285538396), GetContext().GetProgramFolder()));
			config.Write(StringTable.wd(1285514949), StringTable.wd(1285538377), argumentText, false);
		}
		config.Save();
		config.Clear();
		// The helper gets only the file name, so every setting must be written to the file before
		// it starts.
		try
		{
			ProcessStartInfo processStartInfo = new ProcessStartInfo();
			processStartInfo.FileName = string.Format(StringTable.wd(1285538427), GetContext().GetProgramFolder());
			processStartInfo.Arguments = iniName;
			// Shell execute is required for the Verb to take effect. Declining the elevation
			// prompt or a missing helper throws, and the message becomes the last error.
			processStartInfo.UseShellExecute = true;
			processStartInfo.Verb = StringTable.wd(1285538451);
			using (Process process = Process.Start(processStartInfo))
			{
				// Waiting matters: the result keys are only present once the helper has exited.
				process.WaitForExit();
			}
		}
		catch (Exception ex)
		{
			SetLastError(ex.Message);
			return result;
		}
		// Reopened so that values written by the helper process are read, not the ones cached from
		// before.
		config = new ConfigStore(iniName, true);
		if (!config.Read(StringTable.wd(1285514949), StringTable.wd(1285538439), false))
		{
			SetLastError(config.Read(StringTable.wd(1285514949), StringTable.wd(1285538442), string.Empty));
			config.Clear();
			return result;
		}
		// In Verify mode a successful run can still fail if the returned text contains the marker,
		// compared in lower case.
		if (GetMode() == SetupMode.Verify && config.Read(StringTable.wd(1285514949), StringTable.wd(1285538377), string.Empty).ToLower().Contains(StringTable.wd(1285538471)))
		{
			SetLastError(StringTable.wd(1285538520));
			config.Clear();
			return result;
		}
		result = true;
		return result;
	}
}
