/*
 * The validators declared in the test XPD: typing into the text box runs its ValidatorProxy, which
 * shows the error icon and joins the failing validators' messages, and ContainerValidatorProxy
 * finds the invalid field inside its container. A proxy set up as designer code does places its
 * icon once the controls are placed, and lets its display control go when disposed.
 */
using System.ComponentModel;
using System.Windows.Forms;
using FenriNor.Forms.Validation;
using Xunit;

namespace FenriNor.Forms.Tests
{
    public class ValidationTests
    {
        [Fact]
        public void AnInvalidFieldIsFlaggedByItsProxyAndItsContainer()
        {
            UiThread.Run(() =>
            {
                using (var host = new TestHost())
                {
                    var app = UiThread.Start(host, "Form");
                    var state = (TestState)app.ActiveStateManager.Current;
                    var box = (TextBox)state.Find("txtValue");
                    var proxy = (ValidatorProxy)state.Find("txtValue_ValidatorProxy");
                    var panel = (Control)state.Find("pnlInput");
                    var indicator = panel.Controls[0];

                    box.Text = "12a";
                    Assert.False(proxy.IsValid);
                    Assert.True(indicator.Visible);
                    Assert.Equal("Not a whole number.", proxy.ErrorMessage.Trim());
                    Assert.False(ContainerValidatorProxy.IsValid(panel));
                    Assert.False(ContainerValidatorProxy.IsValid(panel, ValidationDepth.ContainerOnly));
                    Assert.True(ContainerValidatorProxy.IsValid(host, ValidationDepth.ContainerOnly));

                    // The custom validator asks the controller, which refuses large numbers.
                    box.Text = "1000";
                    Assert.Equal("Too large.", proxy.ErrorMessage.Trim());

                    box.Text = "999";
                    Assert.True(proxy.IsValid);
                    Assert.False(indicator.Visible);
                    Assert.True(ContainerValidatorProxy.IsValid(panel));

                    // A disabled proxy passes whatever the text.
                    box.Text = "x";
                    proxy.Enabled = false;
                    ContainerValidatorProxy.Validate(panel);
                    Assert.True(ContainerValidatorProxy.IsValid(panel));
                    app.Exit();
                }
            });
        }

        [Fact]
        public void AProxySetUpAsDesignerCodeDoesPlacesItsIconAndLetsItsDisplayControlGo()
        {
            UiThread.Run(() =>
            {
                using (var panel = new Panel())
                {
                    var box = new TextBox();
                    var label = new Label();
                    var proxy = new ValidatorProxy();
                    ((ISupportInitialize)proxy).BeginInit();
                    proxy.ControlToValidate = box;
                    proxy.ControlToDisplay = label;
                    panel.Controls.Add(box);
                    panel.Controls.Add(label);
                    ((ISupportInitialize)proxy).EndInit();
                    Assert.Equal(3, panel.Controls.Count);

                    proxy.Dispose();
                    label.PerformLayout();
                }
            });
        }
    }
}
