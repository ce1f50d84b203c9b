/*
 * Builds and shows an NSAlert in the style of a WinForms message box. The Show overloads fill in
 * defaults and all funnel into ShowCore, which runs the alert code on the main thread and returns
 * a DialogResult. SetMsgBoxStyle maps the icon to an alert style. AddButton adds buttons in a
 * fixed order for each button style and returns the matching results, so position i in that list
 * is the result of the i-th button added.
 */
using System;
using System.Collections.Generic;
using AppKit;
using ObjCRuntime;
using Foundation;

namespace System.Windows.Forms
{
    public partial class MessageBox
    {
        static MessageBox() {

        }

        /// <summary>
        /// Only Error and Exclamation get their own styles. Every other icon becomes Informational,
        /// including the Asterisk that the Show overloads pass by default.
        /// </summary>
        private static void SetMsgBoxStyle(NSAlert msgBox, MessageBoxIcon icon) {
            switch (icon) {
                case MessageBoxIcon.Error:
                    msgBox.AlertStyle = NSAlertStyle.Critical;
                    break;
                case MessageBoxIcon.Exclamation:
                    msgBox.AlertStyle = NSAlertStyle.Warning;
                    break;
                default:
                    msgBox.AlertStyle = NSAlertStyle.Informational;
                    break;
            }
        }

        private static List<DialogResult> AddButton(NSAlert msgBox, MessageBoxButtons BtnStyle, string[] arrBtnText) {
            #region determine behavior
            // The order of entries here decides both the order in which buttons are added and
            // which DialogResult each button stands for.
            List<DialogResult> _listBehavior = new List<DialogResult>();
            switch (BtnStyle) {
                case MessageBoxButtons.OK:
                    _listBehavior.Add(DialogResult.OK);
                    break;
                case MessageBoxButtons.OKCancel:
                    _listBehavior.Add(DialogResult.OK);
                    _listBehavior.Add(DialogResult.Cancel);
                    break;
                case MessageBoxButtons.YesNo:
                    _listBehavior.Add(DialogResult.Yes);
                    _listBehavior.Add(DialogResult.No);
                    break;
                case MessageBoxButtons.YesNoCancel:
                    _listBehavior.Add(DialogResult.Yes);
                    _listBehavior.Add(DialogResult.No);
                    _listBehavior.Add(DialogResult.Cancel);
                    break;
                case MessageBoxButtons.RetryCancel:
                    _listBehavior.Add(DialogResult.Retry);
                    _listBehavior.Add(DialogResult.Cancel);
                    break;
                case MessageBoxButtons.AbortRetryIgnore:
                    _listBehavior.Add(DialogResult.Abort);
                    _listBehavior.Add(DialogResult.Retry);
                    _listBehavior.Add(DialogResult.Ignore);
                    break;
                // A style not listed here adds no buttons and returns an empty list.
                default:
                    break;
            }
            #endregion
            
            int index = 0;
            foreach (DialogResult item in _listBehavior) {
                string _sBtnText = string.Empty;
                // Custom captions are matched by position. A null array, a too-short array, or a
                // null or empty entry falls back to the enum name. For example, YesNoCancel with
                // {"Save", ""} adds "Save", "No" and "Cancel".
                if (arrBtnText != null && index < arrBtnText.Length) {
                    _sBtnText = arrBtnText[index];
                } else {
                    _sBtnText = item.ToString();
                }
                if (string.IsNullOrEmpty(_sBtnText)) {
                    _sBtnText = item.ToString();
                }
            
                msgBox.AddButton(_sBtnText);
                index++;
            }

            return _listBehavior;
        }

        public static DialogResult ShowCore(object owner, string msgText,
            string caption,MessageBoxButtons buttonStyle,
            MessageBoxIcon iconStyle, string[] arrButtonText = null,
            NSImage iconImage = null, MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1) {
            #region get result
            // _result starts as None and is handed to ShowAlert by reference. Off the main thread,
            // the value returned is whatever _result holds after the main-thread call.
            DialogResult _result = DialogResult.None;

            if (!NSThread.IsMain) {
                // InvokeOnMainThread waits for the delegate to finish, so _result is read only
                // after ShowAlert has run.
                NSBundle.MainBundle.InvokeOnMainThread(() => {
                    ShowAlert(owner, msgText, caption, buttonStyle,
                        iconStyle, ref _result, arrButtonText,
                        iconImage, defaultButton);
                });
            } else {
                // On the main thread, ShowAlert's return value is used directly instead of
                // _result.
                return ShowAlert(owner, msgText, caption, buttonStyle,
                    iconStyle, ref _result, arrButtonText,
                    iconImage, defaultButton);
            }
            #endregion

            return _result;
        }

        /// <summary>
        /// The shorter overloads pass an empty caption, OK buttons and the Asterisk icon. Those
        /// without an owner parameter pass null.
        /// </summary>
        public static DialogResult Show(string msgText) {
            return ShowCore(null, msgText, String.Empty, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        public static DialogResult Show(object owner, string msgText)
        {
            return ShowCore(owner, msgText, String.Empty, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        public static DialogResult Show(string msgText, string caption) {
            return ShowCore(null, msgText, caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        public static DialogResult Show(object owner, string msgText, string caption) {
            return ShowCore(owner, msgText, caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        public static DialogResult Show(string msgText, string caption, MessageBoxButtons buttonSytle) {
            return ShowCore
                (null, msgText, caption,
                buttonSytle, MessageBoxIcon.Asterisk);
        }

        public static DialogResult Show(object owner, string msgText, string caption, MessageBoxButtons buttonSytle) {
            return ShowCore
                (owner, msgText, caption,
                buttonSytle, MessageBoxIcon.Asterisk);
        }

        public static DialogResult Show(string msgText, string caption, MessageBoxButtons buttonSytle, MessageBoxIcon iconStyle) {
            return ShowCore
                (null, msgText, caption, buttonSytle, iconStyle);
        }

        public static DialogResult Show(object owner, string msgText, string caption, MessageBoxButtons buttonSytle, MessageBoxIcon iconStyle) {
            return ShowCore
                (owner, msgText, caption,
                buttonSytle, iconStyle);
        }


        /// <summary>
        /// Button texts are matched in the order AddButton uses for the chosen style, for example
        /// Abort, Retry, Ignore.
        /// </summary>
        public static DialogResult Show(string msgText, string caption, 
            MessageBoxButtons buttonSytle, MessageBoxIcon iconStyle, string[] arrButtonText) {
            return ShowCore
                (null, msgText, caption,
                buttonSytle, iconStyle, arrButtonText);
        }

        public static DialogResult Show(object owner, string msgText, string caption,
            MessageBoxButtons buttonSytle, MessageBoxIcon iconStyle, string[] arrButtonText) {
            return ShowCore
                (owner, msgText, caption,
                buttonSytle, iconStyle, arrButtonText);
        }
    }
}
