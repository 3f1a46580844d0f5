/*
 * Maps context-menu setting XML elements to and from the ContextMenuSettingDefinition enums.
 * Reading starts with GetClassification, which picks a kind from the element name, and with the
 * attribute getters. GetDisplayString and GetDisplayValue combine these into the text shown for a
 * node. Writing goes the other way: CreateXmlNode names a new element after the classification and
 * sets the attributes that kind and sentence type use. CreateXmlNodeEx builds on it and adds the
 * latter attribute for complex sentences.
 */
using System;
using System.Xml;
using CaLib.User;
using ClipClop.Properties;

namespace ClipClop.User
{
    public static class XmlNodeHelper
    {
        /// <summary>
        /// Compares the element name with the three known names in turn. Any other name, including
        /// an unknown one, is treated as a separator.
        /// </summary>
        public static ContextMenuSettingDefinition.Classification GetClassification(this XmlNode node)
        {
            if (ContextMenuSettingDefinition.Sentence_ == node.Name)
            {
                return ContextMenuSettingDefinition.Classification.sentence;
            }

            if (ContextMenuSettingDefinition.Folder_ == node.Name)
            {
                return ContextMenuSettingDefinition.Classification.folder;
            }

            if (ContextMenuSettingDefinition.Root_ == node.Name)
            {
                return ContextMenuSettingDefinition.Classification.root;
            }

            return ContextMenuSettingDefinition.Classification.separator;
        }

        /// <summary>
        /// A non-sentence element and a missing type attribute both raise FundamentalException with
        /// the same EA001 message.
        /// </summary>
        public static ContextMenuSettingDefinition.SentenceType GetSentenceType(this XmlNode node)
        {
            if (ContextMenuSettingDefinition.Sentence_ != node.Name)
            {
                throw new FundamentalException(Resources.EA001);
            }

            XmlAttribute attribute = node.Attributes["type"];

            if (attribute == null)
            {
                throw new FundamentalException(Resources.EA001);
            }

            // Enum.Parse is case-sensitive here and throws ArgumentException for text it cannot
            // map to a SentenceType. A bad type in the file therefore surfaces as an exception
            // rather than as a default value.
            ContextMenuSettingDefinition.SentenceType type =
                (ContextMenuSettingDefinition.SentenceType) Enum.Parse(typeof (ContextMenuSettingDefinition.SentenceType),
                    attribute.Value);

            return type;
        }

        /// <summary>
        /// Returns null, not an empty string, when the attribute is absent, so callers can tell a
        /// missing attribute from an empty one.
        /// </summary>
        public static string GetAttributeValue(XmlNode node, string name)
        {
            XmlAttribute attribute = node.Attributes[name];

            if (attribute != null)
            {
                return (attribute.Value);
            }

            return null;
        }

        /// <summary>
        /// The same lookup as GetAttributeValue, fixed to the latter attribute, which
        /// CreateXmlNodeEx writes only on complex sentences.
        /// </summary>
        public static string GetLatterAttribute(XmlNode node)
        {
            XmlAttribute attribute = node.Attributes["latter"];

            if (attribute != null)
            {
                return (attribute.Value);
            }

            return null;
        }

        public static string GetDisplayString(ContextMenuSettingDefinition.Classification type, string nameAttribute,
            string valueAttribute)
        {
            // テンプとフォルダの場合は
            if (type == ContextMenuSettingDefinition.Classification.sentence ||
                ContextMenuSettingDefinition.Classification.folder == type)
            {
                // Sentences and folders prefer the name attribute and fall back to value when name
                // is null or empty. For example, a template sentence with no name and value "abc"
                // displays as "abc".
                if (String.IsNullOrEmpty(nameAttribute))
                {
                    return valueAttribute;
                }
                return nameAttribute;
            }

            // Root and separator display the enum name itself, such as "separator".
            return (type.ToString());
        }

        /// <summary>
        /// Reads the name and value attributes, each null if absent, and passes them with the
        /// node's classification to the overload above.
        /// </summary>
        public static string GetDisplayString(XmlNode node)
        {
            return (GetDisplayString(GetClassification(node),
                GetAttributeValue(node, "name"),
                GetAttributeValue(node, "value")));
        }

