namespace ClipClop.Model
{
	/// <summary>
	/// 動作ログが追加されたときのイベントです。
	/// </summary>
	public delegate void ActionLogEventHandler(string message);
}
