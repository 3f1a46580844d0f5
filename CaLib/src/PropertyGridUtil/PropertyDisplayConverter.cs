/*
 * Only the string conversion of IReversible values differs from ExpandableObjectConverter; every
 * other conversion, including the child properties, comes from the base.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using CaLib.User.DynamicProperty;

namespace CaLib.User.PropertyGridUtil
{
	/// <summary>
	/// オブジェクトを PropertyGrid で展開できる行として見せる型コンバータです。
	/// 行の文字列は IReversible なら Encode()、そうでなければ ToString() です。
	/// </summary>
	public class PropertyDisplayConverter : ExpandableObjectConverter
	{
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// A null value is not IReversible, so it goes to the base conversion.
			if (destinationType == typeof(string) && value is IReversible)
			{
				return ((IReversible)value).Encode();
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
