/*
 * Holds a menu-settings XML document whose item names and values can be stored encrypted with a
 * password. Read validates the file against a schema, checks the root element and sets Status from
 * the root's encryption attribute. Decrypt then turns the tree into plain text for display. When
 * that attribute is set, SaveTo encrypts the tree only around the write, so the in-memory copy
 * stays plain. Status is set only by the constructors, Read and Decrypt; SaveTo and
 * SetEncryptionAttribute leave it unchanged.
 */
using System;
using System.Linq;
using System.Xml;

using CaLib.User;
using CaLib.Encryption;

using ClipClop.Properties;

namespace ClipClop.User
{
	/// <summary>
	///  設定ファイルを読み込んだ結果を格納しておくクラス。
	/// </summary>
	public class XmlCipheredDocument : XmlDocument
	{
		/// <summary>暗号化状態</summary>
		public enum CipheringStatus
		{
			/// <summary>初期状態</summary>
			initial,
			/// <summary>普通</summary>
			normal,
			/// <summary>暗号化されている</summary>
			ciphered,
		}

		/// <summary>このドキュメントの暗号の状態</summary>
		private XmlCipheredDocument.CipheringStatus status_;
		/// <summary>このドキュメントの暗号の状態</summary>
		public XmlCipheredDocument.CipheringStatus Status
		{
			get { return this.status_; }
		}

		/// <summary>
		/// デフォルトコンストラクタ
		/// </summary>
		/// <param name="s">このドキュメントの暗号化状態</param>
		public XmlCipheredDocument(XmlCipheredDocument.CipheringStatus s)
			: base()
		{
			this.status_ = s;
		}

		/// <summary>
		/// デフォルトコンストラクタ
		/// </summary>
		public XmlCipheredDocument()
			: base()
		{
			this.status_ = XmlCipheredDocument.CipheringStatus.initial;
		}

		/// <summary>
		/// デフォルトコンストラクタ
		/// </summary>
		public XmlCipheredDocument(XmlNameTable nt)
			: base(nt)
		{
			this.status_ = XmlCipheredDocument.CipheringStatus.initial;
		}

		/// <summary>
		/// ルートノードを探し出します。
		/// </summary>
		/// <returns>ルートノード。存在しなければnullを返します。</returns>
		public XmlNode GetRoot()
		{
			// Only direct children of the document are searched, and the first one whose name
			// equals the root name is returned.
			foreach (XmlNode node in this.ChildNodes)
			{
				if (node.Name == ContextMenuSettingDefinition.Root_)
				{
					return node;
				}
			}
			return null;
		}

		/// <summary>
		/// ドキュメントが暗号化されているかしらべます。
		/// </summary>
		/// <returns>暗号化属性がtrueならばtrueを返します。</returns>
		public bool IsEncrypted()
		{
			XmlNode rootNode = this.GetRoot();
			if (rootNode == null) throw new FundamentalException(Resources.EF006);

			// 暗号化属性
			XmlAttribute encryptionAttribute = rootNode.Attributes[ContextMenuSettingDefinition.RootAttribute.encryption.ToString()];
			if (encryptionAttribute == null)
				return false;

			// 属性値が不正
			if (String.IsNullOrEmpty(encryptionAttribute.Value))
				return false;

			// The comparison is exact against "true", the lowercase form of true.ToString().
			// Values such as "True" or "1" therefore count as not encrypted.
			if (encryptionAttribute.Value == true.ToString().ToLower())
				return true;
			else
				return false;
		}

		/// <summary>
		/// ドキュメントの暗号化属性を設定します。
		/// </summary>
		public void SetEncryptionAttribute(bool bOn)
		{
			XmlNode rootNode = this.GetRoot();
			if (rootNode == null) throw new FundamentalException(Resources.EA001);

			string ename = ContextMenuSettingDefinition.RootAttribute.encryption.ToString();
			XmlAttribute encryptionAttribute = rootNode.Attributes[ename];

			// なければ追加
			if (encryptionAttribute == null)
			{
				encryptionAttribute = this.CreateAttribute(ename);
				// Written in lowercase so IsEncrypted's exact comparison with "true" recognizes
				// it. The existing-attribute branch below writes the same form.
				encryptionAttribute.Value = bOn.ToString().ToLower();
				rootNode.Attributes.Append(encryptionAttribute);
				return;
			}

			// あるならば値を変えるだけ
			encryptionAttribute.Value = bOn.ToString().ToLower();
		}

