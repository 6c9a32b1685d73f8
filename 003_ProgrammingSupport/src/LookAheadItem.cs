/*
 * Holds a single public integer ID and has no other behaviour.
 */
namespace ProgrammingSupport
{
	class LookAheadItem
	{
		public int	ID;

		public LookAheadItem()
		{	}
	}
}
