/*
 * Validates a host given together with a name; the method returns nothing.
 */
namespace Sitecore.DevEx.Configuration.Services
{
  public interface IUriHostValidationService
  {
    void Validate(string host, string hostName);
  }
}
