/*
 * Keeps a database journal of incursion events, guarded by the event-journal table signature.
 * AddIncursion and GetIncursions validate that signature first and throw a tamper message on a
 * mismatch. Both prune entries older than 60 days and re-sign the table after any change, so the
 * next validation still passes. GetRecycleWarningStatus turns the remaining entries into a count
 * of recycles left out of three and a warning text. All database work goes through the per-request
 * data context of UnitOfWork.Current.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq
	;
using ValmeVel.Common;
using ValmeVel.Common.TamperDetection;
using ValmeVel.DAL;
using ValmeVel.Properties
	;
using static ValmeVel.Common.Utility


	;

namespace ValmeVel.Common.TamperDetection
{
	public class RecycleWarningStatus
	{
		public RecycleWarningStatus(int incursionsLeft, string message)
		{
			IncursionsLeft = incursionsLeft;
			Message = message;
		}

		public int IncursionsLeft { get; private set; }
		public string Message { get; private set; }
	}

	public class EventJournalManager : IEventJournalManager
	{
		private const int MaxDeviceRecyclesPerPeriod = 3;

		public static int MaxJournalEntryAgeInDays { get { return 60; } }

		public static IEventJournalManager Instance
		{
			get
			{
				return instance;
			}
			set
			{
				instance = value;
			}
		}
		private static IEventJournalManager instance = new EventJournalManager();

		public void AddIncursion(IncursionType incursionType)
		{
			if (!TableSignature.EventJournalTableSignature.Validate())
				throw new KnownAppException(Resources.TamperDetectedMessage);

			DeleteItemsOlderThanMaxJournalEntryAge();

			ValmeVelDBDataContext dc = UnitOfWork.Current.DataContext;
			EventJournal entry = new EventJournal();
			entry.EventType = (byte)incursionType;
			entry.DateCreated = DateTime.Now;
			dc.EventJournals.InsertOnSubmit(entry);
			dc.SubmitChanges();

			// Must follow SubmitChanges: the signature is computed from the table contents, so
			// signing before the insert would make the next Validate fail.
			TableSignature.EventJournalTableSignature.UpdateReferenceSignature();
		}

		public IList<EventJournal> GetIncursions()
		{
			if (!TableSignature.EventJournalTableSignature.Validate())
				throw new KnownAppException(Resources.TamperDetectedMessage);

			// Re-signs only when pruning actually deleted rows.
			if (DeleteItemsOlderThanMaxJournalEntryAge())
				TableSignature.EventJournalTableSignature.UpdateReferenceSignature();

			ValmeVelDBDataContext dc = UnitOfWork.Current.DataContext;
			// Oldest first, which GetRecycleWarningStatus relies on to find the earliest entry.
			return (from j in dc.EventJournals orderby j.DateCreated select j).ToList();
		}

		public static RecycleWarningStatus GetRecycleWarningStatus()
		{
			IList<EventJournal> journals = Instance.GetIncursions();
			int incursions = journals.Count;
			// An empty journal gives 60 days below; otherwise the whole days until the oldest
			// entry ages out are counted plus one, so an entry made 10.5 days ago gives 49 plus 1,
			// that is 50.
			DateTime initialDateTime = journals.Count > 0 ? journals[0].DateCreated : DateTime.MinValue;

			// (initialDateTime + "MaxJournalEntryAgeInDays" days) - now + 1"
			int daysUntilBan = initialDateTime == DateTime.MinValue
				? MaxJournalEntryAgeInDays
				: initialDateTime.AddDays(MaxJournalEntryAgeInDays).Subtract(DateTime.Now).Days + 1;

			int recyclesLeft = MaxDeviceRecyclesPerPeriod - incursions;
			int days = daysUntilBan;
			string dayLabel = "day";
			dayLabel = string.Format("{0}{1}", dayLabel, ((days > 1) ? "s" : ""));
			// Three or more incursions select the alert text instead of the confirmation. A count
			// of one day is passed as blank so the text reads day rather than 1 day.
			string message = (incursions < MaxDeviceRecyclesPerPeriod) ?
				string.Format(Resources.RecycleWarningConfirmationMessage,
				recyclesLeft,
				(days == 1) ? "" : days.ToString(), dayLabel, recyclesLeft > 1 ? "s" : "")
				: string.Format(Resources.RecycleWarningAlertMessage,
				(days == 1) ? "" : days.ToString(), dayLabel);
			return new RecycleWarningStatus(recyclesLeft, message);
		}


		/// <summary>
		/// Deletes entries aged 60 days or more and reports whether any were removed, so callers
		/// know whether to re-sign the table.
		/// </summary>
		private static bool DeleteItemsOlderThanMaxJournalEntryAge()
		{
			ValmeVelDBDataContext dc = UnitOfWork.Current.DataContext;
			IQueryable<EventJournal> items =
			dc.EventJournals.Where(
			   itm => itm.DateCreated <= DateTime.Now.Subtract(TimeSpan.FromDays(MaxJournalEntryAgeInDays)));
			if (items != null && items.Count() > 0)
			{
				dc.EventJournals.DeleteAllOnSubmit(items);
				dc.SubmitChanges();
				return true;
			}
			return false;
		}
	}
}
