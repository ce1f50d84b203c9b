/*
 * Shows the progress of a file upload or download in a sheet with a message, speed, file counter,
 * progress bar and cancel button. The code-based constructor stores the file adapter and the
 * transfer direction. AwakeFromNib fills in placeholder texts, styles the progress bar and wires
 * the cancel button. The owner then passes each transfer event to Refresh, which updates the
 * labels and bar. Refresh also resets the direction that cancel acts on.
 */
using System;

using Foundation;
using AppKit;
using System.IO;

namespace GarroVik
{
    [Register("BusinessFileManagerTransController")]
    public partial class BusinessFileManagerTransController : NSWindowController
    {
        AirFileAdapter _fileAdapter;
        /// <summary>
        /// True for uploads; decides whether cancel calls CancelUpload or CancelDownload, and is
        /// overwritten by each Refresh call.
        /// </summary>
        bool _isUpFile;

        #region Constructors

        // Called when created from unmanaged code
        public BusinessFileManagerTransController(IntPtr handle) : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public BusinessFileManagerTransController(NSCoder coder) : base(coder)
        {
        }

        public BusinessFileManagerTransController(AirFileAdapter fileAdapter, bool isUpFile) : base("BusinessFileManagerTrans")
        {
            _fileAdapter = fileAdapter;
            _isUpFile = isUpFile;
        }

        #endregion

        //strongly typed window accessor
        public new BusinessFileManagerTrans Window
        {
            get
            {
                return (BusinessFileManagerTrans)base.Window;
            }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            lblMsg.StringValue = "File_Ready_Text".LocalBString();
            btnCancel.Activated += btnCancel_Activated;
            lblSpeed.StringValue = "";
            lblFileCount.StringValue = "";
            btnCancel.Title = "Common_Cancel".LocalString();
            prgTrans.ToObject<tbProgressbarImageView>().ProgressColor = ThemeColor.ProgressBarBlueColor;
            // A corner radius of half the bar height gives rounded ends; for example, an
            // 8-point-tall bar gets radius 4.
            prgTrans.ToObject<tbProgressbarImageView>().CornerValue = (float)(prgTrans.Frame.Height / 2);

            Window.ContentView.ToObject<WhiteView>().BackgroundColor = ThemeColor.BackgroundColor;
        }

        void btnCancel_Activated(object sender, EventArgs e)
        {
            // Logs the cancel click for the adapter's device, then cancels the transfer in the
            // current direction.
            TDConnector.ShareInstance.Collect(_fileAdapter.Device, AirModelKey.FileManager, AirModelKey.FMClickCancelTrans);
            if (_isUpFile)
                _fileAdapter.CancelUpload();
            else
                _fileAdapter.CancelDownload();
        }

		public void Refresh(AirFileOperateArgs e)
		{
            var tro = prgTrans.ToObject<tbProgressbarImageView>();

            // Set before the checks below, so an event whose operation is neither upload nor
            // download leaves the labels unchanged but makes cancel target downloads.
            _isUpFile = e.Operate == AirFileOperateEnum.Upload;

            if (e.Operate == AirFileOperateEnum.Upload)
            {
                if (e.State == AirCloudStateEnum.Running || e.State == AirCloudStateEnum.Start)
                {
                    // A grouped transfer takes its progress from the parent item, so the bar shows
                    // overall progress while the message names the current file.
                    int value = (e.TransItem.Parent ?? e.TransItem).ProgressValue;
                    lblMsg.StringValue = string.Format("File_Upload_Now_Tip".LocalString(), Path.GetFileName(e.TransItem.SourceFile));
                    lblSpeed.StringValue = e.TransItem.Speed;
                    // Shows completed over total; for example, 3 of 10 files reads "3/10".
                    lblFileCount.StringValue = string.Format("{0}/{1}", e.TransItem.CompletedCount, e.TransItem.FileCount);
                    tro.ProgressValue = value;
                }
                else
                {
                    // Any state other than Start or Running resets the panel to the ready text
                    // with empty speed, empty counter and an empty bar.
                    lblMsg.StringValue = "File_Upload_Ready_Text".LocalBString();
                    lblSpeed.StringValue = "";
                    lblFileCount.StringValue = "";
                    tro.ProgressValue = 0;
                }
            }
            else if (e.Operate == AirFileOperateEnum.Download)
            {
                // Same layout as the upload branch, using the download texts.
                if (e.State == AirCloudStateEnum.Running || e.State == AirCloudStateEnum.Start)
                {
                    int value = (e.TransItem.Parent ?? e.TransItem).ProgressValue;
                    lblMsg.StringValue = string.Format("File_Download_File_Now_Tip".LocalString(), Path.GetFileName(e.TransItem.SourceFile));
                    lblSpeed.StringValue = e.TransItem.Speed;
                    lblFileCount.StringValue = string.Format("{0}/{1}", e.TransItem.CompletedCount, e.TransItem.FileCount);
                    tro.ProgressValue = value;
                }
                else
                {
                    lblMsg.StringValue = "File_Download_Ready_Text".LocalBString();
                    lblSpeed.StringValue = "";
                    lblFileCount.StringValue = "";
                    tro.ProgressValue = 0;
                }
            }
		}
    }
}
