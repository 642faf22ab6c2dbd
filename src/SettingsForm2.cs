/*
 * Edits the mode and time of day held by an AppSettings object in a small fixed-size dialog.
 * SetSettings must come first, because on Load the saved time fills the picker and the saved mode
 * selects one of two combo items. OK moves focus to the tool strip and asks the settings' host to
 * confirm when the chosen item differs from the current Immediate or Scheduled mode. It then
 * writes the target and time back and sets DialogResult to OK. Cancel just closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;

internal sealed class SettingsForm2 : Form {
    private IContainer                             components;
    private ToolStrip                              toolStrip;
    private ToolStripButton                        okButton;
    private ToolStripButton                        cancelButton;
    private SectionLabel                           sectionLabel;
    private Label                                  label1;
    private ComboBox                               modeBox;
    private Label                                  label2;
    private DateTimePicker                         timePicker;
    private Label                                  label3;
    /// <summary>
    /// Null until SetSettings is called. LoadValues, ApplyValues and both message prompts
    /// dereference it, so it must be set before the form loads.
    /// </summary>
    private AppSettings                            settings;

    public SettingsForm2 () {
        InitializeComponent ();
    }

    public AppSettings GetSettings () {
        return this.settings;
    }

    /// <summary>
    /// The reference is kept as given. ApplyValues passes the chosen values to this same object's
    /// SetTarget and SetTime.
    /// </summary>
    public void SetSettings (AppSettings value)
    {
        this.settings = value;
    }
    
    private void FormLoad(Object sender, EventArgs e)
    {
        LoadValues();
    }

    private void LoadValues()
    {
        // The picker opens at the saved time of day, so OK keeps it unless the user changes it.
        this.timePicker.Value = GetSettings().GetTime();
        // Immediate selects the first item and Scheduled the second; any other mode falls back to
        // the first item.
        switch (GetSettings().GetMode())
        {
            case ModeKind.Immediate:
                this.modeBox.SelectedIndex = 0;
                return;
            case ModeKind.Scheduled:
                this.modeBox.SelectedIndex = 1;
                return;
            default:
                this.modeBox.SelectedIndex = 0;
                return;
        }
    }

    private bool ApplyValues()
    {
        // Returns false only when a mode-change prompt is answered with anything but Yes. In that
        // case nothing is written and the dialog stays open.
        bool result = false;
        // A prompt appears only when the current mode is Immediate or Scheduled and the selected
        // index differs from that mode's item. Other modes are written without asking.
        switch (GetSettings().GetMode())
        {
            case ModeKind.Immediate:
                // Example: the current mode is Immediate and the user picks index 1. The YesNo box
                // shows, and answering No returns false before SetTarget is reached.
                if (this.modeBox.SelectedIndex != 0 && GetSettings().GetHost().ShowMessageBox(StringTable.wd(1285541776), StringTable.wd(1285494963), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, false) != DialogResult.Yes)
                {
                    return result;
                }
                break;
            case ModeKind.Scheduled:
                // The Scheduled case uses a different message text with the same caption, buttons
                // and icon.
                if (this.modeBox.SelectedIndex != 1 && GetSettings().GetHost().ShowMessageBox(StringTable.wd(1285541585), StringTable.wd(1285494963), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, false) != DialogResult.Yes)
                {
                    return result;
                }
                break;
        }
        // The combo index is cast straight to ModeTarget, so the item order in modeBox must match
        // ModeTarget values 0 and 1.
        GetSettings().SetTarget((ModeTarget)this.modeBox.SelectedIndex);
        // The full DateTime is passed on, including the date part the picker opened with.
        GetSettings().SetTime(this.timePicker.Value);
        result = true;
        return result;
    }

    private void CancelClick(Object sender, EventArgs e)
    {
        // Close on a modal dialog ends it with DialogResult Cancel, and nothing is written to
        // settings.
        CloseDialog();
    }

    private void CloseDialog ()
    {
        Close ();
    }

    private void OkClick(Object sender, EventArgs e)
    {
        ConfirmDialog();
    }

    private void ConfirmDialog()
    {
        // Selecting the tool strip moves focus off the combo box and picker before their values
        // are read.
        this.toolStrip.Select();
        if (!ApplyValues())
        {
            return;
        }
        // On a modal form, setting DialogResult closes it. If ApplyValues returned false, the form
        // stays open for another choice.
        base.DialogResult = DialogResult.OK;
    }

    /// <summary>
    /// disposing is true only when this is reached through Dispose() rather than the finalizer. Only
    /// then are the designer components released.
    /// </summary>
    protected override void Dispose(bool disposing) {
        if (disposing && components  !=  null)
            components.Dispose ();
        base.Dispose (disposing);
    }

    private void InitializeComponent () {
        // Button images and the form icon are loaded by name from this form's resources.
        System.ComponentModel.ComponentResourceManager resources = new ComponentResourceManager (typeof (SettingsForm2));
        this.toolStrip = new ToolStrip ();
        this.okButton = new ToolStripButton ();
        this.cancelButton = new ToolStripButton ();
        this.sectionLabel = new SectionLabel ();
        this.label1 = new Label ();
        this.modeBox = new ComboBox ();
        this.label2 = new Label ();
        this.timePicker = new DateTimePicker ();
        this.label3 = new Label ();
        // Layout is suspended while properties are set and resumed once every control is added, so
        // the form lays out once.
        this.toolStrip.SuspendLayout ();
        this.SuspendLayout ();
        // 
        // toolStrip
        // 
        this.toolStrip.Items.AddRange (new ToolStripItem [2] {
            this.okButton, 
            this.cancelButton
        });
        this.toolStrip.Location = new System.Drawing.Point (0, 0);
        this.toolStrip.Name = StringTable.wd(1285510632);
        // Tool tips are off for the strip, and each button also turns off its automatic tool tip.
        this.toolStrip.ShowItemToolTips = false;
        this.toolStrip.Size = new System.Drawing.Size (426, 25);
        this.toolStrip.TabIndex = 9;
        this.toolStrip.Text = StringTable.wd(1285510171);
        // 
        // okButton
        // 
        this.okButton.AutoToolTip = false;
        this.okButton.Image = ((System.Drawing.Image)(resources.GetObject (StringTable.wd(1285517055))));
        // Magenta pixels in the button image are drawn transparent.
        this.okButton.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.okButton.Name = StringTable.wd(1285517037);
        this.okButton.Size = new System.Drawing.Size (43, 22);
        this.okButton.Text = StringTable.wd(1285520246);
        // The OK button is the only route to ApplyValues; Cancel has no path that writes settings.
        this.okButton.Click += new System.EventHandler (OkClick);
        // 
        // cancelButton
        // 
        this.cancelButton.AutoToolTip = false;
        this.cancelButton.Image = ((System.Drawing.Image)(resources.GetObject (StringTable.wd(1285510154))));
        this.cancelButton.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.cancelButton.Name = StringTable.wd(1285510181);
        this.cancelButton.Size = new System.Drawing.Size (62, 22);
        this.cancelButton.Text = StringTable.wd(1285513486);
        this.cancelButton.Click += new System.EventHandler (CancelClick);
        // 
        // sectionLabel
        // 
        this.sectionLabel.BackColor = System.Drawing.Color.Transparent;
        this.sectionLabel.Font = new System.Drawing.Font (StringTable.wd(1285507347), 9F);
        this.sectionLabel.SetAccentColor (System.Drawing.Color.SteelBlue);
        this.sectionLabel.ForeColor = System.Drawing.Color.SteelBlue;
        this.sectionLabel.Location = new System.Drawing.Point (12, 24);
        this.sectionLabel.Margin = new System.Windows.Forms.Padding (3, 0, 3, 0);
        this.sectionLabel.Name = StringTable.wd(1285520253);
        this.sectionLabel.Size = new System.Drawing.Size (394, 18);
        this.sectionLabel.TabIndex = 10;
        this.sectionLabel.TabStop = false;
        this.sectionLabel.Text = StringTable.wd(1285537817);
        this.sectionLabel.SetHighlighted (false);
        // 
        // label1
        // 
        this.label1.AutoSize = true;
        this.label1.Location = new System.Drawing.Point (24, 52);
        this.label1.Name = StringTable.wd(1285537884);
        this.label1.Size = new System.Drawing.Size (87, 15);
        this.label1.TabIndex = 19;
        this.label1.Text = StringTable.wd(1285537906);
        // 
        // modeBox
        // 
        this.modeBox.DropDownStyle = ComboBoxStyle.DropDownList;
        this.modeBox.FormattingEnabled = true;
        this.modeBox.Items.AddRange (new object [2] {
            StringTable.wd(1285537951),
            StringTable.wd(1285537982)
        });
        this.modeBox.Location = new System.Drawing.Point (115, 48);
        this.modeBox.Name = StringTable.wd(1285537997);
        this.modeBox.Size = new System.Drawing.Size (157, 23);
        // TabIndex 18, below the picker's 21, makes Tab move from the combo box to the time
        // picker.
        this.modeBox.TabIndex = 18;
        // 
        // label2
        // 
        this.label2.AutoSize = true;
        this.label2.Location = new System.Drawing.Point (276, 52);
        this.label2.Name = StringTable.wd(1285538016);
        this.label2.Size = new System.Drawing.Size (13, 15);
        this.label2.TabIndex = 20;
        this.label2.Text = StringTable.wd(1285538566);
        // 
        // timePicker
        // 
        this.timePicker.CustomFormat = StringTable.wd(1285538574);
        // A custom format with ShowUpDown shows a spin control instead of a drop-down calendar.
        this.timePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
        this.timePicker.Location = new System.Drawing.Point (295, 48);
        this.timePicker.Name = StringTable.wd(1285538610);
        this.timePicker.ShowUpDown = true;
        this.timePicker.Size = new System.Drawing.Size (55, 23);
        this.timePicker.TabIndex = 21;
        // Designer placeholder; LoadValues replaces it with the saved time on Load.
        this.timePicker.Value = new System.DateTime (2000, 1, 1, 12, 0, 0, 0);
        // 
        // label3
        // 
        this.label3.AutoSize = true;
        this.label3.Location = new System.Drawing.Point (354, 52);
        this.label3.Name = StringTable.wd(1285510937);
        this.label3.Size = new System.Drawing.Size (28, 15);
        this.label3.TabIndex = 22;
        this.label3.Text = StringTable.wd(1285538605);
        // 
        // SettingsForm2
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF (7F, 15F);
        // Font scaling against the 7 by 15 base resizes the controls when the system font differs.
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size (426, 91);
        this.Controls.Add (this.label3);
        this.Controls.Add (this.timePicker);
        this.Controls.Add (this.label2);
        this.Controls.Add (this.label1);
        this.Controls.Add (this.modeBox);
        this.Controls.Add (this.sectionLabel);
        this.Controls.Add (this.toolStrip);
        this.Font = new System.Drawing.Font (StringTable.wd(1285507347), 9F);
        // A fixed border and no maximize or minimize box keep the 426 by 91 client size.
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
        this.Icon = ((System.Drawing.Icon)(resources.GetObject (StringTable.wd(1285512641))));
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = StringTable.wd(1285538643);
        // The dialog stays out of the taskbar and opens centered on its parent.
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = StringTable.wd(1285538634);
        // Load runs LoadValues before the form is first shown, so SetSettings must be called
        // before Show or ShowDialog.
        this.Load += new System.EventHandler (FormLoad);
        this.toolStrip.ResumeLayout (false);
        this.toolStrip.PerformLayout ();
        this.ResumeLayout (false);
        this.PerformLayout ();
    }
}
