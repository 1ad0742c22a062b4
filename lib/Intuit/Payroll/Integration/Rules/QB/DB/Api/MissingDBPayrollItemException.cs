/*
 * An exception type derived from ApplicationException with no members of its own; its four
 * constructors pass a message, an inner exception or serialization data straight to the base
 * class, and the protected one lets a serialized instance be rebuilt.
 */
using System;
using System.Runtime.InteropServices;

#pragma warning disable 1591

namespace Intuit.Payroll.Integration.Rules.QB.DB.Api
{
    [ComVisible(false)]
    public class MissingDBPayrollItemException : ApplicationException
    {
        public MissingDBPayrollItemException()
            : base()
        {
        }

        public MissingDBPayrollItemException(string message)
            : base(message)
        {
        }

        public MissingDBPayrollItemException(string message, System.Exception inner)
            : base(message, inner)
        {
        }

        protected MissingDBPayrollItemException(
                                                System.Runtime.Serialization.SerializationInfo info,
                                                System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
