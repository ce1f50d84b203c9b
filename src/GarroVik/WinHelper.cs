/*
 * Static AppKit helpers for a macOS app. The Set…Guid methods fill tbDrawItemsImage panes with
 * DrawControl items (images, text, link text and keyed buttons) for states such as loading, load
 * failure, missing authorization and no bound device. The Show… methods build AirAlert dialogs
 * from localized strings or from server JSON and show them through the AirSocket.ShareInstance
 * singleton. Other members slide views and windows with Core Animation, build NSMenus from arrays
 * or '|'-separated strings, fetch and download device avatars on a named ThreadManager thread,
 * style NSTextViews, and lay out a warning bar. Apart from those singletons, the methods share no
 * state and need no call order.
 */
using System;
using System.IO;
using System.Collections.Generic;
using AppKit;
using Foundation;
using CoreAnimation;
using Newtonsoft.Json.Linq;
using System.Threading;
using SeldeVia;
using CoreGraphics;
using ObjCRuntime;
using Newtonsoft.Json;
using Serilog;

namespace GarroVik
{
	public class WinHelper
	{
		/// <summary>
		/// Passed unchanged to each tbDeviceMenuItemView built by GetSelectDevicePopupMenu. None is
		/// 0, so a default value of this enum means no specific popup type.
		/// </summary>
		public enum SelectDevicePopupMenuTypeEnum
		{
			None = 0,
			Notify = 1,
			SMS = 2,
			Call = 3,
		}

		/// <summary>
		/// Tracking-area flags: report mouse enter, exit and move events, stay active whether or
		/// not the app is frontmost, and follow the view's visible rect, so the area's own rect
		/// need not be updated on resize.
		/// </summary>
		public const NSTrackingAreaOptions TrackingAreaOptions = NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveInActiveApp | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect;

		/// <summary>
		/// Left pane: lock image, prompt and a green retry button. Right pane: title, prompt,
		/// image, then an optional round retry button and an optional "view detail" item. Either
		/// pane may be null, and that side is then skipped. Both retry buttons use key "reload",
		/// the same key as the retry buttons in the other guide setters here.
		/// </summary>
		public static void SetDeviceNoRemoteAccess(tbDrawItemsImage leftCtrl, string leftPrompt, string leftImageName, tbDrawItemsImage rightCtrl, string rightTitle, string rightPrompt, string rightImageName, bool allowRightRetryButton = false, string viewdetailButton = "")
		{
			if (leftCtrl != null)
			{
				leftCtrl.Reset();
				leftCtrl.DrawItems.Add(new DrawControl
				{
					DrawType = DrawControlTypeEnum.Image,
					Content = ResourcesHelper.GetImage("locked-icon.png")
				});
				leftCtrl.DrawItems.Add(new DrawControl
				{
					DrawType = DrawControlTypeEnum.Text,
					LeftMargin = 18,
					RightMargin = 18,
					Content = leftPrompt,
					Alignment = NSTextAlignment.Center
				});
				leftCtrl.DrawItems.Add(new DrawControl
				{
					DrawType = DrawControlTypeEnum.Button,
					Content = ResourcesHelper.GetString("Common_Retry"),
					ButtonKey = "reload",
					TextColor = ThemeColor.White,
					TextFont = ThemeFont.SystemFontRegular,
					ButtonBackground = ResourcesHelper.GetImage("Button_Normal_Green.png"),
                    TopMargin = 30
				});
				// The left pane only gets NeedsDisplay; RebindCursor is called on the right pane
				// alone, after its items are in place.
				leftCtrl.NeedsDisplay = true;
			}

			if (rightCtrl != null)
			{
				rightCtrl.Reset();
				rightCtrl.DrawItems.Add(new DrawControl
				{
					DrawType = DrawControlTypeEnum.Text,
                    Content = rightTitle,
					Alignment = NSTextAlignment.Left,
					LeftMargin = 76,
					RightMargin = 76,
					TopMargin = 15,
					TextFont = ThemeFont.SystemFontOfSize(16),
					TextColor = ThemeColor.Black
				});

				rightCtrl.DrawItems.Add(new DrawControl
				{
					DrawType = DrawControlTypeEnum.Text,
					Content = rightPrompt,
					Alignment = NSTextAlignment.Left,
					LeftMargin = 76,
					RightMargin = 76,
					TopMargin = 15,
					TextColor = ThemeColor.DarkGray
				});
				// Marked as a reference-margin item with a reference width of 60, unlike the two
				// text items above it, which use fixed 76-point side margins.
				rightCtrl.DrawItems.Add(new DrawControl
				{
					DrawType = DrawControlTypeEnum.Image,
					Content = ResourcesHelper.GetImage(rightImageName),
					IsReferenceMargin = true,
					ReferenceMarginWidth = 60,
					TopMargin = 15
				});

				// Only when allowRightRetryButton is set. This retry uses a three-part stretchable
				// background (split "12,0,12,0") rather than the left pane's plain green image.
				if (allowRightRetryButton)
				{
					rightCtrl.DrawItems.Add(new DrawControl
					{
						DrawType = DrawControlTypeEnum.Button,
						Content = ResourcesHelper.GetString("Common_Retry"),
						ButtonKey = "reload",
						TextColor = ThemeColor.LightBlueColor,
						TextFont = ThemeFont.SystemFontRegular,
						ButtonBackground = NSImageExtension.LocalImage("Button_Round_Normal"),
						ButtonWidthSeparated = 80,
						ButtonHeightSeparated = 6,
						ButtonSplit = "12,0,12,0",
						ButtonBackgroundStyle = DrawControlButtonBackgroundStyle.ThreePart,
						TopMargin = 30,
						LeftMargin = 0
					});
				}

				// With the default empty string, no detail item is added.
				if (viewdetailButton.IsNotEmpty())
				{
					// The text is treated as markup only if it contains both '<' and '>'; a string
					// with just one of them falls through to the plain underlined button below.
					if (viewdetailButton.IndexOf("<", StringComparison.OrdinalIgnoreCase) >= 0 && viewdetailButton.IndexOf(">", StringComparison.OrdinalIgnoreCase) >= 0)
					{
						// The parsed nodes are attached to the item, and the first node's Value
						// becomes the visible text, so the markup must produce at least one node.
						List<LinkNode> linknodes = viewdetailButton.ToLinkNodes();

						rightCtrl.DrawItems.Add(new DrawControl
						{
							DrawType = DrawControlTypeEnum.Text,
							Content = linknodes[0].Value,
							Alignment = NSTextAlignment.Left,
							LeftMargin = 76,
							RightMargin = 76,
							TopMargin = 20,
							LinkNodes = linknodes,
							TextColor = ThemeColor.DarkGray
						});
					}
					else
					{
						// Plain text becomes a link-coloured, underlined button with key "view".
						rightCtrl.DrawItems.Add(new DrawControl
						{
							DrawType = DrawControlTypeEnum.Button,
							Content = viewdetailButton,
							ButtonKey = "view",
							TextColor = ThemeColor.LinkUrlColor,
							TextFont = ThemeFont.SystemFontRegular,
							HasUnderLine = true,
                            TopMargin = 20,
							LeftMargin = 0
						});
					}
				}

				rightCtrl.NeedsDisplay = true;
				// RebindCursor runs after the items are added.
				rightCtrl.RebindCursor();
			}
		}

