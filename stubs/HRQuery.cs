// Stand-in for the host ERP's query centre: HRQueryDefine (query definitions and their translation
// into SQL), HRQuery (formula interpreter), HRRptDBWrap (its enums) and VBA.Collection.
// Called members only. A formula ("content") is a SQL expression over the table of its query class.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace HRRptDBWrap
{
	public enum eumFieldDataTypes
	{
		CharType = 2,
		IntType = 3,
		NumType = 4,
		LogicalType = 6,
		ReferenceType = 9
	}

	public enum eumRptGatherDataType
	{
		DetailItems = 0,
		eumGatherManySum,
		eumGatherManyAvg,
		eumGatherManyMax,
		eumGatherManyMin,
		eumGatherManyCnt,
		eumGatherAll
	}
}

namespace VBA
{
	public class Collection : List<object>
	{
	}
}

namespace HRQueryDefine
{
	using HRRptDBWrap;

	public enum eumQueryJoinMethod
	{
		eumJoinMethodNone = 0,
		eumJoinMethodEarlier = 1
	}

	/// <summary>Data type of a formula's result. eumInteger/s_number and eumNumeric/s_logical are one code each.</summary>
	public enum eumRptDataType
	{
		s_text = 0,
		eumInteger = 1,
		s_number = 1,
		eumNumeric = 2,
		s_logical = 2,
		eumMoney,
		eumDate,
		s_date = eumDate,
		eumDatetime,
		s_datetime = eumDatetime,
		eumBinary,
		s_binary = eumBinary,
		eumImage,
		s_image = eumImage,
		eumVariant,
		s_guid,
		s_time
	}

	public interface _clsSqlPart
	{
		string strSelect { get; set; }
		string strFrom { get; set; }
		string strWhere { get; set; }
		eumRptGatherDataType iStatWay { get; set; }
	}

	public interface clsSqlPart : _clsSqlPart
	{
		eumRptDataType iDataType { get; set; }
	}

	public class clsSqlPartClass : clsSqlPart
	{
		public string strSelect { get; set; } = "";
		public string strFrom { get; set; } = "";
		public string strWhere { get; set; } = "";
		public eumRptGatherDataType iStatWay { get; set; }
		public eumRptDataType iDataType { get; set; }
	}

	public interface clsCollection
	{
		void AddItem(ref object item, ref string key);
	}

	public class clsCollectionClass : List<object>, clsCollection
	{
		public void AddItem(ref object item, ref string key)
		{
			Add(item);
		}
	}

	public interface clsNormalQuery
	{
		eumQueryJoinMethod iJoinMethod { get; set; }
		string vClsCode { get; set; }
		string vStatContent { get; set; }
		string vXml { get; set; }
		eumRptGatherDataType iStatWay { get; set; }
		bool bRepeat { get; set; }
		clsCollectionClass CondItems { get; set; }
	}

	public class clsNormalQueryClass : clsNormalQuery
	{
		public eumQueryJoinMethod iJoinMethod { get; set; }
		public string vClsCode { get; set; } = "";
		public string vStatContent { get; set; } = "";
		public string vXml { get; set; } = "";
		public eumRptGatherDataType iStatWay { get; set; }
		public bool bRepeat { get; set; }
		public clsCollectionClass CondItems { get; set; }
	}

	public class clsAddTables
	{
	}

	/// <summary>One filter condition: Field Operator Value, joined to the one before it by Relation (and/or).</summary>
	public class clsCondItem
	{
		public string Field { get; set; } = "";
		public string Operator { get; set; } = "=";
		public string Value { get; set; } = "";
		public string Relation { get; set; } = "and";
	}

	public class HRQueryTrans
	{
		private ADODB.Connection _cnn;

		public void InitForWeb(object login, object cnn)
		{
			_cnn = (ADODB.Connection)cnn;
		}

		/// <summary>The queries take no run-time parameters: nothing to ask for.</summary>
		public void GetParameters(clsCollection queries)
		{
		}

