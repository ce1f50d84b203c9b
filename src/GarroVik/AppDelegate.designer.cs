using Foundation;

namespace GarroVik
{
	[Register("AppDelegate")]
	partial class AppDelegate
	{
		[Outlet]
		AppKit.NSMenu mainMenu { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuGarroVik { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuChangeAcct { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuEdit { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuHelp { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuShowHelp { get; set; }

		[Outlet]
		AppKit.NSMenuItem mnuWindow { get; set; }

		void ReleaseDesignerOutlets()
		{
			if (mainMenu != null)
			{
				mainMenu.Dispose();
				mainMenu = null;
			}

			if (mnuGarroVik != null)
			{
				mnuGarroVik.Dispose();
				mnuGarroVik = null;
			}

			if (mnuChangeAcct != null)
			{
				mnuChangeAcct.Dispose();
				mnuChangeAcct = null;
			}

			if (mnuEdit != null)
			{
				mnuEdit.Dispose();
				mnuEdit = null;
			}

			if (mnuHelp != null)
			{
				mnuHelp.Dispose();
				mnuHelp = null;
			}

			if (mnuShowHelp != null)
			{
				mnuShowHelp.Dispose();
				mnuShowHelp = null;
			}

			if (mnuWindow != null)
			{
				mnuWindow.Dispose();
				mnuWindow = null;
			}
		}
	}
}