		/// <summary>
		/// Localized expiry tip. The product name is chosen by mode_type: the remote-support title
		/// when it matches AirHelper.RS_Mode_Type, otherwise the main business name. That name plus
		/// a newline fills the tip's format placeholder. The alert is shown at once and also
		/// returned to the caller.
		/// </summary>
		public static AirAlert ShowAccountOverdue(string mode_type)
		{
			string strContent = "Common_biz_feature_expire_tips".LocalBString();

			string strBusinessType = "";
			if (mode_type.Compare(AirHelper.RS_Mode_Type))
			{
				strBusinessType += "pc_rs_intro_title".LocalBString();
			}
			else
			{
				strBusinessType += "Common_GarroVik_Biz".LocalBString();
			}

			strBusinessType += "\n";
			// For example, with the non-RS branch the placeholder {0} receives the business name
			// followed by "\n".
			strContent = string.Format(strContent, strBusinessType);
			var alert = new AirAlert(string.Empty, "Common_gotit_tip".LocalBString(), strContent);

			AirSocket.ShareInstance.ShowAlert(alert);

			return alert;
		}

		/// <summary>
		/// Parses the JSON text and hands it to the JsonObject overload. If parsing yields null,
		/// that overload returns null and shows nothing.
		/// </summary>
		public static AirAlert ShowServicesErrorTip(string errorJson, bool showTip = true)
		{
			return ShowServicesErrorTip(JsonParser.ParseString(errorJson), showTip);
		}

        /// <summary>
        /// Shows up to two warnings about the current user's account. The disabled-user alert is
        /// independent of login status, while beyond-devices and overdue depend on one LoginStatus
        /// value, so at most one of them applies. With timer &gt; 0, each alert is shown by a
        /// one-shot NSTimer after that many seconds; otherwise it is shown at once.
        /// </summary>
        public static void ShowUserProperty(NSWindow window, int timer = 0, bool showDisableTip = true)
        {     
            AirSocket _socket = AirSocket.ShareInstance;
            // Returns before any check when the socket is not valid, so no alert is built.
            if (!_socket.IsValid())
            {
                return;
            }

            // showDisableTip suppresses only this disabled-user alert; the two login-status alerts
            // below are not affected by it.
            if (_socket.User.IsDisabledUser && showDisableTip)
            {
                var alert = new AirAlert(string.Empty, "Common_gotit_tip".LocalBString(), "common_biz_disable".LocalBString())
                {
                    Window = window,
                    IsWarn = true,
                };

                if (timer > 0)
                {
                    // The closure captures this alert and the socket, so the delayed call shows
                    // the alert as built here even if the user's state changes in the meantime.
                    NSTimer.CreateScheduledTimer(timer, obj => {
                        _socket.ShowAlert(alert);
                    });
                }
                else
                {
                    _socket.ShowAlert(alert);
                }
            }

            if (_socket.User.LoginStatus == UserLoginStatusEnum.UserBeyondDevices)
            {
                var alert = new AirAlert(string.Empty, "Common_gotit_tip".LocalBString(), "Common_biz_device_amount_exceed".LocalBString())
                {
                    Window = window,
                    IsWarn = true,
                };

                if (timer > 0)
                {
                    NSTimer.CreateScheduledTimer(timer, obj => {
                        _socket.ShowAlert(alert);
                    });
                }
                else
                {
                    _socket.ShowAlert(alert);
                }
            }

            // Same tip text as ShowAccountOverdue's non-RS branch, but tied to the given window
            // and marked as a warning.
            if (_socket.User.LoginStatus == UserLoginStatusEnum.AccountOverdue)
            {
                string strContent = "Common_biz_feature_expire_tips".LocalBString();

                string strBusinessType = "";
                if (_socket.User.LoginStatus == UserLoginStatusEnum.AccountOverdue)
                {
                    strBusinessType += "Common_GarroVik_Biz".LocalBString();
                }
             
                strBusinessType += "\n";
                strContent = string.Format(strContent, strBusinessType);

                var alert = new AirAlert(string.Empty, "Common_gotit_tip".LocalBString(), strContent)
                {
                    Window = window,
                    IsWarn = true,
                };

                if (timer > 0)
                {
                    NSTimer.CreateScheduledTimer(timer, obj => {
                        _socket.ShowAlert(alert);
                    });
                }
                else
                {
                    _socket.ShowAlert(alert);
                }
            }
        }

		/// <summary>
		/// Builds an alert from the "custom_info" object in a server error: title, body and up to
		/// two buttons. The first button title becomes the default button and the second the
		/// alternate; any further buttons are ignored. Returns null and shows nothing when dict or
		/// custom_info is missing. With showTip false, the alert is only returned.
		/// </summary>
		public static AirAlert ShowServicesErrorTip(JsonObject dict, bool showTip = true)
		{
			AirAlert alert = null;

			var data = dict != null ? dict.GetObject("custom_info") : null;

			if (data != null)
			{
				string strTitle = data.GetString("title");
				string strBody = data.GetString("body");

				JsonArray buttons = data.GetArray("buttons");

				string defaultbutton = "";
				string alertnatebutton = "";

				// Buttons with an empty title do not fill a slot. For example, titles ["", "OK",
				// "More"] give default "OK" and alternate "More".
				foreach (var button in buttons)
				{
					var dictButton = button.ToObject<JsonObject>();

					if (defaultbutton.IsEmpty())
					{
						defaultbutton = dictButton.GetString("title");
					}
					else if (alertnatebutton.IsEmpty())
					{
						alertnatebutton = dictButton.GetString("title");
					}
				}

				// The click handler walks the same buttons array again. It finds the first entry
				// whose title matches the clicked slot's title and acts on that entry's "event".
				alert = new AirAlert(strTitle, defaultbutton, alertnatebutton, strBody)
				{
					Action = new Action<nint>((buttoncode) =>
					{
						foreach (var button in buttons)
						{
							var dictButton = button.ToObject<JsonObject>();

							string btnTitle = dictButton.GetString("title");
							var act = dictButton.GetObject("event");

							if (act != null)
							{
								string strUrl = act.GetString("url");
								string strName = act.GetString("name");

								// Matching is by title. If two buttons share a title, the first
								// one that has an event decides what the click does.
								if ((buttoncode == AirAlert.DefaultButton && btnTitle.Compare(defaultbutton)) || (buttoncode == AirAlert.AlternateButton && btnTitle.Compare(alertnatebutton)))
								{
									// An event named "close" only ends the loop, so the alert
									// simply closes. Any other name opens the event's url.
									if (strName.Compare("close"))
									{
										break;
									}
									else
									{
										// The URL gets basic info appended by WebHelper before it
										// is opened in the default handler through NSWorkspace.
										strUrl = WebHelper.ShareInstance.AppendBasicInfoToUrl(strUrl, true, true);

										NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(strUrl));

										// Returns after the first URL is opened, so at most one
										// URL opens per click.
										return;
									}
								}
							}
						}
					})
				};

				if (showTip)
				{
					AirSocket.ShareInstance.ShowAlert(alert);
				}
			}

