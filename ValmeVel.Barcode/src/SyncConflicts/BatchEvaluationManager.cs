/*
 * Queues barcode batch ids in the BarcodeBatchQueue table and runs a background thread that keeps
 * calling a conflict-evaluation stored procedure while that table still has rows. AppendBatches
 * inserts the ids under _readWriteLock, commits them, and then calls StartEvaluateThread, which
 * creates the worker running Evaluate or replaces it. Evaluate switches between running the
 * procedure and recounting the queue under the same lock. It stops when the count reaches zero or
 * the procedure fails. Version gets a new Guid on each append and after a run that did work, and
 * ErrorMessage keeps the text of the last failure.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using ValmeVel.Barcode.Base.CodeQuality;
using ValmeVel.Barcode.SMPIntegration;

namespace ValmeVel.Barcode.SyncConflicts
{
    public class BatchEvaluationManager
    {
        /// <summary>
        /// Row count of BarcodeBatchQueue from the last read. A failed read or a failed evaluation
        /// forces it to zero, which ends the loop in Evaluate.
        /// </summary>
        private int _queueCount;
        /// <summary>
        /// Counts nested failed attempts within one StartEvaluateThread call chain.
        /// </summary>
        private int _retryCount;
        private Thread _processThread;
        /// <summary>
        /// Set true just before a worker starts. Evaluate sets it false under the lock once the
        /// queue count drops to zero, and StartEvaluateThread treats false as a worker that has
        /// left its loop.
        /// </summary>
        private volatile bool _evaluating;
        /// <summary>
        /// Set by EvaluateConflictForBatch. When it is true, Evaluate zeroes _queueCount, so the
        /// loop ends instead of calling the procedure again.
        /// </summary>
        private bool _evaluateFailed;

        /// <summary>
        /// Replaced on every append and at the end of a run that evaluated something, so two reads
        /// with the same value mean neither of those happened in between.
        /// </summary>
        public Guid Version { get; private set; }
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Serialises the queue insert in AppendBatches with the recounts in Evaluate within this
        /// instance. The insert's commit happens only after the lock is released.
        /// </summary>
        private readonly object _readWriteLock = new object();

        /// <summary>
        /// Queues Guid.Empty as a first batch id, so building the object writes a queue row and
        /// starts a worker.
        /// </summary>
        public BatchEvaluationManager()
        {
            Version = Guid.NewGuid();
            var initBatches = new Set<Guid> {Guid.Empty};
            ErrorMessage = "";
            AppendBatches(initBatches);
        }

        #region Static Method(s)
        /// <summary>
        /// Wraps BarcodeBatchDAL.GetRelatedBatches in a database context. Any failure is reported
        /// to the event log and rethrown with the batch id in its message, so callers get an
        /// exception rather than an empty set.
        /// </summary>
        public static Set<Guid> GetRelatedBatchBasedOnBatch(Guid batchId)
        {
            var relatedBatchIds = new Set<Guid>();
            using (DatabaseContext.GetContext())
            {
                try
                {
                    relatedBatchIds.AddRange(BarcodeBatchDAL.GetRelatedBatches(batchId));
                }
                catch (Exception ex)
                {
                    var error = string.Format("Error finding related batches for BatchId: {0}", batchId);
                    EventLog.ReportException(error, ex);
                    throw new Exception(error, ex);
                }
            }

            return relatedBatchIds;
        }

        /// <summary>
        /// Collects the distinct BatchGuid values of BarcodeResource rows for the resource. An
        /// unknown resource gives an empty set, and errors are neither caught nor logged here.
        /// </summary>
        public static Set<Guid> GetRelatedBatchBasedOnResource(Guid resourceId)
        {
            var relatedBatchIds = new Set<Guid>();
            using (var bu = Database.NewUOW())
            {
                relatedBatchIds.AddRange(
                    (from x in bu.BarcodeResource
                    where x.ResourceGuid == resourceId
                    select x.BatchGuid
                    ).Distinct());
            }

            return relatedBatchIds;
        }

        #endregion
        /// <summary>
        /// Resumes existing evaluation
        /// </summary>
        /// <param name="batchIds">Batch Id's to queue up for evaluation</param>
        public void AppendBatches(Set<Guid> batchIds)
        {
            // The Version changes even for an empty set; an empty set writes nothing and starts no
            // thread.
            Version = Guid.NewGuid();

            if (batchIds.Count > 0)
            {
                using (var context = DatabaseContext.GetContext(true, IsolationLevel.ReadUncommitted))
                {
                    lock (_readWriteLock)
                    {
                        // Insert the batches into the database
                        context.BatchInserter.SimpleBulkTableInsert("BarcodeBatchQueue", "Guid", batchIds);
                    }

                    context.Commit();
                }
                // Runs after the commit, so the worker's first count includes the new rows.
                StartEvaluateThread();
            }
        }

        private void StartEvaluateThread()
        {
            try
            {
                // The first call creates the thread. A later call reuses it unless it has reached
                // Stopped or has left its loop.
                if (_processThread == null)
                {
                    ThreadStart ts = Evaluate;
                    _processThread = new Thread(ts);
                    _processThread.IsBackground = true;
                    _evaluating = true;
                    _processThread.Start();
                }

                // the thread may have ended, if so we should start a new one
                // process should still be queued in the DB as the evaluation isn't required
                if (_processThread.ThreadState == ThreadState.Stopped || !_evaluating)
                {
                    _processThread.Abort();
                    ThreadStart ts = Evaluate;
                    _processThread= new Thread(ts);
                    _processThread.IsBackground = true;
                    _evaluating = true;
                    _processThread.Start();
                }

                Logger.LogInfoToBrarezaLog("Evaluate Thread Started");
            }
            catch (Exception ex)
            {
                // Example: failures set the count to 1, 2 and 3 and each retries recursively; a
                // fourth failure makes it 4, which gives up. That is four attempts in all.
                _retryCount++;

                if (_retryCount > 3)
                {
                    Logger.LogErrorToBrarezaLog("Threading Error - Giving Up!");
                    _retryCount = 0;
                }
                else
                {
                    Logger.LogExceptionToBrarezaLog("Threading Error - Attempt " + _retryCount, ex);
                    StartEvaluateThread();
                }
            }

            // Reached on every path, so each new call starts counting from zero.
            _retryCount = 0;
        }

        public void Evaluate()
        {
            var finishedNotify = false; // Prevent triggering on every loop

            // Counts once before looping; an empty queue clears _evaluating and returns without
            // changing Version.
            lock (_readWriteLock)
            {
                ReadFromDBInttoBatchQueue();
                if (_queueCount <= 0) _evaluating = false;
            }

            // Nothing in this class deletes queue rows, so the loop ends only when the count read
            // back is zero or an evaluation has failed.
            while (_queueCount > 0)
            {
                EvaluateConflictForBatch();
                finishedNotify = true;

                lock (_readWriteLock)
                {
                    ReadFromDBInttoBatchQueue();
                    // A failed procedure run ends the loop even though rows remain queued.
                    if (_evaluateFailed) _queueCount = 0;
                    if (_queueCount <= 0) _evaluating = false;
                }
            }

            // Only a run that called the procedure at least once renews Version and logs
            // completion.
            if (finishedNotify)
            {
                Version = Guid.NewGuid();
                Logger.LogInfoToBrarezaLog("Evaluate Completed");
            }
        }     

        /// <summary>
        /// If the count fails, _queueCount is set to zero and the failure is recorded in
        /// ErrorMessage.
        /// </summary>
        private void ReadFromDBInttoBatchQueue()
        {
            using (Impersonate.ImpersonateAsSvc())
            using (DatabaseContext.GetContext())
            {
                try
                {
                    using (var bu = Database.NewUOW())
                    {
                        // Counts every queued row, not only those added by this instance.
                        _queueCount = bu.BarcodeBatchQueue.Count();
                    }
                }
                catch (Exception ex)
                {
                    _queueCount = 0;
                    ErrorMessage = "Error while reading from batchQueue";
                    EventLog.ReportException("Error while reading from batchQueue", ex);
                }
            }
        }

        /// <summary>
        /// A database error is logged and stored in ErrorMessage but not rethrown; the loop in
        /// Evaluate then ends.
        /// </summary>
        private void EvaluateConflictForBatch()
        {
            Logger.LogInfoToBrarezaLog("Evaluating...");
            // Cleared at the start of each call, so the flag reflects only the latest run.
            _evaluateFailed = false;
            using (Impersonate.ImpersonateAsSvc())
            using (var context = DatabaseContext.GetContext())
            {
                try
                {
                    // The procedure is called without parameters.
                    var command = (SqlCommand)context.CreateCommand("spGARRERIXEvaluateConflictsForBatch");
                    command.CommandType = CommandType.StoredProcedure;
                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    _evaluateFailed = true;
                    ErrorMessage = "DB Error while evaluating";
                    Logger.LogExceptionToBrarezaLog("DB Error while evaluating", ex);
                }
            }
        }
    }
}
