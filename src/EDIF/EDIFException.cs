/*
 * Error raised by EDIF parsing and by node-name checks, carrying only a message.
 */
using System;

namespace EDIF
{
    internal class EDIFException : SDKImporter.Common.ImporterException
    {
        public EDIFException(string message) : base(message)
        {
            
        }
    }
}