		/// <summary>
		/// strSelect: the formula (its columns qualified by their table), in the aggregate of the stat way
		/// (eumGatherAll and DetailItems: none, and iStatWay comes back as DetailItems so that no caller groups);
		/// strFrom: the table of the query class, or its join; strWhere: the conditions; iDataType: the result's type.
		/// False when the formula or a condition can't be translated.
		/// </summary>
		public bool TranslateSql(ref clsNormalQuery query, ref clsSqlPart sqlPart, string clsCode, ref VBA.Collection tableParams,
			object parameters, ref clsAddTables addTables, ref VBA.Collection sqlParts)
		{
			var source = new QueryClassSource(_cnn, string.IsNullOrEmpty(clsCode) ? query.vClsCode : clsCode, null);
			var part = new clsSqlPartClass { strFrom = source.From };
			if ((query.vStatContent ?? "").Trim().Length > 0)
			{
				if (!source.Translate(query.vStatContent, out string expr, out FormulaType type, out _))
					return false;
				string aggregate = Aggregate(query.iStatWay);
				part.strSelect = aggregate == null ? expr : aggregate + "(" + expr + ")";
				part.iStatWay = aggregate == null ? eumRptGatherDataType.DetailItems : query.iStatWay;
				if (aggregate == "count")
					type = FormulaType.Integer;
				else if ((aggregate == "sum" || aggregate == "avg") && type != FormulaType.Integer && type != FormulaType.Numeric)
					type = FormulaType.Variant;
				part.iDataType = QueryClassSource.RptType(type);
			}
			clsCollectionClass conds = query.CondItems;
			if (conds == null)
			{
				string xml = query.vXml;
				conds = (clsCollectionClass)new HRQueryXmlOperClass().Xml2CondItems(ref xml);
			}
			try
			{
				part.strWhere = source.Where(conds);
			}
			catch (ArgumentException)
			{
				return false;
			}
			sqlPart = part;
			return true;
		}

		private static string Aggregate(eumRptGatherDataType statWay)
		{
			switch (statWay)
			{
				case eumRptGatherDataType.eumGatherManySum: return "sum";
				case eumRptGatherDataType.eumGatherManyAvg: return "avg";
				case eumRptGatherDataType.eumGatherManyMax: return "max";
				case eumRptGatherDataType.eumGatherManyMin: return "min";
				case eumRptGatherDataType.eumGatherManyCnt: return "count";
				default: return null;
			}
		}
	}

	/// <summary>Filter XML kept by integer ID in the host table hr_bd_queryxml (iID, nXml).</summary>
	public class clsDB_QueryXMLClass
	{
		public string GetXmlByID(ref object cnn, int id)
		{
			object n;
			ADODB.Recordset rs = ((ADODB.Connection)cnn).Execute("select nXml from hr_bd_queryxml where iID = " + id, out n, 0);
			return rs.EOF || rs.Fields["nXml"].Value == DBNull.Value ? "" : rs.Fields["nXml"].Value.ToString();
		}

		public bool Insert(ref object cnn, string xml, ref int id)
		{
			object n;
			ADODB.Recordset rs = ((ADODB.Connection)cnn).Execute("declare @id int; set @id = (select isnull(max(iID), 0) + 1 from hr_bd_queryxml); "
				+ "insert into hr_bd_queryxml (iID, nXml) values (@id, N'" + (xml ?? "").Replace("'", "''") + "'); select @id as iID", out n, 0);
			id = Convert.ToInt32(rs.Fields["iID"].Value);
			return true;
		}

		public bool DeleteByID(ref object cnn, int id)
		{
			object n;
			((ADODB.Connection)cnn).Execute("delete from hr_bd_queryxml where iID = " + id, out n, 0);
			return true;
		}
	}

