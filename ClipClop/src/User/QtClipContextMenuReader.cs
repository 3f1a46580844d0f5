/*
 * Reads a QTClip menu definition, a Shift_JIS text file, line by line into an XmlCipheredDocument
 * tree of folder, separator and sentence nodes. Read builds a new document on each call and keeps
 * a cursor node that Parse returns for every line: '>' opens a folder and descends into it, '<'
 * climbs back up, and every other line is appended under the cursor. If Parse returns null, Read
 * throws FundamentalException with the file path and line number. Because doc_ is replaced before
 * the read starts, a failed read leaves a partly filled document behind.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using CaLib.User;
using ClipClop.Properties;

namespace ClipClop.User
{
    public class QtClipContextMenuReader : IContextMenuReader
    {
        /// <summary>
        /// Holds the tree from the latest Read, or null before the first call. Parse uses it
        /// directly, and ParseSentence receives it as its doc argument.
        /// </summary>
        private XmlCipheredDocument doc_;
        public XmlCipheredDocument GetDocument()
        {
            return doc_;
        }

        // QTClipの配置ファイルを読み込み変換しえをメモリに格納する
        public void Read(string filePath)
        {
            // XmlDocument Readerの初期化を行う
            doc_    = XmlCipheredDocument.CreateEmptyDocument();

            // FileMode.Open throws if the file does not exist, and FileShare.Read still lets other
            // readers open it.
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (TextReader reader = new StreamReader(stream, Encoding.GetEncoding("Shift_JIS")))
            {
                // Counts lines from 1 so that the error message points at the line that failed.
                int i = 0;
                string line          = "";
                XmlNode currentElement = doc_.GetRoot();
                while((line = reader.ReadLine()) != null)
                {
                    i++;

                    // The returned node becomes the cursor for the next line, so the nesting depth
                    // is carried between iterations here.
                    currentElement = Parse(currentElement, line);
                    if (currentElement == null)
                    {
                        throw new FundamentalException(string.Format(
                            Resources.EF001, filePath, i));
                    }
                }
            }
        }

        /// <summary>
        /// The checks run in a fixed order: empty and tab-led lines are skipped before line[0] is
        /// read, and "-" must match exactly to count as a separator.
        /// </summary>
        private XmlNode Parse(XmlNode currentElement, string line)
        {
            // null or 空文字列の場合そのまま終了する
            if (string.IsNullOrEmpty(line))
            {
                return currentElement;
            }
            // タブで始まる行は無視して終了する
            if (line[0] == '\t')
            {
                return currentElement;
            }
            // - セパレータである場合、セパレータとして変換を行う
            if (line == "-")
            {
                XmlElement node = XmlNodeHelper.CreateXmlNode(ContextMenuSettingDefinition.Classification.separator, ContextMenuSettingDefinition.SentenceType.non , null, null, doc_);
                currentElement.AppendChild(node);
                return currentElement;
            }
            // > 文字列１ であればフォルダの開始（子）とする
            if (line[0] == '>')
            {
                // The folder name is the text after '>', so ">Greetings" makes a folder named
                // "Greetings". Returning the new node makes the lines that follow nest inside it.
                XmlElement node = XmlNodeHelper.CreateXmlNode(ContextMenuSettingDefinition.Classification.folder, ContextMenuSettingDefinition.SentenceType.non, line.Substring(1),  null, doc_);
                currentElement.AppendChild(node);
                return node;
            }
            // < であればフォルダの終了とする
            if (line[0] == '<')
            {
                // Each '<' moves up one level. A '<' with no open folder would climb past the root,
                // so it gives null and the read fails at that line.
                return currentElement.ParentNode as XmlElement;
            }

            // Any line that is not structural goes to ParseSentence, and a false result from it
            // makes Read fail at this line.
            if (!ParseSentence(currentElement, line, doc_))
            {
                // sentence が処理できない場合、エラーとする。
                return null;
            }
            return currentElement;
        }

        /// <summary>
        /// Tells line kinds apart by a leading '*' and by where the first tab falls. Because the
        /// branch for a tab at position 1 comes first, "*\t" lines never reach the later branches.
        /// </summary>
        private static bool ParseSentence(XmlNode currentElement, string line, XmlDocument doc)
        {
            int index = line.IndexOf('\t');

            // 文章パート　文字を登録する
            if (line[0] == '*' && index == 1)
            {
                // Each character becomes its own template entry, so "*\t abc" adds "a", "b" and
                // "c". An empty target adds nothing and still succeeds.
                string target = line.Substring(index + 1).TrimStart();
                for(int i = 0; i < target.Length; i++)
                {
                    XmlElement item = XmlNodeHelper.CreateXmlNode(ContextMenuSettingDefinition.Classification.sentence, ContextMenuSettingDefinition.SentenceType.template, null,
                                                                    string.Format("{0}", target[i]), doc);
                    currentElement.AppendChild(item);
                }
                return true;
            }

            // 文章パート　キー割り当てのみを登録する
            if (index < 0)
            {
                // A line with no tab becomes one unnamed template whose value is the whole line,
                // even when it starts with '*'.
                XmlElement item = XmlNodeHelper.CreateXmlNode(ContextMenuSettingDefinition.Classification.sentence, ContextMenuSettingDefinition.SentenceType.template, null,
                                                                line, doc);
                currentElement.AppendChild(item);
                return true;
            }

            // 文章パート　特殊文字＋設定
            if (line[0] == '*' && index == 2)
            {
                XmlElement item = null;
                // For marks like "*C\t...", the second character picks the kind of node.
                switch (line[1])
                {
                // 'P' is accepted but adds no node.
                case 'P':
                    // 印章張り付け　何もしない変換
                    return true;
                // For clipboard history, the trimmed text after the tab is used as both the name
                // and the value.
                case 'C':
                    // 印章　クリップボード履歴　
                    item = XmlNodeHelper.CreateXmlNode(ContextMenuSettingDefinition.Classification.sentence, ContextMenuSettingDefinition.SentenceType.clipboardhistory, line.Substring(index + 1).TrimStart(),
                                                        line.Substring(index + 1).TrimStart(), doc);
                    break;
                case 'E':
                    // 印章　編集ファイル選択　
                    item = XmlNodeHelper.CreateXmlNode(ContextMenuSettingDefinition.Classification.sentence, ContextMenuSettingDefinition.SentenceType.editfile, null,
                                                        line.Substring(index + 1).TrimStart(), doc);
                    break;
                // 'D' lines make the whole read fail.
                case 'D':
                    // 独自文字列の場合（ユーザーマクロ）は処理しない
                    return false;
                case 'T':
                    // 'T' lines are accepted and dropped.
                    return true;
                default:
                    // Any other mark letter is rejected, so the read fails.
                    return false;
                }
                currentElement.AppendChild(item);
                return true;
            }

            // プログラム実行 *EX\t AAAA:BBBB or *EX\tAAAA\tBBBB
            if (line.StartsWith("*EX\t"))
            {
                // In "*EX\tnotepad:memo.txt", a split on tabs yields one part, so a split on ':'
                // gives a name of "notepad" and a value of "memo.txt". A colon inside either part
                // yields more than two pieces and is rejected.
                string value = line.Substring(index + 1).TrimStart();
                string[] values = value.Split('\t');
                if (values.Length == 1)
                {
                    values       = value.Split(':');
                }
                if (values.Length != 2 || string.IsNullOrEmpty(values[0])
                    || string.IsNullOrEmpty(values[1]))
                {
                    return false;
                }
                XmlElement item = XmlNodeHelper.CreateXmlNode(ContextMenuSettingDefinition.Classification.sentence, ContextMenuSettingDefinition.SentenceType.execute, values[0],
                                                                values[1], doc);
                currentElement.AppendChild(item);
                return true;
            }

            // INIT lines are accepted and produce no node.
            if (line.StartsWith("*INIT\t"))
            {
                return true;
            }


            // その他の文章　＋　操作設定
            {
                // Any other line with a tab is split at its first tab: "Hello\t  world" gives the
                // name "Hello" and the value "world". Lines starting with '*' whose tab falls at
                // position 3 or later also arrive here unless they matched EX or INIT.
                string target = line.Substring(index + 1).TrimStart();
                XmlElement item = XmlNodeHelper.CreateXmlNode(ContextMenuSettingDefinition.Classification.sentence, ContextMenuSettingDefinition.SentenceType.template, line.Substring(0, index),
                                                                TransValueString(target), doc);
                currentElement.AppendChild(item);
            }

            return true;
        }

        /// <summary>
        /// Returns the value unchanged, so template values are stored exactly as they were read.
        /// </summary>
        private static string TransValueString(string s)
        {
            return s;
        }
    }
}
