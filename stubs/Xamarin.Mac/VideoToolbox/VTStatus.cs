// Stand-in for macOS (VideoToolbox): the namespace the code imports; it calls none of its types.
namespace VideoToolbox
{
    public enum VTStatus
    {
        Ok = 0,
    }
}
