/*
 * The token strings stored in Infos, each starting empty; Expires_in is kept as text and never
 * parsed here, and Json.NET writes only the properties, under these underscore names.
 */
#pragma warning disable CS1591

namespace JaldeMex.Omega.Services.AppSettings.UserSettings
{
	public class Token
	{
    private string _access_token = "";
		public string Access_token
		{
			get { return _access_token; }
			set { _access_token = value; }
		}
		private string _token_type = "";
		public string Token_type
		{
			get { return _token_type; }
			set { _token_type = value; }
		}
		private string _expires_in = "";
		public string Expires_in
		{
			get { return _expires_in; }
			set { _expires_in = value; }
		}
    private string _refresh_token = "";
		public string Refresh_token
		{
			get { return _refresh_token; }
			set { _refresh_token = value; }
		}
  }
}
