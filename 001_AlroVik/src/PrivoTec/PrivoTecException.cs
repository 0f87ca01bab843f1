using System;
using System.Linq;

namespace PrivoTec
{
	/// <summary>
	/// Represents an exception coming from the PrivoTec.dll code. 
	/// This represents a defect in the program and should not be caught except at the top level.
    /// </summary>
	public class PrivoTecException : Exception
	{
        /// <summary>
        /// Creates a PrivoTecException with a message
        /// </summary>
        /// <param name="msg"></param>
		public PrivoTecException(String msg) : base(msg) {
		}

        /// <summary>
        /// Throw a PrivoTecException.
        /// </summary>
        /// <param name="msg">String message</param>
		public static void Raise(String msg) 
        {
            // Always throws, so code after a Raise call does not run.
            throw new PrivoTecException(msg);
		}
	}
}
