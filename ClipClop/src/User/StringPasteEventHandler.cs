namespace ClipClop.User
{
	/// <summary>
	/// 文字列をクリップボードに置いた後、貼り付けを依頼するイベントです。
	/// </summary>
	public delegate void StringPasteEventHandler(string message);
}
