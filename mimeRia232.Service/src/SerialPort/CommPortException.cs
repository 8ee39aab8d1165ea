using System;

namespace velnotec.SerialPort 
{
	/// <summary>
	/// Represents the exception that is thrown when a port error occurs.
	/// Based on the .NET Framework 2.0
	/// </summary>
	public class CommPortException : ApplicationException 
	{
		//
		// Constructors: Stripped-down ApplicationException constructors
		//

		/// <summary>
		/// Initializes a new instance of the <see cref="CommPortException"/> 
		/// class with the specified description.
		/// </summary>
		/// <param name="desc">The message descripting the error</param>
		public CommPortException(string desc) : base(desc) 
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CommPortException"/> 
		/// class with information about the inner exception that is the cause of
		/// this exception.
		/// </summary>
		/// <param name="e">The inner exception</param>
		public CommPortException(Exception e) : base("Receive Thread Exception", e) 
		{
		}
	}
}
