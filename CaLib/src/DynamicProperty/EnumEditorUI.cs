/*
 * Lets a property-grid drop-down edit an enum value. SetData takes the enum type from the property
 * descriptor, lists each public static field not hidden by EnumItemAttribute and marks the items
 * named by the starting value; types with FlagsAttribute use the checked list, others the
 * single-choice list. While the drop-down is open, ItemCheck keeps the zero-valued item exclusive
 * and keeps the last check from being cleared, and selection changes show the item's display name
 * and description. GetValue rebuilds the enum value from the checked or selected names, falling
 * back to the starting value. SetData must run first, since the other members rely on the type,
 * service and items it sets.
 */
using System;
using System.Text;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using System.ComponentModel;

namespace CaLib.User.DynamicProperty
{
    public partial class EnumEditorUI : UserControl
    {
        #region private sub members

        /// <summary>
        /// 一連の列挙値アイテムデータ
        /// </summary>
        private class EnumItemData
        {
            // 列挙値の定義名
            private string m_Name = string.Empty;
            // 列挙値表示名
            private string m_DispName = string.Empty;
            // 列挙値の説明文
            private string m_Description = string.Empty;
            // 列挙値データのインデックス
            private int m_Index = -1;

            /// <summary>
            /// デフォルトコンストラクタ
            /// </summary>
            public EnumItemData()
            {
            }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="name">列挙値の定義名</param>
            /// <param name="dispayName">列挙値表示名</param>
            /// <param name="description">説明文</param>
            public EnumItemData(string name, string dispayName, string description)
            {
                Name = name;
                DispName = dispayName;
                Description = description;
            }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="name">列挙値の定義名</param>
            /// <param name="dispayName">列挙値表示名</param>
            /// <param name="description">説明文</param>
            /// <param name="position">インデックス</param>
            public EnumItemData(string name, string dispayName, string description, int position)
            {
                Name = name;
                DispName = dispayName;
                Description = description;
                // Index must equal the item's position in its list, because SetData passes it
                // straight to SetItemChecked and SetSelected.
                Index = position;
            }

            /// <summary>
            /// 列挙値の定義名
            /// </summary>
            public string Name
            {
                get { return m_Name; }
                set { m_Name = value; }
            }

            /// <summary>
            /// 列挙値表示名
            /// </summary>
            public string DispName
            {
                get { return m_DispName; }
                set { m_DispName = value; }
            }

            /// <summary>
            /// 説明文
            /// </summary>
            public string Description
            {
                get { return m_Description; }
                set { m_Description = value; }
            }

            /// <summary>
            /// 列挙値データのインデックス
            /// </summary>
            public int Index
            {
                get { return m_Index; }
                set { m_Index = value; }
            }

            /// <summary>
            /// 列挙値表示名の文字列表現を返す
            /// </summary>
            /// <returns>列挙値表示名</returns>
            public override string ToString()
            {
                // ListBox shows each item through ToString, so the lists display the display name
                // rather than the class name.
                return m_DispName;
            }
        }

        // 選択ダイアログを閉じるイベント処理を設定するためのコントロールサービスです。
        private IWindowsFormsEditorService m_editorService = null;
        // 編集対象の列挙型
        private Type m_Type = Type.Missing.GetType();
        // 値が 0 の列挙値アイテムのインデックス
        private int m_NoneIndex = -1;
        // 値の変更処理中にチェック変更イベントを処理しないためのフラグ
        private bool m_bNoFire = false;
        // 列挙値の選択値の単体・複数を区別するフラグ
        private bool m_bFlag = false;
        // 列挙値の初期値
        private int m_Value = 0;

        #endregion

