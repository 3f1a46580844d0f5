/*
 * Adds nothing to Exception beyond a constructor that takes only a message.
 */
using System;

namespace CaLib.User
{
	/// <summary>
	/// 処理を続けられない失敗を表す例外です。
	/// </summary>
	public class FundamentalException : Exception
	{
		public FundamentalException(string message) : base(message)
		{
		}
	}
}
