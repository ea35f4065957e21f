/*
 * Counts HTTP requests and blocked ads, both for the current calendar day and in total, and
 * serializes these counts under "stats." keys. Counter updates and the day rollover happen under a
 * lock on the instance. A day change is detected both when the object is deserialized and when
 * CheckDateChange is called. Either case zeroes only the daily counts.
 */
using System;
using System.Runtime.Serialization;

namespace BlockADCommon
{
	[Serializable]
	public class BlockADStats : ISerializable
	{
		const int OBJECT_VERSION = 1;
		private int		m_iTodaysRequests;
		private int		m_iTodaysBlockedAds;
		private int		m_iTotalRequests;
		private int		m_iTotalBlockedAds;
		private bool	m_bDirty;
		private DateTime m_dtLastSaved;

		public BlockADStats( SerializationInfo si, StreamingContext ctx )
		{
			int iObjVersion = si.GetInt32( "stats.Version" );

			m_dtLastSaved = si.GetDateTime( "stats.LastSaved" );
			// A differing day of the year or a differing year counts as a new day, so the stored
			// daily counts are skipped and start at 0. The Year test catches the same day number
			// in a different year.
			if ( m_dtLastSaved.DayOfYear != DateTime.Now.DayOfYear || m_dtLastSaved.Year != DateTime.Now.Year )
			{
				m_iTodaysBlockedAds = 0;
				m_iTodaysRequests = 0;
				m_dtLastSaved = DateTime.Now;
			}
			else
			{
				m_iTodaysBlockedAds = si.GetInt32( "stats.TodaysBlockedAds" );
				m_iTodaysRequests = si.GetInt32( "stats.TodaysRequests" );
			}

			m_iTotalBlockedAds = si.GetInt32( "stats.TotalBlockedAds" );
			m_iTotalRequests = si.GetInt32( "stats.TotalRequests" );
		}


		public BlockADStats()
		{
			// -- initialize the variables
			m_iTodaysBlockedAds = 0;
			m_iTodaysRequests = 0;
			m_iTotalBlockedAds = 0;
			m_iTotalRequests = 0;
			m_bDirty = true;
			m_dtLastSaved = DateTime.MinValue;
		}


		public void HTTPRequestMade()
		{
			lock( this )
			{
				m_iTodaysRequests++;
				m_iTotalRequests++;
				m_bDirty = true;
			}
		}


		public void AdBlocked()
		{
			lock( this )
			{
				m_iTodaysBlockedAds++;
				m_iTotalBlockedAds++;
				m_bDirty = true;
			}
		}


		public void ClearDirtyFlag()
		{
			m_bDirty = false;
		}


		public bool IsDirty
		{
			get { return m_bDirty; }
		}


		/// <summary>
		/// The fields are int and only widened to long here, so the counters themselves still wrap
		/// at int range.
		/// </summary>
		public long TodaysRequests
		{
			get { return m_iTodaysRequests; }
		}


		public long TodaysBlockedAds
		{
			get { return m_iTodaysBlockedAds; }
		}


		public long TotalRequests
		{
			get { return m_iTotalRequests; }
		}


		public long TotalBlockedAds
		{
			get { return m_iTotalBlockedAds; }
		}


		/// <summary>
		/// After the default constructor the date is MinValue, so the first call here always resets
		/// the counts and records the current time.
		/// </summary>
		public void CheckDateChange()
		{
			lock( this )
			{
				if ( m_dtLastSaved.DayOfYear != DateTime.Now.DayOfYear || m_dtLastSaved.Year != DateTime.Now.Year )
				{
					// -- it's a new day... reset the counters
					m_iTodaysBlockedAds = 0;
					m_iTodaysRequests = 0;
					m_dtLastSaved = DateTime.Now;
				}
			}
		}


		public void GetObjectData( SerializationInfo si, StreamingContext ctx )
		{
			si.AddValue( "stats.Version", OBJECT_VERSION );
			// The save time is written instead of m_dtLastSaved, so a reload on the same day keeps
			// the daily counts.
			si.AddValue( "stats.LastSaved", DateTime.Now );
			si.AddValue( "stats.TodaysBlockedAds", m_iTodaysBlockedAds );
			si.AddValue( "stats.TodaysRequests", m_iTodaysRequests );
			si.AddValue( "stats.TotalBlockedAds", m_iTotalBlockedAds );
			si.AddValue( "stats.TotalRequests", m_iTotalRequests );
		}
	} // -- end class 
} // -- end namespace
