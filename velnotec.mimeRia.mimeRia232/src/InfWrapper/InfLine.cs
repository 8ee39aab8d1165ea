using System;
using System.Text;
using System.ComponentModel;
using System.Collections.Generic;

namespace InfWrapper
{
    /// <summary>
    /// Base for one INF line read through SetupAPI. _context marks the current line, and every
    /// query below reads through it. Each public call clears the error first, so LastError and
    /// LastMessage always describe only the most recent call.
    /// </summary>
    public abstract class InfLine : InfError
    {
        /// <summary>
        /// The sting name of the section this line is in.
        /// </summary>
        protected string _section;

        /// <summary>
        /// The path to the file that contains this line.
        /// </summary>
        protected string _file;

        /// <summary>
        /// Gets the section name this line is in.
        /// </summary>

        public string Section
        {
            // Returns "<null>" instead of null so the error messages built below always have a
            // value to format.
            get { return (_section == null ? "<null>" : _section); }
        }

        /// <summary>
        /// Gets the path(and file name) of the INF file.
        /// </summary>

        public string FilePath
        {
            get { return (_file == null ? "<null>" : _file); }
        }

        /// <summary>
        /// Stores the SP_INF_CONTEXT structure.
        /// </summary>
        protected Native.INFCONTEXT _context = new Native.INFCONTEXT();

        /// <summary>
        /// Returns a formatted description of the line.
        /// </summary>
        /// <returns>Returns a formatted description of the line.</returns>

        public override string ToString()
        {
            return string.Format("Section = {0}, FilePath = {1}",
                                 this.Section,
                                 this.FilePath);
        }

        /// <summary>
        /// Constructs an InfLine Object.
        /// </summary>

        protected InfLine()
        { }

        /// <summary>
        /// Locates the next line in the same section of this INF file. Callers can use this line to perform recursive searches.
        /// </summary>
        /// <returns>
        /// 0 on success, otherwise error code. Detailed error can be read by LastError or LastMessage.
        /// </returns>

        public uint FindNextLine()
        {
            // reset error code
            this.ResetError();

            // The same context is passed as input and output, so on success this object moves to
            // the next line of the section.
            if (Native.SetupFindNextLine(
                     ref _context,
                     ref _context) == 0)
            {
                // The message below reads LastMessage, so GetLastError must run first. It also has
                // to come straight after the native call, before any other call can change the
                // thread's last error.
                this.GetLastError();
                this._lastMessage =
                    string.Format("Error finding next line in section '{0}' of file '{1}',\r\n  message = \"{2}\"",
                                  this.Section, this.FilePath, this.LastMessage);
            }

            return this.LastError;
        }

        /// <summary>
        /// Locates the next line with a key field that matches a specified key in the same section of this INF file.
        /// </summary>
        /// <param name="key">The string name of the key to be found.</param>
        /// <returns>
        /// 0 on success, otherwise error code. Detailed error can be read by LastError or LastMessage.
        /// </returns>

        public uint FindNextMatchLine(string key)
        {
            // reset error code
            this.ResetError();

            // Advances in place like FindNextLine, but skips to the next line whose key matches.
            if (Native.SetupFindNextMatchLine(
                     ref _context,
                     key,
                     ref _context) == 0)
            {
                this.GetLastError();
                this._lastMessage =
                    string.Format("Error finding match for '{0}' in section '{1}' of file '{2}',\r\n  message = \"{3}\"",
                                  key, this.Section, this.FilePath, this.LastMessage);
            }

            return this.LastError;
        }

        /// <summary>
        /// Gets the number of fields in this line
        /// </summary>
        /// <param name="count">Stores the number of fields in this line.</param>
        /// <returns>
        /// 0 on success, otherwise error code. Detailed error can be read by LastError or LastMessage.
        /// </returns>

        public uint GetFieldCount(out int count)
        {
            // reset error code
            this.ResetError();

            // specify that we want the number of fields
            count = Native.SetupGetFieldCount(ref _context);

            // A count of zero is handled as a failure, and the reason is read from the last error.
            if (count == 0)
            {
                this.GetLastError();
                this._lastMessage =
                    string.Format("Error getting field count in file '{0}',\r\n  message = \"{1}\"",
                                  this.FilePath, this.LastMessage);
            }

            return this.LastError;
        }

        /// <summary>
        /// Gets the number of fields in this line.
        /// </summary>
        /// <returns>The number of fields in this line.</returns>

        public int GetFieldCount()
        {
            // The error code is dropped, so callers cannot tell a failure from an empty line: both
            // give 0.
            int count;
            this.GetFieldCount(out count);
            return count;
        }

        /// <summary>
        /// Gets the source text of this line.
        /// </summary>
        /// <param name="line">Stores the source text of this line.</param>
        /// <returns>
        /// 0 on success, otherwise error code. Detailed error can be read by LastError or LastMessage.
        /// </returns>

