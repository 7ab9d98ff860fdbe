/*
 * Runs work inside a dependency scope. The work is either an IScopedTask type executed with an
 * untyped parameters object, or a delegate that receives one to four services taken from the
 * scope. Extra instances for the scope are passed either as ScopeInstance arrays or as pairs of an
 * object and the types it stands for. Overloads with Type arguments name an implementation type
 * for each service parameter. CreateScope hands the services back through out parameters and
 * returns the scope as an IDisposable for the caller to dispose.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.Web.ScopedTasks;

public interface IScopedTaskRunner
{
	void ExecuteTask<TTask>(object? parameters = null, params ScopeInstance[] scopeInstances) where TTask : IScopedTask;

	void ExecuteTask(Type taskType, object? parameters = null, IEnumerable<KeyValuePair<object, Type[]>>? scopeInstances = null);

	void ExecuteTask(Type taskType, object? parameters = null, params ScopeInstance[] scopeInstances);

	TTask ExecuteTaskAsync<TTask>(object? parameters = null, params ScopeInstance[] scopeInstances) where TTask : IScopedTask;

	object ExecuteTaskAsync(Type taskType, object? parameters = null, params ScopeInstance[] scopeInstances);

	/// <summary>
	/// These two ExecuteAsync overloads are the only members that return a Task and take a
	/// cancellation token.
	/// </summary>
	Task ExecuteAsync<T>(Func<T, Task> action, CancellationToken cancellationToken, params ScopeInstance[] scopeInstances);

	Task ExecuteAsync<T1, T2>(Func<T1, T2, Task> action, CancellationToken cancellationToken, params ScopeInstance[] scopeInstances);

	void Execute<T>(Action<T> action, params ScopeInstance[] scopeInstances);

	TResult Execute<T, TResult>(Func<T, TResult> action, params ScopeInstance[] scopeInstances);

	/// <summary>
	/// Each implType argument goes with the generic service parameter in the same position, as in
	/// implType1 with T1 further down.
	/// </summary>
	void Execute<T>(Type implType, Action<T> action, params ScopeInstance[] scopeInstances);

	TResult Execute<T, TResult>(Type implType, Func<T, TResult> action, params ScopeInstance[] scopeInstances);

	void Execute<T1, T2>(Action<T1, T2> action, params ScopeInstance[] scopeInstances);

	TResult Execute<T1, T2, TResult>(Func<T1, T2, TResult> action, params ScopeInstance[] scopeInstances);

	void Execute<T1, T2>(Type implType1, Type implType2, Action<T1, T2> action, params ScopeInstance[] scopeInstances);

	TResult Execute<T1, T2, TResult>(Type implType1, Type implType2, Func<T1, T2, TResult> action, params ScopeInstance[] scopeInstances);

	void Execute<T1, T2, T3>(Action<T1, T2, T3> action, params ScopeInstance[] scopeInstances);

	TResult Execute<T1, T2, T3, TResult>(Func<T1, T2, T3, TResult> action, params ScopeInstance[] scopeInstances);

	void Execute<T1, T2, T3>(Type implType1, Type implType2, Type implType3, Action<T1, T2, T3> action, params ScopeInstance[] scopeInstances);

	TResult Execute<T1, T2, T3, TResult>(Type implType1, Type implType2, Type implType3, Func<T1, T2, T3, TResult> action, params ScopeInstance[] scopeInstances);

	/// <summary>
	/// The ExecuteAction overloads take up to four services, but only accept scope instances in the
	/// pair form, which defaults to null.
	/// </summary>
	void ExecuteAction<T>(Action<T> action, IEnumerable<KeyValuePair<object, Type[]>>? scopeInstances = null);

	void ExecuteAction<T1, T2>(Action<T1, T2> action, IEnumerable<KeyValuePair<object, Type[]>>? scopeInstances = null);

	void ExecuteAction<T1, T2, T3>(Action<T1, T2, T3> action, IEnumerable<KeyValuePair<object, Type[]>>? scopeInstances = null);

	void ExecuteAction<T1, T2, T3, T4>(Action<T1, T2, T3, T4> action, IEnumerable<KeyValuePair<object, Type[]>>? scopeInstances = null);

	IDisposable CreateScope<T>(out T service, params ScopeInstance[] scopeInstances);

	IDisposable CreateScope<T1, T2>(out T1 service1, out T2 service2, params ScopeInstance[] scopeInstances);

	IDisposable CreateScope<T1, T2, T3>(out T1 service1, out T2 service2, out T3 service3, params ScopeInstance[] scopeInstances);

	IDisposable CreateScope<T1, T2, T3, T4>(out T1 service1, out T2 service2, out T3 service3, out T4 service4, params ScopeInstance[] scopeInstances);
}
