using System;

namespace velnotec.mimeRia.mimeRia232.DriverCommand
{
/*-------------------------------------------------------------------------
 *  Module:   driverCommand.cs
 *
 * Tasks:
 *   * command paket (TX)		commands DeCoDe
 *   * response paket (RX)		DecoDe have to acknowledge a command sent by the service
 *-----------------------------------------------------------------------*/
public abstract class Paket
{
	public const  int     DataMax		= 65535; // 2 byte information, max. package size = 3 bytes header + 65535 bytes data
	public const  int     HeaderLen		= 3;
	private const int     posCmd		= 0; // command position in paket
	private const int     posInfoLow	= 1; // low byte information in paket (little endian notation)
	private const int     posInfoHigh	= 2; // high byte information in paket

	private byte[]  buf;     // read or write buffer
	private int     pos;     // current position in buffer
	private int     dataLen; // number of bytes received/filled in data field

	#region STATIC METHODS
	public static bool	IsCommand(byte ch)
	{
		if (!Enum.IsDefined(typeof(Command), ch)) return false;
		return true;
	}
	#endregion

	#region CONSTRUCTOR

	public	Paket( byte[] buf )
	{
		this.buf = buf;
	}

	public	Paket( int len )
	{   if (len > DataMax) throw new System.Exception("The data length exceeds the max. paket length of the interface buffer.");
		buf = new byte[ HeaderLen + len ];
		Init();
	}
	#endregion

	#region PROPERTIES AND METHODS

	public	void	Init()
	{
		// Resetting pos and dataLen is what empties the packet; old bytes stay in buf and are
		// overwritten by the next Insert.
		pos = dataLen = 0;
		Array.Clear(buf,0,0);
	}
	public	bool	Insert( byte data )
	{   if (pos >= buf.GetLength(0)) throw new System.Exception(string.Format("Paket::Insert> [{0}] try to write at pos {1} -> no more space in buffer (max. {2})", data, pos, buf.GetLength(0)));
		buf[pos++] = data;
		// Once the 3 header bytes are in, the length field fixes how many data bytes complete the
		// packet.
		if (pos == HeaderLen) dataLen = InformationAsLength;
		return true;
	}
	public	void	InsertNext( byte data )
	{
		buf[pos++] = data;
		if (pos == HeaderLen) dataLen = InformationAsLength;
	}
	/// <summary> Get the raw paket buffer </summary>
	public	byte[]	Buffer
	{
		get { return buf; }
	} // setNotSupported
	
	/// <summary> Get the paket length </summary>
	public	int		PaketLength
	{
		get { return HeaderLen + dataLen; }
	}// setNotSupported
	
	/// <summary> Get the data length </summary>
	public	int		DataLength
	{	get { return dataLen; }
		set { dataLen = value; }
	}
	/// <summary> Test, whether the paket is empty </summary>
	public	bool	IsEmpty
	{
		get
		{   if (pos != 0) return false;
			return true;
		}
	} // setNotSupported
	
	/// <summary> Test, whether the paket is complete </summary>
	public	bool	IsComplete
	{
		get
		{   if (pos != (HeaderLen + dataLen)) return false;
			return true;
		}
	} // setNotSupported

	/// <summary> Test, whether the paket is valid </summary>
	public	bool	IsValid
	{
		get
		{   if (pos < 1 || !Enum.IsDefined(typeof(Command),buf[0])) return false;
			return true;
		}
	} // setNotSupported
	
	/// <summary> Get the int representation of the command </summary>
	public	byte	CommandToByte
	{
		get	{ return buf[posCmd]; }
	}

