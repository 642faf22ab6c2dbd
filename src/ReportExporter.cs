/*
 * Loads a user's export options from a per-user settings file, lets the user edit them in a
 * settings dialog, and saves them back. It then builds an XML report from the data store and
 * either leaves it in a folder or mails it. RunExport handles the settings round trip, and
 * ExecuteExport wraps CreateReport in a session Begin and Commit. CreateReport recalculates the
 * period, checks table availability and runs each lookup record through up to three collection
 * stages, each querying header rows and their items. Kept items become rows in a shared report
 * table, which FillLinkedData completes and BuildXmlDocument turns into the saved file. Progress
 * text goes to the host status line and, when a worker is set, to that worker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using System.Globalization;
using System.Xml;
using System.Diagnostics;
using System.IO;

internal sealed class ReportExporter
{   
    #region Private members

    /// <summary>
    /// Set of allowed keys built by BuildKeyFilter; only the keys matter, and every value is 0. It
    /// stays null until BuildKeyFilter runs. IsKeyAllowed reads it only under the same
    /// RunExternalCommand flag that makes CreateReport build it.
    /// </summary>
    private Dictionary<string, int> mKeyFilter;
    private AppHost mHost;
    private bool mManual;
    /// <summary>
    /// Optional; when null, progress goes only to the host status line. Every progress report
    /// passes 0 as the percentage and the text as the user state.
    /// </summary>
    private BackgroundWorker mWorker;
    private bool mRequireAssembly;
    private bool mRequireRegion;
    private bool mRequireDepartment;
    private bool mRequireRoute;
    private bool mRequireDivision;
    private bool mRequireSource;
    private bool mRequireDestination;
    private bool mUseDateRange;
    /// <summary>
    /// Week and Month make CalculatePeriod overwrite the start and end; any other value keeps the
    /// dates loaded from settings.
    /// </summary>
    private ModeKind mPeriod;
    private DateTime mPeriodStart;
    private DateTime mPeriodEnd;
    private bool mIncludeArchived;
    /// <summary>
    /// Text searched by CollectItems, under IncludeArchived, for each item's formatted source
    /// value.
    /// </summary>
    private string mSourceFilter;
    private bool mRunExternalCommand;
    /// <summary>
    /// Holds the semicolon-separated group/code entries that BuildKeyFilter parses; nothing in this
    /// class uses it as a folder path.
    /// </summary>
    private string mOutputFolder;
    private bool mIncludeHeader;
    private bool mInvertFilter;
    private bool mSkipZeroRows;
    private bool mMatchSender;
    private bool mMatchRecipient;
    private bool mMatchOpenStatus;
    private bool mMatchPriority;
    private bool mMatchClosed;
    private bool mMatchSubject;
    private string mSubjectPattern;
    private bool mContainsSubject;
    private bool mExcludeSubject;
    private string mSenderPattern;
    private bool mCaseSensitive;
    private bool mMatchWholeWord;
    private string mBodyPattern;
    private bool mIncludeAttachments;
    private bool mArchiveAfterSend;
    private bool mDeleteAfterSend;
    private string mMailTo;
    private string mMailCc;
    /// <summary>
    /// When DeleteAfterSend is set, CreateReport passes this through WithSeparator and uses it as
    /// the folder for the saved report; DeliverReport never reads it.
    /// </summary>
    private string mMailBcc;
    private string mTemplatePath;
    private bool mShowPreview;
    private bool mUseBodyTemplate;
    /// <summary>
    /// When UseBodyTemplate is set, DeliverReport uses this text as the whole recipient list in
    /// place of the To and Cc values.
    /// </summary>
    private string mBodyTemplate;
    /// <summary>
    /// Lookup records returned by DataAccess.FindLookups; CreateReport runs each one through the
    /// collection stages.
    /// </summary>
    private List<LookupResult> mRecords;
    private bool mHasRecords;
    /// <summary>
    /// Read by RunExport after the settings dialog closes; the options are saved only when it is
    /// true.
    /// </summary>
    private bool mIsCompleted;
    /// <summary>
    /// Created once by InitReportTable in the constructor. CollectItems appends rows,
    /// FillLinkedData completes them and BuildXmlDocument reads them. Nothing in this class clears
    /// the table, so rows from an earlier CreateReport on the same instance remain.
    /// </summary>
    private DataTable mReportTable;
    private string mErrorMessage;

    #endregion

    #region Constructors

    /// <summary>
    /// The constructor's flag is stored as the manual flag, which SaveSettings later reads to
    /// decide on the preview check.
    /// </summary>
    public ReportExporter(AppHost parent, bool manual)
    {
        this.SetHost(parent);
        this.SetManual(manual);

        // The typed columns must exist before any rows are added, because CollectItems and
        // BuildXmlDocument index and cast by these column names and types.
        this.InitReportTable();
    }

    #endregion

    #region Public

    #region Accessors

    /// <summary>
    /// Plain get and set pairs over the private fields, with no checks. LoadSettings fills them,
    /// and RunExport hands this whole instance to the settings dialog.
    /// </summary>
    public AppHost GetHost() { return this.mHost; }
    public void SetHost(AppHost value) { this.mHost = value; }

    public bool GetManual() { return this.mManual; }
    public void SetManual(bool value) { this.mManual = value; }

    public BackgroundWorker GetWorker() { return this.mWorker; }
    public void SetWorker(BackgroundWorker value) { this.mWorker = value; }

    public bool GetRequireAssembly() { return this.mRequireAssembly; }
    public void SetRequireAssembly(bool value) { this.mRequireAssembly = value; }

    public bool GetRequireRegion() { return this.mRequireRegion; }
    public void SetRequireRegion(bool value) { this.mRequireRegion = value; }

    public bool GetRequireDepartment() { return this.mRequireDepartment; }
    public void SetRequireDepartment(bool value) { this.mRequireDepartment = value; }

    public bool GetRequireRoute() { return this.mRequireRoute; }
    public void SetRequireRoute(bool value) { this.mRequireRoute = value; }

    public bool GetRequireDivision() { return this.mRequireDivision; }
    public void SetRequireDivision(bool value) { this.mRequireDivision = value; }

    public bool GetRequireSource() { return this.mRequireSource; }
    public void SetRequireSource(bool value) { this.mRequireSource = value; }

    public bool GetRequireDestination() { return this.mRequireDestination; }
    public void SetRequireDestination(bool value) { this.mRequireDestination = value; }

    public bool GetUseDateRange() { return this.mUseDateRange; }
    public void SetUseDateRange(bool value) { this.mUseDateRange = value; }

    public ModeKind GetPeriod() { return this.mPeriod; }
    public void SetPeriod(ModeKind value) { this.mPeriod = value; }

    public DateTime GetPeriodStart() { return this.mPeriodStart; }
    public void SetPeriodStart(DateTime value) { this.mPeriodStart = value; }

    public DateTime GetPeriodEnd() { return this.mPeriodEnd; }
    public void SetPeriodEnd(DateTime value) { this.mPeriodEnd = value; }

    public bool GetIncludeArchived() { return this.mIncludeArchived; }
    public void SetIncludeArchived(bool value) { this.mIncludeArchived = value; }

    public string GetSourceFilter() { return this.mSourceFilter; }
    public void SetSourceFilter(string value) { this.mSourceFilter = value; }

    public bool GetRunExternalCommand() { return this.mRunExternalCommand; }
    public void SetRunExternalCommand(bool value) { this.mRunExternalCommand = value; }

    public string GetOutputFolder() { return this.mOutputFolder; }
    public void SetOutputFolder(string value) { this.mOutputFolder = value; }

    public bool GetIncludeHeader() { return this.mIncludeHeader; }
    public void SetIncludeHeader(bool value) { this.mIncludeHeader = value; }

    public bool GetInvertFilter() { return this.mInvertFilter; }
    public void SetInvertFilter(bool value) { this.mInvertFilter = value; }

    public bool GetSkipZeroRows() { return this.mSkipZeroRows; }
    public void SetSkipZeroRows(bool value) { this.mSkipZeroRows = value; }

    public bool GetMatchSender() { return this.mMatchSender; }
    public void SetMatchSender(bool value) { this.mMatchSender = value; }

    public bool GetMatchRecipient() { return this.mMatchRecipient; }
    public void SetMatchRecipient(bool value) { this.mMatchRecipient = value; }

    public bool GetMatchOpenStatus() { return this.mMatchOpenStatus; }
    public void SetMatchOpenStatus(bool value) { this.mMatchOpenStatus = value; }

    public bool GetMatchPriority() { return this.mMatchPriority; }
    public void SetMatchPriority(bool value) { this.mMatchPriority = value; }

    public bool GetMatchClosed() { return this.mMatchClosed; }
    public void SetMatchClosed(bool value) { this.mMatchClosed = value; }

    public bool GetMatchSubject() { return this.mMatchSubject; }
    public void SetMatchSubject(bool value) { this.mMatchSubject = value; }

    public string GetSubjectPattern() { return this.mSubjectPattern; }
    public void SetSubjectPattern(string value) { this.mSubjectPattern = value; }

    public bool GetContainsSubject() { return this.mContainsSubject; }
    public void SetContainsSubject(bool value) { this.mContainsSubject = value; }

    public bool GetExcludeSubject() { return this.mExcludeSubject; }
    public void SetExcludeSubject(bool value) { this.mExcludeSubject = value; }

    public string GetSenderPattern() { return this.mSenderPattern; }
    public void SetSenderPattern(string value) { this.mSenderPattern = value; }

    public bool GetCaseSensitive() { return this.mCaseSensitive; }
    public void SetCaseSensitive(bool value) { this.mCaseSensitive = value; }

    public bool GetMatchWholeWord() { return this.mMatchWholeWord; }
    public void SetMatchWholeWord(bool value) { this.mMatchWholeWord = value; }

    public string GetBodyPattern() { return this.mBodyPattern; }
    public void SetBodyPattern(string value) { this.mBodyPattern = value; }

    public bool GetIncludeAttachments() { return this.mIncludeAttachments; }
    public void SetIncludeAttachments(bool value) { this.mIncludeAttachments = value; }

    public bool GetArchiveAfterSend() { return this.mArchiveAfterSend; }
    public void SetArchiveAfterSend(bool value) { this.mArchiveAfterSend = value; }

    public bool GetDeleteAfterSend() { return this.mDeleteAfterSend; }
    public void SetDeleteAfterSend(bool value) { this.mDeleteAfterSend = value; }

    public string GetMailTo() { return this.mMailTo; }
    public void SetMailTo(string value) { this.mMailTo = value; }

    public string GetMailCc() { return this.mMailCc; }
    public void SetMailCc(string value) { this.mMailCc = value; }

    public string GetMailBcc() { return this.mMailBcc; }
    public void SetMailBcc(string value) { this.mMailBcc = value; }

    public string GetTemplatePath() { return this.mTemplatePath; }
    public void SetTemplatePath(string value) { this.mTemplatePath = value; }

    public bool GetShowPreview() { return this.mShowPreview; }
    public void SetShowPreview(bool value) { this.mShowPreview = value; }

    public bool GetUseBodyTemplate() { return this.mUseBodyTemplate; }
    public void SetUseBodyTemplate(bool value) { this.mUseBodyTemplate = value; }

    public string GetBodyTemplate() { return this.mBodyTemplate; }
    public void SetBodyTemplate(string value) { this.mBodyTemplate = value; }

    public List<LookupResult> GetRecords() { return this.mRecords; }
    public void SetRecords(List<LookupResult> value) { this.mRecords = value; }

    public bool GetHasRecords() { return this.mHasRecords; }
    public void SetHasRecords(bool value) { this.mHasRecords = value; }

    public bool GetIsCompleted() { return this.mIsCompleted; }
    public void SetIsCompleted(bool value) { this.mIsCompleted = value; }

    public DataTable GetReportTable() { return this.mReportTable; }
    public void SetReportTable(DataTable value) { this.mReportTable = value; }

    public string GetErrorMessage() { return this.mErrorMessage; }
    /// <summary>
    /// Only this class can set the message; callers read it through GetErrorMessage after a method
    /// returns false.
    /// </summary>
    private void SetErrorMessage(string value) { this.mErrorMessage = value; }

    #endregion

    #endregion

    #region Public_functions

    /// <summary>
    /// Formats the settings file path from a format string and the session user name, so each user
    /// gets a separate file. LoadSettings and SaveSettings both call it, for reading and for
    /// writing.
    /// </summary>
    public string ComposeFilePath()
    {
        return string.Format(StringTable.wd(1285521196), this.GetHost().GetSession().GetUserName());
    }

    /// <summary>
    /// Loads the settings, shows them in the settings dialog and saves them when the dialog ends
    /// with OK and the completed flag is set. It returns false after showing the message if loading
    /// fails, for any dialog result other than OK, or when saving fails. OK without the completed
    /// flag returns true with nothing saved.
    /// </summary>
    public bool RunExport()
    {
        bool go = false;

        this.SetHasRecords(false);

        if (!this.LoadSettings())
        {
            this.GetHost().ShowError(this.GetErrorMessage(), false);
            return go;
        }

        // The using block disposes the dialog on every path out of it.
        using (SettingsForm3 sc = new SettingsForm3())
        {
            sc.SetSettings(this);
            if (sc.ShowDialog() == DialogResult.OK)
            {
                // The completed flag is read after the dialog has closed, so whatever state it
                // holds at that point decides whether the options are written.
                if (this.GetIsCompleted())
                    go = this.SaveSettings();
                else
                    go = true;
            }
        }

        return go;
    }

    /// <summary>
    /// Begin() and Commit() bracket report creation. The result chooses between the success and
    /// failure text, shown on the host and sent to the worker when there is one.
    /// </summary>
    public bool ExecuteExport()
    {
        bool go = false;

        this.GetHost().GetSession().Begin();

        go = this.CreateReport();

        // Commit follows CreateReport whatever its result; this method has no other path for a
        // failed report.
        this.GetHost().GetSession().Commit();

        string progress = (go) ? StringTable.wd(1285521260) : StringTable.wd(1285521241);
        this.GetHost().GetStatusLine().SetText(progress);
        if (this.GetWorker() != null)
            this.GetWorker().ReportProgress(0, progress);

        return go;
    }

    /// <summary>
    /// Reads every option from the per-user file into the fields. It returns false only when the
    /// file exists but TryRead fails; a file that does not exist is not an error. The key strings
    /// must match those in SaveSettings one for one, because SaveSettings rewrites the whole file
    /// from the fields.
    /// </summary>
    public bool LoadSettings()
    {
        bool go = false;
        string file_text = string.Empty;

        // When no saved file exists, file_name stays empty and the store is built from it. Each
        // setting then takes the default passed to Read.
        if (File.Exists(this.ComposeFilePath()))
        {
            // An existing but unreadable file is reported with its path. No setting is assigned in
            // that case, so the fields keep their previous values.
            if (!ConfigFile.TryRead(this.ComposeFilePath(), out file_text))
            {
                this.SetErrorMessage(string.Format(StringTable.wd(1285521343), this.ComposeFilePath()));
                return go;
            }
        }

        // All options live in one section, the same one SaveSettings writes.
        string section = StringTable.wd(1285514949);
        // Each Read below passes a default of the field's own type, and the value that comes back
        // is handed straight to the matching setter.
        ConfigStore settings = new ConfigStore(file_text, false);
        // The seven table requirements and the date-range flag default to true, so a run with no
        // settings file requires every table.
        this.SetRequireAssembly(settings.Read(section, StringTable.wd(1285521386), true));
        this.SetRequireRegion(settings.Read(section, StringTable.wd(1285520896), true));
        this.SetRequireDepartment(settings.Read(section, StringTable.wd(1285520933), true));
        this.SetRequireRoute(settings.Read(section, StringTable.wd(1285520980), true));
        this.SetRequireDivision(settings.Read(section, StringTable.wd(1285520962), true));
        this.SetRequireSource(settings.Read(section, StringTable.wd(1285521018), true));
        this.SetRequireDestination(settings.Read(section, StringTable.wd(1285521041), true));
        this.SetUseDateRange(settings.Read(section, StringTable.wd(1285521039), true));

        // The period is stored as its integer value. Default 0 and any other stored integer are
        // cast to ModeKind with no range check.
        this.SetPeriod((ModeKind)settings.Read(section, StringTable.wd(1285521063), 0));
        // Dates round-trip as invariant-culture text, so the file parses the same under any user
        // culture. The default is today's date at midnight. Stored text that is not a valid date
        // makes Convert.ToDateTime throw, and this method does not catch it.
        this.SetPeriodStart(Convert.ToDateTime(settings.Read(section, StringTable.wd(1285521116), Convert.ToString(DateTime.Now.Date, CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture));
        this.SetPeriodEnd(Convert.ToDateTime(settings.Read(section, StringTable.wd(1285521141), Convert.ToString(DateTime.Now.Date, CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture));
        this.SetIncludeArchived(settings.Read(section, StringTable.wd(1285521134), false));

        this.SetSourceFilter(settings.Read(section, StringTable.wd(1285517598), string.Empty));
        this.SetRunExternalCommand(settings.Read(section, StringTable.wd(1285517582), false));
        this.SetOutputFolder(settings.Read(section, StringTable.wd(1285517605), string.Empty));
        this.SetIncludeHeader(settings.Read(section, StringTable.wd(1285517660), false));
        this.SetInvertFilter(settings.Read(section, StringTable.wd(1285517689), false));
        this.SetSkipZeroRows(settings.Read(section, StringTable.wd(1285517725), false));
        this.SetMatchSender(settings.Read(section, StringTable.wd(1285517706), false));
        this.SetMatchRecipient(settings.Read(section, StringTable.wd(1285517740), false));
        this.SetMatchOpenStatus(settings.Read(section, StringTable.wd(1285517767), false));
        this.SetMatchPriority(settings.Read(section, StringTable.wd(1285517812), false));
        this.SetMatchClosed(settings.Read(section, StringTable.wd(1285517806), false));

        this.SetMatchSubject(settings.Read(section, StringTable.wd(1285517336), false));
        this.SetSubjectPattern(settings.Read(section, StringTable.wd(1285517362), string.Empty));
        this.SetContainsSubject(settings.Read(section, StringTable.wd(1285517359), false));
        this.SetExcludeSubject(settings.Read(section, StringTable.wd(1285517382), false));
        this.SetSenderPattern(settings.Read(section, StringTable.wd(1285517438), string.Empty));
        this.SetCaseSensitive(settings.Read(section, StringTable.wd(1285517417), false));
        this.SetMatchWholeWord(settings.Read(section, StringTable.wd(1285517454), false));
        this.SetBodyPattern(settings.Read(section, StringTable.wd(1285517478), string.Empty));
        this.SetIncludeAttachments(settings.Read(section, StringTable.wd(1285517521), false));

        // ArchiveAfterSend defaults to true, so on a run with no settings file CreateReport goes
        // on to DeliverReport.
        this.SetArchiveAfterSend(settings.Read(section, StringTable.wd(1285517558), true));
        this.SetDeleteAfterSend(settings.Read(section, StringTable.wd(1285517539), false));
        this.SetMailTo(settings.Read(section, StringTable.wd(1285518109), string.Empty));
        this.SetMailCc(settings.Read(section, StringTable.wd(1285518088), string.Empty));
        this.SetMailBcc(settings.Read(section, StringTable.wd(1285518114), string.Empty));
        this.SetTemplatePath(settings.Read(section, StringTable.wd(1285518175), string.Empty));
        this.SetShowPreview(settings.Read(section, StringTable.wd(1285518153), false));
        this.SetUseBodyTemplate(settings.Read(section, StringTable.wd(1285518183), false));
        this.SetBodyTemplate(settings.Read(section, StringTable.wd(1285518185), string.Empty));

        go = true;
        return go;
    }

    /// <summary>
    /// Writes every field into a fresh store, so any key not written here is dropped from the file.
    /// It returns false if the file cannot be written. For a manual run with preview on, it also
    /// returns false when the mail settings fail validation. Validation still runs after a failed
    /// write but cannot turn that failure into true.
    /// </summary>
    public bool SaveSettings()
    {
        bool go = false;

        string section = StringTable.wd(1285514949);
        // Built from empty text rather than the current file, so the written file holds exactly
        // the keys below.
        ConfigStore settings = new ConfigStore(string.Empty, false);
        settings.Write(section, StringTable.wd(1285521386), this.GetRequireAssembly(), false);
        settings.Write(section, StringTable.wd(1285520896), this.GetRequireRegion(), false);
        settings.Write(section, StringTable.wd(1285520933), this.GetRequireDepartment(), false);
        settings.Write(section, StringTable.wd(1285520980), this.GetRequireRoute(), false);
        settings.Write(section, StringTable.wd(1285520962), this.GetRequireDivision(), false);
        settings.Write(section, StringTable.wd(1285521018), this.GetRequireSource(), false);
        settings.Write(section, StringTable.wd(1285521041), this.GetRequireDestination(), false);
        settings.Write(section, StringTable.wd(1285521039), this.GetUseDateRange(), false);

        settings.Write(section, StringTable.wd(1285521063), (int)this.GetPeriod(), false);
        // Invariant culture matches the parse in LoadSettings; text in a culture-specific format
        // could fail to parse back.
        settings.Write(section, StringTable.wd(1285521116), Convert.ToString(this.GetPeriodStart(), CultureInfo.InvariantCulture), false);
        settings.Write(section, StringTable.wd(1285521141), Convert.ToString(this.GetPeriodEnd(), CultureInfo.InvariantCulture), false);
        settings.Write(section, StringTable.wd(1285521134), this.GetIncludeArchived(), false);

        settings.Write(section, StringTable.wd(1285517598), this.GetSourceFilter(), false);
        settings.Write(section, StringTable.wd(1285517582), this.GetRunExternalCommand(), false);
        settings.Write(section, StringTable.wd(1285517605), this.GetOutputFolder(), false);
        settings.Write(section, StringTable.wd(1285517660), this.GetIncludeHeader(), false);
        settings.Write(section, StringTable.wd(1285517689), this.GetInvertFilter(), false);
        settings.Write(section, StringTable.wd(1285517725), this.GetSkipZeroRows(), false);
        settings.Write(section, StringTable.wd(1285517706), this.GetMatchSender(), false);
        settings.Write(section, StringTable.wd(1285517740), this.GetMatchRecipient(), false);
        settings.Write(section, StringTable.wd(1285517767), this.GetMatchOpenStatus(), false);
        settings.Write(section, StringTable.wd(1285517812), this.GetMatchPriority(), false);
        settings.Write(section, StringTable.wd(1285517806), this.GetMatchClosed(), false);

        settings.Write(section, StringTable.wd(1285517336), this.GetMatchSubject(), false);
        settings.Write(section, StringTable.wd(1285517362), this.GetSubjectPattern(), false);
        settings.Write(section, StringTable.wd(1285517359), this.GetContainsSubject(), false);
        settings.Write(section, StringTable.wd(1285517382), this.GetExcludeSubject(), false);
        settings.Write(section, StringTable.wd(1285517438), this.GetSenderPattern(), false);
        settings.Write(section, StringTable.wd(1285517417), this.GetCaseSensitive(), false);
        settings.Write(section, StringTable.wd(1285517454), this.GetMatchWholeWord(), false);
        settings.Write(section, StringTable.wd(1285517478), this.GetBodyPattern(), false);
        settings.Write(section, StringTable.wd(1285517521), this.GetIncludeAttachments(), false);

        settings.Write(section, StringTable.wd(1285517558), this.GetArchiveAfterSend(), false);
        settings.Write(section, StringTable.wd(1285517539), this.GetDeleteAfterSend(), false);
        settings.Write(section, StringTable.wd(1285518109), this.GetMailTo(), false);
        settings.Write(section, StringTable.wd(1285518088), this.GetMailCc(), false);
        settings.Write(section, StringTable.wd(1285518114), this.GetMailBcc(), false);
        settings.Write(section, StringTable.wd(1285518175), this.GetTemplatePath(), false);
        settings.Write(section, StringTable.wd(1285518153), this.GetShowPreview(), false);
        settings.Write(section, StringTable.wd(1285518183), this.GetUseBodyTemplate(), false);
        settings.Write(section, StringTable.wd(1285518185), this.GetBodyTemplate(), false);

        // Save is called before GetSource, and the text from GetSource is what TryWrite puts in
        // the file.
        settings.Save();
        if (!ConfigFile.TryWrite(this.ComposeFilePath(), settings.GetSource()))
            this.SetErrorMessage(string.Format(StringTable.wd(1285518233), this.ComposeFilePath()));
        else
            go = true;

        // Clear runs after both a successful and a failed write.
        settings.Clear();

        // Only a manual run with preview on checks the mail settings. The from address is copied
        // from the session before Validate runs.
        if (this.GetManual())
        {
            if (this.GetShowPreview())
            {
                this.GetHost().GetMailSettings().SetFromAddress(this.GetHost().GetSession().GetSenderAddress());
                if (!this.GetHost().GetMailSettings().Validate())
                {
                    this.SetErrorMessage(this.GetHost().GetMailSettings().GetError());
                    // A validation failure returns false even when the file was written, and the
                    // error text comes from the mail settings.
                    go = false;
                    return go;
                }
            }
        }

        return go;
    }

    /// <summary>
    /// Turns the report table into an XML document: a declaration, one root, an optional period
    /// element, then one item element for each row not marked deleted. Nine of each item's children
    /// take their column from template preferences through GetColumnName, and five read fixed
    /// columns. If the preferences fail to load, the error is shown and the document is returned
    /// with only the declaration and an empty root, which CreateReport still saves.
    /// </summary>
    public XmlDocument BuildXmlDocument()
    {
        string progress = StringTable.wd(1285489105);
        this.GetHost().GetStatusLine().SetText(progress);
        if (this.GetWorker() != null)
            this.GetWorker().ReportProgress(0, progress);

        XmlDocument document = new XmlDocument();
        XmlNode declaration = document.CreateXmlDeclaration(StringTable.wd(1285488666), StringTable.wd(1285488640), null);
        document.AppendChild(declaration);
        XmlNode root = document.CreateElement(StringTable.wd(1285488701));
        document.AppendChild(root);

        // The preferences are loaded from the template path chosen in the settings.
        PreferenceSet preferences = new PreferenceSet(this.GetHost(), this.GetTemplatePath());
        if (!preferences.LoadSettings())
        {
            this.GetHost().ShowError(preferences.ErrorMessage, true);
            return document;
        }

        // Each preference maps to a report column name. An unmapped choice gives an empty name,
        // and the matching element is then written empty instead of reading the row.
        string mode_column = this.GetColumnName(preferences.Mode);
        string priority_column = this.GetColumnName(preferences.Priority);
        string retention_column = this.GetColumnName(preferences.Retention);
        string layout_column = this.GetColumnName(preferences.Layout);
        string format_column = this.GetColumnName(preferences.Format);
        string limit_column = this.GetColumnName(preferences.Limit);
        string order_column = this.GetColumnName(preferences.Order);
        string sorting_column = this.GetColumnName(preferences.Sorting);
        string density_column = this.GetColumnName(preferences.Density);

        XmlNode node;
        // Week writes GetWeekNumber of the period start, and Month writes its month number, 1 to
        // 12. Any other period adds no element.
        switch (this.GetPeriod())
        {
            case ModeKind.Week:
                node = document.CreateElement(StringTable.wd(1285488674));
                node.InnerText = XmlConvert.ToString(this.GetWeekNumber(this.GetPeriodStart()));
                root.AppendChild(node);
                break;
            case ModeKind.Month:
                node = document.CreateElement(StringTable.wd(1285488730));
                node.InnerText = XmlConvert.ToString(this.GetPeriodStart().Month);
                root.AppendChild(node);
                break;
            default:
                break;
        }

        foreach (DataRow row in this.GetReportTable().Rows)
        {
            // A deleted row's current values cannot be read, so such rows are skipped.
            if (row.RowState == DataRowState.Deleted)
                continue;

            string mode_value = mode_column == string.Empty ? string.Empty : row[mode_column].ToString();
            string priority_value = priority_column == string.Empty ? string.Empty : row[priority_column].ToString();
            string retention_value = retention_column == string.Empty ? string.Empty : row[retention_column].ToString();
            string layout_value = layout_column == string.Empty ? string.Empty : row[layout_column].ToString();
            string format_value = format_column == string.Empty ? string.Empty : row[format_column].ToString();
            string limit_value = limit_column == string.Empty ? string.Empty : row[limit_column].ToString();
            string order_value = order_column == string.Empty ? string.Empty : row[order_column].ToString();
            string sorting_value = sorting_column == string.Empty ? string.Empty : row[sorting_column].ToString();
            string density_value = density_column == string.Empty ? string.Empty : row[density_column].ToString();

            // Each row becomes one item with fourteen children in a fixed order. The five fixed
            // columns must exist in the table, while the preference-driven values may be empty.
            XmlNode item = document.CreateElement(StringTable.wd(1285488754));
            root.AppendChild(item);

            node = document.CreateElement(StringTable.wd(1285488742));
            node.InnerText = mode_value;
            item.AppendChild(node);

            node = document.CreateElement(StringTable.wd(1285488748));
            node.InnerText = priority_value;
            item.AppendChild(node);

            node = document.CreateElement(StringTable.wd(1285488785));
            node.InnerText = retention_value;
            item.AppendChild(node);

            node = document.CreateElement(StringTable.wd(1285488771));
            node.InnerText = layout_value;
            item.AppendChild(node);

            node = document.CreateElement(StringTable.wd(1285488823));
            node.InnerText = format_value;
            item.AppendChild(node);

            node = document.CreateElement(StringTable.wd(1285488827));
            node.InnerText = row[StringTable.wd(1285491819)].ToString();
            item.AppendChild(node);

            node = document.CreateElement(StringTable.wd(1285488812));
            // The direct casts rely on InitReportTable typing this column and the one written two
            // elements later as decimal, and the date column as DateTime. Changing a column type
            // would make these unboxing casts throw.
            node.InnerText = XmlConvert.ToString((decimal)row[StringTable.wd(1285491841)]);
            item.AppendChild(node);

            node = document.CreateElement(StringTable.wd(1285488861));
            node.InnerText = row[StringTable.wd(1285491873)].ToString();
            item.AppendChild(node);

            node = document.CreateElement(StringTable.wd(1285488846));
            node.InnerText = limit_value;
            item.AppendChild(node);

            node = document.CreateElement(StringTable.wd(1285488884));
            node.InnerText = XmlConvert.ToString((decimal)row[StringTable.wd(1285492529)]);
            item.AppendChild(node);

            node = document.CreateElement(StringTable.wd(1285488871));
            // Local mode writes the time together with the local UTC offset.
            node.InnerText = XmlConvert.ToString((DateTime)row[StringTable.wd(1285492522)], XmlDateTimeSerializationMode.Local);
            item.AppendChild(node);

            node = document.CreateElement(StringTable.wd(1285488872));
            node.InnerText = order_value;
            item.AppendChild(node);

            node = document.CreateElement(StringTable.wd(1285489432));
            node.InnerText = sorting_value;
            item.AppendChild(node);

            node = document.CreateElement(StringTable.wd(1285489416));
            node.InnerText = density_value;
            item.AppendChild(node);
        }

        return document;
    }

    #endregion

    #region Private_functions

    /// <summary>
    /// Runs the whole report: period recalculation, record lookup, availability checks, collection
    /// for each record, linked data, XML build, file save and delivery. A failing step shows or
    /// records its error and returns false at once, so later steps never run without their
    /// prerequisites. The method returns true only after the file is saved and, when required,
    /// delivered.
    /// </summary>
    private bool CreateReport()
    {
        bool go = false;

        string progress = string.Format(StringTable.wd(1285518324), this.GetHost().GetSession().GetName(), this.GetHost().GetSession().GetYear());
        this.GetHost().GetStatusLine().SetText(progress);
        if (this.GetWorker() != null)
            this.GetWorker().ReportProgress(0, progress);

        // CalculatePeriod runs first, so FindLookups and every later date filter use the
        // recalculated start and end for Week and Month.
        this.CalculatePeriod();
        // With a date range, lookups are found for the period start; without one, for the current
        // time.
        if (this.GetUseDateRange())
            this.SetRecords(DataAccess.FindLookups(this.GetHost().GetSession().GetStore(), true, this.GetPeriodStart()));
        else
            this.SetRecords(DataAccess.FindLookups(this.GetHost().GetSession().GetStore(), false, DateTime.Now));

        string missing_format = StringTable.wd(1285517867);
        // The session year must have a lookup available. This check comes after FindLookups has
        // already run.
        if (!this.GetHost().GetAvailability().HasLookup(this.GetHost().GetSession().GetYear()))
        {
            this.GetHost().ShowError(string.Format(StringTable.wd(1285518703), this.GetHost().GetSession().GetName()), true);
            return go;
        }

        // The key filter is built only here and only under this flag. CollectItems calls
        // IsKeyAllowed under the same flag, so in this class's flow the dictionary is never read
        // while null.
        if (this.GetRunExternalCommand())
            this.BuildKeyFilter();

        // Each required kind needs its table to be available on the host before any data is read.
        // The first missing one is reported and the report stops.
        if (this.GetRequireAssembly() && this.GetHost().GetAvailability().HasPrimaryTable() == CheckResult.NotAvailable)
        {
            this.GetHost().ShowError(string.Format(missing_format, StringTable.wd(1285518500)), true);
            return go;
        }

        if (this.GetRequireDivision() && this.GetHost().GetAvailability().HasSecondaryTable() == CheckResult.NotAvailable)
        {
            this.GetHost().ShowError(string.Format(missing_format, StringTable.wd(1285518556)), true);
            return go;
        }

        // The combined stage needs HasCombinedTable() to be Available whenever any of its five
        // flags is set.
        if (this.GetRequireRegion() || this.GetRequireSource() || this.GetRequireDepartment() || this.GetRequireDestination() || this.GetRequireRoute())
        {
            if (this.GetHost().GetAvailability().HasCombinedTable() == CheckResult.NotAvailable)
            {
                this.GetHost().ShowError(string.Format(missing_format, StringTable.wd(1285518567)), true);
                return go;
            }
        }

        // HasLinkTable() must succeed for division, source, department or destination. It is not
        // checked for assembly, region or route alone.
        if (this.GetRequireDivision() || this.GetRequireSource() || this.GetRequireDepartment() || this.GetRequireDestination())
        {
            if (!this.GetHost().GetAvailability().HasLinkTable())
            {
                this.GetHost().ShowError(StringTable.wd(1285519120), true);
                return go;
            }
        }

        // Each record runs through the stages in a fixed order: primary, secondary, then combined,
        // each only when its flags are set. The first stage that returns false ends the whole
        // report, and rows already added stay in the table.
        foreach (LookupResult record in this.GetRecords())
        {
            if (this.GetRequireAssembly() && !this.CollectStage(ReportStage.Primary, record))
                return go;

            if (this.GetRequireDivision() && !this.CollectStage(ReportStage.Secondary, record))
                return go;

            if (this.GetRequireRegion() || this.GetRequireSource() || this.GetRequireDepartment() || this.GetRequireDestination() || this.GetRequireRoute())
            {
                if (!this.CollectStage(ReportStage.Combined, record))
                    return go;
            }
        }

        // Linked columns are filled once every record has been collected, in a single pass over
        // the table.
        if (!this.FillLinkedData())
            return go;

        XmlDocument document = this.BuildXmlDocument();

        // Without a date range the period text is a fixed string. With one, it carries the month,
        // the week number, or a start-and-end pair for other period kinds.
        string period_text = StringTable.wd(1285519029);
        if (this.GetUseDateRange())
        {
            switch (this.GetPeriod())
            {
                case ModeKind.Month:
                    period_text = string.Format(StringTable.wd(1285519009), this.GetPeriodStart().ToString(StringTable.wd(1285519056)), this.GetPeriodStart().ToString(StringTable.wd(1285519047)));
                    break;
                case ModeKind.Week:
                    period_text = string.Format(StringTable.wd(1285519054), this.GetPeriodStart().ToString(StringTable.wd(1285519056)), this.GetWeekNumber(this.GetPeriodStart()));
                    break;
                default:
                    period_text = string.Format(StringTable.wd(1285519098), this.GetPeriodStart().ToString(StringTable.wd(1285519080)), this.GetPeriodEnd().ToString(StringTable.wd(1285519080)));
                    break;
            }
        }

        // The file path combines a folder and the period text. The folder is the Bcc value passed
        // through WithSeparator when DeleteAfterSend is set, and the host work folder otherwise.
        string file_path = string.Format(StringTable.wd(1285490971), this.GetDeleteAfterSend() ? AppServices.Helpers.WithSeparator(this.GetMailBcc()) : this.GetHost().GetWorkFolder(), period_text);
        // Any existing file at the path is removed before saving. If the delete fails, the path
        // and exception text are shown and the report ends.
        if (File.Exists(file_path))
        {
            try
            {
                File.Delete(file_path);
            }
            catch (Exception ex)
            {
                this.GetHost().ShowError(string.Format(StringTable.wd(1285490958), file_path, ex.Message), true);
                return go;
            }
        }

        try
        {
            document.Save(file_path);
        }
        catch (Exception ex)
        {
            this.GetHost().ShowError(string.Format(StringTable.wd(1285491045), file_path, ex.Message), true);
            return go;
        }

        // With ArchiveAfterSend the saved file goes to DeliverReport; otherwise the user is only
        // told where it was saved.
        if (this.GetArchiveAfterSend())
        {
            if (!this.DeliverReport(file_path))
                return go;
        }
        else
        {
            this.GetHost().ShowInformation(string.Format(StringTable.wd(1285491160), file_path), true);
        }

        go = true;
        return go;
    }

    /// <summary>
    /// Sends the saved file as an attachment, either straight over SMTP or by writing an entry file
    /// and running an external program on it. Recipients are the body template text when
    /// UseBodyTemplate is set; otherwise they are the To value with the Cc value appended through a
    /// format string. The method returns false only when the SMTP send fails; the external-program
    /// path returns true once the program has exited.
    /// </summary>
    private bool DeliverReport(string file_path)
    {
        bool go = false;

        string progress = StringTable.wd(1285490723);
        this.GetHost().GetStatusLine().SetText(progress);
        if (this.GetWorker() != null)
            this.GetWorker().ReportProgress(0, progress);

        // SMTP is used when the connection kind is Smtp or when HasNoMailProgram() returns true. Any
        // other configuration goes through an entry file and an external program.
        if (this.GetHost().GetMailSettings().GetConnectionKind() == ConnectionKind.Smtp || this.GetHost().HasNoMailProgram())
        {
            // Every connection value, credentials and certificate checking included, is copied
            // from the host mail settings; this method keeps no mail configuration of its own.
            SmtpMailSender sender = new SmtpMailSender();
            sender.Host = this.GetHost().GetMailSettings().GetHost();
            sender.Port = this.GetHost().GetMailSettings().GetPort();
            sender.FromAddress = this.GetHost().GetMailSettings().GetFromAddress();
            sender.FromName = this.GetHost().GetMailSettings().GetFromName();
            sender.UseAuthentication = this.GetHost().GetMailSettings().UsesAuthentication();
            sender.UserName = this.GetHost().GetMailSettings().GetUserName();
            sender.Password = this.GetHost().GetMailSettings().GetPassword();
            sender.EnableSsl = this.GetHost().GetMailSettings().UsesSsl();
            sender.ValidateCertificates = this.GetHost().GetMailSettings().ValidatesCertificates();

            if (this.GetUseBodyTemplate())
            {
                sender.Recipients = this.GetBodyTemplate();
            }
            else
            {
                sender.Recipients = this.GetMailTo();
                // Cc is appended only when it is non-empty, so an empty Cc leaves the To text as
                // it is. The external path below follows the same rule.
                if (!string.IsNullOrEmpty(this.GetMailCc()))
                    sender.Recipients = sender.Recipients + string.Format(StringTable.wd(1285490760), this.GetMailCc());
            }

            sender.Subject = StringTable.wd(1285490813);
            sender.Body = string.Format(StringTable.wd(1285490796), this.GetHost().GetSession().GetName());
            sender.Attachments = file_path;

            // On success the message shows the final recipient text. On failure the sender's
            // status message is shown and false is returned.
            if (sender.SendMessage())
            {
                this.GetHost().ShowInformation(string.Format(StringTable.wd(1285490885), sender.Recipients), true);
            }
            else
            {
                this.GetHost().ShowError(string.Format(StringTable.wd(1285491490), sender.StatusMessage), true);
                return go;
            }
        }
        else
        {
            IniEntry entry = new IniEntry();
            if (this.GetUseBodyTemplate())
            {
                entry.To = this.GetBodyTemplate();
            }
            else
            {
                entry.To = this.GetMailTo();
                if (!string.IsNullOrEmpty(this.GetMailCc()))
                    entry.To = entry.To + string.Format(StringTable.wd(1285490760), this.GetMailCc());
            }

            entry.Subject = StringTable.wd(1285490813);
            entry.Body = string.Format(StringTable.wd(1285490796), this.GetHost().GetSession().GetName());
            entry.Attachment = file_path;

            // The program is one of two fixed names, chosen by the mail settings, and runs from
            // the host program folder.
            string program = this.GetHost().GetMailSettings().UsesFirstProgram() ? StringTable.wd(1285491592) : StringTable.wd(1285491611);
            // The entry file name is a new GUID appended directly to the work folder path, so that
            // path must already end with a separator for the file to land inside the folder.
            string entry_file = this.GetHost().GetWorkFolder() + Guid.NewGuid().ToString();
            entry.SaveToFile(entry_file);

            Process process = new Process();
            // The same string is placed both before and after the entry file path to form the
            // argument.
            process.StartInfo.Arguments = StringTable.wd(1285515561) + entry_file + StringTable.wd(1285515561);
            process.StartInfo.FileName = this.GetHost().GetProgramFolder() + program;
            process.Start();
            // WaitForExit blocks the calling thread until the program ends, and the process object
            // is disposed after that.
            process.WaitForExit();
            process.Dispose();

            // The entry file is not deleted here. Its path is handed to the host's GetTempFiles()
            // list.
            this.GetHost().GetTempFiles().Add(entry_file);
        }

        go = true;
        return go;
    }

    /// <summary>
    /// Queries the header table for one stage and one record within the period, then hands every
    /// header row to CollectItems. Primary and Secondary use the same type, date field and four
    /// filters and differ only in table and caption. Combined sets none of the four filters and
    /// adds a parenthesised group of conditions built from five flags instead. The method returns
    /// false on cancellation or as soon as any header's items fail.
    /// </summary>
    private bool CollectStage(ReportStage stage, LookupResult record)
    {
        bool go = false;

        string table_name = string.Empty;
        string caption = string.Empty;
        string type_value = string.Empty;
        string date_field = string.Empty;
        string filter1 = string.Empty;
        string filter2 = string.Empty;
        string filter3 = string.Empty;
        string filter4 = string.Empty;

        switch (stage)
        {
            case ReportStage.Primary:
                table_name = StringTable.wd(1285491621);
                caption = StringTable.wd(1285518500);
                type_value = StringTable.wd(1285491670);
                date_field = StringTable.wd(1285491673);
                filter1 = StringTable.wd(1285491657);
                filter2 = StringTable.wd(1285513486);
                filter3 = StringTable.wd(1285491707);
                filter4 = StringTable.wd(1285491680);
                break;
            case ReportStage.Secondary:
                table_name = StringTable.wd(1285491217);
                caption = StringTable.wd(1285518556);
                type_value = StringTable.wd(1285491670);
                date_field = StringTable.wd(1285491673);
                filter1 = StringTable.wd(1285491657);
                filter2 = StringTable.wd(1285513486);
                filter3 = StringTable.wd(1285491707);
                filter4 = StringTable.wd(1285491680);
                break;
            case ReportStage.Combined:
                table_name = StringTable.wd(1285491202);
                caption = StringTable.wd(1285518567);
                type_value = StringTable.wd(1285491251);
                date_field = StringTable.wd(1285491234);
                break;
            default:
                break;
        }

        string progress = string.Format(StringTable.wd(1285491286), caption, record.Id);
        this.GetHost().GetStatusLine().SetText(progress);
        if (this.GetWorker() != null)
            this.GetWorker().ReportProgress(0, progress);

        // The base filter matches the record id and the stage type value, plus two conditions on
        // the date field against the period start and end, turned into literals by DateLiteral.
        ArgumentList arguments = DataAccess.QueryHelper.BuildFilter(new string[]
        {
            string.Format(StringTable.wd(1285491337), record.Id),
            string.Format(StringTable.wd(1285491384), type_value),
            string.Format(StringTable.wd(1285491368), date_field, DataAccess.QueryHelper.DateLiteral(this.GetPeriodStart())),
            string.Format(StringTable.wd(1285491399), date_field, DataAccess.QueryHelper.DateLiteral(this.GetPeriodEnd()))
        });

        // Each extra filter is appended after a comma only when the stage set it, so Combined adds
        // none of these four.
        if (!string.IsNullOrEmpty(filter1))
        {
            arguments.AddComma();
            DataAccess.QueryHelper.BuildFilter(ref arguments, new string[] { string.Format(StringTable.wd(1285491446), filter1) });
        }

        if (!string.IsNullOrEmpty(filter2))
        {
            arguments.AddComma();
            DataAccess.QueryHelper.BuildFilter(ref arguments, new string[] { string.Format(StringTable.wd(1285491428), filter2) });
        }

        if (!string.IsNullOrEmpty(filter3))
        {
            arguments.AddComma();
            DataAccess.QueryHelper.BuildFilter(ref arguments, new string[] { string.Format(StringTable.wd(1285491990), filter3) });
        }

        if (!string.IsNullOrEmpty(filter4))
        {
            arguments.AddComma();
            DataAccess.QueryHelper.BuildFilter(ref arguments, new string[] { string.Format(StringTable.wd(1285491446), filter4) });
        }

        // Combined adds a parenthesised group holding one parenthesised equality test for each set
        // flag, separated by AddOperator, followed by a comma and one more fixed filter.
        // CreateReport calls this stage only when at least one of the five flags is set, so the
        // group is never empty. Example: region and route set gives open, test, operator, test,
        // close.
        if (stage == ReportStage.Combined)
        {
            arguments.AddComma();
            arguments.AddOpenParen();

            ConditionList conditions = new ConditionList();
            if (this.GetRequireRegion())
                conditions.Add(Condition.FromString(StringTable.wd(1285491974)));
            if (this.GetRequireSource())
                conditions.Add(Condition.FromString(StringTable.wd(1285509248)));
            if (this.GetRequireRoute())
                conditions.Add(Condition.FromString(StringTable.wd(1285491982)));
            if (this.GetRequireDepartment())
                conditions.Add(Condition.FromString(StringTable.wd(1285492022)));
            if (this.GetRequireDestination())
                conditions.Add(Condition.FromString(StringTable.wd(1285492030)));

            for (int i = 0; i < conditions.Count; i++)
            {
                Condition condition = conditions[i];
                if (i != 0)
                    arguments.AddOperator();

                arguments.AddOpenParen();
                arguments.AddArgument(StringTable.wd(1285492006), FilterKind.Equal, condition);
                arguments.AddCloseParen();
            }

            arguments.AddCloseParen();
            arguments.AddComma();
            DataAccess.QueryHelper.BuildFilter(ref arguments, new string[] { StringTable.wd(1285492012) });
        }

        // Cancellation is checked right after the query, before any row is read.
        Cursor header = DataAccess.OpenCursor(this.GetHost().GetSession().GetStore(), table_name, arguments, null, null, 0, -1);
        if (this.GetHost().IsCancelRequested())
        {
            this.SetErrorMessage(StringTable.wd(1285492057));
            return go;
        }

        // A non-null cursor is taken to be positioned on its first row. MoveNext() moves to the next
        // row and ends the loop after the last. Any row that fails in CollectItems stops the whole
        // stage with false.
        if (header != null)
        {
            int count = 0;
            do
            {
                count++;
                // Cancellation is polled on every tenth header, at rows 10, 20, 30 and so on. Rows
                // 1 to 9 rely on the single check made after the query.
                if (count % 10 == 0 && this.GetHost().IsCancelRequested())
                {
                    this.SetErrorMessage(StringTable.wd(1285492057));
                    return go;
                }

                if (!this.CollectItems(stage, header, record))
                    return go;
            }
            while (header.MoveNext());
        }

        go = true;
        return go;
    }

    /// <summary>
    /// Loads the items for one header row, keeps those that pass the configured filters and adds
    /// each kept item as a new row of the report table. The filters run in order: source filter,
    /// key filter, status, then three text tests, and the first one that rejects an item moves on
    /// to the next item. An item with no status row is never added. The method returns false only
    /// on cancellation.
    /// </summary>
    private bool CollectItems(ReportStage stage, Cursor header, LookupResult record)
    {
        bool go = false;

        string type_code = string.Empty;
        // DateTime.Now remains only if the stage matches none of the cases below.
        DateTime document_date = DateTime.Now;
        int document_id = 0;
        bool matched = false;

        switch (stage)
        {
            case ReportStage.Primary:
                type_code = StringTable.wd(1285492022);
                // The header id and date fields depend on the stage; the id is read as a 16-bit
                // value and widened to int.
                document_id = header.GetField(StringTable.wd(1285512250)).AsInt16();
                document_date = header.GetField(StringTable.wd(1285491673)).AsDateTime();
                break;
            case ReportStage.Secondary:
                type_code = StringTable.wd(1285491982);
                document_id = header.GetField(StringTable.wd(1285512250)).AsInt16();
                document_date = header.GetField(StringTable.wd(1285491673)).AsDateTime();
                break;
            case ReportStage.Combined:
                type_code = StringTable.wd(1285492030);
                document_id = header.GetField(StringTable.wd(1285492126)).AsInt16();
                document_date = header.GetField(StringTable.wd(1285491234)).AsDateTime();
                break;
            default:
                break;
        }

        // Items are selected by record id, the stage's type code and the header's document id.
        ArgumentList arguments = DataAccess.QueryHelper.BuildFilter(new string[]
        {
            string.Format(StringTable.wd(1285491337), record.Id),
            string.Format(StringTable.wd(1285492111), type_code),
            string.Format(StringTable.wd(1285492134), document_id)
        });

        Cursor items = DataAccess.OpenCursor(this.GetHost().GetSession().GetStore(), StringTable.wd(1285492177), arguments, null, null, 0, -1);
        if (this.GetHost().IsCancelRequested())
        {
            this.SetErrorMessage(StringTable.wd(1285492057));
            return go;
        }

        if (items != null)
        {
            int count = 0;
            do
            {
                count++;
                if (count % 10 == 0 && this.GetHost().IsCancelRequested())
                {
                    this.SetErrorMessage(StringTable.wd(1285492057));
                    return go;
                }

                // Under IncludeArchived, the source filter and the item's source value both pass
                // through the same format string. The item is skipped unless the formatted value
                // occurs inside the formatted filter text. The test is substring containment, not
                // a lookup in a parsed list.
                if (this.GetIncludeArchived()
                    && !string.Format(StringTable.wd(1285492162), this.GetSourceFilter()).Contains(string.Format(StringTable.wd(1285492162), items.GetField(StringTable.wd(1285492214)).AsInt16())))
                    continue;

                // The key filter needs the link row for the item's source and item ids. An item
                // with no link row is skipped, as is one whose key IsKeyAllowed rejects. The key
                // uses the same format string as BuildKeyFilter, so the two sides can match.
                if (this.GetRunExternalCommand())
                {
                    Cursor link = DataAccess.OpenCursor(this.GetHost().GetSession().GetStore(),
                                                        StringTable.wd(1285492216),
                                                        DataAccess.QueryHelper.BuildFilter(new string[]
                                                        {
                                                            string.Format(StringTable.wd(1285492201), items.GetField(StringTable.wd(1285492214)).AsInt16()),
                                                            string.Format(StringTable.wd(1285491719), items.GetField(StringTable.wd(1285491765)).AsInt16())
                                                        }),
                                                        null, null, 0, -1);
                    if (link == null || !this.IsKeyAllowed(string.Format(StringTable.wd(1285491748), link.GetField(StringTable.wd(1285512285)).AsInt16(), link.GetField(StringTable.wd(1285491798)).AsInt16())))
                        continue;
                }

                Cursor status = DataAccess.OpenCursor(this.GetHost().GetSession().GetStore(),
                                                      StringTable.wd(1285491800),
                                                      DataAccess.QueryHelper.BuildFilter(new string[]
                                                      {
                                                          string.Format(StringTable.wd(1285491719), items.GetField(StringTable.wd(1285491765)).AsInt16())
                                                      }),
                                                      null, null, 0, -1);
                if (status != null)
                {
                    // With SkipZeroRows, an item is kept only if its status matches at least one
                    // enabled status flag, and matched is reset for every item. If none of the
                    // five flags is enabled, every item is skipped. Example: with only MatchClosed
                    // set, a Cancelled status gives matched true and the item goes on.
                    if (this.GetSkipZeroRows())
                    {
                        matched = false;
                        if (this.GetMatchSender())
                        {
                            if (AppServices.Helpers.GetStatus(status) == StatusCode.New || AppServices.Helpers.GetStatus(status) == StatusCode.Draft)
                                matched = true;
                        }
                        if (this.GetMatchRecipient() && AppServices.Helpers.GetStatus(status) == StatusCode.Received)
                            matched = true;
                        if (this.GetMatchOpenStatus() && AppServices.Helpers.GetStatus(status) == StatusCode.Open)
                            matched = true;
                        if (this.GetMatchPriority() && AppServices.Helpers.GetStatus(status) == StatusCode.Urgent)
                            matched = true;
                        if (this.GetMatchClosed())
                        {
                            if (AppServices.Helpers.GetStatus(status) == StatusCode.Closed || AppServices.Helpers.GetStatus(status) == StatusCode.Cancelled)
                                matched = true;
                        }
                        if (!matched)
                            continue;
                    }

                    // Both sides are lowercased with the current culture before Contains, so
                    // letter case is ignored. When the inverting flag is set, a match skips the
                    // item; otherwise a non-match skips it. Example: pattern "ab" against "xABy"
                    // matches. An empty pattern matches every item, so under the inverting flag
                    // every item is skipped.
                    if (this.GetMatchSubject())
                    {
                        matched = items.GetField(StringTable.wd(1285512257)).AsString().ToLower().Contains(this.GetSubjectPattern().ToLower());
                        if (this.GetContainsSubject())
                        {
                            if (matched)
                                continue;
                        }
                        else if (!matched)
                        {
                            continue;
                        }
                    }

                    // Same shape as the block above, using its own field, pattern and inverting
                    // flag.
                    if (this.GetExcludeSubject())
                    {
                        matched = items.GetField(StringTable.wd(1285491785)).AsString().ToLower().Contains(this.GetSenderPattern().ToLower());
                        if (this.GetCaseSensitive())
                        {
                            if (matched)
                                continue;
                        }
                        else if (!matched)
                        {
                            continue;
                        }
                    }

                    // Same shape again, with the body-pattern field and its own inverting flag.
                    if (this.GetMatchWholeWord())
                    {
                        matched = items.GetField(StringTable.wd(1285512369)).AsString().ToLower().Contains(this.GetBodyPattern().ToLower());
                        if (this.GetIncludeAttachments())
                        {
                            if (matched)
                                continue;
                        }
                        else if (!matched)
                        {
                            continue;
                        }
                    }

                    // Each kept item becomes a new row with a fresh GUID key. The linked code,
                    // subject and body columns start empty here, and FillLinkedData fills them
                    // later.
                    DataRow row = this.GetReportTable().NewRow();
                    row[StringTable.wd(1285512407)] = Guid.NewGuid();
                    row[StringTable.wd(1285491835)] = items.GetField(StringTable.wd(1285512257)).AsString();
                    row[StringTable.wd(1285491819)] = items.GetField(StringTable.wd(1285491866)).AsString();
                    row[StringTable.wd(1285491841)] = items.GetField(StringTable.wd(1285491903)).AsInt64();
                    row[StringTable.wd(1285491873)] = this.GetDirectionText(items);
                    row[StringTable.wd(1285491932)] = items.GetField(StringTable.wd(1285491913)).AsInt64();
                    row[StringTable.wd(1285491966)] = items.GetField(StringTable.wd(1285491947)).AsInt64();
                    row[StringTable.wd(1285492497)] = items.GetField(StringTable.wd(1285492495)).AsInt16();
                    // This column is AmountCalculator.Multiply of two item values: the first with
                    // the decimal places read from the item, the second at DecimalPlaces.Base.
                    // BuildXmlDocument writes this column into each item.
                    row[StringTable.wd(1285492529)] = AmountCalculator.Multiply(items.GetField(StringTable.wd(1285491913)).AsInt64(),
                                                                                (DecimalPlaces)items.GetField(StringTable.wd(1285492495)).AsInt16(),
                                                                                items.GetField(StringTable.wd(1285491947)).AsInt64(),
                                                                                DecimalPlaces.Base,
                                                                                true);
                    row[StringTable.wd(1285492522)] = document_date;
                    row[StringTable.wd(1285492550)] = items.GetField(StringTable.wd(1285491785)).AsString();
                    row[StringTable.wd(1285492596)] = items.GetField(StringTable.wd(1285512369)).AsString();
                    row[StringTable.wd(1285492578)] = items.GetField(StringTable.wd(1285492628)).AsString();
                    row[StringTable.wd(1285492634)] = items.GetField(StringTable.wd(1285492620)).AsString();
                    row[StringTable.wd(1285492670)] = items.GetField(StringTable.wd(1285492651)).AsString();
                    row[StringTable.wd(1285492700)] = items.GetField(StringTable.wd(1285492683)).AsBoolean();
                    row[StringTable.wd(1285492734)] = items.GetField(StringTable.wd(1285492714)).AsString();
                    row[StringTable.wd(1285492250)] = items.GetField(StringTable.wd(1285492232)).AsString();
                    row[StringTable.wd(1285492282)] = items.GetField(StringTable.wd(1285492264)).AsString();
                    row[StringTable.wd(1285492314)] = items.GetField(StringTable.wd(1285492214)).AsInt16();
                    row[StringTable.wd(1285492340)] = items.GetField(StringTable.wd(1285491765)).AsInt16();
                    // Header values are stored next to the item's own values so the three fallback
                    // columns below can choose between them.
                    row[StringTable.wd(1285492333)] = header.GetField(StringTable.wd(1285492714)).AsString();
                    row[StringTable.wd(1285492358)] = header.GetField(StringTable.wd(1285492232)).AsString();
                    row[StringTable.wd(1285492401)] = header.GetField(StringTable.wd(1285492264)).AsString();
                    row[StringTable.wd(1285492396)] = string.Empty;
                    row[StringTable.wd(1285492421)] = string.Empty;
                    row[StringTable.wd(1285492478)] = string.Empty;
                    // Each fallback column takes the item value when it is non-empty and the
                    // header value otherwise. Example: an empty item value with the header value
                    // "X" stores "X".
                    row[StringTable.wd(1285488917)] = string.IsNullOrEmpty(row[StringTable.wd(1285492734)].ToString()) ? row[StringTable.wd(1285492333)].ToString() : row[StringTable.wd(1285492734)].ToString();
                    row[StringTable.wd(1285488901)] = string.IsNullOrEmpty(row[StringTable.wd(1285492250)].ToString()) ? row[StringTable.wd(1285492358)].ToString() : row[StringTable.wd(1285492250)].ToString();
                    row[StringTable.wd(1285488951)] = string.IsNullOrEmpty(row[StringTable.wd(1285492282)].ToString()) ? row[StringTable.wd(1285492401)].ToString() : row[StringTable.wd(1285492282)].ToString();
                    this.GetReportTable().Rows.Add(row);
                }
            }
            while (items.MoveNext());
        }

        go = true;
        return go;
    }

    /// <summary>
    /// Picks a direction label from the item's kind field and its boolean flag field. The first two
    /// kinds use the same pair of labels, with true and false swapped between them. The third kind
    /// reads a source field and chooses among further label pairs. A kind or source that matches no
    /// case returns an empty string.
    /// </summary>
    private string GetDirectionText(Cursor cursor)
    {
        string text = string.Empty;
        string kind = cursor.GetField(StringTable.wd(1285488953)).AsString();

        // The kind constants are the same values CollectItems uses as type codes for the Primary,
        // Secondary and Combined stages.
        if (kind == StringTable.wd(1285492022))
        {
            text = cursor.GetField(StringTable.wd(1285492683)).AsBoolean() ? StringTable.wd(1285488990) : StringTable.wd(1285488936);
        }
        else if (kind == StringTable.wd(1285491982))
        {
            text = cursor.GetField(StringTable.wd(1285492683)).AsBoolean() ? StringTable.wd(1285488936) : StringTable.wd(1285488990);
        }
        else if (kind == StringTable.wd(1285492030))
        {
            string source = cursor.GetField(StringTable.wd(1285488964)).AsString();
            if (source == StringTable.wd(1285492030))
                text = cursor.GetField(StringTable.wd(1285492683)).AsBoolean() ? StringTable.wd(1285489019) : StringTable.wd(1285489013);
            else if (source == StringTable.wd(1285492022))
                text = cursor.GetField(StringTable.wd(1285492683)).AsBoolean() ? StringTable.wd(1285489013) : StringTable.wd(1285489019);
            else if (source == StringTable.wd(1285491982))
                text = cursor.GetField(StringTable.wd(1285492683)).AsBoolean() ? StringTable.wd(1285489013) : StringTable.wd(1285488993);
            else if (source == StringTable.wd(1285509248))
                text = cursor.GetField(StringTable.wd(1285492683)).AsBoolean() ? StringTable.wd(1285489053) : StringTable.wd(1285489047);
            else if (source == StringTable.wd(1285491974))
                text = cursor.GetField(StringTable.wd(1285492683)).AsBoolean() ? StringTable.wd(1285489047) : StringTable.wd(1285489053);
        }

        return text;
    }

    /// <summary>
    /// Completes each report row with two lookups. The link row for the row's source and item ids
    /// gives the linked code and a parent id. The row from a second table for the same source id
    /// and that parent id gives the linked subject and body. If the link row is absent, all three
    /// values stay empty; if the second row is absent, subject and body stay empty. The method
    /// returns false only on cancellation.
    /// </summary>
    private bool FillLinkedData()
    {
        bool go = false;

        string progress = StringTable.wd(1285489027);
        this.GetHost().GetStatusLine().SetText(progress);
        if (this.GetWorker() != null)
            this.GetWorker().ReportProgress(0, progress);

        Cursor cursor = null;
        int parent_id = 0;
        int count = 0;

        // Rows are visited in table order, and cancellation is polled on every tenth row.
        foreach (DataRow row in this.GetReportTable().Rows)
        {
            count++;
            if (count % 10 == 0 && this.GetHost().IsCancelRequested())
            {
                this.SetErrorMessage(StringTable.wd(1285492057));
                return go;
            }

            // BeginEdit holds the changes until AcceptChanges, which ends the edit and marks the
            // row Unchanged, so no row is left in the Added state after this pass.
            row.BeginEdit();

            // The casts to int match the int id columns declared in InitReportTable.
            cursor = DataAccess.OpenCursor(this.GetHost().GetSession().GetStore(),
                                           StringTable.wd(1285492216),
                                           DataAccess.QueryHelper.BuildFilter(new string[]
                                           {
                                               string.Format(StringTable.wd(1285492201), (int)row[StringTable.wd(1285492314)]),
                                               string.Format(StringTable.wd(1285491719), (int)row[StringTable.wd(1285492340)])
                                           }),
                                           null, null, 0, -1);
            if (cursor != null)
            {
                row[StringTable.wd(1285492396)] = cursor.GetField(StringTable.wd(1285489071)).AsString();
                // The parent id from the link row drives the second query, which reuses the same
                // cursor variable.
                parent_id = cursor.GetField(StringTable.wd(1285491798)).AsInt16();

                cursor = DataAccess.OpenCursor(this.GetHost().GetSession().GetStore(),
                                               StringTable.wd(1285512309),
                                               DataAccess.QueryHelper.BuildFilter(new string[]
                                               {
                                                   string.Format(StringTable.wd(1285492201), (int)row[StringTable.wd(1285492314)]),
                                                   string.Format(StringTable.wd(1285491719), parent_id)
                                               }),
                                               null, null, 0, -1);
                if (cursor != null)
                {
                    row[StringTable.wd(1285492421)] = cursor.GetField(StringTable.wd(1285512257)).AsString();
                    row[StringTable.wd(1285492478)] = cursor.GetField(StringTable.wd(1285512369)).AsString();
                }
            }

            row.AcceptChanges();
        }

        go = true;
        return go;
    }

    /// <summary>
    /// Maps a template choice to one report table column name. Any choice without a case returns an
    /// empty string, which BuildXmlDocument treats as no column.
    /// </summary>
    private string GetColumnName(ChoiceIndex index)
    {
        string column = string.Empty;

        switch (index)
        {
            case ChoiceIndex.Subject:
                column = StringTable.wd(1285491835);
                break;
            case ChoiceIndex.Sender:
                column = StringTable.wd(1285492550);
                break;
            case ChoiceIndex.Category:
                column = StringTable.wd(1285492670);
                break;
            case ChoiceIndex.Body:
                column = StringTable.wd(1285492596);
                break;
            case ChoiceIndex.Reference:
                column = StringTable.wd(1285492578);
                break;
            case ChoiceIndex.Note:
                column = StringTable.wd(1285492634);
                break;
            case ChoiceIndex.LinkedCode:
                column = StringTable.wd(1285492396);
                break;
            case ChoiceIndex.LinkedBody:
                column = StringTable.wd(1285492478);
                break;
            case ChoiceIndex.LinkedSubject:
                column = StringTable.wd(1285492421);
                break;
            case ChoiceIndex.Contact:
                column = StringTable.wd(1285488917);
                break;
            case ChoiceIndex.Address:
                column = StringTable.wd(1285488901);
                break;
            case ChoiceIndex.Location:
                column = StringTable.wd(1285488951);
                break;
            default:
                break;
        }

        return column;
    }

    /// <summary>
    /// Computes the week of the year in the current culture's calendar, with weeks starting on
    /// Monday and week 1 being the first week with four days in the new year. Any result above 52
    /// becomes 1. So a late-December day that falls in week 53 reports 1, and so does an
    /// early-January day counted as week 53 of the previous year.
    /// </summary>
    private int GetWeekNumber(DateTime date)
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        int week = culture.Calendar.GetWeekOfYear(date, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
        if (week > 52)
            week = 1;

        return week;
    }

    /// <summary>
    /// Sets the period bounds for Week and Month from the current date; other period kinds keep the
    /// start and end loaded from settings.
    /// </summary>
    private void CalculatePeriod()
    {
        switch (this.GetPeriod())
        {
            case ModeKind.Week:
                DateTime week_start, week_end;
                AppServices.Helpers.GetWeek(DateTime.Now, out week_start, out week_end);
                // Both bounds move back 7 days, so the report covers the week before the one GetWeek
                // returns for the current time.
                this.SetPeriodStart(week_start.AddDays(-7));
                this.SetPeriodEnd(week_end.AddDays(-7));
                return;
            case ModeKind.Month:
                // Month starts on the first day of the previous month and ends on the day before
                // the first of the current month. Example: any day in March gives the first
                // through the last day of February. In January, AddMonths(-1) moves the start into
                // December of the previous year.
                DateTime today = DateTime.Today;
                this.SetPeriodStart(new DateTime(today.Year, today.Month, 1).AddMonths(-1));
                this.SetPeriodEnd(this.GetPeriodStart().AddMonths(1).AddDays(-1));
                return;
            default:
                return;
        }
    }

    /// <summary>
    /// A key is allowed when it is in the filter, and InvertFilter flips the result so listed keys
    /// are rejected instead. BuildKeyFilter must have run first; until then mKeyFilter is null.
    /// </summary>
    private bool IsKeyAllowed(string key)
    {
        bool allowed = this.mKeyFilter.ContainsKey(key);
        if (this.GetInvertFilter())
            allowed = !allowed;

        return allowed;
    }

    /// <summary>
    /// Builds the allowed-key set from the semicolon-separated entries held in OutputFolder. Each
    /// entry is a group id and a code separated by '/'. The source rows are filtered to that group,
    /// MoveTo is called with the code, and on success the current row's key is added. With
    /// IncludeHeader, the rows that follow it in sort order at a deeper level are added too.
    /// </summary>
    private void BuildKeyFilter()
    {
        ImportSource source = new ImportSource(this.GetHost().GetSession().GetStore(), this.GetHost().GetSession().GetSourceTable(), false);
        // The source rows are loaded once and sorted by a fixed expression; the level walk below
        // reads rows in that sorted order.
        source.Load();

        BindingSource bs = new BindingSource();
        bs.DataSource = source.GetRows();
        bs.Sort = StringTable.wd(1285512447);

        int group_id = 0;
        string code = string.Empty;
        string key = string.Empty;
        int level = 0;

        this.mKeyFilter = new Dictionary<string, int>();

        // Empty entries, such as one after a trailing ';', are skipped. The part before '/' must
        // parse as an integer or Convert.ToInt32 throws, and an entry without '/' fails at the
        // second index. Example: "12/AB" gives group 12 and code "AB".
        foreach (string item in this.GetOutputFolder().Split(';'))
        {
            if (string.IsNullOrEmpty(item))
                continue;

            group_id = Convert.ToInt32(item.Split('/')[0]);
            code = item.Split('/')[1];

            // The group filter narrows the rows to that group before MoveTo is called with the
            // code.
            bs.Filter = string.Format(StringTable.wd(1285492201), group_id);
            if (AppServices.Helpers.MoveTo(bs, StringTable.wd(1285512369), code))
            {
                // The key combines the group id and the found row's id, using the same format
                // string as CollectItems, so both sides produce matching keys.
                key = string.Format(StringTable.wd(1285491748), group_id, ((DataRowView)bs.Current).Row[StringTable.wd(1285512250)]);
                if (!this.mKeyFilter.ContainsKey(key))
                    this.mKeyFilter.Add(key, 0);

                if (this.GetIncludeHeader())
                {
                    // The rows after the found one are taken while their level is greater than the
                    // found row's level, and the first row at the same or a shallower level ends
                    // the walk. Example: found level 2 followed by levels 3, 4, 3, 2 adds the
                    // three deeper rows and stops at the 2. The bounds check skips the walk when
                    // the found row is the last one.
                    level = (int)((DataRowView)bs.Current).Row[StringTable.wd(1285512334)];
                    if (bs.Position + 1 < bs.Count)
                    {
                        bs.MoveNext();
                        for (int i = bs.Position; i < bs.Count; i++)
                        {
                            if ((int)((DataRowView)bs[i]).Row[StringTable.wd(1285512334)] <= level)
                                break;

                            key = string.Format(StringTable.wd(1285491748), group_id, (int)((DataRowView)bs[i]).Row[StringTable.wd(1285512250)]);
                            if (!this.mKeyFilter.ContainsKey(key))
                                this.mKeyFilter.Add(key, 0);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Defines the report table's columns and their types. BuildXmlDocument unboxes two decimal
    /// columns and the DateTime column, and FillLinkedData unboxes the two int id columns. Changing
    /// a type here breaks those casts.
    /// </summary>
    private void InitReportTable()
    {
        this.SetReportTable(new DataTable(StringTable.wd(1285489464)));
        this.mReportTable.Columns.Add(StringTable.wd(1285512407), typeof(Guid));
        this.mReportTable.Columns.Add(StringTable.wd(1285491835), typeof(string));
        this.mReportTable.Columns.Add(StringTable.wd(1285491819), typeof(string));
        this.mReportTable.Columns.Add(StringTable.wd(1285491841), typeof(decimal));
        this.mReportTable.Columns.Add(StringTable.wd(1285491873), typeof(string));
        this.mReportTable.Columns.Add(StringTable.wd(1285491932), typeof(decimal));
        this.mReportTable.Columns.Add(StringTable.wd(1285491966), typeof(decimal));
        this.mReportTable.Columns.Add(StringTable.wd(1285492497), typeof(int));
        this.mReportTable.Columns.Add(StringTable.wd(1285492529), typeof(decimal));
        this.mReportTable.Columns.Add(StringTable.wd(1285492522), typeof(DateTime));
        this.mReportTable.Columns.Add(StringTable.wd(1285492550), typeof(string));
        this.mReportTable.Columns.Add(StringTable.wd(1285492596), typeof(string));
        this.mReportTable.Columns.Add(StringTable.wd(1285492578), typeof(string));
        this.mReportTable.Columns.Add(StringTable.wd(1285492634), typeof(string));
        this.mReportTable.Columns.Add(StringTable.wd(1285492670), typeof(string));
        this.mReportTable.Columns.Add(StringTable.wd(1285492700), typeof(bool));
        this.mReportTable.Columns.Add(StringTable.wd(1285492734), typeof(string));
        this.mReportTable.Columns.Add(StringTable.wd(1285492250), typeof(string));
        this.mReportTable.Columns.Add(StringTable.wd(1285492282), typeof(string));
        this.mReportTable.Columns.Add(StringTable.wd(1285492314), typeof(int));
        this.mReportTable.Columns.Add(StringTable.wd(1285492340), typeof(int));
        this.mReportTable.Columns.Add(StringTable.wd(1285492333), typeof(string));
        this.mReportTable.Columns.Add(StringTable.wd(1285492358), typeof(string));
        this.mReportTable.Columns.Add(StringTable.wd(1285492401), typeof(string));
        this.mReportTable.Columns.Add(StringTable.wd(1285492396), typeof(string));
        this.mReportTable.Columns.Add(StringTable.wd(1285492421), typeof(string));
        this.mReportTable.Columns.Add(StringTable.wd(1285492478), typeof(string));
        this.mReportTable.Columns.Add(StringTable.wd(1285488917), typeof(string));
        this.mReportTable.Columns.Add(StringTable.wd(1285488901), typeof(string));
        this.mReportTable.Columns.Add(StringTable.wd(1285488951), typeof(string));
    }

    #endregion
}
