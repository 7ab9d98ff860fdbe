  /*
   * Carries a client's environment as a dynamic object alongside its stopwatch state.
   */
  using System.Dynamic;

namespace Oblatix.CyveTor.Server.Resources
{
    public class ClientStateResource
    {
        public ExpandoObject? ClientEnvironment { get; set; }
        public StopwatchStateResource StopwatchState { get; set; }
    }
}