		/// <summary>
		/// ルートノード及び属性をチェックする。
		/// </summary>
		public void CheckRoot()
		{
			// ドキュメントにRootノードがなければNG
			XmlNode rootNode = this.GetRoot();
			if (rootNode == null) throw new FundamentalException(Resources.EA001);

			// Root以外(alias要素)だったらNG
			if (!ContextMenuSettingHelper.IsRoot(rootNode)) throw new FundamentalException(Resources.EF006);

			// マジックナンバーがHeizaemon以外だったらNG
			string magicNumber = rootNode.Attributes[ContextMenuSettingDefinition.RootAttribute.magicnumber.ToString()].Value;
			if (magicNumber != "Heizaemon") throw new FundamentalException(Resources.EF006);

			// 新しすぎるバージョンだったらNG
			string version = rootNode.Attributes[ContextMenuSettingDefinition.RootAttribute.version.ToString()].Value;
			// The version is parsed as hexadecimal. For example, "80000" gives 0x80000 and passes,
			// while "80001" is rejected as too new. Text that is not hex makes Convert.ToInt32
			// throw FormatException instead of FundamentalException.
			int numVersion = System.Convert.ToInt32(version, 16);
			if (numVersion > 0x80000) throw new FundamentalException(Resources.EF007);
		}

		/// <summary>
		/// 暗号化属性をみて、暗号化してから保存し，その後復号する。
		/// </summary>
		/// <param name="filePath">保存先</param>
		/// <param name="password">パスワード</param>
		public void SaveTo(string filePath, string password)
		{
			// 暗号化属性がセットされていない場合、通常の保存
			if (!this.IsEncrypted())
			{
				// Without the attribute set to "true", the tree is written exactly as it is in
				// memory.
				this.Save(filePath);
				return;
			}

			// 暗号化して保存
			RecursiveEncrypt(this.GetRoot(), password);
			// The file gets the ciphertext; the in-memory tree is decrypted again even if Save
			// throws.
			try
			{
				this.Save(filePath);
			}
			finally
			{
				// 元に戻す
				RecursiveDecrypt(this.GetRoot(), password);
			}
		}

		/// <summary>
		/// 設定ファイルを読み込みます。
		/// </summary>
		/// <param name="filePath">読み込む文書のファイルパス</param>
		/// <exception cref="FundamentalException">読み込みに失敗した時</exception>
		public void Read(string filePath)
		{
			// スキーマ取得
			string xsdFilePath = ContextMenuSettingDefinition.GetXsdFilePath();

			// スキーマ読込
			XmlFileReader xsdReader = new XmlFileReader(xsdFilePath);
			// On a false result, the reader's error message becomes the FundamentalException text.
			// CheckRoot and the status update therefore run only after a successful read.
			bool result = xsdReader.Read(this, filePath);
			if (!result)
			{
				throw new FundamentalException(xsdReader.GetErrorMessage());
			}

			// 読み込めたハズだから、ルートノードを発見
			this.CheckRoot();

			// Status records whether the loaded file was encrypted. The tree itself stays ciphered
			// until Decrypt is called.
			if (this.IsEncrypted())
				this.status_ = XmlCipheredDocument.CipheringStatus.ciphered;
			else
				this.status_ = XmlCipheredDocument.CipheringStatus.normal;
		}

		/// <summary>
		/// 表示用に復号化する。
		/// </summary>
		/// <param name="password">パスワード</param>
		public void Decrypt(string password)
		{
			// 表示用に復号化
			RecursiveDecrypt(this.GetRoot(), password);
			// From here the tree holds plain text, which is the state SaveTo expects before it
			// encrypts for writing.
			this.status_ = XmlCipheredDocument.CipheringStatus.normal;
		}

