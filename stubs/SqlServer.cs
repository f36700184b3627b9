// Stand-in for Microsoft SQL Server (the product's database server), used by the ADODB and
// System.Data.SqlClient stand-ins beside this file. A database is the folder given as the server:
// <folder>/<database>.db, with <folder>/ufsystem.db attached as "ufsystem". Each T-SQL batch is parsed
// with ScriptDom; control flow (declare/set/if/begin..end/transactions/exec) runs here, every other
// statement is rendered to SQLite and run by Microsoft.Data.Sqlite with SQL Server's meaning.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
	/// <summary>A result set, read to the end as SQL Server's client-side cursors do.</summary>
	public sealed class TSqlResult
	{
		public string[] Names;
		public List<object[]> Rows = new List<object[]>();
	}

	/// <summary>An engine error, with the SQL Server error number it stands for.</summary>
	public sealed class TSqlError : Exception
	{
		public int Number { get; }
		public TSqlError(int number, string message, Exception inner = null) : base(message, inner) { Number = number; }
	}

	/// <summary>One session on one database (one SQLite connection).</summary>
	public sealed class TSqlSession
	{
		private static readonly Dictionary<string, TSqlSession> _inTransaction = new Dictionary<string, TSqlSession>(StringComparer.OrdinalIgnoreCase);
		private readonly SqliteConnection _cn;
		private readonly string _path;
		private int _tranCount;
		private HashSet<string> _bitNames;
		private long _bitNamesVersion;
		private Dictionary<string, object> _vars;

		public TSqlSession(string folder, string database)
		{
			_path = Path.GetFullPath(Path.Combine(folder, database + ".db"));
			_cn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = _path, Pooling = false }.ToString());
			_cn.Open();
			_cn.CreateFunction("newid", () => Guid.NewGuid().ToString().ToUpper(), false);
			_cn.CreateFunction("tsql_getdate", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), false);
			_cn.CreateFunction("tsql_add", (object a, object b) => Add(a, b));
			_cn.CreateFunction("tsql_divide", (object a, object b) => Divide(a, b));
			_cn.CreateFunction("tsql_right", (object s, object n) => s == null || n == null ? null : Right(s.ToString(), Convert.ToInt32(n)));
			_cn.CreateFunction("tsql_convert", (object v, object style, object len) => ConvertText(v, style, len));
			Run("PRAGMA busy_timeout = 30000; PRAGMA journal_mode = WAL; ATTACH DATABASE '"
				+ Path.Combine(Path.GetDirectoryName(_path), "ufsystem.db").Replace("'", "''") + "' AS ufsystem; "
				+ "CREATE TEMP VIEW sysobjects AS SELECT rowid AS id, name, CASE type WHEN 'table' THEN 'U' WHEN 'view' THEN 'V' ELSE type END AS type FROM main.sqlite_master;");
		}

		/// <summary>The session that runs a client's work: the one in a transaction on the same database, if any.</summary>
		public TSqlSession Current
		{
			get
			{
				lock (_inTransaction)
					return _inTransaction.TryGetValue(_path, out TSqlSession s) ? s : this;
			}
		}

		public void Close()
		{
			if (_tranCount > 0)
				RollbackTrans();
			_cn.Close();
		}

		public void BeginTrans()
		{
			if (_tranCount++ == 0)
			{
				Run("BEGIN IMMEDIATE");
				lock (_inTransaction) _inTransaction[_path] = this;
			}
		}

		public void CommitTrans()
		{
			// A COMMIT with no open transaction is silently ignored in this stub, unlike SQL
			// Server, which raises error 3902.
			if (_tranCount > 0 && --_tranCount == 0)
				EndTrans("COMMIT");
		}

		public void RollbackTrans()
		{
			// A ROLLBACK with no open transaction is silently ignored in this stub, unlike SQL
			// Server, which raises error 3903.
			if (_tranCount > 0)
			{
				_tranCount = 0;
				EndTrans("ROLLBACK");
			}
		}

		private void EndTrans(string sql)
		{
			lock (_inTransaction) _inTransaction.Remove(_path);
			Run(sql);
		}

		/// <summary>Runs a T-SQL batch; gives every result set it produces and the rows it changed.</summary>
		public List<TSqlResult> Execute(string batch, IDictionary<string, object> parameters, out int recordsAffected)
		{
			TSqlScript script = (TSqlScript)new TSql170Parser(true).Parse(new StringReader(batch), out IList<ParseError> errors);
			if (errors.Count > 0)
				throw new TSqlError(102, "Incorrect syntax near '" + errors[0].Message + "' (line " + errors[0].Line + ")");
			Dictionary<string, object> outer = _vars;
			_vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			if (parameters != null)
				foreach (var p in parameters)
					_vars[p.Key.StartsWith("@") ? p.Key : "@" + p.Key] = p.Value ?? DBNull.Value;
			var results = new List<TSqlResult>();
			int affected = 0;
			try
			{
				foreach (TSqlBatch b in script.Batches)
					RunStatements(b.Statements, script.ScriptTokenStream, results, ref affected);
			}
			finally
			{
				_vars = outer;
			}
			recordsAffected = affected;
			return results;
		}

		private void RunStatements(IList<TSqlStatement> statements, IList<TSqlParserToken> tokens, List<TSqlResult> results, ref int affected)
		{
			foreach (TSqlStatement s in statements)
				RunStatement(s, tokens, results, ref affected);
		}

		private void RunStatement(TSqlStatement s, IList<TSqlParserToken> tokens, List<TSqlResult> results, ref int affected)
		{
			var r = new Renderer(tokens, s);
			switch (s)
			{
				case DeclareVariableStatement d:
					foreach (DeclareVariableElement e in d.Declarations)
						_vars[e.VariableName.Value] = e.Value == null ? DBNull.Value : Scalar(r, e.Value);
					break;
				case SetVariableStatement sv:
					_vars[sv.Variable.Name] = Scalar(r, sv.Expression);
					break;
				case IfStatement i:
					if (Convert.ToInt64(Query("SELECT CASE WHEN " + r.Render(i.Predicate) + " THEN 1 ELSE 0 END", r.Variables).Rows[0][0]) == 1)
						RunStatement(i.ThenStatement, tokens, results, ref affected);
					else if (i.ElseStatement != null)
						RunStatement(i.ElseStatement, tokens, results, ref affected);
					break;
				case BeginEndBlockStatement b:
					RunStatements(b.StatementList.Statements, tokens, results, ref affected);
					break;
				// SET TRANSACTION ISOLATION LEVEL and SET options such as NOCOUNT have no effect
				// in this stub, unlike SQL Server, which applies them to the session.
				case SetTransactionIsolationLevelStatement _:
				case PredicateSetStatement _:
					break;
				case BeginTransactionStatement _:
					BeginTrans();
					break;
				case CommitTransactionStatement _:
					CommitTrans();
					break;
				case RollbackTransactionStatement _:
					RollbackTrans();
					break;
				case ExecuteStatement ex:
					results.Add(RunProcedure(ex, r));
					break;
				case SelectStatement sel when sel.Into == null:
					results.Add(Query(r.Render(sel.QueryExpression), r.Variables));
					break;
				default:
					affected += NonQuery(r.RenderStatement(s), r.Variables);
					break;
			}
		}

		private object Scalar(Renderer r, ScalarExpression e)
		{
			return Query("SELECT " + r.Render(e), r.Variables).Rows[0][0];
		}

		// exec hr_sp_GetPageRecords / wa_sp_PRGetRecordsPaginationByPsn: one page of a select (pages of groups for the latter)
		private TSqlResult RunProcedure(ExecuteStatement ex, Renderer r)
		{
			// Only the two procedure names checked below run here; any other name gives error
			// 2812, which SQL Server gives only for a procedure that does not exist.
			var spec = (ExecutableProcedureReference)ex.ExecuteSpecification.ExecutableEntity;
			string name = spec.ProcedureReference.ProcedureReference.Name.BaseIdentifier.Value.ToLower();
			var args = spec.Parameters.Select(p => Scalar(r, p.ParameterValue)).ToList();
			string Arg(int i) => args[i] == DBNull.Value ? "" : args[i].ToString();
			string from = Arg(0), order = Arg(1), fields = Arg(2), where = Arg(3);
			int pageSize = Convert.ToInt32(args[5]), pageIndex = Convert.ToInt32(args[6]);
			bool paged = pageSize >= 1 && pageIndex >= 1;
			if (name == "hr_sp_getpagerecords")
			{
				TSqlResult all = Execute("select " + fields + " from " + from + " where " + where + " order by " + order, _vars, out _)[0];
				if (paged)
					all.Rows = all.Rows.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
				return all;
			}
			if (name == "wa_sp_prgetrecordspaginationbypsn")
			{
				string group = Arg(8), having = Arg(9);
				TSqlResult groups = Execute("select " + group + " from " + from + " where " + where + " group by " + group
					+ (having.Length > 0 ? " having " + having : "") + " order by " + group, _vars, out _)[0];
				var keys = groups.Rows.Select(g => g[0]);
				if (paged)
					keys = keys.Skip((pageIndex - 1) * pageSize).Take(pageSize);
				var wanted = new HashSet<string>(keys.Select(k => k.ToString()), StringComparer.OrdinalIgnoreCase);
				TSqlResult rows = Execute("select " + fields + ", " + group + " as tsql_group from " + from + " where " + where + " order by " + order, _vars, out _)[0];
				int g = rows.Names.Length - 1;
				rows.Rows = rows.Rows.Where(row => wanted.Contains(row[g].ToString())).Select(row => row.Take(g).ToArray()).ToList();
				rows.Names = rows.Names.Take(g).ToArray();
				return rows;
			}
			throw new TSqlError(2812, "Could not find stored procedure '" + name + "'.");
		}

		private SqliteCommand Command(string sql, IEnumerable<string> variables)
		{
			SqliteCommand cmd = _cn.CreateCommand();
			cmd.CommandText = sql;
			foreach (string v in variables)
			{
				object value = _vars.TryGetValue(v, out object x) ? x : DBNull.Value;
				cmd.Parameters.AddWithValue(v.ToLower(), value is decimal d ? (double)d : value);
			}
			return cmd;
		}

		private void Run(string sql)
		{
			using (SqliteCommand cmd = _cn.CreateCommand())
			{
				cmd.CommandText = sql;
				cmd.ExecuteNonQuery();
			}
		}

		private int NonQuery(string sql, IEnumerable<string> variables)
		{
			try
			{
				using (SqliteCommand cmd = Command(sql, variables))
				{
					return Math.Max(cmd.ExecuteNonQuery(), 0);
				}
			}
			catch (SqliteException e)
			{
				throw Error(e, sql);
			}
		}

		private TSqlResult Query(string sql, IEnumerable<string> variables)
		{
			try
			{
				using (SqliteCommand cmd = Command(sql, variables))
				using (SqliteDataReader rd = cmd.ExecuteReader())
				{
					var result = new TSqlResult { Names = new string[rd.FieldCount] };
					for (int i = 0; i < rd.FieldCount; i++)
						result.Names[i] = rd.GetName(i);
					bool[] bit = null;
					while (rd.Read())
					{
						if (bit == null)
						{
							HashSet<string> bitNames = BitNames();
							bit = new bool[rd.FieldCount];
							for (int i = 0; i < rd.FieldCount; i++)
							{
								string decl = rd.GetDataTypeName(i).ToUpper();
								// An INTEGER column whose name matches a BIT column in any table
								// of either database reads back as bool, whatever the query
								// computes; SQL Server decides by the result column's own type.
								bit[i] = decl == "BIT" || (decl == "INTEGER" && bitNames.Contains(result.Names[i]));
							}
						}
						var row = new object[rd.FieldCount];
						for (int i = 0; i < rd.FieldCount; i++)
							row[i] = ToClient(rd.GetValue(i), bit[i]);
						result.Rows.Add(row);
					}
					return result;
				}
			}
			catch (SqliteException e)
			{
				throw Error(e, sql);
			}
		}

		// names of every bit column, so that "isnull(bitcol, 0) as bitcol" reads back as bit too
		private HashSet<string> BitNames()
		{
			long version;
			using (SqliteCommand cmd = _cn.CreateCommand())
			{
				cmd.CommandText = "SELECT (SELECT schema_version FROM pragma_schema_version) * 100000 + (SELECT schema_version FROM ufsystem.pragma_schema_version)";
				version = (long)cmd.ExecuteScalar();
			}
			if (_bitNames != null && version == _bitNamesVersion)
				return _bitNames;
			_bitNamesVersion = version;
			var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (string schema in new[] { "main", "ufsystem" })
				using (SqliteCommand cmd = _cn.CreateCommand())
				{
					cmd.CommandText = "SELECT p.name FROM " + schema + ".sqlite_master m, pragma_table_info(m.name, '" + schema + "') p WHERE m.type = 'table' AND upper(p.type) = 'BIT'";
					using (SqliteDataReader rd = cmd.ExecuteReader())
						while (rd.Read())
							names.Add(rd.GetString(0));
				}
			return _bitNames = names;
		}

		private static object ToClient(object v, bool bit)
		{
			switch (v)
			{
				case long l when bit:
					return l != 0;
				// Integers come back as int when they fit and as long otherwise, unlike SQL
				// Server, which keeps each column's declared type, such as bigint, even for small
				// values.
				case long l when l >= int.MinValue && l <= int.MaxValue:
					return (int)l;
				// Every REAL comes back as decimal rounded to 10 places; SQL Server returns float
				// columns as double and decimal columns with their declared scale.
				case double d when Math.Abs(d) < 7.9e28:
					return Math.Round((decimal)d, 10);
				default:
					return v;
			}
		}

		private static TSqlError Error(SqliteException e, string sql)
		{
			string m = e.Message;
			// The SQL Server number is chosen from the SQLite message text; a busy or locked
			// database maps to 1205, and anything unrecognised gives 50000.
			int number = m.Contains(DivideByZero) ? 8134 : m.Contains("no such table") ? 208 : m.Contains("no such column") ? 207 : m.Contains("ambiguous column") ? 209
				: m.Contains("UNIQUE constraint") ? 2627 : m.Contains("syntax error") ? 102
				: e.SqliteErrorCode == 5 || e.SqliteErrorCode == 6 ? 1205 : 50000;
			return new TSqlError(number, m + " [" + sql + "]", e);
		}

		// "+": text + text is concatenation, anything else is addition (T-SQL converts the text operand)
		private static object Add(object a, object b)
		{
			if (a == null || b == null)
				return null;
			if (a is string sa && b is string sb)
				return sa + sb;
			if (a is long la && b is long lb)
				return la + lb;
			// A mix such as integer plus numeric text gives a double here, where SQL Server
			// converts the text to int and returns int.
			return Convert.ToDouble(a, CultureInfo.InvariantCulture) + Convert.ToDouble(b, CultureInfo.InvariantCulture);
		}

		private const string DivideByZero = "Divide by zero error encountered.";

		// "/": a zero divisor stops the statement (error 8134), where SQLite would give NULL; integers divide as integers
		private static object Divide(object a, object b)
		{
			if (a == null || b == null)
				return null;
			if (Convert.ToDouble(b, CultureInfo.InvariantCulture) == 0)
				throw new DivideByZeroException(DivideByZero);
			if (a is long la && b is long lb)
				return la / lb;
			return Convert.ToDouble(a, CultureInfo.InvariantCulture) / Convert.ToDouble(b, CultureInfo.InvariantCulture);
		}

		private static string Right(string s, int n)
		{
			// A negative length gives an empty string here, unlike SQL Server's RIGHT, which
			// raises an error.
			return n >= s.Length ? s : s.Substring(s.Length - Math.Max(n, 0));
		}

		// convert(nvarchar(n), value, style): dates in styles 20/21/120/121 as "yyyy-mm-dd hh:mi:ss[.mmm]", cut to n
		private static object ConvertText(object v, object style, object len)
		{
			if (v == null)
				return null;
			string s = v is double d ? d.ToString(CultureInfo.InvariantCulture) : v.ToString();
			int st = style == null ? -1 : Convert.ToInt32(style);
			if ((st == 20 || st == 21 || st == 120 || st == 121) && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dt))
				s = dt.ToString(st == 21 || st == 121 ? "yyyy-MM-dd HH:mm:ss.fff" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			// With no length the text is not cut, unlike SQL Server, where convert(nvarchar, x)
			// without a length defaults to 30 characters; styles other than 20, 21, 120 and 121
			// are ignored.
			int n = len == null ? -1 : Convert.ToInt32(len);
			return n > 0 && s.Length > n ? s.Substring(0, n) : s;
		}
	}

	/// <summary>Renders one T-SQL statement as SQLite SQL.</summary>
	internal sealed class Renderer
	{
		private readonly IList<TSqlParserToken> _tokens;
		private readonly Dictionary<int, List<TSqlFragment>> _special = new Dictionary<int, List<TSqlFragment>>();
		private readonly HashSet<TSqlFragment> _active = new HashSet<TSqlFragment>();
		public readonly HashSet<string> Variables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		public Renderer(IList<TSqlParserToken> tokens, TSqlFragment root)
		{
			_tokens = tokens;
			var c = new Collector();
			root.Accept(c);
			foreach (TSqlFragment f in c.Found)
			{
				if (!_special.TryGetValue(f.FirstTokenIndex, out List<TSqlFragment> list))
					_special[f.FirstTokenIndex] = list = new List<TSqlFragment>();
				list.Add(f);
			}
		}

		private sealed class Collector : TSqlFragmentVisitor
		{
			public readonly List<TSqlFragment> Found = new List<TSqlFragment>();
			public override void Visit(TSqlFragment node)
			{
				if (IsSpecial(node))
					Found.Add(node);
			}
		}

		private static bool IsSpecial(TSqlFragment f)
		{
			switch (f)
			{
				case SchemaObjectName _:
				case NamedTableReference _:
				case QuerySpecification _:
				case SelectScalarExpression _:
				case BooleanComparisonExpression _:
				case InPredicate _:
				case ExistsPredicate _:
				case ExpressionWithSortOrder _:
				case VariableReference _:
				case ConvertCall _:
				case CastCall _:
				case RightFunctionCall _:
					return true;
				case BinaryExpression b:
					return b.BinaryExpressionType == BinaryExpressionType.Add || b.BinaryExpressionType == BinaryExpressionType.Divide;
				case FunctionCall fc:
					return fc.FunctionName.Value.ToLower() is "isnull" or "len" or "getdate" or "object_id" or "objectproperty" or "columnproperty";
				default:
					return false;
			}
		}

		public string Render(TSqlFragment f)
		{
			if (f == null)
				return "";
			return IsSpecial(f) ? Special(f) : Tokens(f.FirstTokenIndex, f.LastTokenIndex, f);
		}

		private string Tokens(int from, int to, TSqlFragment self)
		{
			var sb = new StringBuilder();
			int i = from;
			while (i <= to)
			{
				TSqlFragment inner = null;
				if (_special.TryGetValue(i, out List<TSqlFragment> list))
					foreach (TSqlFragment f in list)
						if (f != self && !_active.Contains(f) && f.LastTokenIndex <= to && (inner == null || f.LastTokenIndex > inner.LastTokenIndex))
							inner = f;
				if (inner != null)
				{
					sb.Append(' ').Append(Special(inner));
					i = inner.LastTokenIndex + 1;
					continue;
				}
				TSqlParserToken t = _tokens[i++];
				// EXISTS stands before its predicate's tokens; the predicate writes it
				if (t.TokenType == TSqlTokenType.WhiteSpace || t.TokenType == TSqlTokenType.SingleLineComment || t.TokenType == TSqlTokenType.MultilineComment
					|| t.TokenType == TSqlTokenType.Exists)
					continue;
				string text = t.Text;
				if (t.TokenType == TSqlTokenType.UnicodeStringLiteral && text.StartsWith("N", StringComparison.OrdinalIgnoreCase))
					text = text.Substring(1);
				sb.Append(' ').Append(text);
			}
			return sb.ToString();
		}

		private string List(IEnumerable<TSqlFragment> items)
		{
			return string.Join(",", items.Select(Render));
		}

		private static string Name(Identifier id)
		{
			return "[" + id.Value + "]";
		}

		private string Special(TSqlFragment f)
		{
			_active.Add(f);
			try
			{
				return SpecialText(f);
			}
			finally
			{
				_active.Remove(f);
			}
		}

		private string SpecialText(TSqlFragment f)
		{
			switch (f)
			{
				case SchemaObjectName n:
					return (n.DatabaseIdentifier != null ? Name(n.DatabaseIdentifier) + "." : "") + Name(n.BaseIdentifier);
				case NamedTableReference t:
					return Render(t.SchemaObject) + (t.Alias != null ? " AS " + Name(t.Alias) : "");
				case QuerySpecification q:
					return " SELECT " + (q.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "") + List(q.SelectElements)
						+ Render(q.FromClause) + Render(q.WhereClause) + Render(q.GroupByClause) + Render(q.HavingClause) + Render(q.OrderByClause)
						+ (q.TopRowFilter != null ? " LIMIT " + Render(q.TopRowFilter.Expression) : "");
				case SelectScalarExpression s:
					return Render(s.Expression) + (s.ColumnName != null ? " AS [" + s.ColumnName.Value + "]" : "");
				case BooleanComparisonExpression c:
					// Comparisons are always case-insensitive in this stub, whatever the column's
					// collation, and SQLite NOCASE folds only ASCII letters, unlike a SQL Server
					// case-insensitive collation.
					return Render(c.FirstExpression) + " " + Comparison(c.ComparisonType) + " (" + Render(c.SecondExpression) + ") COLLATE NOCASE";
				case InPredicate p:
					return "(" + Render(p.Expression) + ") COLLATE NOCASE" + (p.NotDefined ? " NOT" : "") + " IN ("
						+ (p.Subquery != null ? Render(p.Subquery.QueryExpression) : List(p.Values)) + ")";
				case ExistsPredicate e:
					return "EXISTS (" + Render(e.Subquery.QueryExpression) + ")";
				case ExpressionWithSortOrder o:
					return Render(o.Expression) + " COLLATE NOCASE" + (o.SortOrder == SortOrder.Descending ? " DESC" : "");
				case VariableReference v:
					Variables.Add(v.Name);
					return v.Name.ToLower();
				case BinaryExpression b:
					return (b.BinaryExpressionType == BinaryExpressionType.Add ? "tsql_add(" : "tsql_divide(") + Render(b.FirstExpression) + "," + Render(b.SecondExpression) + ")";
				case CastCall c:
					return "CAST(" + Render(c.Parameter) + " AS " + CastType(c.DataType) + ")";
				case ConvertCall c:
					return SqliteType(c.DataType).StartsWith("TEXT")
						? "tsql_convert(" + Render(c.Parameter) + "," + (c.Style != null ? Render(c.Style) : "NULL") + "," + Length(c.DataType) + ")"
						: "CAST(" + Render(c.Parameter) + " AS " + CastType(c.DataType) + ")";
				case RightFunctionCall r:
					return "tsql_right(" + List(r.Parameters) + ")";
				case FunctionCall fc:
					return Function(fc);
			}
			throw new InvalidOperationException(f.GetType().Name);
		}

		private string Function(FunctionCall fc)
		{
			var p = fc.Parameters;
			switch (fc.FunctionName.Value.ToLower())
			{
				case "isnull":
					return "ifnull(" + List(p) + ")";
				case "len":
					return "length(" + List(p) + ")";
				case "getdate":
					return "tsql_getdate()";
				case "object_id":
					// Only objects in the main database are found, and a schema or database prefix
					// is dropped before the lookup, unlike SQL Server's object_id.
					return "(SELECT id FROM sysobjects WHERE name = " + ObjectName(p[0]) + " COLLATE NOCASE)";
				case "objectproperty":
					// The property argument is ignored and the result only tells whether the id is
					// a table in main, unlike SQL Server, which answers the named property.
					return "(" + Render(p[0]) + " IN (SELECT rowid FROM main.sqlite_master WHERE type = 'table'))";
				default: // columnproperty(object_id('t'), 'c', 'PRECISION'): NULL when the column is absent
					string table = ObjectName(((FunctionCall)p[0]).Parameters[0]);
					// The property argument is ignored as well: any property of an existing column
					// gives 1, unlike SQL Server, which returns that property's value.
					return "(SELECT CASE WHEN count(*) > 0 THEN 1 END FROM pragma_table_info(" + table + ") WHERE name = " + Render(p[1]) + " COLLATE NOCASE)";
			}
		}

		// 'X', '[dbo].[X]' -> 'X'
		private static string ObjectName(ScalarExpression e)
		{
			string s = ((StringLiteral)e).Value;
			s = s.Substring(s.LastIndexOf('.') + 1).Trim('[', ']');
			return "'" + s.Replace("'", "''") + "'";
		}

		private static string Comparison(BooleanComparisonType t)
		{
			switch (t)
			{
				case BooleanComparisonType.Equals: return "=";
				case BooleanComparisonType.GreaterThan: return ">";
				case BooleanComparisonType.LessThan: return "<";
				case BooleanComparisonType.GreaterThanOrEqualTo: case BooleanComparisonType.NotLessThan: return ">=";
				case BooleanComparisonType.LessThanOrEqualTo: case BooleanComparisonType.NotGreaterThan: return "<=";
				default: return "<>";
			}
		}

		private static string Length(DataTypeReference t)
		{
			var p = (t as SqlDataTypeReference)?.Parameters;
			return p != null && p.Count > 0 && p[0] is IntegerLiteral i ? i.Value : "NULL";
		}

		private static string CastType(DataTypeReference t)
		{
			string type = SqliteType(t);
			return type.StartsWith("TEXT") ? "TEXT" : type == "BIT" ? "INTEGER" : type;
		}

		public static string SqliteType(DataTypeReference t)
		{
			string name = t.Name.BaseIdentifier.Value.ToLower();
			switch (name)
			{
				case "int": case "smallint": case "tinyint": case "bigint":
					return "INTEGER";
				case "bit":
					return "BIT";
				// Exact types such as decimal and money become floating-point REAL here, so they
				// lose the exact arithmetic they have in SQL Server.
				case "decimal": case "numeric": case "money": case "smallmoney": case "float": case "real":
					return "REAL";
				case "datetime": case "smalldatetime": case "date": case "datetime2":
					return "DATETIME";
				case "image": case "varbinary": case "binary":
					return "BLOB";
				default:
					return "TEXT COLLATE NOCASE";
			}
		}

		private static string ColumnName(ColumnReferenceExpression c)
		{
			return Name(c.MultiPartIdentifier.Identifiers.Last());
		}

		// the table reference that an UPDATE/DELETE target names inside its FROM clause
		private static NamedTableReference FindTarget(IEnumerable<TableReference> refs, string target)
		{
			foreach (TableReference t in refs)
			{
				switch (t)
				{
					case NamedTableReference n when string.Equals(n.Alias?.Value ?? n.SchemaObject.BaseIdentifier.Value, target, StringComparison.OrdinalIgnoreCase):
						return n;
					case JoinTableReference j:
						NamedTableReference found = FindTarget(new[] { j.FirstTableReference, j.SecondTableReference }, target);
						if (found != null)
							return found;
						break;
				}
			}
			return null;
		}

		public string RenderStatement(TSqlStatement s)
		{
			switch (s)
			{
				case SelectStatement sel:
					return "CREATE TABLE " + Render(sel.Into) + " AS " + Render(sel.QueryExpression);
				case InsertStatement ins:
				{
					InsertSpecification spec = ins.InsertSpecification;
					string cols = spec.Columns.Count > 0 ? " (" + string.Join(",", spec.Columns.Select(ColumnName)) + ")" : "";
					string source = spec.InsertSource is ValuesInsertSource v
						? " VALUES " + string.Join(",", v.RowValues.Select(row => "(" + List(row.ColumnValues) + ")"))
						: Render(((SelectInsertSource)spec.InsertSource).Select);
					return "INSERT INTO " + Render(spec.Target) + cols + source;
				}
				case UpdateStatement up:
				{
					UpdateSpecification spec = up.UpdateSpecification;
					var target = (NamedTableReference)spec.Target;
					string table = Render(target.SchemaObject);
					var sets = spec.SetClauses.Cast<AssignmentSetClause>().ToList();
					NamedTableReference inFrom = spec.FromClause == null ? null : FindTarget(spec.FromClause.TableReferences, target.SchemaObject.BaseIdentifier.Value);
					if (inFrom == null)
						return "UPDATE " + table + " SET " + string.Join(",", sets.Select(c => ColumnName(c.Column) + " = " + Render(c.NewValue)))
							+ Render(spec.FromClause) + Render(spec.WhereClause);
					// the target stands in FROM, as SQL Server allows: update the rows that FROM/WHERE give
					table = Render(inFrom.SchemaObject);
					string refName = inFrom.Alias != null ? Name(inFrom.Alias) : Name(inFrom.SchemaObject.BaseIdentifier);
					var values = sets.Select((c, i) => Render(c.NewValue) + " AS tsql_v" + i);
					return "UPDATE " + table + " SET " + string.Join(",", sets.Select((c, i) => ColumnName(c.Column) + " = tsql_u.tsql_v" + i))
						+ " FROM (SELECT " + refName + ".rowid AS tsql_rid," + string.Join(",", values) + Render(spec.FromClause) + Render(spec.WhereClause)
						+ ") AS tsql_u WHERE " + table + ".rowid = tsql_u.tsql_rid";
				}
				case DeleteStatement del:
				{
					DeleteSpecification spec = del.DeleteSpecification;
					var target = (NamedTableReference)spec.Target;
					if (spec.FromClause == null)
						return "DELETE FROM " + Render(target.SchemaObject) + Render(spec.WhereClause);
					NamedTableReference inFrom = FindTarget(spec.FromClause.TableReferences, target.SchemaObject.BaseIdentifier.Value);
					string refName = inFrom.Alias != null ? Name(inFrom.Alias) : Name(inFrom.SchemaObject.BaseIdentifier);
					return "DELETE FROM " + Render(inFrom.SchemaObject) + " WHERE rowid IN (SELECT " + refName + ".rowid" + Render(spec.FromClause) + Render(spec.WhereClause) + ")";
				}
				case CreateTableStatement ct:
					return "CREATE TABLE " + Render(ct.SchemaObjectName) + " (" + string.Join(",", ct.Definition.ColumnDefinitions.Select(Column)) + ")";
				case AlterTableAddTableElementStatement add:
					return string.Join("; ", add.Definition.ColumnDefinitions.Select(c => "ALTER TABLE " + Render(add.SchemaObjectName) + " ADD COLUMN " + Column(c)));
				case AlterTableDropTableElementStatement drop:
					return string.Join("; ", drop.AlterTableDropTableElements.Select(e => "ALTER TABLE " + Render(drop.SchemaObjectName) + " DROP COLUMN " + Name(e.Name)));
				case DropTableStatement dt:
					return string.Join("; ", dt.Objects.Select(o => "DROP TABLE " + (dt.IsIfExists ? "IF EXISTS " : "") + Render(o)));
				default:
					return Tokens(s.FirstTokenIndex, s.LastTokenIndex, s);
			}
		}

		private string Column(ColumnDefinition c)
		{
			var sb = new StringBuilder(Name(c.ColumnIdentifier));
			if (c.IdentityOptions != null)
				return sb.Append(" INTEGER PRIMARY KEY AUTOINCREMENT").ToString();
			sb.Append(' ').Append(SqliteType(c.DataType));
			if (c.DefaultConstraint != null)
				sb.Append(" DEFAULT (").Append(Render(c.DefaultConstraint.Expression)).Append(')');
			// Only a column-level PRIMARY KEY is carried over; NOT NULL, UNIQUE and other column
			// constraints are dropped, unlike SQL Server, which enforces them.
			if (c.Constraints.OfType<UniqueConstraintDefinition>().Any(u => u.IsPrimaryKey))
				sb.Append(" PRIMARY KEY");
			return sb.ToString();
		}
	}
}
