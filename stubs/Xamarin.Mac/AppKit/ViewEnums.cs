// Stand-in for macOS (AppKit): the enumerations of views, controls, cells, images, text, events
// and drawing that GarroVik uses, with AppKit's values.
using System;

namespace AppKit
{
    public enum NSCompositingOperation : ulong
    {
        Clear, Copy, SourceOver, SourceIn, SourceOut, SourceAtop, DestinationOver, DestinationIn,
        DestinationOut, DestinationAtop, Xor, PlusDarker, Highlight, PlusLighter, Multiply, Screen,
        Overlay, Darken, Lighten, ColorDodge, ColorBurn, HardLight, SoftLight, Difference, Exclusion,
        Hue, Saturation, Color, Luminosity
    }

    public enum NSTextAlignment : ulong { Left = 0, Right = 1, Center = 2, Justified = 3, Natural = 4 }

    public enum NSCellStateValue : long { Mixed = -1, Off = 0, On = 1 }

    [Flags]
    public enum NSTrackingAreaOptions : ulong
    {
        MouseEnteredAndExited = 0x01, MouseMoved = 0x02, CursorUpdate = 0x04,
        ActiveWhenFirstResponder = 0x10, ActiveInKeyWindow = 0x20, ActiveInActiveApp = 0x40, ActiveAlways = 0x80,
        AssumeInside = 0x100, InVisibleRect = 0x200, EnabledDuringMouseDrag = 0x400
    }

    public enum NSLineBreakMode : ulong
    {
        ByWordWrapping = 0, CharWrapping = 1, Clipping = 2, TruncatingHead = 3, TruncatingTail = 4, TruncatingMiddle = 5,
        ByTruncatingTail = TruncatingTail
    }

    public enum NSEventType : ulong
    {
        LeftMouseDown = 1, LeftMouseUp = 2, RightMouseDown = 3, RightMouseUp = 4, MouseMoved = 5,
        LeftMouseDragged = 6, RightMouseDragged = 7, MouseEntered = 8, MouseExited = 9, KeyDown = 10, KeyUp = 11,
        FlagsChanged = 12, AppKitDefined = 13, SystemDefined = 14, ApplicationDefined = 15, Periodic = 16,
        CursorUpdate = 17, ScrollWheel = 22, TabletPoint = 23, TabletProximity = 24, OtherMouseDown = 25,
        OtherMouseUp = 26, OtherMouseDragged = 27, Gesture = 29, Magnify = 30, Swipe = 31, Rotate = 18,
        BeginGesture = 19, EndGesture = 20, SmartMagnify = 32, QuickLook = 33, Pressure = 34, DirectTouch = 37
    }

    [Flags]
    public enum NSEventModifierMask : ulong
    {
        AlphaShiftKeyMask = 1 << 16, ShiftKeyMask = 1 << 17, ControlKeyMask = 1 << 18, AlternateKeyMask = 1 << 19,
        CommandKeyMask = 1 << 20, NumericPadKeyMask = 1 << 21, HelpKeyMask = 1 << 22, FunctionKeyMask = 1 << 23,
        DeviceIndependentModifierFlagsMask = 0xffff0000
    }

    [Flags]
    public enum NSEventMask : ulong
    {
        LeftMouseDown = 1UL << 1, LeftMouseUp = 1UL << 2, RightMouseDown = 1UL << 3, RightMouseUp = 1UL << 4,
        MouseMoved = 1UL << 5, LeftMouseDragged = 1UL << 6, RightMouseDragged = 1UL << 7, MouseEntered = 1UL << 8,
        MouseExited = 1UL << 9, KeyDown = 1UL << 10, KeyUp = 1UL << 11, FlagsChanged = 1UL << 12,
        AppKitDefined = 1UL << 13, SystemDefined = 1UL << 14, ApplicationDefined = 1UL << 15, Periodic = 1UL << 16,
        CursorUpdate = 1UL << 17, ScrollWheel = 1UL << 22, OtherMouseDown = 1UL << 25, OtherMouseUp = 1UL << 26,
        OtherMouseDragged = 1UL << 27, AnyEvent = ulong.MaxValue
    }

    [Flags]
    public enum NSViewResizingMask : ulong
    {
        NotSizable = 0, MinXMargin = 1, WidthSizable = 2, MaxXMargin = 4, MinYMargin = 8, HeightSizable = 16, MaxYMargin = 32
    }

    public enum NSBitmapImageFileType : ulong { Tiff = 0, Bmp = 1, Gif = 2, Jpeg = 3, Png = 4, Jpeg2000 = 5 }

    public enum NSImageInterpolation : ulong { Default = 0, None = 1, Low = 2, High = 3, Medium = 4 }

    public enum NSCellImagePosition : ulong
    {
        NoImage = 0, ImageOnly = 1, ImageLeft = 2, ImageRight = 3, ImageBelow = 4, ImageAbove = 5, ImageOverlaps = 6,
        ImageLeading = 7, ImageTrailing = 8
    }

