// Stand-in for the exceptions of the management server's provider assembly.
using System;

namespace Microsoft.SystemCenter.DataCenterManager
{
    public class VSEMException : Exception
    {
        public VSEMException(string message) : base(message)
        {
        }

        public VSEMException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class VSEMArgumentException : VSEMException
    {
        public VSEMArgumentException(string message) : base(message)
        {
        }
    }

    public class VSEMAccessDeniedException : VSEMException
    {
        public VSEMAccessDeniedException(string message) : base(message)
        {
        }
    }

    public class VSEMConnectionFailedException : VSEMException
    {
        public VSEMConnectionFailedException(string message) : base(message)
        {
        }
    }

    public class VSEMInvalidOperationException : VSEMException
    {
        public VSEMInvalidOperationException(string message) : base(message)
        {
        }
    }
}
