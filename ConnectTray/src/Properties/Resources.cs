using System.Drawing;
using System.IO;

namespace ConnectTray.Properties {
	// The tray's icons, embedded in its assembly. The art is missing: the .ico files beside this
	// are plain placeholders, one flat colour each.
	internal static class Resources {
		internal static Icon connect_tray_inactive {
			get { return Load("connect_tray_inactive"); }
		}

		internal static Icon connect_tray_syncing_1 {
			get { return Load("connect_tray_syncing_1"); }
		}

		internal static Icon connect_tray_syncing_2 {
			get { return Load("connect_tray_syncing_2"); }
		}

		private static Icon Load(string aName) {
			using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("ConnectTray.Properties." + aName + ".ico")) {
				return new Icon(stream);
			}
		}
	}
}
