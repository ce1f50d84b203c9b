using System;
using AppKit;
using Foundation;
using ObjCRuntime;



namespace GarroVik
{
  /// <summary>
  /// Window of the storage-access notice; all behaviour lives in its controller.
  /// </summary>
  [Register("File4x4PromptWindow")]
  public class File4x4PromptWindow : tbNSWindow
  {
    #region Constructors

    // Called when created from unmanaged code
    public File4x4PromptWindow(IntPtr handle) : base(handle)
    {
    }
    // Called when created directly from a XIB file
    [Export("initWithCoder:")]
    public File4x4PromptWindow(NSCoder coder) : base(coder)
    {
    }

    #endregion Constructors


    public override void AwakeFromNib()
    {
      base.AwakeFromNib();
    }


    void ReleaseDesignerOutlets()
    {
    }
  }
}
