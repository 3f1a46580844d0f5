namespace ClipClop.User
{
	/// <summary>
	/// 定型文定義を読み込んで XmlCipheredDocument にするものです。
	/// </summary>
	public interface IContextMenuReader
	{
		/// <summary>ファイルを読み込みます。</summary>
		void Read(string filePath);

		/// <summary>読み込んだドキュメントを返します。</summary>
		XmlCipheredDocument GetDocument();
	}
}
