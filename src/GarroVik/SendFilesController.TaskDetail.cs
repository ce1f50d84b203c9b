/*
 * Loads and shows the per-device results of a file-send task, and numbers the four-button pagers
 * of the task detail and task history lists. The string-id overload of loadTaskDetail clears the
 * detail table on the main thread and shows a tip. On a worker thread it then fetches the task
 * header and the first page through the paged overload. That overload posts an encrypted request,
 * fills the table source and sets _taskDetailCount and _pageDetailCount, which
 * setbtnTaskDetailStatus later reads. setTaskDetailInfo draws the header counts, progress title
 * and animation, and addEmptyTaskDetailView lays a placeholder over the table. Most methods that
 * touch views re-post themselves to the main thread when called from elsewhere.
 */
namespace GarroVik
{
    using System;
    using AppKit;
    using System.Linq;
    using System.Threading;
    using System.Collections.Generic;
    using Newtonsoft.Json.Linq;
    using CoreAnimation;
    using CoreGraphics;
    using ObjCRuntime;
    using Foundation;

    public partial class SendFilesController : NSViewController
    {
        /// <summary>
        /// Fetches one page of per-device results, puts them in the detail table and returns true
        /// only when at least one item was parsed. It runs synchronously. pageNum 0 is sent as page
        /// 1 but also marks a first load, so the totals are computed only then. The other overload
        /// calls it from its worker thread.
        /// </summary>
        private bool loadTaskDetail(int pageNum, string taskId, bool isInitial = false, LoadTaskDetailTypeEnum getType = LoadTaskDetailTypeEnum.Failure)
        {
            string uri = AirSetting.UrlBizTaskDetail;
            // page_num 0 becomes 1 in the request, and get_type is sent as the enum's integer
            // value.
            JObject body = new JObject
            {
                {"account_id", _socket.User?.AccountId},
                {"task_id", taskId},
                {"page_size", _taskDetailPages},
                {"page_num", (pageNum == 0) ? 1 : pageNum},
                {"get_type", (int) getType}
            };

            // The body is serialized without indentation and encrypted with the business key; the
            // reply is decrypted with the same key further down.
            var postBytes = AirHelper.GetEncryptArrayForParamQ(body.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_Business_Key);

            var result = new List<SendFileTaskDetailInfo>();
            var execResult = WebHelper.ShareInstance.PostData(uri,
                                                              postBytes,
                                                              20,
                                                              1,
                                                              true, true,
                                                              "");
            // On a transport error nothing is parsed, the counters are left untouched and the
            // method returns false.
            if (execResult.NoError)
            {
                var json = AirHelper.GetDecryptString(execResult.ToString(), AirCommon.Get_Business_Key);
                Log.Debug("loadTaskDetail->{0}", json);
                var jobj = JsonParser.ParseString(json);
                // Only a reply whose "code" is 1 is used; any other reply is treated like an empty
                // page.
                if ((jobj != null) && jobj.ContainsKey("code") && (jobj.GetInt("code") == 1))
                {
                    var items = jobj.GetArray("data");
                    if (items != null)
                    {
                        foreach (IJsonType it in items)
                        {
                            var item = it.ToObject<JsonObject>();
                            var objitem = new SendFileTaskDetailInfo();
                            objitem.device_id = item.GetString("device_id");
                            objitem.device_name = item.GetString("device_name");
                            // When the socket is valid and a user device's DeviceID matches, its
                            // Name replaces the server's device_name and the device object is
                            // attached; otherwise the server name stays.
                            var find = _socket.Invalid() ? null : 
                                    _socket.UserDevices.Find((aa) => { return aa.DeviceID.Compare(objitem.device_id); });
                            if (find != null)
                            {
                                objitem.device_name = find.Name;
                                objitem.Device = find;
                            }
                            objitem.task_id = item.GetString("task_id");
                            // With isInitial every row gets status 2 whatever the server sent.
                            objitem.download_status = isInitial ? 2 : item.GetInt("download_status");
                            result.Add(objitem);
                        }

                        // Runs whenever "data" is an array, even an empty one, so an empty page
                        // still replaces the table contents.
                        settbvTaskDetailDataSource(result, true, true);
                    }

                    // Totals are set only on a first load that returned rows; later page requests
                    // keep the existing counts.
                    if ((pageNum == 0) && (result.Count > 0))
                    {
                        var extra = jobj.GetObject("extra");
                        if (extra != null)
                        {
                            _taskDetailCount = extra.GetInt("count");
                            // Ceiling division: a count of 23 with a page size of 10 gives 2 + 1 =
                            // 3 pages.
                            _pageDetailCount = (_taskDetailCount /
                                _taskDetailPages) + ((_taskDetailCount %
                                    _taskDetailPages > 0) ? 1 : 0);
                        }

                        // If the server count is below the rows received (count 0 with 5 rows),
                        // the count is raised to 5, but the page count keeps the value computed
                        // above.
                        if (_taskDetailCount < result.Count) _taskDetailCount = result.Count;
                    }
                }
            }

            return result.Count > 0;
        }