        /// <summary>
        /// Only sentences carry a displayable value; folders, separators and root get String.Empty,
        /// never null.
        /// </summary>
        public static string GetDisplayValue(ContextMenuSettingDefinition.Classification type, string valueAttribute)
        {
            if (type == ContextMenuSettingDefinition.Classification.sentence)
            {
                return (valueAttribute);
            }
            return String.Empty;
        }

        public static string GetDisplayValue(XmlNode node)
        {
            return (GetDisplayValue(GetClassification(node),
                GetAttributeValue(node, "value")));
        }

        /// <summary>
        /// Builds the element through CreateXmlNode first, then adds latter only for complex
        /// sentences. For every other combination latterAttribute is ignored.
        /// </summary>
        public static XmlElement CreateXmlNodeEx(ContextMenuSettingDefinition.Classification classification,
            ContextMenuSettingDefinition.SentenceType sentenceType, string nameAttribute, string valueAttribute,
            string latterAttribute, XmlDocument doc)
        {
            XmlElement node = CreateXmlNode(classification, sentenceType, nameAttribute, valueAttribute, doc);
            if (classification == ContextMenuSettingDefinition.Classification.sentence &&
                sentenceType == ContextMenuSettingDefinition.SentenceType.complex)
            {
                node.SetAttribute("latter", latterAttribute);
            }
            return node;
        }

        /// <summary>
        /// XmlElementを作成する
        /// </summary>
        /// <param name="type">アイテム、フォルダ、セパレータ</param>
        /// <param name="nameAttribute">名前属性</param>
        /// <param name="valueAttribute">値属性</param>
        /// <param name="doc">挿入先のドキュメント</param>
        /// <returns>作成されたXmlElement</returns>
        public static XmlElement CreateXmlNode(ContextMenuSettingDefinition.Classification type,
            ContextMenuSettingDefinition.SentenceType sentenceType, string nameAttribute, string valueAttribute,
            XmlDocument doc)
        {
            // The element is named after the classification's enum name, so a folder becomes an
            // element named folder.
            XmlElement node = doc.CreateElement((type).ToString());

            switch (type)
            {
                case ContextMenuSettingDefinition.Classification.folder:
                    // Folders get only a name attribute; sentenceType and valueAttribute are
                    // ignored for them.
                    node.SetAttribute("name", nameAttribute);
                    break;

                case ContextMenuSettingDefinition.Classification.sentence:
                    // The type attribute is written for every sentence, so GetSentenceType can
                    // read it back. Sentence types the inner switch does not list get this
                    // attribute only, with no name or value.
                    node.SetAttribute("type", sentenceType.ToString());
                    switch (sentenceType)
                    {
                        case ContextMenuSettingDefinition.SentenceType.template:
                        case ContextMenuSettingDefinition.SentenceType.complex:
                            // Template and complex sentences omit name when it is null or empty,
                            // which makes GetDisplayString fall back to the value.
                            if (!String.IsNullOrEmpty(nameAttribute))
                                node.SetAttribute("name", nameAttribute);
                            node.SetAttribute("value", valueAttribute);
                            break;

                        case ContextMenuSettingDefinition.SentenceType.clipboardhistory:
                        case ContextMenuSettingDefinition.SentenceType.execute:
                            // Clipboard-history and execute sentences always get both name and
                            // value as passed.
                            node.SetAttribute("name", nameAttribute);
                            node.SetAttribute("value", valueAttribute);
                            break;

                        case ContextMenuSettingDefinition.SentenceType.editfile:
                            // Edit-file sentences ignore nameAttribute and use the MenuEdit
                            // resource string as their name.
                            node.SetAttribute("name", Resources.MenuEdit);
                            node.SetAttribute("value", valueAttribute);
                            break;
                    }
                    break;

                // Separators carry no attributes. Root is not handled by the switch and gets none
                // either.
                case ContextMenuSettingDefinition.Classification.separator:
                    break;
            }

            return node;
        }
    }
}
