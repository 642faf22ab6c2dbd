using evmetor.Languages;

using System;
using System.ComponentModel;
using System.Windows.Forms;

/// <summary>
/// This form shows the information about the program.
/// </summary>
internal sealed class AboutForm : Form
{
    private System.ComponentModel.IContainer components;
    private ToolStrip tsMain;
    private ToolStripButton tsbOk;
    private PictureBox pbIcon;
    private Label lblVersion;
    private Label lblAssembly;
    private Divider lcsHr1;
    private Label lblHomePageDescription;
    private Divider lcsHr2;
    private PictureBox pbGnu;
    private Label lblLicense;
    private LinkLabel llWebSite;
    private LinkLabel llMail;
    private Label lblMailDescription;
    private LinkLabel llLicense;
    private ToolStripButton tsbProjectPage;

    /// <summary>
    /// Model must be assigned before the window is shown, because loading, the mail link and the
    /// licence display all read Model.ProgramSettings and a null Model throws there.
    /// </summary>
    private AppModel _model;

    /// <summary>
    /// Constructor initiates the designer-generated program structure.
    /// </summary>
    public AboutForm()
    {
        this.InitializeComponent();
    }


    /// <summary>
    /// Gets or sets the model of this window.
    /// </summary>
    /// <value>The model.</value>
    public AppModel Model
    {
        get { return this._model; }
        set { this._model = value; }
    }


    /// <summary>
    /// This method writes the given informations to the form.
    /// </summary>
    private void _FillInfos()
    {
        // Runs from the Load event, so both labels show their designer text until the window is
        // loaded.
        this.lblVersion.Text = this.Model.ProgramSettings.AssemblyVersion;
        this.lblAssembly.Text = Strings.Form_About_Copyright + this.Model.ProgramSettings.AssemblyCopyright;
    }


    /// <summary>
    /// This method is executed when this window is loaded.
    /// </summary>
    /// <param name="sender">The object which started this event.</param>
    /// <param name="e">The event informations.</param>
    private void _OnLoad(object sender, System.EventArgs e)
    {
        this._FillInfos();
    }


    /// <summary>
    /// This method is executed when the user clicks the back button.
    /// </summary>
    /// <param name="sender">The object which started this event.</param>
    /// <param name="e">The event informations.</param>
    private void _OnOk(object sender, System.EventArgs e)
    {
        this._TryClose();
    }

    /// <summary>
    /// Tries to close this window.
    /// </summary>
    private void _TryClose()
    {
        // On a modal form, any DialogResult other than None closes it, so this path always hands
        // Cancel to the caller.
        this.DialogResult = DialogResult.Cancel;
    }

    /// <summary>
    /// This method is executed when the user presses a key inside this window.
    /// </summary>
    /// <param name="sender">The object which started this event.</param>
    /// <param name="e">The event informations.</param>
    private void _OnKeyDown(object sender, KeyEventArgs e)
    {
        // If the user presses the Enter-key, the window is closed.
        if (e.KeyValue == (int) Keys.Enter)
        {
            // Enter and Escape both go through the Back button, so every way of closing shares the
            // same handler.
            this.tsbOk.PerformClick();
        }

        // ESC-Taste gedrückt wurde, schließen wir uns.
        if (e.KeyValue == (int) Keys.Escape)
        {
            this.tsbOk.PerformClick();
        }
    }

