using System;
using EVVOLIN.HR.PR.MultiLan;
namespace EVVOLIN.HR.PR.Model
{
    /// <summary>
    /// 字段属性枚举
    /// </summary>
    public enum FieldAttribute
    {
        /// <summary>
        /// 编码
        /// </summary>
        [Type(LanType.Code)]
        Code=1,
        /// <summary>
        /// 中文名称
        /// </summary>
        [Type(LanType.Name)]
        Name,
        /// <summary>
        /// 要素类型
        /// </summary>
        [Type(LanType.ElementType)]
        ElementType,
        /// <summary>
        /// 数据类型
        /// </summary>
        [Type(LanType.DataType)]
        DataType,
        /// <summary>
        /// 数据长度
        /// </summary>
        [Type(LanType.DataLength)]
        DataLength,
        /// <summary>
        /// 数据小数位数
        /// </summary>
        [Type(LanType.DataDec)]
        DataDec,
        /// <summary>
        /// 参照类型
        /// </summary>
        [Type(LanType.RefObject)]
        RefObject,
        /// <summary>
        /// 是否使用
        /// </summary>
        [Type(LanType.IsUsed)]
        IsUsed,
        /// <summary>
        /// 是否系统预置
        /// </summary>
        [Type(LanType.IsSys)]
        IsSys,
        /// <summary>
        /// 厂商
        /// </summary>
        Manufacture,
        /// <summary>
        /// 显示顺序
        /// </summary>
        [Type(LanType.DisplayOrder)]
        DisplayOrder,
        /// <summary>
        /// 计算顺序
        /// </summary>
        [Type(LanType.CalculateOrder)]
        CalculateOrder,
        /// <summary>
        /// XML功能编号
        /// </summary>
        XmlID,
        /// <summary>
        /// 表内容
        /// </summary>
        [Type(LanType.Content)]
        Content,
        /// <summary>
        /// 过滤器
        /// </summary>
        [Type(LanType.FilterValue)]
        FilterValue,
        /// <summary>
        /// Excel列
        /// </summary>
        [Type(LanType.ExcelCol)]
        ExcelCol,
        /// <summary>
        /// HR查询项
        /// </summary>
        HRQueryItem,
        /// <summary>
        /// 默认值
        /// </summary>
        [Type(LanType.DefaultValue)]
        DefaultValue,
        /// <summary>
        /// 操作类型
        /// </summary>
        Operate,
        /// <summary>
        /// 关联
        /// </summary>
        Associate
    }

    /// <summary>
    /// 数据类型
    /// </summary>
    public enum PRFieldClassType
    {
        /// <summary>
        /// 数据要素
        /// </summary>
        Element=0,
        /// <summary>
        /// 数据项
        /// </summary>
        Item,
        /// <summary>
        /// Numbered 2, after Element=0 and Item=1.
        /// </summary>
        Field
    }
    /// <summary>
    /// 要素类型
    /// </summary>
    public enum ElementType
    {
        /// <summary>
        /// 数据要素
        /// </summary>
        [Resource(ResType.HR_PR, LanKeys.Element)]
        Element=1,
        /// <summary>
        /// The values follow declaration order from Element=1 through AssignVari=7. Inserting a
        /// member shifts every later value.
        /// </summary>
        [Resource(ResType.HR_PR, LanKeys.Price)]
        Price,
        [Resource(ResType.HR_PR, LanKeys.Quantity)]
        Quantity,
        [Resource(ResType.HR_PR, LanKeys.Item)]
        Item,
        [Resource(ResType.HR_PR, LanKeys.Associate)]
        Associate,
        [Resource(ResType.HR_PR, LanKeys.AssignItem)]
        AssignItem,
        [Resource(ResType.HR_PR, LanKeys.AssignVari)]
        AssignVari
    }
    /// <summary>
    /// 操作类型
    /// </summary>
    public enum OperateType
    {
        /// <summary>
        /// UnOperate=0, Add=1, Modify=2, Del=3, Wrong=4. SaveXmlList writes SQL only for Add,
        /// Modify and Del.
        /// </summary>
        UnOperate = 0,Add,Modify,Del,Wrong
    }
    /// <summary>
    /// 测评类型
    /// </summary>
    public enum PRType
    { 
        /// <summary>
        /// 个人测评
        /// </summary>
        Individual = 0,
        /// <summary>
        /// 团队测评
        /// </summary>
        Collectivity = 1
    }
    /// <summary>
    /// 单据字段的数据类型（hr_sys_itemdict.iItemType 的编码）
    /// </summary>
    public enum PRDataType
    {
        /// <summary>
        /// These are stored codes, so members must not be renumbered. Numbers missing between them
        /// are not codes of this enum.
        /// </summary>
        uf_varchar = 2,
        uf_int = 3,
        uf_money = 4,
        uf_datetime = 5,
        /// <summary>
        /// 逻辑型(6)，新行按数值默认为0
        /// </summary>
        uf_float = 6,
        uf_refer = 9,
        /// <summary>
        /// 自动生成的GUID主键
        /// </summary>
        uf_auto = 13
    }
    /// <summary>
    /// 字段类型（与数据字典 iItemType 编码一致）
    /// </summary>
    public enum PRFieldType
    {
        /// <summary>
        /// Uses the same codes as PRDataType for 2, 3, 4, 5 and 9. Here 6 is Boolean.
        /// </summary>
        String = 2,
        Integer = 3,
        UserDefNumeric = 4,
        Date = 5,
        Boolean = 6,
        Reference = 9
    }
    /// <summary>
    /// 小组的类型
    /// </summary>
    public enum WGDocType
    { 
        /// <summary>
        /// DAWGWorkGroup uses the member table only for WGMember. Every other value selects the
        /// work group table.
        /// </summary>
        WorkGroup = 0,
        WGMember = 1
    }
    /// <summary>
    /// 小组方案配置中一条项目的类型
    /// </summary>
    public enum WGAssignItemType
    { 
        /// <summary>
        /// Explicit values 0 and 1, so reordering members keeps their numbers.
        /// </summary>
        PsnAssignItem = 0,
        WGAssignItemVariable = 1
    }



        public interface IFormula
        {
            string Key { get; set; }
            string Code { get; }
            string QueryClass { get; set; }
            int CalculateOrder { get; set; }
            int XmlID { get; set; }
            int JoinMethod { get; set; }
            int StatWay { get; set; }
            bool Repeat { get; set; }
            object QueryItem { get; set; }
            string Content { get; set; }
            object SqlPart { get; set; }
            Formula MemberDeepClone(); 
        }
}
