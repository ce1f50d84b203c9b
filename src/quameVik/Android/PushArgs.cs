/*
 * Holds a PushCode result, subCount, and new_pubkey, which starts empty.
 */
namespace quameVik.Android
{
    public class PushArgs
    {
        public PushCode ret;

        public int subCount;

        public string new_pubkey;

        public PushArgs()
        {
            new_pubkey = string.Empty;
        }
    }
}
