/*
 * A plain holder for a file name and a from-screen flag.
 */
namespace GarroVik
{
	public class SaveImageEventArg
	{
		public string FileName { get; set; }

		public bool FromScreen { get; set; }
	}
}
