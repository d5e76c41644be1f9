/*
 * The client's synchronisation without the server: what the download tasks store where the server
 * leaves parts off (a root folder's parent, a type's hierarchy bounds) or writes amounts in the
 * invariant culture, a cancelled run, and the sync screens: the profiles to choose from, the run
 * with its profile, its settings menu back to the login, and the login's and settings' home
 * button.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Brareza.Barcoder;
using Brareza.Barcoder.Synchronization;
using Xunit;
using ScreenClient = Barcoder.Screens.Tests.TestClient;
using TestClient = Barcoder.Data.Tests.TestClient;

namespace Barcoder.Sync.Tests
{
    /// <summary>
    /// Each test runs either on a client store from the data harness (TestClient) or on started
    /// sync screens from the screen harness (ScreenClient); both harnesses are imported under these
    /// aliases.
    /// </summary>
    public class SyncTests
    {
        /// <summary>
        /// The server sends an empty prnt for the root folder and for a type without a parent, and
        /// leaves a type's lft and rgt bounds off; the download tasks must still store both records
        /// so that the root and the type's name can be read back.
        /// </summary>
        [Fact]
        public void FoldersAndTypesAreStoredWithoutThePartsTheServerLeavesOff()
        {
            using (TestClient client = new TestClient())
            {
                // Fresh ids keep this test's rows apart from anything else in the store.
                Guid root = Guid.NewGuid(), folder = Guid.NewGuid(), type = Guid.NewGuid();
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                // Hardware's prnt is the root's id, so the root ends up with one child folder,
                // while the root's own empty prnt must be stored as no parent.
                TestClient.Download(new DownloadFolderHierarchyTask(null, parameters), "<fs><f name=\"All\" guid=\"" + root + "\" prnt=\"\"/><f name=\"Hardware\" guid=\""
                    + folder + "\" prnt=\"" + root + "\"/></fs>");
                // The type's reply has no lft or rgt attributes and an empty prnt, and it points
                // at the Hardware folder through fldr.
                TestClient.Download(new DownloadResourceHierarchyBatchTask(null, parameters, null, 0), "<rts><rt guid=\"" + type + "\" name=\"Printer\" fldr=\""
                    + folder + "\" prnt=\"\" crt=\"False\"/></rts>");

                // GetRootFolder returns a table; its first row is the folder stored without a
                // parent.
                DataRow top = client.Data.GetRootFolder().Rows[0];
                // Assert.Equal on the two arrays compares the elements with Equals, so ChildCount
                // must come back as a boxed int equal to 1 (the Hardware folder), not as another
                // numeric type.
                Assert.Equal(new object[] { root, 1 }, new[] { top["Id"], top["ChildCount"] });
                Assert.Equal("Printer", client.Data.GetResourceTypeName(type));
            }
        }

        /// <summary>
        /// With de-DE set, '.' is the group separator, so a culture-dependent decimal.Parse would
        /// read "1234.5" as 12345; the task must parse c11, c12 and c15 in the invariant culture.
        /// </summary>
        [Fact]
        public void LineItemAmountsAreReadInTheInvariantCultureOnAnyDevice()
        {
            // The thread's culture is saved so the finally block can put it back for tests that
            // run later on this thread.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (TestClient client = new TestClient())
                {
                    // Of the twenty attributes, only c11, c12 and c15 carry the amounts, and these
                    // come back as UnitCost, TaxAmount and ExchangeRate.
                    TestClient.Download(new DownloadProcurementLineItemsBatchTask(null, new Dictionary<string, object>(), null, 0), "<ls><l c0=\"" + Guid.NewGuid()
                        + "\" c1=\"" + Guid.NewGuid() + "\" c2=\"5\" c3=\"0\" c4=\"\" c5=\"\" c6=\"2026-01-05 10:00:00Z\" c7=\"Laptop\" c8=\"\" c9=\"\" c10=\"\""
                        + " c11=\"1234.5\" c12=\"0.19\" c13=\"\" c14=\"\" c15=\"1.25\" c16=\"\" c17=\"\" c18=\"\" c19=\"\"/></ls>");

                    // The amounts are read straight from the Procurement table over the client's
                    // own connection rather than through the data manager.
                    using (SqlCeCommand command = new SqlCeCommand("SELECT UnitCost, TaxAmount, ExchangeRate FROM Procurement", client.Connection))
                    using (SqlCeDataReader reader = command.ExecuteReader())
                    {
                        Assert.True(reader.Read());
                        // The expected values are decimals, so each column must come back as a
                        // boxed decimal with the exact value, for example 1234.5m and not 12345m.
                        Assert.Equal(new object[] { 1234.5m, 0.19m, 1.25m }, new[] { reader[0], reader[1], reader[2] });
                    }
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// Cancel is called before Synchronize, so the run starts out already cancelled.
        /// </summary>
        [Fact]
        public void ACancelledRunSendsNothingAndIsAcknowledged()
        {
            using (TestClient client = new TestClient())
            {
                SyncController controller = new SyncController();
                // The run is given the program's own profile for uploads and an empty one for
                // downloads.
                controller.UploadProfile = Program.Profile;
                controller.DownloadProfile = new Profile();
                bool acknowledged = false;
                // The handler only records that CancelAcknowledged was raised.
                controller.CancelAcknowledged += (sender, e) => acknowledged = true;

                controller.Cancel();

                // Even when cancelled, the run must report success through Synchronize's return
                // value.
                Assert.True(controller.Synchronize());
                Assert.True(acknowledged);
            }
        }

        [Fact]
        public void TheSyncScreensShowTheProfilesAndTheRunAndItsSettingsOpenTheLogin()
        {
            // Run executes the lambda on a started client whose screens the test enters and drives
            // directly.
            ScreenClient.Run(client =>
            {
                Guid profileId = Guid.NewGuid();
                // Controller registers the three sync screens and resets the cached controller
                // before the test sets its profiles.
                SyncController controller = Controller();
                // The profile list is static; the second entry shares the download profile's id,
                // so the settings screen has one matching profile to select.
                SyncState.ProfileList = new List<ListItem<Guid>> { new ListItem<Guid>("Warehouse", Guid.NewGuid()), new ListItem<Guid>("Field staff", profileId) };
                controller.DownloadProfile = new Profile { Name = "Field staff", ProfileId = profileId, UserName = client.Host.UserName, ServerName = "server" };

                // On entry, the settings screen must select the list entry whose value is the
                // download profile's ProfileId, which here is the second entry.
                client.Current.Manager.Enter("SyncSettingState");
                Assert.Equal(profileId, client.Find<ListBox>("profileListBox").SelectedValue);
                client.Screenshot("/tmp/sync_settings.png");

                // The progress screen shows the download profile's user, server and name in its
                // value labels.
                client.Current.Manager.Enter("SyncProgressState");
                Assert.Equal(new[] { client.Host.UserName, "server", "Field staff" }, new[] { client.Find<Label>("lblUserNameValue").Text,
                    client.Find<Label>("lblServerValue").Text, client.Find<Label>("lblProfileValue").Text });
                client.Screenshot("/tmp/sync_progress.png");

                // With stored credentials the step back to the settings, which they skip, is off.
                FieldInfo credentials = typeof(SyncState).GetField("s_hasCredentials", BindingFlags.Static | BindingFlags.NonPublic);
                // The static flag is set just before the drop-down opens and cleared straight
                // after, so the menu items take their state from the flag at opening time and the
                // flag does not stay set for later tests.
                credentials.SetValue(null, true);
                ToolStripMenuItem back = client.Find<ToolStripMenuItem>("mnuBack");
                back.ShowDropDown();
                credentials.SetValue(null, false);
                // With stored credentials, the first item (the step back to the settings) is
                // disabled and the second stays enabled.
                Assert.Equal(new[] { false, true }, new[] { back.DropDownItems[0].Enabled, back.DropDownItems[1].Enabled });
                back.HideDropDown();

                // The settings item leads to STATE_SYNCHRONIZE, the name Controller registers the
                // login screen under.
                client.Find<ToolStripMenuItem>("mnuSettings").PerformClick();
                Assert.Equal(BarcodeState.STATE_SYNCHRONIZE, client.Current.Name);
            });
        }

        [Fact]
        public void TheHomeButtonLeadsHomeFromTheSyncLoginAndSettings()
        {
            ScreenClient.Run(client =>
            {
                // Controller is called only to register the sync screens; the controller it
                // returns is not needed here.
                Controller();
                // A one-entry profile list lets the settings screen open.
                SyncState.ProfileList = new List<ListItem<Guid>> { new ListItem<Guid>("Field staff", Guid.NewGuid()) };
                // Each screen is entered by its registered name and must be current before Home is
                // pressed.
                foreach (string state in new[] { BarcodeState.STATE_SYNCHRONIZE, "SyncSettingState" })
                {
                    client.Current.Manager.Enter(state);
                    Assert.Equal(state, client.Current.Name);
                    client.Home();
                    Assert.Equal("HomeState", client.Current.Name);
                }
            });
        }

        /// <summary>
        /// The sync screens registered as InitAndStart registers them, and a controller of the
        /// client's own on its store.
        /// </summary>
        internal static SyncController Controller()
        {
            // The screens are registered under the names the tests enter, each with its embedded
            // screen description.
            Program.ApplicationManager.RegisterState(BarcodeState.STATE_SYNCHRONIZE, "#Brareza.Barcoder.States.SyncLoginState.xpd");
            Program.ApplicationManager.RegisterState("SyncSettingState", "#Brareza.Barcoder.States.SyncSettingState.xpd");
            Program.ApplicationManager.RegisterState("SyncProgressState", "#Brareza.Barcoder.States.SyncProgressState.xpd");
            // Clearing the static field means that Program.SyncController does not return a
            // controller left over from an earlier test on another client.
            ScreenClient.SetStatic("s_syncController", null);
            return Program.SyncController;
        }
    }
}
