using System;
using System.Collections.Generic;

namespace AlroVik
{
    /// <summary>
    /// Because this type is in the AlroVik namespace, it takes precedence over
    /// System.Collections.Generic.KeyNotFoundException inside that namespace. Callers elsewhere
    /// must catch this type, not the BCL one.
    /// </summary>
    public class KeyNotFoundException : ApplicationException
    {
        public KeyNotFoundException() : base() { }

        public KeyNotFoundException(string message) : base(message) { }
    }
}
