<%@ Control Language="C#" Inherits="ValmeVel.Controls.RedeemWizardControl" %>
<asp:HiddenField ID="ImportedLicenseFileIDHiddenField" runat="server" />
<asp:Wizard ID="RedeemWizard" runat="server" DisplaySideBar="false" DisplayCancelButton="true"
    OnActiveStepChanged="RedeemWizard_ActiveStepChanged" OnNextButtonClick="RedeemWizard_NextButtonClick"
    OnPreviousButtonClick="RedeemWizard_PreviousButtonClick" OnCancelButtonClick="RedeemWizard_CancelButtonClick">
  <StartNavigationTemplate>
    <asp:Button ID="StartBackButton" runat="server" CommandName="MovePrevious" Text="Back" />
    <asp:Button ID="StartNextButton" runat="server" CommandName="MoveNext" Text="Next" />
    <asp:Button ID="CancelButton" runat="server" CommandName="Cancel" Text="Cancel" />
  </StartNavigationTemplate>
  <StepNavigationTemplate>
    <asp:Button ID="StepPreviousButton" runat="server" CommandName="MovePrevious" Text="Back" />
    <asp:Button ID="StepNextButton" runat="server" CommandName="MoveNext" Text="Next" />
    <asp:Button ID="CancelButton" runat="server" CommandName="Cancel" Text="Cancel" />
  </StepNavigationTemplate>
  <WizardSteps>
    <asp:WizardStep ID="EnterRedeemCodeStep" runat="server" StepType="Start" Title="Redemption code">
      <p><asp:Label ID="Label2" runat="server" Text="Enter the redemption code you received with your purchase." /></p>
      <p><asp:Label ID="Label1" runat="server" Text="Redemption code:" /> <asp:TextBox ID="RedeemTextBox" runat="server" />
        <asp:Image ID="RedemptionCodeValidationImage" runat="server" AlternateText="" /></p>
      <p><asp:Label ID="Label3" runat="server" Text="The code has the form XXXXX-XXXXX-XXXXX-XXXXX." /></p>
    </asp:WizardStep>
    <asp:WizardStep ID="SelectMethodStep" runat="server" StepType="Step" Title="Method">
      <p><asp:RadioButton ID="AutomaticRadioButton" runat="server" GroupName="Method" Checked="true" Text="Redeem the code over the Internet" /></p>
      <p><asp:RadioButton ID="ManualRadioButton" runat="server" GroupName="Method" Text="Redeem the code on the licensing web site yourself" /></p>
    </asp:WizardStep>
    <asp:WizardStep ID="EulaStep" runat="server" StepType="Step" Title="License agreement">
      <iframe src="<%= ResolveUrl("~/Services/LicensingManager.ashx?action=downloadEula") %>" width="100%" height="200"></iframe>
      <p><asp:CheckBox ID="EulaAgreedCheckBox" runat="server" Text="I accept the license agreement" /></p>
    </asp:WizardStep>
    <asp:WizardStep ID="AutomaticAttemptStep" runat="server" StepType="Step" Title="Redeeming">
      <p>Redeeming the code...</p>
      <script type="text/javascript">
        // The licensing manager answers "Ok: <license guid>", "Error: <message>" or "Unknown: <message>";
        // the page posts the answer back as CMD_X_Completed_<guid>, CMD_X_Error*_*<message> or CMD_X_Unknown*_*<message>.
        window.addEventListener('load', function () {
          if (typeof redemptionCode === 'undefined') return;
          var request = new XMLHttpRequest();
          request.open('GET', '<%= ResolveUrl("~/Services/LicensingManager.ashx") %>?action=redeemLicense&redemptionCode=' + encodeURIComponent(redemptionCode) + '&serverId=' + encodeURIComponent(serverID));
          request.onload = function () {
            var text = request.responseText;
            var argument = text.indexOf('Ok: ') == 0 ? 'CMD_X_Completed_' + text.substring(4)
              : text.indexOf('Error: ') == 0 ? 'CMD_X_Error*_*' + text.substring(7) : 'CMD_X_Unknown*_*' + text.replace(/^Unknown: /, '');
            __doPostBack('', argument);
          };
          request.send();
        });
      </script>
    </asp:WizardStep>
    <asp:WizardStep ID="AttemptFailedStep" runat="server" StepType="Step" Title="Not redeemed">
      <p><asp:Label ID="AutomaticAttemptFailedLable" runat="server" /></p>
    </asp:WizardStep>
    <asp:WizardStep ID="CompletedStep" runat="server" StepType="Complete" Title="Redeemed">
      <p><asp:Image ID="tickImage" runat="server" AlternateText="" /> The license was imported.</p>
      <p>Server ID: <asp:Label ID="ServerIDLable" runat="server" /></p>
      <p>Customer ID: <asp:Label ID="ClientIDLable" runat="server" /></p>
      <p>Device licenses: <asp:Label ID="TotalLicenseLable" runat="server" /></p>
    </asp:WizardStep>
    <asp:WizardStep ID="ManualAttemptStep" runat="server" StepType="Complete" Title="Redeem on the web site">
      <p>Open <a href="<%= GetManualRedemptionUrl() %>" target="_blank">the licensing web site</a> and enter:</p>
      <p>Redemption code: <asp:Label ID="ManualAttemptRedemptionCodeLabel" runat="server" /></p>
      <p>Server ID: <asp:Label ID="ManualAttemptServerIDLabel" runat="server" /></p>
    </asp:WizardStep>
  </WizardSteps>
</asp:Wizard>
