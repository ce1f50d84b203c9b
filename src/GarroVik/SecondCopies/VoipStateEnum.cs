/*
 * Numbers call states with Fail at -1 and None at 0, so an unset value reads as None.
 */
using System.Threading;
using AppKit;
using Foundation;
using CoreAnimation;
using CoreGraphics;
using Newtonsoft.Json.Linq;
using SeldeVia;
using SuperSocket.ClientEngine;
using WebSocket4Net;
using Serilog;

namespace GarroVik
{
	public enum VoipStateEnum
	{
		Fail = -1,
		None = 0,
		Call = 1,
		Cancel = 2,
		Accept = 3,
		Refuse = 4,
		Finish = 5,
		Timeout = 6,
	}
}