			return alert;
		}

		/// <summary>
		/// Clears the pane, adds one spinning progress indicator (radius 8, 120° arc, line width 2)
		/// and starts its animation. leftImage is dereferenced without a null check, so callers
		/// must pass a control.
		/// </summary>
		public static void SetLoaddingGuid(tbDrawItemsImage leftImage)
		{
			leftImage.Reset();

			leftImage.DrawItems.Add(new DrawControl
			{
				DrawType = DrawControlTypeEnum.ProgressIndicator,
				Radius = 8,
				Radian = 120,
				TextColor = ThemeColor.DarkGray,
				LineWidth = 2
			});

            leftImage.NeedsDisplay = true;
            leftImage.StartAnimation();
		}

		/// <summary>
		/// Left pane: no-network image, connection-failed prompt limited by a 210-point margin
		/// rect, and a green "reload" retry. Right pane: the tipImageName image and the localized
		/// string whose key is fromModule. Either pane may be null, and that side is then skipped.
		/// </summary>
		public static void SetLoadFailGuid(tbDrawItemsImage leftImage, tbDrawItemsImage rightImage, string fromModule, string tipImageName)
		{
			if (leftImage != null)
			{
                leftImage.Reset();
                leftImage.DrawItems.Add(new DrawControl
                {
                    DrawType = DrawControlTypeEnum.Image,
                    Content = ResourcesHelper.GetImage("no-network.png"),
                    LeftMargin = 0
                });

                leftImage.DrawItems.Add(new DrawControl
                {
                    DrawType = DrawControlTypeEnum.Text,
                    Content = ResourcesHelper.GetString("Common_LinkedFail_Prompt"),
                    Alignment = NSTextAlignment.Left,
                    Margin = new CoreGraphics.CGRect(0, 0, 210, 0),
                    LeftMargin = 0
                });
                leftImage.DrawItems.Add(new DrawControl
                {
                    DrawType = DrawControlTypeEnum.Button,
                    Content = ResourcesHelper.GetString("Common_Retry"),
                    ButtonKey = "reload",
                    TextColor = ThemeColor.White,
                    TextFont = ThemeFont.SystemFontRegular,
                    ButtonBackground = ResourcesHelper.GetImage("Button_Normal_Green.png"),
                    TopMargin = 30,
                    LeftMargin = 0
                });
                leftImage.NeedsDisplay = true;
				leftImage.RebindCursor();
            }

            if (rightImage != null)
			{
                rightImage.Reset();
                rightImage.DrawItems.Add(new DrawControl
                {
                    DrawType = DrawControlTypeEnum.Image,
                    Content = ResourcesHelper.GetImage(tipImageName)
                });
                rightImage.DrawItems.Add(new DrawControl
                {
                    DrawType = DrawControlTypeEnum.Text,
                    Content = ResourcesHelper.GetString(fromModule),
                    TextFont = ThemeFont.SystemFontRegular,
                });
                rightImage.NeedsDisplay = true;
				rightImage.RebindCursor();
            }
        }

		/// <summary>
		/// Adds the select-device image and prompt without calling Reset, NeedsDisplay or
		/// RebindCursor. The items are appended after any items already in DrawItems.
		/// </summary>
		public static void SetSelectDeviceGuid(tbDrawItemsImage rightImage)
		{
			rightImage.DrawItems.Add(new DrawControl
			{
				DrawType = DrawControlTypeEnum.Image,
				Content = ResourcesHelper.GetImage("selectdevice.png"),
			});
			rightImage.DrawItems.Add(new DrawControl
			{
				DrawType = DrawControlTypeEnum.Text,
                TextFont = ThemeFont.SystemFontRegular,
                Content = ResourcesHelper.GetString("Common_Device_Select"),
			});
		}

		/// <summary>
		/// Left gets the localized leftContent text and a "reload" retry. Right gets the rightIcon
		/// image and the centered localized rightContent text. Like SetSelectDeviceGuid, this
		/// appends without Reset and does not set NeedsDisplay or call RebindCursor.
		/// </summary>
		public static void SetNotRecordGuid(tbDrawItemsImage leftImage, tbDrawItemsImage rightImage, string leftContent, string rightContent, string rightIcon)
		{
			if (leftImage != null)
			{
				leftImage.DrawItems.Add(new DrawControl
				{
					DrawType = DrawControlTypeEnum.Text,
					Content = ResourcesHelper.GetString(leftContent)
				});
                leftImage.DrawItems.Add(new DrawControl
                {
                    DrawType = DrawControlTypeEnum.Button,
                    Content = ResourcesHelper.GetString("Common_Retry"),
                    ButtonKey = "reload",
                    TextColor = ThemeColor.White,
                    TextFont = ThemeFont.SystemFontRegular,
                    ButtonBackground = ResourcesHelper.GetImage("Button_Normal_Green.png"),
                    TopMargin = 30
                });
            }

			if (rightImage != null)
			{
				rightImage.DrawItems.Add(new DrawControl
				{
					DrawType = DrawControlTypeEnum.Image,
					Content = ResourcesHelper.GetImage(rightIcon),
					IsReferenceMargin = true,
				});
				rightImage.DrawItems.Add(new DrawControl
				{
					DrawType = DrawControlTypeEnum.Text,
					Content = ResourcesHelper.GetString(rightContent),
					Alignment = NSTextAlignment.Center,
					LeftMargin = 76,
					RightMargin = 76
				});
			}
		}

