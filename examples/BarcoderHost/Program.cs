/*
 * Does the web page's part for the client: creates the Barcoder ActiveX control (ProgramHost),
 * sets Server, UserName, Culture and SecureMode from the command line and shows it in a window,
 * whose load then starts the client.
 * Usage: BarcoderHost.exe server user-name [culture] [secure-mode]
 */
using System;
using System.Windows.Forms;
using Brareza.Barcoder;

namespace BarcoderHost
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            ProgramHost host = new ProgramHost();
            // The culture is set first, so the thread's UI culture and the client's texts agree.
            host.Culture = args.Length > 2 ? args[2] : "en-US";
            host.Server = args.Length > 0 ? args[0] : "";
            host.UserName = args.Length > 1 ? args[1] : "";
            host.SecureMode = args.Length > 3 && bool.Parse(args[3]);
            host.Dock = DockStyle.Fill;

            Form form = new Form();
            form.Text = Brareza.Barcoder.Program.Name;
            form.ClientSize = host.Size;
            // As on the page, the control is put in place once its window shows; its Load starts
            // the client.
            form.Shown += delegate { form.Controls.Add(host); };
            System.Windows.Forms.Application.Run(form);
        }
    }
}
