/*
 * Runs BlockADInstaller's install and uninstall handlers as setup would: after install with
 * startblockad set it must start BlockAD, and before uninstall it must end a running BlockAD
 * whether or not that process listens on port 4466, and do nothing when none runs.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using InstallerSupport;
using Xunit;

namespace BlockADTests
{
	// -- raises the installer's events the way the setup and installutil do
	class HostedInstaller : BlockADInstaller
	{
		/// <summary>
		/// OnAfterInstall and OnBeforeUninstall are protected, so these wrappers raise them for the
		/// tests with an empty saved state.
		/// </summary>
		public void RaiseAfterInstall() { OnAfterInstall( new Hashtable() ); }
		public void RaiseBeforeUninstall() { OnBeforeUninstall( new Hashtable() ); }
	}

	public class InstallerTests
	{
		[Fact]
		public void InstallStartsBlockADAndUninstallShutsItDown()
		{
			string sInstallDir = typeof( InstallerTests ).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
				.Single( a => a.Key == "InstallDir" ).Value;
			Environment.CurrentDirectory = sInstallDir;
			HostedInstaller hi = new HostedInstaller();
			hi.Context = new InstallContext();
			hi.Context.Parameters["targetdir"] = sInstallDir;
			hi.Context.Parameters["startblockad"] = "1";

			hi.RaiseAfterInstall();

			Process p = Process.GetProcessesByName( "BlockAD" ).Single();
			// Polls up to 100 times at 100 ms for a listener on 4466, so the uninstall finds the
			// command port open.
			for ( int i = 0; i < 100 && !IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any( ep => ep.Port == 4466 ); i++ )
				Thread.Sleep( 100 );

			hi.RaiseBeforeUninstall();

			Assert.True( p.HasExited );
		}

		[Fact]
		public void UninstallEndsABlockADThatDoesNotListen()
		{
			// -- a process named BlockAD that never opens the command port
			string sCopy = Path.Combine( Path.GetTempPath(), "BlockAD" );
			// A copy of sleep named BlockAD runs for two seconds, matches by process name, and
			// never listens.
			File.Copy( "/bin/sleep", sCopy, true );
			Process p = Process.Start( sCopy, "2" );

			new HostedInstaller().RaiseBeforeUninstall();

			Assert.True( p.HasExited );
		}

		[Fact]
		public void UninstallWithoutBlockADRunningDoesNothing()
		{
			new HostedInstaller().RaiseBeforeUninstall();
		}
	}
}