	/// <summary>
	/// Filter XML: a root element (any name) whose child elements are the conditions, in order, e.g.
	/// &lt;Conditions&gt;&lt;Item Field="cdeptcode" Operator="=" Value="01"/&gt;&lt;Item Relation="or" Field="EleAmount0001" Operator="&amp;gt;=" Value="100"/&gt;&lt;/Conditions&gt;
	/// Field: a column (or expression) of the query class's table(s); Operator: = &lt;&gt; &gt; &gt;= &lt; &lt;= like, not like, in, not in
	/// (Value split at ';'), is null, is not null; Relation: and (the default) or or, joining it to the condition before.
	/// </summary>
	public class HRQueryXmlOperClass
	{
		public object Xml2CondItems(ref string xml)
		{
			var items = new clsCollectionClass();
			if (string.IsNullOrWhiteSpace(xml))
				return items;
			var doc = new XmlDocument { XmlResolver = null };
			doc.LoadXml(xml);
			foreach (XmlNode node in doc.DocumentElement.ChildNodes)
			{
				if (!(node is XmlElement e))
					continue;
				items.Add(new clsCondItem
				{
					Field = e.GetAttribute("Field"),
					Operator = e.HasAttribute("Operator") ? e.GetAttribute("Operator") : "=",
					Value = e.GetAttribute("Value"),
					Relation = e.HasAttribute("Relation") ? e.GetAttribute("Relation") : "and"
				});
			}
			return items;
		}
	}

	internal enum FormulaType
	{
		Null,
		Text,
		Integer,
		Numeric,
		Date,
		Guid,
		Variant
	}

	/// <summary>
	/// The table(s) of a query class and its formulas: a formula is a T-SQL expression over their columns. The columns and
	/// their types come from the data dictionary (hr_sys_itemdict.iItemType), else from the table itself.
	/// </summary>
	internal sealed class QueryClassSource
	{
		private readonly ADODB.Connection _cnn;
		private readonly string[] _tables;
		private readonly Dictionary<string, (string Table, FormulaType Type)> _columns = new Dictionary<string, (string, FormulaType)>(StringComparer.OrdinalIgnoreCase);
		private readonly HashSet<string> _missing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		public readonly string From;

		public QueryClassSource(ADODB.Connection cnn, string clsCode, string table)
		{
			_cnn = cnn;
			switch ((clsCode ?? "").ToUpper())
			{
				case "0107": _tables = new[] { "wa_prdetail" }; break;
				case "11W01": _tables = new[] { "wa_prwgdetail" }; break;
				case "11W02": _tables = new[] { "wa_prassignresult", "wa_prassignprocess" }; break;
				case "11W03": _tables = new[] { "wa_prassignprocess" }; break;
				case "11W04": _tables = new[] { "wa_prprice" }; break;
				default:
					if (string.IsNullOrEmpty(table))
						throw new ArgumentException("未知的取数类别 " + clsCode);
					_tables = new[] { table };
					break;
			}
			// a result row and the process row of its team, so that the result's formula can use the team's variables
			From = _tables.Length == 1 ? _tables[0] : "wa_prassignresult left join wa_prassignprocess on wa_prassignresult.cassignkey = wa_prassignprocess.ckey";
			object n;
			ADODB.Recordset rs = _cnn.Execute("select ctablecode, citemcode, iitemtype from hr_sys_itemdict where ctablecode in (N'" + string.Join("',N'", _tables.Select(t => t.Replace("'", "''"))) + "')", out n, 0);
			for (; !rs.EOF; rs.MoveNext())
			{
				string t = Array.Find(_tables, x => string.Equals(x, rs.Fields["ctablecode"].Value.ToString(), StringComparison.OrdinalIgnoreCase));
				string c = rs.Fields["citemcode"].Value.ToString();
				// the first table of the class wins a name that both hold
				if (!_columns.TryGetValue(c, out var had) || Array.IndexOf(_tables, t) < Array.IndexOf(_tables, had.Table))
					_columns[c] = (t, ItemType(Convert.ToInt32(rs.Fields["iitemtype"].Value)));
			}
		}

		public static FormulaType ItemType(int itemType)
		{
			switch (itemType)
			{
				case 2: case 9: return FormulaType.Text;
				case 3: case 6: return FormulaType.Integer;
				case 4: return FormulaType.Numeric;
				case 5: return FormulaType.Date;
				case 13: return FormulaType.Guid;
				default: return FormulaType.Variant;
			}
		}

		public static eumRptDataType RptType(FormulaType type)
		{
			switch (type)
			{
				case FormulaType.Text: return eumRptDataType.s_text;
				case FormulaType.Integer: return eumRptDataType.eumInteger;
				case FormulaType.Numeric: return eumRptDataType.eumNumeric;
				case FormulaType.Date: return eumRptDataType.eumDate;
				case FormulaType.Guid: return eumRptDataType.s_guid;
				default: return eumRptDataType.eumVariant;
			}
		}

