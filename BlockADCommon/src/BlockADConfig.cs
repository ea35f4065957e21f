/*
 * Holds the program's persisted settings together with a nested statistics object, and tracks
 * whether either has changed since the last save. Saving goes through GetObjectData, which writes
 * every field under a "cfg." key and then lets the stats object add its own "stats." keys to the
 * same SerializationInfo. Loading goes through the SerializationInfo constructor, which reads only
 * the keys that existed in the stored object version and fills the rest with defaults. Every
 * setter marks the object dirty, and callers clear the flag with ClearDirtyFlag once the data is
 * stored. The ignore list and the registration checksum check also live here.
 */
using System;
using System.Xml;
using System.Collections;
using System.Runtime.Serialization;

namespace BlockADCommon
{
	[Serializable]
	public class BlockADConfig : ISerializable
	{
		/// <summary>
		/// Written as "cfg.Version"; the deserializing constructor compares it against 2 through 10
		/// to decide which keys exist, so adding a field means raising this and adding a matching
		/// branch there.
		/// </summary>
		private const int OBJECT_VERSION = 10;

		/// <summary>
		/// Fields marked NonSerialized are never written by GetObjectData, so after a load they
		/// hold their type defaults until other code sets them.
		/// </summary>
		[NonSerialized]public BlockableServer		bsRoot;		// -- the root of our tree for blockable urls
		[NonSerialized]public byte[]				abyBlockableDownloadsVersion;
		[NonSerialized]public DateTime				dtExpires;
		[NonSerialized]public bool					bInvalidRegNum;
		[NonSerialized]public bool					bExceededAvailableLicenses;
		[NonSerialized]public bool					bDisabled;
		[NonSerialized]public bool					bRegNumDisabled;
		[NonSerialized]public bool					bDemo;
		[NonSerialized]public XmlDocument			xdocUsageLog;
		[NonSerialized]public string				sProxyServer;
		[NonSerialized]public int					iProxyPort;

		/// <summary>
		/// Raised only when a caller invokes RaiseConfigChanged; the property setters mark the
		/// object dirty but never fire it.
		/// </summary>
		public event EventHandler ConfigChanged;

		// -- Private variables of Config Information
		private bool							m_bDirty = true;
		/// <summary>
		/// Holds site strings; ArrayList allows duplicates, and Remove takes out only the first
		/// equal entry.
		/// </summary>
		private ArrayList						m_alIgnoreSites = new ArrayList();

		/// <summary>
		/// Serialized inside this object's SerializationInfo rather than as a separate value, so
		/// its keys must not collide with the "cfg." keys.
		/// </summary>
		public BlockADStats						bas;
		private int								m_iHTTPListenerPort;
		private int								m_iHistorySeconds;
		private int								m_iCommandPort;
		private bool							m_bDebug;
		private bool							m_bUseInternet;
		private int								m_iReplaceContentExpireMinutes;
		private int								m_iMaintSeconds;
		private string							m_sFromEMail;
		private string							m_sToEMail;
		private string							m_sSMTPServer;
		private int								m_iIgnoreTimeout;

		private string							m_sRegField1;
		private string							m_sChecksum;
		private DateTime						m_dtLastConfigDownload;
		private int								m_iConfigUpdateDays;
		private int								m_iDownloadConfigRetrys;
		private int								m_iWebRequestTimeout;
		private int								m_iLastMinorVersionAlertShown;
		private bool							m_bUseHTTP11;

		private bool							m_bBlockADNotValidated;

