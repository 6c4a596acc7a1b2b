/*
 * Runs two Windows Forms pieces under a virtual display: the step counter of the wait dialog and
 * the text shown by the about box.
 */
using System.Linq;
using System.Windows.Forms;
using CyvaRia;
using Xunit;

namespace Tests.CyvaRia
{
    // Run inside xvfb-run
    public class FormsTests
    {
        [Fact]
        public void WaitDialogStepsFromTheCallersThread()
        {
            var wait = new Wait(10, false);
            // Step gives -1 whenever the dialog is not running, both before Start and after Stop.
            Assert.Equal(-1, wait.Step());
            wait.Start();
            Assert.Equal(1, wait.Step());
            wait++;
            Assert.Equal(3, wait.Step());
            wait.Stop();
            Assert.Equal(-1, wait.Step());
        }

        [Fact]
        public void AboutBoxShowsTheVersion()
        {
            using (var about = new AboutBox())
            {
                about.Show();
                // DoEvents lets the form handle its pending messages, so its controls exist and
                // hold their text before they are inspected.
                Application.DoEvents();
                Assert.Contains(about.Controls.Cast<Control>(), c => c.Text == Misc.AppAboutTxt);
                about.Close();
            }
        }
    }
}
