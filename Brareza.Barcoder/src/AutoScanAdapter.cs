/*
 * Turns each scan event into one outcome for listeners by looking the scanned id up in the local
 * store through Program.DataManager. Zero matches are recorded as unknown and reported as such. A
 * single match is routed to the target or non-target event by comparing its base type with
 * TargetBaseResourceType. Several matches are first offered to an ambiguity handler, which may
 * pick one or cancel. Lookup and store failures become error events. The latest scanner and scan
 * args are kept in fields so that SelectedSingleResource, called later in the same pass, can
 * attach them to its events.
 */
using System;
using System.ComponentModel;
using FenriNor.Scanning;

namespace Brareza.Barcoder
{
   #region AutoScanAdapter

   public class AutoScanAdapter : IProcessScannedData
   {
      #region Fields

      /// <summary>
      /// Search fields passed to every lookup in OnScanDataReceived; matching is by barcode unless
      /// a caller changes this.
      /// </summary>
      private ResourceSearchFields m_defaultSearchFields = ResourceSearchFields.Barcode;
      /// <summary>
      /// On by default, so every selected resource has its last-scan date written before any
      /// resource event is raised.
      /// </summary>
      private bool m_updateLastScannedDate = true;

      private BindingList<ResourceProxy> m_results;
      private Scanner m_scanner;
      /// <summary>
      /// Holds the current scan so that SelectedSingleResource, which takes only the resource, can
      /// put the scan data into the args it raises.
      /// </summary>
      private ScanDataReceivedEventArgs m_scanDataReceivedEventArgs;

      /// <summary>
      /// Private delegates behind the public events at the end of the class; each raise site checks
      /// for null, so an outcome with no subscriber is silently dropped.
      /// </summary>
      event AutoScanResourceDataReceivedEventHandler committedResourceDataReceived;
      event AutoScanResourceDataReceivedEventHandler nonCommittedResourceDataReceived;
      event AutoScanUnknownDataReceivedEventHandler unknownDataReceived;
      event AutoScanAmbiguousDataReceivedEventHandler ambiguousResourceDataReceived;
      event AutoScanErrorReceivedEventHandler errorDataReceived;

      #endregion

      #region Properties

      /// <summary>
      /// When true, zero-match scans skip the WriteUnknownScanId audit, but UnknownDataReceived is
      /// still raised.
      /// </summary>
      public Boolean SkipAuditingUnknown { get; set; }

      /// <summary>
      /// A selected resource whose BaseTypeId equals this value goes to TargetResourceDataReceived;
      /// any other value goes to NonTargetResourceDataReceived.
      /// </summary>
      public Guid TargetBaseResourceType { get; set; }

      public ResourceSearchFields DefaultSearchFields
      {
         get { return m_defaultSearchFields; }
         set { m_defaultSearchFields = value; }
      }

      public bool UpdateLastScannedDate
      {
         get { return m_updateLastScannedDate; }
         set { m_updateLastScannedDate = value; }
      }

      public Boolean MuteScanSound { get; set; }

      #endregion

      #region Methods

