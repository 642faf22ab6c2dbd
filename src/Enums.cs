/// <summary>
/// Column choices of the Options dialog; First to Ninth name the same values by position.
/// </summary>
public enum ChoiceIndex
{
    None = 0,
    Subject = 1, Sender, Category, Body, Reference, Note, LinkedCode, LinkedBody, LinkedSubject, Contact, Address, Location,
    First = 1, Second, Third, Fourth, Fifth, Sixth, Seventh, Eighth, Ninth
}

public enum ImportMode { bvc, bvm, bvh, bww, bvv, First, Second, Third, DataSource, Custom }

public enum SetupMode { Setup, Update, Verify, Remove }

public enum ModeKind { Immediate, Scheduled, Week, Month }

public enum ModeTarget { Immediate, Scheduled }

public enum Category : byte { None, Text, Number, Date, Flag }

public enum NltHelper { Default, Alternate }

public enum FilterKind : byte { None, Equal, NotEqual, Less, LessOrEqual, Greater, GreaterOrEqual, StartsWith, NotStartsWith, EndsWith, NotEndsWith, Contains, NotContains, In, NotIn, Between, NotBetween }

public enum ArgumentKind : byte { Argument, OpenParen, CloseParen, Comma, Operator }

public enum SortDirection : byte { Ascending, Descending }

public enum ParamKind : byte { Null, String, Int32, Int64, Int16, Byte, Boolean, Double, DateTime, UInt32, Binary }

public enum Page : byte { None, First, Second, Third }

public enum CheckResult { NotAvailable = 0, Available = 1 }

public enum ConnectionKind { Smtp, Program }

public enum ReportStage { Primary, Secondary, Combined }

public enum StatusCode { None, New, Draft, Received, Open, Urgent, Closed, Cancelled }

/// <summary>Decimal places of an amount: Base has none.</summary>
public enum DecimalPlaces { Base = 0, Tenths = 1, Hundredths = 2, Thousandths = 3 }

public enum ErrorCode { FileNotFound, LoadFailed, NotInitialized }

public enum LineStyle { None, Solid, Dashed }

public enum BevelStyle { Flat, Raised, Lowered }