		/// <summary>
		/// Right-pane guide for granting storage access: optional title, authorization title, body,
		/// a blue underlined help line with key "gotohelp", the storage icon, and an optional
		/// retry. A null rightImage makes this a no-op.
		/// </summary>
		public static void SetFileAuthorizeGuid(tbDrawItemsImage rightImage, string title = "", bool reTry = true)
		{
			if (rightImage != null)
			{
                rightImage.Reset();
                if (title.IsNotEmpty())
				{
					rightImage.DrawItems.Add(new DrawControl
					{
						DrawType = DrawControlTypeEnum.Text,
						Content = title,
						Alignment = NSTextAlignment.Left,
						LeftMargin = 76,
						RightMargin = 76,
						TextFont = ThemeFont.SystemFontRegular,
						TextColor = ThemeColor.Black
					});
                }
                rightImage.DrawItems.Add(new DrawControl
                {
                    DrawType = DrawControlTypeEnum.Text,
                    Content = "Common_Device_Authorize_TitleFor6x".LocalString(),
                    Alignment = NSTextAlignment.Left,
                    LeftMargin = 76,
                    RightMargin = 76,
                    TextFont = ThemeFont.SystemFontRegular,
                    TextColor = ThemeColor.Black,
                    TopMargin = (title.IsEmpty() ? 0 : 30)
                });
                rightImage.DrawItems.Add(new DrawControl
                {
                    DrawType = DrawControlTypeEnum.Text,
                    Content = "Common_Device_Authorize_ContentFor6x".LocalString(),
                    Alignment = NSTextAlignment.Left,
                    LeftMargin = 76,
                    RightMargin = 76
                });
                rightImage.DrawItems.Add(new DrawControl
                {
                    DrawType = DrawControlTypeEnum.Text,
                    Content = "Common_Device_Authorize_MoreHelpFor6x".LocalString(),
                    Alignment = NSTextAlignment.Left,
                    TextColor = ThemeColor.Blue,
                    HasUnderLine = true,
                    ButtonKey = "gotohelp",
                    LeftMargin = 76,
                    RightMargin = 76
                });
                rightImage.DrawItems.Add(new DrawControl
                {
                    DrawType = DrawControlTypeEnum.Image,
                    Content = ResourcesHelper.GetImage("icon_auth_storage.png"),
                    IsReferenceMargin = true,
                    TopMargin = 30
                });
                // This retry uses key "reload_root_node", not the "reload" key of the other retry
                // buttons, so a handler can tell the two apart.
                if (reTry)
				{
					rightImage.DrawItems.Add(new DrawControl
					{
						DrawType = DrawControlTypeEnum.Button,
						Content = ResourcesHelper.GetString("Common_Retry"),
						ButtonKey = "reload_root_node",
						TextColor = ThemeColor.White,
						TextFont = ThemeFont.SystemFontRegular,
						ButtonBackground = ResourcesHelper.GetImage("Button_Normal_Green.png"),
						TopMargin = 60
					});
                }
                rightImage.NeedsDisplay = true;
				rightImage.RebindCursor();
            }
		}

		/// <summary>
		/// Left pane: lock image, localized fromModule text and a "reload" retry, added after
		/// Reset. Right pane: the same authorization title, body, help link and trust icon as the
		/// 6x guide. Neither side sets NeedsDisplay or calls RebindCursor here.
		/// </summary>
		public static void SetNotCallLogGuid(tbDrawItemsImage leftImage, tbDrawItemsImage rightImage, string fromModule)
		{
			if (leftImage != null)
			{
				leftImage.Reset();

				leftImage.DrawItems.Add(new DrawControl
				{
					DrawType = DrawControlTypeEnum.Image,
					Content = ResourcesHelper.GetImage("locked-icon.png"),
				});
				leftImage.DrawItems.Add(new DrawControl
				{
					DrawType = DrawControlTypeEnum.Text,
					Content = ResourcesHelper.GetString(fromModule),
				});
				leftImage.DrawItems.Add(new DrawControl
				{
					DrawType = DrawControlTypeEnum.Button,
					Content = ResourcesHelper.GetString("Common_Retry"),
					ButtonKey = "reload",
					TextColor = ThemeColor.White,
					TextFont = ThemeFont.SystemFontRegular,
					ButtonBackground = ResourcesHelper.GetImage("Button_Normal_Green.png"),
					TopMargin = 30
				});
			}

            if (rightImage != null)
            {
                rightImage.Reset();
                rightImage.DrawItems.Add(new DrawControl
                {
                    DrawType = DrawControlTypeEnum.Text,
                    Content = "Common_Device_Authorize_TitleFor6x".LocalString(),
                    Alignment = NSTextAlignment.Left,
                    LeftMargin = 76,
                    RightMargin = 76,
                    TextFont = ThemeFont.SystemFontRegular,
                    TextColor = ThemeColor.Black
                });
                rightImage.DrawItems.Add(new DrawControl
                {
                    DrawType = DrawControlTypeEnum.Text,
                    Content = "Common_Device_Authorize_ContentFor6x".LocalString(),
                    Alignment = NSTextAlignment.Left,
                    LeftMargin = 76,
                    RightMargin = 76
                });
                rightImage.DrawItems.Add(new DrawControl
                {
                    DrawType = DrawControlTypeEnum.Text,
                    Content = "Common_Device_Authorize_MoreHelpFor6x".LocalString(),
                    Alignment = NSTextAlignment.Left,
                    TextColor = ThemeColor.Blue,
                    HasUnderLine = true,
                    ButtonKey = "gotohelp",
                    LeftMargin = 76,
                    RightMargin = 76
                });
                rightImage.DrawItems.Add(new DrawControl
                {
                    DrawType = DrawControlTypeEnum.Image,
                    Content = ResourcesHelper.GetImage("icon_auth_trustme.png"),
                    IsReferenceMargin = true,
                    TopMargin = 30
                });
            }



        }

        /// <summary>
        /// Same items as SetNotCallLogGuid, with 18-point side margins on the left text. Neither
        /// pane is Reset here, so calling this twice on the same controls duplicates the items.
        /// </summary>
        public static void SetAuthorizedGuidFor6x(tbDrawItemsImage leftImage, tbDrawItemsImage rightImage, string fromModule)
        {
            if (leftImage != null)
            {

                leftImage.DrawItems.Add(new DrawControl
                {
                    DrawType = DrawControlTypeEnum.Image,
                    Content = ResourcesHelper.GetImage("locked-icon.png"),
                });
                leftImage.DrawItems.Add(new DrawControl
                {
                    DrawType = DrawControlTypeEnum.Text,
                    LeftMargin = 18,
                    RightMargin = 18,

                    Content = ResourcesHelper.GetString(fromModule),
                });
                leftImage.DrawItems.Add(new DrawControl
                {
                    DrawType = DrawControlTypeEnum.Button,
                    Content = ResourcesHelper.GetString("Common_Retry"),
                    ButtonKey = "reload",
                    TextColor = ThemeColor.White,
                    TextFont = ThemeFont.SystemFontRegular,
                    ButtonBackground = ResourcesHelper.GetImage("Button_Normal_Green.png"),
                    TopMargin = 30
                });
            }

            if (rightImage != null)
            {
                rightImage.DrawItems.Add(new DrawControl
                {
                    DrawType = DrawControlTypeEnum.Text,
                    Content = "Common_Device_Authorize_TitleFor6x".LocalString(),
                    Alignment = NSTextAlignment.Left,
                    LeftMargin = 76,
                    RightMargin = 76,
                    TextFont = ThemeFont.SystemFontRegular,
                    TextColor = ThemeColor.Black
                });
                rightImage.DrawItems.Add(new DrawControl
                {
                    DrawType = DrawControlTypeEnum.Text,
                    Content = "Common_Device_Authorize_ContentFor6x".LocalString(),
                    Alignment = NSTextAlignment.Left,
                    LeftMargin = 76,
                    RightMargin = 76
                });
                rightImage.DrawItems.Add(new DrawControl
                {
                    DrawType = DrawControlTypeEnum.Text,
                    Content = "Common_Device_Authorize_MoreHelpFor6x".LocalString(),
                    Alignment = NSTextAlignment.Left,
                    TextColor = ThemeColor.Blue,
                    HasUnderLine = true,
                    ButtonKey = "gotohelp",
                    LeftMargin = 76,
                    RightMargin = 76
                });
                rightImage.DrawItems.Add(new DrawControl
                {
                    DrawType = DrawControlTypeEnum.Image,
                    Content = ResourcesHelper.GetImage("icon_auth_trustme.png"),
                    IsReferenceMargin = true,
                    TopMargin = 30
                });
            }
        }


