/*
 * Collects a flat sequence of filter tokens (parentheses, commas, operators and named arguments
 * with a filter kind and condition values) and renders it as SQL text. The Add methods only append
 * and check nothing, so callers must add items in a valid order. ToSql writes items in list order,
 * and RecordGateway serializes the same list item by item, so both outputs mirror the order of the
 * Add calls.
 */
using System;
using System.Collections.Generic;
using System.Text;

public sealed class ArgumentList : List<ArgumentItem> {
    public void AddOpenParen() {
        this.Add(new ArgumentItem(ArgumentKind.OpenParen));
    }

    public void AddCloseParen() {
        this.Add(new ArgumentItem(ArgumentKind.CloseParen));
    }

    public void AddComma() {
        this.Add(new ArgumentItem(ArgumentKind.Comma));
    }

    public void AddOperator() {
        this.Add(new ArgumentItem(ArgumentKind.Operator));
    }

    public void AddArgument(string name, FilterKind filter, Condition value) {
        this.Add(new ArgumentItem(name, filter, value));
    }

    public void AddArgumentList(string name, FilterKind filter, ConditionList values) {
        this.Add(new ArgumentItem(name, filter, values));
    }

    public string ToSql() {
        StringBuilder sb = new StringBuilder();
        foreach (ArgumentItem item in this) {
            // Structural items append their fixed text and continue to the next item. Only
            // Argument breaks out of the switch to reach the rendering below, and any other kind
            // adds nothing.
            switch (item.Kind) {
                default:
                continue;
                case ArgumentKind.OpenParen:
                sb.Append('(');
                continue;
                case ArgumentKind.CloseParen:
                sb.Append(')');
                continue;
                case ArgumentKind.Comma:
                sb.Append(StringTable.wd(1285508556));
                continue;
                case ArgumentKind.Operator:
                sb.Append(StringTable.wd(1285508592));
                continue;
                case ArgumentKind.Argument:
                break;
            }
            // Each argument begins with its name wrapped in two StringTable pieces. An argument
            // whose filter has no case below gets only this part.
            sb.Append(StringTable.wd(1285508581) + item.Name + StringTable.wd(1285508589));
            // Comparison and pattern filters read Values[0], Between reads Values[0] and
            // Values[1], and In reads every entry, so each list needs at least that many values.
            FilterKind filter = item.Filter;
            switch (filter) {
                default:
                continue;
                case FilterKind.Equal:
                sb.Append(StringTable.wd(1285508117) + item.Values[0].ToSqlLiteral());
                continue;
                case FilterKind.NotEqual:
                sb.Append(StringTable.wd(1285508125) + item.Values[0].ToSqlLiteral());
                continue;
                case FilterKind.Less:
                sb.Append(StringTable.wd(1285508100) + item.Values[0].ToSqlLiteral());
                continue;
                case FilterKind.LessOrEqual:
                sb.Append(StringTable.wd(1285508108) + item.Values[0].ToSqlLiteral());
                continue;
                case FilterKind.Greater:
                sb.Append(StringTable.wd(1285508147) + item.Values[0].ToSqlLiteral());
                continue;
                case FilterKind.GreaterOrEqual:
                sb.Append(StringTable.wd(1285508155) + item.Values[0].ToSqlLiteral());
                continue;
                case FilterKind.StartsWith:
                case FilterKind.NotStartsWith:
                case FilterKind.EndsWith:
                case FilterKind.NotEndsWith:
                case FilterKind.Contains:
                case FilterKind.NotContains:
                // Negated pattern kinds first append the same StringTable text that NotIn and
                // NotBetween use.
                if (filter == FilterKind.NotStartsWith || filter == FilterKind.NotEndsWith || filter == FilterKind.NotContains) {
                    sb.Append(StringTable.wd(1285508130));
                }
                sb.Append(StringTable.wd(1285508183));
                // A % goes before the pattern for EndsWith and Contains, and after it for
                // StartsWith and Contains, with each negated kind matching its positive one. For
                // example, Contains with O'Brien yields %O''Brien% followed by a single quote.
                if (filter == FilterKind.EndsWith || filter == FilterKind.NotEndsWith || filter == FilterKind.Contains || filter == FilterKind.NotContains) {
                    sb.Append('%');
                }
                string pattern = item.Values[0].AsString();
                // Single quotes are doubled, which is the SQL escape for a quote. A null pattern
                // appends nothing, leaving only the wildcards.
                sb.Append(pattern == null ? null : pattern.Replace("'", "''"));
                if (filter == FilterKind.StartsWith || filter == FilterKind.NotStartsWith || filter == FilterKind.Contains || filter == FilterKind.NotContains) {
                    sb.Append('%');
                }
                sb.Append('\'');
                continue;
                case FilterKind.In:
                case FilterKind.NotIn:
                if (filter == FilterKind.NotIn) {
                    sb.Append(StringTable.wd(1285508130));
                }
                sb.Append(StringTable.wd(1285508185));
                // Values are joined with commas and no spaces before the closing parenthesis. An
                // empty list writes nothing between the StringTable text and that parenthesis.
                for (int i = 0; i < item.Values.Count; i++) {
                    if (i != 0) {
                        sb.Append(',');
                    }
                    sb.Append(item.Values[i].ToSqlLiteral());
                }
                sb.Append(')');
                continue;
                case FilterKind.Between:
                case FilterKind.NotBetween:
                if (filter == FilterKind.NotBetween) {
                    sb.Append(StringTable.wd(1285508130));
                }
                // The two bounds are separated by the same StringTable text that the Comma item
                // writes.
                sb.Append(StringTable.wd(1285508174) + item.Values[0].ToSqlLiteral() + StringTable.wd(1285508556) + item.Values[1].ToSqlLiteral());
                continue;
            }
        }
        return sb.ToString();
    }
}
