/*
 * Turns one received binary frame into screenshot event data, and also holds image objects built
 * later. The byte-array constructor reads an optional leading mode byte. Except for camera frames,
 * it then decodes a fixed 128-byte UTF-8 header and pulls numeric fields out of it by plain text
 * search with FindIntParam. It then copies the DataLength bytes that follow into ImageData. Image
 * picks an NSImage from whichever source is set, and Dispose releases the native image objects.
 */
using System;
using CoreGraphics;
using System.Text;

namespace GarroVik {
    public class AirMirrorScreenshotArgs : EventArgs {
        public bool IsNewWebRTC;
        public string PathImage;
        bool _isFirst;
        Foundation.NSData _imageData;
        CoreGraphics.CGImage _cgImage;
        CoreGraphics.CGRect _displayRect;

        bool _fromStream;
        AirFeatureTypeEnum _mode;
        AirMirror _mirrorObject;
        int _currentConnect;
        CoreGraphics.CGRect _realScreenRect;
        int _dataLength;
        bool _lockScreen;
        ScreenRotationEnum _rotation;
        ScreenRotationEnum _imageRotation;
        ScreenRotationEnum _screenRotation;
        int _scale;
        int _flag;
        int _msgId;
        CoreGraphics.CGSize _imageSize;
        long _frames;
        string _deviceId;
        AirMirrorQualityEnum _quality;
        long _currentFrame;
        /// <summary>
        /// Characters that end a field value in the text searches: a comma or a closing square
        /// bracket.
        /// </summary>
        readonly char[] _splitChars;