    public enum NSRectEdge : ulong { MinXEdge = 0, MinYEdge = 1, MaxXEdge = 2, MaxYEdge = 3 }

    [Flags]
    public enum NSStringDrawingOptions : ulong
    {
        UsesLineFragmentOrigin = 1, UsesFontLeading = 2, DisableScreenFontSubstitution = 4,
        UsesDeviceMetrics = 8, OneShot = 16, TruncatesLastVisibleLine = 32
    }

    public enum NSWindingRule : ulong { NonZero = 0, EvenOdd = 1 }

    public enum NSLineCapStyle : ulong { Butt = 0, Round = 1, Square = 2 }

    public enum NSLineJoinStyle : ulong { Miter = 0, Round = 1, Bevel = 2 }

    [Flags]
    public enum NSEventPhase : ulong
    {
        None = 0, Began = 1, Stationary = 2, Changed = 4, Ended = 8, Cancelled = 16, MayBegin = 32
    }

    [Flags]
    public enum NSUnderlineStyle : long
    {
        None = 0, Single = 1, Thick = 2, Double = 9,
        PatternDot = 0x100, PatternDash = 0x200, PatternDashDot = 0x300, PatternDashDotDot = 0x400, ByWord = 0x8000
    }

    [Flags]
    public enum NSTouchPhase : ulong
    {
        Began = 1, Moved = 2, Stationary = 4, Ended = 8, Cancelled = 16,
        Touching = Began | Moved | Stationary, Any = ulong.MaxValue
    }

    [Flags]
    public enum NSFontTraitMask : ulong
    {
        Italic = 1, Bold = 2, Unbold = 4, NonStandardCharacterSet = 8, Narrow = 0x10, Expanded = 0x20,
        Condensed = 0x40, SmallCaps = 0x80, Poster = 0x100, Compressed = 0x200, FixedPitch = 0x400, Unitalic = 0x1000000
    }

    public enum NSFocusRingType : ulong { Default = 0, None = 1, Exterior = 2 }

    public enum NSImageName
    {
        Folder, RefreshTemplate
    }

    public enum NSImageAlignment : ulong
    {
        Center = 0, Top, TopLeft, TopRight, Left, Bottom, BottomLeft, BottomRight, Right
    }

    public enum NSImageScaling : ulong { ProportionallyDown = 0, AxesIndependently, None, ProportionallyUpOrDown }

    public enum NSScrollerPart : ulong { None = 0, DecrementPage, Knob, IncrementPage, DecrementLine, IncrementLine, KnobSlot }

    public enum NSButtonType : ulong
    {
        MomentaryLightButton = 0, PushOnPushOff = 1, Toggle = 2, Switch = 3, Radio = 4, MomentaryChange = 5,
        OnOff = 6, MomentaryPushIn = 7, Accelerator = 8, MultiLevelAccelerator = 9
    }

    public enum NSBezelStyle : ulong
    {
        Rounded = 1, RegularSquare = 2, ThickSquare = 3, ThickerSquare = 4, Disclosure = 5, ShadowlessSquare = 6,
        Circular = 7, TexturedSquare = 8, HelpButton = 9, SmallSquare = 10, TexturedRounded = 11,
        RoundRect = 12, Recessed = 13, RoundedDisclosure = 14, Inline = 15
    }

    public enum NSTextLayoutOrientation : long { Horizontal = 0, Vertical = 1 }

    [Flags]
    public enum NSSpellingState : long { None = 0, Spelling = 1, Grammar = 2 }

    public enum NSLigatureType : long { None = 0, Default = 1, All = 2 }

    public enum NSTypesetterBehavior : long
    {
        LatestBehavior = -1, TypesetterLatestBehavior = -1, OriginalBehavior = 0,
        Behavior_10_2_WithCompatibility = 1, Behavior_10_2 = 2, Behavior_10_3 = 3, Behavior_10_4 = 4
    }

    public enum NSSelectionGranularity : ulong { Character = 0, Word = 1, Paragraph = 2 }

    public enum NSSelectionAffinity : ulong { Upstream = 0, Downstream = 1 }

    public enum NSProgressIndicatorStyle : ulong { Bar = 0, Spinning = 1 }

    public enum NSTableViewDropOperation : ulong { On = 0, Above = 1 }

    [Flags]
    public enum NSDragOperation : ulong
    {
        None = 0, Copy = 1, Link = 2, Generic = 4, Private = 8, AllObsolete = 15, Move = 16, Delete = 32,
        Every = ulong.MaxValue, All = ulong.MaxValue
    }

    public enum NSTableViewSelectionHighlightStyle : long { None = -1, Regular = 0, SourceList = 1 }

    public enum NSBorderType : ulong { NoBorder = 0, LineBorder = 1, BezelBorder = 2, GrooveBorder = 3 }

    public enum NSControlSize : ulong { Regular = 0, Small = 1, Mini = 2, Large = 3 }

    public enum NSScrollerStyle : long { Legacy = 0, Overlay = 1 }

    public enum NSWritingDirection : long { Natural = -1, LeftToRight = 0, RightToLeft = 1 }

}