      public void OnScanDataReceived(object sender, ScanDataReceivedEventArgs e)
      {
         // The as-cast yields null when the sender is not a Scanner; the unknown audit then
         // records ScannerType.Unknown, and resource events are raised with a null sender.
         m_scanner = sender as Scanner;
         m_scanDataReceivedEventArgs = e;

         string barcodeSearchExpression = m_scanDataReceivedEventArgs.Data.Id;

         try
         {
            // Any exception from the lookup is swallowed here, so a failed lookup is reported
            // through the null check below rather than thrown to the scanner.
            m_results = Program.DataManager.GetResourcesBySearchFields(barcodeSearchExpression, DefaultSearchFields);
         }
         catch { m_results = null; }

         // A null list is treated as a data-layer failure, while an empty list takes the
         // unknown-code branch further down.
         if (m_results == null)
         {
            if (errorDataReceived != null)
            {
               AutoScanErrorReceivedEventArgs args = new AutoScanErrorReceivedEventArgs(
                  new ApplicationException(Brareza.Barcoder.Properties.Resources.AutoScanAdapter_Error_DataLayerMethodFailed), m_scanDataReceivedEventArgs.Data);
               errorDataReceived(sender, args);
            }

            return;
         }


         if (m_results.Count > 0)
         {
            if (m_results.Count > 1)
            {
               // For example, a code matching three resources builds args holding all three, with
               // SelectedResource null and Cancel false until a handler changes them.
               AutoScanAmbiguousDataReceivedEventArgs args = new AutoScanAmbiguousDataReceivedEventArgs(
                  new BindingList<ResourceProxy>(m_results), m_scanDataReceivedEventArgs.Data);

               if (ambiguousResourceDataReceived != null)
               {
                  ambiguousResourceDataReceived(sender, args);

                  // A cancel from the handler drops the scan without any error or resource event.
                  if (args.Cancel)
                     return;
               }

               // If nobody handles the ambiguity, or the handler leaves SelectedResource null or
               // sets one outside the matches, Contains is false and ResourceNotAvailable is
               // reported instead.
               if (m_results.Contains(args.SelectedResource))
               {
                  SelectedSingleResource(args.SelectedResource);
               }
               else if (errorDataReceived != null)
               {
                  AutoScanErrorReceivedEventArgs errorEventArgs = new AutoScanErrorReceivedEventArgs(
                     new ApplicationException(Brareza.Barcoder.Properties.Resources.AutoScanAdapter_Error_ResourceNotAvailable), m_scanDataReceivedEventArgs.Data);
                  errorDataReceived(this, errorEventArgs);
               }
            }
            else
            {
               SelectedSingleResource(m_results[0]);
            }
         }
         else
         {
            try
            {
               // The audit runs before the event, so an audit failure jumps to the catch and no
               // unknown event is raised; an exception thrown by an unknown handler is also caught
               // and reported as an update failure.
               if(!this.SkipAuditingUnknown)
                  Program.DataManager.WriteUnknownScanId(m_scanDataReceivedEventArgs.Data.Id,
                     (m_scanner == null) ? ScannerType.None : m_scanner.Type);
               if (unknownDataReceived != null)
               {
                  AutoScanUnknownDataReceivedEventArgs unknownEventArgs = new AutoScanUnknownDataReceivedEventArgs(m_scanDataReceivedEventArgs.Data);
                  unknownDataReceived(sender, unknownEventArgs);
               }
            }
            catch (Exception exc)
            {
               if (errorDataReceived != null)
               {
                  AutoScanErrorReceivedEventArgs errorEventArgs = new AutoScanErrorReceivedEventArgs(new ApplicationException(
                     Brareza.Barcoder.Properties.Resources.AutoScanAdapter_Error_UnknownBarcodeUpdateFailed, exc), m_scanDataReceivedEventArgs.Data);
                  errorDataReceived(sender, errorEventArgs);
               }
            }
         }
      }

      /// <summary>
      /// Finishes a scan that resolved to one resource: it optionally stamps the scan date, then
      /// raises the target or non-target event. A null resource does nothing.
      /// </summary>
      protected void SelectedSingleResource(ResourceProxy selected)
      {
         DataManager dm = Program.DataManager;
         AutoScanErrorReceivedEventArgs errorEventArgs = null;
         if (selected != null)
         {
            if (m_updateLastScannedDate)
            {
               try
               {
                  dm.UpdateLastScanDate(selected.Id);
               }
               catch (Exception exc)
               {
                  if (errorDataReceived != null)
                  {
                     errorEventArgs = new AutoScanErrorReceivedEventArgs(new ApplicationException(
                        Brareza.Barcoder.Properties.Resources.AutoScanAdapter_Error_ScanDateUpdateFailed, exc), m_scanDataReceivedEventArgs.Data);
                     errorDataReceived(this, errorEventArgs);
                  }
                  // A failed date update ends processing, so listeners get only the error and
                  // never the resource event.
                  return;
               }
            }

            Guid baseTypeId = selected.BaseTypeId;
            AutoScanResourceDataReceivedEventHandler handler = null;

            if (baseTypeId == TargetBaseResourceType)
               handler = committedResourceDataReceived;
            else
               handler = nonCommittedResourceDataReceived;


            if (handler != null)
            {
               AutoScanResourceDataReceivedEventArgs args =
                  new AutoScanResourceDataReceivedEventArgs(selected, baseTypeId, m_scanDataReceivedEventArgs.Data);
               // The scanner, not the original sender, is passed as sender here.
               handler(m_scanner, args);
            }
         }
      }

