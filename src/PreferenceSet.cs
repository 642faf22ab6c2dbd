/// <summary>
/// Holds the preference values, reads them from the configuration store in DataFolder and writes
/// them back; EditOptions runs load, dialog and save in that order.
/// </summary>
internal sealed class PreferenceSet
{
    private AppHost _owner;
    private string _dataFolder;
    private bool _autoStart;

    private ChoiceIndex _mode;
    private ChoiceIndex _priority;
    private ChoiceIndex _retention;
    private ChoiceIndex _format;
    private ChoiceIndex _layout;
    private ChoiceIndex _limit;
    private ChoiceIndex _order;
    private ChoiceIndex _sorting;
    private ChoiceIndex _density;

    private string _errorMessage;

    public PreferenceSet(AppHost owner, string dataFolder)
    {
        this.Owner = owner;
        this.DataFolder = dataFolder;
    }

    /// <summary>
    /// Gets the owner.
    /// </summary>
    /// <value>The owner.</value>
    public AppHost Owner
    {
        get { return this._owner; }
        set { this._owner = value; }
    }

    /// <summary>
    /// Gets the data folder.
    /// </summary>
    /// <value>The data folder.</value>
    public string DataFolder
    {
        get { return this._dataFolder; }
        set { this._dataFolder = value; }
    }

    /// <summary>
    /// Gets the auto start flag.
    /// </summary>
    /// <value>The auto start flag.</value>
    public bool AutoStart
    {
        get { return this._autoStart; }
        set { this._autoStart = value; }
    }

    /// <summary>
    /// Gets the mode.
    /// </summary>
    /// <value>The mode.</value>
    public ChoiceIndex Mode
    {
        get { return this._mode; }
        set { this._mode = value; }
    }

    /// <summary>
    /// Gets the priority.
    /// </summary>
    /// <value>The priority.</value>
    public ChoiceIndex Priority
    {
        get { return this._priority; }
        set { this._priority = value; }
    }

    /// <summary>
    /// Gets the retention.
    /// </summary>
    /// <value>The retention.</value>
    public ChoiceIndex Retention
    {
        get { return this._retention; }
        set { this._retention = value; }
    }

    /// <summary>
    /// Gets the format.
    /// </summary>
    /// <value>The format.</value>
    public ChoiceIndex Format
    {
        get { return this._format; }
        set { this._format = value; }
    }

    /// <summary>
    /// Gets the layout.
    /// </summary>
    /// <value>The layout.</value>
    public ChoiceIndex Layout
    {
        get { return this._layout; }
        set { this._layout = value; }
    }

    /// <summary>
    /// Gets the limit.
    /// </summary>
    /// <value>The limit.</value>
    public ChoiceIndex Limit
    {
        get { return this._limit; }
        set { this._limit = value; }
    }

    /// <summary>
    /// Gets the order.
    /// </summary>
    /// <value>The order.</value>
    public ChoiceIndex Order
    {
        get { return this._order; }
        set { this._order = value; }
    }

    /// <summary>
    /// Gets the sorting.
    /// </summary>
    /// <value>The sorting.</value>
    public ChoiceIndex Sorting
    {
        get { return this._sorting; }
        set { this._sorting = value; }
    }

    /// <summary>
    /// Gets the density.
    /// </summary>
    /// <value>The density.</value>
    public ChoiceIndex Density
    {
        get { return this._density; }
        set { this._density = value; }
    }

    /// <summary>
    /// Gets the error MSG.
    /// </summary>
    /// <value>The error MSG.</value>
    public string ErrorMessage
    {
        get { return this._errorMessage; }
        private set { this._errorMessage = value; }
    }


    /// <summary>
    /// Loads the settings and lets the user edit them.
    /// </summary>
    /// <returns>True if the edited settings were saved successfuly, false otherwise.</returns>
    public bool EditOptions()
    {
        // The result stays false when loading fails or the dialog is not confirmed with OK, and it
        // is true only when the save after OK succeeds.
        bool result = false;

        if (!this.LoadSettings())
        {
            // When loading fails the ErrorMessage text is shown and the dialog is never opened.
            this.Owner.ShowError(this.ErrorMessage, false);
            return result;
        }

        using (SettingsForm dialog = new SettingsForm())
        {
            dialog.SetOptions(this);

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                result = this.SaveSettings();
            }
        }

