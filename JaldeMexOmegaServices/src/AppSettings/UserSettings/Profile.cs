/*
 * Holds the user's account details as strings and string arrays. The constructor puts "none" in
 * Id, FirstName and LastName, an empty string in every other string, and empty arrays in the array
 * members. A new profile therefore has no null members until a setter or deserialization assigns
 * one. Every property reads and writes a public backing field and does no checking.
 */
#pragma warning disable CS1591

namespace JaldeMex.Omega.Services.AppSettings.UserSettings
{
	public class Profile
	{
		public Profile()
		{
			Id = "none";
			Email = "";
			FirstName = "none";
			LastName = "none";
			CompanyName = "";
			PartnerId = "";
			Country = "";
			JobFunction = "";
			PreferredLanguage = "";
			RedirectUrl = "";
			CreationDate = "";
			Street = "";
			AddInfoAddress = "";
			LocalityName = "";
			PostalCode = "";
			PrefComEmail = "";
			Cell = "";
			Phone = "";
			ClientId = "";
			AddressLine1 = "";
			AddressLine2 = "";
			City = "";
			Zipcode = "";
			EmailOptIn = "";
			PhoneNumber1 = "";
			PhoneNumber2 = "";
			UserPictureUrl = "";
			State = "";
			SocialIdentities = new SocialIdentities[] { };
			UserAttributes = new string[] { };
			Applications = new string[] { };
			UserAccess = new string[] { };
		}
		/// <summary>
		/// Json.NET serializes public fields as well as properties, so each value appears twice in
		/// the JSON, as _id and Id; on reading, both write this one field and the value read last
		/// is kept.
		/// </summary>
		public string _id;
		public string Id
		{
			get { return _id; }
			set { _id = value; }
		}

		public string _email;
		public string Email
		{
			get { return _email; }
			set { _email = value; }
		}

		public string _firstName;
		public string FirstName
		{
			get { return _firstName; }
			set { _firstName = value; }
		}

		public string _lastName;
		public string LastName
		{
			get { return _lastName; }
			set { _lastName = value; }
		}

		public string _companyName;
		public string CompanyName
		{
			get { return _companyName; }
			set { _companyName = value; }
		}

		public string _partnerId;
		public string PartnerId
		{
			get { return _partnerId; }
			set { _partnerId = value; }
		}

		/// <summary>
		/// Free text; nothing here relates it to the CountryCode used to choose a product catalog.
		/// </summary>
		public string _country;
		public string Country
		{
			get { return _country; }
			set { _country = value; }
		}

		public string _jobFunction;
		public string JobFunction
		{
			get { return _jobFunction; }
			set { _jobFunction = value; }
		}

		public string _preferredLanguage;
		public string PreferredLanguage
		{
			get { return _preferredLanguage; }
			set { _preferredLanguage = value; }
		}

		public string _redirectUrl;
		public string RedirectUrl
		{
			get { return _redirectUrl; }
			set { _redirectUrl = value; }
		}

		/// <summary>
		/// The date is kept as plain text; nothing here parses or checks its format.
		/// </summary>
		public string _creationDate;
		public string CreationDate
		{
			get { return _creationDate; }
			set { _creationDate = value; }
		}

		/// <summary>
		/// Street, LocalityName and PostalCode are separate from AddressLine1, City and Zipcode
		/// further down; no code here keeps the two sets in step.
		/// </summary>
		public string _street;
		public string Street
		{
			get { return _street; }
			set { _street = value; }
		}

		public string _addInfoAddress;
		public string AddInfoAddress
		{
			get { return _addInfoAddress; }
			set { _addInfoAddress = value; }
		}

		public string _localityName;
		public string LocalityName
		{
			get { return _localityName; }
			set { _localityName = value; }
		}

		public string _postalCode;
		public string PostalCode
		{
			get { return _postalCode; }
			set { _postalCode = value; }
		}

		public string _prefComEmail;
		public string PrefComEmail
		{
			get { return _prefComEmail; }
			set { _prefComEmail = value; }
		}

		/// <summary>
		/// Cell and Phone are likewise independent of PhoneNumber1 and PhoneNumber2.
		/// </summary>
		public string _cell;
		public string Cell
		{
			get { return _cell; }
			set { _cell = value; }
		}

		public string _phone;
		public string Phone
		{
			get { return _phone; }
			set { _phone = value; }
		}

		public string _clientId;
		public string ClientId
		{
			get { return _clientId; }
			set { _clientId = value; }
		}

		public string _addressLine1;
		public string AddressLine1
		{
			get { return _addressLine1; }
			set { _addressLine1 = value; }
		}

		public string _addressLine2;
		public string AddressLine2
		{
			get { return _addressLine2; }
			set { _addressLine2 = value; }
		}

		public string _city;
		public string City
		{
			get { return _city; }
			set { _city = value; }
		}

		public string _zipcode;
		public string Zipcode
		{
			get { return _zipcode; }
			set { _zipcode = value; }
		}

		/// <summary>
		/// A string rather than a bool, so any text is stored as given; it starts empty.
		/// </summary>
		public string _emailOptIn;
		public string EmailOptIn
		{
			get { return _emailOptIn; }
			set { _emailOptIn = value; }
		}

		public string _phoneNumber1;
		public string PhoneNumber1
		{
			get { return _phoneNumber1; }
			set { _phoneNumber1 = value; }
		}

		public string _phoneNumber2;
		public string PhoneNumber2
		{
			get { return _phoneNumber2; }
			set { _phoneNumber2 = value; }
		}

		public string _userPictureUrl;
		public string UserPictureUrl
		{
			get { return _userPictureUrl; }
			set { _userPictureUrl = value; }
		}

    public string _state;
    public string State
    {
      get { return _state; }
      set { _state = value; }
    }

    /// <summary>
    /// The setter stores the array reference itself, so later changes to the caller's array show
    /// through this property; null is accepted as well.
    /// </summary>
    public SocialIdentities[] _socialIdentities;
    public SocialIdentities[] SocialIdentities
    {
      get { return _socialIdentities; }
      set { _socialIdentities = value; }
    }

    public string[] _userAttributes;
    public string[] UserAttributes
    {
      get { return _userAttributes; }
      set { _userAttributes = value; }
    }

    public string[] _applications;
    public string[] Applications
    {
      get { return _applications; }
      set { _applications = value; }
    }

    public string[] _userAccess;
    public string[] UserAccess
    {
      get { return _userAccess; }
      set { _userAccess = value; }
    }

  }
}