		// a column the dictionary doesn't name: the first table that has it, its type from a value it holds
		private bool Lookup(string name, out (string Table, FormulaType Type) column)
		{
			if (_columns.TryGetValue(name, out column))
				return true;
			if (_missing.Contains(name))
				return false;
			object n;
			string quoted = "[" + name.Replace("]", "]]") + "]";
			foreach (string t in _tables)
			{
				ADODB.Recordset rs = _cnn.Execute("select columnproperty(object_id('" + t.Replace("'", "''") + "'), '" + name.Replace("'", "''") + "', 'PRECISION') as p", out n, 0);
				if (rs.EOF || rs.Fields["p"].Value == DBNull.Value)
					continue;
				rs = _cnn.Execute("select top 1 " + quoted + " as v from " + t + " where " + quoted + " is not null", out n, 0);
				FormulaType type = rs.EOF ? FormulaType.Variant : ValueType(rs.Fields["v"].Value);
				_columns[name] = column = (t, type);
				return true;
			}
			_missing.Add(name);
			return false;
		}

		private static FormulaType ValueType(object v)
		{
			switch (v)
			{
				case int _: case long _: case short _: case byte _: case bool _: return FormulaType.Integer;
				case decimal _: case double _: case float _: return FormulaType.Numeric;
				case DateTime _: return FormulaType.Date;
				case Guid _: return FormulaType.Guid;
				case string _: return FormulaType.Text;
				default: return FormulaType.Variant;
			}
		}

		/// <summary>The formula with each bare column qualified by its table, and its type; false (and why) when it doesn't parse.</summary>
		public bool Translate(string formula, out string sql, out FormulaType type, out string error)
		{
			ScalarExpression e = new TSql170Parser(true).ParseExpression(new StringReader(formula), out IList<ParseError> errors);
			sql = null;
			type = FormulaType.Variant;
			error = errors.Count > 0 ? errors[0].Message : e == null ? "公式为空" : null;
			if (error != null)
				return false;
			var columns = new ColumnFinder();
			e.Accept(columns);
			var qualified = new Dictionary<int, ColumnReferenceExpression>();
			foreach (ColumnReferenceExpression c in columns.Bare)
				if (Lookup(c.MultiPartIdentifier.Identifiers[0].Value, out var col))
					qualified[c.FirstTokenIndex] = c;
			var sb = new StringBuilder();
			for (int i = e.FirstTokenIndex; i <= e.LastTokenIndex; i++)
			{
				if (qualified.TryGetValue(i, out ColumnReferenceExpression c))
				{
					string name = c.MultiPartIdentifier.Identifiers[0].Value;
					// table.column as the query centre writes it: CalcOrder finds a step's use of an item by that text
					bool plain = System.Text.RegularExpressions.Regex.IsMatch(name, "^[A-Za-z_][A-Za-z0-9_]*$");
					sb.Append(_columns[name].Table).Append(plain ? "." + name : ".[" + name + "]");
					i = c.LastTokenIndex;
				}
				else
					sb.Append(e.ScriptTokenStream[i].Text);
			}
			sql = sb.ToString();
			type = TypeOf(e);
			return true;
		}

		// the columns named without a table, outside subqueries
		private sealed class ColumnFinder : TSqlFragmentVisitor
		{
			public readonly List<ColumnReferenceExpression> Bare = new List<ColumnReferenceExpression>();
			private readonly List<ScalarSubquery> _subqueries = new List<ScalarSubquery>();

			public override void Visit(ScalarSubquery node)
			{
				_subqueries.Add(node);
			}

			public override void Visit(ColumnReferenceExpression node)
			{
				if (node.ColumnType == ColumnType.Regular && node.MultiPartIdentifier != null && node.MultiPartIdentifier.Count == 1
					&& !_subqueries.Exists(s => s.FirstTokenIndex <= node.FirstTokenIndex && node.LastTokenIndex <= s.LastTokenIndex))
					Bare.Add(node);
			}
		}