    /// <summary>
    /// Opens the EvmeTor project webpage.
    /// </summary>
    /// <param name="sender">The object which started this event.</param>
    /// <param name="e">The event informations.</param>
    private void __OnWebSiteClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        this._OpenProjectPage();
    }

    /// <summary>
    /// Opens the EvmeTor project webpage.
    /// </summary>
    private void _OpenProjectPage()
    {
        // Exceptions from Process.Start, such as having no registered handler for the target, are
        // not caught here and reach the click handler.
        System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
        // With shell execution the target text is opened by its registered handler instead of
        // being started as an executable.
        psi.UseShellExecute = true;
        psi.FileName = Strings.Form_About_WebPage;
        System.Diagnostics.Process.Start(psi);
    }

    /// <summary>
    /// Opens the EvmeTor project webpage. Delegated from clicks on the license image.
    /// </summary>
    /// <param name="sender">The object which started this event.</param>
    /// <param name="e">The event informations.</param>
    private void __OnProjectPageItem(object sender, EventArgs e)
    {
        this._OpenProjectPage();
    }

    /// <summary>
    /// Opens the mail application to write a mail to the project.
    /// </summary>
    /// <param name="sender">The object which started this event.</param>
    /// <param name="e">The event informations.</param>
    private void __OnMailToClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        this._MailTo();
    }

    /// <summary>
    /// Opens the mail application to write a mail to the project.
    /// </summary>
    private void _MailTo()
    {
        System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
        psi.UseShellExecute = true;
        psi.FileName = string.Format(Strings.Form_About_MailTo, this.llMail.Text, this.Model.ProgramSettings.AssemblyVersion, this.Model.ProgramSettings.AssemblyCopyright);
        System.Diagnostics.Process.Start(psi);
    }

    /// <summary>
    /// Opens the link of the license label.
    /// </summary>
    /// <param name="sender">The object which started this event.</param>
    /// <param name="e">The event informations.</param>
    private void __OnLicenseLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        this._OpenLicenseLink();
    }

    /// <summary>
    /// Opens the link of the license label: the license text.
    /// </summary>
    private void _OpenLicenseLink()
    {
        this._DisplayGnuLicense();
    }

    /// <summary>
    /// Displays the GNU license.
    /// </summary>
    /// <param name="sender">The object which started this event.</param>
    /// <param name="e">The event informations.</param>
    private void __OnGnuLicenseClicked(object sender, EventArgs e)
    {
        this._DisplayGnuLicense();
    }

    /// <summary>
    /// Displays the GNU license.
    /// </summary>
    private void _DisplayGnuLicense()
    {
        // The builder starts with the licence resource, and AppendLine adds one
        // Environment.NewLine at its end.
        System.Text.StringBuilder licenseText = new System.Text.StringBuilder(Strings.Form_About_GNU);

        licenseText.AppendLine();

        this.Model.ProgramSettings.ShowUserMessageWindow(licenseText.ToString(), false);
    }

    /// <summary>
    /// Unwinds all resources used by this window.
    /// </summary>
    /// <param name="disposing">Determines whether all resources were freed.</param>
    protected override void Dispose(bool disposing)
    {
        // Owned components are released only on an explicit Dispose and not when called from the
        // finalizer.
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }


    /// <summary>
    /// This method initializes all controls of this window.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutForm));
        tsMain = new System.Windows.Forms.ToolStrip();
        tsbOk = new System.Windows.Forms.ToolStripButton();
        pbIcon = new System.Windows.Forms.PictureBox();
        lblVersion = new System.Windows.Forms.Label();
        lblAssembly = new System.Windows.Forms.Label();
        lblHomePageDescription = new System.Windows.Forms.Label();
        pbGnu = new System.Windows.Forms.PictureBox();
        lblLicense = new System.Windows.Forms.Label();
        llWebSite = new System.Windows.Forms.LinkLabel();
        llMail = new System.Windows.Forms.LinkLabel();
        lblMailDescription = new System.Windows.Forms.Label();
        llLicense = new System.Windows.Forms.LinkLabel();
        lcsHr2 = new Divider();
        lcsHr1 = new Divider();
        tsbProjectPage = new System.Windows.Forms.ToolStripButton();
        tsMain.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.pbIcon)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.pbGnu)).BeginInit();
        this.SuspendLayout();
        this.tsMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbOk,
            this.tsbProjectPage});
        this.tsMain.Location = new System.Drawing.Point(0, 0);
        this.tsMain.Name = "tsMain";
        this.tsMain.Size = new System.Drawing.Size(384, 25);
        this.tsMain.TabIndex = 2;
        this.tsMain.Text = "toolStrip1";
        // 
        // tsbOk
        // 
        this.tsbOk.Image = ((System.Drawing.Image)(resources.GetObject("tsbOk.Image")));
        this.tsbOk.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.tsbOk.Name = "tsbOk";
        this.tsbOk.Size = new System.Drawing.Size(57, 22);
        this.tsbOk.Text = "Back";
        this.tsbOk.Click += new System.EventHandler(this._OnOk);
        // 
        // pbIcon
        // 
        this.pbIcon.Image = ((System.Drawing.Image)(resources.GetObject("pbIcon.Image")));
        this.pbIcon.Location = new System.Drawing.Point(12, 36);
        this.pbIcon.Name = "pbIcon";
        this.pbIcon.Size = new System.Drawing.Size(48, 48);
        this.pbIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
        this.pbIcon.TabIndex = 3;
        this.pbIcon.TabStop = false;
        // 
        // lblVersion
        // 
        this.lblVersion.AutoSize = true;
        this.lblVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
        this.lblVersion.ForeColor = System.Drawing.Color.SteelBlue;
        this.lblVersion.Location = new System.Drawing.Point(72, 36);
        this.lblVersion.Name = "lblVersion";
        this.lblVersion.Size = new System.Drawing.Size(28, 15);
        this.lblVersion.TabIndex = 4;
        this.lblVersion.Text = "label1";
        // 
        // lblAssembly
        // 
        this.lblAssembly.AutoSize = true;
        this.lblAssembly.Location = new System.Drawing.Point(72, 52);
        this.lblAssembly.Name = "lblAssembly";
        this.lblAssembly.Size = new System.Drawing.Size(22, 15);
        this.lblAssembly.TabIndex = 5;
        this.lblAssembly.Text = "label1";
        // 
        // lblHomePageDescription
        // 
        this.lblHomePageDescription.AutoSize = true;
        this.lblHomePageDescription.Location = new System.Drawing.Point(72, 68);
        this.lblHomePageDescription.Name = "lblHomePageDescription";
        this.lblHomePageDescription.Size = new System.Drawing.Size(206, 15);
        this.lblHomePageDescription.TabIndex = 9;
        this.lblHomePageDescription.Text = "EvmeTor is a free and open source project.";
        // 
        // pbGnu
        // 
        this.pbGnu.Cursor = System.Windows.Forms.Cursors.Hand;
        this.pbGnu.Image = ((System.Drawing.Image)(resources.GetObject("pbGnu.Image")));
        this.pbGnu.Location = new System.Drawing.Point(14, 162);
        this.pbGnu.Name = "pbGnu";
        this.pbGnu.Size = new System.Drawing.Size(356, 234);
        this.pbGnu.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
        this.pbGnu.TabIndex = 13;
        this.pbGnu.TabStop = false;
        this.pbGnu.Click += new System.EventHandler(this.__OnProjectPageItem);
        // 
        // lblLicense
        // 
        this.lblLicense.AutoSize = true;
        this.lblLicense.Location = new System.Drawing.Point(12, 406);
        this.lblLicense.Name = "lblLicense";
        this.lblLicense.Size = new System.Drawing.Size(260, 15);
        this.lblLicense.TabIndex = 14;
        this.lblLicense.Text = "Licensed under the GPLv3, provided by";
        // 
        // llWebSite
        // 
        this.llWebSite.AutoSize = true;
        this.llWebSite.Location = new System.Drawing.Point(269, 406);
        this.llWebSite.Name = "llWebSite";
        this.llWebSite.Size = new System.Drawing.Size(75, 15);
        this.llWebSite.TabIndex = 15;
        this.llWebSite.TabStop = true;
        this.llWebSite.Text = "www.project.example";
        this.llWebSite.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.__OnWebSiteClicked);
        // 
        // llMail
        // 
        this.llMail.AutoSize = true;
        this.llMail.Location = new System.Drawing.Point(122, 112);
        this.llMail.Name = "llMail";
        this.llMail.Size = new System.Drawing.Size(124, 15);
        this.llMail.TabIndex = 16;
        this.llMail.TabStop = true;
        this.llMail.Text = "team@project.example";
        this.llMail.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.__OnMailToClicked);
        // 
        // lblMailDescription
        // 
        this.lblMailDescription.AutoSize = true;
        this.lblMailDescription.Location = new System.Drawing.Point(12, 112);
        this.lblMailDescription.Name = "lblMailDescription";
        this.lblMailDescription.Size = new System.Drawing.Size(111, 15);
        this.lblMailDescription.TabIndex = 17;
        this.lblMailDescription.Text = "Write a mail to the team:";
        // 
        // llLicense
        // 
        this.llLicense.AutoSize = true;
        this.llLicense.Location = new System.Drawing.Point(12, 128);
        this.llLicense.Name = "llLicense";
        this.llLicense.Size = new System.Drawing.Size(169, 15);
        this.llLicense.TabIndex = 18;
        this.llLicense.TabStop = true;
        this.llLicense.Text = "Display the GNU license text here.";
        this.llLicense.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.__OnLicenseLinkClicked);
        // 
        // lcsHr2
        // 
        this.lcsHr2.LineStyle = LineStyle.Solid;
        this.lcsHr2.BorderStyle = BevelStyle.Raised;
        this.lcsHr2.LineColor = System.Drawing.SystemColors.ButtonHighlight;
        this.lcsHr2.Location = new System.Drawing.Point(12, 160);
        this.lcsHr2.Name = "lcsHr2";
        this.lcsHr2.ShadowColor = System.Drawing.SystemColors.ButtonShadow;
        this.lcsHr2.Size = new System.Drawing.Size(360, 238);
        this.lcsHr2.TabIndex = 12;
        this.lcsHr2.Text = "lcsHr2";
        // 
        // lcsHr1
        // 
        this.lcsHr1.LineStyle = LineStyle.Solid;
        this.lcsHr1.BorderStyle = BevelStyle.Raised;
        this.lcsHr1.LineColor = System.Drawing.SystemColors.ButtonHighlight;
        this.lcsHr1.Location = new System.Drawing.Point(12, 96);
        this.lcsHr1.Name = "lcsHr1";
        this.lcsHr1.ShadowColor = System.Drawing.SystemColors.ButtonShadow;
        this.lcsHr1.Size = new System.Drawing.Size(360, 3);
        this.lcsHr1.TabIndex = 8;
        this.lcsHr1.Text = "lcsHr1";
        // 
        // tsbProjectPage
        // 
        this.tsbProjectPage.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
        this.tsbProjectPage.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
        this.tsbProjectPage.Image = ((System.Drawing.Image)(resources.GetObject("tsbProjectPage.Image")));
        this.tsbProjectPage.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.tsbProjectPage.Name = "tsbProjectPage";
        this.tsbProjectPage.Size = new System.Drawing.Size(48, 22);
        this.tsbProjectPage.Text = "Project";
        this.tsbProjectPage.Click += new System.EventHandler(this.__OnProjectPageItem);
        // 
        // AboutForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(384, 432);
        this.Controls.Add(this.llLicense);
        this.Controls.Add(this.lblMailDescription);
        this.Controls.Add(this.llMail);
        this.Controls.Add(this.llWebSite);
        this.Controls.Add(this.lblLicense);
        this.Controls.Add(this.pbGnu);
        this.Controls.Add(this.lcsHr2);
        this.Controls.Add(this.lblHomePageDescription);
        this.Controls.Add(this.lcsHr1);
        this.Controls.Add(this.lblAssembly);
        this.Controls.Add(this.lblVersion);
        this.Controls.Add(this.pbIcon);
        this.Controls.Add(this.tsMain);
        this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
        this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "AboutForm";
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "About";
        this.Load += new System.EventHandler(this._OnLoad);
        this.KeyDown += new System.Windows.Forms.KeyEventHandler(this._OnKeyDown);
        this.KeyPreview = true;
        this.tsMain.ResumeLayout(false);
        this.tsMain.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.pbIcon)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.pbGnu)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
