/*
 * Finds the stubs folder by walking up from the test binaries and runs its wmsend tool to deliver
 * messages. Pump keeps the WinForms message loop running on the calling thread until a condition
 * holds or time runs out.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace ClipClop.Tests
{
	/// <summary>
	/// stubs/ の Windows 代役（wmsend と記録ファイル）をテストから使うための手助け。
	/// </summary>
	internal static class WinStub
	{
		public static readonly string Dir = FindStubs();

		static string FindStubs()
		{
			for( string d = AppDomain.CurrentDomain.BaseDirectory; d != null; d = Path.GetDirectoryName( d ) )
			{
				if( File.Exists( Path.Combine( d, "stubs", "build.sh" ) ) ) return Path.Combine( d, "stubs" );
			}
			throw new DirectoryNotFoundException( "stubs" );
		}

		public static string StateDir
		{
			// Defaults to /tmp/winstub when WINSTUB_DIR is unset.
			get { return Environment.GetEnvironmentVariable( "WINSTUB_DIR" ) ?? "/tmp/winstub"; }
		}

		/// <summary>wmsend を実行し、Windows がするようにメッセージを届ける。</summary>
		public static void Send( params string[] args )
		{
			using( Process p = Process.Start( new ProcessStartInfo( Path.Combine( Dir, "wmsend" ), string.Join( " ", args ) ) { UseShellExecute = false } ) )
			{
				p.WaitForExit();
				// A nonzero exit code is turned into an exception.
				if( p.ExitCode != 0 ) throw new InvalidOperationException( "wmsend " + string.Join( " ", args ) );
			}
		}

		/// <summary>条件が満たされるまでメッセージを処理する。</summary>
		public static bool Pump( Func<bool> done, int msec = 3000 )
		{
			Stopwatch sw = Stopwatch.StartNew();
			while( !done() && sw.ElapsedMilliseconds < msec )
			{
				Application.DoEvents();
				Thread.Sleep( 10 );
			}
			// done is checked once more after the loop, so a condition met right at the timeout
			// still counts.
			return done();
		}
	}
}
