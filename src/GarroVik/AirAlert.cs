/*
 * Wraps an NSAlert that is built either in one step by the constructor taking a title, buttons and
 * a message, or piece by piece through setters that create the alert the first time they need it.
 * Buttons are added in the order they are given, so a button's position decides which of the three
 * return codes it maps to. Icon settings reach the alert only once it exists.
 */
using System;
using AppKit;

namespace GarroVik
{
    public class AirAlert
    {
        public Action<nint> Action;

        /// <summary>
        /// These match NSAlert's return codes for the first, second and third button added.
        /// </summary>
        public static readonly nint DefaultButton = 1000;
        public static readonly nint AlternateButton = 1001;
        public static readonly nint OtherButton = 1002;

		#region property
		public bool IsUniquely { get; set; }

		public NSAlert Alert { get; set; }

        public NSWindow Window
        {
            get; set;
        }

		/// <summary>
		/// Ignored while no alert exists, so with the parameterless constructor, set a text before
		/// the icon.
		/// </summary>
		public NSImage Icon { set { if (Alert != null) { Alert.Icon = value; } } }

        /// <summary>
        /// Only true applies the warning image; false leaves the current icon unchanged.
        /// </summary>
        public bool IsWarn { set { if (value) { Icon = ResourcesHelper.GetImage("warn.png"); } } }

        /// <summary>
        /// For an alert built with the parameterless constructor: each setter creates the NSAlert
        /// when there is none yet. A button is added in the order the texts are set (OK first
        /// gives DefaultButton, Cancel then AlternateButton); an empty text adds none.
        /// </summary>
        public string MessageText { get { return Alert?.MessageText; } set { EnsureAlert().MessageText = value; } }
        public string InformativeText { get { return Alert?.InformativeText; } set { EnsureAlert().InformativeText = value; } }
        public string ButtonOkText { set { AddButton(value); } }
        public string ButtonCancelText { set { AddButton(value); } }

        /// <summary>
        /// Creates the alert once and applies the appearance only at creation, so later setters
        /// reuse the same alert.
        /// </summary>
        NSAlert EnsureAlert()
        {
            if (Alert == null)
            {
                Alert = new NSAlert();
                Alert.Window.UseAquaAppearnce();
            }
            return Alert;
        }

        void AddButton(string text)
        {
            var alert = EnsureAlert();
            if (!(text.IsEmpty()))
                alert.AddButton(text);
        }
        #endregion

        #region init
        public AirAlert()
        {

        }
        public AirAlert(string title, string defaultButton, string msg) : this(title, defaultButton, null, null, msg)
        {

        }
        public AirAlert(string title, string defaultButton, string alternateButton, string msg) : this(title, defaultButton, alternateButton, null, msg)
        {

        }
        public AirAlert(string title, string defaultButton, string alternateButton, string otherButton, string msg)
        {
            Alert = new NSAlert();
			Alert.Window.UseAquaAppearnce();
			if (title != null)
                Alert.MessageText = title;

            if (msg != null)
                Alert.InformativeText = msg;

            // Skipping an empty text moves the later buttons up: an empty default text with
            // alternate "Cancel" makes Cancel the first button, which returns DefaultButton
            // (1000).
            if (!(defaultButton.IsEmpty()))
                Alert.AddButton(defaultButton);

            if (!(alternateButton.IsEmpty()))
                Alert.AddButton(alternateButton);

            if (!(otherButton.IsEmpty()))
                Alert.AddButton(otherButton);

        }
        #endregion
    }
}
