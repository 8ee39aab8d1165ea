/*
 * Loads an Intel HEX firmware file into a word-addressed flash image and slices it into fixed-size
 * blocks with checksums. Load takes the CPU name from the file's second-to-last line to choose the
 * flash size and writes data records into myFlash, which starts filled with 0xffff; then it calls
 * MakeBlocks. MakeBlocks cuts the image into 256 FirmwareBlocks and passes each block's running
 * TotalCRC into the next, so the last block's TotalCRC covers the whole image.
 */
using System;
using System.IO;
using velnotec.mimeRia;

namespace velnotec.mimeRia
{
	public class FirmwareBlock
	{
		public byte[] Data;
		public UInt16 BlockCRC;
		public UInt16 TotalCRC;
		public UInt16 Offset;
		
		/// <summary>
		/// Takes len bytes starting at word aOffset, each word giving its low byte then its high
		/// byte; len must be even and aOffset + len/2 must stay inside aFlash.
		/// </summary>
		public FirmwareBlock(UInt16[] aFlash, int aOffset, int len, UInt16 aTotalCRC)
		{
			TotalCRC = aTotalCRC;
			BlockCRC = 0;
			Offset = (UInt16)aOffset;
			Data = new byte[len];
			for (int i = 0, j = aOffset; i < len;)
			{
				Data[i] = (byte)(aFlash[j] & 0xff);
				Data[i + 1] = (byte)(aFlash[j] >> 8);
				i+=2; j++;
			}
			// Both sums wrap at 16 bits and add the two bytes of the word offset, the two bytes of
			// the word count, then every data byte; for example, offset 64 with 128 bytes adds 64
			// + 0 + 64 + 0 = 128 before the data.
			BlockCRC += (UInt16)(Offset & 0xff);
			BlockCRC += (UInt16)(Offset >> 8);
			BlockCRC += (UInt16)((len / 2) & 0xff);
			BlockCRC += (UInt16)((len / 2) >> 8);
			TotalCRC += (UInt16)(Offset & 0xff);
			TotalCRC += (UInt16)(Offset >> 8);
			TotalCRC += (UInt16)((len / 2) & 0xff);
			TotalCRC += (UInt16)((len / 2) >> 8);
			foreach (byte b in Data)
			{
				TotalCRC += b;
				BlockCRC += b;
			}
			return ;
		}
	}
	
	public class mimeRiaFirmware
	{
		/// <summary>
		/// 0x10000 words is 128 KiB, enough for the largest size Load accepts.
		/// </summary>
		UInt16[] myFlash = new UInt16[0x10000];
		public FirmwareBlock[] Blocks;
		public string CPU = "";
		
		public mimeRiaFirmware()
		{
			for (int i = 0; i < myFlash.Length; i++)
				myFlash[i] = 0xffff;
		}

