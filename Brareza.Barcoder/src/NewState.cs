/*
 * Lets the user pick an asset type and creates a new asset of it, optionally prefilled from a
 * template and a scanned identifier, then opens that asset in the type's edit state. On forward
 * entry, Enter loads the creatable types and reads its input: a template, an identifier string, or
 * a two-element array holding both. UIInstantiated goes straight back when no types exist, and
 * Next_Click builds the asset from the current selection.
 */
using System;
using FenriNor.Application;
using FenriNor.Forms;
using System.Windows.Forms;
using Brareza.Barcoder.Properties;
using System.Data;
namespace Brareza.Barcoder
{
   internal class NewState : BarcodeState
   {
      private ListBox assetListBox;
      private DataTable dtAssetTypes;
      private ResourceTemplate m_resTemplate;
      private string m_barcodeSerialId = "";
      public DataTable AssetTypes
      {
         get { return dtAssetTypes; }
         set { dtAssetTypes = value; }
      }

      protected void Next_Click( object sender, EventArgs e )
      {
         MoveToNextState();
      }

      protected override void Enter( StateEnterArgs args )
      {
         if ( args.Reason == StateTransitionReason.Forward )
         {
            // Only forward entries reload types and input; coming back from the edit state keeps
            // the earlier template and identifier.
            dtAssetTypes = Program.DataManager.GetCreateableAssetTypes();

            // A null Data leaves the template and identifier from an earlier visit in place.
            if ( args.Data != null )
            {
               if ( args.Data is ResourceTemplate )
               {
                  m_resTemplate = (ResourceTemplate)args.Data;
                  m_barcodeSerialId = "";
               }
               else if ( args.Data is string ) //barcode or serial number
               {
                  m_barcodeSerialId = (string)args.Data;
                  m_resTemplate = null;
               }
               else if ( args.Data is object[] )
               {
                  object[] array = (object[])args.Data;
                  // Arrays of any other length are ignored. In a two-element array, each value is
                  // replaced only when its element has the expected type, so a non-template first
                  // element keeps the previous template.
                  if ( array.Length == 2 )
                  {
                     if ( array[0] is ResourceTemplate )
                     {
                        m_resTemplate = (ResourceTemplate)array[0];
                     }
                     if ( array[1] is string )
                     {
                        m_barcodeSerialId = (string)array[1];
                     }
                  }
               }
               else
               {
                  m_resTemplate = null;
                  m_barcodeSerialId = "";
               }
            }
         }
      }

      protected override void UIInstantiated()
      {
         base.UIInstantiated();

         // dtAssetTypes is filled only by a forward Enter, so it must already be set when this
         // runs.
         if ( dtAssetTypes.Rows.Count == 0 )
         {
            Program.ShowMessageDialog( Properties.Resources.Receiving_Message_NoAssetTypesAvailable );
            Manager.Return();
            return;
         }

         GetControls();
      }

      private void MoveToNextState()
      {
         // Without a selection the click does nothing.
         if ( assetListBox.SelectedItem != null )
         {
            // SelectedValue is parsed as a Guid, so the list's values must be asset type IDs in
            // Guid text form.
            Guid resType = new Guid( assetListBox.SelectedValue.ToString() );
            Resource resource = Program.DataManager.CreateResource( resType );
            
            string IdType = null;
            string IdValue = null;
            // The identifier is a one-letter type, one skipped character, then the value. For
            // example, "b:12345" gives IdType "b" and IdValue "12345". A string of one character
            // throws in the second Substring.
            if ( m_barcodeSerialId != "" )
            {
               IdType = m_barcodeSerialId.Substring( 0, 1 );
               IdValue = m_barcodeSerialId.Substring( 2 );
            }

            // A barcode can also seed the system number, but only with the profile permission and
            // when the type has an ID_IDENTITY data class. This happens before the template is
            // copied.
            if ( IdType == "b" && Program.Profile.HasPermission( Profile.AutoPopulateSystemNumberFromBarcodeId ) && resource.DataClasses.ContainsKey( DataClass.ID_IDENTITY ) )
            {
               resource.SetSystemNumber( IdValue );
            }

            if ( m_resTemplate != null )
            {
               // The template is applied after the system number and before the barcode or serial
               // number, so the scanned identifier is written last.
               m_resTemplate.CopyValuesTo( resource, ResourceCopyValueFlags.IgnoreEmpty );
            }

            if ( IdType == "b" )
            {
               // Type letters other than b and s create the asset without an identifier.
               resource.SetBarcode( IdValue );
            }
            else if ( IdType == "s" )
            {
               resource.SetSerialNumber( IdValue );
            }

            using ( new WaitCursor() )
            {
               try
               {
                  RegisterResourceType( resType );

                  ViewState.Data viewStateData = new ViewState.Data( resource, 0 );
                  viewStateData.FromNewState = true;  //set this value to be true to allow delete with no confirmation before any save is performed.
                  // The edit state's name is STATE_EDIT followed by the type Guid, which
                  // RegisterResourceType sets up just above.
                  Manager.Enter( STATE_EDIT + resType, viewStateData );
               }
               catch ( Exception ex )
               {
                  // A failure while registering or entering the edit state is logged and shown as
                  // a general error, and the user stays on this screen.
                  LogFile.Write( "NewState", ex );
                  Program.ShowErrorDialog( Properties.Resources.POReceiving_ERR_General );
               }
            }
         }
      }

      private void AssetListBox_SelectedIndexChanged( object sender, EventArgs e )
      {

      }

      private void GetControls()
      {
         assetListBox = (ListBox)this["assetListBox"];
      }
   }
}
