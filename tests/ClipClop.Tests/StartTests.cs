using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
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
			si.EnvironmentVariables["XDG_CONFIG_HOME"] = home;
			si.EnvironmentVariables["XDG_DATA_HOME"] = home;
			return Process.Start( si );
		}

		[Fact]
		public void StartCommand_CopiesTemplateWritesDebugLogAndRefusesASecondStart()
		{
			string home = Path.Combine( TestEnv.Init(), "run" );
			string folder = Path.Combine( home, "ClipClop" );
			using( Process first = Run( home, "/dbg" ) )
			{
				try
				{
					Assert.True( WinStub.Pump( () => File.Exists( Path.Combine( folder, "debug.log" ) ) && File.ReadAllText( Path.Combine( folder, "debug.log" ) ).Contains( "MainForm_Load end" ), 60000 ) );
					Assert.Equal( File.ReadAllText( Path.Combine( WinStub.Dir, "..", "001_ClipClop", "InitialTemplate.xml" ) ),
						File.ReadAllText( Path.Combine( folder, "ClipClopTemplate.xml" ) ) );

					using( Process second = Run( home ) )
					{
						Assert.True( second.WaitForExit( 5000 ) );
					}
					Assert.False( first.HasExited );
				}
				finally
				{
					Process.Start( "pkill", "-f \"mono ClipClop.exe\"" ).WaitForExit();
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
				Assert.Equal( 10, icon.ContextMenuStrip.Items.Count );

				HistoryForm h = (HistoryForm)TestEnv.Field( f, "historyForm_" );
				Assert.True( h.Visible );
				Assert.Equal( 3, ( (TabControl)TestEnv.Field( h, "tabControl" ) ).TabPages.Count );

				// 起動直後に隠れる（WaitBeforeHide ミリ秒後）
				Assert.True( WinStub.Pump( () => !f.Visible, Settings.Default.WaitBeforeHide + 3000 ) );
				Assert.Empty( TestEnv.Messages );
				h.Dispose();
			}
		}
	}
}
