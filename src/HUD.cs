/*
 * Declares a callback type that receives two float sizes, X and Y.
 */
namespace Nodus
{
	public delegate void HUDHandler(float SizeX, float SizeY);
}
