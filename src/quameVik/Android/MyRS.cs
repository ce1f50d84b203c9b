/*
 * Renders a string as a QR code image with Core Image's QR generator at error-correction level
 * "Q". The generator output is scaled to 200×200 and drawn through a device-RGB context into a
 * CGImage, then wrapped in an NSImage. Any exception returns null instead of an image.
 */
using System;
using AppKit;
using CoreGraphics;
using CoreImage;
using Foundation;

namespace quameVik.Android
{
    public class MyRS
    {
        public static NSImage GetQRCode(string strContent, int intPixelsPerMudel = 7)
        {
            try
            {
                CGSize qrImgSize = new CGSize(200, 200);
                CIQRCodeGenerator qrImgGenrator = new CIQRCodeGenerator();
                qrImgGenrator.Message = NSData.FromString(strContent);
                qrImgGenrator.CorrectionLevel = "Q";//纠错等级 L最低  M  Q  H最高
                CoreGraphics.CGRect qrImgCGRect = qrImgGenrator.OutputImage.Extent;
                // The scale factors map the generator's own extent to the fixed 200×200 size; for
                // example, an extent 25 wide gives scaleX = 200 / 25 = 8.
                nfloat scaleX = qrImgSize.Width / qrImgCGRect.Width;
                nfloat scaleY = qrImgSize.Height / qrImgCGRect.Height;
                CIImage qrImage = qrImgGenrator.OutputImage;
                qrImage = qrImage.ImageByApplyingTransform(CoreGraphics.CGAffineTransform.MakeScale(scaleX, scaleY));
                CGColorSpace cs = CGColorSpace.CreateDeviceRGB();
                CIContext ci = new CIContext(new CIContextOptions() { OutputColorSpace = cs });
                CGImage cImage = ci.CreateCGImage(qrImage, qrImage.Extent);
                NSImage image = new NSImage(cImage, qrImage.Extent.Size);
                // The intermediate CGImage, CIImage and context are disposed only after the
                // NSImage has been built from them.
                cImage?.Dispose(); qrImage?.Dispose(); ci?.Dispose();
                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