        #region public sub members

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public EnumEditorUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ユーザーコントロールに列挙値の一覧と初期値を設定します。
        /// </summary>
        /// <param name="context">編集対象プロパティのコンテキスト</param>
        /// <param name="editorService">ドロップダウンを閉じるためのサービス</param>
        /// <param name="value">列挙値の初期値</param>
        public void SetData(ITypeDescriptorContext context, IWindowsFormsEditorService editorService, int value)
        {
            m_editorService = editorService;
            // Context and its PropertyDescriptor must be non-null here; the enum type is known
            // only through them.
            m_Type = context.PropertyDescriptor.PropertyType;
            m_Value = value;
            // Only FlagsAttribute declared on the enum type itself switches to multi-choice mode.
            if (context.PropertyDescriptor.PropertyType.GetCustomAttributes(typeof(FlagsAttribute), false).Length > 0)
            {
                m_bFlag = true;
            }
            lstEnumValue.Visible = !m_bFlag;
            chklstEnumValue.Visible = m_bFlag;
            chklstEnumValue.Items.Clear();
            lstEnumValue.Items.Clear();

            ListBox lstctl;
            // CheckedListBox derives from ListBox, so one variable drives both fill paths.
            lstctl = (m_bFlag) ? (ListBox)chklstEnumValue : (ListBox)lstEnumValue;
            
            // Static excludes the enum's instance field, so only the named constants are read.
            System.Reflection.FieldInfo[] fi = m_Type.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
            TypeConverter tc = System.ComponentModel.TypeDescriptor.GetConverter(m_Type);
            // SetItemChecked below raises ItemCheck; the flag keeps the handler's exclusivity
            // rules from undoing the starting checks.
            m_bNoFire = true;
            foreach (System.Reflection.FieldInfo item in fi)
            {
                string strName = item.Name;
                string strDispName = strName;
                string strDescription = string.Empty;
                bool bBrowsable=true;
                // 指定の列挙値に属性指定があるかどうかをチェック
                EnumItemAttribute[] atts = item.GetCustomAttributes(typeof(EnumItemAttribute), false) as EnumItemAttribute[];
                // 属性指定があれば、
                if(atts != null && atts.Length > 0)
                {
                    // Browsableプロパティが設定されていればそれを優先して表示
                    bBrowsable = atts[0].Browsable;
                    // Descriptionプロパティが設定されていればその値を使用
                    strDescription = (atts[0].Description != null) ? atts[0].Description : strDescription;
                }
                if (bBrowsable)
                {
                    // The converter supplies the display name; the default enum converter gives
                    // the member name.
                    strDispName = tc.ConvertToString(item.GetValue(null));
                    // The unboxing cast needs the enum's underlying type to be int. If several
                    // members equal 0, the last listed one becomes the exclusive item.
                    if ((int)item.GetValue(null) == 0)
                    {
                        m_NoneIndex = lstctl.Items.Count;
                    }
                    // Count before Add is the position the item lands at; hidden members take no
                    // position.
                    lstctl.Items.Add(new EnumItemData(strName, strDispName, strDescription, lstctl.Items.Count));
                }
            }

            // For flags, format "G" yields comma-separated names: with Read=1 and Write=2, the
            // value 3 gives "Read, Write", which split and trim turn into "Read" and "Write". A
            // value with no matching name formats as a number, matches no item and leaves nothing
            // marked.
            string[] vals = System.Enum.Format(m_Type, value, "G").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string val in vals)
            {
                string v = val.Trim();
                for (int i = 0; i < lstctl.Items.Count; i++)
                {
                    EnumItemData eid = (EnumItemData)lstctl.Items[i];
                    // 文字列比較の際には、大文字小文字を区別しないように、ignoreCaseをtrueでコンペアメソッドの呼び出し
                    if (String.Compare(eid.Name, v, true) == 0)
                    {
                        if (lstctl is CheckedListBox)
                        {
                            CheckedListBox lstc = (CheckedListBox)lstctl;
                            lstc.SetItemChecked(eid.Index, true);
                        }
                        else
                        {
                            lstctl.SetSelected(eid.Index, true);
                        }
                        // Each formatted name marks at most one item.
                        break;
                    }
                }
            }
            // フラグ列挙型では先頭の項目を選択状態にする
            if (m_bFlag)
            {
                // Selecting, unlike checking, fills the labels through SelectedIndexChanged; this
                // needs at least one listed item.
                lstctl.SetSelected(0, true);
            }
            m_bNoFire = false;
        }

