namespace EVVOLIN.HR.PR.DAL
{
	/// <summary>
	/// 批量取价时要素的数据类型（wa_prelement.iDataType 的编码）
	/// </summary>
	public class PROperation
	{
		/// <summary>
		/// These numbers match PRDataType and PRFieldType for the same kinds, e.g. 9 is a reference
		/// in all three.
		/// </summary>
		public const int Text = 2;
		public const int Int = 3;
		public const int Money = 4;
		/// <summary>
		/// 参照
		/// </summary>
		public const int View = 9;
	}

	/// <summary>
	/// 查询公式要求的项目数据类型（与 iItemType 编码一致）
	/// </summary>
	public class RptDataType
	{
		public const int s_text = 2;
		/// <summary>
		/// 整数型
		/// </summary>
		public const int s_logical = 3;
		/// <summary>
		/// The same code as PROperation.Money.
		/// </summary>
		public const int s_number = 4;
		/// <summary>
		/// 参照
		/// </summary>
		public const int s_choice = 9;
	}
}
