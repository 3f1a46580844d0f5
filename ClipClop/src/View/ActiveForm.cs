using System.Windows.Forms;

namespace ClipClop.View
{
	/// <summary>
	/// 閉じる代わりに隠れ、呼ばれると前面に出るフォームです。
	/// </summary>
	public class ActiveForm : Form
	{
		/// <summary>
		/// 枠なしのフォームにはダイアログ枠(ShowIcon=false で付く)を付けません。
		/// Mono はその枠を大きさから引くので、大きさのないフォームが描けなくなります。
		/// </summary>
		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cp = base.CreateParams;
				if( FormBorderStyle == FormBorderStyle.None )
				{
					cp.ExStyle &= ~0x1;
				}
				return cp;
			}
		}

		/// <summary>
		/// フォームを表示し、最小化されていれば元に戻してアクティブにします。
		/// </summary>
		public void Open()
		{
			Show();
			if( WindowState == FormWindowState.Minimized )
			{
				WindowState = FormWindowState.Normal;
			}
			Activate();
		}

		/// <summary>
		/// ユーザーによる閉じる操作ならフォームを隠して閉じるのを取り消し、false を返します。
		/// それ以外の理由(終了など)なら true を返します。
		/// </summary>
		public bool CheckClosing( object sender, FormClosingEventArgs e )
		{
			if( e.CloseReason != CloseReason.UserClosing )
			{
				return true;
			}
			e.Cancel = true;
			Hide();
			return false;
		}
	}
}
