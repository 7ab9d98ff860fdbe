/*
 * A task that runs inside a scope and receives an untyped parameters object.
 */
namespace Oblatix.CyveTor.Server.Web.ScopedTasks;

public interface IScopedTask
{
	void Execute(object parameters);
}
