/*
 * Shows the action log in a list view. The constructor copies the existing entries, then
 * subscribes to the manager's OnLog so new messages appear as they arrive, and the subscription
 * ends when the form closes. Rows are dropped from the top so the view never holds more rows than
 * the manager has entries.
 */
using System;
using System.Windows.Forms;
using ClipClop.Model;

namespace ClipClop.View
{
	/// <summary>
	/// 動作ログの表示ウィンドウ
	/// </summary>
	public class LogForm : Form
	{
		private ActionLogManager logManager_;

		/// <summary>
		/// 既存のログを表示し、以後追加されるログを追いかけます。
		/// </summary>
		/// <param name="logManager">ログマネージャ</param>
		/// <param name="closingHandler">閉じるときに呼ぶハンドラ</param>
		public LogForm( ActionLogManager logManager, FormClosingEventHandler closingHandler )
		{
			InitializeComponent();

			logManager_ = logManager;
			for( int i = 0; i < logManager_.Count; i++ )
			{
				this.listView.Items.Add( new ListViewItem( logManager_[i].Item ) );
			}
			logManager_.OnLog += new ActionLogEventHandler( OnLog );
			// The caller's handler is attached to FormClosing and can cancel the close or hide the
			// form.
			this.FormClosing += closingHandler;
		}

		/// <summary>
		/// ログ追加の通知。別スレッドからの通知はUIスレッドで処理する。
		/// </summary>
		void OnLog( string message )
		{
			if( this.InvokeRequired )
			{
				// Invoke blocks the logging thread until the UI thread has re-entered OnLog and
				// added the row.
				this.Invoke( new ActionLogEventHandler( OnLog ), message );
				return;
			}
			// The time shown is when the row is added on the UI thread, not when the entry was
			// logged.
			this.listView.Items.Add( new ListViewItem( new string[] { DateTime.Now.ToString(), message } ) );
			// 最大数を超えて管理側で消された古いログは表示からも消す
			while( this.listView.Items.Count > logManager_.Count )
			{
				this.listView.Items.RemoveAt( 0 );
			}
			this.listView.EnsureVisible( this.listView.Items.Count - 1 );
		}

		void LogForm_FormClosed( object sender, FormClosedEventArgs e )
		{
			// A new delegate with the same target and method removes the earlier one, since
			// delegate equality compares both; without this, the manager keeps calling the closed
			// form.
			logManager_.OnLog -= new ActionLogEventHandler( OnLog );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.listView = new System.Windows.Forms.ListView();
			this.columnHeaderTime = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderMessage = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// listView
			// 
			this.listView.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] {
			this.columnHeaderTime,
			this.columnHeaderMessage} );
			this.listView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listView.FullRowSelect = true;
			this.listView.Name = "listView";
			this.listView.View = System.Windows.Forms.View.Details;
			// 
			// columnHeaderTime
			// 
			this.columnHeaderTime.Text = "日時";
			this.columnHeaderTime.Width = 130;
			// 
			// columnHeaderMessage
			// 
			this.columnHeaderMessage.Text = "メッセージ";
			this.columnHeaderMessage.Width = 340;
			// 
			// LogForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 12F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size( 484, 261 );
			this.Controls.Add( this.listView );
			this.Name = "LogForm";
			this.Text = "動作ログ";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler( this.LogForm_FormClosed );
			this.ResumeLayout( false );
		}
		#endregion

		private System.Windows.Forms.ListView listView;
		private System.Windows.Forms.ColumnHeader columnHeaderTime;
		private System.Windows.Forms.ColumnHeader columnHeaderMessage;
	}
}
