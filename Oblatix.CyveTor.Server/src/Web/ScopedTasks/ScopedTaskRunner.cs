/*
 * Opens a child scope of the injected lifetime scope for each ExecuteAsync<T> call. It registers
 * the server RequestStore and the caller's ScopeInstances in that scope, resolves T there, and
 * awaits the delegate on that service. The scope is disposed asynchronously when the delegate's
 * task ends, whether it completes or faults. The ScopeInstance objects themselves are left
 * undisposed for their owner.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Oblatix.CyveTor.Server.Host;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Web.ScopedTasks;

/// <summary>
/// Runs work outside a request in a lifetime scope of its own, disposed when the work ends. The
/// work acts as the server: the scope's RequestStore holds a user with the administrator role,
/// unless a scope instance gives a RequestStore. Only ExecuteAsync&lt;T&gt; is used by the
/// program; the other members throw NotSupportedException.
/// </summary>
public class ScopedTaskRunner : IScopedTaskRunner
{
	/// <summary>
	/// Parent of every task scope: per-lifetime-scope registrations get fresh instances in each
	/// child, while single instances come from the container that owns them.
	/// </summary>
	private readonly ILifetimeScope _lifetimeScope;

	public ScopedTaskRunner(ILifetimeScope lifetimeScope)
	{
		_lifetimeScope = lifetimeScope;
	}

	public async Task ExecuteAsync<T>(Func<T, Task> action, CancellationToken cancellationToken, params ScopeInstance[] scopeInstances)
	{
		// await using disposes the scope through DisposeAsync when the method exits, so per-scope
		// services created for T live exactly as long as the action.
		await using var scope = _lifetimeScope.BeginLifetimeScope(builder =>
		{
			// Registered before the ScopeInstances, and in Autofac the last registration of a
			// service becomes the default. So new ScopeInstance(store, typeof(RequestStore)) makes
			// T see store instead. This user gets only a name and the administrator role id.
			builder.RegisterInstance(new RequestStore { User = new ServerUser { Username = "Server", ServerRoleId = ServerRole.Administrator.ServerRoleId } });
			// Each instance is exposed only as its listed Types, not as its own class, and
			// ExternallyOwned keeps the scope from disposing it.
			foreach (var scopeInstance in scopeInstances)
				builder.RegisterInstance(scopeInstance.Instance).As(scopeInstance.Types).ExternallyOwned();
		});
		// Checked once, after the scope is built and before T is resolved. The action is not given
		// the token, so a caller that wants cancellation inside it must capture the token itself.
		cancellationToken.ThrowIfCancellationRequested();
		// Resolving inside the child scope makes T's dependencies see the server RequestStore. An
		// unregistered T throws before the action runs, and the scope is still disposed.
		await action(scope.Resolve<T>()).ConfigureAwait(false);
	}

	public Task ExecuteAsync<T1, T2>(Func<T1, T2, Task> action, CancellationToken cancellationToken, params ScopeInstance[] scopeInstances) => throw new NotSupportedException();

	public void ExecuteTask<TTask>(object? parameters = null, params ScopeInstance[] scopeInstances) where TTask : IScopedTask => throw new NotSupportedException();

	public void ExecuteTask(Type taskType, object? parameters = null, IEnumerable<KeyValuePair<object, Type[]>>? scopeInstances = null) => throw new NotSupportedException();

	public void ExecuteTask(Type taskType, object? parameters = null, params ScopeInstance[] scopeInstances) => throw new NotSupportedException();

	public TTask ExecuteTaskAsync<TTask>(object? parameters = null, params ScopeInstance[] scopeInstances) where TTask : IScopedTask => throw new NotSupportedException();

	public object ExecuteTaskAsync(Type taskType, object? parameters = null, params ScopeInstance[] scopeInstances) => throw new NotSupportedException();

	public void Execute<T>(Action<T> action, params ScopeInstance[] scopeInstances) => throw new NotSupportedException();

	public TResult Execute<T, TResult>(Func<T, TResult> action, params ScopeInstance[] scopeInstances) => throw new NotSupportedException();

	public void Execute<T>(Type implType, Action<T> action, params ScopeInstance[] scopeInstances) => throw new NotSupportedException();

	public TResult Execute<T, TResult>(Type implType, Func<T, TResult> action, params ScopeInstance[] scopeInstances) => throw new NotSupportedException();

	public void Execute<T1, T2>(Action<T1, T2> action, params ScopeInstance[] scopeInstances) => throw new NotSupportedException();

	public TResult Execute<T1, T2, TResult>(Func<T1, T2, TResult> action, params ScopeInstance[] scopeInstances) => throw new NotSupportedException();

	public void Execute<T1, T2>(Type implType1, Type implType2, Action<T1, T2> action, params ScopeInstance[] scopeInstances) => throw new NotSupportedException();

	public TResult Execute<T1, T2, TResult>(Type implType1, Type implType2, Func<T1, T2, TResult> action, params ScopeInstance[] scopeInstances) => throw new NotSupportedException();

	public void Execute<T1, T2, T3>(Action<T1, T2, T3> action, params ScopeInstance[] scopeInstances) => throw new NotSupportedException();

	public TResult Execute<T1, T2, T3, TResult>(Func<T1, T2, T3, TResult> action, params ScopeInstance[] scopeInstances) => throw new NotSupportedException();

	public void Execute<T1, T2, T3>(Type implType1, Type implType2, Type implType3, Action<T1, T2, T3> action, params ScopeInstance[] scopeInstances) => throw new NotSupportedException();

	public TResult Execute<T1, T2, T3, TResult>(Type implType1, Type implType2, Type implType3, Func<T1, T2, T3, TResult> action, params ScopeInstance[] scopeInstances) => throw new NotSupportedException();

	public void ExecuteAction<T>(Action<T> action, IEnumerable<KeyValuePair<object, Type[]>>? scopeInstances = null) => throw new NotSupportedException();

	public void ExecuteAction<T1, T2>(Action<T1, T2> action, IEnumerable<KeyValuePair<object, Type[]>>? scopeInstances = null) => throw new NotSupportedException();

	public void ExecuteAction<T1, T2, T3>(Action<T1, T2, T3> action, IEnumerable<KeyValuePair<object, Type[]>>? scopeInstances = null) => throw new NotSupportedException();

	public void ExecuteAction<T1, T2, T3, T4>(Action<T1, T2, T3, T4> action, IEnumerable<KeyValuePair<object, Type[]>>? scopeInstances = null) => throw new NotSupportedException();

	public IDisposable CreateScope<T>(out T service, params ScopeInstance[] scopeInstances) => throw new NotSupportedException();

	public IDisposable CreateScope<T1, T2>(out T1 service1, out T2 service2, params ScopeInstance[] scopeInstances) => throw new NotSupportedException();

	public IDisposable CreateScope<T1, T2, T3>(out T1 service1, out T2 service2, out T3 service3, params ScopeInstance[] scopeInstances) => throw new NotSupportedException();

	public IDisposable CreateScope<T1, T2, T3, T4>(out T1 service1, out T2 service2, out T3 service3, out T4 service4, params ScopeInstance[] scopeInstances) => throw new NotSupportedException();
}
