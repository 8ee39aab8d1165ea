/*
 * Tracks positions in a fixed-size circular buffer without holding data: Read and Write advance
 * their pointers modulo the size, and Write also keeps the previous write pointer and the distance
 * moved.
 */
using System;

namespace velnotec.mimeRia.mimeRia232.Service
{
	internal class RingBuffer
	{
		public ushort Size 
		{ 
			get { return bufferSize; }
		}
		public ushort LastWritten 
		{ 
			get { return lastWritten; }
		}
		public ushort LastPointer
		{
			get { return writePtrOld; }
		}
		public ushort Pointer
		{
			// Setting both pointers makes LastPointer equal the new position until the next Write.
			set { writePtr = value; writePtrOld = value; }
			get { return writePtr; }
		}

		private string id;

        private ushort bufferSize;
        private volatile ushort lastWritten;
        private volatile ushort writePtrOld;
		private volatile ushort writePtr;
        private volatile ushort readPtr;
		
        public RingBuffer(ushort len,string id)
        {
            bufferSize = len;
			this.id = id;

			Reset();
		}

		public void Reset() 
		{
			lastWritten = 0;
			writePtrOld = 0;
			writePtr = 0;
			readPtr = 0;
		}

        public bool Read(ushort len)
        {
            readPtr = (ushort)((readPtr + len) % bufferSize);
            return true;
        }

		public ushort Write(ushort count)
		{
			writePtrOld = writePtr;
			if (count == 0) { lastWritten = 0; return writePtr; }

			// Example with size 100: pointer 90 plus count 20 gives 10, which is below 90, so
			// lastWritten is 100 + (10 - 90) = 20.
			writePtr = (ushort)((writePtr + count)%bufferSize);
			if (writePtr < writePtrOld)
			{
				lastWritten = (ushort)(bufferSize + (writePtr - writePtrOld));
			}
			else
			{
				lastWritten = (ushort)(writePtr - writePtrOld);
			}

			return writePtr;
		}

        public bool DiffGtOne(ushort wr)
        {
            // Forward distance from wr to writePtr, wrapped by adding the size when negative; the
            // result is true only when that distance exceeds 1000.
            short diff = (short)(writePtr - wr);
            if (diff < 0)
            {
                diff += (short)bufferSize;
            }

            return diff > 1000 ? true : false;
          
        }

		public override string ToString()
		{
			return String.Format("[{0}]: {1:X4} {2:X4} {3} {4}",id,Pointer,LastPointer,LastWritten,Size);
		}

		public string ToStringFormat
		{
			get {	return "[Ptr LastPtr LastWritten Size]"; }
		}
	}
}
