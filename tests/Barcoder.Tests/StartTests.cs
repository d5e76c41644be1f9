/*
 * The client's start from its host, as the example host (and the web page) joins it: a
 * ProgramHost with Server, UserName and Culture set, put in a shown form, whose Load calls
 * Program.Main. Without a valid framework licence the start ends in the licence error on the host
 * and the licence message box; without a user name it ends in the invalid-parameters message.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Brareza.Barcoder;
using Xunit;

namespace Barcoder.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Shows the host in a form on a UI thread of its own, closing (and naming) every message
        /// box the start opens, and returns the host's error text once the start is over.
        /// </summary>
        private static string Start(string server, string userName, List<string> boxes)
        {
            string error = null;
            Thread ui = new Thread(() =>
            {
                ProgramHost host = new ProgramHost();
                host.Culture = "en-US";
                host.Server = server;
                host.UserName = userName;

                Form form = new Form();
                System.Windows.Forms.Timer boxCloser = new System.Windows.Forms.Timer { Interval = 100 };
                boxCloser.Tick += delegate
                {
                    FormCollection open = System.Windows.Forms.Application.OpenForms;
                    for (int i = open.Count - 1; i >= 0; i--)
                        if (open[i] != form)
                        {
                            boxes.Add(open[i].Text);
                            open[i].Close();
                        }
                };
                boxCloser.Start();
                form.Shown += delegate
                {
                    form.Controls.Add(host);
                    Label label = (Label)host.Controls["lblErrorMsg"];
                    error = label.Visible ? label.Text : null;
                    form.Close();
                };
                System.Windows.Forms.Application.Run(form);
                boxCloser.Dispose();
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(ui.Join(60000));
            return error;
        }

        [Fact]
        public void StartWithoutLicenceShowsTheLicenceErrorAndItsMessageBox()
        {
            List<string> boxes = new List<string>();
            Assert.Equal("Licence Error:\nThis device could not be licensed. Contact your administrator.", Start("localhost", "tester", boxes));
            Assert.Equal(new[] { "Licence Error" }, boxes);
        }

        [Fact]
        public void StartWithoutUserNameShowsTheInvalidParametersMessage()
        {
            List<string> boxes = new List<string>();
            Assert.Equal("Error:\nThe server and the user name must both be given to start the application.", Start("localhost", " ", boxes));
            Assert.Empty(boxes);
        }
    }
}
