/*
 * List view display modes, from LargeIcon at zero to Tile at four.
 */
namespace System.Windows.Forms;

public enum View
{
	LargeIcon,
	Details,
	SmallIcon,
	List,
	Tile
}
