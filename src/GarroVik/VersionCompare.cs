/*
 * Declares VersionCompare, an empty class with no members or behaviour.
 */
using System.Runtime.CompilerServices;

namespace GarroVik
{
	public class VersionCompare
	{
	}
}
