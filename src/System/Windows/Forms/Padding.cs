// Stands in for WinForms' Padding on the Mac (the project's System.Windows.Forms folder): the
// four edges that MyJson writes out.
namespace System.Windows.Forms
{
    public struct Padding
    {
        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }
    }
}
