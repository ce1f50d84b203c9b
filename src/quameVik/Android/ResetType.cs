/*
 * Reset actions Clear, Get and Set, numbered zero to two.
 */
namespace quameVik.Android;

public enum ResetType
{
	Clear,
	Get,
	Set
}
