// Our own small stand-in for the EntityFramework6.Npgsql package (the registry here does not serve it):
// turns EF6 command trees into PostgreSQL SQL. Identifiers are quoted exactly as in the model, and every
// constant travels as an NpgsqlParameter.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;
using NpgsqlTypes;

namespace Npgsql
{
    /// <summary>A translated expression: a scalar fragment, a row of named members, or a query.</summary>
    abstract class Sql
    {
    }

    sealed class Scalar : Sql
    {
        public readonly string Text;
        public Scalar(string text) => Text = text;
    }

    sealed class Row : Sql
    {
        public readonly List<KeyValuePair<string, Sql>> Members;
        public Row(IEnumerable<KeyValuePair<string, Sql>> members) => Members = members.ToList();
        public Sql this[string name] => Members.First(m => m.Key == name).Value;
    }

    /// <summary>
    /// One SELECT under construction. <see cref="Value"/> is the current row, written over the FROM
    /// clause's aliases; each operator merges into the SELECT while SQL's clause order keeps the
    /// meaning, otherwise the SELECT first becomes a derived table.
    /// </summary>
    sealed class Select : Sql
    {
        public string From, Where, GroupBy, OrderBy, Offset, Limit;
        public bool FromIsJoin, Distinct, Projected;
        public Sql Value;

        // Nothing but FROM and its plain columns, so the FROM can be spliced into a join.
        public bool IsBare => Where == null && GroupBy == null && OrderBy == null && Offset == null && Limit == null && !Distinct && !Projected;

        public string Render(List<KeyValuePair<string, string>> columns) =>
            "SELECT " + (Distinct ? "DISTINCT " : "")
            + string.Join(", ", columns.Select(c => c.Value + " AS " + SqlGenerator.Quote(c.Key)))
            + (From != null ? " FROM " + From : "")
            + (Where != null ? " WHERE " + Where : "")
            + (!string.IsNullOrEmpty(GroupBy) ? " GROUP BY " + GroupBy : "")
            + (OrderBy != null ? " ORDER BY " + OrderBy : "")
            + (Offset != null ? " OFFSET " + Offset : "")
            + (Limit != null ? " " + Limit : "");
    }

    sealed class SqlGenerator : DbExpressionVisitor<Sql>
    {
        /// <summary>
        /// Edm functions missing from this table, such as Round, Floor and Ceiling, throw
        /// NotSupportedException when visited, whereas the package translates them to PostgreSQL.
        /// </summary>
        static readonly Dictionary<string, string> CanonicalFunctions = new Dictionary<string, string>
        {
            ["ToLower"] = "lower({0})",
            ["ToUpper"] = "upper({0})",
            ["Trim"] = "btrim({0})",
            ["LTrim"] = "ltrim({0})",
            ["RTrim"] = "rtrim({0})",
            ["Length"] = "char_length({0})",
            ["Concat"] = "({0} || {1})",
            ["Substring"] = "substr({0}, {1}, {2})",
            ["Replace"] = "replace({0}, {1}, {2})",
            ["IndexOf"] = "strpos({1}, {0})",
            ["Reverse"] = "reverse({0})",
            ["Contains"] = "(strpos({0}, {1}) > 0)",
            ["StartsWith"] = "starts_with({0}, {1})",
            ["EndsWith"] = "(right({0}, char_length({1})) = {1})",
            ["Year"] = "CAST(EXTRACT(YEAR FROM {0}) AS int4)",
            ["Month"] = "CAST(EXTRACT(MONTH FROM {0}) AS int4)",
            ["Day"] = "CAST(EXTRACT(DAY FROM {0}) AS int4)",
            ["Hour"] = "CAST(EXTRACT(HOUR FROM {0}) AS int4)",
            ["Minute"] = "CAST(EXTRACT(MINUTE FROM {0}) AS int4)",
            ["Second"] = "CAST(floor(EXTRACT(SECOND FROM {0})) AS int4)",
            ["CurrentDateTime"] = "LOCALTIMESTAMP",
            ["Abs"] = "abs({0})",
        };

        static readonly Dictionary<string, string> Aggregates = new Dictionary<string, string>
        {
            ["Count"] = "count", ["BigCount"] = "count", ["Sum"] = "sum", ["Avg"] = "avg", ["Min"] = "min", ["Max"] = "max",
        };

