/*
 * Expands backslash codes in a settings node's displayed value into parts of a given date and
 * time. It also reads or writes the name, value and type attributes of settings nodes. The static
 * constructor builds two cultures and a fixed table of Trans entries once. GetValueReplaced walks
 * the string and, at each backslash, tries the table entries in order, appending the matching
 * entry's rendering of the date. The attribute setters first check the node's element name and
 * return false for nodes they do not handle.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

namespace ClipClop.User
{
	/// <summary>
	/// ContextMenuSettingManagerから使われるユーティリティ的な処理を詰め合わせる
	/// </summary>
	public abstract class ContextMenuSettingHelper
	{
		#region XmlNode属性系
		/// <summary>
		/// 'value'属性に指定すると置き換えられるものの定義
		/// </summary>
		const char ESCAPE_SEQUENCE = '\\';
		/// <summary>
		/// Japanese culture whose calendar is replaced with the Japanese era calendar, so formats
		/// using it (such as the g era specifier in \g) render era-based years.
		/// </summary>
		readonly static CultureInfo jpCulture_;
		readonly static CultureInfo enCulture_;
		readonly static Trans[] transTable_;
		
		static ContextMenuSettingHelper()
		{
			jpCulture_ = new CultureInfo("ja-JP");
			jpCulture_.DateTimeFormat.Calendar = new System.Globalization.JapaneseCalendar();
			enCulture_ = new CultureInfo("en-US");
			// Every code starts with a backslash and ends with a non-backslash, except \\, which
			// is last. So after one match the later entries cannot match at the advanced position.
			// Example for 5 March 2024, with / as the current culture's date separator: \x gives
			// 24/3/5, \0x gives 24/03/05 and \Y gives 2024.
			transTable_ = new Trans[] {
				new Trans(@"\x", "%y/%M/%d",   null),
				new Trans(@"\0x", "yy/MM/dd",  null),
				new Trans(@"\g", "gyy",        jpCulture_),
				new Trans(@"\m", "MM",         null),
				new Trans(@"\d", "dd",         null),
				new Trans(@"\B", "MMMM",       enCulture_),
				new Trans(@"\w", "ddd",        jpCulture_),
				new Trans(@"\A", "dddd",       enCulture_),
				new Trans(@"\X", "HH:mm:ss",   null),
				new Trans(@"\r", "hh:mm:ss tt", enCulture_),
				new TransYear(@"\Y", "",            enCulture_),
				new Trans(@"\0m", "MM", null),
				new Trans(@"\0d", "dd", null),
				new TransEscapeSequence(),
			};
		}

		/// <summary>
		/// node の 'value' 属性に str をセットする。
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public static bool SetValueAttribute(XmlNode node, string str, XmlDocument doc)
		{
			if (ContextMenuSettingDefinition.Sentence_ != node.Name) {
				return false;
			}
			// A missing value attribute is created, so the call succeeds on any Sentence_ node.
			var vattr = node.Attributes["value"];
			if (null == vattr) {
				vattr = doc.CreateAttribute("value");
				node.Attributes.Append(vattr);
			}
			vattr.Value = str;
			return true;
		}
		
		/// <summary>
		/// nameのセット
		/// whenによって自動でセットされるのでNameブロック専用
		/// </summary>
		/// <param name="node"></param>
		/// <param name="str"></param>
		/// <param name="doc"></param>
		/// <returns></returns>
		public static bool SetNameAttribute(XmlNode node, string str, XmlDocument doc)
		{
			if (ContextMenuSettingDefinition.Sentence_ != node.Name &&
			    ContextMenuSettingDefinition.Folder_ != node.Name) {
				return false;
			}
			var vattr = node.Attributes["name"];
			if (null == vattr) {
				vattr = doc.CreateAttribute("name");
				node.Attributes.Append(vattr);
			}
			vattr.Value = str;
			return true;
		}
		
		/// <summary>
		/// nameのリムーブ
		/// whenによって自動でリムーブされるのでNameブロック専用
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public static bool RemoveNameAttribute(XmlNode node)
		{
			// Only Sentence_ nodes are handled here, while SetNameAttribute also accepts Folder_
			// nodes; a missing name attribute still counts as success.
			if (ContextMenuSettingDefinition.Sentence_ != node.Name) {
				return false;
			}
			var attr = node.Attributes["name"];
			//	属性がないのではNameブロックにする
			if (null == attr) {
				return true;
			}
			node.Attributes.Remove(attr);
			return true;
		}
		
		public static bool SetTypeAttribute(XmlNode node, ContextMenuSettingDefinition.SentenceType sentenceType)
		{
			if (ContextMenuSettingDefinition.Sentence_ != node.Name) {
				return false;
			}
			XmlAttribute vattr = node.Attributes["type"];
			// Unlike the value and name setters, a missing type attribute is not created: the call
			// returns false and leaves the node unchanged.
			if (null == vattr) {
				return false;
			}
			vattr.Value = sentenceType.ToString();
			return true;
		}
		#endregion
		
		/// <summary>
		/// Returns true only when both the magicnumber and version attributes are present with
		/// non-empty values.
		/// </summary>
		public static bool IsRoot(XmlNode root)
		{
			if (string.IsNullOrEmpty(XmlNodeHelper.GetAttributeValue(root, 
			                              ContextMenuSettingDefinition.RootAttribute.magicnumber.ToString())) ||
				string.IsNullOrEmpty(XmlNodeHelper.GetAttributeValue(root, 
				                              ContextMenuSettingDefinition.RootAttribute.version.ToString()))) {
				return false;
			}

			return true;
		}
		
		/// <summary>
		/// node の値を取り出して、置き換え定義で置き換えた文字列を返す。
		/// </summary>
		/// <param name="node"></param>
		/// <param name="now"></param>
		/// <returns></returns>
		public static string GetValueReplaced(XmlNode node, DateTime now)
		{
			string str = XmlNodeHelper.GetDisplayValue(node);
			
			// A null display value yields an empty string, not null.
			if (null == str) {
				return string.Empty;
			}
			
			// Strings with no backslash are returned as they are, without building a copy.
			if (!str.Contains(ESCAPE_SEQUENCE)) {
				return str;
			}
			
			StringBuilder ret = new StringBuilder();
			for (int i = 0; i < str.Length; ++i) {
				if (ESCAPE_SEQUENCE != str[i]) {
					ret.Append(str[i]);
					continue;
				}
				
				bool processed = false;
				foreach (var trans in transTable_) {
					//処理済文字を省き文字列の最後にたどり着いてないかチェック
					if ((str.Length - i) < trans.CompLen) {
						continue;
					}
					//置換パタンと一致するか
					if (trans.Compare(str.Substring(i))) {
						ret.Append(trans.Rep(now));
						// Moves i to the last character of the matched code, and the loop's ++i
						// resumes after it. Example: in "a\0xb" a match at i=1 with length 3 sets
						// i to 3, and scanning resumes at 'b'.
						i = i + trans.CompLen - 1;
						processed = true;
					}
				}
				// A backslash followed by no known code is kept literally, so "\q" stays "\q".
				if (!processed) {
					ret.Append(str[i]);
				}
			}
			return ret.ToString();
		}
		
		/// <summary>
		/// 'value'属性に指定すると置き換えられるものの定義クラス
		/// </summary>
		private class Trans
		{
			protected readonly string meta_;
			protected readonly string format_;
			protected readonly CultureInfo culture_;
			
			public Trans(string meta, string format, CultureInfo culture)
			{
				meta_ = meta;
				format_ = format;
				culture_ = culture;
			}
			
			public int CompLen {
				get { return meta_.Length; }
			}
			
			/// <summary>
			/// With no culture, the current culture formats the date; otherwise the entry's fixed
			/// culture does, so \B and \A always give English month and day names.
			/// </summary>
			public virtual string Rep(DateTime now)
			{
				if (null == culture_) {
					return now.ToString(format_);
				}
				return now.ToString(format_, culture_);
			}
			
			public bool Compare(string s)
			{
				// Compares only the first meta-length characters of s, using a culture-sensitive,
				// case-sensitive comparison, so s may hold the rest of the input after the code.
				if (0 != string.Compare(meta_, 0, s, 0, meta_.Length)) {
					return false;
				}
				return true;
			}
		}
		
		/// <summary>
		/// 置き換え文字列がEscapeSequenceの場合の拡張定義クラス
		/// </summary>
		private class TransEscapeSequence : Trans
		{
			public TransEscapeSequence() : base(@"\\", "", null)
			{}
			
			public override string Rep(DateTime now)
			{
				// Turns the two-character code \\ into one backslash, which lets a literal
				// backslash appear before a letter that is also a code.
				return @"\";
			}
		}
		private class TransYear : Trans
		{
			public TransYear(string meta, string format, CultureInfo culture) : 
				                               base(meta, format, culture)
			{
				
			}
			
			/// <summary>
			/// Formats only the year number, so with the empty format \Y yields the full year, such
			/// as 2024.
			/// </summary>
			public override string Rep(DateTime now)
			{
				if (null == culture_) {
					return now.Year.ToString(format_);
				}
				return now.Year.ToString(format_, culture_);
			}
		}
	}
}
