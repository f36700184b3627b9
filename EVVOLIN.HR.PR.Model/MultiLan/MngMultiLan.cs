/*
 * Reads texts by id from this assembly's embedded resource set. It always asks with the invariant
 * culture, so the neutral resources are used whatever the thread's culture. LoadFormat fills the
 * text's numbered placeholders from args. The enums and the two attributes tag enum fields with a
 * language type and with a resource module and key, which the attributes store in private fields.
 */
using System;
using System.Globalization;
using System.Resources;

namespace EVVOLIN.HR.PR.MultiLan
{
	/// <summary>
	/// 多语言资源管理：按资源编号取提示文本（zh-CN）
	/// </summary>
	public static class MngMultiLan
	{
		private static readonly ResourceManager _resource =
			new ResourceManager("EVVOLIN.HR.PR.MultiLan.MultiLan", typeof(MngMultiLan).Assembly);

		/// <summary>
		/// 取得资源编号对应的文本
		/// </summary>
		public static string LoadID(string id)
		{
			return _resource.GetString(id, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// 取得资源编号对应的文本，并以参数格式化
		/// </summary>
		public static string LoadFormat(string id, params string[] args)
		{
			// An id with no resource gives a null format, which string.Format rejects with
			// ArgumentNullException.
			return string.Format(LoadID(id), args);
		}
	}

	/// <summary>
	/// 字段属性的多语言类型
	/// </summary>
	public enum LanType
	{
		Code, Name, ElementType, DataType, DataLength, DataDec, RefObject, IsUsed, IsSys,
		DisplayOrder, CalculateOrder, Content, FilterValue, ExcelCol, DefaultValue
	}

	/// <summary>
	/// 资源所属模块
	/// </summary>
	public enum ResType
	{
		HR_PR
	}

	/// <summary>
	/// 要素类型的资源键
	/// </summary>
	public enum LanKeys
	{
		Element, Price, Quantity, Item, Associate, AssignItem, AssignVari
	}

	/// <summary>
	/// 标记枚举成员的多语言类型
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TypeAttribute : Attribute
	{
		private LanType _lanType;
		public TypeAttribute(LanType lanType)
		{
			_lanType = lanType;
		}
	}

	/// <summary>
	/// 标记枚举成员的资源
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class ResourceAttribute : Attribute
	{
		private ResType _resType;
		private LanKeys _key;
		public ResourceAttribute(ResType resType, LanKeys key)
		{
			_resType = resType;
			_key = key;
		}
	}
}