        /// <summary>
        /// Guide for having no bound device. On the left, the image is always added. foriOS adds
        /// the "not supported" text, and the "unbound device" text is added unless foriOS and
        /// hasAndroid are both true. The right side depends only on hasAndroid.
        /// </summary>
        public static void SetBindDeviceGuid(tbDrawItemsImage leftImage, tbDrawItemsImage rightImage, string rightGuidText, string rightGuidImageName, 
            bool foriOS = false, bool hasAndroid = false, string rightHasAndroidGuidText = "", string rightHasAndroidGuidImage = "", 
			string leftGuidImage = "no_device_icon.png", string leftGuidTextForiOS = "Common_NotSupport_iOS", bool showBindDeviceButton = true)
        {
            if (leftImage != null)
            {
				leftImage.Reset();
                leftImage.DrawItems.Add(new DrawControl
                {
                    DrawType = DrawControlTypeEnum.Image,
					Content = ResourcesHelper.GetImage(leftGuidImage)
                });

                // Cases: foriOS with hasAndroid gives image + iOS note; foriOS without Android
                // gives image + iOS note + unbound text; not foriOS gives image + unbound text,
                // whatever hasAndroid is.
                if (foriOS)
                {
                    leftImage.DrawItems.Add(new DrawControl
                    {
						DrawType = DrawControlTypeEnum.Text,
						TextColor = ThemeColor.ShadowGray,
						Content = ResourcesHelper.GetString(leftGuidTextForiOS)
                    });

					if (!hasAndroid)
					{
						leftImage.DrawItems.Add(new DrawControl
						{
							DrawType = DrawControlTypeEnum.Text,
							Content = ResourcesHelper.GetString("Common_UnboundedDevice")
						});
					}
                }
                else
                {
                    leftImage.DrawItems.Add(new DrawControl
                    {
						DrawType = DrawControlTypeEnum.Text,
						Content = ResourcesHelper.GetString("Common_UnboundedDevice")
                    });
                }

                leftImage.NeedsDisplay = true;
				leftImage.RebindCursor();
            }

            if (rightImage != null)
            {
				rightImage.Reset();

                // Without Android: the guide image, its text with a 20-point gap and, if
                // showBindDeviceButton is set, a "bindingdevice" link button. With Android: the
                // Android-specific image and text instead.
                if (!hasAndroid)
                {
                    rightImage.DrawItems.Add(new DrawControl
                    {
                        DrawType = DrawControlTypeEnum.Image,
                        Content = ResourcesHelper.GetImage(rightGuidImageName),
                    });
                    rightImage.DrawItems.Add(new DrawControl
                    {
                        DrawType = DrawControlTypeEnum.Text,
                        Content = ResourcesHelper.GetString(rightGuidText),
                        TopMargin = 20
                    });
                    
                    if (showBindDeviceButton)
                    {
                        rightImage.DrawItems.Add(new DrawControl
                        {
                            DrawType = DrawControlTypeEnum.Button,
                            Content = ResourcesHelper.GetString("Common_Howto_bingingDevice"),
                            TextColor = ThemeColor.LinkUrlColor,
                            TextFont = ThemeFont.SystemFontOfSize(12),
                            ButtonImageAlignment = NSImageAlignment.Left,
                            ButtonKey = "bindingdevice"
                        });
                    }
                }
				else
				{
                    rightImage.DrawItems.Add(new DrawControl
                    {
                        DrawType = DrawControlTypeEnum.Image,
                        Content = ResourcesHelper.GetImage(rightHasAndroidGuidImage),
                    });
                    rightImage.DrawItems.Add(new DrawControl
                    {
                        DrawType = DrawControlTypeEnum.Text,
                        Content = ResourcesHelper.GetString(rightHasAndroidGuidText),
                        TextFont = ThemeFont.SystemFontRegular
                    });
				}

                rightImage.NeedsDisplay = true;
				rightImage.RebindCursor();
			}

		}

		/// <summary>
		/// Slides view horizontally to x and moves it vertically to y (default 0) over 0.2 s, then
		/// runs action once the animation completes. args holds extra views as flat triples (view,
		/// x, y), moved inside the same animation group, so its length must be a multiple of 3.
		/// </summary>
		public static void AnimatorViewForX(NSView view, nfloat x, Action action = null, float y = 0, params object[] args)
		{
			// The early return compares only x. A call that changes only y, or moves only the peer
			// views, does nothing when the view is already at x, and action is then not run
			// either.
			if (view.Frame.Left == x)
			{
				return;
			}

			NSAnimationContext.RunAnimation(context =>
			{
				context.Duration = 0.2;
				(((NSView)view.Animator)).SetFrameOrigin(new CGPoint(x, y));

				if (args != null && args.Length > 0)
				{
					// Example: args {panelB, 200f, 0f} moves panelB to (200, 0) alongside view.
					for (int i = 0; i < args.Length; i += 3)
					{
						var peerView = args[i].ToObject<NSView>();
						var peerX = args[i + 1].ToObject<float>();
						var peerY = args[i + 2].ToObject<float>();

						(((NSView)peerView.Animator)).SetFrameOrigin(new CGPoint(peerX, peerY));
					}
				}
			}, () =>
			{
				if (action != null)
				{
					action();
				}
			});
		}

		/// <summary>
		/// Moves view vertically to y, keeping its current x, in a Core Animation transaction with
		/// ease-in-out timing. Returns without running action when the view is already at y.
		/// </summary>
		public static void AnimatorViewForY(NSView view, nfloat y, Action action = null, double duration = 0.3)
		{
			if (view.Frame.Top == y)
			{
				return;
			}

			CATransaction.Begin();
			CATransaction.AnimationDuration = duration;
			CATransaction.AnimationTimingFunction = CAMediaTimingFunction.FromName(CAMediaTimingFunction.EaseInEaseOut);

			// The completion block is set before the animated change and before Commit, so it runs
			// when this transaction's animations finish.
			CATransaction.CompletionBlock = action;
			((NSView)view.Animator).SetFrameOrigin(new CGPoint(view.Frame.Left, y));

			CATransaction.Commit();
		}

