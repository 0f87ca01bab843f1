/*
 * Exception for missing keys, derived from ApplicationException, with a default and a message
 * constructor.
 */
using System;
using System.Collections.Generic;

namespace AlroVik
{
    public class KeyNotFoundException : ApplicationException
    {
        public KeyNotFoundException()
        {
        }

        public KeyNotFoundException(String message)
            : base(message)
        {
        }
    }
}
