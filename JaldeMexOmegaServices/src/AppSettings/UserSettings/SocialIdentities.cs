/*
 * One external identity entry of a Profile; all three strings start empty, and because the backing
 * fields are private, Json.NET serializes only the lower-camel property names.
 */
#pragma warning disable CS1591

namespace JaldeMex.Omega.Services.AppSettings.UserSettings
{
  public class SocialIdentities
  {
    private string _providerName = "";
    public string providerName
    {
      get { return _providerName; }
      set { _providerName = value; }
    }
    private string _providerUserId = "";
    public string providerUserId
    {
      get { return _providerUserId; }
      set { _providerUserId = value; }
    }

    private string _userPictureUrl = "";
    public string userPictureUrl
    {
      get { return _userPictureUrl; }
      set { _userPictureUrl = value; }
    }
  }
}
