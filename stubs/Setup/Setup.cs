// Stand-in for the setup program's install custom action, which is not in this repository: it hands
// BlockADInstaller each /name=value argument as a context parameter and raises AfterInstall.
using System.Collections;
using System.Configuration.Install;
using InstallerSupport;

namespace SetupStub
{
	class Setup : BlockADInstaller
	{
		static void Main( string[] args )
		{
			Setup s = new Setup();
			s.Context = new InstallContext();
			foreach ( string sArg in args )
			{
				string[] asPart = sArg.TrimStart( '/' ).Split( new char[] { '=' }, 2 );
				s.Context.Parameters[asPart[0]] = asPart[1];
			}
			s.OnAfterInstall( new Hashtable() );
		}
	}
}
