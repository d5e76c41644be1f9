/*
 * Sets up the web application: the constructor builds an IoC container, configures the barcode
 * bootstrapper, disposes the current unit of work at the end of every request and routes unhandled
 * errors to an error page. On start it logs, runs the base start-up, then commits and evaluates
 * outstanding shadow batches once; any failure there is logged and swallowed, so start-up still
 * completes.
 */
using System;
using ValmeVel.Barcode;
using ValmeVel.Barcode.Base.CodeQuality;
using ValmeVel.Barcode.SharedData;
using ValmeVel.Barcode.SyncConflicts;
using ValmeVel.Common;
using Brareza.NS;
using Brareza.NS.UI;
using System.Web;
using Logger = ValmeVel.Barcode.Base.CodeQuality.Logger;
using Constants = ValmeVel.Barcode.SharedData.Constants;

namespace ValmeVel
{
    public class Global : BrarezaWebApplication
    {
        private IIOCContainer _container;
        public static string ServerID;

        public Global()
        {
            // register our unit of work commiter
            _container = new IOCContainer();
            ValmeVel.Barcode.Bootstrapper.Configure(_container);
            this.EndRequest += (sender, args) => UnitOfWork.Current.Dispose();
            this.Error += new EventHandler(OnError);
        }

        public override void Init()
        {
            base.Init();
            // Used to remove the watermark from the ComponentArt controls
            base.Application["ComponentArtWebUI_AppKey"] = "This edition of ComponentArt Web.UI is licensed for Brareza(R) products only.";
        }

        /// <summary>
        /// Handler to raise anything that needs to happen when the Application is started.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <remarks></remarks>
        private void Application_Start(Object sender, EventArgs e)
        {
        	
			Logger.LogInfoToBrarezaLog("Barcode Web Application Started.");        
            base.Application_Start(sender, e);
			CommitOutstandingShadowBatches();
        }

        #region Error Handling Routines
        private void OnError(Object sender, EventArgs e)
        {
            // When the GetLastErrorEnabled setting is true (its default), the request is
            // transferred server-side to the error page; when false, this handler does nothing and
            // ASP.NET's normal error handling goes on.
            if (ValmeVel.Properties.Settings.Default.GetLastErrorEnabled)
            {
                Server.Transfer("~/ErrorPage.aspx");
            }
        }
        #endregion Error Handling Routines


        private void CommitOutstandingShadowBatches()
        {
            try
            {
                // The manager kept in application state acts as a run-once guard: if one is
                // already stored, nothing is committed or evaluated again.
                if (Application[Constants.Asstd.BatchEvaluationManager] == null)
                {
                    BatchEvaluationManager bem = new BatchEvaluationManager();
                    // The manager is stored before committing, so even if committing or evaluating
                    // throws, later calls find it and skip the work.
                    Application.Set(Constants.Asstd.BatchEvaluationManager, bem);
                    BatchConflictManager bc = new BatchConflictManager(bem);
                    bc.CommitAllBatchesFromInProgressToMainTables();
                    bc.EvaluateAllBatches();
                }
            }
            catch(Exception ex)
            {
                Logger.LogExceptionToCustomFile("Error Committing Shadow Batches on App Start", ex);
            }
            
           
        }       
    }
}
