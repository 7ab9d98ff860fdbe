/*
 * Two ways a password gets set: creating one or resetting one.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Login;

public enum SetPasswordType
{
	CreatePassword,
	ResetPassword
}
