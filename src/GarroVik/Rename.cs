/*
 * Window class for the rename dialog. It passes construction and AwakeFromNib through to
 * tbNSWindow, and RenameController does all the rename work.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
  [Register ("Rename")]
  public partial class Rename : tbNSWindow
  {
    #region Constructors

    public Rename (IntPtr handle) : base (handle)
    {
    }

    [Export ("initWithCoder:")]
    public Rename (NSCoder coder) : base (coder)
    {
    }
    #endregion

    #region override
    public override void AwakeFromNib ()
    {
      base.AwakeFromNib ();
    }
    #endregion
  }
}
