/*
 * Starts ClipClop two ways and checks first-run setup and the main window: as a separate process
 * through the same shell script users run, and inside the test process through TestEnv. Run starts
 * the script with both XDG folders pointed at a test folder. The first test polls the debug.log
 * that the program writes there to follow its progress, uses xclip to put data on the clipboard as
 * another program would, and asks wmsend to deliver clipboard notifications. ChainedViewer joins
 * the clipboard viewer chain before the launched program starts, so the program's forwarding to it
 * shows up in the stub call log.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CaLib.User;
using ClipClop.Model;
using ClipClop.Properties;
using ClipClop.View;
using Xunit;

namespace ClipClop.Tests
{
	public class StartTests
	{
		/// <summary>利用者と同じ起動コマンド（stubs/run-clipclop.sh）で起動する。</summary>
		static Process Run( string home, params string[] args )
		{
			ProcessStartInfo si = new ProcessStartInfo( "sh", Path.Combine( WinStub.Dir, "run-clipclop.sh" ) + " " + string.Join( " ", args ) ) { UseShellExecute = false };
			// Both variables point at the same home, so the program's config and data land in one
			// ClipClop folder under it.
			si.EnvironmentVariables["XDG_CONFIG_HOME"] = home;
			si.EnvironmentVariables["XDG_DATA_HOME"] = home;
			return Process.Start( si );
		}

		/// <summary>クリップボードビューアのチェインに加えたフォーム（後から起動したプログラムの次になる）。自分ではクリップボードを読まない。</summary>
		static Form ChainedViewer()
		{
			Form f = new Form();
			// Valid = false keeps this form in the chain without reading the clipboard. Reading
			// Handle creates the native window right away; GC.KeepAlive only keeps that read from
			// being dropped.
			new ClipboardViewer( f ) { Valid = false };
			GC.KeepAlive( f.Handle );
			return f;
		}

		static bool Running( string name )
		{
			// pgrep -x exits with 0 only when a process with exactly this name exists.
			using( Process p = Process.Start( new ProcessStartInfo( "pgrep", "-x " + name ) { UseShellExecute = false } ) )
			{
				p.WaitForExit();
				return p.ExitCode == 0;
			}
		}

		/// <summary>よそのプログラムとして xclip でクリップボードに置く。</summary>
		static void Xclip( string args, string text )
		{
			// Standard input is redirected only when text is given; with null, xclip reads the
			// data from the file named by -i in args.
			ProcessStartInfo si = new ProcessStartInfo( "xclip", "-selection clipboard " + args ) { UseShellExecute = false, RedirectStandardInput = text != null };
			using( Process p = Process.Start( si ) )
			{
				if( text != null )
				{
					p.StandardInput.Write( text );
					p.StandardInput.Close();
				}
				p.WaitForExit();
			}
		}

		[Fact]
		public void StartCommand_CopiesTemplateWritesDebugLogAndRefusesASecondStart_AndSkipsAnUnreadableClipboard()
		{
			// folder is where the launched program writes both debug.log and the copied template.
			string home = Path.Combine( TestEnv.Init(), "run" );
			string folder = Path.Combine( home, "ClipClop" );
			// 起動スクリプトが起こす窓マネージャとトレイは、このテストの後に残さない（残ると testhost が終わらないことがある）
			string[] started = new[] { "openbox", "trayer" }.Where( n => !Running( n ) ).ToArray();
			using( Form prev = ChainedViewer() )
			using( Process first = Run( home, "/dbg" ) )
			{
				try
				{
					// The /dbg argument makes the program write debug.log; the test waits up to 60
					// seconds for the load to finish.
					Assert.True( WinStub.Pump( () => File.Exists( Path.Combine( folder, "debug.log" ) ) && File.ReadAllText( Path.Combine( folder, "debug.log" ) ).Contains( "MainForm_Load end" ), 60000 ) );
					// On first start, InitialTemplate.xml from the source folder next to stubs
					// must be copied unchanged to ClipClopTemplate.xml.
					Assert.Equal( File.ReadAllText( Path.Combine( WinStub.Dir, "..", "ClipClop", "InitialTemplate.xml" ) ),
						File.ReadAllText( Path.Combine( folder, "ClipClopTemplate.xml" ) ) );

					using( Process second = Run( home ) )
					{
						// A second start with the same home has to exit within 5 seconds while the
						// first keeps running.
						Assert.True( second.WaitForExit( 5000 ) );
					}
					Assert.False( first.HasExited );

					// よそのプログラムがコピーした画像は Mono が読めずに例外を投げる。その通知だけ飛ばしてチェインの次へ渡し、
					// 次の文字列は取り込む（テストのプロセスのクリップボードを壊さないよう、起動したプログラムで確かめる）
					string png = Path.Combine( home, "red.png" ), log = Path.Combine( WinStub.StateDir, "calls.log" ), debug = Path.Combine( folder, "debug.log" );
					using( Bitmap b = new Bitmap( 4, 4 ) ) b.Save( png, ImageFormat.Png );
					// The stub call log is cleared so the SendMessage check below only sees calls
					// made from here on.
					File.Delete( log );
					Xclip( "-t image/png -i " + png, null );
					WinStub.Send( "clipboard" );
					// The "ClipboardViewer: " line marks the image notification that was skipped,
					// and the next text copy must still be taken in.
					Assert.True( WinStub.Pump( () => File.ReadAllText( debug ).Contains( "ClipboardViewer: " ), 10000 ) );
					Xclip( "", "next text" );
					WinStub.Send( "clipboard" );
					Assert.True( WinStub.Pump( () => File.ReadAllText( debug ).Contains( "OnClipBoardNotify(Text" ), 10000 ) );
					Assert.False( first.HasExited );
					// 0x0308 is WM_DRAWCLIPBOARD; finding it addressed to prev's handle shows the
					// notification was passed on down the chain.
					Assert.Contains( string.Format( "SendMessage 0x{0:x} 0x0308", prev.Handle.ToInt64() ), File.ReadAllText( log ) );
				}
				finally
				{
					// Cleanup runs even on failure: it kills the launched program, the window
					// manager and tray only if this test started them, and xclip, which stays
					// alive to serve the selection.
					Process.Start( "pkill", "-f \"mono ClipClop.exe\"" ).WaitForExit();
					foreach( string n in started.Concat( new[] { "xclip" } ) ) Process.Start( "pkill", "-x " + n ).WaitForExit();
				}
			}
		}

		[Fact]
		public void MainForm_LoadsWithTrayIconAndTheHistoryWindowTabs()
		{
			using( MainForm f = TestEnv.StartMainForm() )
			{
				NotifyIcon icon = (NotifyIcon)TestEnv.Field( f, "notifyIcon" );
				Assert.True( icon.Visible );
				// The tray menu is expected to have ten items, and the history window three tabs.
				Assert.Equal( 10, icon.ContextMenuStrip.Items.Count );

				HistoryForm h = (HistoryForm)TestEnv.Field( f, "historyForm_" );
				Assert.True( h.Visible );
				Assert.Equal( 3, ( (TabControl)TestEnv.Field( h, "tabControl" ) ).TabPages.Count );

				// 起動直後に隠れる（WaitBeforeHide ミリ秒後）
				Assert.True( WinStub.Pump( () => !f.Visible, Settings.Default.WaitBeforeHide + 3000 ) );
				// No message box may have opened during startup.
				Assert.Empty( TestEnv.Messages );
				h.Dispose();
			}
		}
	}
}