        static readonly Dictionary<string, NpgsqlDbType> ParameterTypes = new Dictionary<string, NpgsqlDbType>
        {
            ["int2"] = NpgsqlDbType.Smallint, ["int4"] = NpgsqlDbType.Integer, ["int8"] = NpgsqlDbType.Bigint,
            ["numeric"] = NpgsqlDbType.Numeric, ["float4"] = NpgsqlDbType.Real, ["float8"] = NpgsqlDbType.Double,
            ["bool"] = NpgsqlDbType.Boolean, ["text"] = NpgsqlDbType.Text, ["varchar"] = NpgsqlDbType.Varchar,
            ["timestamp"] = NpgsqlDbType.Timestamp, ["date"] = NpgsqlDbType.Date, ["bytea"] = NpgsqlDbType.Bytea,
            ["uuid"] = NpgsqlDbType.Uuid,
        };

        readonly DbProviderManifest manifest;
        readonly NpgsqlParameterCollection parameters;
        readonly Dictionary<string, Sql> variables = new Dictionary<string, Sql>();
        int aliases, constants;

        SqlGenerator(DbProviderManifest manifest, NpgsqlParameterCollection parameters)
        {
            this.manifest = manifest;
            this.parameters = parameters;
        }

        /// <summary>The SQL for a tree; constants are added to <paramref name="parameters"/>.</summary>
        public static string Generate(DbCommandTree tree, DbProviderManifest manifest, NpgsqlParameterCollection parameters)
        {
            var g = new SqlGenerator(manifest, parameters);
            switch (tree)
            {
                case DbQueryCommandTree query:
                    var select = g.Query(query.Query);
                    return select.Render(Columns(select.Value));
                case DbInsertCommandTree insert:
                    var table = g.Target(insert.Target);
                    var sets = insert.SetClauses.Cast<DbSetClause>().ToList();
                    return $"INSERT INTO {table} "
                        + (sets.Count == 0 ? "DEFAULT VALUES" : $"({string.Join(", ", sets.Select(s => g.Text(s.Property)))}) VALUES ({string.Join(", ", sets.Select(s => g.Text(s.Value)))})")
                        + g.Returning(insert.Returning);
                case DbUpdateCommandTree update:
                    return $"UPDATE {g.Target(update.Target)} SET "
                        + string.Join(", ", update.SetClauses.Cast<DbSetClause>().Select(s => g.Text(s.Property) + " = " + g.Text(s.Value)))
                        + " WHERE " + g.Text(update.Predicate) + g.Returning(update.Returning);
                case DbDeleteCommandTree delete:
                    return $"DELETE FROM {g.Target(delete.Target)} WHERE {g.Text(delete.Predicate)}";
                default:
                    throw new NotSupportedException($"{tree.CommandTreeKind} command trees are not supported.");
            }
        }

        public static NpgsqlDbType ParameterType(DbProviderManifest manifest, TypeUsage type) => ParameterTypes[StoreType(manifest, type)];

        public static string Quote(string identifier) => "\"" + identifier.Replace("\"", "\"\"") + "\"";

        static string StoreType(DbProviderManifest manifest, TypeUsage type) =>
            (type.EdmType.NamespaceName == "Edm" ? manifest.GetStoreType(type) : type).EdmType.Name;

        static KeyValuePair<string, T> Member<T>(string name, T value) => new KeyValuePair<string, T>(name, value);

        static Sql Map(Sql value, Func<string, string> leaf) =>
            value is Row row ? new Row(row.Members.Select(m => Member(m.Key, Map(m.Value, leaf)))) : new Scalar(leaf(((Scalar)value).Text));

        // Lays out the scalar leaves of a value as select-list columns with unique names; returns the
        // same shape over the (quoted) column names.
        static Sql Columns(Sql value, string name, List<KeyValuePair<string, string>> columns)
        {
            if (value is Row row)
                return new Row(row.Members.Select(m => Member(m.Key, Columns(m.Value, m.Key, columns))));
            var column = name;
            for (var i = 1; columns.Any(c => c.Key == column); i++)
                column = name + i;
            columns.Add(Member(column, ((Scalar)value).Text));
            return new Scalar(Quote(column));
        }

        static List<KeyValuePair<string, string>> Columns(Sql value)
        {
            var columns = new List<KeyValuePair<string, string>>();
            Columns(value, "C", columns);
            return columns;
        }

        string Alias() => "t" + aliases++;

        // A derived table over a statement whose columns are laid out as <paramref name="layout"/>.
        Select Derived(string statement, Sql layout)
        {
            var alias = Alias();
            return new Select { From = $"({statement}) AS {alias}", Value = Map(layout, column => alias + "." + column) };
        }