		/// <summary>
		/// Keys from version 1 are read unconditionally, and later keys only when the stored
		/// version is high enough. Fields whose key is absent keep their type default unless a
		/// branch sets one. For example, a stream stored at version 5 leaves the retry count,
		/// request timeout, alert marker, HTTP 1.1 flag, checksum and validation flag at 0, false
		/// or null.
		/// </summary>
		public BlockADConfig( SerializationInfo si, StreamingContext ctx )
		{
			// -- V1
			int iObjVersion = si.GetInt32( "cfg.Version" );
			m_iHTTPListenerPort = si.GetInt32( "cfg.HTTPListenerPort" );
			m_iHistorySeconds = si.GetInt32( "cfg.HistorySeconds" );
			m_iCommandPort = si.GetInt32( "cfg.CommandPort" );
			m_bDebug = si.GetBoolean( "cfg.Debug" );
			m_iReplaceContentExpireMinutes = si.GetInt32( "cfg.ReplaceContentExpireMinutes" );
			m_iMaintSeconds = si.GetInt32 ( "cfg.MaintSeconds" );
			m_sFromEMail = si.GetString( "cfg.FromEMail" );
			m_sToEMail = si.GetString( "cfg.ToEMail" );

			// -- V2
			if ( iObjVersion >= 2 )
				m_sSMTPServer= si.GetString( "cfg.SMTPServer" );
			else
				m_sSMTPServer = null;

			// -- V3
			if ( iObjVersion >= 3 )
			{
				// The cast requires that the stored value really is an ArrayList; any other type
				// makes it throw.
				m_alIgnoreSites = (ArrayList) si.GetValue( "cfg.Ignore", typeof( ArrayList ) );
				m_iIgnoreTimeout = si.GetInt32( "cfg.IgnoreTimeout" );
			}
			else
			{
				m_alIgnoreSites = new ArrayList();
				m_iIgnoreTimeout = 5;
			}

			// -- V4
			if ( iObjVersion >= 4 )
			{
				m_sRegField1 = si.GetString( "cfg.RegField" );
				m_dtLastConfigDownload = si.GetDateTime( "cfg.LastConfigDownload" );
				m_iConfigUpdateDays = si.GetInt32( "cfg.UpdateDays" );
			}
			else
			{
				m_iConfigUpdateDays = 5;
				m_dtLastConfigDownload = DateTime.MinValue;
			}

			// -- V5
			if ( iObjVersion >= 5 )
				m_bUseInternet = si.GetBoolean( "cfg.UseInternet" );

			// -- V6
			if ( iObjVersion >= 6 )
			{
				m_iDownloadConfigRetrys = si.GetInt32( "cfg.DownloadConfigRetrys" );
				m_iWebRequestTimeout = si.GetInt32( "cfg.WebRequestTimeout" );
			}

			// -- V7
			if ( iObjVersion >= 7 )
				m_iLastMinorVersionAlertShown = si.GetInt32( "cfg.LastMinorVersionAlertShown" );

			// -- V8
			if ( iObjVersion >= 8 )
				m_bUseHTTP11 = si.GetBoolean( "cfg.UseHTTP11" );

			// -- V9
			if ( iObjVersion >= 9 )
				m_sChecksum = si.GetString( "cfg.Checksum" );

			// -- V10
			if ( iObjVersion >= 10 )
				m_bBlockADNotValidated = si.GetBoolean( "cfg.Validated" );

			// The stats object reads its own "stats." keys from the same SerializationInfo.
			bas = new BlockADStats( si, ctx );

			// Marks a freshly loaded config as unsaved, so IsDirty is true until ClearDirtyFlag
			// runs.
			m_bDirty = true;
		}

		#region Property accessors

	
		public string SMTPServer
		{
			get { return m_sSMTPServer; }
			set { m_sSMTPServer = value; m_bDirty = true; }
		}


		public string FromEMail
		{
			get { return m_sFromEMail; }
			set { m_sFromEMail = value; m_bDirty = true; }
		}


		public string ToEMail
		{
			get { return m_sToEMail; }
			set { m_sToEMail = value; m_bDirty = true; }
		}

		#endregion Property Accessors
		

		/// <summary>
		/// The field initializer already makes a new object dirty, while all settings stay at 0,
		/// false or null and the stats start empty.
		/// </summary>
		public BlockADConfig()
		{
			bas = new BlockADStats();
		}


