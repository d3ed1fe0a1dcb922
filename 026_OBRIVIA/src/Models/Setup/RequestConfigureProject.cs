/*
 * Carries a project name and admin password, both required.
 */
using OBRIVIA.Models.Setup;

namespace OBRIVIA.Models.Setup
{
    public class RequestConfigureProject
    {
		public required string ProjectName { get; set; }
		public required string AdminPassword { get; set; }
	}
}
