using System.Collections.Generic;

public sealed class EntryList : List<ClauseItem>
{
	/// <summary>
	/// Appends one ClauseItem built from the given name and condition.
	/// </summary>
	public void AddEntry(string name, Condition condition)
	{
		Add(new ClauseItem(name, condition));
	}
}
