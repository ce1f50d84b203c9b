using System;
using System.Collections.Generic;
using AppKit;
using Foundation;
using CoreGraphics;
namespace GarroVik
{
  public class tbSpecialButton : NSButton { public tbSpecialButton(){} }
  public class TBTitleView : tbStandWindowButtonView { public TBTitleView(CGSize s, nfloat h, StandWindowButtonEnum b){} }
  public class TBTableView : NSTableView { public TBTableView(){} }
  public class tbTextView : NSTextView { public tbTextView(){} }
  public class TBTextViewDelegate : NSTextViewDelegate { public TBTextViewDelegate(){} }
  public class CustomLinkActionEventArgs : EventArgs { }
  public class tbImageBrowserItem : NSObject { }
  public class tbImageBrowserEventArgs : EventArgs { }
  public class SwitchButtonItem { }
  public class DrawTitle { }
  public class MultiComparer<T> : IComparer<T> { public int Compare(T a, T b){return 0;} }
  public class tbNSMenuDelegate : NSMenuDelegate { }
  public class NetworkData { }
  public class SDFSeletorController : NSViewController {}
  public class RemoteSupportController : NSViewController {}
  public class OpenAudioOptionController : NSWindowController {}
  public class Feedback : NSWindow {}
}
