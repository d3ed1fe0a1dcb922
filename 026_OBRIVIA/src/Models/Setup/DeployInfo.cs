/*
 * Holds two paths, one for dacpac files and one for deploy logs, both empty by default.
 */
namespace OBRIVIA.Models.Setup;

public class DeployInfo
{
	public string DacpacDirectory { get; set; } = string.Empty;
	public string DeployLogDirectory { get; set; } = string.Empty;
}
