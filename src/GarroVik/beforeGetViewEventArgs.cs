/*
 * Event arguments carrying no data beyond the EventArgs base.
 */
using System;
namespace GarroVik
{
	/// <summary>
	/// BeforeGetView事件参数
	/// </summary>
	public class BeforeGetViewEventArgs : EventArgs
	{
		public BeforeGetViewEventArgs()
		{
		}
	}
}
