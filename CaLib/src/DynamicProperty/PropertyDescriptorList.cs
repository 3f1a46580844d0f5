/*
 * A mutable list of property descriptors, filled from a collection in its order, searched by name
 * and turned back into a collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CaLib.User.DynamicProperty
{
	/// <summary>
	/// 書き換えられるプロパティ記述子の一覧です。
	/// </summary>
	public class PropertyDescriptorList : List<PropertyDescriptor>
	{
		public PropertyDescriptorList(PropertyDescriptorCollection properties)
		{
			foreach (PropertyDescriptor pd in properties)
			{
				Add(pd);
			}
		}

		/// <summary>
		/// 名前でプロパティを探します。無ければ null です。
		/// </summary>
		public PropertyDescriptor Find(string name, bool ignoreCase)
		{
			// Returns the first descriptor whose name matches, or null when none does.
			return Find(pd => string.Compare(pd.Name, name, ignoreCase) == 0);
		}

		/// <summary>
		/// PropertyDescriptorCollection にします。
		/// </summary>
		public PropertyDescriptorCollection ToCollection()
		{
			return new PropertyDescriptorCollection(ToArray());
		}
	}
}
