using System;
using System.Threading;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

// Klasse für den effektiven Umgang mit Buffern bei der Verwendung von                 
// Kernel32 Overlapped Zugriffen.

namespace velnotec.SafeOverlapped
{
	/// <summary>
	/// One byte of unmanaged memory, freed only by the finalizer. Pointer stays valid only while
	/// this object is reachable.
	/// </summary>
	internal class Buffer
	{
		private System.IntPtr myPtr = System.IntPtr.Zero;

		public Buffer() { myPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(1); }
		~Buffer() { if (myPtr != System.IntPtr.Zero) System.Runtime.InteropServices.Marshal.FreeHGlobal(myPtr); }

		public IntPtr Pointer { get { return myPtr; } }
		public byte GetByte() { return System.Runtime.InteropServices.Marshal.ReadByte(myPtr); }
	}

	/// <summary>
	/// Represents an object that has been pinned and wrapped as a SafeHandle.
	/// </summary>
	public sealed class SafePinnedObject : SafeHandleZeroOrMinusOneIsInvalid
	{
		// Data
		private GCHandle m_gcHandle;

		// Constructors
		/// <summary>
		/// Creates and initializes a SafePinnedObject instance that wraps the specified object.
		/// </summary>
		/// <param name="obj">The object to pin.</param>
		public SafePinnedObject(object obj) : base(true) 
		{
			// Check for null
			if (obj == null)
			{
				// A null object leaves the handle at zero, so IsInvalid is true, Target returns
				// null, Size returns 0, and ReleaseHandle is never called.
				return;
			}

			// Store the GCHandle
			m_gcHandle = GCHandle.Alloc(obj, GCHandleType.Pinned);

			// Store the pointer in the SafeHandle
			SetHandle(m_gcHandle.AddrOfPinnedObject());
		}

		// Methods
		/// <summary>
		/// Frees the pinned object and releases associated resources.
		/// </summary>
		/// <returns>true if both the pinned object and the GCHandle are successfully freed; 
		/// otherwise, false.</returns>
		override protected bool ReleaseHandle()
		{
			// Null-ify the pointer
			SetHandle(IntPtr.Zero);

			// Release the object
			m_gcHandle.Free();

			// Return success
			return true;
		}

		// Properties
		/// <summary>
		/// The target object of the GCHandle
		/// </summary>
		public object Target
		{
			get
			{
				return IsInvalid ? null : m_gcHandle.Target;
			}
		}

		/// <summary>
		/// The size of the target object
		/// </summary>
		public int Size
		{
			get
			{
				// Check for null
				object Obj = Target;

				if (Obj == null)
					return 0;
	
				// Compute the size of a non-array object
				if (Obj.GetType().IsArray == false)
					return Marshal.SizeOf(Obj);

				// Compute the size of an array object
				Array Ary = (Array) Obj;
				// Element size times length, e.g. 16 ints give 16 × 4 = 64 bytes.
				return Ary.Length * Marshal.SizeOf(Ary.GetType().GetElementType());
			}
		}
	}
}