		/// <summary>
		/// Clears both this flag and the stats flag, so IsDirty reads false until the next setter
		/// call or counter change.
		/// </summary>
		public void ClearDirtyFlag()
		{
			m_bDirty = false;
			bas.ClearDirtyFlag();
		}


		public bool IsDirty
		{
			// -- object is dirty if we are dirty or our embedded stats object is dirty
			get { return m_bDirty | bas.IsDirty; }
		}

		#region Config Information Properties

		public int iHTTPListenerPort
		{
			get { return m_iHTTPListenerPort; }
			set { m_iHTTPListenerPort = value; m_bDirty = true; }
		}


		public int iHistorySeconds
		{
			get { return m_iHistorySeconds; }
			set { m_iHistorySeconds = value; m_bDirty = true; }
		}


		public int iDownloadConfigRetrys
		{
			get { return m_iDownloadConfigRetrys; }
			set { m_iDownloadConfigRetrys = value; m_bDirty = true; }
		}


		public int iWebRequestTimeout
		{
			get { return m_iWebRequestTimeout; }
			set { m_iWebRequestTimeout = value; m_bDirty = true; }
		}


		public int iCommandPort
		{
			get { return m_iCommandPort; }
			set { m_iCommandPort = value; m_bDirty = true; }
		}


		public bool bDebug
		{
			get { return m_bDebug; }
			set { m_bDebug = value; m_bDirty = true; }
		}


		public bool bUseInternet
		{
			get { return m_bUseInternet; }
			set { m_bUseInternet = value; m_bDirty = true; }
		}


		public int iReplaceContentExpireMinutes
		{
			get { return m_iReplaceContentExpireMinutes; }
			set { m_iReplaceContentExpireMinutes = value; m_bDirty = true; }
		}


		public int iMaintSeconds
		{
			get { return m_iMaintSeconds; }
			set { m_iMaintSeconds = value; m_bDirty = true; }
		}


		public int iIgnoreTimeout
		{
			get { return m_iIgnoreTimeout; }
			set { m_iIgnoreTimeout = value; m_bDirty = true; }
		}


		/// <summary>
		/// ToUpper is called on the value, so it must not be null; storing it in upper case keeps
		/// comparisons independent of the case the user typed.
		/// </summary>
		public string sRegField1
		{
			get { return m_sRegField1; }
			set { m_sRegField1 = value.ToUpper(); m_bDirty = true; }
		}


		public string sChecksum
		{
			get { return m_sChecksum; }
			// Stored in upper case because ValidateChecksum compares it with an upper-case "X2"
			// hex string.
			set { m_sChecksum = value.ToUpper(); m_bDirty = true; }
		}


		public DateTime dtLastConfigDownload
		{
			get { return m_dtLastConfigDownload; }
			set { m_dtLastConfigDownload = value; m_bDirty = true; }
		}


		public int iConfigUpdateDays
		{
			get { return m_iConfigUpdateDays; }
			set { m_iConfigUpdateDays = value; m_bDirty = true; }
		}


		public int iLastMinorVersionAlertShown
		{
			get { return m_iLastMinorVersionAlertShown; }
			set { m_iLastMinorVersionAlertShown = value; m_bDirty = true; }
		}


		public bool bUseHTTP11
		{
			get { return m_bUseHTTP11; }
			set { m_bUseHTTP11 = value; m_bDirty = true; }
		}


		public bool bBlockADNotValidated
		{
			get { return m_bBlockADNotValidated; }
			set { m_bBlockADNotValidated = value; m_bDirty = true; }
		}

		#endregion Config Information Properties


		#region Ignore functions


		public IEnumerator GetIgnoreList()
		{
			return m_alIgnoreSites.GetEnumerator();
		}


		/// <summary>
		/// No duplicate check is made, so adding the same site twice stores it twice.
		/// </summary>
		public void AddIgnore( string sSiteToIgnore )
		{
			m_alIgnoreSites.Add( sSiteToIgnore );
			m_bDirty = true;
		}


