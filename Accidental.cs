/*
 * Names the ways a note can be spelled: natural, sharp, flat or unknown.
 */
namespace Quaveza
{
	public enum Accidental
	{
		Natural,
		Sharp,
		Flat,
		Unknown,
	}
}
