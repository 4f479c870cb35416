/*
 * Declares a delegate type for a call whose arguments arrive packed in one object array.
 */
namespace lorlemex
{
	public delegate void AsyncCall (object [] args);
}