        public AirMirrorScreenshotArgs() {
            PathImage = string.Empty;
            _splitChars = new char[] { ',', ']' };
        }
        public AirMirrorScreenshotArgs(AirMirror mirrorObject) {
            PathImage = string.Empty;
            _splitChars = new char[] { ',', ']' };
            MirrorObject = mirrorObject;
        }
        /// <summary>
        /// The expected layout is an optional mode byte, then a 128-byte header unless the frame is
        /// a camera frame, then the payload. Any exception is logged and swallowed, so the object
        /// keeps whatever fields were set before the failure.
        /// </summary>
        public AirMirrorScreenshotArgs(AirMirror mirrorObject, byte[] data)
            : this(mirrorObject) {
            try {
                using (new Foundation.NSAutoreleasePool()) {
                    int beginIndex = 0;
                    // Header length, and since the payload starts right after the header, also the
                    // payload offset past beginIndex.
                    int maxIndexOfData = 128;
                    byte temp;
                    temp = data[0];
                    // A first byte of 0x10 or 0x20 is used up as the mode marker, so the header
                    // starts at index 1. Any other value is read as the first header byte, and
                    // beginIndex stays 0.
                    if (temp == 0x10) {
                        beginIndex = 1;
                        ImageMode = AirFeatureTypeEnum.VirtualDisplay;
                    }
                    else if (temp == 0x20) {
                        beginIndex = 1;
                        ImageMode = AirFeatureTypeEnum.Camera;
                    }
                    else {
                        ImageMode = AirFeatureTypeEnum.AirMirror;
                    }

                    //check is camera
                    if (ImageMode == AirFeatureTypeEnum.Camera) {
                        // Camera frames carry no header, so the whole rest of the frame after the
                        // marker byte is image data. For example, a 5001-byte frame gives
                        // DataLength 5000.
                        DataLength = data.Length - beginIndex;
                        // A header length of zero makes the copy below start right after the
                        // marker byte.
                        maxIndexOfData = 0;
                    }
                    else {
                        // Frames shorter than 128 bytes give an empty header, so every field keeps
                        // its default, DataLength stays 0 and no payload is copied.
                        string jsonString = (data.Length < maxIndexOfData)
                                                ? ""
                                                : Encoding.UTF8.GetString(data, beginIndex,
                                                                      maxIndexOfData);
                        if (jsonString.Length > 0) {
                            // FindIntParam returns 0 for any key not found, so absent fields
                            // become 0 instead of failing.
                            int uploadableWidth = FindIntParam(jsonString, "\"w\":");
                            int uploadableHeight = FindIntParam(jsonString, "\"h\":");

                            int screenShowX = FindIntParam(jsonString, "\"x\":");
                            int screenShowY = FindIntParam(jsonString, "\"y\":");
                            int screenShowWidth = FindIntParam(jsonString, "\"width\":");
                            int screenShowHeight = FindIntParam(jsonString, "\"height\":");
                            DisplayRect = new CGRect((float)screenShowX, (float)screenShowY,
                                                 (float)screenShowWidth, (float)screenShowHeight);

                            // Each side falls back to the display size when w or h is 0 or absent.
                            // For example, with w missing, width 720 and h 1600, the rect is 720
                            // by 1600.
                            RealScreenRect = new CGRect(0, 0,
                                                    uploadableWidth == 0 ? (float)screenShowWidth : (float)uploadableWidth,
                                                    uploadableHeight == 0 ? (float)screenShowHeight : (float)uploadableHeight
                                                    );

                            MsgId = FindIntParam(jsonString, "\"message_id\":");
                            // Only message_id 1 marks the first frame.
                            IsFirst = MsgId == 0x01;
                            DataLength = FindIntParam(jsonString, "\"data_length\":");
                            // Rotation and ScreenRotation both come from rotation_degrees;
                            // ImageRotation is not set here.
                            Rotation = (ScreenRotationEnum)FindIntParam(jsonString, "\"rotation_degrees\":");
                            ScreenRotation = (ScreenRotationEnum)FindIntParam(jsonString, "\"rotation_degrees\":");
                            Quality = (AirMirrorQualityEnum)FindIntParam(jsonString, "\"quality\":");

                            Scale = FindIntParam(jsonString, "\"scale\":");
                            Flag = FindIntParam(jsonString, "\"flag\":");
                            // A header with zero width and zero height gets MsgId rewritten to 99,
                            // unless its message_id is 0x0B, which keeps its value. IsFirst was
                            // already computed from the original id.
                            if (screenShowWidth == 0 &&
                              screenShowHeight == 0 &&
                              MsgId != 0x0B) {

                                MsgId = 99;
                            }
                        }

                    }

                    // The payload is copied only if it fits in the bytes after the header. For
                    // example, a 0x10 frame of 1129 bytes with data_length 1000 passes (1129 - 1 -
                    // 128 = 1000), and the copy starts at index 129. A data_length of 1001 would
                    // leave ImageData null.
                    if (DataLength > 0 && DataLength <= data.Length - beginIndex - maxIndexOfData) {
                        byte[] payload = new byte[DataLength];
                        Array.Copy(data, beginIndex + maxIndexOfData, payload, 0, DataLength);
                        ImageData = Foundation.NSData.FromArray(payload);
                        // The temporary buffer is zeroed once ImageData has been made from it.
                        Array.Clear(payload, 0, payload.Length);
                        payload = null;
                    }
                }
                if (MsgId == 1) {
                    Log.Debug("[payload] id[{0}], rect[{1}],imageLength[{2}] rotation[{3}],scale[{4}],flag[{5}] imageMode[{6}] quality[{7}] RealScreenRect[{8}]", MsgId,
                        DisplayRect, DataLength, Rotation, Scale, Flag, ImageMode, Quality, RealScreenRect);
                }
                Log.Debug("[payload] id[{0}], rect[{1}],imageLength[{2}] rotation[{3}],scale[{4}],flag[{5}] imageMode[{6}] quality[{7}] RealScreenRect[{8}]", MsgId,
                       DisplayRect, DataLength, Rotation, Scale, Flag, ImageMode, Quality, RealScreenRect);
            }
            catch (Exception e) {
                Log.Warning(e, "Error when img image is created", null);
            }
        }
        /// <summary>
        /// 获取图片的原始数据
        /// </summary>
        /// <value>The image data.</value>
        public Foundation.NSData ImageData {
            get {
                return _imageData;
            }
            set {
                _imageData = value;
            }
        }

        /// <summary>
        /// 通过session的截屏回调中创建的CGImage
        /// </summary>
        /// <value>The CGImage.</value>
        public CoreGraphics.CGImage CGImage {
            get {
                return _cgImage;
            }
            set {
                _cgImage = value;
            }
        }
        public CoreGraphics.CGRect DisplayRect {
            get {
                return _displayRect;
            }
            set {
                _displayRect = value;
            }
        }
        /// <summary>
        /// Releases ImageData, CGImage and any cached NSImage, in that order, and sets each to
        /// null, so a second call finds nothing to release. Failures are logged, not thrown.
        /// </summary>
        public void Dispose() {
            try {
                using (new Foundation.NSAutoreleasePool()) {
                    if (ImageData != null) {
                        ImageData.Dispose();
                        ImageData = null;
                    }
                    if (CGImage != null) {
                        CGImage.Dispose();
                        CGImage = null;
                    }
                    if (_nsimage != null) {
                        _nsimage.Dispose();
                        _nsimage = null;
                    }
                }
            }
            catch (Exception e) {
                Log.Warning(e, "Error when dispose screenshot", null);
            }
        }
        public bool IsFirst {
            get { return _isFirst; }
            set { _isFirst = value; }
        }
        public bool FromStream {
            get { return _fromStream; }
            set { _fromStream = value; }
        }

