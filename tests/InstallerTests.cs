using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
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
			for ( int i = 0; i < 100 && !IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any( ep => ep.Port == 4466 ); i++ )
				Thread.Sleep( 100 );

			hi.RaiseBeforeUninstall();

			Assert.True( p.HasExited );
		}

		[Fact]
		public void UninstallWithoutBlockADRunningDoesNothing()
		{
			new HostedInstaller().RaiseBeforeUninstall();
		}
	}
}
