/*
 * User-scoped settings kept in one process-wide instance reached through Default. Each typed
 * property is a thin cast over the base class's string-keyed indexer, and that indexer yields the
 * DefaultSettingValue text, converted to the property type, until a value is stored. The string
 * key in each accessor must match its property name exactly, because the indexer looks settings up
 * by that name. Changes stay in memory until Save runs; Save touches every property before handing
 * over to the base class, so the written file holds a value for each key.
 */
using System.Configuration;

namespace ClipClop.Properties
{
	/// <summary>
	/// ユーザー設定（Save() でユーザーフォルダの user.config に保存される）
	/// </summary>
	internal sealed partial class Settings : ApplicationSettingsBase
	{
		/// <summary>
		/// Synchronized returns a wrapper that serializes access to the indexer, so this single
		/// instance can be read and written from more than one thread; it is built once, when the
		/// type is first used.
		/// </summary>
		private static Settings defaultInstance = (Settings)Synchronized( new Settings() );

		public static Settings Default
		{
			// Always the same wrapped instance, so a change made through it is seen by every other
			// caller before and after Save.
			get { return defaultInstance; }
		}

		/// <summary>
		/// 保存する。Mono は一度も代入していない項目を空の値で user.config に書き、次の起動で
		/// 既定値が失われるので、保存の前に全項目を今の値で代入し直す。
		/// </summary>
		public override void Save()
		{
			// Properties lists every declared setting, including ones never read or assigned in
			// this run, which is what lets the loop cover all of them.
			foreach( SettingsProperty p in Properties )
			{
				// The read yields the stored value or, when there is none, the attribute default;
				// writing that same value back changes nothing in memory but turns each setting
				// into an assigned one.
				this[p.Name] = this[p.Name];
			}
			// Runs only after the loop has finished, so the file is written once with every value
			// already in place.
			base.Save();
		}

		/// <summary>AplSetting.ToString() の文字列（空なら既定値）</summary>
		[UserScopedSetting, DefaultSettingValue( "" )]
		public string AplSetting { get { return (string)this["AplSetting"]; } set { this["AplSetting"] = value; } }

		/// <summary>動作ログの最大件数</summary>
		[UserScopedSetting, DefaultSettingValue( "1000" )]
		public int ActionLogMax { get { return (int)this["ActionLogMax"]; } set { this["ActionLogMax"] = value; } }

		/// <summary>定型文メニューに出す履歴の最大文字数</summary>
		[UserScopedSetting, DefaultSettingValue( "40" )]
		public int MaxHistoryItemLength { get { return (int)this["MaxHistoryItemLength"]; } set { this["MaxHistoryItemLength"] = value; } }

		/// <summary>定型文メニューに出す履歴の最大件数</summary>
		[UserScopedSetting, DefaultSettingValue( "20" )]
		public int MaxHistoryInMenu { get { return (int)this["MaxHistoryInMenu"]; } set { this["MaxHistoryInMenu"] = value; } }

		/// <summary>アプリケーションデータフォルダ内の履歴ファイル名</summary>
		[UserScopedSetting, DefaultSettingValue( "history.txt" )]
		public string HistoryFileName { get { return (string)this["HistoryFileName"]; } set { this["HistoryFileName"] = value; } }

		/// <summary>アプリケーションデータフォルダ内の画像履歴ファイル名</summary>
		[UserScopedSetting, DefaultSettingValue( "imagehistory.txt" )]
		public string ImageFileName { get { return (string)this["ImageFileName"]; } set { this["ImageFileName"] = value; } }

		/// <summary>アプリケーションデータフォルダ内のバッファーファイル名</summary>
		[UserScopedSetting, DefaultSettingValue( "buffer.txt" )]
		public string BufferFileName { get { return (string)this["BufferFileName"]; } set { this["BufferFileName"] = value; } }

		/// <summary>初期定型文をコピー済みか</summary>
		[UserScopedSetting, DefaultSettingValue( "False" )]
		public bool CopiedInitialTemplate { get { return (bool)this["CopiedInitialTemplate"]; } set { this["CopiedInitialTemplate"] = value; } }