        public uint GetLineText(out string line)
        {
            // No ResetError is needed because both _lastError and _lastMessage are overwritten
            // here.
            this._lastError = this.InternalGetLineText(out this._lastMessage, out line);
            return this.LastError;
        }

        /// <summary>
        /// Gets the source text of this line.
        /// </summary>
        /// <returns>The source text of this line.</returns>

        public string GetLineText()
        {
            string line;

            this.GetLineText(out line);

            return line;
        }

        /// <summary>
        /// Gets the integer value of a specific field in this line
        /// </summary>
        /// <param name="fieldNum">The index of the field to get.</param>
        /// <param name="intVal">Stores the integer val of the field.</param>
        /// <returns>
        /// 0 on success, otherwise error code. Detailed error can be read by LastError or LastMessage.
        /// </returns>

        public uint GetInteger(int fieldNum, out int intVal)
        {
            // reset error code
            this.ResetError();

            if (Native.SetupGetIntField(ref _context, fieldNum, out intVal) == 0)
            {
                // Forces 0 on failure so callers of the value-only overload never see a partial
                // result.
                intVal = 0;
                this.GetLastError();

                string msg;
                string text;
                // The line text is only for the message. If it cannot be read, "<unknown>" is used
                // and the error code from the field read is kept.
                if (this.InternalGetLineText(out msg, out text) != 0)
                {
                    text = "<unknown>";
                }

                this._lastMessage =
                    string.Format("Error getting integer value from field {0} of line '{1}'\r\n in section [{2}] of file '{3}',\r\n  message = \"{4}\"",
                                  fieldNum, text, this.Section, this.FilePath, this.LastMessage);
            }

            return this.LastError;
        }

        /// <summary>
        /// Gets the integer value of a specific field in this line
        /// </summary>
        /// <param name="fieldNum">The index of the field to get.</param>
        /// <returns>The integer val of the field.</returns>

        public int GetInteger(int fieldNum)
        {
            int returnVal = 0;
            this.GetInteger(fieldNum, out returnVal);
            return returnVal;
        }

        public uint GetBinary(int fieldnum, out byte[] bytes)
        {
            // reset error code
            this.ResetError();

            bytes = null;
            uint requiredSize;
            // First call: with a null buffer and size 0 it only reports the size needed, which is
            // used to allocate the exact buffer.
            int result = Native.SetupGetBinaryField(ref _context, fieldnum, null, 0, out requiredSize);
            if (result == 0)
            {
                this.GetLastError();

                string text;
                string msg;
                if (this.InternalGetLineText(out msg, out text) != 0)
                {
                    text = "<unknown>";
                }

                this._lastMessage =
                    string.Format("Error reading binary value from field {0} of line '{1}'\r\n  in section [{2}] in file '{3}',\r\n  message = \"{4}\"",
                                  fieldnum, text, this.Section, this.FilePath, this.LastMessage);
            }
            else
            {
                // allocate buffer and get actual string value
                bytes = new byte[requiredSize];
                // bytes is null after any failed read, so callers of the array overload should
                // check for null.
                result = Native.SetupGetBinaryField(ref _context, fieldnum, bytes, bytes.Length, out requiredSize);
                if (result == 0)
                {
                    // probably something got messed up, so discard any
                    // weird data we may have gotten so we don't look
                    // all confused later on...
                    bytes = null;
                }
            }

            return this.LastError;
        }

        public byte[] GetBinary(int fieldnum)
        {
            byte[] result;

            this.GetBinary(fieldnum, out result);

            return result;
        }

        public uint GetMultiString(int fieldNum, out string[] strVals)
        {
            // reset error code
            this.ResetError();

            uint requiredSize;
            byte[] buffer = null;
            strVals = null;

            // Same size query as GetBinary. The buffer is allocated as bytes of exactly the
            // reported size.
            int result = Native.SetupGetMultiSzField(
                             ref _context, fieldNum, null, 0, out requiredSize);
            if (result == 0)
            {
                GetLastError();

                string text;
                string msg;
                if (this.InternalGetLineText(out msg, out text) != 0)
                {
                    text = "<unknown>";
                }

                this._lastMessage =
                    string.Format("Error reading multi-string value from field {0} of line '{1}'\r\n  in section [{2}] in file '{3}',\r\n  message = \"{4}\"",
                                  fieldNum, text, this.Section, this.FilePath, this.LastMessage);
            }
            else
            {
                // allocate buffer and get actual string value
                // caution: requiredSize is measured in TCHARs...
                buffer = new byte[requiredSize];
                result = Native.SetupGetMultiSzField(
                             ref _context,
                             fieldNum,
                             buffer,
                             buffer.Length,
                             out requiredSize);

                if (result != 0)
                {
                    // Splits the buffer at each single NUL and stops at the first pair of NULs.
                    // Each byte becomes one char. Example: bytes a,0,b,c,0,0 give {"a", "bc"}.
                    StringBuilder valueSb = new StringBuilder();
                    List<string> list = new List<string>();
                    // Starts non-zero so a NUL at index 0 ends an empty first string instead of
                    // ending the list.
                    byte last = 1;
                    foreach (byte c in buffer)
                    {
                        if (c == 0)
                        {
                            if (last == 0)
                            {
                                break;
                            }
                            else
                            {
                                list.Add(valueSb.ToString());
                                valueSb.Length = 0;
                            }
                        }
                        else
                        {
                            valueSb.Append((char)c);
                        }

                        last = c;
                    }
                    // strVals stays null if either native call fails.
                    strVals = list.ToArray();
                }
                else
                {
                    GetLastError();
                }
            }

            return this.LastError;
        }

