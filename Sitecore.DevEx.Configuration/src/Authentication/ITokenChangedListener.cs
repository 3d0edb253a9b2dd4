/*
 * Receives old and new tokens on change; note the parameter order: old refresh, old access, new
 * access, new refresh.
 */
namespace Sitecore.DevEx.Configuration.Authentication
{
  public interface ITokenChangedListener
  {
    void OnTokenChanged(string oldRefreshToken, string oldAccessToken, string newAccessToken, string newRefreshToken);
  }
}
