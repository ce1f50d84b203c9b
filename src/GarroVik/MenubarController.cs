/*
 * Manages one menu bar status item and the message bubble that opens from it. ShowStatus creates
 * the status item and its StatusItemView once. RemoveStatus takes the item off the status bar and
 * clears the view reference, so a later ShowStatus can build it again. Each ShowAirBubble overload
 * closes any open bubble before opening a new one on the current view, so the field tracks one
 * bubble at a time. HasActionIcon forwards to the view, so ShowStatus must run before it is used.
 */
using System;
using AppKit;
using Foundation;

namespace GarroVik
{
	/// <summary>
	/// Menubar controller.
	/// </summary>
	public class MenubarController
	{
        #region Private Variables
        private StatusItemView _statusItemView;
        /// <summary>
        /// Holds the most recent bubble. Close is called on it but the field is not cleared, so it
        /// can still refer to a closed controller.
        /// </summary>
        ShowLoginController _showbubble;
        #endregion

        #region Computed Properties
        /// <summary>
        /// Gets or sets the status item view.
        /// </summary>
        /// <value>The status item view.</value>
        public StatusItemView StatusItemView
		{
			get{ return this._statusItemView;}
			set{this._statusItemView = value;}
		}
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="GarroVik.MenubarController"/> class.
        /// </summary>
        public MenubarController()
        {	

		}
		#endregion

		#region Public Methods
		public void ShowStatus(AirSocket socket,bool firstRun)
        {
			// Later calls do nothing until RemoveStatus clears the view, so their socket argument
			// is ignored.
			if (_statusItemView != null) {
				return;
			}
            
			var statusItem = NSStatusBar.SystemStatusBar.CreateStatusItem(NSStatusItemLength.Square);
            _statusItemView = new StatusItemView (statusItem, socket);
            _statusItemView.HasDisturb = AirConfig.ShareInstance.IsDoNotDisburb;
            // Accepts drags of file names onto the status item's view.
            _statusItemView.RegisterForDraggedTypes (new []{ NSPasteboard.NSFilenamesType.ToString () });
            _statusItemView.Image = ResourcesHelper.GetImage("menuBar_aridroid_normal.png");
            _statusItemView.AlternateImage = ResourcesHelper.GetImage("menuBar_aridroid_white.png");
            // The view is attached last, after its images, drag types and do-not-disturb state are
            // set.
            statusItem.View = _statusItemView;
        }

        public void ShowAirBubble(string msg)
        {
            if (_showbubble != null)
                _showbubble.Close();
            // The bubble is anchored to the current view, which is null before ShowStatus or after
            // RemoveStatus.
            _showbubble = new ShowLoginController(_statusItemView);
            _showbubble.OpenPanel(msg);
        }

        public void ShowAirBubble(string msg, int timing)
        {
            if (_showbubble != null)
                _showbubble.Close();
            _showbubble = new ShowLoginController(_statusItemView);
            _showbubble.OpenPanel(msg, timing);
        }

        public void ShowAirBubble(string msg, int timing, EventHandler callBack)
        {
            if (_showbubble != null)
                _showbubble.Close();
            _showbubble = new ShowLoginController(_statusItemView);
            _showbubble.OpenPanel(msg, timing, callBack);
        }

        /// <summary>
        /// Removes the status.
        /// </summary>
        public void RemoveStatus()
		{
			if (this._statusItemView == null) {
				return;
			}
            this.removeStatus();
    }
		#endregion

		#region Private Methods
		/// <summary>
		/// Removes the status.
		/// </summary>
		void removeStatus()
		{
            try
            {
                if (_statusItemView != null)
                {
                    if (_statusItemView.StatusItem != null)
                    {
                        // The view is marked as disposed before its status item is removed from
                        // the bar and released.
                        _statusItemView.IsDispose = true;
                        _statusItemView.StatusItem.StatusBar.RemoveStatusItem(_statusItemView.StatusItem);
                        _statusItemView.StatusItem.DangerousRelease();
                    }
                    _statusItemView = null;
                }
                // Also clears the property on the application delegate's controller. When that
                // controller is this instance, it is the same field that was just set to null.
                var appDelege = (NSApplication.SharedApplication.Delegate as AppDelegate);
                if (appDelege.MenubarController != null)
                {
                    appDelege.MenubarController.StatusItemView = null;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown. If one happens before the field is nulled,
                // the view reference stays set.
                Log.Warning(ex, "MenubarController.removeStatus");
            }
        }
		#endregion

		#region Computed Properties

		public bool HasActionIcon
		{
			// Throws NullReferenceException when no view exists.
			get{ return _statusItemView.IsHighlighted; }
			set{ _statusItemView.IsHighlighted = value; }
		}

		#endregion
	}
};
