/*
 * Unit tests for the BlockADCommon types: the bytes BlockADCommand.SendCommand writes, a
 * BlockADConfig round trip through BinaryFormatter, the day and total counters of BlockADStats,
 * the path text of the blockable tree, and loading older or day-old saves. SaveAndLoad serializes
 * and reads back a config in memory, IgnoreList copies the ignore enumerator into a list, and
 * StatsInfo fills the stats keys by hand so a saved state can be faked without a formatter.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using BlockADCommon;
using Xunit;

namespace BlockADTests
{
	public class CommonTests
	{
		static BlockADConfig SaveAndLoad( BlockADConfig cfg )
		{
			BinaryFormatter bf = new BinaryFormatter();
			MemoryStream ms = new MemoryStream();
			bf.Serialize( ms, cfg );
			// Serialize leaves the position at the end, so the stream must be rewound before
			// Deserialize can read it.
			ms.Position = 0;
			return (BlockADConfig) bf.Deserialize( ms );
		}

		static ArrayList IgnoreList( BlockADConfig cfg )
		{
			ArrayList al = new ArrayList();
			IEnumerator ie = cfg.GetIgnoreList();
			while ( ie.MoveNext() )
				al.Add( ie.Current );
			return al;
		}

		/// <summary>
		/// Today's counts (3 blocked, 4 requests) differ from the totals (30 and 40), so a test can
		/// tell which ones a load resets; the caller picks LastSaved.
		/// </summary>
		static SerializationInfo StatsInfo( DateTime dtLastSaved )
		{
			SerializationInfo si = new SerializationInfo( typeof( BlockADConfig ), new FormatterConverter() );
			si.AddValue( "stats.Version", 1 );
			si.AddValue( "stats.LastSaved", dtLastSaved );
			si.AddValue( "stats.TodaysBlockedAds", 3 );
			si.AddValue( "stats.TodaysRequests", 4 );
			si.AddValue( "stats.TotalBlockedAds", 30 );
			si.AddValue( "stats.TotalRequests", 40 );
			return si;
		}

		[Fact]
		public void SendCommandWritesHeaderThenAsciiData()
		{
			MemoryStream ms = new MemoryStream();
			BlockADCommandRequest req = new BlockADCommandRequest();
			req.iCommand = (int) BlockADCommandType.bacAllowAds;
			req.hwndData = 77;
			req.sRequestData = "ads.example";
			BlockADCommand.SendCommand( ms, req );

			BinaryReader br = new BinaryReader( new MemoryStream( ms.ToArray() ) );
			// The size covers the 12-byte header of three Int32 values plus the 11 ASCII bytes of
			// the data; ReadBytes(100) returns only what is left, so this also shows nothing
			// follows the data.
			Assert.Equal( 12 + 11, br.ReadInt32() );
			Assert.Equal( BlockADCommandType.bacAllowAds, (BlockADCommandType) br.ReadInt32() );
			Assert.Equal( 77, br.ReadInt32() );
			Assert.Equal( "ads.example", Encoding.ASCII.GetString( br.ReadBytes( 100 ) ) );

			ms = new MemoryStream();
			req.sRequestData = null;
			BlockADCommand.SendCommand( ms, req );
			// With null data only the header is written: little-endian size 12, then 8 as the cast
			// of bacAllowAds, then hwndData 77.
			Assert.Equal( new byte[] { 12, 0, 0, 0, 8, 0, 0, 0, 77, 0, 0, 0 }, ms.ToArray() );
		}

		[Fact]
		public void SettingsSurviveASave()
		{
			BlockADConfig cfg = new BlockADConfig();
			cfg.iCommandPort = 4466;
			cfg.SMTPServer = "smtp.example";
			cfg.iIgnoreTimeout = 9;
			cfg.sRegField1 = "abcdefgh";
			cfg.dtLastConfigDownload = new DateTime( 2026, 1, 2 );
			cfg.bBlockADNotValidated = true;
			cfg.AddIgnore( "a.example" );
			cfg.AddIgnore( "b.example" );
			cfg.bas.HTTPRequestMade();
			cfg.bas.AdBlocked();

			BlockADConfig cfgLoaded = SaveAndLoad( cfg );

			Assert.Equal( 4466, cfgLoaded.iCommandPort );
			Assert.Equal( "smtp.example", cfgLoaded.SMTPServer );
			Assert.Equal( 9, cfgLoaded.iIgnoreTimeout );
			// The registration field set in lower case is expected to load back in upper case.
			Assert.Equal( "ABCDEFGH", cfgLoaded.sRegField1 );
			Assert.Equal( new DateTime( 2026, 1, 2 ), cfgLoaded.dtLastConfigDownload );
			Assert.True( cfgLoaded.bBlockADNotValidated );
			Assert.Equal( new object[] { "a.example", "b.example" }, IgnoreList( cfgLoaded ).ToArray() );
			Assert.Equal( 1, cfgLoaded.bas.TodaysRequests );
			Assert.Equal( 1, cfgLoaded.bas.TotalBlockedAds );
		}

		[Fact]
		public void StatisticsCountTodayAndInTotal()
		{
			BlockADStats bas = new BlockADStats();
			bas.HTTPRequestMade();
			bas.HTTPRequestMade();
			bas.AdBlocked();

			Assert.Equal( 2, bas.TodaysRequests );
			Assert.Equal( 2, bas.TotalRequests );
			Assert.Equal( 1, bas.TodaysBlockedAds );
			Assert.Equal( 1, bas.TotalBlockedAds );
		}

		[Fact]
		public void TreePathsPrintFromTheRoot()
		{
			BlockableServer bsRoot = new BlockableServer( "root" );
			BlockableServer bsChild = new BlockableServer( "child" );
			bsChild.bsParent = bsRoot;
			BlockableURL bu = new BlockableURL( "test" );
			bu.biParent = bsChild;
			bu.bdt = BlockableDownloadType.Return404;

			// Parents print first, from the root down; servers are tagged S:, the URL U: with its
			// download type in brackets.
			Assert.Equal( "[root][S:child][U:test(Return404)]", bu.ToString() );
		}

		[Fact]
		public void AnOlderSaveKeepsTheDefaults()
		{
			// Only version-2 cfg keys are given, with no ignore list, timeouts or download date,
			// so the constructor must fall back to defaults while still reading the fields
			// present.
			SerializationInfo si = StatsInfo( DateTime.Now );
			si.AddValue( "cfg.Version", 2 );
			si.AddValue( "cfg.HTTPListenerPort", 8080 );
			si.AddValue( "cfg.HistorySeconds", 60 );
			si.AddValue( "cfg.CommandPort", 4466 );
			si.AddValue( "cfg.Debug", false );
			si.AddValue( "cfg.ReplaceContentExpireMinutes", 10 );
			si.AddValue( "cfg.MaintSeconds", 30 );
			si.AddValue( "cfg.FromEMail", "from@example.com" );
			si.AddValue( "cfg.ToEMail", "to@example.com" );
			si.AddValue( "cfg.SMTPServer", "smtp.example" );

			BlockADConfig cfg = new BlockADConfig( si, new StreamingContext() );

			Assert.Empty( IgnoreList( cfg ) );
			Assert.Equal( 5, cfg.iIgnoreTimeout );
			Assert.Equal( 5, cfg.iConfigUpdateDays );
			Assert.Equal( DateTime.MinValue, cfg.dtLastConfigDownload );
			Assert.Equal( "smtp.example", cfg.SMTPServer );
		}

		[Fact]
		public void TodaysCountsStartAtZeroOnANewDay()
		{
			// LastSaved one day back makes the load zero today's counts while keeping the totals
			// of 40 and 30.
			BlockADStats bas = new BlockADStats( StatsInfo( DateTime.Now.AddDays( -1 ) ), new StreamingContext() );
			Assert.Equal( 0, bas.TodaysRequests );
			Assert.Equal( 0, bas.TodaysBlockedAds );
			Assert.Equal( 40, bas.TotalRequests );
			Assert.Equal( 30, bas.TotalBlockedAds );

			// -- the load already started the new day, so the date check keeps what was counted since
			bas.HTTPRequestMade();
			bas.CheckDateChange();
			Assert.Equal( 1, bas.TodaysRequests );
			Assert.Equal( 41, bas.TotalRequests );
		}

		[Fact]
		public void IsDirtyFollowsLoadClearAndCounting()
		{
			// A freshly loaded config is expected to be dirty until ClearDirtyFlag, and a counter
			// change sets it again.
			BlockADConfig cfg = SaveAndLoad( new BlockADConfig() );
			Assert.True( cfg.IsDirty );
			cfg.ClearDirtyFlag();
			Assert.False( cfg.IsDirty );
			cfg.bas.AdBlocked();
			Assert.True( cfg.IsDirty );
		}

		[Fact]
		public void ValidateChecksumRefusesBadRegistrations()
		{
			// Each case pairs the bad checksum with a different registration field, none then
			// seven then eight characters, and each must fail.
			BlockADConfig cfg = new BlockADConfig();
			cfg.sChecksum = "zz";
			Assert.False( cfg.ValidateChecksum() );
			cfg.sRegField1 = "ABCDEFG";
			Assert.False( cfg.ValidateChecksum() );
			cfg.sRegField1 = "ABCDEFGH";
			Assert.False( cfg.ValidateChecksum() );
		}
	}
}