        public AirFeatureTypeEnum ImageMode {
            get { return _mode; }
            set { _mode = value; }
        }

        public AirMirror MirrorObject {
            get { return _mirrorObject; }
            set { _mirrorObject = value; }
        }

        public int CurrentConnect {
            get { return _currentConnect; }
            set { _currentConnect = value; }
        }

        public CoreGraphics.CGRect RealScreenRect {
            get { return _realScreenRect; }
            set { _realScreenRect = value; }
        }

        public int DataLength {
            get { return _dataLength; }
            set { _dataLength = value; }
        }

        public bool LockScreen {
            get { return _lockScreen; }
            set { _lockScreen = value; }
        }

        public ScreenRotationEnum Rotation {
            get { return _rotation; }
            set { _rotation = value; }
        }

        public ScreenRotationEnum ImageRotation {
            get { return _imageRotation; }
            set { _imageRotation = value; }
        }

        public ScreenRotationEnum ScreenRotation {
            get { return _screenRotation; }
            set { _screenRotation = value; }
        }

        public int Scale {
            get { return _scale; }
            set { _scale = value; }
        }

        public int Flag {
            get { return _flag; }
            set { _flag = value; }
        }

        public int MsgId {
            get { return _msgId; }
            set { _msgId = value; }
        }

        public CoreGraphics.CGSize ImageSize {
            get { return _imageSize; }
            set { _imageSize = value; }
        }

        public long Frames {
            get { return _frames; }
            set { _frames = value; }
        }

        public string DeviceID {
            get { return _deviceId; }
            set { _deviceId = value; }
        }

        public AirMirrorQualityEnum Quality {
            get { return _quality; }
            set { _quality = value; }
        }

        public long CurrentFrame {
            get { return _currentFrame; }
            set { _currentFrame = value; }
        }

        /// <summary>
        /// Returns the assigned NSImage if there is one. Otherwise it builds a new image on every
        /// call: from ImageData when CGImage is null, or else from CGImage, sized by ImageSize,
        /// which the byte constructor never sets.
        /// </summary>
        public AppKit.NSImage Image {
            get {
                if (_nsimage != null)
                    return _nsimage;
                if (CGImage == null) {
                    return ImageData.ToImage();
                }
                return new AppKit.NSImage((CoreGraphics.CGImage)CGImage, ImageSize);
            }
            set {
                _nsimage = value;
            }
        }

        private AppKit.NSImage _nsimage;
        /// <summary>
        /// Finds the first occurrence of param, then the first comma or ] from that point on. It
        /// parses the text between the end of param and that delimiter with
        /// ObjectExtension.ToInt32. For example, "w":720,"h":1280 searched with "w": gives 720.
        /// </summary>
        int FindIntParam(string content, string param) {
            int retVal = 0;
            int beginIndex = content.IndexOf(param);
            if (beginIndex != -1) {
                int endIndex = content.IndexOfAny(_splitChars, beginIndex);
                beginIndex += param.Length;
                // This check also rejects a missing delimiter (endIndex -1) or an empty value such
                // as "w":, and in both cases the result stays 0.
                if (endIndex > beginIndex) {
                    retVal = ObjectExtension.ToInt32(content.Substring(beginIndex, endIndex - beginIndex));
                }

            }
            return retVal;
        }

        /// <summary>
        /// Uses the same search as FindIntParam but returns the raw text. A quoted value keeps its
        /// quotes, so "id":"ab", gives "ab" with the quotes, and a missing key gives an empty
        /// string.
        /// </summary>
        string FindStringParam(string content, string param) {
            string retVal = "";
            int beginIndex = content.IndexOf(param);
            if (beginIndex != -1) {
                int endIndex = content.IndexOfAny(_splitChars, beginIndex);
                beginIndex += param.Length;
                if (endIndex > beginIndex) {
                    retVal = content.Substring(beginIndex, endIndex - beginIndex);
                }

            }
            return retVal;
        }
    }
}
