using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>Points the engine at this repository's Assets/, also when the build output lies outside it.</summary>
static class ProjectRoot
{
	[ModuleInitializer]
	internal static void Init()
	{
		Host.ProjectRoot = typeof(ProjectRoot).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "ProjectRoot").Value;
	}
}
