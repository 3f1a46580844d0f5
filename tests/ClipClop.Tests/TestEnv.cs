/*
 * Points the program's config and data folders at a fresh temp folder and answers modal dialogs in
 * place of a user. The static constructor sets XDG_CONFIG_HOME and XDG_DATA_HOME and starts Watch,
 * a background thread that every 100 ms finds newly shown modal forms and runs Reply on each
 * form's own thread. Reply records message box text in Messages and returns MessageAnswer; other
 * dialogs go to Answer. The reflection helpers read and set private fields and call private
 * methods by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ClipClop.Model;
using ClipClop.View;

namespace ClipClop.Tests
{
	/// <summary>
	/// テストの設定・データフォルダを一時フォルダに向け、プログラムと同じ手順でフォームを動かす手助け。
	/// </summary>
	internal static class TestEnv
	{
		/// <summary>
		/// A new GUID per test run keeps separate runs from sharing files.
		/// </summary>
		public static readonly string Home = Path.Combine( Path.GetTempPath(), "clipclop-test-" + Guid.NewGuid().ToString( "N" ) );

		static TestEnv()
		{
			Environment.SetEnvironmentVariable( "XDG_CONFIG_HOME", Path.Combine( Home, "config" ) );
			Environment.SetEnvironmentVariable( "XDG_DATA_HOME", Path.Combine( Home, "data" ) );
			Directory.CreateDirectory( Path.Combine( Home, "config" ) );
			new Thread( Watch ) { IsBackground = true }.Start();
		}

		/// <summary>閉じたメッセージボックスの本文</summary>
		public static readonly List<string> Messages = new List<string>();
		/// <summary>メッセージボックスへの答え</summary>
		public static DialogResult MessageAnswer = DialogResult.OK;
		/// <summary>メッセージボックス以外のモーダルダイアログに答える（そのフォームのスレッドで呼ばれる）</summary>
		public static Action<Form> Answer;

		/// <summary>利用者の代わりに、開いたモーダルダイアログに答える。</summary>
		static void Watch()
		{
			// seen makes sure each form is answered only once.
			HashSet<Form> seen = new HashSet<Form>();
			while( true )
			{
				Thread.Sleep( 100 );
				try
				{
					// OpenForms can change while this thread reads it; that exception is ignored
					// and the scan simply runs again.
					foreach( Form f in Application.OpenForms.Cast<Form>().ToArray() )
					{
						// BeginInvoke runs Reply on the form's UI thread, inside its modal loop.
						if( f.Modal && f.Visible && seen.Add( f ) ) f.BeginInvoke( (Action)( () => Reply( f ) ) );
					}
				}
				catch( InvalidOperationException )
				{
				}
			}
		}

		static void Reply( Form f )
		{
			// Only message box forms have the private msgbox_text field; that is how they are told
			// apart.
			FieldInfo text = f.GetType().GetField( "msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic );
			if( text == null )
			{
				Answer?.Invoke( f );
				return;
			}
			lock( Messages ) Messages.Add( (string)text.GetValue( f ) );
			f.DialogResult = MessageAnswer;
		}

		/// <summary>設定フォルダを一時フォルダへ向ける（最初の AplSetting より前に呼ぶ）。</summary>
		public static string Init()
		{
			// Reading Home makes sure the static constructor has already set the environment
			// variables.
			return Home;
		}

		/// <summary>Program.Main と同じく MainForm を作って表示し、Load が終わるまで待つ。</summary>
		public static MainForm StartMainForm()
		{
			Init();
			// テストの実行ファイルは testhost なので、初回起動のコピー（StartTests で確かめる）をここで済ませる。
			string template = AplSetting.Create( "" ).templateFilePath_;
			if( !File.Exists( template ) )
			{
				Directory.CreateDirectory( Path.GetDirectoryName( template ) );
				File.Copy( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "InitialTemplate.xml" ), template );
			}
			MainForm f = new MainForm();
			f.Show();
			// bReady_ is polled while messages are pumped, so Load can run to completion.
			WinStub.Pump( () => (bool)Field( f, "bReady_" ) );
			return f;
		}

		public static object Field( object o, string name )
		{
			// A wrong name fails with NullReferenceException, since GetField then returns null.
			return o.GetType().GetField( name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public ).GetValue( o );
		}

		public static void SetField( object o, string name, object value )
		{
			o.GetType().GetField( name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public ).SetValue( o, value );
		}

		/// <summary>
		/// デスクトップの xdg-open の代わりに、渡されたファイルの絶対パスを記録するものを PATH の先頭に置き、
		/// その記録ファイル（まだ無い）を返す。
		/// </summary>
		public static string Opener()
		{
			string bin = Path.Combine( Home, "bin" ), opened = Path.Combine( bin, "opened" ), opener = Path.Combine( bin, "xdg-open" );
			if( !File.Exists( opener ) )
			{
				Directory.CreateDirectory( bin );
				// The script writes the resolved path to a .tmp file and then renames it, so the
				// record file appears complete in one step.
				File.WriteAllText( opener, "#!/bin/sh\nreadlink -f \"$1\" > " + opened + ".tmp && mv " + opened + ".tmp " + opened + "\n" );
				System.Diagnostics.Process.Start( "chmod", "+x " + opener ).WaitForExit();
				// PATH is extended only once, when the script is first created.
				Environment.SetEnvironmentVariable( "PATH", bin + ":" + Environment.GetEnvironmentVariable( "PATH" ) );
			}
			// The record is deleted so the caller can wait for a fresh one to appear.
			File.Delete( opened );
			return opened;
		}

		/// <summary>フォームのメニュー項目（フィールド名）をクリックする。</summary>
		public static void Click( object form, string menuItem )
		{
			( (ToolStripItem)Field( form, menuItem ) ).PerformClick();
		}

		/// <summary>非公開のメソッドを呼ぶ。</summary>
		public static object Call( object o, string name, params object[] args )
		{
			return o.GetType().GetMethod( name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public ).Invoke( o, args );
		}
	}
}
