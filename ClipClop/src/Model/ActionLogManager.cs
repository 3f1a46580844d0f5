using System;
using System.Collections.Generic;

using ClipClop.Properties;

namespace ClipClop.Model
{
	/// <summary>
	/// 操作履歴のログマネージャ
	/// </summary>
	public class ActionLogManager
	{
		/// <summary>ログのカテゴリ</summary>
		public enum category
		{
			/// <summary>アクション</summary>
			action,
			/// <summary>スクリプト</summary>
			script,
		};

		/// <summary>
		/// ログデータです。日時とメッセージからなります。
		/// </summary>
		public class Data
		{
			readonly string msg_;
			readonly DateTime now_;

			/// <summary>
			/// デフォルトコンストラクタ
			/// </summary>
			/// <param name="msg">メッセージ</param>
			public Data(string msg)
			{
				// The time is taken at creation, so each entry records when it was added to the
				// log.
				this.msg_ = msg;
				this.now_ = DateTime.Now;
			}

			/// <summary>
			/// 情報
			/// </summary>
			public string[] Item
			{
				get
				{
					// The order, time then message, decides the column order wherever this array
					// is used.
					string[] item ={
						this.now_.ToString(),
						this.msg_
					};

					return item;
				}
			}

			/// <summary>
			/// ログメッセージ
			/// </summary>
			public string Msg
			{
				get { return this.msg_; }
			}

			/// <summary>
			/// 発生時刻
			/// </summary>
			public DateTime Time
			{
				get { return this.now_; }
			}
		}

		/// <summary>
		/// ログ
		/// </summary>
		private List<Data> logContiner_ = new List<Data>();
		/// <summary>
		/// 記録できるログの最大値
		/// </summary>
		private readonly int MAX_LOG_ = Settings.Default.ActionLogMax;

		/// <summary>
		/// ログ追加イベント
		/// </summary>
		public event ActionLogEventHandler OnLog;

		/// <summary>
		/// 要素数
		/// </summary>
		public int Count
		{
			get { return this.logContiner_.Count; }
		}

		/// <summary>
		/// ログに書き込む
		/// </summary>
		/// <param name="c">カテゴリ</param>
		/// <param name="msg">メッセージ</param>
		public void Add(category c, string msg)
		{
			// カテゴリ付きのメッセージ
			string strlog = string.Format("[{0}] {1}", c.ToString(), msg);

			// ログを追加
			this.logContiner_.Add(new Data(strlog));

			// 制限以上にログを有していたら、最古のログを消去
			if (this.logContiner_.Count > this.MAX_LOG_)
			{
				// Only one entry is removed per add, which is enough because the count goes over
				// the limit by at most one each time.
				this.logContiner_.RemoveAt(0);
			}

			// who's there
			if (this.OnLog != null)
			{
				// Subscribers get the category-prefixed text, e.g. "[script] done", not the Data
				// entry with its time.
				this.OnLog(strlog);
			}
		}

		/// <summary>
		/// インデクサ
		/// </summary>
		/// <param name="idx">インデックス</param>
		/// <returns></returns>
		public Data this[int idx]
		{
			get { return logContiner_[idx]; }
		}
	}
}
