// Stand-in for SQL Server, for EF6, on PostgreSQL through Npgsql: turns the T-SQL that EF6's own
// SQL Server provider writes (and the raw SQL the app hands to Database.ExecuteSqlCommand) into
// PostgreSQL. A plain token rewriter for what such queries produce, not a full T-SQL parser.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Talberex.Stubs.SqlServer
{
    public static class TSqlRewriter
    {
        /// <summary>Name of the marker function that <see cref="ConcatMarker"/> puts in place of
        /// EF's string concatenation (which SQL Server writes as "+", PostgreSQL as "||").</summary>
        internal const string ConcatMarkerName = "STANDIN_CONCAT";

        /// <summary>Rewrites T-SQL to PostgreSQL. <paramref name="bitColumns"/> maps the lower-case
        /// names of the model's bit columns to whether the name is a bit column in every table that
        /// has it: "col = 1" becomes "col = TRUE" then, else "col = '1'" (which PostgreSQL reads as
        /// either a boolean or an integer).</summary>
        public static string Rewrite(string tsql, IReadOnlyDictionary<string, bool> bitColumns = null)
        {
            if (string.IsNullOrWhiteSpace(tsql)) return tsql;
            var t = Tokenize(tsql);
            DropDboSchema(t);
            RewriteFunctions(t);
            RewriteNextValue(t);
            RewriteBitComparisons(t, bitColumns);
            RewriteApply(t);
            RewriteTop(t);
            RewriteOrderDirections(t);
            RewriteDml(t);
            return string.Concat(t.Select(x => x.Text)).Trim();
        }

        // ------------------------------------------------------------------ tokens

        enum K { Space, Word, Ident, Str, Num, Param, Punct }

        sealed class Tok
        {
            public K Kind;
            public string Text;
            public string Original;   // a [bracketed] name as written, before lower-casing
            public Tok(K kind, string text) { Kind = kind; Text = text; }
            public bool Is(string word) => Kind == K.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
            public bool IsP(string p) => Kind == K.Punct && Text == p;
            public override string ToString() => Text;
        }

        static List<Tok> Tokenize(string s)
        {
            var list = new List<Tok>();
            int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    while (i < n && char.IsWhiteSpace(s[i])) i++;
                    list.Add(new Tok(K.Space, s.Substring(start, i - start)));
                }
                else if (c == '-' && i + 1 < n && s[i + 1] == '-')
                {
                    while (i < n && s[i] != '\n') i++;
                    list.Add(new Tok(K.Space, " "));
                }
                else if (c == '[')
                {
                    var sb = new StringBuilder();
                    i++;
                    while (i < n)
                    {
                        if (s[i] == ']') { if (i + 1 < n && s[i + 1] == ']') { sb.Append(']'); i += 2; continue; } i++; break; }
                        sb.Append(s[i++]);
                    }
                    list.Add(new Tok(K.Ident, QuoteIdent(sb.ToString().ToLowerInvariant())) { Original = sb.ToString() });
                }
                else if (c == '"')
                {
                    i++;
                    while (i < n) { if (s[i] == '"') { if (i + 1 < n && s[i + 1] == '"') { i += 2; continue; } i++; break; } i++; }
                    list.Add(new Tok(K.Ident, s.Substring(start, i - start)));
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\''))
                {
                    if (c != '\'') i++;            // N'…' → '…'
                    int q = i++;
                    while (i < n) { if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') { i += 2; continue; } i++; break; } i++; }
                    list.Add(new Tok(K.Str, s.Substring(q, i - q)));
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
                {
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || s[i + 1] == '+' || s[i + 1] == '-'))
                    {
                        i += 2;
                        while (i < n && char.IsDigit(s[i])) i++;
                    }
                    list.Add(new Tok(K.Num, s.Substring(start, i - start)));
                }
                else if (c == '@')
                {
                    i++;
                    bool system = i < n && s[i] == '@';
                    if (system) i++;
                    while (i < n && IsWordChar(s[i])) i++;
                    list.Add(new Tok(system ? K.Word : K.Param, s.Substring(start, i - start)));
                }
                else if (IsWordChar(c))
                {
                    while (i < n && IsWordChar(s[i])) i++;
                    list.Add(new Tok(K.Word, s.Substring(start, i - start)));
                }
                else
                {
                    string two = i + 1 < n ? s.Substring(i, 2) : null;
                    if (two == "<>" || two == "<=" || two == ">=" || two == "!=" || two == "||" || two == "::")
                    { list.Add(new Tok(K.Punct, two)); i += 2; }
                    else { list.Add(new Tok(K.Punct, c.ToString())); i++; }
                }
            }
            return list;
        }

        static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '$';

        static string QuoteIdent(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        static string Text(List<Tok> t, int from, int toExclusive) =>
            string.Concat(t.Skip(from).Take(toExclusive - from).Select(x => x.Text)).Trim();

        /// <summary>Index of the next token that is not white space, or t.Count.</summary>
        static int Next(List<Tok> t, int i)
        {
            i++;
            while (i < t.Count && t[i].Kind == K.Space) i++;
            return i;
        }

        /// <summary>Index of the previous token that is not white space, or -1.</summary>
        static int Prev(List<Tok> t, int i)
        {
            i--;
            while (i >= 0 && t[i].Kind == K.Space) i--;
            return i;
        }

        /// <summary>Index of the ")" matching the "(" at <paramref name="open"/>.</summary>
        static int Close(List<Tok> t, int open)
        {
            int depth = 0;
            for (int i = open; i < t.Count; i++)
            {
                if (t[i].IsP("(")) depth++;
                else if (t[i].IsP(")") && --depth == 0) return i;
            }
            throw new FormatException("Unbalanced parentheses in SQL: " + string.Concat(t.Select(x => x.Text)));
        }

        /// <summary>The comma-separated arguments between the "(" at open and the ")" at close, as text.</summary>
        static List<string> Args(List<Tok> t, int open, int close)
        {
            var args = new List<string>();
            int depth = 0, from = open + 1;
            for (int i = open + 1; i < close; i++)
            {
                if (t[i].IsP("(")) depth++;
                else if (t[i].IsP(")")) depth--;
                else if (depth == 0 && t[i].IsP(",")) { args.Add(Text(t, from, i)); from = i + 1; }
            }
            args.Add(Text(t, from, close));
            return args;
        }

        /// <summary>Puts the tokens of <paramref name="sql"/> in place of t[from..toInclusive].</summary>
        static void Replace(List<Tok> t, int from, int toInclusive, string sql)
        {
            t.RemoveRange(from, toInclusive - from + 1);
            t.InsertRange(from, Tokenize(sql));
        }

        // ------------------------------------------------------------------ identifiers

        /// <summary>[dbo].[X] → "x" (the brackets were lower-cased and quoted by the tokenizer).</summary>
        static void DropDboSchema(List<Tok> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].Kind == K.Ident && t[i].Text == "\"dbo\"" && i + 1 < t.Count && t[i + 1].IsP("."))
                {
                    t.RemoveRange(i, 2);
                    i--;
                }
            }
        }

        // ------------------------------------------------------------------ functions and casts

        static void RewriteFunctions(List<Tok> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].Kind != K.Word) continue;
                int open = Next(t, i);
                if (open >= t.Count || !t[open].IsP("(")) continue;
                int close = Close(t, open);
                string name = t[i].Text.ToUpperInvariant();
                List<string> a;
                switch (name)
                {
                    case "CAST":
                        RewriteCast(t, i, open, close);
                        break;
                    case "SYSDATETIME":
                    case "GETDATE":
                        Replace(t, i, close, "LOCALTIMESTAMP");
                        break;
                    case "SYSUTCDATETIME":
                    case "GETUTCDATE":
                        Replace(t, i, close, "(CURRENT_TIMESTAMP AT TIME ZONE 'UTC')");
                        break;
                    // SQL Server's SYSDATETIMEOFFSET keeps the server's offset with the value.
                    // PostgreSQL's CURRENT_TIMESTAMP is a timestamptz, which holds only the
                    // instant and is shown in the session time zone.
                    case "SYSDATETIMEOFFSET":
                        Replace(t, i, close, "CURRENT_TIMESTAMP");
                        break;
                    // SQL Server's LEN leaves trailing blanks out of the count. PostgreSQL's
                    // LENGTH on text or varchar counts them, so 'ab  ' gives 4 here where SQL
                    // Server gives 2.
                    case "LEN":
                        t[i].Text = "LENGTH";
                        break;
                    // SQL Server's DATALENGTH counts two bytes per nvarchar character.
                    // OCTET_LENGTH counts bytes in the database encoding, so under UTF-8 N'ab'
                    // gives 2 here where SQL Server gives 4.
                    case "DATALENGTH":
                        t[i].Text = "OCTET_LENGTH";
                        break;
                    case "COUNT_BIG":
                        t[i].Text = "COUNT";
                        break;
                    case "NEWID":
                        Replace(t, i, close, "gen_random_uuid()");
                        break;
                    // SQL Server's ISNULL takes the type of its first argument and cuts a longer
                    // replacement to fit. PostgreSQL's COALESCE resolves one common type from all
                    // its arguments instead.
                    case "ISNULL":
                        t[i].Text = "COALESCE";
                        break;
                    case "ROUND":
                        // PostgreSQL rounds only numeric to n places (and, like SQL Server, half away
                        // from zero); ROUND(x, n, 1) truncates
                        a = Args(t, open, close);
                        if (a.Count == 2) Replace(t, i, close, "ROUND(CAST(" + a[0] + " AS numeric), " + a[1] + ")");
                        else if (a.Count == 3) Replace(t, i, close, (a[2] == "0" ? "ROUND" : "TRUNC") + "(CAST(" + a[0] + " AS numeric), " + a[1] + ")");
                        break;
                    case "LOG":
                        t[i].Text = "LN";
                        break;
                    case "LOG10":
                        t[i].Text = "LOG";
                        break;
                    case "ATN2":
                        t[i].Text = "ATAN2";
                        break;
                    case "SQUARE":
                        a = Args(t, open, close);
                        Replace(t, i, close, "POWER(" + a[0] + ", 2)");
                        break;
                    case "CHARINDEX":
                        a = Args(t, open, close);
                        if (a.Count == 2) Replace(t, i, close, "STRPOS(" + a[1] + ", " + a[0] + ")");
                        else if (a.Count == 3)
                            Replace(t, i, close, "(CASE WHEN STRPOS(SUBSTRING(" + a[1] + ", GREATEST(" + a[2] + ", 1)), " + a[0] +
                                ") = 0 THEN 0 ELSE STRPOS(SUBSTRING(" + a[1] + ", GREATEST(" + a[2] + ", 1)), " + a[0] + ") + GREATEST(" + a[2] + ", 1) - 1 END)");
                        break;
                    // SQL Server truncates a fractional DATEADD number to a whole count. Here the
                    // interval is multiplied by the number as given, so DATEADD(day, 1.5, x) adds
                    // 36 hours here where SQL Server adds one day.
                    case "DATEADD":
                        a = Args(t, open, close);
                        Replace(t, i, close, "(" + a[2] + " + (" + a[1] + ") * INTERVAL '1 " + IntervalUnit(a[0]) + "')");
                        break;
                    case "DATEDIFF":
                        a = Args(t, open, close);
                        Replace(t, i, close, DateDiff(a[0], a[1], a[2]));
                        break;
                    case "DATEPART":
                        a = Args(t, open, close);
                        Replace(t, i, close, DatePart(a[0], a[1]));
                        break;
                    case "YEAR":
                    case "MONTH":
                    case "DAY":
                        a = Args(t, open, close);
                        if (a.Count == 1) Replace(t, i, close, DatePart(name, a[0]));
                        break;
                    case ConcatMarkerName:
                        a = Args(t, open, close);
                        Replace(t, i, close, "(" + string.Join(" || ", a) + ")");
                        break;
                }
            }
        }

        /// <summary>cast(1 as bit) → TRUE, cast(0 as bit) → FALSE, CAST(x AS nvarchar(max)) → CAST(x AS text), …</summary>
        static void RewriteCast(List<Tok> t, int i, int open, int close)
        {
            // find the AS at depth 1
            int depth = 0, asAt = -1;
            for (int j = open; j < close; j++)
            {
                if (t[j].IsP("(")) depth++;
                else if (t[j].IsP(")")) depth--;
                else if (depth == 1 && t[j].Is("AS")) asAt = j;
            }
            if (asAt < 0) return;
            string expr = Text(t, open + 1, asAt);
            string type = Text(t, asAt + 1, close);
            if (type.Equals("bit", StringComparison.OrdinalIgnoreCase) && (expr == "1" || expr == "0"))
            {
                Replace(t, i, close, expr == "1" ? "TRUE" : "FALSE");
                return;
            }
            string mapped = MapType(type);
            if (mapped != type) Replace(t, asAt + 1, close - 1, " " + mapped);
        }

        /// <summary>SQL Server type names (as EF writes them in CAST) → PostgreSQL.</summary>
        static string MapType(string type)
        {
            string tt = type.Trim();
            string lower = tt.ToLowerInvariant().Replace(" ", "");
            if (lower.EndsWith("(max)")) lower = lower.Substring(0, lower.Length - 5);
            switch (lower)
            {
                case "nvarchar": case "varchar": case "ntext": case "text": case "nchar": case "char": case "sysname":
                    return "text";   // no length given, or (max)
                case "bit": return "boolean";
                case "tinyint": return "smallint";
                case "float": return "double precision";
                case "datetime": case "datetime2": case "smalldatetime": return "timestamp";
                // SQL Server's datetimeoffset keeps each value's own offset. PostgreSQL's
                // timestamptz stores only the instant and shows it in the session time zone, so a
                // cast to it loses the offset.
                case "datetimeoffset": return "timestamptz";
                case "uniqueidentifier": return "uuid";
                case "varbinary": case "binary": case "image": return "bytea";
                case "money": case "smallmoney": return "numeric(19,4)";
            }
            if (lower.StartsWith("nvarchar(") || lower.StartsWith("varchar(")) return "varchar" + tt.Substring(tt.IndexOf('('));
            if (lower.StartsWith("nchar(") || lower.StartsWith("char(")) return "char" + tt.Substring(tt.IndexOf('('));
            if (lower.StartsWith("datetime2(")) return "timestamp" + tt.Substring(tt.IndexOf('('));
            if (lower.StartsWith("varbinary(") || lower.StartsWith("binary(")) return "bytea";
            return tt;
        }

        static string IntervalUnit(string part)
        {
            switch (part.Trim().ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return "year";
                case "month": case "mm": case "m": return "month";
                case "day": case "dd": case "d": case "dayofyear": case "dy": case "y": return "day";
                case "week": case "wk": case "ww": return "week";
                case "hour": case "hh": return "hour";
                case "minute": case "mi": case "n": return "minute";
                case "second": case "ss": case "s": return "second";
                case "millisecond": case "ms": return "millisecond";
                case "microsecond": case "mcs": return "microsecond";
                case "nanosecond": case "ns": return "microsecond"; // nearest PostgreSQL has
                default: throw new NotSupportedException("DATEADD/DATEDIFF part " + part);
            }
        }

        /// <summary>DATEDIFF counts the unit boundaries crossed between a and b, as SQL Server does.</summary>
        static string DateDiff(string part, string a, string b)
        {
            string unit = IntervalUnit(part);
            switch (unit)
            {
                case "year":
                    return "CAST(EXTRACT(YEAR FROM " + b + ") - EXTRACT(YEAR FROM " + a + ") AS int)";
                case "month":
                    return "CAST((EXTRACT(YEAR FROM " + b + ") - EXTRACT(YEAR FROM " + a + ")) * 12 + EXTRACT(MONTH FROM " + b + ") - EXTRACT(MONTH FROM " + a + ") AS int)";
                case "day":
                    return "(CAST(" + b + " AS date) - CAST(" + a + " AS date))";
                case "week":
                    return "CAST(FLOOR((CAST(" + b + " AS date) - CAST(" + a + " AS date) + EXTRACT(DOW FROM " + a + ")) / 7.0) AS int)";
                default:
                    double per = unit == "hour" ? 3600 : unit == "minute" ? 60 : unit == "second" ? 1 : unit == "millisecond" ? 0.001 : 0.000001;
                    return "CAST(ROUND(EXTRACT(EPOCH FROM date_trunc('" + unit + "', " + b + ") - date_trunc('" + unit + "', " + a + ")) / " +
                        per.ToString(CultureInfo.InvariantCulture) + ") AS int)";
            }
        }

        static string DatePart(string part, string x)
        {
            string p = part.Trim().ToLowerInvariant();
            switch (p)
            {
                // SQL Server numbers the weekday by its DATEFIRST setting. Here Sunday is always 1
                // and Saturday 7, which matches SQL Server only under the us_english default
                // DATEFIRST of 7.
                case "weekday": case "dw": return "CAST(EXTRACT(DOW FROM " + x + ") + 1 AS int)";
                case "dayofyear": case "dy": case "y": return "CAST(EXTRACT(DOY FROM " + x + ") AS int)";
                case "millisecond": case "ms": return "CAST(FLOOR(EXTRACT(MILLISECONDS FROM " + x + ")) AS int) % 1000";
                case "second": case "ss": case "s": return "CAST(FLOOR(EXTRACT(SECOND FROM " + x + ")) AS int)";
                default: return "CAST(EXTRACT(" + IntervalUnit(p).ToUpperInvariant() + " FROM " + x + ") AS int)";
            }
        }

        // ------------------------------------------------------------------ bit columns

        /// <summary>"t"."bitcol" = 1 → "t"."bitcol" = TRUE (and 0 → FALSE, either side).</summary>
        static void RewriteBitComparisons(List<Tok> t, IReadOnlyDictionary<string, bool> bitColumns)
        {
            if (bitColumns == null || bitColumns.Count == 0) return;
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].Kind != K.Ident || !bitColumns.TryGetValue(Unquote(t[i].Text), out bool onlyBit)) continue;
                // literal on the right: "t"."bitcol" = 1
                int op = Next(t, i);
                if (op < t.Count && IsComparison(t[op])) BitLiteral(t, Next(t, op), onlyBit);
                // literal on the left: 1 = "t"."bitcol"
                int start = i, dot = Prev(t, i);
                if (dot >= 0 && t[dot].IsP(".")) start = Prev(t, dot);
                int opL = Prev(t, start);
                if (opL >= 0 && IsComparison(t[opL])) BitLiteral(t, Prev(t, opL), onlyBit);
            }
        }

        static void BitLiteral(List<Tok> t, int at, bool onlyBit)
        {
            if (at < 0 || at >= t.Count || t[at].Kind != K.Num || (t[at].Text != "1" && t[at].Text != "0")) return;
            t[at] = onlyBit ? new Tok(K.Word, t[at].Text == "1" ? "TRUE" : "FALSE") : new Tok(K.Str, "'" + t[at].Text + "'");
        }

        static bool IsComparison(Tok x) => x.Kind == K.Punct && (x.Text == "=" || x.Text == "<>" || x.Text == "!=");

        static string Unquote(string ident) =>
            ident.Length >= 2 && ident[0] == '"' ? ident.Substring(1, ident.Length - 2).Replace("\"\"", "\"") : ident;

        // ------------------------------------------------------------------ APPLY

        /// <summary>OUTER APPLY (…) AS x → LEFT JOIN LATERAL (…) AS x ON TRUE; CROSS APPLY → CROSS JOIN LATERAL.</summary>
        static void RewriteApply(List<Tok> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!(t[i].Is("OUTER") || t[i].Is("CROSS"))) continue;
                int apply = Next(t, i);
                if (apply >= t.Count || !t[apply].Is("APPLY")) continue;
                bool outer = t[i].Is("OUTER");
                Replace(t, i, apply, outer ? "LEFT JOIN LATERAL" : "CROSS JOIN LATERAL");
                if (!outer) continue;
                int open = i;
                while (open < t.Count && !t[open].IsP("(")) open++;
                int end = Close(t, open);
                int j = Next(t, end);
                if (j < t.Count && t[j].Is("AS")) j = Next(t, j);
                if (j < t.Count && (t[j].Kind == K.Ident || t[j].Kind == K.Word)) end = j;
                t.Insert(end + 1, new Tok(K.Word, " ON TRUE"));
            }
        }

        // ------------------------------------------------------------------ TOP → LIMIT

        static bool IsSetOperator(Tok x) => x.Is("UNION") || x.Is("EXCEPT") || x.Is("INTERSECT");

        /// <summary>SELECT TOP (n) … → SELECT … LIMIT n, the LIMIT at the end of that SELECT's
        /// parenthesis level; the SELECT is parenthesised when it is one side of a UNION.</summary>
        static void RewriteTop(List<Tok> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].Is("SELECT")) continue;
                int top = Next(t, i);
                if (top < t.Count && t[top].Is("DISTINCT")) top = Next(t, top);
                if (top >= t.Count || !t[top].Is("TOP")) continue;
                int open = Next(t, top);
                string count;
                int topEnd;
                if (open < t.Count && t[open].IsP("("))
                {
                    topEnd = Close(t, open);
                    count = Text(t, open + 1, topEnd);
                }
                else { topEnd = open; count = t[open].Text; }
                if (topEnd + 1 < t.Count && t[topEnd + 1].Kind == K.Space) topEnd++;
                t.RemoveRange(top, topEnd - top + 1);

                // the end of this SELECT: a ")" closing its level, a set operator on its level, or the end
                int depth = 0, end = t.Count;
                bool endsAtSetOp = false;
                for (int j = i + 1; j < t.Count; j++)
                {
                    if (t[j].IsP("(")) depth++;
                    else if (t[j].IsP(")")) { if (depth == 0) { end = j; break; } depth--; }
                    else if (depth == 0 && IsSetOperator(t[j])) { end = j; endsAtSetOp = true; break; }
                    else if (depth == 0 && t[j].IsP(";")) { end = j; break; }
                }
                // place the LIMIT before trailing white space
                int at = end;
                while (at - 1 > i && t[at - 1].Kind == K.Space) at--;
                int before = Prev(t, i);
                bool afterSetOp = before >= 0 && (IsSetOperator(t[before]) || (t[before].Is("ALL") && Prev(t, before) >= 0 && IsSetOperator(t[Prev(t, before)])));
                if (endsAtSetOp || afterSetOp)
                {
                    t.Insert(at, new Tok(K.Punct, ")"));
                    t.Insert(at, new Tok(K.Word, " LIMIT " + count));
                    t.Insert(i, new Tok(K.Punct, "("));
                }
                else
                {
                    t.Insert(at, new Tok(K.Word, " LIMIT " + count));
                }
                // the LIMIT's count may hold tokens to rewrite again: keep as is (a number or a parameter)
            }
        }

        // ------------------------------------------------------------------ sequences

        /// <summary>NEXT VALUE FOR seq → nextval('seq').</summary>
        static void RewriteNextValue(List<Tok> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].Is("NEXT")) continue;
                int value = Next(t, i), tor = Next(t, value), name = Next(t, tor);
                if (name < t.Count && t[value].Is("VALUE") && t[tor].Is("FOR"))
                    Replace(t, i, name, "nextval('" + t[name].Text.Trim('"') + "')");
            }
        }

        // ------------------------------------------------------------------ ORDER BY

        /// <summary>SQL Server sorts NULLs first ascending, last descending.</summary>
        static void RewriteOrderDirections(List<Tok> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].Is("ASC") || t[i].Is("DESC"))
                {
                    int n = Next(t, i);
                    if (n < t.Count && t[n].Is("NULLS")) continue;
                    t[i] = new Tok(K.Word, t[i].Is("ASC") ? "ASC NULLS FIRST" : "DESC NULLS LAST");
                }
            }
        }

        // ------------------------------------------------------------------ INSERT / DELETE / read-back / TRUNCATE

        static void RewriteDml(List<Tok> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].Is("INSERT") || t[i].Is("DELETE"))
                {
                    // INSERT [t] / DELETE [t], written without INTO / FROM
                    int n = Next(t, i);
                    if (n < t.Count && (t[n].Kind == K.Ident || (t[n].Kind == K.Word && !t[n].Is("INTO") && !t[n].Is("FROM"))))
                        t.Insert(i + 1, new Tok(K.Word, t[i].Is("INSERT") ? " INTO" : " FROM"));
                }
                else if (t[i].Is("TRUNCATE"))
                {
                    int n = Next(t, i);
                    if (n >= t.Count || !t[n].Is("TABLE")) continue;
                    int end = i;
                    while (end < t.Count && !t[end].IsP(";")) end++;
                    bool has = false;
                    for (int j = i; j < end; j++) if (t[j].Is("IDENTITY")) has = true;
                    if (has) continue;
                    int at = end;
                    while (at - 1 > i && t[at - 1].Kind == K.Space) at--;
                    t.Insert(at, new Tok(K.Word, " RESTART IDENTITY"));
                }
                else if (t[i].Is("SELECT"))
                {
                    RewriteReadBack(t, i);
                }
            }
        }

        /// <summary>The identity / computed read-back after INSERT or UPDATE:
        /// SELECT [ID] FROM [t] WHERE @@ROWCOUNT &gt; 0 AND [ID] = scope_identity()  →  RETURNING "id" AS "ID".
        /// EF matches the read-back column by name, case-sensitively, so the alias keeps the model's case.</summary>
        static void RewriteReadBack(List<Tok> t, int select)
        {
            int from = -1, rowcount = -1;
            for (int j = select + 1; j < t.Count; j++)
            {
                if (t[j].Is("SELECT") || t[j].IsP(";")) break;
                if (from < 0 && t[j].Is("FROM")) from = j;
                if (t[j].Is("@@ROWCOUNT")) { rowcount = j; break; }
            }
            if (from < 0 || rowcount < 0) return;
            int stmtEnd = rowcount;
            while (stmtEnd < t.Count && !t[stmtEnd].IsP(";")) stmtEnd++;
            // the columns: split the select list on commas; each is [t0.]"col" (lower-cased by now)
            var cols = new List<string>();
            var cur = new List<Tok>();
            for (int j = select + 1; j <= from; j++)
            {
                if (j == from || t[j].IsP(","))
                {
                    var ident = cur.LastOrDefault(x => x.Kind == K.Ident);
                    if (ident != null) cols.Add(ident.Text + " AS " + QuoteIdent(OriginalCase(ident)));
                    cur.Clear();
                }
                else cur.Add(t[j]);
            }
            Replace(t, select, stmtEnd - 1, "RETURNING " + string.Join(", ", cols));
            // the statement before the read-back must not end with ";"
            int p = Prev(t, select);
            if (p >= 0 && t[p].IsP(";")) t.RemoveAt(p);
        }

        static string OriginalCase(Tok ident) => ident.Original ?? Unquote(ident.Text);
    }
}
