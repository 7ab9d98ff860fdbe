using System;

namespace Oblatix.CyveTor.Server.Web.ScopedTasks;

/// <summary>
/// An instance that a task's lifetime scope hands out as the given types.
/// </summary>
public class ScopeInstance
{
	public object Instance { get; }

	public Type[] Types { get; }

	public ScopeInstance(object instance, params Type[] types)
	{
		Instance = instance;
		Types = types;
	}
}