        public string[] GetMultiString(int fieldNum)
        {
            string[] result;

            this.GetMultiString(fieldNum, out result);

            return result;
        }

        /// <summary>
        /// Gets the value of a specific field in this line
        /// </summary>
        /// <param name="fieldNum">The index of the field to get.</param>
        /// <param name="strVal">The sting value of the field.</param>
        /// <returns>
        /// 0 on success, otherwise error code. Detailed error can be read by LastError or LastMessage.
        /// </returns>

        public uint GetString(int fieldNum, out string strVal)
        {
            uint requiredSize = 0;
            // 100 chars covers most fields. Longer ones are fetched again below.
            StringBuilder strBuilder = new StringBuilder(100);

            // reset error code
            this.ResetError();

            int result =
                Native.SetupGetStringField(
                    ref _context,
                    fieldNum,
                    strBuilder,
                    strBuilder.Capacity,
                    out requiredSize);

            // The size check comes before the result check, so a first call that fails only for
            // lack of room is retried and never reported. Example: a 150-char field reports 151
            // including the terminator, and capacity grows to 151.
            if (requiredSize > strBuilder.Capacity)
            {
                strBuilder.Capacity = (int)requiredSize;

                result =
                    Native.SetupGetStringField(
                        ref _context,
                        fieldNum,
                        strBuilder,
                        strBuilder.Capacity,
                        out requiredSize);
            }

            // result comes from the last call made, so the error path reflects the retry when
            // there was one.
            if (result == 0)
            {
                strVal = null;
                this.GetLastError();

                string text;
                string msg;
                if (this.InternalGetLineText(out msg, out text) != 0)
                {
                    text = "<unknown>";
                }

                this._lastMessage =
                    string.Format("Error reading string value from field {0} of line '{1}'\r\n  in section [{2}] in file '{3}',\r\n  message = \"{4}\"",
                                  fieldNum, text, this.Section, this.FilePath, this.LastMessage);

            }
            else
            {
                strVal = strBuilder.ToString();
            }

            return this.LastError;
        }

        /// <summary>
        /// Gets the value of a specific field in this line
        /// </summary>
        /// <param name="fieldNum">The index of the field to get.</param>
        /// <returns>The sting value of the field.</returns>

        public string GetString(int fieldNum)
        {
            string returnVal;

            this.GetString(fieldNum, out returnVal);

            return returnVal;
        }

        /// <summary>
        /// Retrieves the text of the current line.
        /// </summary>
        /// <returns>
        /// 0 on success, otherwise error code.
        /// </returns>

        private uint InternalGetLineText(out string errorMessage, out string line)
        {
            uint requiredSize = 0;
            StringBuilder lineSb = new StringBuilder(200);

            // A zero handle and null section and key make SetupGetLineText read the line that
            // _context points to. Grows from 200 chars and retries, as in GetString.
            int result = Native.SetupGetLineText(
                             ref _context,
                             IntPtr.Zero,
                             null,
                             null,
                             lineSb,
                             lineSb.Capacity,
                             out requiredSize);

            if (requiredSize > lineSb.Capacity)
            {
                lineSb.Capacity = (int)requiredSize;
                result = Native.SetupGetLineText(
                             ref _context,
                             IntPtr.Zero,
                             null,
                             null,
                             lineSb,
                             lineSb.Capacity,
                             out requiredSize);
            }

            uint errorCode;
            if (result == 0)
            {
                // Turns the code into system message text through Win32Exception. This does not go
                // through the ResetError and GetLastError pattern of the public methods.
                errorCode = this.GetLastError(false);

                errorMessage =
                    string.Format("Error reading INF line text in file '{0}',\r\n  message = \"{1}\"",
                                  this.FilePath,
                                  new Win32Exception((int)errorCode).Message);
                line = null;
            }
            else
            {
                errorCode = 0;
                errorMessage = null;
                line = lineSb.ToString();
            }

            return errorCode;
        }

    }
}
