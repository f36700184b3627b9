/*
 * Holds the metadata of one salary formula: a code and key, the query class derived from them,
 * calculation order, join and statistic settings, content text and two untyped payloads, QueryItem
 * and SqlPart. Every member is a plain get/set pair over a protected field. Only the two-argument
 * constructor derives a value, and MemberDeepClone produces the copy.
 */
namespace EVVOLIN.HR.PR.Model
{
	/// <summary>
	/// 公式计算单据的薪资表体元数据
	/// </summary>
	public class Formula:IFormula
	{
		protected object _hrQueryItem;
        protected string _key="";
		protected string _code="";
		protected string _queryClass="";
		protected int _calculateOrder=0;
		protected int _xmlID =0;
        protected int _joinMethod = 0;
        protected bool _repeat = false;
        protected int _statWay = 0;
        protected string _content = "";
        protected object _sqlPart = null;

        public Formula(string code)
        {
            this._code = code;
		}

        /// <summary>
        /// QueryClass is what is left of key after cutting code's length off its end, so code
        /// "gz01" with key "wagz01" gives "wa". A key no longer than code gives "". The key is not
        /// checked to end with code.
        /// </summary>
        public Formula(string code, string key)
        {
            this._code = code;
            this._key = key;
            this._queryClass = key.Length > code.Length ? key.Substring(0, key.Length - code.Length) : "";
        }

		public Formula()
        {
		}

        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

		public string Code
		{
			get {return _code;}
			set {_code=value;}
		}

		public string QueryClass
		{
			get {return _queryClass;}
			set {_queryClass=value;}
		}

		public int CalculateOrder
		{
			get {return _calculateOrder;}
			set {_calculateOrder=value;}
		}

		public int XmlID
		{
			get {return _xmlID;}
			set {_xmlID=value;}
		}

		public int JoinMethod
		{
			get {return _joinMethod;}
			set {_joinMethod=value;}
		}

		public int StatWay{
			get{return _statWay;}
			set{_statWay=value;}
		}

		public bool Repeat
		{
			get {return _repeat;}
			set {_repeat=value;}
		}

		public object QueryItem
		{
			get {return _hrQueryItem;}
			set {_hrQueryItem=value;}
		}
		public string Content
		{
			get {return _content;}
			set {_content=value;}
		}

        //待提取的计算依据
        public object SqlPart
        {
            get { return _sqlPart; }
            set { _sqlPart = value; }
        }

		/// <summary>
		/// Copies each property into a new instance with XmlID reset to -1. QueryClass is set
		/// explicitly because the one-argument constructor does not derive it. QueryItem and
		/// SqlPart are object references shared with the source.
		/// </summary>
		public Formula MemberDeepClone()
		{
			Formula obj = new Formula(this.Code);
			obj.QueryClass = this.QueryClass;
			obj.CalculateOrder = this.CalculateOrder;
			obj.Content = this.Content;
			obj.JoinMethod = this.JoinMethod;
			obj.QueryItem = this.QueryItem;
			obj.Repeat = this.Repeat;
			obj.SqlPart = this.SqlPart;
			obj.StatWay = this.StatWay;
			obj.XmlID =-1;
            obj.Key = this.Key;
			return obj;
		}
	}
}
