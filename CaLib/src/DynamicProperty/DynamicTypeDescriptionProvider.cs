/*
 * Wraps the default type descriptor so that, when the instance is IReversible, every property list
 * it returns first passes through that instance's ModifyDynamicProperties; for any other instance
 * the lists come back unchanged.
 */
using System;
using System.ComponentModel;

namespace CaLib.User.DynamicProperty
{
	/// <summary>
	/// IReversible のインスタンスが自分のプロパティ一覧を ModifyDynamicProperties で書き換えられるようにする型記述プロバイダです。
	/// </summary>
	public class DynamicTypeDescriptionProvider : TypeDescriptionProvider
	{
		/// <summary>
		/// 属性で付けられた時に使われます。既定の記述を親にします。
		/// </summary>
		public DynamicTypeDescriptionProvider() : base(TypeDescriptor.GetProvider(typeof(object)))
		{
		}

		public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
		{
			// A null or non-IReversible instance gives a null instance_, which turns Modify into a
			// pass-through.
			return new DynamicTypeDescriptor(base.GetTypeDescriptor(objectType, instance), instance as IReversible);
		}

		private class DynamicTypeDescriptor : CustomTypeDescriptor
		{
			private readonly IReversible instance_;

			public DynamicTypeDescriptor(ICustomTypeDescriptor parent, IReversible instance) : base(parent)
			{
				instance_ = instance;
			}

			public override PropertyDescriptorCollection GetProperties()
			{
				return Modify(base.GetProperties());
			}

			public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
			{
				return Modify(base.GetProperties(attributes));
			}

			/// <summary>
			/// Copies the collection into a mutable list, lets the instance add, remove or replace
			/// entries, and builds a new collection from the result.
			/// </summary>
			private PropertyDescriptorCollection Modify(PropertyDescriptorCollection properties)
			{
				if (instance_ == null) return properties;

				PropertyDescriptorList pdl = new PropertyDescriptorList(properties);
				instance_.ModifyDynamicProperties(pdl);
				return pdl.ToCollection();
			}
		}
	}
}
