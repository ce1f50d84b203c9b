// Stands in for WinForms' CreateParams on the Mac (the project's System.Windows.Forms folder): the
// type of Form.CreateParams; a Mac view has no window-creation parameters to carry.
namespace System.Windows.Forms
{
    public class CreateParams
    {
    }
}