		public bool Load(string FileName)
		{
			UInt32 acBase = 0;
			
			/* Open this file, or die trying. */
			string fileContent;
			try
			{
				TextReader tr = new StreamReader(FileName);
				fileContent = tr.ReadToEnd();
				tr.Close();
			}
			catch (Exception e)
			{
				mimeRiaMessages.Log(new Exception("Cannot open file", e));
				mimeRiaMessages.UserMessage("Cannot open file: " + FileName);
				return false;
			}


			/* Break it out into lines. */
			UInt32 addr;
			byte recType, recCRC;
			int i;
			string[] lines;
			int flashSize = 0;
			try
			{
				if (fileContent.Length < 10 || fileContent[0] != ':')
					throw new Exception(FileName + " is not a valid firmware file!");
				fileContent = fileContent.Replace("\r", "");
				lines = fileContent.Split('\n');
				// The last element of the split is empty after a trailing newline, so the CPU name
				// is on the second-to-last line; surrounding semicolons and blanks are stripped.
				CPU = lines[lines.Length - 2].Trim().Trim(';').Trim();
				if (CPU == "PIC18F452")
					flashSize = 0x8000 - 1;
				if (CPU == "PIC18F4620")
					flashSize = 0x10000 -1;
				if (CPU == "PIC18F87J60")
					flashSize = 0x20000 - 1;
				// flashSize is the byte size minus one; an unknown CPU leaves it 0, and the file
				// is rejected.
				if (lines.Length < 10 || flashSize == 0)
					throw new Exception(FileName + " is not a valid firmware file!");
				foreach (string line in lines)
				{
					if (line[0] != ':')
						continue;
					// The record byte count is parsed, so a malformed field throws, but it is not
					// used; the data length comes from the line length.
					System.Convert.ToUInt16(line.Substring(1, 2), 16);
					addr = (byte)System.Convert.ToUInt16(line.Substring(3, 2), 16);
					addr = (UInt16)(addr << 8);
					addr = addr | (byte)System.Convert.ToUInt16(line.Substring(5, 2), 16);
					recType = (byte)System.Convert.ToUInt16(line.Substring(7, 2), 16);
					// Byte address = 16-bit address + (base << 16), halved to a word index; base
					// 0x0001 with address 0x0010 gives byte 0x10010, which is word 0x8008.
					addr = addr + (acBase << 16);
					if (addr != 0)
						addr >>= 1;
					// Type 1 ends parsing, type 4 sets the upper address bits for later records,
					// and type 0 data is stored only below byte address 0x300000 (base < 0x30).
					if (recType == 1)
						break;
					else
					if (recType == 4)
					{
						acBase = (byte)System.Convert.ToUInt16(line.Substring(9, 2), 16);
						acBase = (UInt16)(acBase << 8);
						acBase = acBase | (byte)System.Convert.ToUInt16(line.Substring(11, 2), 16);
					}
					else
					if (recType == 0 && acBase < 0x30)
					{
						recCRC = 0;
						// Sums every byte from the count field to the last data byte; 256 minus
						// that sum must equal the trailing checksum byte.
						for (i = 1; i < (line.Length - 3); i += 2)
							recCRC += (byte)System.Convert.ToUInt16(line.Substring(i, 2), 16);
						recCRC = (byte)(256 - recCRC);
						byte crc = (byte)System.Convert.ToUInt16(line.Substring(line.Length - 2, 2), 16);
						if (recCRC != crc)
							throw new Exception("Invalid checksum!");

						for (i = 9; i < (line.Length - 2); i += 4)
						{
							UInt16 datum = (byte)System.Convert.ToUInt16(line.Substring(i + 2, 2), 16);
							datum <<= 8;
							datum |= (byte)System.Convert.ToUInt16(line.Substring(i, 2), 16);
							myFlash[addr] = datum;
							addr += 1;
						}
					}
				}

				MakeBlocks(flashSize + 1);
			}
			catch (Exception e)
			{
				mimeRiaMessages.Log(new Exception("Invalid file format", e));
				mimeRiaMessages.UserMessage("Cannot load file: " + FileName + "\nInvalid format.");
				// After logging and the user message the exception propagates, so Load returns
				// false only when the file cannot be read.
				throw e;
			}
			return true;
		}
		
		void MakeBlocks(int FirmwareSize)
		{
			/* Sanity check... */
			int FirmwareBlockCount;
			int FirmwareBlockSize;
			int offset;
			UInt16 totalCRC;

			if (FirmwareSize == 32768)
			{
				FirmwareBlockCount = 256;
				FirmwareBlockSize = 128;
			}
			else if (FirmwareSize == 65536)
			{
				FirmwareBlockCount = 256;
				FirmwareBlockSize = 256;
			}
			else if (FirmwareSize == 131072)
			{
				FirmwareBlockCount = 256;
				FirmwareBlockSize = 512;
			}
			else
				throw new Exception("Unhandled firmware size!");
			if (FirmwareSize != (FirmwareBlockCount * FirmwareBlockSize))
				throw new Exception("Incorrect block size/count!");
			Blocks = new FirmwareBlock[FirmwareBlockCount];
			offset = 0;
			totalCRC = 0;
			for (int i = 0; i < FirmwareBlockCount; i++)
			{
				Blocks[i] = new FirmwareBlock(myFlash, offset, FirmwareBlockSize, totalCRC);
				totalCRC = Blocks[i].TotalCRC;
				// Offset counts words, so it advances by half the block size in bytes; 256-byte
				// blocks step 128 words.
				offset += FirmwareBlockSize / 2;
			}
		}
	}
}
