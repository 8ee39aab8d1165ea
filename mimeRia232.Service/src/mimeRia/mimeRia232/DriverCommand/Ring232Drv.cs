/*
 * Two byte-sized enums: Command gives each driver operation its code, from 0x30 to 0x49 with no
 * gaps, and Information gives the result codes.
 */
namespace velnotec.mimeRia.mimeRia232.DriverCommand
{
	//
	// Commands to Driver
	//
	public enum Command : byte // per Microsfot Programming Conventions
	{
		/// <summary>
		/// Every value is set explicitly, so reordering or inserting members leaves the existing
		/// codes unchanged.
		/// </summary>
		Close	= 0x30,
		Open	= 0x31,
		Read	= 0x32,
		Write	= 0x33,
		GetBaudrate	= 0x34,
		SetBaudrate	= 0x35,
		GetLineControl		= 0x36,
		SetLineControl		= 0x37,
		GetHandflow		= 0x38,
		SetHandflow		= 0x39,
		GetChars		= 0x3A,
		SetChars				= 0x3B,
		SetDtr				= 0x3C,
		ClearDtr				= 0x3D,
		SetRts				= 0x3E,
		ClearRts				= 0x3F,	
		GetDtrRts				= 0x40,
		GetModemControl				= 0x41,
		SetModemControl				= 0x42,
		GetModemStatus				= 0x43,
		GetLineStatus				= 0x44,
		GetProperties				= 0x45,
		ImmediateChar				= 0x46,
		Purge				= 0x47,
		ResetDevice			= 0x48,
		SetFIFOControl		= 0x49,
	}

	/// <summary>
	/// Error is 0x00, so a default Information value reads as Error.
	/// </summary>
	public enum Information : byte // per Microsfot Programming Conventions
	{		
		NotYetImplemented	= 0xEF,
		NotSupported		= 0xFF,
		Error				= 0x00,
		OK					= 0x01,
	}

}
