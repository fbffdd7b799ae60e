/*
 * Sets the host main window's size, location and state through its wrapper and checks each of them
 * on the WinForms form that its handle names.
 */
using System.Drawing;
using System.Windows.Forms;
using NordaRia.Windows;
using Xunit;
using Application = NordaRia.ApplicationServices.Application;

namespace acad_bimtools.Tests.Host
{
    public class MainWindowTests
    {
        [Fact]
        public void MainWindowSizeLocationAndStateReachTheHostForm()
        {
            Window window = Application.MainWindow;
            Form form = (Form)Control.FromHandle(window.Handle);

            window.Size = new Size(640, 480);
            window.Location = new Point(30, 40);
            Assert.Equal(new Size(640, 480), form.Size);
            Assert.Equal(new Point(30, 40), form.Location);

            window.WindowState = Window.State.Maximized;
            Assert.Equal(FormWindowState.Maximized, form.WindowState);
            // Going back to Normal checks that the state follows every change rather than staying
            // maximized.
            window.WindowState = Window.State.Normal;
            Assert.Equal(FormWindowState.Normal, form.WindowState);
        }
    }
}
