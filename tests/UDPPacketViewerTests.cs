/*
 * Tests UDPPacketViewer. Values passed to Update stay out of the grid until Show is clicked, and
 * then each name has one row with its latest value and validity. Clear empties both the grid and
 * what a later Show would list. The second part opens the viewer through ShowChannelViewer and
 * checks that a value received over UDP appears in it.
 */
using System.Windows.Forms;
using Torrimex.Obdatra.Common;
using Xunit;

namespace Torrimex.Obdatra.UDPChannelDataListener.Tests
{
    public class UDPPacketViewerTests
    {
        /// <summary>
        /// Only the form's top-level controls are searched, and null comes back when none is of
        /// type T with the given text.
        /// </summary>
        private static T Find<T>(Form form, string text = null) where T : Control
        {
            foreach (Control control in form.Controls)
                if (control is T && (text == null || control.Text == text))
                    return (T)control;
            return null;
        }

        private static string Rows(Form viewer)
        {
            string rows = "";
            // Each row becomes "validity name=value;" from its first three cells, so Depth,
            // updated twice, shows once as "True Depth=13;".
            foreach (DataGridViewRow row in Find<DataGridView>(viewer).Rows)
                rows += string.Format("{0} {1}={2};", row.Cells[0].Value, row.Cells[1].Value, row.Cells[2].Value);
            return rows;
        }

        [Fact]
        public void ViewerListsValuesOnShowAndEmptiesOnClear()
        {
            using (UDPPacketViewer viewer = new UDPPacketViewer())
            {
                viewer.Show();
                viewer.Update(new UDPStateVariableData("Depth", "12", UDPStateVariableState.NotValid));
                viewer.Update(new UDPStateVariableData("Depth", "13", UDPStateVariableState.Valid));
                viewer.Update(new UDPStateVariableData("Heading", "", UDPStateVariableState.NotValid));
                Assert.Equal("", Rows(viewer));

                Find<Button>(viewer, "Show").PerformClick();
                Assert.Equal("True Depth=13;False Heading=;", Rows(viewer));

                Find<Button>(viewer, "Clear").PerformClick();
                Assert.Equal("", Rows(viewer));
                Find<Button>(viewer, "Show").PerformClick();
                Assert.Equal("", Rows(viewer));
            }

            UDPChannelDataListener.Instance.ShowChannelViewer = true;
            try
            {
                UDPPacketViewer open = null;
                // The last UDPPacketViewer among the open forms is taken, and the finally turns
                // ShowChannelViewer back off.
                foreach (Form form in Application.OpenForms)
                    open = (form as UDPPacketViewer) ?? open;
                Recorder recorder = new Recorder();
                UDPChannelDataListenerFacade.Subscribe(recorder, "Viewed");
                recorder.SendUntil(AppSettingsHelper.UDPChannelDataListenerMulticastPort,
                    Udp.NavBridge("<name>Viewed</name><value>7</value><valid>1</valid>"), "Viewed");

                Find<Button>(open, "Show").PerformClick();
                Assert.Contains("True Viewed=7;", Rows(open));
            }
            finally
            {
                UDPChannelDataListener.Instance.ShowChannelViewer = false;
            }
        }
    }
}
