/*
 * The console pages as a browser requests them: the pages that run on the platform stand-in alone
 * show their content, the template editor opens a new template and edits it, the details page
 * lists a data class's columns, the field picker's Apply hands its fields to the editor, and the
 * pages that need the platform database show the error page the application routes failures to.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace WebApplication.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another, so these requests to the shared server
    /// never overlap.
    /// </summary>
    [Collection("server")]
    public class PagesTests
    {
        /// <summary>
        /// Matched exactly as the error page writes it, misspelling included; the tests assert it
        /// both present and absent.
        /// </summary>
        private const string ErrorPageTitle = "An Error Has Occured";

        /// <summary>
        /// Each row pairs a page, with the query string it needs where it needs one, and a fragment
        /// that its HTML must contain.
        /// </summary>
        [Theory]
        [InlineData("Barcode/ConsoleApplication.aspx", "classid=\"clsid:3c9465d8-a714-40e2-9c23-17049fc0166c\"")]
        [InlineData("Barcode/ConsoleApplication.aspx", "<param name=\"Server\" value=\"http://127.0.0.1:18080/Brareza/BarcodeEssentials/Synchronization.asmx\" />")]
        [InlineData("Barcode/InstallABM.aspx", "var sInstallMsg = \"The barcode client is not installed on this computer.\";")]
        [InlineData("Barcode/DataExportDialog.aspx", "Download to Device")]
        [InlineData("Barcode/QuicklinksWebPart.aspx", "Synchronization profiles")]
        [InlineData("Barcode/AccessDenied.aspx", "Access Denied</h1>")]
        [InlineData("Barcode/SessionTimeOut.aspx", "Your session has timed out")]
        [InlineData("Barcode/ExceedLicense.aspx", "More devices are in use than the barcode licenses allow.")]
        [InlineData("Barcode/LicenseExpired.aspx", "The license of Barcode Solution has expired.")]
        [InlineData("Barcode/ProfilePickerControlDetails.aspx?asid=05de450f-39ea-4aae-8c5f-77817889c27c", "<span>Asset</span>")]
        [InlineData("Barcode/ProfilePickerControlDetails.aspx?dcid=2fe46282-ad01-4323-bebf-8c0f2ddfa0fc", "<span class=\"txtFldLabel\">Audited By</span>")]
        [InlineData("Barcode/AddToExportList.aspx", "<span id=\"LabelResources\">Resources to add: 0</span>")]
        [InlineData("Barcode/VersionSelector.aspx", "Your session has timed out. Open the resource uploads again.")]
        public void APageOfTheConsoleShowsItsContent(string page, string content)
        {
            // A fresh cookie container starts each page with no session left over from another
            // test.
            string html = ServerFixture.Get(page, new CookieContainer());

            Assert.Contains(content, html);
            // Get follows redirects, so a page that fails over to the error page would still
            // return HTML; that case is caught here.
            Assert.DoesNotContain(ErrorPageTitle, html);
        }

        [Theory]
        [InlineData("Default.aspx")]
        [InlineData("ViewLicensePage.aspx")]
        [InlineData("Barcode/ResourceUploads.aspx")]
        [InlineData("Barcode/ResourcePicker.aspx")]
        [InlineData("Barcode/ProfileSummaryWebPart.aspx")]
        // The licence grids' rows come from the platform database (LicenseDAL).
        [InlineData("Barcode/LicenseView.aspx")]
        public void APageOnThePlatformDatabaseEndsOnTheErrorPage(string page)
        {
            string html = ServerFixture.Get(page, new CookieContainer());

            Assert.Contains(ErrorPageTitle, html);
            // The link back to Default.aspx shows that the whole error page was rendered, not only
            // its title.
            Assert.Contains("<a href=\"Default.aspx\">", html);
        }

        [Fact]
        public void TheTemplateEditorOpensANewTemplateAndAppliesItsType()
        {
            var cookies = new CookieContainer();
            // NewItem.ashx makes a new template of the class under the url-encoded name, and the
            // HTML it returns is the editor's form. The cookies keep the session for the posts
            // that follow.
            string html = ServerFixture.Get("Console/NewItem.ashx?classGuid=6c3d5c3e-7c86-4864-bffc-9d9bb1682002&name=Asset%20Check", cookies);
            // The form's action carries the new item's guid, and its hidden __VIEWSTATE has to be
            // posted back with the form.
            string itemGuid = Regex.Match(html, "action=\"Template.aspx\\?ItemGuid=([0-9a-f-]+)\"").Groups[1].Value;
            string viewState = Regex.Match(html, "id=\"__VIEWSTATE\" value=\"([^\"]*)\"").Groups[1].Value;

            Assert.Contains("var tmplName = \"Asset Check\";", html);
            Assert.Contains("onclick=\"showPreview(); return false;\"", html);
            Assert.Contains("<option selected=\"selected\" value=\"Update\">Update</option>", html);

            // pageConfirmation%24apply is the url-encoded name of the Apply button,
            // pageConfirmation$apply, so this post saves the form with View as the type.
            string applied = ServerFixture.Post("Barcode/Template.aspx?ItemGuid=" + itemGuid, cookies,
                "__VIEWSTATE=" + WebUtility.UrlEncode(viewState) + "&ddTemplateType=View&ddScanField=Serial&ddDefaultButton=None&pageConfirmation%24apply=Apply");
            // A fresh cookie container shows that View is read back from the saved template, not
            // from this session.
            string reopened = ServerFixture.Get("Barcode/Template.aspx?ItemGuid=" + itemGuid, new CookieContainer());

            Assert.Contains("The template was saved.", applied);
            Assert.Contains("<option selected=\"selected\" value=\"View\">View</option>", reopened);
        }

        [Fact]
        public void TheFieldPickerDetailsListADataClassesColumns()
        {
            var cookies = new CookieContainer();
            ServerFixture.Get("Console/NewItem.ashx?classGuid=6c3d5c3e-7c86-4864-bffc-9d9bb1682002&name=Audit", cookies);
            // The picker puts the template's fields in the session, then reads the resource types
            // from the platform database.
            Assert.Contains(ErrorPageTitle, ServerFixture.Get("Barcode/TemplatePicker.aspx", cookies));

            // The details page still renders the data class's columns and their data types,
            // although the picker page itself ended on the error page.
            string html = ServerFixture.Get("Barcode/TemplatePickerDetails.aspx?dcid=cfbb6c2e-5240-4cf5-a764-868a44df708b", cookies);

            Assert.Contains("<span>Identity</span>", html);
            Assert.Contains("System Number", html);
            Assert.Contains("Asset Tag", html);
            Assert.Contains("<span class=\"txtFldValue\">Text</span>", html);
        }

        /// <summary>
        /// The data class whose columns the picker tests tick; it is the same guid that the details
        /// test opens.
        /// </summary>
        private const string Identity = "cfbb6c2e-5240-4cf5-a764-868a44df708b";

        /// <summary>
        /// Returns the hidden __VIEWSTATE url-encoded for a form body, or an empty string when the
        /// page has none, because an unmatched group's Value is empty.
        /// </summary>
        private static string ViewState(string html)
        {
            return WebUtility.UrlEncode(Regex.Match(html, "id=\"__VIEWSTATE\" value=\"([^\"]*)\"").Groups[1].Value);
        }

        /// <summary>
        /// A new template, with the columns of a data class ticked one after the other in the field
        /// picker's details page; gives the editor's page and the picker's answer to its Apply.
        /// </summary>
        private static string Pick(CookieContainer cookies, string dataClass, out string itemGuid, out string applied, params string[] columns)
        {
            string editor = ServerFixture.Get("Console/NewItem.ashx?classGuid=6c3d5c3e-7c86-4864-bffc-9d9bb1682002&name=Audit", cookies);
            itemGuid = Regex.Match(editor, "action=\"Template.aspx\\?ItemGuid=([0-9a-f-]+)\"").Groups[1].Value;
            // The picker's tree needs the platform database; its details page and Apply do not.
            ServerFixture.Get("Barcode/TemplatePicker.aspx", cookies);
            string details = ServerFixture.Get("Barcode/TemplatePickerDetails.aspx?dcid=" + dataClass, cookies);
            // Each post sends the whole form, so ticked gathers every column so far. Picking c2
            // then c3 sends c2=on first, then c2=on&c3=on with c3 as the event target, each time
            // with the view state of the previous answer.
            string ticked = "";
            foreach (string column in columns)
            {
                ticked += "&" + column + "=on";
                details = ServerFixture.Post("Barcode/TemplatePickerDetails.aspx?dcid=" + dataClass, cookies,
                    "__VIEWSTATE=" + ViewState(details) + "&__EVENTTARGET=" + column + ticked);
            }
            // Apply is posted with an empty view state. The editor page returned is the one from
            // before the pick, and callers post back its view state.
            applied = ServerFixture.Post("Barcode/TemplatePicker.aspx", cookies, "__VIEWSTATE=&btnApply=Apply");
            return editor;
        }

        /// <summary>
        /// Form values that every editor post repeats: type Update, scan by Barcode, no default
        /// button and the resource name box ticked.
        /// </summary>
        private const string EditorFields = "&ddTemplateType=Update&ddScanField=Barcode&ddDefaultButton=None&cbResourceName=on";

        [Fact]
        public void TheFieldPickersApplyClosesItAndTheEditorListsThePickedFieldsWithTheirDataTypes()
        {
            var cookies = new CookieContainer();
            string itemGuid, applied;
            string editor = Pick(cookies, Identity, out itemGuid, out applied, "c2", "c3");

            // Closing the dialog posts the editor back, as the console's dialog script does.
            Assert.Contains("window.closeDialogWindow();", applied);
            Assert.Contains("window.closeDialogWindow = function () { if (window.opener && !window.opener.closed && window.opener.document.forms.length > 0) window.opener.document.forms[0].submit(); window.close(); };", applied);
            // Posting the editor with its view state from before the pick does what the dialog's
            // opener submit does, and the answer lists the picked fields.
            string refreshed = ServerFixture.Post("Barcode/Template.aspx?ItemGuid=" + itemGuid, cookies, "__VIEWSTATE=" + ViewState(editor) + EditorFields);

            // Each grid row's checkbox value is the data class guid followed by the column's short
            // name, then come the field's label, class and data type cells.
            Assert.Contains("value=\"" + Identity + "c2\"/></td><td>Name</td><td>Identity</td><td>Text</td>", refreshed);
            Assert.Contains("value=\"" + Identity + "c3\"/></td><td>Asset Tag</td><td>Identity</td><td>Text</td>", refreshed);
        }

        [Fact]
        public void TheTemplateEditorMovesTheTickedFieldDownAndTheSavedTemplateKeepsTheOrder()
        {
            var cookies = new CookieContainer();
            string itemGuid, applied;
            string editor = Pick(cookies, Identity, out itemGuid, out applied, "c2", "c3");
            string page = "Barcode/Template.aspx?ItemGuid=" + itemGuid;
            string refreshed = ServerFixture.Post(page, cookies, "__VIEWSTATE=" + ViewState(editor) + EditorFields);

            // The page's script posts the grid action in the background, then posts the page back.
            string ticked = "__VIEWSTATE=" + ViewState(refreshed) + EditorFields + "&gridFields%24selected=" + Identity + "c2";
            // The first post runs the move. The second, with an empty gridAction, fetches the page
            // as it is redrawn after the move.
            ServerFixture.Post(page, cookies, ticked + "&gridAction=DOWN");
            string moved = ServerFixture.Post(page, cookies, ticked + "&gridAction=");
            // The last field moved down stays last.
            ServerFixture.Post(page, cookies, ticked + "&gridAction=DOWN");
            // Regex's dot does not match a line break, so the two cells have to sit on one line
            // and in this order.
            Assert.Matches("<td>Asset Tag</td>.*<td>Name</td>", ServerFixture.Post(page, cookies, ticked + "&gridAction="));
            // Apply uses the view state of the page after the move, and a fresh cookie container
            // then reads the saved order back.
            ServerFixture.Post(page, cookies, "__VIEWSTATE=" + ViewState(moved) + EditorFields + "&pageConfirmation%24apply=Apply");
            string reopened = ServerFixture.Get(page, new CookieContainer());

            Assert.Matches("<td>Asset Tag</td>.*<td>Name</td>", moved);
            // The moved field keeps its tick, so the checked box now comes before the Name cell.
            Assert.Contains("checked=\"checked\"/></td><td>Name</td>", moved);
            Assert.Matches("<td>Asset Tag</td>.*<td>Name</td>", reopened);
        }

        [Fact]
        public void TheTemplateEditorRefusesABarcodeScanWithTheBarcodeColumnAsAField()
        {
            var cookies = new CookieContainer();
            const string barcode = "304d685b-9f1a-47c8-bc94-ea9dd69634b3";
            string itemGuid, applied;
            string editor = Pick(cookies, barcode, out itemGuid, out applied, "c1");
            string page = "Barcode/Template.aspx?ItemGuid=" + itemGuid;
            string fields = ServerFixture.Post(page, cookies, "__VIEWSTATE=" + ViewState(editor) + EditorFields);

            // EditorFields scans by Barcode while the barcode column is also a field, so Apply
            // answers with a warning and an error instead of saving.
            string saved = ServerFixture.Post(page, cookies, "__VIEWSTATE=" + ViewState(fields) + EditorFields + "&pageConfirmation%24apply=Apply");

            Assert.Contains("<b>Warning:</b> Remove the barcode from the fields: the handheld scans it.", saved);
            Assert.Contains("<b>Error:</b> The template was not saved.", saved);
            // The last scan's column of the Barcode class is locked in the picker.
            Assert.Contains("id=\"c2\" type=\"checkbox\" name=\"c2\" disabled=\"disabled\"", ServerFixture.Get("Barcode/TemplatePickerDetails.aspx?dcid=" + barcode, cookies));
        }
    }
}
