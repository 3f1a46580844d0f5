/*
 * Holds the application's settings as public properties that are shown in a PropertyGrid and saved
 * as text. ToString writes one "Name=value" line per public property through reflection, using
 * Encode for IReversible values and the type's TypeConverter for the rest. Create reads such lines
 * back into a fresh default instance, skipping unknown names and any value that fails to convert
 * or is out of range. Ranged properties check values in their setters, so a bad saved value keeps
 * its default.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using CaLib.User.DynamicProperty;
using CaLib.User.PropertyGridUtil;
using ClipClop.Model.ImageHistory;
using ClipClop.Properties;

namespace ClipClop.Model
{
	/// <summary>
	/// アプリケーションの設定です。文字列(1行に「名前=値」)との相互変換で保存します。
	/// 公開プロパティが設定項目で、設定画面の PropertyGrid に並びます。
	/// </summary>
	public class AplSetting
	{
		/// <summary>このアプリケーションのデータフォルダ(無ければ作ります)</summary>
		public static readonly string APP_DATA_FOLDER_ = Directory.CreateDirectory(
			Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ClipClop")).FullName;

		/// <summary>ホットキーの種類。値がホットキーの番号です。</summary>
		public enum Hotkeys
		{
			/// <summary>
			/// Each enum value indexes hotkeys_, so member order must match that array: Active is
			/// 0, DeleteHistory 1, TemplatePopup 2.
			/// </summary>
			Active,
			DeleteHistory,
			TemplatePopup,
		}

		/// <summary>
		/// Category names group the rows in the PropertyGrid.
		/// </summary>
		private const string CATEGORY_WINDOW_ = "表示";
		private const string CATEGORY_HISTORY_ = "履歴";
		private const string CATEGORY_TEMPLATE_ = "定型文";
		private const string CATEGORY_ACTION_ = "動作";
		private const string CATEGORY_HOTKEY_ = "ホットキー";

		/// <summary>
		/// Field initializers bypass the setter checks, so these defaults must stay inside the
		/// setter ranges.
		/// </summary>
		private double opacity_ = 1.0;
		private int maxHistory_ = 50;
		private int maxBufferText_ = 20;
		/// <summary>
		/// The array is readonly, but its elements change through the hotkey setters; its length of
		/// 3 is what GetHotKeyCount reports.
		/// </summary>
		private readonly Keys[] hotkeys_ = new Keys[] {
			Keys.Control | Keys.Alt | Keys.Z,
			Keys.Control | Keys.Alt | Keys.D,
			Keys.Control | Keys.Alt | Keys.X,
		};

		/// <summary>
		/// The display name and description are looked up by key in Resources when the attributes
		/// are created.
		/// </summary>
		[Category(CATEGORY_TEMPLATE_)]
		[DisplayNameLocalized(typeof(Resources), "PGDisplayNameTemplateFilePath")]
		[DescriptionLocalized(typeof(Resources), "PGDescriptionTemplateFilePath")]
		public string templateFilePath_ { get; set; } = Path.Combine(APP_DATA_FOLDER_, "ClipClopTemplate.xml");

		[Category(CATEGORY_TEMPLATE_)]
		[DisplayNameLocalized(typeof(Resources), "PGDisplayNameBackup")]
		[DescriptionLocalized(typeof(Resources), "PGDescriptionBackup")]
		public bool bBackup_ { get; set; } = true;

		[Category(CATEGORY_WINDOW_)]
		[DisplayNameLocalized(typeof(Resources), "PGDisplayNameAlwaysTop")]
		[DescriptionLocalized(typeof(Resources), "PGDescriptionAlwaysTop")]
		public bool bAlwaysTop_ { get; set; }

		[Category(CATEGORY_WINDOW_)]
		[DisplayNameLocalized(typeof(Resources), "PGDisplayNameOpacity")]
		[DescriptionLocalized(typeof(Resources), "PGDescriptionOpacity")]
		public double Opacity
		{
			get { return opacity_; }
			set
			{
				// 0.1～1.0 (両端を含む)
				if (value < 0.1 || 1.0 < value) throw new ArgumentOutOfRangeException();
				// Reached only for values that pass the range check; Create relies on the throw to
				// keep the default.
				opacity_ = value;
			}
		}

		[Category(CATEGORY_WINDOW_)]
		[DisplayNameLocalized(typeof(Resources), "PGDisplayNameWindowFont")]
		[DescriptionLocalized(typeof(Resources), "PGDescriptionWindowFont")]
		public Font WindowFont_ { get; set; } = Control.DefaultFont;

		[Category(CATEGORY_WINDOW_)]
		[DisplayNameLocalized(typeof(Resources), "PGDisplayNameMinimizeOnStart")]
		[DescriptionLocalized(typeof(Resources), "PGDescriptionMinimizeOnStart")]
		public bool bMinimizeOnStart_ { get; set; }

		[Category(CATEGORY_HISTORY_)]
		[DisplayNameLocalized(typeof(Resources), "PGDisplayNameMaxHistory")]
		[DescriptionLocalized(typeof(Resources), "PGDescriptionMaxHistory")]
		public int MaxHistory
		{
			get { return maxHistory_; }
			set
			{
				// 1～1000 (両端を含む)
				if (value < 1 || 1000 < value) throw new ArgumentOutOfRangeException();
				// Example: "MaxHistory=0" in saved text throws here, and MaxHistory stays 50.
				maxHistory_ = value;
			}
		}

		[Category(CATEGORY_HISTORY_)]
		[DisplayNameLocalized(typeof(Resources), "PGDisplayNameInheritHistory")]
		[DescriptionLocalized(typeof(Resources), "PGDescriptionInheritHistory")]
		public bool bInheritHistory_ { get; set; } = true;

		[Category(CATEGORY_HISTORY_)]
		[DisplayNameLocalized(typeof(Resources), "PGDisplayNameCheckFileList")]
		[DescriptionLocalized(typeof(Resources), "PGDescriptionCheckFileList")]
		public bool bCheckFileList_ { get; set; } = true;

		[Category(CATEGORY_HISTORY_)]
		[DisplayNameLocalized(typeof(Resources), "PGDisplayNameUseBufferText")]
		[DescriptionLocalized(typeof(Resources), "PGDescriptionUseBufferText")]
		public bool bUseBufferText_ { get; set; } = true;

		[Category(CATEGORY_HISTORY_)]
		[DisplayNameLocalized(typeof(Resources), "PGDisplayNameMaxBufferText")]
		[DescriptionLocalized(typeof(Resources), "PGDescriptionMaxBufferText")]
		public int MaxBufferText
		{
			get { return maxBufferText_; }
			set
			{
				// 1～100 (両端を含む)
				if (value < 1 || 100 < value) throw new ArgumentOutOfRangeException();
				// Same pattern: an out-of-range value leaves 20.
				maxBufferText_ = value;
			}
		}

		[Category(CATEGORY_HISTORY_)]
		[DisplayNameLocalized(typeof(Resources), "PGDisplayNameImageHistory")]
		[DescriptionLocalized(typeof(Resources), "PGDescriptionImageHistory")]
		public ImageHistoryOptions imageHistoryOptions_ { get; set; } = new ImageHistoryOptions() { bEnable_ = true };

		/// <summary>
		/// FolderNameEditor gives this string row a folder browse button in the PropertyGrid.
		/// </summary>
		[Category(CATEGORY_ACTION_)]
		[DisplayNameLocalized(typeof(Resources), "PGDisplayNameScriptFolder")]
		[DescriptionLocalized(typeof(Resources), "PGDescriptionScriptFolder")]
		[Editor(typeof(System.Windows.Forms.Design.FolderNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public string sriptFileFolder_ { get; set; } = string.Empty;

		[Category(CATEGORY_HOTKEY_)]
		[DisplayNameLocalized(typeof(Resources), "PGDisplayNameHotkeyActive")]
		[DescriptionLocalized(typeof(Resources), "PGDescriptionHotkeyActive")]
		public Keys HotkeyActive
		{
			get { return hotkeys_[(int)Hotkeys.Active]; }
			// Writes into the shared array, so GetHotKeyAt sees the change.
			set { hotkeys_[(int)Hotkeys.Active] = value; }
		}

		[Category(CATEGORY_HOTKEY_)]
		[DisplayNameLocalized(typeof(Resources), "PGDisplayNameHotkeyDeleteHistory")]
		[DescriptionLocalized(typeof(Resources), "PGDescriptionHotkeyDeleteHistory")]
		public Keys HotkeyDeleteHistory
		{
			get { return hotkeys_[(int)Hotkeys.DeleteHistory]; }
			set { hotkeys_[(int)Hotkeys.DeleteHistory] = value; }
		}

		[Category(CATEGORY_HOTKEY_)]
		[DisplayNameLocalized(typeof(Resources), "PGDisplayNameHotkeyTemplatePopup")]
		[DescriptionLocalized(typeof(Resources), "PGDescriptionHotkeyTemplatePopup")]
		public Keys HotkeyTemplatePopup
		{
			get { return hotkeys_[(int)Hotkeys.TemplatePopup]; }
			set { hotkeys_[(int)Hotkeys.TemplatePopup] = value; }
		}

		/// <summary>ホットキーの数</summary>
		public int GetHotKeyCount()
		{
			return hotkeys_.Length;
		}

		/// <summary>index 番目(Hotkeysの値)のホットキー。Keys.Noneなら登録しません。</summary>
		public Keys GetHotKeyAt(int index)
		{
			// Throws IndexOutOfRangeException outside 0 to GetHotKeyCount() - 1.
			return hotkeys_[index];
		}

		/// <summary>
		/// ToString の文字列から設定を作ります。空文字列なら既定値です。
		/// 読めない項目は既定値のままにします。
		/// </summary>
		public static AplSetting Create(string value)
		{
			AplSetting setting = new AplSetting();
			// Splitting on both '\r' and '\n' and dropping empty entries handles the line ends
			// that AppendLine writes; null input gives no lines and all defaults.
			foreach (string line in (value ?? string.Empty).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int index = line.IndexOf('=');
				// Only the first '=' splits, so a value may contain '='; lines without '=' or with
				// unknown names (matched case-sensitively) are skipped.
				PropertyInfo pi = index < 0 ? null : typeof(AplSetting).GetProperty(line.Substring(0, index));
				if (pi == null) continue;

				string text = line.Substring(index + 1);
				try
				{
					// A property whose current value is IReversible is decoded in place, keeping
					// the existing instance; all others get a new value from the type's converter.
					object current = pi.GetValue(setting, null);
					if (current is IReversible)
						((IReversible)current).Decode(text);
					else
						pi.SetValue(setting, TypeDescriptor.GetConverter(pi.PropertyType).ConvertFromInvariantString(text), null);
				}
				catch (Exception ex)
				{
					// Reflection wraps setter exceptions in TargetInvocationException, so the
					// inner message is logged and the property keeps its prior value. Example:
					// "Opacity=5" logs the range error and leaves 1.0.
					Trace.WriteLine(string.Format("AplSetting.Create {0}: {1}", line, (ex.InnerException ?? ex).Message));
				}
			}
			return setting;
		}

		/// <summary>
		/// 全設定を「名前=値」の行にします。Create で元に戻せます。
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			// Reflection returns properties in no set order, but Create matches them by name, so
			// the order does not matter.
			foreach (PropertyInfo pi in typeof(AplSetting).GetProperties())
			{
				object current = pi.GetValue(this, null);
				// Uses the same two paths as Create, so each value round-trips: Encode pairs with
				// Decode, and ConvertToInvariantString pairs with ConvertFromInvariantString.
				string text = current is IReversible ? ((IReversible)current).Encode()
					: TypeDescriptor.GetConverter(pi.PropertyType).ConvertToInvariantString(current);
				// Example: the default MaxHistory gives the line "MaxHistory=50".
				sb.Append(pi.Name).Append('=').AppendLine(text);
			}
			return sb.ToString();
		}
	}
}
