/*
 * Keeps the current request's settings scopes in a static AsyncLocal, so each async flow sees its
 * own value while the accessor itself can be a singleton.
 */
using System.Threading;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.AppSettings
{
	public class ServerSettingsScopesAccessor : ISettingsScopesAccessor
	{
		public SettingsScope[] Scopes
		{
			get { return _currentScopes.Value?.Scopes; }
			set
			{
				// Emptying the existing holder, instead of only replacing it, also hides the old
				// scopes from child flows that captured it. Assigning null leaves the emptied
				// holder in place, so the getter then returns null.
				var holder = _currentScopes.Value;
				if (holder != null)
					holder.Scopes = null;

				if (value != null)
					_currentScopes.Value = new ScopesHolder { Scopes = value };
			}
		}

		private static readonly AsyncLocal<ScopesHolder> _currentScopes = new AsyncLocal<ScopesHolder>();

		private class ScopesHolder
		{
			public SettingsScope[] Scopes;
		}
	}
}
