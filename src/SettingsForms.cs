/*
 * Builds dialogs of labelled fields by reflection and writes the edited values back on OK.
 * FieldsDialog keeps a two-column table and a name-to-control map. AddField picks a control from
 * the value's type, and ReadField turns that control back into a value. SettingsForm takes
 * PreferenceSet properties, and SettingsForm3 takes ReportExporter's parameterless Get methods
 * that have a matching Set. SetOptions or SetSettings must run first, because they store the
 * target object and fill the table that Accept later reads back by field name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

/// <summary>A dialog of labelled fields, one control per value type.</summary>
internal class FieldsDialog : OkCancelDialog
{
    private readonly TableLayoutPanel table;
    protected readonly Dictionary<string, Control> Fields = new Dictionary<string, Control>();

    /// <summary>
    /// The one table is handed to the base dialog as its content and also kept for AddField, so the
    /// same instance serves both.
    /// </summary>
    public FieldsDialog() : this(new TableLayoutPanel { ColumnCount = 2, AutoScroll = true }) { }
    private FieldsDialog(TableLayoutPanel table) : base(table, new Size(520, 560)) { this.table = table; }

    protected void AddField(string name, Type type, object value)
    {
        Control control;
        // The casts need the value's runtime type to match type, so a null or differently typed
        // value throws here.
        if (type == typeof(bool)) control = new CheckBox { Checked = (bool)value };
        else if (type == typeof(DateTime)) control = new DateTimePicker { Value = (DateTime)value };
        else if (type.IsEnum)
        {
            ComboBox box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            // Values pass through int and Distinct, so names that share one value give a single
            // item: an enum with A = 0, B = 0 and C = 1 lists two entries.
            foreach (object item in Enum.GetValues(type).Cast<object>().Select(Convert.ToInt32).Distinct()) box.Items.Add(Enum.ToObject(type, item));
            // Boxed enum values compare by value, so the current value is preselected.
            box.SelectedItem = value;
            control = box;
        }
        else control = new TextBox { Text = Convert.ToString(value), Width = 280 };
        // The label goes first and then the control, so with two columns each field fills one row,
        // and a field's control always directly follows its label.
        table.Controls.Add(new Label { Text = name, AutoSize = true });
        table.Controls.Add(control);
        // A repeated name replaces the map entry, but both controls stay in the table.
        Fields[name] = control;
    }

    protected object ReadField(string name)
    {
        Control control = Fields[name];
        if (control is CheckBox) return ((CheckBox)control).Checked;
        if (control is DateTimePicker) return ((DateTimePicker)control).Value;
        // SelectedItem is null when no item is selected.
        if (control is ComboBox) return ((ComboBox)control).SelectedItem;
        // Text boxes and any other control give their raw text, unconverted.
        return control.Text;
    }

}

/// <summary>Options: a choice for each column setting, and AutoStart.</summary>
internal sealed class SettingsForm : FieldsDialog
{
    private PreferenceSet options;

    public void SetOptions(PreferenceSet value)
    {
        options = value;
        Text = "Options";
        // property.Name is both the label and the key that Accept later passes to ReadField.
        foreach (PropertyInfo property in Editable()) AddField(property.Name, property.PropertyType, property.GetValue(options));
    }

    private static IEnumerable<PropertyInfo> Editable()
    {
        // SetOptions and Accept both call this, so the properties that are shown are the ones
        // written back.
        return typeof(PreferenceSet).GetProperties().Where(p => p.PropertyType == typeof(ChoiceIndex) || p.Name == "AutoStart");
    }

    protected override bool Accept()
    {
        // SetValue receives the control's value exactly as ReadField gives it.
        foreach (PropertyInfo property in Editable()) property.SetValue(options, ReadField(property.Name));
        return true;
    }
}

/// <summary>Report settings: a control for each setting that ReportExporter.LoadSettings reads.</summary>
internal sealed class SettingsForm3 : FieldsDialog
{
    /// <summary>
    /// Only getters that return one of these types are offered; string fields come back from their
    /// text box unchanged, so no parsing step is needed.
    /// </summary>
    private static readonly Type[] Kinds = { typeof(bool), typeof(string), typeof(DateTime), typeof(ModeKind) };
    /// <summary>
    /// These names are left out even when they have both a getter and a setter; IsCompleted is
    /// instead set to true on OK.
    /// </summary>
    private static readonly string[] Skipped = { "Manual", "HasRecords", "IsCompleted" };
    private ReportExporter exporter;

    public void SetSettings(ReportExporter value)
    {
        exporter = value;
        Text = "Report settings";
        // Substring(3) drops the Get prefix, so GetSourceFilter becomes the field SourceFilter,
        // and Accept builds the Set name from the same remainder.
        foreach (MethodInfo getter in Settings()) AddField(getter.Name.Substring(3), getter.ReturnType, getter.Invoke(exporter, null));
    }

    private static IEnumerable<MethodInfo> Settings()
    {
        // A method qualifies only if it is public, is named Get followed by a name, takes no
        // parameters, returns a type in Kinds, is not in Skipped and has a public Set method with
        // the same remainder.
        return typeof(ReportExporter).GetMethods().Where(m => m.Name.StartsWith("Get") && m.GetParameters().Length == 0 && Kinds.Contains(m.ReturnType)
            && !Skipped.Contains(m.Name.Substring(3)) && typeof(ReportExporter).GetMethod("Set" + m.Name.Substring(3)) != null);
    }

    /// <summary>OK keeps the values and asks for them to be saved.</summary>
    protected override bool Accept()
    {
        // Each setter gets one argument, the value of the control that has the same name.
        foreach (MethodInfo getter in Settings()) typeof(ReportExporter).GetMethod("Set" + getter.Name.Substring(3)).Invoke(exporter, new[] { ReadField(getter.Name.Substring(3)) });
        // This runs after every field has been written, so the flag follows the new values.
        exporter.SetIsCompleted(true);
        return true;
    }
}
