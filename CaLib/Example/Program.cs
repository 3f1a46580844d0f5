/*
 * Shows a PropertyGrid editing a settings object whose two enum properties open a drop-down
 * EnumEditorUI through EnumEditor. EnumItem attributes on the flag enum describe one value and
 * hide another. Each change is printed to the console, and an optional argument closes the window
 * after that many seconds.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using CaLib.User.DynamicProperty;

namespace CaLib.Example
{
	/// <summary>
	/// 普通の列挙型
	/// </summary>
	public enum 季節 { 春, 夏, 秋, 冬 }

	/// <summary>
	/// フラグの列挙型。EnumItemAttribute で一つを隠し、一つに説明を付ける
	/// </summary>
	[Flags]
	public enum 文字飾り
	{
		なし = 0,
		[EnumItem(Description = "文字を太くします")]
		太字 = 1,
		斜体 = 2,
		下線 = 4,
		/// <summary>
		/// Browsable = false keeps 点滅 out of the editor's list.
		/// </summary>
		[EnumItem(Browsable = false)]
		点滅 = 8,
	}

	/// <summary>
	/// EnumEditorUI をドロップダウンに出す UITypeEditor
	/// </summary>
	public class EnumEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			IWindowsFormsEditorService service = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			using (EnumEditorUI ui = new EnumEditorUI())
			{
				// The enum is passed as an int; the default 太字 | 下線 arrives as 1 + 4 = 5.
				ui.SetData(context, service, Convert.ToInt32(value));
				// DropDownControl returns once the drop-down closes, so GetValue reads the final
				// choice.
				service.DropDownControl(ui);
				return ui.GetValue();
			}
		}
	}

	/// <summary>
	/// PropertyGrid に出す設定
	/// </summary>
	public class 設定
	{
		[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
		public 季節 季節 { get; set; } = 季節.春;

		[Editor(typeof(EnumEditor), typeof(UITypeEditor))]
		public 文字飾り 文字飾り { get; set; } = 文字飾り.太字 | 文字飾り.下線;
	}

	static class Program
	{
		/// <summary>
		/// 引数に秒数を渡すと、その秒数の後に閉じます。
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Form form = new Form { Text = "EnumEditorUI の例", Width = 320, Height = 300 };
			PropertyGrid grid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = new 設定() };
			grid.PropertyValueChanged += (sender, e) => Console.WriteLine("{0} = {1}", e.ChangedItem.Label, e.ChangedItem.Value);
			form.Controls.Add(grid);
			if (args.Length > 0)
			{
				// An argument of "3" gives a 3000 ms interval.
				Timer timer = new Timer { Interval = int.Parse(args[0]) * 1000 };
				timer.Tick += (sender, e) => Application.Exit();
				timer.Start();
			}
			Application.Run(form);
		}
	}
}