		/// <summary>
		/// The flag is set even when the site was not in the list.
		/// </summary>
		public void RemoveIgnore( string sSiteToIgnore )
		{
			m_alIgnoreSites.Remove( sSiteToIgnore );
			m_bDirty = true;
		}


		public void ClearIgnoreList()
		{
			m_bDirty = true;

			m_alIgnoreSites.Clear();
		}

		#endregion Ignore Functions


		/// <summary>
		/// Always writes the current version and every key, so a later load takes every version
		/// branch. Each key string here must match the one the constructor reads.
		/// </summary>
		public void GetObjectData( SerializationInfo si, StreamingContext ctx )
		{
			si.AddValue( "cfg.Version", OBJECT_VERSION );
			si.AddValue( "cfg.HTTPListenerPort", m_iHTTPListenerPort );
			si.AddValue( "cfg.HistorySeconds", m_iHistorySeconds );
			si.AddValue( "cfg.CommandPort", m_iCommandPort );
			si.AddValue( "cfg.Debug", m_bDebug );
			si.AddValue( "cfg.ReplaceContentExpireMinutes", m_iReplaceContentExpireMinutes );
			si.AddValue( "cfg.MaintSeconds", m_iMaintSeconds );
			si.AddValue( "cfg.FromEMail", m_sFromEMail );
			si.AddValue( "cfg.ToEMail", m_sToEMail );
			si.AddValue( "cfg.SMTPServer", m_sSMTPServer );
			si.AddValue( "cfg.Ignore", m_alIgnoreSites, m_alIgnoreSites.GetType() );
			si.AddValue( "cfg.IgnoreTimeout", m_iIgnoreTimeout );
			si.AddValue( "cfg.RegField", m_sRegField1 );
			si.AddValue( "cfg.LastConfigDownload", m_dtLastConfigDownload );
			si.AddValue( "cfg.UpdateDays", m_iConfigUpdateDays );
			si.AddValue( "cfg.UseInternet", m_bUseInternet );
			si.AddValue( "cfg.WebRequestTimeout", m_iWebRequestTimeout );
			si.AddValue( "cfg.DownloadConfigRetrys", m_iDownloadConfigRetrys );
			si.AddValue( "cfg.LastMinorVersionAlertShown", m_iLastMinorVersionAlertShown );
			si.AddValue( "cfg.UseHTTP11", m_bUseHTTP11 );
			si.AddValue( "cfg.Checksum", m_sChecksum );
			si.AddValue( "cfg.Validated", m_bBlockADNotValidated );

			bas.GetObjectData( si, ctx );
		}


		/// <summary>
		/// Sends null EventArgs, and the null check skips the call when nobody has subscribed.
		/// </summary>
		protected virtual void OnConfigChanged()
		{
			if ( ConfigChanged != null )
				ConfigChanged( this, null );
		}


		public void RaiseConfigChanged()
		{
			OnConfigChanged();
		}


		/// <summary>
		/// The check works only for an 8-character registration field. Each character is mixed into
		/// an 8-bit running value, which is formatted as two upper-case hex digits and compared
		/// with the stored checksum. A null checksum never matches.
		/// </summary>
		public bool ValidateChecksum()
		{
			if ( m_sRegField1 == null || m_sRegField1.Length != 8 )
				return false;

			int iCRC = 0;
			char[] ac = m_sRegField1.ToCharArray();
			for ( int i=0; i!=8; i++ )
			{
				// Each round shifts left by two and XORs the next character code, then folds bit 8
				// and higher back in and keeps the low byte. For "A" (65) starting from 0, the
				// result is 65. A second "A" gives 260^65=325, then (1^325)&0xff=68.
				iCRC = (iCRC << 2) ^ ac[i];
				iCRC = ((iCRC >> 8) ^ iCRC) & 0xff;
			}

			// Because of the mask the value is always 0 through 255, so "X2" always gives exactly
			// two digits; for example, 10 becomes "0A".
			return iCRC.ToString( "X2" ).Equals( m_sChecksum );
		}
	} // -- end class 


}
