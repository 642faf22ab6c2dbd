using System.Collections.Generic;

/// <summary>
/// Items are written in list order, each as a name followed by a direction byte.
/// </summary>
public sealed class ParameterList : List<ParamItem> {
    public void AddParameter (string name, SortDirection direction) {
        this.Add (new ParamItem (name, direction));
    }
}
