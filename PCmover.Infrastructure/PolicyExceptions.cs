using System;

namespace PCmover.Infrastructure
{
    /// <summary> The file is not a policy. </summary>
    public class InvalidPolicyFormatException : Exception
    {
        public InvalidPolicyFormatException(string message) : base(message)
        {
        }
    }

    /// <summary> The policy is of another version than this program's. </summary>
    public class InvalidPolicyVersionException : Exception
    {
        public InvalidPolicyVersionException(string message) : base(message)
        {
        }
    }
}
