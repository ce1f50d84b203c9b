/*
 * A window controller for the log upload window, which zips the logs folder and then either moves
 * the archive to the desktop or posts it to the issue built from the bug type and ID fields; it
 * can also delete the logs. AwakeFromNib prefills the date and time with the current clock and the
 * bug fields from shared settings, then wires up the buttons. Both zip handlers build the archive
 * name from the OS version and the date and time fields, so edits to those fields change the name.
 * Each long-running handler disables its own button and enables it again in a finally block.
 */
using AppKit;
using Foundation;
using System;
using System.IO;

namespace GarroVik
{
    [Register("UploadLogController")]
    public class UploadLogController : NSWindowController
    {
        #region Constructors

        // Called when created from unmanaged code
        public UploadLogController(IntPtr handle) : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public UploadLogController(NSCoder coder) : base(coder)
        {
        }

        // Call to load from the XIB/NIB file
        public UploadLogController() : base("UploadLog")
        {
        }
        #endregion

        //strongly typed window accessor
        public new UploadLog Window => (UploadLog)base.Window;


        /// <summary>
        /// Runs once the nib's outlets are connected, so every field and button used below is
        /// available here.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            using (new NSAutoreleasePool())
            {
                Window.MovableByWindowBackground = true;
                // Lets AppKit release the window when it closes, because both the close and clear
                // handlers only call Close.
                Window.ReleasedWhenClosed = true;          

                // These formats are the ones the zip handlers rely on: slashes and colons are
                // stripped, so yyyy/MM/dd and HH:mm become yyyyMMdd and HHmm in the archive name.
                txtDate.StringValue = DateTime.Now.ToString("yyyy/MM/dd");
                txtTime.StringValue = DateTime.Now.ToString("HH:mm");

                // Comes from shared settings, which the upload handler writes back, so the last
                // bug the user entered reappears next time.
                txtBugType.StringValue = AirConfig.Shares.BugType;
                txtBugId.StringValue = AirConfig.Shares.BugID;
    
                btnUpload.Activated += new EventHandler(btnUpload_Activated);
                btnCreateToDesktop.Activated += new EventHandler(btnCreateToDesktop_Activated);
                btnCloseWindow.Activated += new EventHandler(btnCloseWindow_Activated);
                btnClearLogs.Activated += new EventHandler(btnClearLogs_Activated);
                btnRefresh.Activated += new EventHandler(btnRefresh_Activated);

                btnRefresh.Image = NSImage.ImageNamed(NSImageName.RefreshTemplate);
                lblLogFile.StringValue = "";
                lblStatus.StringValue = "";
                lblError.StringValue = "";

                btnCreateToDesktop.Title = "Create Logs Zip To Desktop";
                btnUpload.Title = "Upload Logs To JIRA";
                btnClearLogs.Title = "Clear All Logs";
                btnCloseWindow.Title = "Close Window";

            }
        }

        /// <summary>
        /// Only resets the date and time, so the archive name matches the current minute; the bug
        /// fields are left as typed.
        /// </summary>
        private void btnRefresh_Activated(object sender, EventArgs e)
        {
            txtDate.StringValue = DateTime.Now.ToString("yyyy/MM/dd");
            txtTime.StringValue = DateTime.Now.ToString("HH:mm");
        }

        private void btnClearLogs_Activated(object sender, EventArgs e)
        {
            // The label is set just before the window closes, so the user sees no lasting
            // confirmation.
            FileHelper.DeleteLogFolder();
            lblError.StringValue = "Clear All";

            Window.Close();
        }

        private void btnCloseWindow_Activated(object sender, EventArgs e)
        {
            Window.Close();
        }

        /// <summary>
        /// Zips the logs into the documents folder, moves the archive to the desktop, and reports
        /// each outcome in lblError.
        /// </summary>
        private void btnCreateToDesktop_Activated(object sender, EventArgs e)
        {
            try
            {
                btnCreateToDesktop.Enabled = false;
                lblError.StringValue = "";
                string date = txtDate.StringValue.Trim();
                string time = txtTime.StringValue.Trim();
              
                // With a version string such as 10.15.7 the result is Log-10157-yyyyMMdd-HHmm.zip;
                // only dots, slashes and colons are removed, so any other characters typed into
                // the fields stay in the name.
                string zipName = string.Format("Log-{0}-{1}-{2}.zip", Common.GetOSVersion().Replace(".",""),
                    date.Replace("/", ""), time.Replace(":", ""));
                string zipPath = Folder.DocumentFolder + "/" + zipName;
                lblLogFile.StringValue = zipPath;

                // Runs the system zip tool with the logs folder as its working directory, so
                // archive entries are relative to that folder; success is judged by the existence
                // checks below, not by the exit status.
                AirHelper.DoTaskWaitUntilExit("/usr/bin/zip", Folder.LogsFolder,
                    new string[] { "-r", zipPath, ".", "-i", "*", Folder.LogsFolder });

                if (System.IO.File.Exists(zipPath))
                {
                    string desktopPath = Folder.DesktopFolder + "/" + zipName;
                    ObjectExtension.MoveFile(zipPath, desktopPath);

                    // Checks the desktop copy so that a move that fails without throwing is still
                    // reported.
                    if (System.IO.File.Exists(desktopPath))
                    {
                        lblError.StringValue = string.Format("copy {0} to desktop success", zipName);
                    }
                    else
                    {
                        lblError.StringValue = "copy to desktop failure";
                    }
                }
                else
                {
                    lblError.StringValue = "zip file not found!";
                }
             
            }
            catch (Exception ex)
            {
                // Exceptions are only logged here; unlike the upload handler, nothing is shown to
                // the user.
                Log.Warning(ex, "btnCreateToDesktop_Activated");
            }
            finally
            {
                btnCreateToDesktop.Enabled = true;
            }

        }

