/*
 * A per-request store with string keys that can be enumerated as pairs, and whose indexer reads
 * and writes nullable object values.
 */
using System.Collections;
using System.Collections.Generic;

namespace Oblatix.CyveTor.Server.Web;

public interface IRequestSate : IEnumerable<KeyValuePair<string, object>>, IEnumerable
{
	object? this[string key] { get; set; }

	bool ContainsKey(string key);

	void Remove(string key);

	IEnumerable<string> Keys { get; }
}
