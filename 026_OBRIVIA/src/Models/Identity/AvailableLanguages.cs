/*
 * Languages with fixed numeric ids; zero means undefined, seven languages follow.
 */
namespace OBRIVIA.Models.Identity
{
    public enum AvailableLanguages
    {
        Undefined = 0,
        Catalan = 1,
        German = 2,
        English = 3,
        Spanish = 4,
        French = 5,
        Italian = 6,
        Portuguese = 7,
	}
}
