/*
 * Builds a context menu from the settings XML tree and carries out the action of a clicked entry:
 * paste text, launch a program, open the template file, or paste from clipboard history.
 * ConstructMenu clears the strip and recurses over the root's child nodes. It turns separator
 * nodes into separators and every other node into a menu item whose own children become its
 * submenu. Paste items put text on the clipboard and raise OnStringPaste, which this strip handles
 * by bringing the last active window forward and sending it WM_PASTE. AplSetting must be set
 * before ConstructMenu, since items capture it when created; LastAvtiveWindow is read at click
 * time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using WinApi;

namespace ClipClop.User
{
	public class DynamicContextMenuStrip : ContextMenuStrip
	{
		/// <summary>
		/// アプリ開始時にだけ設定される設定情報を使用するメニュー項目の
		/// ための設定情報
		/// </summary>
		private Model.AplSetting aplSetting_;
		
		private ImageList imageList;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Window to paste into; while it is IntPtr.Zero, clicks still set the clipboard but
		/// nothing is pasted.
		/// </summary>
		private IntPtr   lastAvtiveWindow_;
		
		public Model.AplSetting AplSetting
		{
			set { aplSetting_ = value; }
		}
		
		public IntPtr LastAvtiveWindow
		{
			set { lastAvtiveWindow_ = value; }
		}
		#region Member
		/// <summary>
		/// Values are indexes into imageList, matching the order of its named images: 0 is the
		/// default application image and 1 is the folder image.
		/// </summary>
		public enum MenuImageIndex
		{
			DEFAULT_IMAGEINDEX_,
			DEFAULT_FOLDER_,
		}
		
		#region メニューイベントハンドラ
		#region StringPaste
		private class ToolStripMenuItemPastable : ToolStripMenuItem
		{
			public event StringPasteEventHandler OnStringPaste;
			
			public ToolStripMenuItemPastable(string text) : base(text)
			{}
			
			/// <summary>
			/// Sets the clipboard before raising OnStringPaste, so a handler that pastes finds the
			/// text already there; with no subscriber only the clipboard changes.
			/// </summary>
			protected void PasteString(string str)
			{
				CaLib.User.ClipboardAdapter.SetDataObject(str, true);
				if (null != OnStringPaste) {
					OnStringPaste(str);
				}
			}
		}
		
		private class ToolStripMenuItemEx : ToolStripMenuItemPastable
		{
			private readonly XmlNode node_;
			private readonly Model.AplSetting aplSetting_;
			
			public ToolStripMenuItemEx(XmlNode node, Model.AplSetting aplSetting) : 
				                                        base(XmlNodeHelper.GetDisplayString(node))
			{
				node_ = node;
				aplSetting_ = aplSetting;
				Click += this.OnMenuEvent;
			}
			
			public ToolStripMenuItem CreatetMenu()
			{
				ToolStripMenuItem menuItem = new ToolStripMenuItem();
				return menuItem;
			}
			
			/// <summary>
			/// Any exception from either launch path is caught and reported in an error box with
			/// the resource message, the exception text and the command string, so the click
			/// handler does not throw.
			/// </summary>
			public void StartProcess(string exeString, bool document = false)
			{
				try {
					if (document) {
						Util.OpenDocument(exeString);
					}
					else {
						Process.Start(exeString);
					}
				}
				catch (Exception ex) {
					Util.ShowError(ClipClop.Properties.Resources.EF003 +
					                                   Environment.NewLine +
					                                   ex.Message + 
					                                   Environment.NewLine +
					                                   exeString);
				}
			}
			
			public void OnMenuEvent(object sender, EventArgs e)
			{
				// Folder and other non-sentence items do nothing when clicked; they only hold a
				// submenu.
				if (ContextMenuSettingDefinition.Sentence_ != node_.Name) {
					return;
				}
				
				ContextMenuSettingDefinition.SentenceType sentenceType =
				                                         XmlNodeHelper.GetSentenceType(node_);
				switch (sentenceType) {
					case ContextMenuSettingDefinition.SentenceType.execute:
						//	実行
						var executeString = LaunchExec.GetExecuteString(node_);
						StartProcess(executeString);
						break;
					case ContextMenuSettingDefinition.SentenceType.editfile:
						//	編集
						StartProcess(aplSetting_.templateFilePath_, true);
						break;
					case ContextMenuSettingDefinition.SentenceType.clipboardhistory:
						//	クリップボード履歴を追加する親メニュー
						break;
					default: {
						//	クリップボードに値をセットして貼り付け
						var displayValue = ContextMenuSettingHelper.GetValueReplaced(node_, DateTime.Now);
						PasteString(displayValue);
						if (ContextMenuSettingDefinition.SentenceType.complex == sentenceType) {
							//	complexなら後者もコピー
							var latterAttribute = XmlNodeHelper.GetLatterAttribute(node_);
							// This runs after PasteString has pasted the value, so the latter
							// attribute is what remains on the clipboard afterwards.
							CaLib.User.ClipboardAdapter.SetDataObject(latterAttribute, true);
						}
					}break;
				}
			}
		}
		#endregion
		
		#region ClipboardHistory
		private class ToolStripMenuItemClipboardHistory : ToolStripMenuItemEx
		{
			private class SubMenuItem : ToolStripMenuItemPastable
			{
				private const string extensionMark_ = "...";
				
				private readonly string history_;
				
				public SubMenuItem(string history) : base(GetDisplayString(history))
				{
					history_ = history;
					Click += OnHistoryItemClickedEvent;
				}
				
				/// <summary>
				/// Newlines are removed so each entry fits on one menu line, and text longer than
				/// MaxHistoryItemLength is cut and marked. Example: with a limit of 10,
				/// "abcdefghijkl" is shown as "abcdefghij...".
				/// </summary>
				static string GetDisplayString(string history)
				{
					string displayString = history.Replace(Environment.NewLine, "");
					displayString = displayString.Replace("\n", "");
					if (displayString.Length <= ClipClop.Properties.Settings.Default.MaxHistoryItemLength) {
						return displayString;
					}
					displayString = displayString.Substring(0, 
					                ClipClop.Properties.Settings.Default.MaxHistoryItemLength) + extensionMark_;
					return displayString;
				}
				
				public void OnHistoryItemClickedEvent(object sender, EventArgs e)
				{
					// Pastes the full stored text, not the shortened label.
					PasteString(history_);
				}
			}
			/// <summary>
			/// Live collection from the list box, read each time the submenu opens, so new history
			/// shows up without rebuilding the menu.
			/// </summary>
			private ListBox.ObjectCollection history_;
			private StringPasteEventHandler hdr_;
			
			public ToolStripMenuItemClipboardHistory(XmlNode node, Model.AplSetting aplSetting,
				                                     ListBox.ObjectCollection history, StringPasteEventHandler hdr) : 
				                                                                 base(node, aplSetting)
			{
				history_ = history;
				hdr_ = hdr;
				DropDownOpening += this.OnDropDownOpeningEvent;
				// A placeholder child gives the item a submenu, which lets DropDownOpening fire;
				// the placeholder is discarded on the first opening.
				var dummy = new SubMenuItem("dummy");
				dummy.OnStringPaste += hdr_;
				DropDownItems.Add(dummy);
			}
			
			public void OnDropDownOpeningEvent(object sender, EventArgs e)
			{
				// Rebuilds the submenu on every opening, which also drops the placeholder and any
				// items added from child nodes at build time.
				DropDownItems.Clear();
				foreach (object o in history_) {
					// Counts only items already added, so skipped empty entries do not use up the
					// MaxHistoryInMenu limit.
					if (ClipClop.Properties.Settings.Default.MaxHistoryInMenu <= DropDownItems.Count) {
						//	上限件数に達したら終わり
						break;
					}
					
					// Entries that are not strings, or are empty, are skipped.
					var history = o as string;
					if (string.IsNullOrEmpty(history)) {
						continue;
					}
					var subMenuItem = new SubMenuItem(history);
					subMenuItem.OnStringPaste += hdr_;
					DropDownItems.Add(subMenuItem);
				}
				// With no history a disabled placeholder stays, so the item keeps its submenu and
				// opens again once history exists.
				if (DropDownItems.Count == 0) {
					DropDownItems.Add(string.Empty).Enabled = false;
				}
			}
		}
		#endregion
		#endregion
		#endregion
		
		#region Constructor
		public DynamicContextMenuStrip()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
		}
		
		public DynamicContextMenuStrip(IContainer container) : base(container)
		{
			InitializeComponent();
		}
		#endregion
		
		#region DynamicContextMenuStrip 独自 イベントハンドラ
		private void StringPasteEventHandler(string message)
		{
			if (IntPtr.Zero == lastAvtiveWindow_) {
				//	貼り付け先ウィンドウないので終了
				return;
			}
			//	貼り付け先のウィンドウを手前に出す
			User32.SetForegroundWindow(lastAvtiveWindow_);

			//	貼り付ける
			User32.SendMessage(lastAvtiveWindow_, (int)User32.Message.WM_PASTE, IntPtr.Zero, IntPtr.Zero);
		}
		
		/// <summary>
		/// StringPasteEventHandlerから派生したイベントを
		/// 受け取ってStringPasteEventHandlerさせる場合に使われる
		/// </summary>
		/// <param name="message"></param>
		private void PrepareLatterStringEventHandler(string message)
		{
		}
		#endregion
		
		#region ToolStripMenuItem コンストラクト
		/// <summary>
		/// このクラスのおおもとのToolStripMenuItemのconstructを行う
		/// </summary>
		public void ConstructMenu(ContextMenuSettingManager settingManager, ListBox.ObjectCollection history)
		{
			// Clears existing items first, so calling this again rebuilds the whole menu; with no
			// root node the menu stays empty.
			Items.Clear();
			if (null == settingManager.RootNode) {
				return;
			}
			RecursiveConstructMenu(settingManager.RootNode, Items, history);
		}
		
		/// <summary>
		/// メニュー作成メソッド
		/// </summary>
		private void RecursiveConstructMenu(XmlNode parentnode, ToolStripItemCollection items, ListBox.ObjectCollection history)
		{
			foreach (XmlNode child in parentnode.ChildNodes) {
				// Separators get no children and no paste handler.
				if (XmlNodeHelper.GetClassification(child) 
					 == ContextMenuSettingDefinition.Classification.separator) {
					items.Add(new ToolStripSeparator());
					continue;
				}
				
				ToolStripMenuItemEx menuItem = null;
				if (ContextMenuSettingDefinition.Classification.sentence ==
				    	XmlNodeHelper.GetClassification(child)) {
					var sentenceType = XmlNodeHelper.GetSentenceType(child);
					switch (sentenceType) {
						case ContextMenuSettingDefinition.SentenceType.clipboardhistory: 
							// Passes the strip's paste handler for the history sub items, so
							// choosing a history entry pastes into the last active window like any
							// other item.
							menuItem = new ToolStripMenuItemClipboardHistory(child, aplSetting_,
							                                     history, StringPasteEventHandler);
							break;
						case ContextMenuSettingDefinition.SentenceType.execute:
							menuItem = new ToolStripMenuItemEx(child, aplSetting_);
							// Only execute sentences get an icon, taken from the target path.
							menuItem.Image = FindExeImage(child);
							break;
						default:
							menuItem = new ToolStripMenuItemEx(child, aplSetting_);
							break;
					}
				}
				else {
					// Folders and other non-sentence nodes become plain items whose clicks do
					// nothing; the recursion below fills their submenus.
					menuItem = new ToolStripMenuItemEx(child, aplSetting_);
				}
				
				menuItem.OnStringPaste += this.StringPasteEventHandler;
				items.Add(menuItem);
				// Recursion depth equals the XML nesting depth, and each node's children go into
				// its own item's submenu.
				RecursiveConstructMenu(child, menuItem.DropDownItems, history);
			}
		}
		#endregion
		
		#region アプリケーションの場合は自身のアイコンをメニューのアイコンにする
		/// <summary>
		/// Caches each path's image index so an icon is extracted once per path; failed extractions
		/// are not cached and are tried again on the next build.
		/// </summary>
		readonly Dictionary<string, int> exePathToImageIndex = new Dictionary<string, int>();
		
		/// <summary>
		/// アプリケーションの場合は自身のアイコンをメニューのアイコンにする
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		Image FindExeImage(XmlNode node)
		{
			var exePath = LaunchExec.GetExecuteString(node);
			
			int imageIndex;
			if (exePathToImageIndex.TryGetValue(exePath, out imageIndex)) {
				// A cached index beyond the image list falls back to the default image.
				if (imageIndex < imageList.Images.Count) {
					return imageList.Images[imageIndex];
				}
				return imageList.Images[(int)MenuImageIndex.DEFAULT_IMAGEINDEX_];
			}
			
			try {
				using (var icon = Icon.ExtractAssociatedIcon(exePath)) {
					imageList.Images.Add(icon);
				}
				// The new image is the last in the list, so its index is Count - 1, and that index
				// is cached for the path.
				exePathToImageIndex.Add(exePath, imageList.Images.Count - 1);
				return imageList.Images[imageList.Images.Count - 1];
			}
			catch (Exception) {
				//	Iconのない拡張子の場合
			}
			
			try {
				// A path with no associated icon that names a directory gets the folder image;
				// errors here fall through to the default image.
				var attr = File.GetAttributes(exePath);
				if ((attr & FileAttributes.Directory) == FileAttributes.Directory) {
					return imageList.Images[(int)MenuImageIndex.DEFAULT_FOLDER_];
				}
			}
			catch (Exception) {
				//	Filename irregurarityかも。その場合はIconいらないはずだからExceptionは無視でＯＫ
			}
			
			return imageList.Images[(int)MenuImageIndex.DEFAULT_IMAGEINDEX_];
		}
		#endregion
		
		#region イニシャライズ
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources =
			       			new System.ComponentModel.ComponentResourceManager(typeof(DynamicContextMenuStrip));
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// imageList
			// 
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)
			                              (resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList.Images.SetKeyName(0, "application.png");
			this.imageList.Images.SetKeyName(1, "folder-horizontal.png");
			this.ResumeLayout(false);
        }
		#endregion
	}
}