		public static void AnimatorViewShow(NSView view)
		{
			WinHelper.AnimatorViewForX(view, 0);
		}

		public static void AnimatorViewHide(NSView view)
		{
			// Moves the view to minus twice the main screen's width, which places it fully left of
			// the visible area whatever its own width is.
			WinHelper.AnimatorViewForX(view, -2 * NSScreen.MainScreen.Frame.Width);
		}

		public static void AnimatorView(NSView view, bool showView)
		{
			if (showView)
			{
				WinHelper.AnimatorViewForX(view, 0);
			}
			else
			{
				// Unlike AnimatorViewHide, the hide offset here is based on the view's own width;
				// for a 400-point view the target x is -800.
				WinHelper.AnimatorViewForX(view, -2 * view.Frame.Width);
			}
		}

		/// <summary>
		/// One custom menu item per Android or iOS device in socket.UserDevices; other device types
		/// are skipped. Item views are sized to the popup button's superview width minus 1 by the
		/// customized menu item height. Selecting a device calls callBack with that AirDevice as
		/// the sender.
		/// </summary>
		public static NSMenu GetSelectDevicePopupMenu(AirSocket socket, AirDevice currDevice, SelectDevicePopupMenuTypeEnum popupType, NSButton popupButton, EventHandler callBack)
		{
			var menu = new NSMenu();

			// Counts only devices that get an item, so the Tags run 0..n-1 in menu order even when
			// other device types are skipped.
			int index = 0;

			try
			{
				// One list is shared by every item view through MenuItemViews, so each view can
				// reach its siblings.
				List<tbDeviceMenuItemView> menuItemViews = new List<tbDeviceMenuItemView>();

				socket.UserDevices.ForEach(aitem =>
				{
					if (aitem.DeviceType == AirDeviceType.Android || aitem.DeviceType == AirDeviceType.iOS)
					{
						NSMenuItem newItem = new NSMenuItem();

						tbDeviceMenuItemView itemView = new tbDeviceMenuItemView(aitem, aitem.StatusSmallIcon, newItem)
						{
							MenuItemViews = menuItemViews
						};

						itemView.PopupMenuType = popupType;

						itemView.StateChanged += (s1, e1) =>
						{
							var itemView1 = s1 as tbDeviceMenuItemView;

							callBack?.Invoke(itemView1.Device, EventArgs.Empty);
						};

						menuItemViews.Add(itemView);

						itemView.SetFrameSize(new CGSize(popupButton.Superview.Frame.Width - 1, CommonSetting.CustomizedMenuItemHeight));

						newItem.View = itemView;
						newItem.Tag = index;

						// The current device's item is marked On; matching uses AirDevice.Equals.
						if (aitem.Equals(currDevice))
						{
							newItem.State = NSCellStateValue.On;
						}

						menu.AddItem(newItem);
						index++;
					}
				});
			}
			catch (Exception e1)
			{
				// On any exception the error is logged and the menu is returned with the items
				// added so far.
				Log.Warning(e1, "GetSelectDevicePopupMenu");
			}

			return menu;
		}

		/// <summary>
		/// Each entry "-" becomes a separator; any other entry becomes a tbNSMenuItem whose title
		/// and identifier are both the entry text. index counts only non-separator items. For
		/// example, {"A","-","B"} gives A index 0 and B index 1, with the separator between them.
		/// </summary>
		public static NSMenu CreatePopupMenu(string name, string[] items, EventHandler action, string currentMenuitem)
		{
			NSMenu popupMenu = new NSMenu(name);
			var index = 0;
			// AutoEnablesItems is off, so AppKit does not enable or disable these items through
			// validation.
			popupMenu.AutoEnablesItems = false;
			popupMenu.Font = ThemeFont.SystemFontOfSize(12);

			for (int i = 0; i < items.Length; i++)
			{
				var item = items[i];
				if (item.CompareTo("-") == 0)
				{
					popupMenu.AddItem(NSMenuItem.SeparatorItem);
				}
				else
				{
					tbNSMenuItem menutem = new tbNSMenuItem(item, action, index, item);
					popupMenu.AddItem(menutem);

					// Every item whose text matches currentMenuitem is marked On, so duplicate
					// entries would all be checked.
					if (currentMenuitem.Compare(item))
					{
						menutem.State = NSCellStateValue.On;
					}
					index++;
				}
			}

			return popupMenu;
		}

		/// <summary>
		/// Items and identifiers are both split on '|', and an item takes the identifier at the
		/// same position, separators included. So "A|-|B" needs identifiers such as "a|x|b", where
		/// "x" is skipped, and identifiers must have an entry for every position used.
		/// </summary>
		public static NSMenu CreatePopupMenu(string name, string items, EventHandler action, int defaultstate, string identifiers)
		{
			NSMenu popupMenu = new NSMenu(name);
			string[] itemarr = items.Split('|');
			string[] identifierarr = identifiers.Split('|');
			var index = 0;
			popupMenu.AutoEnablesItems = false;
			popupMenu.Font = ThemeFont.SystemFontOfSize(12);

			for (int i = 0; i < itemarr.Length; i++)
			{
				var item = itemarr[i];
				if (item.CompareTo("-") == 0)
				{
					popupMenu.AddItem(NSMenuItem.SeparatorItem);
				}
				else
				{
					tbNSMenuItem menutem = new tbNSMenuItem(item, action, index, identifierarr[i]);
					popupMenu.AddItem(menutem);
					// defaultstate is a position in the split list, separators included, and
					// ItemAt uses the same position because separators are added to the menu too.
					// With "A|-|B", defaultstate 2 checks B. A defaultstate that points at a
					// separator checks nothing.
					if (i == defaultstate)
					{
						popupMenu.ItemAt(i).State = NSCellStateValue.On;
					}
					index++;
				}
			}

			return popupMenu;
		}

		/// <summary>
		/// Same as the EventHandler overload, but each item gets an Objective-C selector as its
		/// action.
		/// </summary>
		public static NSMenu CreatePopupMenu(string name, string items, Selector action, int defaultstate, string identifiers)
		{
			NSMenu popupMenu = new NSMenu(name);
			string[] itemarr = items.Split('|');
			string[] identifierarr = identifiers.Split('|');
			var index = 0;
			popupMenu.AutoEnablesItems = false;
			popupMenu.Font = ThemeFont.SystemFontOfSize(12);

			for (int i = 0; i < itemarr.Length; i++)
			{
				var item = itemarr[i];
				if (item.CompareTo("-") == 0)
				{
					popupMenu.AddItem(NSMenuItem.SeparatorItem);
				}
				else
				{
					tbNSMenuItem menutem = new tbNSMenuItem(item, action, index, identifierarr[i]);
					popupMenu.AddItem(menutem);
					if (i == defaultstate)
					{
						popupMenu.ItemAt(i).State = NSCellStateValue.On;
					}
					index++;
				}
			}

			return popupMenu;
		}