        Select Wrap(Select select)
        {
            var columns = new List<KeyValuePair<string, string>>();
            var layout = Columns(select.Value, "C", columns);
            return Derived(select.Render(columns), layout);
        }

        Select Query(DbExpression expression) => (Select)expression.Accept(this);

        string Text(DbExpression expression) => ((Scalar)expression.Accept(this)).Text;

        // Translates a binding's input, wrapping it when the operator cannot merge into it, and binds its variable.
        Select Bind(DbExpressionBinding binding, Func<Select, bool> mustWrap)
        {
            var select = Query(binding.Expression);
            if (mustWrap(select))
                select = Wrap(select);
            variables[binding.VariableName] = select.Value;
            return select;
        }

        // A join operand: a bare FROM is spliced in (parenthesized on the right if it is itself a join).
        string Source(DbExpressionBinding binding, bool right)
        {
            var select = Bind(binding, s => !s.IsBare);
            return right && select.FromIsJoin ? "(" + select.From + ")" : select.From;
        }

        Select Joined(string from, params DbExpressionBinding[] inputs) => new Select
        {
            From = from,
            FromIsJoin = true,
            Value = new Row(inputs.Select(b => Member(b.VariableName, variables[b.VariableName]))),
        };

        // DML target: binds the variable to the bare column names (no alias) and returns the table.
        string Target(DbExpressionBinding target)
        {
            var set = ((DbScanExpression)target.Expression).Target;
            variables[target.VariableName] = TableColumns(set, "");
            return Table(set);
        }

        string Returning(DbExpression returning) =>
            returning == null ? "" : " RETURNING " + string.Join(", ", Columns(returning.Accept(this)).Select(c => c.Value + " AS " + Quote(c.Key)));

        static string Table(EntitySetBase set) => (set.Schema != null ? Quote(set.Schema) + "." : "") + Quote(set.Table ?? set.Name);

        static Row TableColumns(EntitySetBase set, string prefix) =>
            new Row(((EntityType)set.ElementType).Properties.Select(p => Member(p.Name, (Sql)new Scalar(prefix + Quote(p.Name)))));

        string OrderBy(IList<DbSortClause> keys) => string.Join(", ", keys.Select(k => Text(k.Expression) + (k.Ascending ? "" : " DESC")));

        string Parameter(object value, TypeUsage type)
        {
            string name;
            do name = "c" + constants++; while (parameters.Contains(name));
            parameters.Add(new NpgsqlParameter(name, ParameterType(manifest, type)) { Value = value });
            return "@" + name;
        }

        string StoreType(TypeUsage type) => StoreType(manifest, type);

        // Rows already cut by DISTINCT, OFFSET or LIMIT: a later filter, sort or grouping needs an outer SELECT.
        static bool Paged(Select s) => s.Distinct || s.Limit != null || s.Offset != null;

        // Relational operators

        public override Sql Visit(DbScanExpression e)
        {
            var alias = Alias();
            return new Select { From = Table(e.Target) + " AS " + alias, Value = TableColumns(e.Target, alias + ".") };
        }

        public override Sql Visit(DbFilterExpression e)
        {
            var select = Bind(e.Input, s => s.GroupBy != null || Paged(s));
            var predicate = Text(e.Predicate);
            select.Where = select.Where == null ? predicate : select.Where + " AND " + predicate;
            return select;
        }

        public override Sql Visit(DbProjectExpression e)
        {
            var select = Bind(e.Input, s => s.Distinct);
            select.Value = e.Projection.Accept(this);
            select.Projected = true;
            return select;
        }

        public override Sql Visit(DbSortExpression e)
        {
            var select = Bind(e.Input, Paged);
            select.OrderBy = OrderBy(e.SortOrder);
            return select;
        }

        public override Sql Visit(DbSkipExpression e)
        {
            var select = Bind(e.Input, Paged);
            select.OrderBy = OrderBy(e.SortOrder);
            select.Offset = Text(e.Count);
            return select;
        }

        public override Sql Visit(DbLimitExpression e)
        {
            var select = Query(e.Argument);
            if (select.Limit != null)
                select = Wrap(select);
            var count = Text(e.Limit);
            select.Limit = e.WithTies ? $"FETCH FIRST ({count}) ROWS WITH TIES" : "LIMIT " + count;
            return select;
        }

        public override Sql Visit(DbDistinctExpression e)
        {
            var select = Query(e.Argument);
            if (Paged(select) || select.OrderBy != null)
                select = Wrap(select);
            select.Distinct = true;
            return select;
        }

