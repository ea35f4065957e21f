/*
 * Builds a tree of blockable servers, and the command request writer. A server links to its next
 * sibling, its first child server and its parent, and it can own a chain of URL entries linked
 * through buNext. Each URL entry carries the download action it selects.
 */
using System.Collections;
using System.IO;
using System.Text;

namespace BlockADCommon
{
	public class BlockableItem
	{
		public string			sTest;
		public BlockableURL		buChild;

		public BlockableItem( string sTest )
		{
			this.sTest = sTest;
		}
	}

	public class BlockableServer : BlockableItem
	{
		public BlockableServer		bsNext;
		public BlockableServer		bsChild;
		public BlockableServer		bsParent;

		public BlockableServer( string sTest ) : base( sTest )
		{
		}

		/// <summary>
		/// Walks up through bsParent recursively, so the text lists the root first, e.g.
		/// "[a][S:b]".
		/// </summary>
		public override string ToString()
		{
			if ( bsParent != null )
				return bsParent.ToString() + "[S:" + sTest + "]";
			else
				return "[" + sTest + "]";
		}
	}


	public class BlockableURL : BlockableItem
	{
		public BlockableDownloadType	bdt;
		public BlockableURL				buNext;
		public BlockableItem			biParent;
		public Hashtable				htAttributes;

		public BlockableURL( string sTest ) : base( sTest )
		{
			// Defaults to ContinueSearching, the zero value, so a new entry chooses no action by
			// itself.
			bdt = BlockableDownloadType.ContinueSearching;
		}

		public override string ToString()
		{
			if ( biParent != null )
				return biParent.ToString() + "[U:" + sTest + "(" + bdt + ")]";
			else
				return "[U:" + sTest + "(" + bdt + ")]";
		}
	}


	public class BlockADCommand
	{
		private const int REQUEST_HEADER_SIZE = 12;
		private const int RESPONSE_HEADER_SIZE = 4;

		public BlockADCommand()
		{
		}

		/// <summary>
		/// Writes one request: a header of three little-endian ints (size of header plus data, command,
		/// window handle), then sRequestData as ASCII, and flushes.
		/// </summary>
		public static void SendCommand( Stream s, BlockADCommandRequest req )
		{
			byte[] abyData = Encoding.ASCII.GetBytes( req.sRequestData == null ? "" : req.sRequestData );
			BinaryWriter bw = new BinaryWriter( s );
			// The size counts the 12-byte header, so a request with "abc" writes 15; null request
			// data sends only the header, with size 12.
			bw.Write( REQUEST_HEADER_SIZE + abyData.Length );
			bw.Write( req.iCommand );
			bw.Write( req.hwndData );
			bw.Write( abyData );
			bw.Flush();
		}

	}
}