		/// <summary>
		/// Same as the Selector overload, with the selector built from eventname once and shared by
		/// all items.
		/// </summary>
		public static NSMenu CreatePopupMenu(string name, string items, string eventname, int defaultstate, string identifiers)
		{
			NSMenu popupMenu = new NSMenu(name);
			Selector action = new Selector(eventname);

			string[] itemarr = items.Split('|');
			string[] identifierarr = identifiers.Split('|');

			var index = 0;
			popupMenu.AutoEnablesItems = false;
			popupMenu.Font = ThemeFont.SystemFontOfSize(12);
			for (int i = 0; i < itemarr.Length; i++)
			{
				var item = itemarr[i];
				if (item.CompareTo("-") == 0)
				{
					popupMenu.AddItem(NSMenuItem.SeparatorItem);
				}
				else
				{
					tbNSMenuItem menutem = new tbNSMenuItem(item, action, index, identifierarr[i]);
					popupMenu.AddItem(menutem);
					if (i == defaultstate)
					{
						popupMenu.ItemAt(i).State = NSCellStateValue.On;
					}
					index++;
				}
			}

			return popupMenu;
		}

		/// <summary>
		/// Animates the window to frame over 0.4 s with ease-in-out timing. The cast assumes
		/// ctrl.Window's animator proxy can be treated as an NSPanel.
		/// </summary>
		public static void StartAnimation(NSWindowController ctrl, CGRect frame)
		{
			CATransaction.Begin();
			CATransaction.AnimationDuration = 0.4;
			CATransaction.AnimationTimingFunction = CAMediaTimingFunction.FromName(CAMediaTimingFunction.EaseInEaseOut);
			((NSPanel)ctrl.Window.Animator).SetFrame(frame, true);
			CATransaction.Commit();
		}

		public static void SetTextCellPlaceholder(NSTextField textField, string placeHolder)
		{
			textField.Cell.PlaceholderString = placeHolder;
		}

		/// <summary>
		/// Loads a device avatar on a background thread named "avatar.&lt;DeviceID&gt;". For Nearby
		/// devices without an avatar URL, the URL is first fetched from the server. The image file
		/// is then downloaded if needed, and the round image is set on imageView on the main
		/// thread. Nothing happens for a null device or an empty DeviceID.
		/// </summary>
		public static void GetAvatarToImageView(NSView imageView, AirDevice dev, EventHandler callBack = null)
		{
			try
			{
				if(dev != null && dev.DeviceID.IsNotEmpty())
				{
					string threadName = "avatar." + dev.DeviceID;

					// A call is ignored while a thread for the same device is still alive, so its
					// imageView and callBack are never used; only the running thread's arguments
					// apply.
					if (!ThreadManager.ShareInstance.IsAlive(threadName))
					{
						ThreadManager.ShareInstance.Add(threadName, true, new ThreadStart(delegate
						{
							try
							{
								if (dev.TransferFrom == AirTransferFrom.Nearby && dev.AvatarUrl.IsEmpty())
								{
									var account_id = dev.AccountId;

									if (account_id.IsNotEmpty())
									{
										// The request sends {"account_id": ...} as compact JSON,
										// encrypted with the business key and placed into the
										// avatar URL template. The reply is decrypted with the
										// same key before parsing.
										JObject paraObj = new JObject();

										paraObj.Add("account_id", account_id);

										var encryptString = AirHelper.GetEncryptString(paraObj.ToString(Formatting.None), AirCommon.Get_Business_Key);
										ExecuteResult result = WebHelper.ShareInstance.GetString(string.Format(AirSetting.UrlGetAvatar, encryptString));

										if (result.NoError)
										{
											var dict = JsonParser.ParseString(AirHelper.GetDecryptString(result.ToString(), AirCommon.Get_Business_Key));

											// Only a reply with code 1 and a non-empty "avatars"
											// array is used; the first entry supplies the URL and
											// time stored on the device.
											if (dict != null && dict.GetInt("code") == 1)
											{
												var dictdata = dict.GetObject("data");
												if (dictdata != null && dictdata.ContainsKey("avatars"))
												{
													var arrayKeys = dictdata["avatars"] as JsonArray;
													if (arrayKeys != null && arrayKeys.Count > 0)
													{
														var dictkey = arrayKeys[0] as JsonObject;
														dev.AvatarUrl = dictkey.GetString("avatar_url");
														dev.AvatarTime = dictkey.GetLong("avatar_time");
													}
												}
											}
										}
									}
								}


								if (dev.AvatarUrl.IsNotEmpty() && !File.Exists(dev.AvatarFile) && !dev.AvatarFile.IsValidImageFile())
								{
									var nowtime = DateTimeHelper.CurrentUnixMilliseconds.ToString();
									// The current Unix milliseconds are appended as a query
									// string, so each download request uses a distinct URL.
									var url = dev.AvatarUrl + "?" + nowtime;

									WebHelper.ShareInstance.DownloadFileForSync(url, dev.AvatarFile);

									if (callBack != null)
									{
										// callBack runs on the worker thread, and only when a
										// download was attempted; a usable cached file skips it.
										callBack(dev, EventArgs.Empty);
									}
								}

								if (imageView != null)
								{
									imageView.BeginInvokeOnMainThread(() =>
									{
										// Rechecks the file on the main thread. The image is made
										// round at size 40 with a light gray border, using the
										// device's disconnected flag. ActionView and NSImageView
										// are set through different casts.
										if (dev.AvatarFile.IsValidImageFile())
										{
											if (imageView.IsEqualOrSubclassOf<ActionView>())
											{
												((ActionView)imageView).Image = ImageHelper.GetRoundImage(NSImageExtension.ToImage(dev.AvatarFile), 40, ThemeColor.LightGray, dev.DisConnected);
											}
											else
											{
												((NSImageView)imageView).Image = ImageHelper.GetRoundImage(NSImageExtension.ToImage(dev.AvatarFile), 40, ThemeColor.LightGray, dev.DisConnected);
											}
										}
									});
								}

							}
							catch (ThreadAbortException)
							{

							}
							catch (Exception e)
							{
								Log.Warning(e, "GetAvatarToImageView");
							}

						}), null, null);
					}
				}
			}
			catch (Exception e1)
			{
				Log.Warning(e1, "GetAvatarToImageView");
			}
		}

		/// <summary>
		/// Sets the line-break mode on a copy of the default paragraph style, over the whole text
		/// present at the call.
		/// </summary>
		public static void SetTextViewLineBreakMode(NSTextView textView, NSLineBreakMode lineBreak)
		{
			NSTextStorage textStorage = textView.TextStorage;
			NSMutableParagraphStyle paragraphStyle = NSParagraphStyle.DefaultParagraphStyle.MutableCopy() as NSMutableParagraphStyle;
			paragraphStyle.LineBreakMode = lineBreak;
			textStorage.AddAttribute(NSStringAttributeKey.ParagraphStyle, paragraphStyle, new NSRange(0, textStorage.Length));
		}

