// Stand-in for macOS (CoreText): the namespace the code imports; it calls none of its types.
namespace CoreText
{
    public enum CTTextAlignment : byte
    {
        Left = 0,
        Right = 1,
        Center = 2,
        Justified = 3,
        Natural = 4,
    }
}
