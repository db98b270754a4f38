using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ConnectTray;
using Xunit;

namespace Tests
{
    /// <summary>Debian's trayer as the tray host, which the icons dock into, as on a desktop.</summary>
    public sealed class TrayHost : System.IDisposable
    {
        private readonly System.Diagnostics.Process trayer = System.Diagnostics.Process.Start("trayer", "--edge top --align right");

        public TrayHost()
        {
            Thread.Sleep(1000);
        }

        public void Dispose()
        {
            trayer.Kill();
        }
    }

    public class TrayTests : IClassFixture<TrayHost>
    {
        private const string Exe = "ConnectTray.exe";

        private static NotifyIcon IconOf(SystemTrayIcon tray)
        {
            return (NotifyIcon)typeof(SystemTrayIcon).GetField("_icon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tray);
        }

        private static Color ColorOf(NotifyIcon icon)
        {
            return icon.Icon.ToBitmap().GetPixel(8, 8);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ExitOrTheEndOfStdinEndsTheTray(bool sendExit)
        {
            using (TestHome home = new TestHome())
            using (HelperProcess tray = new HelperProcess(Exe, home))
            {
                if (sendExit)
                    tray.Send("<connectorcomm><request><exit/></request></connectorcomm>");
                else
                    tray.CloseInput();
                Assert.True(tray.ExitsCleanly());
            }
        }

        [Fact]
        public void RunStartsTheCommand()
        {
            using (TestHome home = new TestHome())
            using (HelperProcess tray = new HelperProcess(Exe, home))
            {
                string script = Path.Combine(home.Root, "run.sh");
                string mark = Path.Combine(home.Root, "ran");
                File.WriteAllText(script, "#!/bin/sh\ntouch '" + mark + "'\n");
                System.Diagnostics.Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
                tray.Send("<connectorcomm><request><run><command>" + script + "</command></run></request></connectorcomm>");
                for (int i = 0; i < 100 && !File.Exists(mark); i++)
                    Thread.Sleep(100);
                Assert.True(File.Exists(mark));
            }
        }

        [Fact]
        public void TheShownFormIsHiddenOnceItsPostedMessagesHaveRun()
        {
            using (SystemTrayIcon tray = new SystemTrayIcon())
            {
                tray.Show();
                Application.DoEvents();
                Assert.False(tray.Visible);
            }
        }

        [Fact]
        public void SetStartupChecksTheStartAtLoginItemAndItsClickTogglesIt()
        {
            using (SystemTrayIcon tray = new SystemTrayIcon())
            {
                MenuItem item = IconOf(tray).ContextMenu.MenuItems[1];
                tray.SetStartup(true);
                Assert.True(item.Checked);
                item.PerformClick();
                Assert.False(item.Checked);
            }
        }

        [Fact]
        public void AnimateProgressAlternatesTheSyncingIconsUntilNone()
        {
            using (SystemTrayIcon tray = new SystemTrayIcon())
            {
                NotifyIcon icon = IconOf(tray);
                Color inactive = ColorOf(icon);
                tray.Animate("progress", 0);
                Color first = ColorOf(icon);
                Thread.Sleep(1500);
                Color second = ColorOf(icon);
                Assert.NotEqual(inactive, first);
                Assert.NotEqual(first, second);
                tray.Animate("none", 0);
                Thread.Sleep(1500);
                Assert.Equal(inactive, ColorOf(icon));
            }
        }
    }
}
