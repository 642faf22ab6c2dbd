/*
 * Holds a column name, its lower-cased copy as SearchName, and three category roles, built per
 * entry by RecordGateway.ReadRecords; a null name throws on ToLower.
 */
using System;

public sealed class ColumnInfo {
    public readonly string Name;
    public readonly string SearchName;
    public readonly Category PrimaryRole;
    public readonly Category SecondaryRole;
    public readonly Category TertiaryRole;
    public ColumnInfo(string name, Category primaryRole, Category secondaryRole, Category tertiaryRole) {
        Name = name;
        SearchName = name.ToLower();
        PrimaryRole = primaryRole;
        SecondaryRole = secondaryRole;
        TertiaryRole = tertiaryRole;
    }
}