      #endregion

      #region Events associated to handlers

      /// <summary>
      /// Each public event forwards add and remove to its private delegate, which the adapter
      /// invokes directly.
      /// </summary>
      public event AutoScanResourceDataReceivedEventHandler TargetResourceDataReceived
      {
         add
         {
            committedResourceDataReceived += value;
         }

         remove
         {
            committedResourceDataReceived -= value;
         }
      }

      public event AutoScanResourceDataReceivedEventHandler NonTargetResourceDataReceived
      {
         add
         {
            nonCommittedResourceDataReceived += value;
         }

         remove
         {
            nonCommittedResourceDataReceived -= value;
         }
      }

      public event AutoScanUnknownDataReceivedEventHandler UnknownDataReceived
      {
         add
         {
            unknownDataReceived += value;
         }

         remove
         {
            unknownDataReceived -= value;
         }
      }

      public event AutoScanAmbiguousDataReceivedEventHandler AmbiguousResourceDataReceived
      {
         add
         {
            ambiguousResourceDataReceived += value;
         }

         remove
         {
           ambiguousResourceDataReceived -= value;
         }
      }

      public event AutoScanErrorReceivedEventHandler ErrorDataReceived
      {
         add
         {
            errorDataReceived += value;
         }

         remove
         {
            errorDataReceived -= value;
         }
      }

      #endregion
   }

   #endregion

   #region AutoScanAmbiguousDataReceivedEventArgs

   /// <summary>
   /// Lets an ambiguity handler choose one of Resources through SelectedResource, or set Cancel to
   /// end processing of the scan.
   /// </summary>
   public class AutoScanAmbiguousDataReceivedEventArgs : ScanDataReceivedEventArgs
   {
      public AutoScanAmbiguousDataReceivedEventArgs(BindingList<ResourceProxy> resources, ScanData data)
         : base(data)
      {
         this.Resources = resources;
      }

      public BindingList<ResourceProxy> Resources { get; private set; }

      public ResourceProxy SelectedResource { get; set; }

      public Boolean Cancel { get; set; }
   }

   #endregion

   #region AutoScanErrorReceivedEventArgs

   /// <summary>
   /// Carries the failure for one scan, usually an ApplicationException wrapping the underlying
   /// exception, together with the scan data.
   /// </summary>
   public class AutoScanErrorReceivedEventArgs : ScanDataReceivedEventArgs
   {
      public AutoScanErrorReceivedEventArgs(Exception exception, ScanData data):base(data)
      {
         this.Exception = exception;
      }

      public Exception Exception { get; private set; }
   }

   #endregion

   #region AutoScanResourceDataReceivedEventArgs

   /// <summary>
   /// Reports a single resolved resource, with its base type copied out so handlers need not read
   /// it from the resource.
   /// </summary>
   public class AutoScanResourceDataReceivedEventArgs : ScanDataReceivedEventArgs
   {
      public AutoScanResourceDataReceivedEventArgs(ResourceProxy resource, Guid baseTypeId, ScanData data):base(data)
      {
         this.Resource = resource;

         this.BaseTypeId = baseTypeId;
      }

      public ResourceProxy Resource { get; private set; }

      public Guid BaseTypeId { get; private set; }
   }

   #endregion

   #region AutoScanUnknownDataReceivedEventArgs

   /// <summary>
   /// Carries only the scan data, because nothing in the store matched it.
   /// </summary>
   public class AutoScanUnknownDataReceivedEventArgs : ScanDataReceivedEventArgs
   {
      public AutoScanUnknownDataReceivedEventArgs(ScanData data): base(data)
      {
      }
   }

   #endregion
}