        public override Sql Visit(DbGroupByExpression e)
        {
            var select = Query(e.Input.Expression);
            if (select.GroupBy != null || select.OrderBy != null || Paged(select))
                select = Wrap(select);
            variables[e.Input.VariableName] = variables[e.Input.GroupVariableName] = select.Value;
            var keys = e.Keys.Select(Text).ToList();
            var aggregates = e.Aggregates.Cast<DbFunctionAggregate>().Select(a =>
                Aggregates.TryGetValue(a.Function.Name, out var function) && a.Function.NamespaceName == "Edm"
                    ? $"CAST({function}({(a.Distinct ? "DISTINCT " : "")}{string.Join(", ", a.Arguments.Select(Text))}) AS {StoreType(a.ResultType)})"
                    : throw new NotSupportedException($"Aggregate {a.Function.FullName} is not supported."));
            var row = (RowType)((CollectionType)e.ResultType.EdmType).TypeUsage.EdmType;
            select.GroupBy = string.Join(", ", keys);
            select.Value = new Row(row.Properties.Zip(keys.Concat(aggregates), (p, v) => Member(p.Name, (Sql)new Scalar(v))));
            select.Projected = true;
            return select;
        }

        public override Sql Visit(DbJoinExpression e)
        {
            var left = Source(e.Left, false);
            var right = Source(e.Right, true);
            var join = e.ExpressionKind == DbExpressionKind.InnerJoin ? "INNER JOIN"
                : e.ExpressionKind == DbExpressionKind.LeftOuterJoin ? "LEFT JOIN" : "FULL JOIN";
            return Joined($"{left} {join} {right} ON {Text(e.JoinCondition)}", e.Left, e.Right);
        }

        public override Sql Visit(DbCrossJoinExpression e) =>
            Joined(string.Join(" CROSS JOIN ", e.Inputs.Select((b, i) => Source(b, i > 0)).ToList()), e.Inputs.ToArray());

        public override Sql Visit(DbApplyExpression e)
        {
            var input = Source(e.Input, false);
            var apply = Bind(e.Apply, s => true).From;
            return Joined(e.ExpressionKind == DbExpressionKind.CrossApply
                ? $"{input} CROSS JOIN LATERAL {apply}"
                : $"{input} LEFT JOIN LATERAL {apply} ON TRUE", e.Input, e.Apply);
        }

        public override Sql Visit(DbUnionAllExpression e) => SetOperation(e, "UNION ALL");

        public override Sql Visit(DbIntersectExpression e) => SetOperation(e, "INTERSECT");

        public override Sql Visit(DbExceptExpression e) => SetOperation(e, "EXCEPT");

        Sql SetOperation(DbBinaryExpression e, string op)
        {
            var left = Query(e.Left);
            var right = Query(e.Right);
            var columns = new List<KeyValuePair<string, string>>();
            var layout = Columns(left.Value, "C", columns);
            return Derived($"({left.Render(columns)}) {op} ({right.Render(Columns(right.Value))})", layout);
        }

        public override Sql Visit(DbNewInstanceExpression e)
        {
            if (e.ResultType.EdmType is CollectionType)
            {
                // A literal collection of rows, such as the one-row table EF puts under a top-level Any().
                Sql layout = null;
                var rows = e.Arguments.Select(a =>
                {
                    var columns = new List<KeyValuePair<string, string>>();
                    layout = Columns(a.Accept(this), "C", columns);
                    return new Select().Render(columns);
                }).ToList();
                return Derived(string.Join(" UNION ALL ", rows), layout);
            }
            var members = ((StructuralType)e.ResultType.EdmType).Members;
            return new Row(members.Zip(e.Arguments, (m, a) => Member(m.Name, a.Accept(this))));
        }

        public override Sql Visit(DbElementExpression e)
        {
            var select = Query(e.Argument);
            return Map(select.Value, leaf => "(" + select.Render(new List<KeyValuePair<string, string>> { Member("C", leaf) }) + ")");
        }

        // EF writes Any() as NOT IsEmpty, read back here as EXISTS.
        public override Sql Visit(DbIsEmptyExpression e) => new Scalar("NOT " + Exists(e.Argument));

        string Exists(DbExpression collection)
        {
            var select = Query(collection);
            return "EXISTS (" + select.Render(Columns(select.Value)) + ")";
        }

        // Scalars

        public override Sql Visit(DbVariableReferenceExpression e) => variables[e.VariableName];

