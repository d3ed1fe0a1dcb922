/*
 * Lists environment issues and the processes holding locks; both start empty. ProcessInfo is
 * abstract and requires a name, an icon and the locked resource path.
 */
using System.Diagnostics;
using System.Drawing;

namespace OBRIVIA.Models.Setup;

public class ValidateEnvironmentResponse
{
	public IEnumerable<string> Issues { get; set; } = [];
	public IEnumerable<ProcessInfo> Locks { get; set;} = [];
}

public abstract class ProcessInfo
{
	public required string Name { get; set; }
	public required Bitmap Icon { get; set; }
	public int Id { get; }
	public DateTime StartTime { get; }
	public Process Instance { get; }
	public required string LockedResourcePath { get; set; }
}