        /// <summary>
        /// Renumbers the four page buttons so pageNum is visible, selects the button showing it and
        /// sets the prev/next state from _pageDetailCount.
        /// </summary>
        private void setbtnTaskDetailStatus(int pageNum, string fromModule)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    setbtnTaskDetailStatus(pageNum, fromModule);

                });
                return;
            }

            // With no detail rows the pager is left alone, and the placeholder is shown with the
            // table cleared.
            if (_taskDetailCount > 0)
            {
                var btns = new NSButton[] { btnTaskDetail1, btnTaskDetail2, btnTaskDetail3, btnTaskDetail4 };
                var nums = new string[] { "", "", "", "" };

                // The window shifts only when pageNum lies outside the current button titles;
                // inside it, the titles stay and only the selection moves.
                if (pageNum > btnTaskDetail4.Title.ToInt32())
                {
                    // Near the end the last four pages are shown: with 10 pages and pageNum 8, 8+3
                    // >= 10, so foot is 7 and the titles are 7..10. With pageNum 5 the titles are
                    // 5..8.
                    if (pageNum + 3 >= _pageDetailCount)
                    {
                        int foot = _pageDetailCount - 3;
                        for (int k = foot; k <= _pageDetailCount; k++)
                        {
                            nums[k - foot] = k.ToString();
                        }
                    }
                    else
                    {
                        for (int m = pageNum; m < pageNum + 4; m++)
                        {
                            nums[m - pageNum] = m.ToString();
                        }
                    }
                }
                else if (pageNum < btnTaskDetail1.Title.ToInt32())
                {
                    // Moving back puts pageNum last in the window (pageNum 6 gives 3..6); below
                    // page 4 the window is 1..4.
                    if (pageNum - 3 >= 1)
                    {
                        for (int n = pageNum - 3; n <= pageNum; n++)
                        {
                            nums[n - (pageNum - 3)] = n.ToString();
                        }
                    }
                    else
                    {
                        for (int p = 1; p <= 4; p++)
                        {
                            nums[p - 1] = p.ToString();
                        }
                    }
                }

                for (int i = 0; i < btns.Length; i++)
                {
                    // Empty entries leave a button's title as it is, so an unshifted window keeps
                    // its old numbers.
                    if (nums[i].IsNotEmpty() && !nums[i].Compare(btns[i].Title))
                    {
                        btns[i].Title = nums[i];
                    }

                    btns[i].Enabled = true;
                    // Selection is cleared on every button and set again only where the title
                    // equals pageNum.
                    if (btns[i].ToObject<tbFlatButton>().IsSelected)
                    {
                        btns[i].ToObject<tbFlatButton>().IsSelected = false;
                    }

                    if (btns[i].Title.Compare(pageNum.ToString()))
                    {
                        btns[i].ToObject<tbFlatButton>().IsSelected = true;
                    }
                }

                // Next stays enabled until the last page; Prev is enabled from page 2 on.
                btnTaskDetailNext.Enabled = pageNum < _pageDetailCount;
                btnTaskDetailPrev.Enabled = pageNum > 1;
            }
            else
            {
                addEmptyTaskDetailView(true);
            }
        }

        /// <summary>
        /// Lays viewEmptyTaskDetail over the detail table, with a message and image chosen by query
        /// success and display mode. It can also empty the table's data source.
        /// </summary>
        private void addEmptyTaskDetailView(bool cleartbvTaskDetail = false)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    addEmptyTaskDetailView(cleartbvTaskDetail);

                });
                return;
            }

            this.tbvTaskDetail.AddSubview(this.viewEmptyTaskDetail);
            // The size is read from the new superview, so this has to follow AddSubview.
            this.viewEmptyTaskDetail.SetFrameSize(this.viewEmptyTaskDetail.Superview.Frame.Size);
            this.viewEmptyTaskDetail.SetFrameOrigin(CGPoint.Empty);
            
            // The previous image is disposed before one of the three images below replaces it.
            imgEmptyTaskDetail.Image?.Dispose();
            // A failed header query shows the load-failure prompt. Otherwise Success mode shows
            // the empty-success text and any other mode shows the empty-failure text.
            if (this._taskDetailTitle.QuerySuccess)
            {
                if (taskDetailDisplayType == LoadTaskDetailTypeEnum.Success)
                {
                    lblEmptyTaskDetail.StringValue = "SendFiles_EmptyTaskSucc_Text".LocalBString();
                    imgEmptyTaskDetail.Image = "pic_missionsuccess.png".LocalImage();
                }
                else
                {
                    lblEmptyTaskDetail.StringValue = "SendFiles_EmptyTaskDetail_Text".LocalBString();
                    imgEmptyTaskDetail.Image = "pic_missionfailed.png".LocalImage();
                }
            }
            else
            {
                lblEmptyTaskDetail.StringValue = "SendFiles_LoadFail_Prompt".LocalBString();
                imgEmptyTaskDetail.Image = "pic_error.png".LocalImage();
            }

            if (cleartbvTaskDetail)
            {
                // When the table has no data source, the getter returns a new unattached instance,
                // so this clearing does not change what is on screen.
                var ds = this.tbvTaskDetailDataSource;
                ds.OriginalItems = null;
                ds.Items = null;
                this.tbvTaskDetail.ReloadData();
            }
        }



        /// <summary>
        /// Uses the same four-button window logic as the detail pager, driven by _pageHistoryCount.
        /// It also re-enables the refresh button and the table, sets the select-all state and
        /// supports a reset mode.
        /// </summary>
        private void setbtnTaskHistoryStatus(int pageNum, string fromModule, bool reset = false)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    setbtnTaskHistoryStatus(pageNum, fromModule, reset);

                });
                return;
            }

            btnRefreshTaskHistory.Enabled = true;
            tbvTaskHistory.Enabled = true;
            var ds = tbvTaskHistoryDataSource;
            
            // Select-all is enabled only when some row has distributing 0; with no rows it is
            // disabled and unchecked below.
            btnSelectAllTask.Enabled = ds.Items.Any((aa) =>
            {
                return aa.distributing == 0;
            });

            if (btnSelectAllTask.Enabled == false)
            {
                btnSelectAllTask.State = NSCellStateValue.Off;
            }
            refreshHistoryTools(ds);
            var btns = new NSButton[] { btnTaskHistory1, btnTaskHistory2, btnTaskHistory3, btnTaskHistory4 };
            var nums = new string[] { "", "", "", "" };

            if (pageNum > btnTaskHistory4.Title.ToInt32())
            {
                if (pageNum + 3 >= _pageHistoryCount)
                {
                    int foot = _pageHistoryCount - 3;
                    for (int k = foot; k <= _pageHistoryCount; k++)
                    {
                        nums[k - foot] = k.ToString();
                    }
                }
                else
                {
                    for (int m = pageNum; m < pageNum + 4; m++)
                    {
                        nums[m - pageNum] = m.ToString();
                    }
                }
            }
            else if (pageNum < btnTaskHistory1.Title.ToInt32())
            {
                if (pageNum - 3 >= 1)
                {
                    for (int n = pageNum - 3; n <= pageNum; n++)
                    {
                        nums[n - (pageNum - 3)] = n.ToString();
                    }
                }
                else
                {
                    for (int p = 1; p <= 4; p++)
                    {
                        nums[p - 1] = p.ToString();
                    }
                }
            }

            // Reset makes the titles end at pageNum: pageNum 6 gives 3..6. pageNum 2 sets only
            // entries 1 and 2, and the rest keep what the shift logic produced, or their old
            // titles if those entries are empty.
            if (reset)
            {
                if (pageNum < 4)
                {
                    for (int k = 1; k <= pageNum; k++)
                    {
                        nums[k - 1] = k.ToString();
                    }
                }
                else
                {
                    for (int k = pageNum - 3; k <= pageNum; k++)
                    {
                        nums[k - (pageNum - 3)] = k.ToString();
                    }
                }
            }

            for (int i = 0; i < btns.Length; i++)
            {
                if (nums[i].IsNotEmpty() && !nums[i].Compare(btns[i].Title))
                {
                    btns[i].Title = nums[i];
                }

                btns[i].Enabled = true;
                if (btns[i].ToObject<tbFlatButton>().IsSelected)
                {
                    btns[i].ToObject<tbFlatButton>().IsSelected = false;
                }

                if (btns[i].Title.Compare(pageNum.ToString()))
                {
                    btns[i].ToObject<tbFlatButton>().IsSelected = true;
                }
            }

            btnTaskHistoryNext.Enabled = pageNum < _pageHistoryCount;
            btnTaskHistoryPrev.Enabled = pageNum > 1;
        }



        /// <summary>
        /// Moves one page forward only while the current page is below the total.
        /// </summary>
        private void btnTaskHistoryNext_Activated(object sender, EventArgs e)
        {
            if (_pageHistoryNum < _pageHistoryCount)
            {
                loadHistorTasksByPage(_pageHistoryNum + 1, false, true, null);
            }
        }

        /// <summary>
        /// Moves one page back only from page 2 onward.
        /// </summary>
        private void btnTaskHistoryPrev_Activated(object sender, EventArgs e)
        {
            if (_pageHistoryNum > 1)
            {
                loadHistorTasksByPage(_pageHistoryNum - 1, false, true, null);
            }
        }

        private void btnDetailBack_Activated(object sender, EventArgs e)
        {
            goFirst();
        }



        /// <summary>
        /// Returns to the first panel. It stops both GIF animations and refreshes the current
        /// task's history row if there is one. It then animates viewFirst to x 0 and viewTaskDetail
        /// to four times NSScreen.MainScreen.MaxWidth(), parks the other panels at that same x and
        /// centers viewSelection.
        /// </summary>
        private void goFirst()
        {
            this.imgDistributing.Animates = false;
            this.imgDetailTitle.Animates = false;
            if (_currentTask_id.IsNotEmpty())
            {
                refreshtbvTaskHistory(_currentTask_id);
            }

            WinHelper.AnimatorViewForX(viewFirst, 0, null, 0f, viewTaskDetail,
                4 * NSScreen.MainScreen.MaxWidth(), 0);

            if (viewSelection.Superview != null)
            {
                // Horizontal centering that keeps Y: a superview 800 wide and a view 300 wide give
                // x 250.
                viewSelection.SetFrameOrigin(new CGPoint((viewSelection.Superview.Frame.Width - viewSelection.Frame.Width) / 2, viewSelection.Frame.Y).ToInt());
            }

            viewTaskSucc.SetFrameOrigin(new CGPoint(4 * NSScreen.MainScreen.MaxWidth(),
                                                viewTaskSucc.Frame.Y));

            viewUpload.SetFrameOrigin(new CGPoint(4 * NSScreen.MainScreen.MaxWidth(),
                                                viewUpload.Frame.Y));

            viewTransTask.SetFrameOrigin(new CGPoint(4 * NSScreen.MainScreen.MaxWidth(),
                                                viewTransTask.Frame.Y));
        }

        /// <summary>
        /// Does nothing when the upload table is empty. Otherwise it slides the transfer view out
        /// to the left and the detail view in, and resets both counters. It then draws a header
        /// that counts every tbvDevices row as still distributing, with zero failures and
        /// successes, and shows the cleared placeholder. It does not load the detail itself.
        /// </summary>
        private void btnViewDetail_Activated(object sender, EventArgs e)
        {
            if (tbvUploadTask.RowCount == 0)
            {
                return;
            }

            WinHelper.AnimatorViewForX(viewTransTask, -4 * NSScreen.MainScreen.MaxWidth(), null, 0f,
                                        viewTaskDetail, 0, 0);

            _taskDetailCount = 0;
            _pageDetailCount = 0;
            var ds = this.tbvDevicesDataSource;
            _taskDetailTitle = new SendFileTaskInfo(false)
            {
                task_id = _currentTask_id,
                distributing = ds.Items.Count,
                fail = 0,
                success = 0,
                QuerySuccess = true
            };
            setTaskDetailInfo(_taskDetailTitle);

            addEmptyTaskDetailView(true);
        }


        /// <summary>
        /// Falls back to a fresh, unattached instance when the table has no data source; "as"
        /// yields null if the source is of another type.
        /// </summary>
        private TBTableViewDataSourceForSendTaskDetail  tbvTaskDetailDataSource
        {
            get
            {
                return tbvTaskDetail.DataSource != null ?
                        tbvTaskDetail.DataSource as TBTableViewDataSourceForSendTaskDetail :
                            new TBTableViewDataSourceForSendTaskDetail();
            }
        }

        /// <summary>
        /// Reloads the header and the first page of a task in full. The UI is reset on the main
        /// thread, and the network work runs on a "loadTaskDetail" worker.
        /// </summary>
        private void loadTaskDetail(string taskId, Action action = null, bool isInitial = false,
                                     LoadTaskDetailTypeEnum getType = LoadTaskDetailTypeEnum.All, 
                                         bool isRefresh = false)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    loadTaskDetail(taskId, action, isInitial, getType, isRefresh);

                });
                return;
            }

            try
            {
                // RefreshCount is read before the worker replaces _taskDetailTitle, then copied
                // onto the new header object.
                var refreshCount = _taskDetailTitle != null ? _taskDetailTitle.RefreshCount : 0;
                if (this._taskDetailTitle != null) this._taskDetailTitle.IsLoading = true;
                // Counters and rows are cleared at once so no stale pages or rows are shown during
                // the load.
                _taskDetailCount = 0;
                _pageDetailCount = 0;
                tbvTaskDetailDataSource.Clear();
                this.tbvTaskDetail.ReloadData();
                // On refresh the header is blanked with an empty SendFileTaskInfo; passing false
                // keeps the current display mode.
                if (isRefresh)
                {   
                    this.setTaskDetailInfo(new SendFileTaskInfo(false), false);
                }

                this.viewEmptyTaskDetail.RemoveFromSuperview();
                // The tip is keyed "loadTaskDetail" over viewDetailList, and the same key hides it
                // in the second delegate given to Start below.
                this._guidTip.ShowTip("loadTaskDetail", this.viewDetailList, "", 0, () =>
                {
                    this.setTaskDetailTools(false);
                });
                // The worker fetches the header, then page 0 so the totals are computed. On no
                // rows it shows the cleared placeholder, redraws the header, clears IsLoading and
                // then calls action inside this delegate. Exceptions here are only logged.
                ThreadManager.ShareInstance.Start("loadTaskDetail", new ThreadStart(() =>
                {
                    try
                    {
                        _taskDetailTitle = loadTaskDetailTitle(taskId, isInitial);
                        _taskDetailTitle.RefreshCount = refreshCount;
                        if (!this.loadTaskDetail(0, taskId, isInitial, getType))
                        {
                            this.addEmptyTaskDetailView(true);
                        }
                        this.setTaskDetailInfo(_taskDetailTitle, false);
                        this._taskDetailTitle.IsLoading = false;
                        action?.Invoke();
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "loadTaskDetail.thd");
                    }
                }),
                () =>
                {
                    // The second delegate given to ThreadManager.Start hides the loading tip keyed
                    // "loadTaskDetail".
                    this._guidTip?.HideTip("loadTaskDetail");
                });
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "loadTaskDetail");
            }
        }


        /// <summary>
        /// The getter returns _taskDetailDisplayMode. The setter does not assign that field itself
        /// and only calls setActionViewSelected.
        /// </summary>
        LoadTaskDetailTypeEnum taskDetailDisplayType
        {
            get
            {
                return _taskDetailDisplayMode;
            }
            set
            {
                setActionViewSelected(value);
            }
        }

        /// <summary>
        /// Builds a centered title from a template. When template contains "{0}", numberText is
        /// inserted at that spot in black 15-point text. For example, "Sending {0} devices" with "3"
        /// gives gray "Sending ", black "3", then gray " devices". Without a placeholder, numberText
        /// is placed before template.
        /// </summary>
        private void setlblDistributingTitle(string numberText, string template)
        {
            var mstr = new NSMutableAttributedString();
            mstr.BeginEditing();
            if (template.IndexOf("{0}", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // Only the first two parts are used, so any text after a second "{0}" is dropped.
                var strp = template.Split("{0}");
                if (strp.Length > 0)
                {
                    mstr.Append(new NSAttributedString(strp[0], foregroundColor: ThemeColor.GrayTextColor));
                }

                // TrimEnd drops the two trailing spaces that setTaskDetailInfo appends, but the
                // branch without a placeholder keeps them.
                mstr.Append(new NSAttributedString(numberText.TrimEnd(),
                                        foregroundColor: ThemeColor.BlackTextColor,
                                        font: ThemeFont.SystemFontOfSize(15)));

                if (strp.Length > 1)
                {
                    mstr.Append(new NSAttributedString(strp[1], foregroundColor: ThemeColor.GrayTextColor));
                }
            }
            else
            {
                mstr.Append(new NSAttributedString(numberText,
                                        foregroundColor: ThemeColor.BlackTextColor,
                                        font: ThemeFont.SystemFontOfSize(15)));
                mstr.Append(new NSAttributedString(template, foregroundColor: ThemeColor.GrayTextColor));
            }

            var style = new NSMutableParagraphStyle()
            {
                LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                Alignment = NSTextAlignment.Center
            };

            // One centered paragraph style with middle truncation covers the whole string.
            mstr.AddAttribute(NSStringAttributeKey.ParagraphStyle, style, new NSRange(0, mstr.Length));
            mstr.EndEditing();

            this.lblDistributingTitle.AttributedStringValue = mstr;
            this.lblDistributingTitle.SizeToFit();
            // Centers the label in viewTaskDetail and vertically in viewDetailTools, one point
            // down: a width of 600 with a 200-wide label gives x 200. The spinner sits 20 points
            // left of the label.
            this.lblDistributingTitle.SetFrameOrigin(new CGPoint((this.viewTaskDetail.Frame.Width 
                - this.lblDistributingTitle.Frame.Width) / 2, (this.viewDetailTools.Frame.Height 
                    - this.lblDistributingTitle.Frame.Height) / 2 + 1).ToInt());
            this.imgDistributing.SetFrameOrigin(new CGPoint(this.lblDistributingTitle.Frame.Left - 20, 
                (this.viewDetailTools.Frame.Height - this.imgDistributing.Frame.Height) / 2 + 1).ToInt());
        }

        /// <summary>
        /// Draws the detail header from info: success and failure counts, the progress or done
        /// title with its icon, the retry tools and the layout of the detail tools.
        /// </summary>
        private void setTaskDetailInfo(SendFileTaskInfo info, bool setDetailDisplayMode = true)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    setTaskDetailInfo(info, setDetailDisplayMode);

                });
                return;
            }

            // A format string filled with "", so its placeholder vanishes and it becomes the small
            // suffix after each count.
            var str = "SendFiles_DeviceItems_Text".LocalBString();
            if (setDetailDisplayMode)
            {
                // Passing true resets the display mode to Failure before anything reads
                // taskDetailDisplayType below.
                setActionViewSelected(LoadTaskDetailTypeEnum.Failure);
            }

            // The spinner is hidden after a failed query, and both counts then show "--".
            imgDistributing.Hidden = !info.QuerySuccess;
            if (info.QuerySuccess)
            {
                setDiffFontLabel(lblDistributeSuccNum, info.success.ToString(), string.Format(str, ""));
                setDiffFontLabel(lblDistributeFailNum, info.fail.ToString(), string.Format(str, ""));
                this.imgDistributing.Image?.Dispose();
                // While devices are still distributing, the loading GIF runs and the count goes
                // into the progress title; at zero a static success icon and the success prompt
                // are shown.
                if (info.distributing > 0)
                {
                    this.imgDistributing.Animates = true;
                    this.imgDistributing.Image = "gif_loading.gif".LocalGifImage();
                    setlblDistributingTitle(string.Format("{0}  ", info.distributing.ToString()), 
                                            "Send_SendProgress_Text".LocalBString());
                }
                else
                {
                    this.imgDistributing.Animates = false;
                    this.imgDistributing.Image = "biz_ic_succ_16x16.png".LocalImage();
                    setlblDistributingTitle("", "Send_SendSuccess_Prompt".LocalBString());
                }
            }
            else
            {
                this.lblDistributeSuccNum.StringValue = "--";
                this.lblDistributeFailNum.StringValue = "--";
                this.lblDistributingTitle.StringValue = "";
                // A failed query also empties the detail rows.
                settbvTaskDetailDataSource(new List<SendFileTaskDetailInfo>(), true, false);
            }

            // Retry tools show only when something failed, and this check comes before the
            // Success-mode check so that Success mode always hides them.
            this.viewRetryTools.Hidden = info.fail == 0;
            if (taskDetailDisplayType == LoadTaskDetailTypeEnum.Success)
            {
                this.viewRetryTools.Hidden = true;
            }
            // The detail tools are hidden once nothing is distributing, and the title image
            // animates only while something is.
            setviewTaskDetailToolsStatus(info.distributing == 0);
            setimgDetaiLTitleImage(info.distributing > 0);
        }

        /// <summary>
        /// true hides the tools and lets the table's scroll container fill viewDetailList with a
        /// one-point inset. false shrinks it by the tools' height and moves it up: a 400x300 list
        /// with 40-high tools gives 398x259 at (1,41).
        /// </summary>
        private void setviewTaskDetailToolsStatus(bool state)
        {
            this.viewTaskDetailTools.Hidden = state;
            var atv = this.tbvTaskDetail.Superview.Superview;
            var pt = this.viewDetailList.Frame;
            if (state)
            {
                atv.SetFrameSize(new CGSize(pt.Width - 2, pt.Height - 1));
                atv.SetFrameOrigin(new CGPoint(1, 1));
            }
            else
            {
                atv.SetFrameSize(new CGSize(pt.Width - 2, pt.Height - viewTaskDetailTools.Frame.Height - 1));
                atv.SetFrameOrigin(new CGPoint(1, viewTaskDetailTools.Frame.Height + 1));
            }
        }

        /// <summary>
        /// Draws largeText at 16 points followed by smallText at 12 points, centered with middle
        /// truncation.
        /// </summary>
        private void setDiffFontLabel(NSTextField lbl, string largeText, string smallText)
        {
            using (var mstr = new NSMutableAttributedString())
            {
                mstr.BeginEditing();
                mstr.Append(new NSAttributedString(largeText, font: ThemeFont.SystemFontOfSize(16)));
                mstr.Append(new NSAttributedString(smallText, font: ThemeFont.SystemFontOfSize(12)));
                using (var style = new NSMutableParagraphStyle()
                {
                    LineBreakMode = NSLineBreakMode.TruncatingMiddle,
                    Alignment = NSTextAlignment.Center
                })
                {
                    mstr.AddAttribute(NSStringAttributeKey.ParagraphStyle, style, new NSRange(0, mstr.Length));
                    mstr.EndEditing();

                    lbl.AttributedStringValue = mstr;
                }
            }
        }

        private void setimgDetaiLTitleImage(bool distributing)
        {
            // The animation flag follows distributing, and the old image is disposed before the
            // GIF or the static picture replaces it.
            this.imgDetailTitle.Animates = distributing;
            this.imgDetailTitle.Image?.Dispose();
            if (distributing)
            {
                this.imgDetailTitle.Image = ResourcesHelper.GetResourceGifImage("biz_pic_distributing.gif");
            }
            else
            {
                this.imgDetailTitle.Image = "biz_pic_distribute.png".LocalImage();
            }
        }

        /// <summary>
        /// Each click advances the task one step: None to Create, Create to Upload, Upload to
        /// Distribution. Clicks at any other step are ignored.
        /// </summary>
        private void btnOk_Activated(object sender, EventArgs e)
        {
            switch (_taskStep)
            {
                case TaskStepEnum.None:
                    this.doTask(TaskStepEnum.Create);
                    break;
                case TaskStepEnum.Create:
                    this.doTask(TaskStepEnum.Upload);
                    break;
                case TaskStepEnum.Upload:
                    this.doTask(TaskStepEnum.Distribution);
                    break;
                default:
                    break;
            }
        }



        private void showTextAlertOK(string msg, string title = "")
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    showTextAlertOK(msg, title);

                });
                return;
            }

            // An empty title falls back to the localized send-selector title.
            if (title.IsEmpty())
            {
                title = "SD_Selector_Send_Title_Text".LocalBString();
            }

            var alert = new AirAlert(title, "Common_OK".LocalString(), msg);
            AirSocket.ShareInstance.ShowAlert(alert);
        }

        /// <summary>
        /// Enables or disables every selection and send-option control together, re-posting to the
        /// main thread when needed.
        /// </summary>
        private void setTaskButtonsEnabled(bool state)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    setTaskButtonsEnabled(state);

                });
                return;
            }

            btnOk.Enabled = state;
            btnCancel.Enabled = state;
            txtSearch.Enabled = state;
            btnSelectedFiles.Enabled = state;
            btnSelectedAllDevices.Enabled = state;
            btnCancelSelected.Enabled = state;

            outlineDevices.Enabled = state;
            tbvDevices.Enabled = state;
            tbvSendFiles.Enabled = state;

            btnAutoInstallApk.Enabled = state;
            btnCoverFile.Enabled = state;
            btnSelectSavePath.Enabled = state;
        }
    }
}
