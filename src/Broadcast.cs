/*
 * Declares a callback type that receives a name plus an object array.
 */
namespace Nodus
{
	public delegate void BroadcastHandler(string Name, object[] objects);
}
