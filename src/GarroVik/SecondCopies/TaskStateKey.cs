/*
 * Integer state constants run from 1 through 13 with no gaps, alongside two string constants.
 * Because they are const, their values are copied into each referencing assembly at build time, so
 * renumbering one requires rebuilding every user.
 */
namespace GarroVik
{
    public static class TaskStateKey
    {
        public const int Transmitting = 1;

        public const int Failure = 2;

        public const int Success = 3;

        public const int Connecting = 4;

        public const int Cancel = 5;

        public const int Waiting = 6;

        public const int WaitResults = 7;

        public const int WaitUserConfirm = 8;

        public const int RefusedAccept = 9;

        public const int SpaceInsufficient = 10;

        public const int CancelsSending = 11;

        public const int StatePlay = 12;

        public const int UnreadStatus = 13;

        public const string TransferSelf = "1";

        public const string TransferFrom = "3";
    }
}
