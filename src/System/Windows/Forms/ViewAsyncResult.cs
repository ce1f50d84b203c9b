/*
 * Minimal IAsyncResult returned by the BeginInvoke helpers. Its setters are internal, so only this
 * assembly records the state, completion and wait handle, and both flags start false.
 */
using System;
using System.Threading;

namespace System.Windows.Forms {
	public class ViewAsyncResult : IAsyncResult {
		object state;
		WaitHandle handle;
		bool completedSynchronously = false;
		bool isCompleted = false;
		public object AsyncState {get{return state;}internal set{state = value;}}
		public System.Threading.WaitHandle AsyncWaitHandle {get{return handle;}internal set{handle = value;}}
		public bool CompletedSynchronously {get{return completedSynchronously;}internal set{completedSynchronously = value;}}
		public bool IsCompleted {get{return isCompleted;}internal set{isCompleted = value;}}
	}
}
