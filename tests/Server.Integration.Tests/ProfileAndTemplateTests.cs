/*
 * Sync profiles and workflow templates as the platform keeps them: saved as item XML and built
 * again from it, with their download sets, menu, template type and scanning settings; the names
 * the XML stores are the ones the device reads. Also the merge key setting and the user's own
 * resource lists.
 */
using System;
using System.Xml;
using Brareza.NS.ItemManagement;
using ValmeVel.Barcode.Base.SharedData;
using ValmeVel.Barcode.SMPIntegration;
using ValmeVel.Barcode.SyncProfiles;
using ValmeVel.Barcode.Templates;
using Xunit;

namespace Server.Integration.Tests
{
    /// <summary>
    /// Saves sync profiles, workflow templates, the config item and user resource lists through the
    /// platform, then reads them back.
    /// </summary>
    public class ProfileAndTemplateTests
    {
        [Fact]
        public void SyncProfileIsSavedAndReadBackThroughThePlatform()
        {
            Guid user = Guid.NewGuid(), location = Guid.NewGuid(), custom = Guid.NewGuid();
            var profile = new BarcodeSyncProfile { Guid = Guid.NewGuid(), Name = "Warehouse" };
            profile.Model.Users.Add(user);
            profile.Model.Locations.Add(location);
            profile.Model.SelectedStandardTemplates.Clear();
            profile.Model.SelectedStandardTemplates.AddRange(new[] { SyncProfileHelper.NEW_ASSET_TEMPLATE, Guid.NewGuid() });
            profile.Model.SelectedCustomTemplates.Add(custom);
            profile.Model.LevelOfAssociation = 2;
            profile.Model.AllowUserToAddResources = false;
            profile.Model.AutoUpload = true;
            profile.Model.AutoPopulateSystemNumber = SyncProfileModel.AutoPopulate.BarcodeHideSystemNumber;
            profile.Save();

            // NoCache rebuilds the profile from its stored XML, so it is a different instance from
            // the one saved.
            var loaded = (BarcodeSyncProfile)Item.GetItem(profile.Guid, ItemLoadFlags.NoCache);

            Assert.NotSame(profile, loaded);
            Assert.Equal("Warehouse", loaded.Name);
            Assert.Equal(new[] { user }, loaded.Model.Users);
            Assert.Equal(new[] { location }, loaded.Model.Locations);
            Assert.Equal(new[] { SyncProfileHelper.NEW_ASSET_TEMPLATE }, loaded.Model.SelectedStandardTemplates);
            Assert.Equal(new[] { custom }, loaded.Model.SelectedCustomTemplates);
            // The Barcode data class is in the loaded download set, although the test never added
            // it.
            Assert.Contains(Guids.DataClass.Barcode, loaded.Model.m_dataClasses);
            Assert.Equal(2, loaded.Model.LevelOfAssociation);
            Assert.False(loaded.Model.AllowUserToAddResources);
            Assert.True(loaded.Model.AutoUpload);
            Assert.Equal(SyncProfileModel.AutoPopulate.BarcodeHideSystemNumber, loaded.Model.AutoPopulateSystemNumber);
            // The device's profile download switches on this very name.
            Assert.Contains("<AutoPopulate>BarcodeHideSystemNumber</AutoPopulate>", profile.ToXml());
            Assert.Equal("/Brareza/BarcodeEssentials/Barcode/SyncProfile.aspx", loaded.GetBaseUrl(null));
        }

        [Fact]
        public void ProfileXmlWithoutListsOrWithAnUnknownAutoPopulateKeepsDefaults()
        {
            // This XML has no lists and an AutoPopulate value that is no member of the enum.
            // Import builds the profile without saving it.
            var profile = (BarcodeSyncProfile)Item.Import(
                "<item guid='{" + Guid.NewGuid() + "}' classGuid='{fe55cae3-40c0-4ce6-aae0-4a9ae856cdd5}'><name>Old</name>" +
                "<config><AutoPopulate>Always</AutoPopulate></config></item>");

            // The unknown value falls back to None without an error; the missing lists load empty,
            // and the level of association loads as 0.
            Assert.Equal(SyncProfileModel.AutoPopulate.None, profile.Model.AutoPopulateSystemNumber);
            Assert.Empty(profile.Model.SelectedStandardTemplates);
            Assert.Empty(profile.Model.Users);
            Assert.Equal(0, profile.Model.LevelOfAssociation);
        }

