/*
 * Declares a callback signature that receives a single TextActionEventArgs argument.
 */
using Foundation;
using AppKit;
using WebKit;
using SeldeVia;
using SuperSocket.ClientEngine;
using WebSocket4Net;
using CoreGraphics;
using Serilog;

namespace GarroVik
{
    public delegate void TextActionDelegate(TextActionEventArgs args);
}
