/*
 * Ordered log stages from Start through Compression and Upload to Complete.
 */
namespace quameVik.Android;

public enum LogState
{
	Start,
	Prepare,
	Compression,
	Upload,
	Complete
}
