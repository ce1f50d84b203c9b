/*
 * Six stages numbered 0 to 5, running from Initialising to Complete.
 */
namespace ICSharpCode.SharpZipLib.Zip
{
    public enum TestOperation
    {
        Initialising,
        EntryHeader,
        EntryData,
        EntryComplete,
        MiscellaneousTests,
        Complete,
    }
}
