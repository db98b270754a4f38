/*
 * Runs a hidden form that owns a notification-area icon, changes its image to show a status and
 * passes clicks on to Program. Animate picks an icon for each status string; for "progress" it
 * starts a one-second timer whose ticks run on this form's thread and swap between two frames
 * until the next Animate call stops it. Notify shows a balloon tip. Clicks on the icon, the
 * balloon or the context menu send open, startup or exit commands through Program.
 */
using System;
using System.Drawing;
using System.Timers;
using System.Threading;
using System.Windows.Forms;
using ConnectTray.Properties;

using Timer = System.Timers.Timer;

namespace ConnectTray {
	public class SystemTrayIcon : Form {
		public delegate void AnimateDelegate(string aStatus, int aDuration);
		public delegate void NotifyDelegate(string aTitle, string aMessage, ToolTipIcon aType);
		public delegate void SetStartupDelegate(bool aStartup);

		private NotifyIcon	_icon;
		private Timer		_timer;
		/// <summary>
		/// True while the first syncing frame is shown; timer_Tick flips it on each tick.
		/// </summary>
		private bool		_onStep1;

		public SystemTrayIcon() {
			_timer = new Timer();
			_timer.Elapsed += new ElapsedEventHandler(timer_Tick);
			_timer.Interval = 1000;
			// Raises Elapsed on this form's thread, so timer_Tick can change the icon without a
			// cross-thread call.
			_timer.SynchronizingObject = this;

			_icon = CreateNotificationIcon();
			_icon.Visible = true;
			this.ShowInTaskbar = false;
			
			this.Load += new EventHandler(systemTrayIcon_Load);
		}
		
		protected override void Dispose(bool disposing) {
			if (disposing) {
				_timer.Dispose();
				_icon.Dispose();
			}
			base.Dispose(disposing);
		}

		private void systemTrayIcon_Load(object sender, EventArgs e) {
			// The hide is posted rather than done inside Load, so it runs after the form is shown
			// and leaves only the tray icon visible.
			this.BeginInvoke(new MethodInvoker(this.Hide));
		}

		public void Notify(string aTitle, string aMessage, ToolTipIcon aType) {
			// An empty message shows no balloon; the icon is hidden and shown again instead.
			if (aMessage == "") {
				_icon.Visible = false;
				_icon.Visible = true;
				return;
			}
			_icon.ShowBalloonTip(10000, aTitle, aMessage, aType);
		}

		public void Animate(string aStatus, int aDuration) {
			// Stopping first ends any running animation, so only "progress" leaves the timer
			// running. An unmatched status leaves the icon as it was.
			_timer.Stop();
			switch (aStatus) {
			case "success":
				_icon.Icon = Resources.connect_tray_syncing_2;
				break;
			case "progress":
				_icon.Icon = Resources.connect_tray_syncing_1;
				_onStep1 = true;
				_timer.Start();
				break;
			case "failure":
				_icon.Icon = Resources.connect_tray_syncing_2;
				break;
			case "none":
				_icon.Icon = Resources.connect_tray_inactive;
				break;
			}
		}

		public void SetStartup(bool aStartup) {
			// Index 1 is "Start at login", the second item added in CreateNotificationIcon;
			// reordering the menu breaks this line.
			_icon.ContextMenu.MenuItems[1].Checked = aStartup;
		}

		private void timer_Tick(object sender, EventArgs e) {
			// Drops a tick that was already queued when Animate stopped the timer, so it cannot
			// overwrite the icon that was just set.
			if (!_timer.Enabled) {
				return;
			}
			if (_onStep1) {
				_icon.Icon = Resources.connect_tray_syncing_2;
			} else {
				_icon.Icon = Resources.connect_tray_syncing_1;
			}
			_onStep1 = !_onStep1;
		}

		private NotifyIcon CreateNotificationIcon() {
			NotifyIcon icon = new NotifyIcon();
			icon.Icon = Resources.connect_tray_inactive;
			icon.Text = "Quabenor Connect";
			icon.MouseClick += new MouseEventHandler(icon_MouseClick);
			icon.BalloonTipClicked += new EventHandler(icon_BalloonTipClicked);
			icon.BalloonTipClosed += new EventHandler(icon_BalloonTipClosed);
			ContextMenu cm = new ContextMenu();
			MenuItem mi = new MenuItem();
			mi.Index = 0;
			mi.Text = "Open Quabenor Connect";
			mi.Click += new EventHandler(openMenuItem_Click);
			cm.MenuItems.Add(mi);
			mi = new MenuItem();
			mi.Index = 1;
			mi.Text = "Start at login";
			mi.Click += new EventHandler(startupMenuItem_Click);
			cm.MenuItems.Add(mi);
			mi = new MenuItem();
			mi.Index = 2;
			mi.Text = "Exit";
			mi.Click += new EventHandler(exitMenuItem_Click);
			cm.MenuItems.Add(mi);
			icon.ContextMenu = cm;
			return icon;
		}

		private void icon_MouseClick(object sender, MouseEventArgs e) {
			if (e.Button == MouseButtons.Left) {
				Program.SendConnectOpenCommand();
			}
		}

		private void icon_BalloonTipClicked(object sender, EventArgs e) {
			Program.SendConnectOpenCommand();
		}

		private void icon_BalloonTipClosed(object sender, EventArgs e) {
			_icon.Visible = true;
		}

		private void openMenuItem_Click(object sender, EventArgs e) {
			Program.SendConnectOpenCommand();
		}

		private void startupMenuItem_Click(object sender, EventArgs e) {
			// The check is toggled first, so Program receives the state the menu now shows.
			_icon.ContextMenu.MenuItems[1].Checked = !_icon.ContextMenu.MenuItems[1].Checked;
			Program.SendConnectStartupCommand(_icon.ContextMenu.MenuItems[1].Checked);
		}

		private void exitMenuItem_Click(object sender, EventArgs e) {
			Program.SendConnectExitCommand();
		}
	}
}
