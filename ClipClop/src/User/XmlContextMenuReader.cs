/*
 * Builds a fresh XmlCipheredDocument for each Read and keeps it only after its Read returns, so a
 * read that throws leaves GetDocument returning the previous document.
 */
namespace ClipClop.User
{
	/// <summary>
	/// XML形式の定型文定義ファイルを読み込みます(スキーマ・ルート・バージョンのチェック付き)。
	/// </summary>
	public class XmlContextMenuReader : IContextMenuReader
	{
		private XmlCipheredDocument doc_;

		public XmlCipheredDocument GetDocument()
		{
			return doc_;
		}

		public void Read(string filePath)
		{
			XmlCipheredDocument doc = new XmlCipheredDocument();
			doc.Read(filePath);
			doc_ = doc;
		}
	}
}
