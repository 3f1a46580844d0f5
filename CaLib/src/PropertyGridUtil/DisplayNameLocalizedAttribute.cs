/*
 * Attributes that fetch their display text from a resource class when they are constructed. The
 * lookup reads a static property with the same name, or falls back to the class's ResourceManager.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Resources;

namespace CaLib.User.PropertyGridUtil
{
	/// <summary>
	/// 表示名をリソースクラスから読む DisplayNameAttribute です。
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
	public class DisplayNameLocalizedAttribute : DisplayNameAttribute
	{
		/// <param name="resources">厳密に型指定されたリソースクラス</param>
		/// <param name="key">文字列リソースの名前</param>
		public DisplayNameLocalizedAttribute(Type resources, string key) : base(LocalizedText.Get(resources, key))
		{
		}
	}

	/// <summary>
	/// リソースクラスから文字列を読みます。
	/// </summary>
	internal static class LocalizedText
	{
		/// <summary>
		/// key と同じ名前の静的プロパティ、無ければ ResourceManager から読みます。
		/// </summary>
		public static string Get(Type resources, string key)
		{
			// NonPublic is needed because strongly typed resource classes expose internal members,
			// as the Resources class here does.
			const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
			PropertyInfo pi = resources.GetProperty(key, flags);
			if (pi != null)
			{
				return (string)pi.GetValue(null, null);
			}
			// With neither property present this throws; an unknown key in the ResourceManager
			// yields null.
			ResourceManager rm = (ResourceManager)resources.GetProperty("ResourceManager", flags).GetValue(null, null);
			return rm.GetString(key);
		}
	}
}