		private FormulaType TypeOf(ScalarExpression e)
		{
			switch (e)
			{
				case NullLiteral _: return FormulaType.Null;
				case IntegerLiteral _: return FormulaType.Integer;
				case NumericLiteral _: case RealLiteral _: case MoneyLiteral _: return FormulaType.Numeric;
				case StringLiteral _: return FormulaType.Text;
				case ColumnReferenceExpression c:
					if (c.MultiPartIdentifier == null)
						return FormulaType.Variant;
					string name = c.MultiPartIdentifier.Identifiers[c.MultiPartIdentifier.Count - 1].Value;
					string table = c.MultiPartIdentifier.Count > 1 ? c.MultiPartIdentifier.Identifiers[c.MultiPartIdentifier.Count - 2].Value : null;
					return Lookup(name, out var col) && (table == null || string.Equals(table, col.Table, StringComparison.OrdinalIgnoreCase))
						? col.Type : FormulaType.Variant;
				case ParenthesisExpression p: return TypeOf(p.Expression);
				case UnaryExpression u: return TypeOf(u.Expression);
				case BinaryExpression b: return Arith(b.BinaryExpressionType, TypeOf(b.FirstExpression), TypeOf(b.SecondExpression));
				case CastCall c: return DataType(c.DataType);
				case ConvertCall c: return DataType(c.DataType);
				case SearchedCaseExpression s: return Choose(s.WhenClauses.Select(w => w.ThenExpression).Append(s.ElseExpression));
				case SimpleCaseExpression s: return Choose(s.WhenClauses.Select(w => w.ThenExpression).Append(s.ElseExpression));
				case CoalesceExpression c: return Choose(c.Expressions);
				case RightFunctionCall _: return FormulaType.Text;
				case FunctionCall f: return Function(f);
				default: return FormulaType.Variant;
			}
		}

		private FormulaType Function(FunctionCall f)
		{
			FormulaType First() => f.Parameters.Count > 0 ? TypeOf(f.Parameters[0]) : FormulaType.Variant;
			switch (f.FunctionName.Value.ToLower())
			{
				case "sum": case "avg":
					FormulaType t = First();
					return t == FormulaType.Integer || t == FormulaType.Numeric ? t : FormulaType.Variant;
				case "max": case "min": case "abs": case "round": case "floor": case "ceiling":
					return First();
				case "isnull":
					return First() == FormulaType.Null ? Choose(f.Parameters) : First();
				case "count": case "len":
					return FormulaType.Integer;
				case "upper": case "lower": case "ltrim": case "rtrim": case "replace":
					return FormulaType.Text;
				case "getdate":
					return FormulaType.Date;
				default:
					return FormulaType.Variant;
			}
		}

		private static FormulaType DataType(DataTypeReference t)
		{
			switch (t.Name.BaseIdentifier.Value.ToLower())
			{
				case "int": case "smallint": case "tinyint": case "bigint": case "bit": return FormulaType.Integer;
				case "decimal": case "numeric": case "money": case "smallmoney": case "float": case "real": return FormulaType.Numeric;
				case "char": case "varchar": case "nchar": case "nvarchar": case "text": case "ntext": return FormulaType.Text;
				case "date": case "datetime": case "smalldatetime": case "datetime2": return FormulaType.Date;
				case "uniqueidentifier": return FormulaType.Guid;
				default: return FormulaType.Variant;
			}
		}

		// + - * / % as T-SQL types them: text + text is text, a text operand is converted to the other's number
		private static FormulaType Arith(BinaryExpressionType op, FormulaType a, FormulaType b)
		{
			if (a == FormulaType.Null || b == FormulaType.Null)
				return a == FormulaType.Null ? b : a;
			if (a == FormulaType.Variant || b == FormulaType.Variant || a == FormulaType.Guid || b == FormulaType.Guid)
				return FormulaType.Variant;
			if (a == FormulaType.Text && b == FormulaType.Text)
				return op == BinaryExpressionType.Add ? FormulaType.Text : FormulaType.Variant;
			if (a == FormulaType.Date || b == FormulaType.Date)
				return op == BinaryExpressionType.Add || op == BinaryExpressionType.Subtract ? FormulaType.Date : FormulaType.Variant;
			return a == FormulaType.Numeric || b == FormulaType.Numeric ? FormulaType.Numeric : FormulaType.Integer;
		}

