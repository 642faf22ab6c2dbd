using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// A flat list of filter tokens (parens, commas, operators and arguments) kept in order. ToSql
/// renders it as condition text, and RecordGateway sends it token by token.
/// </summary>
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

    public void AddArgument(string e, FilterKind p, Condition v) {
        this.Add(new ArgumentItem(e, p, v));
    }

    public void AddArgumentList(string e, FilterKind p, ConditionList v) {
        this.Add(new ArgumentItem(e, p, v));
    }

    /// <summary>
    /// Tokens of any other kind add nothing.
    /// </summary>
    public string ToSql() {
        StringBuilder sb = new StringBuilder();
        foreach (ArgumentItem em in this) {
            switch (em.adx) {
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
            // Each argument starts with its name between two table strings. A filter kind without
            // a case below adds nothing after that.
            sb.Append(StringTable.wd(1285508581) + em.ady + StringTable.wd(1285508589));
            FilterKind p = em.adz;
            switch (p) {
                default:
                continue;
                case FilterKind.Equal:
                // Comparison filters use only the first value. An empty value list throws
                // ArgumentOutOfRangeException.
                sb.Append(StringTable.wd(1285508117) + em.aea[0].ToSqlLiteral());
                continue;
                case FilterKind.NotEqual:
                sb.Append(StringTable.wd(1285508125) + em.aea[0].ToSqlLiteral());
                continue;
                case FilterKind.Less:
                sb.Append(StringTable.wd(1285508100) + em.aea[0].ToSqlLiteral());
                continue;
                case FilterKind.LessOrEqual:
                sb.Append(StringTable.wd(1285508108) + em.aea[0].ToSqlLiteral());
                continue;
                case FilterKind.Greater:
                sb.Append(StringTable.wd(1285508147) + em.aea[0].ToSqlLiteral());
                continue;
                case FilterKind.GreaterOrEqual:
                sb.Append(StringTable.wd(1285508155) + em.aea[0].ToSqlLiteral());
                continue;
                case FilterKind.StartsWith:
                case FilterKind.NotStartsWith:
                case FilterKind.EndsWith:
                case FilterKind.NotEndsWith:
                case FilterKind.Contains:
                case FilterKind.NotContains:
                // The negated forms add one shared table string before the pattern text.
                if (p == FilterKind.NotStartsWith || p == FilterKind.NotEndsWith || p == FilterKind.NotContains) {
                    sb.Append(StringTable.wd(1285508130));
                }
                sb.Append(StringTable.wd(1285508183));
                // The wildcards are placed so that StartsWith gives abc%, EndsWith gives %abc and
                // Contains gives %abc%.
                if (p == FilterKind.EndsWith || p == FilterKind.NotEndsWith || p == FilterKind.Contains || p == FilterKind.NotContains) {
                    sb.Append('%');
                }
                string pattern = em.aea[0].AsString();
                // Single quotes are doubled, so O'Brien becomes O''Brien. A null pattern adds
                // nothing.
                sb.Append(pattern == null ? null : pattern.Replace("'", "''"));
                if (p == FilterKind.StartsWith || p == FilterKind.NotStartsWith || p == FilterKind.Contains || p == FilterKind.NotContains) {
                    sb.Append('%');
                }
                sb.Append('\'');
                continue;
                case FilterKind.In:
                case FilterKind.NotIn:
                if (p == FilterKind.NotIn) {
                    sb.Append(StringTable.wd(1285508130));
                }
                sb.Append(StringTable.wd(1285508185));
                // Values are separated by commas with no spaces. An empty list leaves nothing
                // between the opening text and ')'.
                for (int i = 0; i < em.aea.Count; i++) {
                    if (i != 0) {
                        sb.Append(',');
                    }
                    sb.Append(em.aea[i].ToSqlLiteral());
                }
                sb.Append(')');
                continue;
                case FilterKind.Between:
                case FilterKind.NotBetween:
                if (p == FilterKind.NotBetween) {
                    sb.Append(StringTable.wd(1285508130));
                }
                // Only the first two values are used. Fewer than two throws
                // ArgumentOutOfRangeException.
                sb.Append(StringTable.wd(1285508174) + em.aea[0].ToSqlLiteral() + StringTable.wd(1285508556) + em.aea[1].ToSqlLiteral());
                continue;
            }
        }
        return sb.ToString();
    }
}
