using System.Collections.Generic;

/// <summary>
/// Items are written in list order, each as a name followed by a type byte.
/// </summary>
public sealed class ParameterList : List<ParamItem> {
    public void AddParameter (string s, Criteria type) {
        this.Add (new ParamItem (s, type));
    }
}