        return result;
    }


    #region Settings methods

    /// <summary>
    /// Loads the settings from the data folder.
    /// </summary>
    /// <returns>True if the settings were loaded successfuly, false otherwise.</returns>
    public bool LoadSettings()
    {
        ConfigStore ini = new ConfigStore(this.DataFolder, false);
        // This mapping must match SaveSettings entry for entry, or after a round trip the values
        // land in the wrong properties.
        this.AutoStart = ini.Read(Constants.Group_Options, Constants.Entry_AutoStart, true);
        // Casting an int to an enum accepts any value, including numbers with no named ChoiceIndex
        // member.
        this.Mode      = (ChoiceIndex) ini.Read(Constants.Group_Options, Constants.Entry_Mode, 0);
        this.Priority  = (ChoiceIndex) ini.Read(Constants.Group_Options, Constants.Entry_Priority, 0);
        this.Retention = (ChoiceIndex) ini.Read(Constants.Group_Options, Constants.Entry_Retention, 0);
        this.Format    = (ChoiceIndex) ini.Read(Constants.Group_Options, Constants.Entry_Format, 0);
        this.Layout    = (ChoiceIndex) ini.Read(Constants.Group_Options, Constants.Entry_Layout, 0);
        this.Limit     = (ChoiceIndex) ini.Read(Constants.Group_Options, Constants.Entry_Limit, 0);
        this.Order     = (ChoiceIndex) ini.Read(Constants.Group_Options, Constants.Entry_Order, 0);
        this.Sorting   = (ChoiceIndex) ini.Read(Constants.Group_Options, Constants.Entry_Sorting, 0);
        this.Density   = (ChoiceIndex) ini.Read(Constants.Group_Options, Constants.Entry_Density, 0);
        ini.Clear();
        ini = null;

        // When AutoStart is true, the nine values just read are replaced by the defaults, and
        // AutoStart itself keeps its loaded value.
        if (this.AutoStart)
        {
            this.ResetDefaults();
        }

        return true;
    }

    /// <summary>
    /// Saves the settings.
    /// </summary>
    /// <returns>True if the settings were saved successfuly, false otherwise.</returns>
    public bool SaveSettings()
    {
        // The store is opened with an empty path rather than DataFolder, and DataFolder is set
        // afterwards from the path the store reports.
        ConfigStore ini = new ConfigStore(string.Empty, false);
        ini.Write(Constants.Group_Options, Constants.Entry_AutoStart, this.AutoStart, false);
        // Each enum is stored as its integer, so renumbering ChoiceIndex members changes what
        // files that are already saved load as.
        ini.Write(Constants.Group_Options, Constants.Entry_Mode, (int) this.Mode, false);
        ini.Write(Constants.Group_Options, Constants.Entry_Priority, (int) this.Priority, false);
        ini.Write(Constants.Group_Options, Constants.Entry_Retention, (int) this.Retention, false);
        ini.Write(Constants.Group_Options, Constants.Entry_Format, (int) this.Format, false);
        ini.Write(Constants.Group_Options, Constants.Entry_Layout, (int) this.Layout, false);
        ini.Write(Constants.Group_Options, Constants.Entry_Limit, (int) this.Limit, false);
        ini.Write(Constants.Group_Options, Constants.Entry_Order, (int) this.Order, false);
        ini.Write(Constants.Group_Options, Constants.Entry_Sorting, (int) this.Sorting, false);
        ini.Write(Constants.Group_Options, Constants.Entry_Density, (int) this.Density, false);
        ini.Save();
        // Read before Close, and only after SaveFile has run.
        this.DataFolder = ini.GetSource();
        ini.Clear();
        ini = null;

        return true;
    }


    /// <summary>
    /// Sets all settings to their default values.
    /// </summary>
    public void ResetDefaults()
    {
        // AutoStart is left unchanged, and the order of these assignments has no effect because
        // each sets a separate field.
        this.Mode      = ChoiceIndex.Third;
        this.Limit     = ChoiceIndex.Seventh;
        this.Layout    = ChoiceIndex.Third;
        this.Format    = ChoiceIndex.Second;
        this.Priority  = ChoiceIndex.Ninth;
        this.Retention = ChoiceIndex.Eighth;
        this.Order     = ChoiceIndex.First;
        this.Sorting   = ChoiceIndex.First;
        this.Density   = ChoiceIndex.First;
    }

    #endregion

}
