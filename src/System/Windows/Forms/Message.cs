// Stands in for WinForms' Message on the Mac (the project's System.Windows.Forms folder): the type
// of Form.WndProc's argument; no Windows messages reach a Mac view.
namespace System.Windows.Forms
{
    public struct Message
    {
    }
}
