// Stand-in for macOS (Intents): the namespace the code imports; it calls none of its types.
namespace Intents
{
    public enum INIntentHandlingStatus : long
    {
        Unspecified = 0,
        Ready = 1,
        InProgress = 2,
        Success = 3,
        Failure = 4,
    }
}
