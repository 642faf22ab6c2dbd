/*
 * Small Windows Forms pieces: two self-drawn controls, the About window's model and settings, and
 * a dialog base that wraps one body control with OK and Cancel. OkCancelDialog stays open until
 * its overridable Accept agrees, and GridDialog uses that hook to commit a pending grid edit
 * first.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

/// <summary>A horizontal rule: a line and its shadow below it.</summary>
internal sealed class Divider : Control
{
    public LineStyle LineStyle { get; set; }
    public BevelStyle BorderStyle { get; set; }
    public Color LineColor { get; set; }
    public Color ShadowColor { get; set; }

    protected override void OnPaint(PaintEventArgs e)
    {
        if (LineStyle == LineStyle.None) return;
        // Raised swaps the pens, putting the shadow colour on top and the line colour below.
        bool raised = BorderStyle == BevelStyle.Raised;
        using (Pen top = new Pen(raised ? ShadowColor : LineColor))
        using (Pen bottom = new Pen(raised ? LineColor : ShadowColor))
        {
            top.DashStyle = bottom.DashStyle = LineStyle == LineStyle.Dashed ? System.Drawing.Drawing2D.DashStyle.Dash : System.Drawing.Drawing2D.DashStyle.Solid;
            // Only the top two pixel rows are drawn, at y 0 and 1.
            e.Graphics.DrawLine(top, 0, 0, Width, 0);
            e.Graphics.DrawLine(bottom, 0, 1, Width, 1);
        }
    }
}

/// <summary>A section caption with a line in its accent colour; highlighted, it is bold.</summary>
internal sealed class SectionLabel : Label
{
    private Color accent = Color.SteelBlue;

    public void SetAccentColor(Color color) { accent = color; Invalidate(); }
    /// <summary>
    /// A new font from the current one keeps its family and size and changes only the style.
    /// </summary>
    public void SetHighlighted(bool value) { Font = new Font(Font, value ? FontStyle.Bold : FontStyle.Regular); }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        using (Pen pen = new Pen(accent)) e.Graphics.DrawLine(pen, 0, Height - 1, Width, Height - 1);
    }
}

/// <summary>What the About window shows of the program.</summary>
internal sealed class AppModel
{
    public ProgramSettings ProgramSettings { get; set; }
}

internal sealed class ProgramSettings
{
    private readonly AppHost host;
    public ProgramSettings(AppHost host) { this.host = host; }

    public string AssemblyVersion { get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }
    public string AssemblyCopyright { get { return Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyCopyrightAttribute>().Copyright; } }

    public void ShowUserMessageWindow(string text, bool fromWorker) { host.ShowInformation(text, fromWorker); }
}

/// <summary>A dialog of one body control with OK and Cancel; OK closes it when Accept agrees.</summary>
internal class OkCancelDialog : Form
{
    protected readonly Button okButton = new Button { Text = "OK", AutoSize = true };
    protected readonly Button cancelButton = new Button { Text = "Cancel", AutoSize = true, DialogResult = DialogResult.Cancel };

    public OkCancelDialog(Control body, Size size)
    {
        FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
        // OK has no DialogResult of its own; the form's result is set, closing a modal dialog,
        // only when Accept returns true, so false keeps it open with the input intact.
        okButton.Click += (s, e) => { if (Accept()) DialogResult = DialogResult.OK; };
        // In right-to-left flow the first-added Cancel sits at the right edge, with OK to its
        // left.
        buttons.Controls.Add(cancelButton);
        buttons.Controls.Add(okButton);
        body.Dock = DockStyle.Fill;
        // The filled body is added before the bottom bar, so it takes only the space the bar
        // leaves.
        Controls.Add(body);
        Controls.Add(buttons);
        AcceptButton = okButton;
        CancelButton = cancelButton;
        Size = size;
        StartPosition = FormStartPosition.CenterParent;
        ShowInTaskbar = false;
    }

    protected virtual bool Accept() { return true; }
}

/// <summary>A dialog of one grid with OK and Cancel.</summary>
internal class GridDialog : OkCancelDialog
{
    protected readonly DataGridView grid;

    public GridDialog() : this(new DataGridView { SelectionMode = DataGridViewSelectionMode.FullRowSelect }) { }
    private GridDialog(DataGridView grid) : base(grid, new Size(560, 380)) { this.grid = grid; }

    /// <summary>
    /// EndEdit commits a cell still in edit, so its value is in the grid's data when the dialog
    /// closes.
    /// </summary>
    protected override bool Accept() { grid.EndEdit(); return true; }
}