	/// <summary> Get the string representation of the command </summary>
	public	string	CommandToString
	{
		get	{ return Enum.GetName(typeof(Command), buf[posCmd] ); }
	}
	/// <summary> Get the string representation of the information </summary>
	public	string	InformationToString
	{
		get { return Enum.GetName(typeof(Information), buf[posInfoLow] ); }
	}
	/// <summary> Get the command type as type </summary>
	public	Command	Command
	{
		get	{ return (Command)buf[posCmd]; }
		set { buf[posCmd] = (byte)value; }
	}
	/// <summary> Get the information type </summary>
	public	Information	Information
	{
		get  { return (Information)buf[posInfoLow]; }
		// Shares the low byte with the length field, so setting it clears the high byte and the
		// data count.
		set  { buf[posInfoLow] = (byte)value; buf[posInfoHigh] = 0; dataLen = 0; } // set information and reset data
	}
	/// <summary> Get the information type as data length</summary>
	public	int	InformationAsLength
	{
		// Little endian: bytes 0x10 0x27 give 0x10 + 0x27*256 = 10000.
		get  { return buf[posInfoLow] + (buf[posInfoHigh] << 8); }
		set  { buf[posInfoLow] = (byte)(value & 0xFF); buf[posInfoHigh] = (byte)((value & 0xFF00) >> 8); } // low high byte in little endian notation
	}
	/// <summary> Get a copy of the data </summary>
	/// <remarks>return an array of bytes received/will send with the data field</remarks>
	public	byte[]	Data()
	{
		byte[] data = new byte[dataLen];
		Array.Copy( buf, HeaderLen, data, 0, dataLen );
		return data;
	}
	/// <summary> Add byte to the data field </summary>
	/// <param name="data">byte to add</param>
	/// <remarks>set method for data field</remarks>
	public	void	DataAppend( byte data )
	{
		// No bounds check: appending past the buffer size throws from the array access.
		buf[HeaderLen + dataLen] = data;
		InformationAsLength = ++dataLen;
	}
	/// <summary> Add a set of bytes to the data field </summary>
	/// <param name="data">set of byte to add</param>
	/// <remarks>set method for data field</remarks>
	public	void	DataAppend( byte[] data )
	{
		DataAppend( data, 0, data.Length );
	}
	/// <summary> Add bytes to the data field </summary>
	/// <param name="data">byte to add</param>
	/// <param name="ndx">index of first byte to add</param>
	/// <param name="len">number of bytes to add</param>
	/// <returns>number of actually added bytes</returns>
	/// <remarks>set method for data field</remarks>
	public	virtual int	DataAppend( byte[] data, int ndx, int len )
	{
		Array.Copy( data, ndx, buf, HeaderLen + dataLen, len );
		// Keeps the header length field equal to the data count after each append.
		InformationAsLength = (dataLen+=len);
		return len;
	}
	/// <summary> Format the packet in human readable form </summary>
	/// <param name="what">Title message</param>
	/// <returns>human readable string</returns>
	public	string	LogPaket( string what )
	{	string str = string.Format("{0}: [0x{1}] {2,-15}", what, string.Format("{0:X2}",CommandToByte),CommandToString );
		if (dataLen > 0)
		{	int len = CheckOnMax(dataLen,20);
			str += " -> " + string.Format("{0} ({1} bytes)",LogBuffer(0, len + HeaderLen),dataLen);
		}
		if (what.Contains("TX") && dataLen == 0)
		{	str += " -> " + string.Format("{0}", LogBuffer(1,2) );
			if (InformationToString == null)
				str +=  "(=" + InformationAsLength + ")"; else
				str +=  "(" + InformationToString + ")";
		}
		return str;
	} // get requested

	#endregion

	#region PRIVATE METHODS

	private	int	CheckOnMax(int len, int max)
	{
		if (len >= max) return max;
		return len;
	}

	private	string	LogBuffer( int offset, int count )
	{	string msg = "";
		int i = 0, n = 0;
		try
		{
			// With an offset in the data area, output is limited to the bytes actually filled.
			n = (offset >= HeaderLen && count > dataLen) ? dataLen : count; // print out only data length bytes
			while (i < n)
				msg += buf[offset+i++].ToString("X2") + " ";
			if (dataLen > n) msg += "...";
		}
		catch (Exception ex) { System.Diagnostics.Debug.WriteLine( ex.Message + "\n" + ex ); }
        return msg;
	}
	#endregion
}
/// <summary>generic paket with 65535 byte buffer</summary>
public class GenericPaket : Paket
{
	#region CONSTRUCTOR

	public	GenericPaket() : base( DataMax )
	{
	}
	public	GenericPaket( int len ) : base( len )
	{
	}
	public	GenericPaket( byte[] buf ) : base( buf )
	{
	}
	#endregion
}
/// <summary>read paket with 65535 byte buffer and initialize command</summary>
public class ReadPaket : Paket
{
	#region CONSTRUCTOR

	public	ReadPaket() : base( DataMax )
	{
	}
	public	ReadPaket( int len ) : base( len )
	{
	}
	#endregion

	#region OVERWRITE METHODS

	/// <summary> Add bytes to the data field </summary>
	/// <param name="data">byte to add</param>
	/// <param name="ndx">index of first byte to add</param>
	/// <param name="len">number of bytes to add</param>
	/// <returns>number of actually added bytes</returns>
	/// <remarks>overwritten method that sets according command</remarks>
	public override int DataAppend( byte[] data, int ndx, int len )
	{
		// Every chunk becomes a Read packet whose length field is the chunk size.
		Command        = Command.Read;      // initialize command in read paket
		InformationAsLength = len;	// and set number of expected bytes
        return base.DataAppend( data, ndx, len );
	}
	#endregion
}

} // namespace velnotec.mimeRia...
