/*
 * Holds a detached copy of one settings XML node's classification, its name, value and latter
 * attributes, and its sentence type, for storing on a tree view node. The display text and value
 * are derived on each read through XmlNodeHelper from the current field values. ImageItem maps the
 * classification and sentence type to an ImageListItem. Clone returns a new object with the same
 * field values, so changing the clone's fields leaves the original unchanged.
 */
using System.Xml;
using ClipClop.User;

namespace ClipClop.View
{
	/// <summary>
	/// TemplateSettingFormのTreeView内に保存しておくXmlNodeのデータ
	/// </summary>
	public class TemplateSettingTreeNodeData : System.ICloneable
	{
		public ContextMenuSettingDefinition.Classification classification_;
		public enum ImageListItem
		{
			eRoot      = 0,
			eSplitter  = 1,
			eTemplate  = 2,
			eFolder    = 3,
			eExecute   = 4,
			eEdit      = 5,
			eHistory   = 6,
			eComplex   = 7,
		}
		public string nameAttribute_;
		public string valueAttribute_;
		public string latterAttribute_;
		public string DisplayString {
			get {
				return XmlNodeHelper.GetDisplayString(classification_, nameAttribute_, valueAttribute_);
			}
		}
		
		public string DisplayValue {
			get {
				return XmlNodeHelper.GetDisplayValue(classification_, valueAttribute_);
			}
		}
		
		/// <summary>
		/// Stays non unless the XML constructor reads a sentence node, since only sentence nodes
		/// have their type read.
		/// </summary>
		public ContextMenuSettingDefinition.SentenceType sentenceType_ = 
			ContextMenuSettingDefinition.SentenceType.non;
		
		public TemplateSettingTreeNodeData(XmlNode xmlNode)
		{
			classification_ = XmlNodeHelper.GetClassification(xmlNode);
			// Each attribute is read independently, so a node lacking one simply keeps whatever
			// GetAttributeValue returns for it.
			nameAttribute_ = XmlNodeHelper.GetAttributeValue(xmlNode, "name");
			valueAttribute_ = XmlNodeHelper.GetAttributeValue(xmlNode, "value");
			latterAttribute_ = XmlNodeHelper.GetAttributeValue(xmlNode, "latter");
			if (ContextMenuSettingDefinition.Classification.sentence == classification_) {
				sentenceType_ = XmlNodeHelper.GetSentenceType(xmlNode);
			}
		}
		
		public TemplateSettingTreeNodeData(TemplateSettingTreeNodeData other)
		{
			classification_  = other.classification_;
			nameAttribute_   = other.nameAttribute_;
			valueAttribute_  = other.valueAttribute_;
			latterAttribute_ = other.latterAttribute_;
			sentenceType_    = other.sentenceType_;
		}
		
		/// <summary>
		/// Attributes not given here stay null, and the sentence type stays non.
		/// </summary>
		public TemplateSettingTreeNodeData(ContextMenuSettingDefinition.Classification classification
		                                   , string nameAttribute)
		{
			classification_ = classification;
			nameAttribute_ = nameAttribute;
		}

		public TemplateSettingTreeNodeData(ContextMenuSettingDefinition.Classification classification)
		{
			classification_ = classification;
		}
		
		public ImageListItem ImageItem {
			get {
				// A sentence whose type is none of these five falls through; as it is neither
				// folder nor root it gets eSplitter, the same image as a separator.
				if (ContextMenuSettingDefinition.Classification.sentence == classification_) {
					switch (sentenceType_) {
						case ContextMenuSettingDefinition.SentenceType.template:
							return ImageListItem.eTemplate;
						case ContextMenuSettingDefinition.SentenceType.execute:
							return ImageListItem.eExecute;
						case ContextMenuSettingDefinition.SentenceType.editfile:
							return ImageListItem.eEdit;
						case ContextMenuSettingDefinition.SentenceType.clipboardhistory:
							return ImageListItem.eHistory;
						case ContextMenuSettingDefinition.SentenceType.complex:
							return ImageListItem.eComplex;
					}
				}
				if (ContextMenuSettingDefinition.Classification.folder == classification_) {
					return ImageListItem.eFolder;
				}
				if (ContextMenuSettingDefinition.Classification.root == classification_) {
					return ImageListItem.eRoot;
				}
				return ImageListItem.eSplitter;
			}
		}
		
		public object Clone()
		{
			return new TemplateSettingTreeNodeData(this);
		}
	}
}