        public override Sql Visit(DbPropertyExpression e) => ((Row)e.Instance.Accept(this))[e.Property.Name];

        public override Sql Visit(DbConstantExpression e) => new Scalar(Parameter(e.Value, e.ResultType));

        public override Sql Visit(DbParameterReferenceExpression e) => new Scalar("@" + e.ParameterName);

        public override Sql Visit(DbNullExpression e) => new Scalar($"CAST(NULL AS {StoreType(e.ResultType)})");

        public override Sql Visit(DbCastExpression e) => new Scalar($"CAST({Text(e.Argument)} AS {StoreType(e.ResultType)})");

        public override Sql Visit(DbComparisonExpression e)
        {
            var op = e.ExpressionKind switch
            {
                DbExpressionKind.Equals => "=",
                DbExpressionKind.NotEquals => "<>",
                DbExpressionKind.LessThan => "<",
                DbExpressionKind.LessThanOrEquals => "<=",
                DbExpressionKind.GreaterThan => ">",
                _ => ">=",
            };
            return new Scalar($"({Text(e.Left)} {op} {Text(e.Right)})");
        }

        public override Sql Visit(DbArithmeticExpression e)
        {
            if (e.ExpressionKind == DbExpressionKind.UnaryMinus)
                return new Scalar($"(-{Text(e.Arguments[0])})");
            var op = e.ExpressionKind switch
            {
                DbExpressionKind.Plus => "+",
                DbExpressionKind.Minus => "-",
                DbExpressionKind.Multiply => "*",
                DbExpressionKind.Divide => "/",
                _ => "%",
            };
            return new Scalar($"({Text(e.Arguments[0])} {op} {Text(e.Arguments[1])})");
        }

        public override Sql Visit(DbAndExpression e) => new Scalar($"({Text(e.Left)} AND {Text(e.Right)})");

        public override Sql Visit(DbOrExpression e) => new Scalar($"({Text(e.Left)} OR {Text(e.Right)})");

        public override Sql Visit(DbNotExpression e) =>
            new Scalar(e.Argument is DbIsEmptyExpression empty ? Exists(empty.Argument) : $"(NOT {Text(e.Argument)})");

        public override Sql Visit(DbIsNullExpression e) => new Scalar($"({Text(e.Argument)} IS NULL)");

        // Without an escape character PostgreSQL would still treat backslash as one.
        public override Sql Visit(DbLikeExpression e) =>
            new Scalar($"({Text(e.Argument)} LIKE {Text(e.Pattern)} ESCAPE {(e.Escape is DbNullExpression ? "''" : Text(e.Escape))})");

        public override Sql Visit(DbInExpression e) =>
            new Scalar($"({Text(e.Item)} IN ({string.Join(", ", e.List.Select(Text))}))");

        public override Sql Visit(DbCaseExpression e) =>
            new Scalar("CASE" + string.Concat(e.When.Zip(e.Then, (w, t) => $" WHEN {Text(w)} THEN {Text(t)}")) + $" ELSE {Text(e.Else)} END");

        public override Sql Visit(DbFunctionExpression e) =>
            e.Function.NamespaceName == "Edm" && CanonicalFunctions.TryGetValue(e.Function.Name, out var format)
                ? new Scalar(string.Format(format, e.Arguments.Select(Text).ToArray()))
                : throw new NotSupportedException($"Function {e.Function.FullName} is not supported.");

        // Shapes that EF's plan compiler removes before a store command tree reaches the provider.

        public override Sql Visit(DbExpression e) => throw Unsupported(e);
        public override Sql Visit(DbQuantifierExpression e) => throw Unsupported(e);
        public override Sql Visit(DbDerefExpression e) => throw Unsupported(e);
        public override Sql Visit(DbRefExpression e) => throw Unsupported(e);
        public override Sql Visit(DbEntityRefExpression e) => throw Unsupported(e);
        public override Sql Visit(DbRefKeyExpression e) => throw Unsupported(e);
        public override Sql Visit(DbRelationshipNavigationExpression e) => throw Unsupported(e);
        public override Sql Visit(DbIsOfExpression e) => throw Unsupported(e);
        public override Sql Visit(DbOfTypeExpression e) => throw Unsupported(e);
        public override Sql Visit(DbTreatExpression e) => throw Unsupported(e);

        static NotSupportedException Unsupported(DbExpression e) =>
            new NotSupportedException($"{e.ExpressionKind} expressions are not supported by this PostgreSQL provider.");
    }
}
