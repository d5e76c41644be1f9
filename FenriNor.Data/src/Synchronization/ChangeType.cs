/*
 * Change kinds stored as SmallInt in ChangeLog; Synchronised (-1) means no entry.
 */
namespace FenriNor.Data.Synchronization
{
    /// <summary>
    /// Identifies the type of change logged in the ChangeLog table.
    /// </summary>
    public enum ChangeType
    {
        Synchronised = -1,
        Changed = 0,
        Created = 1,
        Deleted = 2
    }
}
