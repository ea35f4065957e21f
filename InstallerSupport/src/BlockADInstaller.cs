using System;
using System.Net.Sockets;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.Windows.Forms;
using BlockADCommon;

namespace InstallerSupport
{
	/// <summary>
	/// RunInstaller(true) lets the setup's custom actions find and run this class.
	/// </summary>
	[RunInstaller(true)]
	public class BlockADInstaller : System.Configuration.Install.Installer
	{
		private System.ComponentModel.Container components = null;

		public BlockADInstaller()
		{
			InitializeComponent();
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			//
			// BlockADInstaller
			//
			base.BeforeUninstall += new System.Configuration.Install.InstallEventHandler(this.BlockADInstaller_BeforeUninstall);
			base.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.BlockADInstaller_AfterInstall);
		
		}

		#endregion

		private void BlockADInstaller_AfterInstall(object sender, System.Configuration.Install.InstallEventArgs e)
		{
			// Retrieve the value sent via /targetdir=...
			String targetdir = Context.Parameters["targetdir"];
			
			// Check the checkbox to start blockad was checked
			bool startblockad = (Context.Parameters["startblockad"] == "1");
			
			// Check to see if the view Quick Start Guide checkbox was checked
			bool viewhelp = (Context.Parameters["viewhelp"] == "1");

			if (startblockad)
			{
				// Start blockad
				ProcessStartInfo psi = new ProcessStartInfo("BlockAD.exe");
				// The file name is relative, so starting it depends on the working directory being
				// the install folder.
				psi.WorkingDirectory = targetdir;
				Process.Start(psi);
			}

			// View the quick start guide
			if (viewhelp)
			{
				// Show the Quick Start Guide
				Process.Start("http://www.adfilter-vendor.example/help.htm");
			}
		}

		private void BlockADInstaller_BeforeUninstall(object sender, System.Configuration.Install.InstallEventArgs e)
		{
			// If BlockAD is running then shut it down
			// Check to see if BlockAD is already running
			Process[] pBlockAD = Process.GetProcessesByName("BlockAD");

			// If it is running then shut it down.
			if (pBlockAD.Length != 0)
			{
				// Port 4466 on localhost has to match the port the running tool listens on. If
				// nothing accepts the connection, the process is still waited on and killed below.
				try
				{
					TcpClient tcpc = new TcpClient("localhost", 4466);
					BlockADCommandRequest req = new BlockADCommandRequest(); 			
					NetworkStream nswrite = tcpc.GetStream();
	
					req.iCommand = (int) BlockADCommandType.bacShutdown;
					BlockADCommand.SendCommand(nswrite, req);
					tcpc.Close();
				}
				catch (SocketException)
				{
				}
			
				// Only the first process named BlockAD is waited on and killed. Any other copies
				// are left running.
				Process p = pBlockAD[0];

				// The tool gets four seconds (40 polls of 100 ms) to exit after the terminate request
				// before it is forcibly ended. The message box blocks until dismissed, so Kill runs
				// only after the user clicks OK.
				for (int i = 0; i < 40 && !p.HasExited; i++)
					System.Threading.Thread.Sleep(100);
				if (!p.HasExited)
				{
					MessageBox.Show("BlockAD did not shutdown.", "BlockAD Uninstall", 
						MessageBoxButtons.OK, MessageBoxIcon.Error);
					p.Kill();
				}

			}
			return;
		}
	}
}
