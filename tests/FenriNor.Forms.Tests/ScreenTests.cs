/*
 * The test XPD rendered by the framework's own renderer: the controller is created and entered,
 * the controls are built, bound, styled and wired to it; moving between screens gives each state
 * the reason its code tests, and UILayoutCompleted waits for the message loop; an exit that the
 * lower of two screens refuses leaves it in use.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using FenriNor.Application;
using Xunit;
using static FenriNor.Forms.Tests.TestState;

namespace FenriNor.Forms.Tests
{
    public class ScreenTests
    {
        [Fact]
        public void TheScreenIsRenderedBoundAndWiredToItsController()
        {
            UiThread.Run(() =>
            {
                using (var host = new TestHost())
                {
                    var app = UiThread.Start(host, "Form");
                    var state = (TestState)app.ActiveStateManager.Current;
                    Assert.Equal(new[] { Move("Form", "enter", StateTransitionReason.Forward), "Form instantiated" }, Log);

                    var label = (Label)state.Find("lblPrompt");
                    var box = (TextBox)state.Find("txtValue");
                    var button = (Button)state.Find("btnGo");
                    Assert.Equal("Enter a whole number:", label.Text);
                    Assert.Same(state.Find("pnlInput"), box.Parent);
                    Assert.True(button.Top > box.Parent.Bottom && label.Bottom <= box.Parent.Top);

                    // The style sheet gives the label its Title font and colour, and the element's
                    // own Width wins over the style's.
                    Assert.Equal(Color.Navy, label.ForeColor);
                    Assert.True(label.Font.Bold);
                    Assert.Equal(120, box.Width);
                    Assert.Equal(Color.White, box.BackColor);

                    Assert.Equal("42", box.Text);
                    box.Text = "7";
                    Assert.Equal("7", state.Value);

                    button.PerformClick();
                    Assert.True(state.Clicked);
                    app.Exit();
                }
            });
        }

        [Fact]
        public void MovesGiveTheStatesTheirReasonsAndLayoutRunsFromTheQueue()
        {
            UiThread.Run(() =>
            {
                using (var host = new TestHost())
                {
                    var app = UiThread.Start(host, "Second");
                    var manager = app.ActiveStateManager;
                    Assert.DoesNotContain("Second laid out", Log);
                    System.Windows.Forms.Application.DoEvents();
                    Assert.Contains("Second laid out", Log);

                    manager.Enter("Third");
                    manager.Enter("Form");
                    System.Windows.Forms.Application.DoEvents();
                    Log.Clear();
                    manager.ReturnTo("Second");
                    System.Windows.Forms.Application.DoEvents();
                    Assert.Equal(new[] {
                        Move("Form", "leave", StateTransitionReason.Backward),
                        Move("Third", "leave", StateTransitionReason.ReturnTo),
                        Move("Second", "enter", StateTransitionReason.Return),
                        "Second instantiated", "Second laid out" }, Log);

                    manager.Enter("Third");
                    Log.Clear();
                    manager.Return();
                    manager.Enter("Third");
                    manager.ReturnHome();
                    manager.Exit();
                    Assert.Equal(new[] {
                        Move("Third", "leave", StateTransitionReason.BackButton),
                        Move("Second", "enter", StateTransitionReason.Resume), "Second instantiated",
                        Move("Second", "leave", StateTransitionReason.Forward),
                        Move("Third", "enter", StateTransitionReason.Forward), "Third instantiated",
                        Move("Third", "leave", StateTransitionReason.Return),
                        Move("Second", "enter", StateTransitionReason.Resume), "Second instantiated",
                        Move("Second", "leave", StateTransitionReason.Exiting) }, Log);
                }
            });
        }

        [Fact]
        public void AnExitThatTheLowerScreenRefusesLeavesItInUse()
        {
            UiThread.Run(() =>
            {
                using (var host = new TestHost())
                {
                    var app = UiThread.Start(host, "Form");
                    bool exited = true;
                    // The second screen runs until its display closes, so the exit comes from its
                    // message loop, as a menu's would.
                    host.BeginInvoke((System.Action)(() => { Refusing = "Form"; exited = app.Exit(); }));
                    app.Run("Second");
                    Refusing = null;

                    Assert.False(exited);
                    Assert.True(host.Controls.OfType<Display>().Single().Enabled);
                    Assert.True(app.Exit());
                }
            });
        }
    }
}
