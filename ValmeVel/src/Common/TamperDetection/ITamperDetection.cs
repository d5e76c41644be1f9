/*
 * Declares incursion kinds and a journal manager that records one incursion or lists those
 * recorded.
 */
using System.Collections.Generic;
using ValmeVel.DAL;

namespace ValmeVel.Common.TamperDetection
{
    public enum IncursionType
    {
        TamperDetected,
        DeviceLicenseRecycle
    }

    public interface IEventJournalManager
    {
        void AddIncursion(IncursionType incursionType);
        IList<EventJournal> GetIncursions();
    }
}
