/*
 * Holds the image-history settings: an on/off switch, a maximum image count limited to 1–25 and an
 * item height limited to 1–255, with defaults off, 10 and 100. Encode and Decode turn these into a
 * comma-separated string and back. ModifyDynamicProperties rebuilds the property-grid descriptors
 * so the count and height appear only while the switch is on.
 */
using System;
using System.ComponentModel;
using System.Text;
using CaLib.User.DynamicProperty;
using CaLib.User.PropertyGridUtil;
using ClipClop.Properties;

namespace ClipClop.Model.ImageHistory
{
	[TypeDescriptionProvider(typeof(CaLib.User.DynamicProperty.DynamicTypeDescriptionProvider))]
	[TypeConverter(typeof(CaLib.User.PropertyGridUtil.PropertyDisplayConverter))]
	public class ImageHistoryOptions : IReversible
	{
		private static readonly string[] strEnable = new string[] { Resources.PValueOn, Resources.PValueOff };

		/// <summary>
		/// Separator for Encode and Decode, so no encoded field may itself hold a comma.
		/// </summary>
		private static readonly char token_ = ',';

		private static readonly ushort[] MAX_IMAGE_RANGE = new ushort[] { 1, 25 };

		private static readonly ushort[] MAX_HIGHT_RANGE = new ushort[] { 1, 255 };

		private ushort nMax_;

		private ushort nItemHeight_;

		[DescriptionLocalized(typeof(Resources), "PGDescriptionCheckImage")]
		[DisplayNameLocalized(typeof(Resources), "PGDisplayNameCheckImage")]
		[RefreshProperties(RefreshProperties.All)]
		public bool bEnable_ { get; set; }

		[DisplayNameLocalized(typeof(Resources), "PGDisplayNameMaxImage")]
		[DescriptionLocalized(typeof(Resources), "PGDescriptionMaxImage")]
		public ushort MaxImage
		{
			get
			{
				return nMax_;
			}
			set
			{
				if (value < MAX_IMAGE_RANGE[0] || MAX_IMAGE_RANGE[1] < value)
				{
					throw new ArgumentOutOfRangeException();
				}
				nMax_ = value;
			}
		}

		[DisplayNameLocalized(typeof(Resources), "PGDisplayNameImageHight")]
		[DescriptionLocalized(typeof(Resources), "PGDescriptionImageHight")]
		public ushort ItemHeight
		{
			get
			{
				return nItemHeight_;
			}
			set
			{
				if (value < MAX_HIGHT_RANGE[0] || MAX_HIGHT_RANGE[1] < value)
				{
					throw new ArgumentOutOfRangeException();
				}
				nItemHeight_ = value;
			}
		}

		public ImageHistoryOptions()
		{
			bEnable_ = false;
			nMax_ = 10;
			nItemHeight_ = 100;
		}

		public string Encode()
		{
			// When disabled, only the off value is written and the count and height are dropped,
			// so they return to defaults on the next Decode.
			if (!bEnable_)
			{
				return strEnable[1];
			}
			return $"{strEnable[0]}{token_}{nMax_}{token_}{nItemHeight_}";
		}

		public void Decode(string value)
		{
			// Any string without a comma, the off value included, resets everything to the
			// constructor defaults.
			if (value.IndexOf(token_) == -1)
			{
				bEnable_ = false;
				nMax_ = 10;
				nItemHeight_ = 100;
				return;
			}
			string[] fields = value.Split(token_);
			if (fields.Length != 3)
			{
				throw new ArgumentException(string.Format(Resources.EF013, value));
			}
			// The first field is not compared with the on value, so "x,5,40" decodes as enabled
			// with 5 and 40.
			bEnable_ = true;
			try
			{
				// These writes go to the backing fields, not through the range-checking setters.
				// If the second parse succeeds and the third fails, nMax_ and bEnable_ are already
				// changed when the exception leaves.
				nMax_ = ushort.Parse(fields[1]);
				nItemHeight_ = ushort.Parse(fields[2]);
			}
			catch (Exception ex)
			{
				throw new ArgumentException(new StringBuilder(string.Format(Resources.EF013, value)).Append(Environment.NewLine).Append(ex.Message)
					.ToString());
			}
		}

		public void ModifyDynamicProperties(PropertyDescriptorList pdl)
		{
			// Each descriptor is removed and re-added as a copy whose Browsable flag follows
			// bEnable_.
			PropertyDescriptor maxImageDescriptor = pdl.Find("MaxImage", false);
			if (maxImageDescriptor != null)
			{
				pdl.Remove(maxImageDescriptor);
				if (bEnable_)
				{
					pdl.Add(TypeDescriptor.CreateProperty(GetType(), maxImageDescriptor, new BrowsableAttribute(true), new ReadOnlyAttribute(false)));
				}
				else
				{
					pdl.Add(TypeDescriptor.CreateProperty(GetType(), maxImageDescriptor, new BrowsableAttribute(false)));
				}
			}
			PropertyDescriptor itemHeightDescriptor = pdl.Find("ItemHeight", false);
			if (itemHeightDescriptor != null)
			{
				pdl.Remove(itemHeightDescriptor);
				if (bEnable_)
				{
					pdl.Add(TypeDescriptor.CreateProperty(GetType(), itemHeightDescriptor, new BrowsableAttribute(true), new ReadOnlyAttribute(false)));
				}
				else
				{
					pdl.Add(TypeDescriptor.CreateProperty(GetType(), itemHeightDescriptor, new BrowsableAttribute(false)));
				}
			}
		}
	}
}