        [Fact]
        public void WorkflowTemplateIsSavedAndReadBackThroughThePlatform()
        {
            Guid dataClass = Guid.NewGuid(), association = Guid.NewGuid();
            var template = new BarcoderWorkflowTemplate { Guid = Guid.NewGuid(), Name = "Receive assets" };
            template.DataModel.Type = TemplateModel.TemplateType.Receive;
            template.DataModel.ScanField = TemplateModel.ScanningType.BarcodeOrSerialWithAlternateField;
            template.DataModel.MenuItemsVisibilityStatus = TemplateModel.MenuAction.New | TemplateModel.MenuAction.Edit;
            template.DataModel.ActionButton = TemplateModel.MenuAction.Edit;
            template.DataModel.CreateOnUnknown = true;
            template.DataModel.IsNameVisible = false;
            // The data class field is visible, has default "x" and column c1. The association
            // field is hidden and is given column c2.
            template.DataModel.Fields.Add(new TemplateDataField("DataClass", dataClass.ToString(), "x", "true", "c1"));
            template.DataModel.Fields.Add(new TemplateDataField("association", association.ToString(), "", "false", "c2"));
            template.Save();

            var loaded = (BarcoderWorkflowTemplate)Item.GetItem(template.Guid, ItemLoadFlags.NoCache);
            TemplateModel model = loaded.DataModel;

            Assert.Equal(TemplateModel.TemplateType.Receive, model.Type);
            Assert.Equal(TemplateModel.ScanningType.BarcodeOrSerialWithAlternateField, model.ScanField);
            Assert.Equal(TemplateModel.MenuAction.New | TemplateModel.MenuAction.Edit, model.MenuItemsVisibilityStatus);
            Assert.Equal(TemplateModel.MenuAction.Edit, model.ActionButton);
            Assert.True(model.CreateOnUnknown);
            Assert.False(model.IsNameVisible);
            // UpdateLastScan is true although the test never set it.
            Assert.True(model.UpdateLastScan);
            Assert.Equal(2, model.Fields.Count);
            Assert.Equal("c1", model.Fields[0].ColumnName);
            Assert.Equal("x", model.Fields[0].DefaultValue);
            Assert.Equal(TemplateDataField.FieldType.Association, model.Fields[1].Type);
            // The association field's column reads empty even though c2 was passed. Non-data-class
            // fields keep no column.
            Assert.Equal("", model.Fields[1].ColumnName);
            Assert.False(model.Fields[1].Visible);
            // Enums are stored by name, and the flags combination is stored as "New, Edit".
            Assert.Contains("type=\"Receive\" scanField=\"BarcodeOrSerialWithAlternateField\"", template.ToXml());
            Assert.Contains("values=\"New, Edit\"", template.ToXml());
            // The tree icon follows the template type, here Receive.
            Assert.Equal("/Brareza/BarcodeEssentials/Images/icn20Receive.gif", loaded.GetTreeNodeImage(TreeNodeImage.Closed));
            Assert.Equal("/Brareza/BarcodeEssentials/Barcode/Template.aspx", loaded.GetBaseUrl(null));
        }

        [Fact]
        public void MergeKeysDefaultToTheBarcodeKeyOnlyWhenNeverSaved()
        {
            string itemXml = "<item guid='{" + Guids.Asstd.ConfigItemGuid + "}' classGuid='{9D5A8119-8EC0-4198-9584-581627F473C1}'><name>Config</name></item>";
            var fresh = (BarcodeSmpConfigItem)Item.Import(itemXml);
            // A config item that was never saved offers only the barcode merge key.
            Assert.Equal(new[] { Guids.BarcodeSolution.BarcodeResourceTypeKey }, fresh.SelectedRTAutoMergeKeys);

            // Once an empty list has been saved, reloading gives the empty list, not the default.
            // The default applies only when the setting was never stored.
            fresh.SelectedRTAutoMergeKeys.Clear();
            fresh.Save();
            Assert.Empty(((BarcodeSmpConfigItem)Item.GetItem(fresh.Guid, ItemLoadFlags.NoCache)).SelectedRTAutoMergeKeys);
            // After the save, GetItemFromSMP returns the very instance that was saved.
            Assert.Same(fresh, BarcodeSmpConfigItem.GetItemFromSMP(ItemLoadFlags.Default));
        }

        [Fact]
        public void UserResourceListsArePerProfile()
        {
            Guid first = Guid.NewGuid(), second = Guid.NewGuid(), resource = Guid.NewGuid();
            UserProfileManager.AddResources(first, new[] { resource, Guid.NewGuid() });
            UserProfileManager.AddResources(second, new[] { resource });
            // Adding an empty set replaces the second profile's list rather than appending to it.
            // The profile XML still exists afterwards.
            UserProfileManager.AddResources(second, new Guid[0]);

            Assert.Equal(2, UserProfileManager.GetResources(first).Count);
            Assert.Empty(UserProfileManager.GetResources(second));
            Assert.NotNull(UserProfileManager.GetProfileXml(second));

            // Removing the resources deletes the profile XML itself, so GetProfileXml then returns
            // null.
            UserProfileManager.RemoveResources(first);
            Assert.Null(UserProfileManager.GetProfileXml(first));
        }
    }
}
