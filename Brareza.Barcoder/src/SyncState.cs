/*
 * Base class for the synchronisation screens, adding a shared profile list and a credentials flag
 * to BarcodeState.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FenriNor.Forms;
using FenriNor.Application;
using Brareza.Barcoder.Synchronization;
using Brareza.Barcoder.Properties;
using Brareza.Barcoder;


namespace Brareza.Barcoder
{
	abstract class SyncState : BarcodeState
	{
		#region Constructor

		protected SyncState() : base()
		{
		}

		#endregion

		#region Member Variables

		/// <summary>
		/// Static, so the profile list and the credentials flag are shared by every SyncState
		/// screen and kept across state changes. HasCredentials is an instance property, but it
		/// reads and writes the same static field.
		/// </summary>
		static protected List<ListItem<Guid>> s_profileList = null;

        #endregion


        #region Properties

            public static List<ListItem<Guid>> ProfileList
            {
                set { SyncState.s_profileList = value; }
                get { return SyncState.s_profileList; }
            }

            protected bool HasCredentials
            {
                get { return s_hasCredentials; }
                set { s_hasCredentials = value; }
            }
            static bool s_hasCredentials = false;

        #endregion
	}

}
