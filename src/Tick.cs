/*
 * Declares a callback type that receives a float delta time value.
 */
namespace Nodus
{
	public delegate void TickHandler(float DeltaTime);
}
