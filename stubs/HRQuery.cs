// Stand-in for the host ERP's query centre: HRQueryDefine (query definitions and their translation
// into SQL), HRQuery (formula interpreter), HRRptDBWrap (its enums) and VBA.Collection.
// Called members only. A formula ("content") is a SQL expression over the table of its query class.
using System;
using System.Collections.Generic;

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

	public class HRQueryTrans
	{
		public void InitForWeb(object login, object cnn)
		{
			throw new NotImplementedException();
		}

		public void GetParameters(clsCollection queries)
		{
			throw new NotImplementedException();
		}

		public bool TranslateSql(ref clsNormalQuery query, ref clsSqlPart sqlPart, string clsCode, ref VBA.Collection tableParams,
			object parameters, ref clsAddTables addTables, ref VBA.Collection sqlParts)
		{
			throw new NotImplementedException();
		}
	}

	public class clsDB_QueryXMLClass
	{
		public string GetXmlByID(ref object cnn, int id)
		{
			throw new NotImplementedException();
		}

		public bool Insert(ref object cnn, string xml, ref int id)
		{
			throw new NotImplementedException();
		}

		public bool DeleteByID(ref object cnn, int id)
		{
			throw new NotImplementedException();
		}
	}

	public class HRQueryXmlOperClass
	{
		public object Xml2CondItems(ref string xml)
		{
			throw new NotImplementedException();
		}
	}
}

namespace HRQuery
{
	public class clsInterpreter
	{
		public string strField { get; set; } = "";
		public string strFrom { get; set; } = "";

		public void Init(object login, int mode)
		{
			throw new NotImplementedException();
		}

		public void ExecFormula1(string table, short dataType, string formula, ref string text, string queryClass)
		{
			throw new NotImplementedException();
		}
	}
}
