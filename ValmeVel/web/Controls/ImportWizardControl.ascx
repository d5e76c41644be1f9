<%@ Control Language="C#" Inherits="ValmeVel.Controls.ImportWizardControl" %>
<asp:Wizard ID="ImportLicenseFileWizard" runat="server" DisplaySideBar="false" DisplayCancelButton="true"
    OnActiveStepChanged="ImportLicenseFileWizard_ActiveStepChanged" OnNextButtonClick="ImportLicenseFileWizard_NextButtonClick"
    OnPreviousButtonClick="ImportLicenseFileWizard_PreviousButtonClick" OnCancelButtonClick="ImportLicenseFileWizard_CancelButtonClick">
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
    <asp:WizardStep ID="UploadFileStep" runat="server" StepType="Start" Title="Select the license file">
      <p><asp:Label ID="Label1" runat="server" Text="Select the license file (license.zip) to import." /></p>
      <p><asp:Label ID="UploadFileStepServerIDLabel" runat="server" /></p>
      <p><asp:Label ID="Label3" runat="server" Text="License file:" /> <asp:FileUpload ID="LicenseFileUpload" runat="server" /></p>
    </asp:WizardStep>
    <asp:WizardStep ID="ConfirmLicenseFileContentStep" runat="server" StepType="Step" Title="Confirm">
      <p><asp:Label ID="Label4" runat="server" Text="The license file is valid." /> <asp:Image ID="Image1" runat="server" AlternateText="" /></p>
      <p><asp:Label ID="Label5" runat="server" Text="It holds:" /></p>
      <p><asp:Label ID="ServerIDLabel" runat="server" /></p>
      <p><asp:Label ID="ClientIDLabel" runat="server" /></p>
      <p><asp:Label ID="TotlaDeviceLicensesLabel" runat="server" /></p>
    </asp:WizardStep>
    <asp:WizardStep ID="InvalidLicenseFileStep" runat="server" StepType="Step" Title="Invalid license file">
      <p><asp:Label ID="Label8" runat="server" Text="The license file could not be imported." /></p>
      <p><asp:Label ID="Label9" runat="server" Text="Reason:" /></p>
      <p><asp:Label ID="InvalidLicenseFileLabel" runat="server" /></p>
      <p><asp:Label ID="Label11" runat="server" Text="Go back to select another file." /></p>
    </asp:WizardStep>
    <asp:WizardStep ID="FinishStep" runat="server" StepType="Complete" Title="Finished">
      <p><asp:Image ID="tickImage" runat="server" AlternateText="" /> <asp:Label ID="Label13" runat="server" Text="The license file was imported." /></p>
    </asp:WizardStep>
  </WizardSteps>
</asp:Wizard>
