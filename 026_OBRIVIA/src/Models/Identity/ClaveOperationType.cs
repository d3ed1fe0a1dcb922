/*
 * Distinguishes a Clave login operation from a Clave logout operation.
 */
namespace OBRIVIA.Models.Identity
{
	public enum ClaveOperationType
	{
		Login,
		Logout,
	}
}
