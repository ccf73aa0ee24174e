/*
 * Declares an internal class that has no members.
 */
namespace IndieEngine
{
	class DebugTools
	{
	}
}
