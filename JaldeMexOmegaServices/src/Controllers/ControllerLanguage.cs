/*
 * Languages a controller can use, each with a fixed numeric value from 0x00 to 0x10 in
 * alphabetical order.
 */
namespace JaldeMex.Omega.Services.Controllers
{
	public enum ControllerLanguage
	{
		Bulgarian = 0x00,
		Chinese = 0x01,
		Czech = 0x02,
		Danish = 0x03,
		Dutch = 0x04,
		English = 0x05,
		French = 0x06,
		German = 0x07,
		Greek = 0x08,
		Hungarian = 0x09,
		Italian = 0x0A,
		Polish = 0x0B,
		Portuguese = 0x0C,
		Russian = 0x0D,
		Spanish = 0x0E,
		Swedish = 0x0F,
		Turkish = 0x10
	}
}
