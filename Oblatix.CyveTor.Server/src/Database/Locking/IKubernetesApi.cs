/*
 * Lists the Kubernetes pods for a given name, for use by the database locking code.
 */
using System.Threading;
using System.Threading.Tasks;
using k8s.Models;

namespace Oblatix.CyveTor.Server.Database.Locking;

public interface IKubernetesApi
{
	Task<V1PodList> ListPodsAsync(string name, CancellationToken cancellationToken = default);
}