		/// <summary>
		/// 再帰的に平文に変換していく
		/// </summary>
		/// <param name="parentnode">操作の始点ノード</param>
		/// <param name="password">復元に使うパスワード</param>
		private static void RecursiveDecrypt(XmlNode parentnode, string password)
		{
			// Visits only the children of parentnode, descending through folders, so the root's
			// own attributes are never transformed. For template, execute and complex sentences,
			// value must exist while name and latter are optional. Other sentence types,
			// separators and unclassified nodes are skipped.
			foreach (XmlNode node in parentnode.ChildNodes)
			{
				XmlAttribute attr;

				switch (node.GetClassification())
				{
					case ContextMenuSettingDefinition.Classification.sentence:
						switch (node.GetSentenceType())
						{
							case ContextMenuSettingDefinition.SentenceType.template:
							case ContextMenuSettingDefinition.SentenceType.execute:
							case ContextMenuSettingDefinition.SentenceType.complex:
								attr = node.Attributes["name"];
								if (attr != null)
								{
									attr.Value = SSTCryptographer.Decrypt(attr.Value, password);
								}

								attr = node.Attributes["value"];
								attr.Value = SSTCryptographer.Decrypt(attr.Value, password);

								attr = node.Attributes["latter"];
								if (attr != null)
								{
									attr.Value = SSTCryptographer.Decrypt(attr.Value, password);
								}
								break;

							default: break;
						}
						break;

					case ContextMenuSettingDefinition.Classification.folder:
						attr = node.Attributes["name"];
						// A folder's name is decrypted before its children are visited. A folder
						// without a name attribute throws here.
						attr.Value = SSTCryptographer.Decrypt(attr.Value, password);
						RecursiveDecrypt(node, password);
						break;

					case ContextMenuSettingDefinition.Classification.separator:
						break;
				}
			}
		}

		/// <summary>
		/// 再帰的に暗号化していく
		/// </summary>
		/// <param name="password">暗号化に使うパスワード</param>
		private static void RecursiveEncrypt(XmlNode parentnode, string password)
		{
			// Transforms exactly the same attributes as RecursiveDecrypt. SaveTo relies on this
			// symmetry: encrypting and then decrypting with one password restores every value.
			foreach (XmlNode node in parentnode.ChildNodes)
			{
				XmlAttribute attr;

				switch (node.GetClassification())
				{
					case ContextMenuSettingDefinition.Classification.sentence:
						switch (node.GetSentenceType())
						{
							case ContextMenuSettingDefinition.SentenceType.template:
							case ContextMenuSettingDefinition.SentenceType.execute:
							case ContextMenuSettingDefinition.SentenceType.complex:
								attr = node.Attributes["name"];
								if (attr != null)
								{
									attr.Value = SSTCryptographer.Encrypt(attr.Value, password);
								}

								attr = node.Attributes["value"];
								attr.Value = SSTCryptographer.Encrypt(attr.Value, password);

								attr = node.Attributes["latter"];
								if (attr != null)
								{
									attr.Value = SSTCryptographer.Encrypt(attr.Value, password);
								}
								break;

							default: break;
						}
						break;

					case ContextMenuSettingDefinition.Classification.folder:
						attr = node.Attributes["name"];
						attr.Value = SSTCryptographer.Encrypt(attr.Value, password);
						RecursiveEncrypt(node, password);
						break;

					case ContextMenuSettingDefinition.Classification.separator:
						break;
				}
			}
		}

		/// <summary>
		/// メニュー設定の空のドキュメントオブジェクトを作成します。
		/// </summary>
		/// <returns></returns>
		public static XmlCipheredDocument CreateEmptyDocument()
		{
			// A new document is marked normal and has no encryption attribute, so SaveTo writes it
			// in plain text until SetEncryptionAttribute(true) is called.
			XmlCipheredDocument doc = new XmlCipheredDocument(XmlCipheredDocument.CipheringStatus.normal);

			doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", ""));

			// ドキュメントのルートはMenuタグ
			XmlElement elm = doc.CreateElement(ContextMenuSettingDefinition.Root_);
			// The root receives the current version and the magic number, so the document passes
			// CheckRoot's checks.
			elm.SetAttribute(ContextMenuSettingDefinition.RootAttribute.version.ToString(), ContextMenuSettingDefinition.GetCurrentVersion());
			elm.SetAttribute(ContextMenuSettingDefinition.RootAttribute.magicnumber.ToString(), "Heizaemon");
			doc.AppendChild(elm);

			return doc;
		}
	}
}
