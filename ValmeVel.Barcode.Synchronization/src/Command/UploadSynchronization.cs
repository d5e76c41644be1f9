using System;
using System.Collections.Generic;

using Brareza.NS.ItemManagement;

using ValmeVel.Barcode.SharedData.Constants;
using ValmeVel.Barcode.SyncConflicts;
using ValmeVel.Barcode.SMPIntegration;

namespace ValmeVel.Barcode.Synchronization.Command
{
    /// <summary>
    /// Base for resource uploads that span several requests, with the batch state kept in the
    /// session.
    /// </summary>
    public abstract class UploadSynchronization : SynchronizationCommandBase
    {
        #region Constants

        /// <summary>
        /// These strings serve only as session keys.
        /// </summary>
        private string m_initialResourceUpload = "98D2B5E8-4CBD-4751-860C-1C10E9775826";
        private string m_uploadBatchId = "8F662710-18F1-4a1d-A9D1-8D1336A857FD";
        #endregion

        #region Executers

        protected override abstract void ExecuteCommand();

        #endregion

        #region Batch Handling
        protected BatchConflictManager BatchManager
        {
            get
            {
                // The batch manager lives in the session so that chunks from later requests add to
                // the same batch.
                BatchConflictManager batchManager = (BatchConflictManager)m_commandContext.SessionValues[BatchScanning.BatchManager];
                if (batchManager == null)
                {
                    // The application-wide evaluation manager must already be registered, or no
                    // batch can be created.
                    if (m_commandContext.ApplicationValues[Asstd.BatchEvaluationManager] == null)
                    {
                        throw new ApplicationException(Resource.BatchEvaluationManagerNotAvailable);
                    }
                    BatchEvaluationManager evaluationManager = (BatchEvaluationManager)m_commandContext.ApplicationValues[Asstd.BatchEvaluationManager];
                    batchManager = new BatchConflictManager(evaluationManager);
                    m_commandContext.SessionValues.Add(BatchScanning.BatchManager, batchManager);
                }
                return batchManager;
            }
        }
        protected void CommitUploadBatch()
        {
            BatchConflictManager batchManager = BatchManager;
            // With no batch open, commit is a no-op and the manager stays in the session.
            if (batchManager.IsInProgress)
            {
                batchManager.CommitBatch();
                // Removing the manager ensures the next upload starts a new batch.
                RemoveBatchManager();
            }
        }
        private void RemoveBatchManager()
        {
            if (m_commandContext.SessionValues[BatchScanning.BatchManager] != null)
                m_commandContext.SessionValues.Remove(BatchScanning.BatchManager);
        }

        #endregion

        #region Resource Upload Handling

        /// <summary>
        /// We need to detect and handle a missing or out of order resource upload
        /// </summary>
        bool InitialResourceUpload
        {
            get
            {
                // A missing session value counts as true, so the first chunk of a session is
                // treated as the initial one.
                object obj = m_commandContext.SessionValues[m_initialResourceUpload];

                return (obj == null || (bool)obj);
            }
            set
            {
                // Add puts the value under this session key.
                m_commandContext.SessionValues.Add(m_initialResourceUpload, value);
            }
        }

        protected Guid BatchId
        {
            get
            {
                object obj =  m_commandContext.SessionValues[m_uploadBatchId];
                if (obj != null)
                {
                    return (Guid) obj;
                }
                // Guid.Empty means no batch has been recorded in this session.
                return Guid.Empty;
            }
            set
            {
                m_commandContext.SessionValues.Add(m_uploadBatchId, value);
            }
        }

        /// <summary>
        /// To detect that a chunked upload was successful completed, we must track the Guids of the
        /// upload batch (one upload batch per sync session) and the initial profile chunked uploaded
        /// The final chunk must have the same Guids
        /// The first chunk gets stored as the comparison for future chunks
		/// Further detect if other chunks were missing
        /// </summary>
        /// <param name="batchId">Batch identity</param>
        /// <param name="requestedProfileId">Profile identity</param>
        /// <returns></returns>
        protected bool SetUploadBatch(Guid batchId, Guid requestedProfileId)
        {
            // The first chunk fixes the batch and profile ids; every later chunk in the session
            // must match both.
            if (InitialResourceUpload)
            {
                //store the current Guids to confirm next request uploads are the same
                BatchId = batchId;
                SetProfileGuid(requestedProfileId);
                InitialResourceUpload = false;
            }
            else if (BatchId != batchId || RequestedProfile.Guid != requestedProfileId)
            {
                // A mismatch means chunks from another batch or profile reached this session.
                return false;
            }

            return true;
        }
        #endregion
    }
}