        /// <summary>
        /// Zips the logs, saves the bug fields to settings, posts the archive to the issue's
        /// attachments endpoint, shows the result and deletes the local zip.
        /// </summary>
        private void btnUpload_Activated(object sender, EventArgs e)
        {
          
            lblError.StringValue = "";
            lblStatus.StringValue = "";
            // Disabled before the try so the finally block enables it again on every path,
            // including exceptions.
            btnUpload.Enabled = false;
            try
            {

                string type = txtBugType.StringValue.Trim();
                string id = txtBugId.StringValue.Trim();
                string date = txtDate.StringValue.Trim();
                string time = txtTime.StringValue.Trim();

                string zipName = string.Format("Log-{0}-{1}-{2}.zip", Common.GetOSVersion().Replace(".",""),
                    date.Replace("/", ""), time.Replace(":", ""));
                string zipPath = Folder.DocumentFolder + "/" + zipName;
                lblLogFile.StringValue = zipPath;

                AirHelper.DoTaskWaitUntilExit("/usr/bin/zip", Folder.LogsFolder,
                    new string[] { "-r", zipPath, ".", "-i", "*", Folder.LogsFolder });

                // The fields are saved before the zip is checked, so they persist even when the
                // upload is never attempted.
                AirConfig.Shares.BugType = type;
                AirConfig.Shares.BugID = id;
                AirConfig.Shares.SaveSetting(false);

                if (System.IO.File.Exists(zipPath))
                {
                    // The issue key is type-id, so type ABC with ID 123 posts to the attachments
                    // of issue ABC-123; empty fields still produce a URL.
                    string uri = string.Format("http://203.0.113.10:8090/rest/api/2/issue/{0}-{1}/attachments", type, id);

                    string result = WebHelper.Shares.PostToJira(uri, zipPath, "btnUpload_Activated");
                    // A result of "1" is treated as success, and any other string is shown as the
                    // status text.
                    lblStatus.StringValue = (ObjectExtension.Compare(result, "1") ? "Success" : result);
                   
                    // The local archive is deleted whatever the post returned, so a retry zips the
                    // logs again.
                    ObjectExtension.DeleteFile(zipPath);
                }
                else
                {
                    lblError.StringValue = string.Format("zip file {0} not found!", zipName);                  
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "btnUpload_Activated");
                // Shows the exception message, which leaves lblStatus empty because it was cleared
                // at the start.
                lblError.StringValue = ex.Message;
            }
            finally
            {
                btnUpload.Enabled = true;
            }
        }

        /// <summary>
        /// The outlet properties are filled in from the UploadLog nib when it loads.
        /// </summary>
        [Outlet]
        AppKit.NSButton btnClearLogs { get; set; }

        [Outlet]
        AppKit.NSButton btnCloseWindow { get; set; }

        [Outlet]
        AppKit.NSButton btnCreateToDesktop { get; set; }

        [Outlet]
        AppKit.NSButton btnRefresh { get; set; }

        [Outlet]
        AppKit.NSButton btnUpload { get; set; }

        [Outlet]
        AppKit.NSTextField lblError { get; set; }

        [Outlet]
        AppKit.NSTextField lblLogFile { get; set; }

        [Outlet]
        AppKit.NSTextField lblStatus { get; set; }

        [Outlet]
        AppKit.NSTextField txtBugId { get; set; }

        [Outlet]
        AppKit.NSTextField txtBugType { get; set; }

        [Outlet]
        AppKit.NSTextField txtDate { get; set; }

        [Outlet]
        AppKit.NSTextField txtTime { get; set; }

        /// <summary>
        /// Disposes each connected outlet and clears the reference; the null checks skip outlets
        /// that were never connected or that are already released.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (btnUpload != null)
            {
                btnUpload.Dispose();
                btnUpload = null;
            }

            if (lblLogFile != null)
            {
                lblLogFile.Dispose();
                lblLogFile = null;
            }

            if (lblStatus != null)
            {
                lblStatus.Dispose();
                lblStatus = null;
            }

            if (txtBugId != null)
            {
                txtBugId.Dispose();
                txtBugId = null;
            }

            if (txtBugType != null)
            {
                txtBugType.Dispose();
                txtBugType = null;
            }

            if (txtDate != null)
            {
                txtDate.Dispose();
                txtDate = null;
            }

            if (txtTime != null)
            {
                txtTime.Dispose();
                txtTime = null;
            }

            if (btnCreateToDesktop != null)
            {
                btnCreateToDesktop.Dispose();
                btnCreateToDesktop = null;
            }

            if (btnCloseWindow != null)
            {
                btnCloseWindow.Dispose();
                btnCloseWindow = null;
            }

            if (lblError != null)
            {
                lblError.Dispose();
                lblError = null;
            }

            if (btnClearLogs != null)
            {
                btnClearLogs.Dispose();
                btnClearLogs = null;
            }

            if (btnRefresh != null)
            {
                btnRefresh.Dispose();
                btnRefresh = null;
            }
        }
    }
}
