/*
 * Request item that sets one environment's visibility in the device order.
 */
namespace Oblatix.CyveTor.Server.Handlers.WebSite.Personal
{
  public class SaveDeviceOrderViewModel
  {
    public string EnvironmentId { get; set; }

    public bool IsVisible { get; set; }
  }
}