		// the type of case/coalesce/isnull: by T-SQL's precedence (date, decimal, int, text)
		private FormulaType Choose(IEnumerable<ScalarExpression> values)
		{
			FormulaType result = FormulaType.Null;
			foreach (ScalarExpression v in values)
			{
				FormulaType t = v == null ? FormulaType.Null : TypeOf(v);
				if (t == FormulaType.Null || t == result)
					continue;
				if (result == FormulaType.Null)
					result = t;
				else if (t == FormulaType.Variant || result == FormulaType.Variant || t == FormulaType.Guid || result == FormulaType.Guid)
					return FormulaType.Variant;
				else
					result = Rank(t) > Rank(result) ? t : result;
			}
			return result;
		}

		private static int Rank(FormulaType t)
		{
			return t == FormulaType.Date ? 4 : t == FormulaType.Numeric ? 3 : t == FormulaType.Integer ? 2 : 1;
		}

		/// <summary>The conditions as one bracketed predicate ("" when none); ArgumentException for one that can't be translated.</summary>
		public string Where(clsCollectionClass conds)
		{
			var sb = new StringBuilder();
			foreach (clsCondItem c in conds ?? new clsCollectionClass())
			{
				if (!Translate(c.Field ?? "", out string field, out FormulaType type, out string error))
					throw new ArgumentException("条件项 " + c.Field + ": " + error);
				bool number = type == FormulaType.Integer || type == FormulaType.Numeric;
				string op = string.Join(" ", (c.Operator ?? "=").Trim().ToLower().Split(' ', StringSplitOptions.RemoveEmptyEntries));
				string cond;
				switch (op)
				{
					case "=": case "<>": case "!=": case ">": case ">=": case "<": case "<=":
						cond = field + " " + op + " " + Literal(c.Value, number);
						break;
					case "like": case "not like":
						cond = field + " " + op + " " + Literal(c.Value, false);
						break;
					case "in": case "not in":
						cond = field + " " + op + " (" + string.Join(",", (c.Value ?? "").Split(';').Select(v => Literal(v, number))) + ")";
						break;
					case "is null": case "is not null":
						cond = field + " " + op;
						break;
					default:
						throw new ArgumentException("条件项 " + c.Field + ": 不支持的运算符 " + c.Operator);
				}
				if (sb.Length > 0)
					sb.Append(string.Equals((c.Relation ?? "").Trim(), "or", StringComparison.OrdinalIgnoreCase) ? " or " : " and ");
				sb.Append(cond);
			}
			return sb.Length == 0 ? "" : "(" + sb + ")";
		}

		private static string Literal(string value, bool number)
		{
			value = value ?? "";
			return number && decimal.TryParse(value.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal d)
				? d.ToString(CultureInfo.InvariantCulture) : "N'" + value.Replace("'", "''") + "'";
		}
	}
}

namespace HRQuery
{
	using HRQueryDefine;

	public class clsInterpreter
	{
		private U8login.clsLogin _login;

		public string strField { get; set; } = "";
		public string strFrom { get; set; } = "";

		public void Init(object login, int mode)
		{
			_login = (U8login.clsLogin)login;
		}

		/// <summary>
		/// strField: the formula over the table(s) of the query class (e.g. 11W04 wa_prprice), its columns qualified;
		/// strFrom: " from " and those tables; text: the translated formula. Opens its own connection from the login.
		/// </summary>
		public void ExecFormula1(string table, short dataType, string formula, ref string text, string queryClass)
		{
			var cnn = new ADODB.Connection();
			cnn.Open(_login.UfDbName);
			try
			{
				var source = new QueryClassSource(cnn, queryClass, table);
				if (!source.Translate(formula ?? "", out string sql, out _, out string error))
					throw new ArgumentException("公式 " + formula + " 有误: " + error);
				strField = sql;
				strFrom = " from " + source.From;
				text = sql;
			}
			finally
			{
				cnn.Close();
			}
		}
	}
}
