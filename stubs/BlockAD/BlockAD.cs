// Stand-in for BlockAD.exe, the tool's main program, which is not in this repository. It only
// serves the command port: it reads each request as BlockADCommand.SendCommand writes it, prints
// the command and its data, and exits on bacShutdown.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using BlockADCommon;

namespace BlockADStub
{
	class BlockAD
	{
		static void Main()
		{
			TcpListener tl = new TcpListener( IPAddress.Loopback, 4466 );
			tl.Start();
			Console.WriteLine( "BlockAD listening on port 4466" );

			while ( true )
			{
				using ( TcpClient tc = tl.AcceptTcpClient() )
				{
					BinaryReader br = new BinaryReader( tc.GetStream() );
					int iRequestSize = br.ReadInt32();
					BlockADCommandType bact = (BlockADCommandType) br.ReadInt32();
					br.ReadInt32();		// -- hwndData
					string sData = Encoding.ASCII.GetString( br.ReadBytes( iRequestSize - 12 ) );
					Console.WriteLine( bact + " " + sData );

					if ( bact == BlockADCommandType.bacShutdown )
						return;
				}
			}
		}
	}
}