        /// <summary>
        /// 値を返します。
        /// </summary>
        /// <returns>値</returns>
        public object GetValue()
        {
            if (m_bFlag)
            {
                // 一つの文字列の作成に適したクラスの初期化。
                StringBuilder sb = new StringBuilder(100);

                // CheckedItems are joined as "Read,Write"; Enum.Parse ORs comma-separated names,
                // giving 3.
                foreach (object item in this.chklstEnumValue.CheckedItems)
                {
                    EnumItemData eid = (EnumItemData)item;
                    if (sb.Length > 0)
                    {
                        sb.Append(",");
                    }
                    sb.Append(eid.Name);
                }
                // Nothing checked (a starting value that matched no listed name) keeps that value.
                if (sb.Length == 0)
                {
                    return System.Enum.ToObject(m_Type, m_Value);
                }
                return System.Enum.Parse(m_Type, sb.ToString());
            }

            EnumItemData eidr = (EnumItemData)lstEnumValue.SelectedItem;
            // In single-choice mode the result is whichever item is selected; with none selected
            // the starting value stays.
            if (eidr == null)
            {
                return System.Enum.ToObject(m_Type, m_Value);
            }
            // Parsing uses the definition name, since the display name may not be a parsable
            // member name.
            return System.Enum.Parse(m_Type, eidr.Name);

        }

        #endregion

        #region private event handlers

        /// <summary>
        /// 列挙値をダブルクリックされた際は、選択ドロップダウンを閉じる
        /// </summary>
        /// <param name="sender">イベント発生源のクラス</param>
        /// <param name="e">イベント引数クラス</param>
        private void chklstEnumValue_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Wired to double-clicks on every control and to single clicks on the single-choice
            // list, so one click there closes the drop-down.
            this.m_editorService.CloseDropDown();
        }

        /// <summary>
        /// 渡されたイベントデータに基づいてＣｈｅｃｋＬｉｓｔＢｏｘコントロールの値を変更します。
        /// </summary>
        /// <param name="sender">イベント発生元のクラス</param>
        /// <param name="e">イベントデータ</param>
        private void chklstEnumValue_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // Skips events raised by SetData and by this handler's own SetItemChecked calls below.
            if (m_bNoFire) return;
            // ItemCheck fires before the change, so a count of 1 means the user is clearing the
            // only checked item; that change is reverted.
            if ((e.NewValue == CheckState.Unchecked) && (chklstEnumValue.CheckedItems.Count == 1))
            {
                e.NewValue = CheckState.Checked;
            }
            else
            {
                m_bNoFire = true;
                // With None=0, A=1 and B=2: checking None clears A and B; checking A or B clears
                // None.
                if (e.Index == m_NoneIndex)
                {
                    for (int i = 0; i < chklstEnumValue.Items.Count; i++)
                    {
                        chklstEnumValue.SetItemChecked(i, i == e.Index);
                    }
                }
                else if (m_NoneIndex != -1)
                {
                    chklstEnumValue.SetItemChecked(m_NoneIndex, false);
                }
                m_bNoFire = false;
            }
        }

        /// <summary>
        /// 選択された列挙値の表示名と説明テキストを表示
        /// </summary>
        /// <param name="sender">イベント発生源のクラス</param>
        /// <param name="e">イベント引数クラス</param>
        private void lstEnumValue_SelectedIndexChanged(object sender, EventArgs e)
        {
            ListBox lstctl;
            // One handler serves both lists, so the list comes from sender.
            lstctl = (ListBox)sender;
            EnumItemData eid = (EnumItemData)lstctl.SelectedItem;
            // Description stays empty unless EnumItemAttribute supplied one.
            lblDispName.Text = eid.DispName;
            lblDesc.Text = eid.Description;
        }

        #endregion
    }
}
