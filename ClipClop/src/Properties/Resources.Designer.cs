using System.Drawing;
using System.Globalization;
using System.Resources;

namespace ClipClop.Properties
{
	/// <summary>
	/// Resources.resx の厳密に型指定されたリソースクラス（項目を足すときは resx とここに1行ずつ）
	/// </summary>
	internal class Resources
	{
		private static ResourceManager resourceMan;

		internal static ResourceManager ResourceManager
		{
			get
			{
				if( resourceMan == null )
				{
					resourceMan = new ResourceManager( "ClipClop.Properties.Resources", typeof( Resources ).Assembly );
				}
				return resourceMan;
			}
		}

		internal static CultureInfo Culture { get; set; }

		private static string S( string name ) => ResourceManager.GetString( name, Culture );
		private static Bitmap B( string name ) => (Bitmap)ResourceManager.GetObject( name, Culture );
		private static Icon I( string name ) => (Icon)ResourceManager.GetObject( name, Culture );

		#region 文字列
		internal static string EA001 => S( "EA001" );
		internal static string EF001 => S( "EF001" );
		internal static string EF002 => S( "EF002" );
		internal static string EF003 => S( "EF003" );
		internal static string EF004 => S( "EF004" );
		internal static string EF005 => S( "EF005" );
		internal static string EF006 => S( "EF006" );
		internal static string EF007 => S( "EF007" );
		internal static string EF008 => S( "EF008" );
		internal static string EF010 => S( "EF010" );
		internal static string EF011 => S( "EF011" );
		internal static string EF012 => S( "EF012" );
		internal static string EF013 => S( "EF013" );
		internal static string MSG004 => S( "MSG004" );
		internal static string MSG005 => S( "MSG005" );
		internal static string MSG006 => S( "MSG006" );
		internal static string MSG008 => S( "MSG008" );
		internal static string MSG009 => S( "MSG009" );
		internal static string MenuEdit => S( "MenuEdit" );
		internal static string CmbNoScript => S( "CmbNoScript" );
		internal static string ProjectPage => S( "ProjectPage" );
		internal static string PValueOn => S( "PValueOn" );
		internal static string PValueOff => S( "PValueOff" );
		internal static string PGDisplayNameCheckImage => S( "PGDisplayNameCheckImage" );
		internal static string PGDescriptionCheckImage => S( "PGDescriptionCheckImage" );
		internal static string PGDisplayNameMaxImage => S( "PGDisplayNameMaxImage" );
		internal static string PGDescriptionMaxImage => S( "PGDescriptionMaxImage" );
		internal static string PGDisplayNameImageHight => S( "PGDisplayNameImageHight" );
		internal static string PGDescriptionImageHight => S( "PGDescriptionImageHight" );
		internal static string PGDisplayNameTemplateFilePath => S( "PGDisplayNameTemplateFilePath" );
		internal static string PGDescriptionTemplateFilePath => S( "PGDescriptionTemplateFilePath" );
		internal static string PGDisplayNameBackup => S( "PGDisplayNameBackup" );
		internal static string PGDescriptionBackup => S( "PGDescriptionBackup" );
		internal static string PGDisplayNameAlwaysTop => S( "PGDisplayNameAlwaysTop" );
		internal static string PGDescriptionAlwaysTop => S( "PGDescriptionAlwaysTop" );
		internal static string PGDisplayNameOpacity => S( "PGDisplayNameOpacity" );
		internal static string PGDescriptionOpacity => S( "PGDescriptionOpacity" );
		internal static string PGDisplayNameWindowFont => S( "PGDisplayNameWindowFont" );
		internal static string PGDescriptionWindowFont => S( "PGDescriptionWindowFont" );
		internal static string PGDisplayNameMinimizeOnStart => S( "PGDisplayNameMinimizeOnStart" );
		internal static string PGDescriptionMinimizeOnStart => S( "PGDescriptionMinimizeOnStart" );
		internal static string PGDisplayNameMaxHistory => S( "PGDisplayNameMaxHistory" );
		internal static string PGDescriptionMaxHistory => S( "PGDescriptionMaxHistory" );
		internal static string PGDisplayNameInheritHistory => S( "PGDisplayNameInheritHistory" );
		internal static string PGDescriptionInheritHistory => S( "PGDescriptionInheritHistory" );
		internal static string PGDisplayNameCheckFileList => S( "PGDisplayNameCheckFileList" );
		internal static string PGDescriptionCheckFileList => S( "PGDescriptionCheckFileList" );
		internal static string PGDisplayNameUseBufferText => S( "PGDisplayNameUseBufferText" );
		internal static string PGDescriptionUseBufferText => S( "PGDescriptionUseBufferText" );
		internal static string PGDisplayNameMaxBufferText => S( "PGDisplayNameMaxBufferText" );
		internal static string PGDescriptionMaxBufferText => S( "PGDescriptionMaxBufferText" );
		internal static string PGDisplayNameImageHistory => S( "PGDisplayNameImageHistory" );
		internal static string PGDescriptionImageHistory => S( "PGDescriptionImageHistory" );
		internal static string PGDisplayNameScriptFolder => S( "PGDisplayNameScriptFolder" );
		internal static string PGDescriptionScriptFolder => S( "PGDescriptionScriptFolder" );
		internal static string PGDisplayNameHotkeyActive => S( "PGDisplayNameHotkeyActive" );
		internal static string PGDescriptionHotkeyActive => S( "PGDescriptionHotkeyActive" );
		internal static string PGDisplayNameHotkeyDeleteHistory => S( "PGDisplayNameHotkeyDeleteHistory" );
		internal static string PGDescriptionHotkeyDeleteHistory => S( "PGDescriptionHotkeyDeleteHistory" );
		internal static string PGDisplayNameHotkeyTemplatePopup => S( "PGDisplayNameHotkeyTemplatePopup" );
		internal static string PGDescriptionHotkeyTemplatePopup => S( "PGDescriptionHotkeyTemplatePopup" );
		#endregion

		#region アイコン
		internal static Icon pasteActive => I( "pasteActive" );
		internal static Icon pasteDark => I( "pasteDark" );
		internal static Icon paste_yellow => I( "paste_yellow" );
		#endregion

		#region 画像
		internal static Bitmap paste => B( "paste" );
		internal static Bitmap paste_256 => B( "paste_256" );
		internal static Bitmap edit => B( "edit" );
		internal static Bitmap Settings => B( "Settings" );
		internal static Bitmap application => B( "application" );
		internal static Bitmap Help => B( "Help" );
		internal static Bitmap eventlog => B( "eventlog" );
		internal static Bitmap GoToPreviousMessage => B( "GoToPreviousMessage" );
		internal static Bitmap EditPen => B( "EditPen" );
		internal static Bitmap DeleteHS => B( "DeleteHS" );
		internal static Bitmap saveHS => B( "saveHS" );
		internal static Bitmap Add => B( "Add" );
		internal static Bitmap folders_stack => B( "folders_stack" );
		internal static Bitmap ui_splitter => B( "ui_splitter" );
		internal static Bitmap CopyHS => B( "CopyHS" );
		internal static Bitmap CutHS => B( "CutHS" );
		internal static Bitmap PasteHS => B( "PasteHS" );
		internal static Bitmap GoDown => B( "GoDown" );
		internal static Bitmap _lock => B( "lock" );
		internal static Bitmap lock_unlock => B( "lock_unlock" );
		#endregion
	}
}
