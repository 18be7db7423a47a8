/*
 * Declares a callback type taking no arguments and returning nothing.
 */
namespace Nodus
{
	public delegate void StandardHandler();
}
