using System;
using System.IO;
using System.Threading;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// The tool bar's button handlers (wired in initControlsActions) and the connect thread.
    /// </summary>
    public partial class AirMirrorViewController
    {
        #region 投屏 (bodies in AirMirrorViewController.ARAndAnnotation.cs)
        partial void btnExitAR_Activated(object sender, EventArgs e);
        partial void btnARClear_Activated(object sender, EventArgs e);
        partial void btnARRedo_Activated(object sender, EventArgs e);
        partial void btnARMute_Activated(object sender, EventArgs e);
        partial void btnStartAR_Activated(object sender, EventArgs e);
        partial void btnSOSColorPanel_Activated(object sender, EventArgs e);
        partial void btnSOSGray_Activated(object sender, EventArgs e);
        partial void btnPen_Activated(object sender, EventArgs e);
        partial void btnSOSRedo_Activated(object sender, EventArgs e);
        partial void btnSOSText_Activated(object sender, EventArgs e);
        partial void btnSOSPen_Activated(object sender, EventArgs e);
        partial void btnSOSArrow_Activated(object sender, EventArgs e);
        partial void btnSOSCircular_Activated(object sender, EventArgs e);
        partial void btnSOSSquare_Activated(object sender, EventArgs e);
        partial void btnRecordMore_Activated(object sender, EventArgs e);
        partial void btnMore_Activated(object sender, EventArgs e);
        partial void btnZoomOut_Activated(object sender, EventArgs e);
        partial void txtClip_Activated(object sender, tbNSEventArgs e);
        partial void btnSOSHand_Activated(object sender, EventArgs e);
        partial void btnSOSEdit_Activated(object sender, EventArgs e);
        partial void btnSOSRed_Activated(object sender, EventArgs e);
        partial void btnSOSBlue_Activated(object sender, EventArgs e);
        partial void btnSOSBlack_Activated(object sender, EventArgs e);
        partial void btnRestartDevice_Activated(object sender, EventArgs e);
        partial void btnSOSYellow_Activated(object sender, EventArgs e);
        partial void btnSOSCancel_Activated(object sender, EventArgs e);
        partial void btnSOSOk_Activated(object sender, EventArgs e);
        #endregion

        /// <summary>
        /// Runs one connection attempt (connectDevice starts it on its own thread): the mirror
        /// opens its socket for the mode; its callbacks then drive the views.
        /// </summary>
        void startConnectThread(AirFeatureTypeEnum mode, bool useStream)
        {
            try
            {
                Device.AirMirror.OnStart(mode, useStream, Device.AirMirror.CurrentConnect == 0);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "startConnectThread");
            }
        }

        #region 手机按键
        /// <summary>
        /// A phone key: the accessibility service performs the action when it is on, otherwise
        /// the key is sent.
        /// </summary>
        void performAction(PerformActionEnum action, Action sendKey)
        {
            _popoverMore?.Close();
            ThreadManager.ShareInstance.Start("performAction." + action, () =>
            {
                if (Device.AirMirror.IsAccessibilityOn)
                {
                    showPerformActionTip(Device.AirMirror.SetPerformAction(action));
                }
                else
                {
                    sendKey();
                }
            });
        }

        void btnBack_Activated(object sender, EventArgs e)
        {
            performAction(PerformActionEnum.Back, () => Device.AirMirror.SendVncFunctionKeys(MouseFunctionKey.Esc));
        }

        /// <summary>
        /// A locked phone is unlocked first; otherwise Home is pressed.
        /// </summary>
        void btnHome_Activated(object sender, EventArgs e)
        {
            deblockingScreen();
            if (!_isLockScreen)
            {
                performAction(PerformActionEnum.Home, () => Device.AirMirror.SendVncFunctionKeys(MouseFunctionKey.Homepage));
            }
        }

        void btnSwitch_Activated(object sender, EventArgs e)
        {
            performAction(PerformActionEnum.TaskList, () => Device.AirMirror.SendVncFunctionKeys(MouseFunctionKey.TaskList));
        }

        void btnVolumn_Activated(object sender, EventArgs e)
        {
            performAction(PerformActionEnum.Volumn_Down, () => Device.AirMirror.SendVncFunctionKeys(MouseFunctionKey.VoiceVolumn_Down));
        }

        void btnVolumnLarge_Activated(object sender, EventArgs e)
        {
            performAction(PerformActionEnum.Volumn_Up, () => Device.AirMirror.SendVncFunctionKeys(MouseFunctionKey.VoiceVolumn_Up));
        }

        void btnLockScreen_Activated(object sender, EventArgs e)
        {
            performAction(PerformActionEnum.LockScreen, () => Device.AirMirror.SendVncFunctionKeys(MouseFunctionKey.LockScreen));
        }

        void btnScrollScreenUp_Activated(object sender, EventArgs e)
        {
            performAction(PerformActionEnum.ScrollUp, () => Device.AirMirror.SendStreamFunctionKeys(StreamMouseFunctionKey.FK_Page_Up));
        }

        void btnScrollScreenDown_Activated(object sender, EventArgs e)
        {
            performAction(PerformActionEnum.ScrollDown, () => Device.AirMirror.SendStreamFunctionKeys(StreamMouseFunctionKey.FK_Page_Down));
        }
        #endregion

        #region 画面
        void btnPause_Activated(object sender, EventArgs e)
        {
            _popoverMore?.Close();
            var isPause = Device.AirMirror.IsPause;
            if (isCameraMode)
            {
                TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, isPause ? AirModelKey.AMClickResumeCamera : AirModelKey.AMClickPauseCamera);
            }
            else if (!isPause)
            {
                TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, AirModelKey.AMClickPauseVDS);
            }
            ThreadManager.ShareInstance.Start("btnPause_Activated", () =>
            {
                if (isPause)
                    Device.AirMirror.Resume();
                else
                    Device.AirMirror.Pause();
            }, () =>
            {
                BeginInvokeOnMainThread(() => setPasueButtonImage(Device.AirMirror.IsPause));
            });
        }

        /// <summary>
        /// Fetches the whole screen again: a full frame for a screen mirror, a new picture for
        /// the camera.
        /// </summary>
        void btnRefresh_Activated(object sender, EventArgs e)
        {
            _popoverMore?.Close();
            if (isCameraMode)
            {
                TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, AirModelKey.AMCLickRefreshCamera);
                doScreenshotSave("", false, true);
            }
            else
            {
                TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, AirModelKey.AMClickRefreshVDS);
                ThreadManager.ShareInstance.Start("btnRefresh_Activated", () => Device.AirMirror.GetFullImage());
            }
        }

        /// <summary>
        /// Turns the shown screen a quarter turn to the left.
        /// </summary>
        void btnTurnLeft_Activated(object sender, EventArgs e)
        {
            if (Device.IsRemoteSupport)
            {
                TDConnector.ShareInstance.Collect(Device, AirModelKey.RemoteSupport, AirModelKey.RSTurnLeft);
            }
            _manualRotation = (ScreenRotationEnum)(((int)_manualRotation + 1) % 4);
            RefreshScreenshot(true, "btnTurnLeft_Activated");
        }

        /// <summary>
        /// 放大投屏画面; the steps of btnZoomOut_Activated the other way.
        /// </summary>
        void btnZoomIn_Activated(object sender, EventArgs e)
        {
            _displayImageType = AirMirrorDisplayImageTypeEnum.Customized;
            if (Device.IsRemoteSupport)
            {
                TDConnector.ShareInstance.Collect(Device, AirModelKey.RemoteSupport, AirModelKey.RSZoomin, Device.AirMirror.IsARCamera ? "1" : "0");
                if (_screenZoomScale < 0.3f)
                {
                    _screenZoomScale = 0.3f;
                }
                else if (_screenZoomScale < 0.7f)
                {
                    _screenZoomScale = 0.7f;
                }
                else if (_screenZoomScale < 1f)
                {
                    _screenZoomScale = 1f;
                }
                else if (_screenZoomScale < 1.5f)
                {
                    _screenZoomScale = 1.5f;
                }
            }
            else
            {
                TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorZoominButton);
                // Larger steps stop where the screen would no longer hold the picture.
                var zoomScale = _screenZoomScale + 0.1f;
                if (!checkScreenZoomScale(_rtDisplay, zoomScale))
                {
                    return;
                }
                _screenZoomScale = zoomScale;
            }
            showviewScreenshot(_rtDisplay, false, "btnZoomIn_Activated");
            showGuidTip("btnZoomIn_Activated", viewScreenshot, _screenZoomScale.ToString("###%"), 1);
        }

        /// <summary>
        /// Shows the picture at its own size (100%).
        /// </summary>
        void btnScale_Activated(object sender, EventArgs e)
        {
            if (Device.IsRemoteSupport)
            {
                TDConnector.ShareInstance.Collect(Device, AirModelKey.RemoteSupport, AirModelKey.RSClickOriginalScale);
            }
            _displayImageType = AirMirrorDisplayImageTypeEnum.Customized;
            _screenZoomScale = 1;
            showviewScreenshot(_rtDisplay, false, "btnScale_Activated");
            showGuidTip("btnScale_Activated", viewScreenshot, _screenZoomScale.ToString("###%"), 1);
        }

        /// <summary>
        /// Fits the picture to the window again.
        /// </summary>
        void btnFitScreen_Activated(object sender, EventArgs e)
        {
            if (Device.IsRemoteSupport)
            {
                TDConnector.ShareInstance.Collect(Device, AirModelKey.RemoteSupport, AirModelKey.RSFitScreen);
            }
            _displayImageType = AirMirrorDisplayImageTypeEnum.Suitable;
            showviewScreenshot(_rtDisplay, false, "btnFitScreen_Activated");
        }

        void btnQuality_Activated(object sender, EventArgs e)
        {
            TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorQualityButtonClick);
            showQualityWindow("btnQuality_Activated");
        }

        void btnResolution_Activated(object sender, EventArgs e)
        {
            showQualityWindow("btnResolution_Activated");
        }

        /// <summary>
        /// The quality chooser; the chosen quality is sent to the phone when it closes with OK.
        /// </summary>
        void showQualityWindow(string fromModule)
        {
            _popoverMore?.Close();
            closeQualityWindow();
            var current = Device.AirMirror.CurrentQuality;
            var controller = new AirMirrorQualityController(Device.AirMirror.DisplayMode) { QualityMode = current };
            controller.OnShowWindow += (s, a) => controller.ToCenter(View.Window);
            controller.Window.WillClose += (s, a) =>
            {
                if (controller.QualityMode != current)
                {
                    Device.AirMirror.SetVncQuality(controller.QualityMode, fromModule);
                    setbtnQualityStyle(btnQuality, controller.QualityMode);
                    setbtnQualityStyle(btnResolution, controller.QualityMode);
                }
            };
            controller.ShowWindow(this);
        }
        #endregion

        #region 截图与录像
        /// <summary>
        /// Saves the screen into the screenshot folder.
        /// </summary>
        void btnScreenshot_Activated(object sender, EventArgs e)
        {
            _popoverMore?.Close();
            if (Device.IsRemoteSupport)
            {
                TDConnector.ShareInstance.Collect(Device, AirModelKey.RemoteSupport, AirModelKey.RSScreenshot);
            }
            var name = Device.IsRemoteSupport ? Device.AccountId : Device.Name;
            var path = FileHelper.GetFileName(Path.Combine(AirConfig.ShareInstance.ScreenshotPath, $"{name}_Screenshot_{DateTime.Now.ToString("yyyyMMdd")}.png"));
            doScreenshotSave(path);
        }

        /// <summary>
        /// The screenshot menu: open the folder, copy the screen, or save it elsewhere.
        /// </summary>
        void btnScreenshotMore_Activated(object sender, EventArgs e)
        {
            if (imgScreenshotObj == null)
            {
                return;
            }
            var button = sender as NSButton;
            if (_menuScreenshot == null)
            {
                _menuScreenshot = new NSMenu("btnScreenshotMore");
                _menuScreenshot.AddItem(new NSMenuItem(ResourcesHelper.GetString("AirMirror_Menu_Open_Screenshot_Folder"), "open", btnScreenshotMore_menuItem_Click));
                _menuScreenshot.AddItem(new NSMenuItem(ResourcesHelper.GetString("AirMirror_Menu_CopyToPasteboard"), "copy", btnScreenshotMore_menuItem_Click));
                _menuScreenshot.AddItem(new NSMenuItem(ResourcesHelper.GetString("AirMirror_Menu_SaveAs"), "save", btnScreenshotMore_menuItem_Click));
            }
            // Placed like the record menu: 8 points below the button.
            var touch = NSEvent.OtherEvent(NSEventType.ApplicationDefined, button.Superview.ConvertPointToView(new CGPoint(button.Frame.X, button.Frame.Y - 8), null), 0, 0, button.Window.WindowNumber, button.Window.GraphicsContext, 15, 0, 0);
            NSMenu.PopUpContextMenu(_menuScreenshot, touch, button);
        }

        void btnScreenshotMore_menuItem_Click(object sender, EventArgs e)
        {
            var item = sender as NSMenuItem;
            switch (item?.KeyEquivalent)
            {
                case "open":
                    NSWorkspace.SharedWorkspace.OpenFile(AirConfig.ShareInstance.ScreenshotPath);
                    break;
                case "copy":
                    doScreenshotSave("", true);
                    break;
                case "save":
                    _savePanel = NSSavePanel.SavePanel;
                    _savePanel.AllowedFileTypes = new string[] { "png" };
                    _savePanel.NameFieldStringValue = $"{Device.Name}_Screenshot_{DateTime.Now.ToString("yyyyMMdd")}.png";
                    _savePanel.BeginSheet(View.Window, (result) =>
                    {
                        var url = _savePanel?.Url;
                        _savePanel = null;
                        if (result == 1 && url != null)
                        {
                            doScreenshotSave(url.Path);
                        }
                    });
                    break;
            }
        }

        void btnRecord_Activated(object sender, EventArgs e)
        {
            _popoverMore?.Close();
            if (_videoRecoder != null)
            {
                endRecording(true);
            }
            else
            {
                beginRecording();
            }
        }

        /// <summary>
        /// A click on a tip that offers an action shows the file just saved in the Finder.
        /// </summary>
        void btnView_Activated(object sender, EventArgs e)
        {
            var actionCode = (AirMirrorTipActionCodeEnum)viewOperateTip.ToObject<WhiteView>().ActionCode;
            if (actionCode == AirMirrorTipActionCodeEnum.Action && File.Exists(_strScreenshotFile))
            {
                NSWorkspace.SharedWorkspace.SelectFile(_strScreenshotFile, "");
            }
            hideviewOperateTip("btnView_Activated");
        }
        #endregion

        #region 窗口
        void btnClose_Activated(object sender, EventArgs e)
        {
            Close();
        }

        void btnExit_Activated(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Back from the own window into the main window.
        /// </summary>
        void btnShiftIn_Activated(object sender, EventArgs e)
        {
            OnWillMoveToMainWindow();
        }

        void exitFullScreen()
        {
            if (_isFullScreen && View.Window != null)
            {
                View.Window.ToggleFullScreen(this);
            }
        }

        /// <summary>
        /// Full screen on and off; from the main window the view first moves into its own window
        /// and goes back there on leaving full screen.
        /// </summary>
        void btnFullScreen_Activated(object sender, EventArgs e)
        {
            if (_isFullScreen)
            {
                _isClickFullScreenButton = true;
                exitFullScreen();
                return;
            }
            if (Device.IsRemoteSupport)
            {
                TDConnector.ShareInstance.Collect(Device, AirModelKey.RemoteSupport, AirModelKey.RSClickEnterFullScreen);
            }
            if (IsInline)
            {
                _isFullScreenFromMainWindow = true;
                OnMoveToOuterWindow();
            }
            View.Window?.ToggleFullScreen(this);
        }

        void btnExitFullScreen_Activated(object sender, EventArgs e)
        {
            _isClickExitFullScreenButton = true;
            if (isRealVdsMode)
                TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, AirModelKey.ScreenShotFullRightTopExit);
            else if (isCameraMode)
                TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, AirModelKey.CameraFullRightTopExit);
            else
                TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, AirModelKey.AirMirrorFullRightTopExit);
            exitFullScreen();
        }

        void btnIme_Activated(object sender, EventArgs e)
        {
            changeImeState(_imeState != true);
        }

        void btnFileManager_Activated(object sender, EventArgs e)
        {
            _popoverMore?.Close();
            TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, isVdsMode ? AirModelKey.AMClickVDSFileManager : AirModelKey.AMClickMirrorFileManager);
            _socket.OnCallBack(AirMsgType.ShowFileManager, Device);
        }
        #endregion

        #region 手机功能
        /// <summary>
        /// Asks the phone for its clipboard; the text comes back as ReceivedClipData.
        /// </summary>
        void btnGetClipFromPhone_Activated(object sender, EventArgs e)
        {
            TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, AirModelKey.AMClickGetClipButton, "");
            ThreadManager.ShareInstance.Start("btnGetClipFromPhone_Activated", () =>
            {
                var ret = _socket.GetDataFromPhone(Device, string.Format(AirPhoneInterface.URL_CLIPBOARD_GET, _socket.Biz_DeviceID));
                Log.Information("btnGetClipFromPhone_Activated->{0},{1}", ret, Device.Info);
            });
        }

        /// <summary>
        /// Asks the phone to switch between its cameras; the phone reports the new camera
        /// (CameraSwitched).
        /// </summary>
        void btnSwitchCamera_Activated(object sender, EventArgs e)
        {
            TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, AirModelKey.AMClickSwitchCamera);
            var cameraId = Device.AirMirror.CameraCurrentID == 0 ? 1 : 0;
            var url = string.Format(Device.AirMirror.UseStream ? AirPhoneInterface.URL_CAMERA_STREAM_SWITCH : AirPhoneInterface.URL_CAMERA_SWITCH, cameraId, _socket.Biz_DeviceID);
            Device.AirMirror.IsSwitchCamera = true;
            ThreadManager.ShareInstance.Start("btnSwitchCamera_Activated", () =>
            {
                var ret = _socket.GetDataFromPhone(Device, url);
                if (ret != null && ret.Code == 1)
                    Device.AirMirror.CameraCurrentID = cameraId;
                else
                    Device.AirMirror.IsSwitchCamera = false;
            });
        }

        /// <summary>
        /// Asks the phone to turn the camera flash on or off; the phone reports the result
        /// (CameraFlashOn, CameraFlashOff, CameraFlashFail).
        /// </summary>
        void btnCameraFlash_Activated(object sender, EventArgs e)
        {
            var open = !Device.AirMirror.IsFlashOn;
            TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, open ? AirModelKey.AMClickOpenFlash : AirModelKey.AMClickCloseFlash);
            var url = string.Format(Device.AirMirror.UseStream ? AirPhoneInterface.URL_CAMERA_STREAM_OPEN_FLASH : AirPhoneInterface.URL_CAMERA_FLASH, open ? 1 : 0, _socket.Biz_DeviceID);
            Device.AirMirror.IsSetCameraFlash = true;
            Device.AirMirror.SetCameraFlashOpenState = open;
            ThreadManager.ShareInstance.Start("btnCameraFlash_Activated", () =>
            {
                var ret = _socket.GetDataFromPhone(Device, url);
                if (ret == null || ret.Code != 1)
                {
                    Device.AirMirror.IsSetCameraFlash = false;
                    setCameraFlashButtonState(Device.AirMirror.IsFlashOn);
                }
            });
        }

        /// <summary>
        /// The phone's sound on the Mac, on and off. The phone confirms an opening with
        /// AudioPlayState; without an answer in time the opening counts as failed.
        /// </summary>
        void btnOpenAudio_Activated(object sender, EventArgs e)
        {
            var state = Device.AirMirror.OpenAudioPlayState;
            TDConnector.ShareInstance.Collect(Device, AirModelKey.AirMirror, state == OpenAudioPlayStatusEnum.Opened ? AirModelKey.AirMirrorCloseAudio : AirModelKey.AirMirrorOpenAudio);
            _popoverMore?.Close();
            if (state == OpenAudioPlayStatusEnum.Opening)
            {
                return;
            }
            var open = state != OpenAudioPlayStatusEnum.Opened;
            var url = string.Format(AirPhoneInterface.URL_AUDIO_ENABLE, open ? 1 : 0, (int)Device.AirMirror.DisplayMode);
            if (!open)
            {
                setOpenAudioPlayState(AudioPlayoutputStatusEnum.Close);
                ThreadManager.ShareInstance.Start("CloseAudioPlayoutput", () => _socket.GetDataFromPhone(Device, url));
                return;
            }
            Device.AirMirror.OpenAudioPlayState = OpenAudioPlayStatusEnum.Opening;
            ThreadManager.ShareInstance.Start("OpenAudioPlayoutput", () =>
            {
                var ret = _socket.GetDataFromPhone(Device, url);
                if (ret != null && ret.Code == 1)
                {
                    AirWatch.StartWait(15, "OpenAudioPlayoutput");
                }
                if (Device.AirMirror.OpenAudioPlayState == OpenAudioPlayStatusEnum.Opening)
                {
                    setOpenAudioPlayState(AudioPlayoutputStatusEnum.Failure);
                }
            });
        }
        #endregion
    }
}
