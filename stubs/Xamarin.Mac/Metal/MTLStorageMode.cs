// Stand-in for macOS (Metal): the namespace the code imports; it calls none of its types.
namespace Metal
{
    public enum MTLStorageMode : ulong
    {
        Shared = 0,
        Managed = 1,
        Private = 2,
    }
}
