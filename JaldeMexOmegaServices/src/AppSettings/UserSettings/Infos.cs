/*
 * Root object of the user profile file: a token, a profile and the last save time in Unix seconds,
 * each starting at a default.
 */
namespace JaldeMex.Omega.Services.AppSettings.UserSettings
{
	public class Infos
	{
    private Token token = new Token();
	  public Token Token
	  {
	    get { return token; }
	    set { token = value; }
	  }
    private Profile profile = new Profile();
	  public Profile Profile
	  {
	    get { return profile; }
	    set { profile = value; }
	  }


    private int lastConnection = 0;
    public int LastConnection
    {
      get { return lastConnection; }
      set { lastConnection = value; }
    }
	}
}