		/// <summary>最後に選んだスクリプトファイル名</summary>
		[UserScopedSetting, DefaultSettingValue( "" )]
		public string LastScriptFilename { get { return (string)this["LastScriptFilename"]; } set { this["LastScriptFilename"] = value; } }

		/// <summary>起動後にフォームを隠すまでの待ち時間（ミリ秒）</summary>
		[UserScopedSetting, DefaultSettingValue( "500" )]
		public int WaitBeforeHide { get { return (int)this["WaitBeforeHide"]; } set { this["WaitBeforeHide"] = value; } }

		/// <summary>定型文ファイルのバックアップ（gzip）の拡張子</summary>
		[UserScopedSetting, DefaultSettingValue( "bak.gz" )]
		public string BackupFileExt { get { return (string)this["BackupFileExt"]; } set { this["BackupFileExt"] = value; } }

		/// <summary>取り込み時に通知アイコンを黄色にしておく時間（ミリ秒）</summary>
		[UserScopedSetting, DefaultSettingValue( "500" )]
		public int BlickNotifyIconInterval { get { return (int)this["BlickNotifyIconInterval"]; } set { this["BlickNotifyIconInterval"] = value; } }

		/// <summary>履歴ウィンドウの位置と大きさ</summary>
		[UserScopedSetting, DefaultSettingValue( "" )]
		public string WindowGeometryHistoryForm { get { return (string)this["WindowGeometryHistoryForm"]; } set { this["WindowGeometryHistoryForm"] = value; } }

		/// <summary>定型文設定ウィンドウの位置と大きさ</summary>
		[UserScopedSetting, DefaultSettingValue( "" )]
		public string WindowGeometryTemplateSetting { get { return (string)this["WindowGeometryTemplateSetting"]; } set { this["WindowGeometryTemplateSetting"] = value; } }

		/// <summary>テキストファイル保存ダイアログの初期フォルダ</summary>
		[UserScopedSetting, DefaultSettingValue( "" )]
		public string InitialDirectoryTextFile { get { return (string)this["InitialDirectoryTextFile"]; } set { this["InitialDirectoryTextFile"] = value; } }

		/// <summary>画像保存ダイアログの初期フォルダ</summary>
		[UserScopedSetting, DefaultSettingValue( "" )]
		public string InitialDirectoryImageFile { get { return (string)this["InitialDirectoryImageFile"]; } set { this["InitialDirectoryImageFile"] = value; } }

		/// <summary>QTClip メニュー定義ファイルを開くダイアログの初期フォルダ</summary>
		[UserScopedSetting, DefaultSettingValue( "" )]
		public string InitialDirectoryQtFile { get { return (string)this["InitialDirectoryQtFile"]; } set { this["InitialDirectoryQtFile"] = value; } }

		/// <summary>定型文 XML ファイルのダイアログの初期フォルダ</summary>
		[UserScopedSetting, DefaultSettingValue( "" )]
		public string InitialDirectoryXmlFile { get { return (string)this["InitialDirectoryXmlFile"]; } set { this["InitialDirectoryXmlFile"] = value; } }

		/// <summary>スクリプトファイルの検索パターン</summary>
		[UserScopedSetting, DefaultSettingValue( "*.py" )]
		public string ScriptFileExt { get { return (string)this["ScriptFileExt"]; } set { this["ScriptFileExt"] = value; } }

		/// <summary>画像履歴の項目の余白（ピクセル）</summary>
		[UserScopedSetting, DefaultSettingValue( "4" )]
		public int ImageHistorySpacing { get { return (int)this["ImageHistorySpacing"]; } set { this["ImageHistorySpacing"] = value; } }

		/// <summary>Google Documents のテキスト書き出しの URL（{0} は文書 ID）</summary>
		[UserScopedSetting, DefaultSettingValue( "https://docs.google.com/document/d/{0}/export?format=txt" )]
		public string GoogleDocumentsExportUrl { get { return (string)this["GoogleDocumentsExportUrl"]; } set { this["GoogleDocumentsExportUrl"] = value; } }
	}
}