		/// <summary>
		/// Attaches a new TBTextViewDelegate, clears the text, and sets font, colours and a
		/// centered paragraph style with fixed 25-point lines. The -= then += on a fresh delegate
		/// attaches customLinkAction exactly once. A null customLinkAction leaves the delegate
		/// without a handler.
		/// </summary>
		public static void SetTextViewLinkStyle(NSTextView textView, EventHandler<CustomLinkActionEventArgs> customLinkAction, AppKit.NSColor backgroundColor)
		{
			var delegat = new TBTextViewDelegate();
			textView.Value = "";

			if (customLinkAction != null)
			{
				delegat.CustomLinkAction -= customLinkAction;
				delegat.CustomLinkAction += customLinkAction;
			}

			textView.Delegate = delegat;
			textView.Font = ThemeFont.SystemFontRegular;
            textView.TextColor = ThemeColor.GrayTextColor;
			textView.BackgroundColor = backgroundColor;
			textView.SetLinkTextForeColor(ThemeColor.LinkUrlColor);
			NSMutableParagraphStyle paragraphStyle = NSParagraphStyle.DefaultParagraphStyle.MutableCopy() as NSMutableParagraphStyle;
            float paraFloat = 0;
            paragraphStyle.LineSpacing = paraFloat;
			paragraphStyle.MinimumLineHeight = 25;
			paragraphStyle.MaximumLineHeight = 25;
            paragraphStyle.Alignment = NSTextAlignment.Center;
            // Setting DefaultParagraphStyle after Value was cleared applies this style to text
            // added later.
            textView.DefaultParagraphStyle = paragraphStyle;

		}

		/// <summary>
		/// Uses the theme background colour.
		/// </summary>
		public static void SetTextViewLinkStyle(NSTextView textView, EventHandler<CustomLinkActionEventArgs> customLinkAction)
		{
            SetTextViewLinkStyle(textView, customLinkAction, ThemeColor.BackgroundColor);
        }

		/// <summary>
		/// The warning of the remote-support account (RSHeadController): "Text" is the seat
		/// warning when more seats are in use than bought, otherwise the plan's expiry tip;
		/// "Buy" is true for the account's owner, who can buy.
		/// </summary>
		public static JsonObject GetRSWariningText()
		{
			// An empty object, without "Text" or "Buy", is returned when there is no
			// remote-support user.
			var result = new JsonObject();
			var user = AirSocket.Shares.RSUser;
			if (user == null)
			{
				return result;
			}
			var isOwner = user.RoleType == RSUserRoleTypeEnum.Owner;
			string text;
			// Example: CounselorLimit 5 with 6 in use gives the seat warning; 5 of 5 gives the
			// expiry tip.
			if (user.CounselorLimit < user.CounselorUsingCount)
			{
				// Joined without a space in Chinese and Japanese, as the seat alerts do.
				text = "rs_biz_seats_exceed".LocalBString() + (AirConfig.ShareInstance.CurrentUILanguage.ContainsEx("cn;tw;ja") ? "" : " ") +
					(isOwner ? "rs_biz_seats_exceed_owner" : "rs_biz_seats_exceed_member").LocalBString();
			}
			else
			{
				text = string.Format("Common_biz_feature_expire_tips".LocalBString(), "pc_rs_intro_title".LocalBString());
			}
			result.Add("Text", text);
			result.Add("Buy", isOwner);
			return result;
		}

		/// <summary>
		/// A warning bar across the top of view (identifier "_viewWarning", warning colours, the
		/// text wrapped to the width). With buy, an upgrade link (key value "buy") follows the text;
		/// a click on a link calls linkActivated with its AttributeNode. addView false only lays
		/// out the bar already there. resize gets the bar so the caller can fit its other views;
		/// the bar's height is returned (0 when there is no bar).
		/// </summary>
		public static nfloat AddWariningView(bool addView, NSView view, string text, Action<NSView> resize, EventHandler<tbNSEventArgs> linkActivated, bool buy)
		{
			// The bar is found by its identifier, so repeated calls reuse one bar instead of
			// stacking new ones.
			var bar = view.GetSubViewForIdentifier("_viewWarning") as WhiteView;
			if (bar == null)
			{
				if (!addView)
				{
					return 0;
				}
				bar = new WhiteView
				{
					Identifier = "_viewWarning",
					BackgroundColor = ThemeColor.WarnBackgroundColor,
					DrawLineBorder = DrawLineBorder_Enum.Bottom,
					LineColor = ThemeColor.WarnLineColor,
				};
				var label = new LinkTextField(linkActivated)
				{
					Bordered = false,
					Editable = false,
					Selectable = false,
					DrawsBackground = false,
					Font = ThemeFont.SystemFontOfSize(12),
					TextColor = ThemeColor.WarnTextColor,
				};
				bar.AddSubview(label);
				view.AddSubview(bar);
			}
			// The label is taken as the bar's first subview, the one added when the bar was
			// created.
			var lbl = bar.Subviews[0] as LinkTextField;
			// Text is replaced only when addView is true; a layout-only call keeps the current
			// text. A null text becomes empty.
			if (addView)
			{
				var value = text ?? "";
				if (buy)
				{
					// Appends a link node with key value "buy" and the localized upgrade text,
					// after a space.
					value += " " + string.Format("<{0}=buy>{1}</{0}>", AttributeNode.Link_Key, "common_biz_upgrade".LocalBString(true));
				}
				lbl.Clear();
				lbl.AttributeItems = lbl.CreateAttributes(value, textColor: ThemeColor.WarnTextColor, textFont: lbl.Font, lineSpacing: 2);
			}
			// 34 high unless the wrapped text needs more (its height plus 8), 30 points of margin
			// on each side, as the overdue bar of the mirror head.
			var width = view.Frame.Width;
			// Example: a 500-point view gives a 440-point label. A 20-point text height gives
			// max(34, 28) = 34, and a 40-point height gives 48.
			lbl.SetFrameSize(new CGSize(width - 60, 34));
			var size = lbl.TextBounds(300, (float)(width - 60));
			nfloat height = (nfloat)Math.Max(34, Math.Ceiling((double)size.Height) + 8);
			// The bar spans the full width at y = view height minus bar height, the top edge in
			// AppKit's default bottom-left coordinates.
			bar.Frame = new CGRect(0, view.Frame.Height - height, width, height);
			// The label is centered vertically inside the bar: for 20-point text in a 34-point
			// bar, y = (34 − 20) / 2 = 7. The frame is rounded with ToInt.
			lbl.Frame = new CGRect(30, (height - size.Height) / 2, width - 60, size.Height).ToInt();
			resize?.Invoke(bar);
			return height;
		}
	}
}
