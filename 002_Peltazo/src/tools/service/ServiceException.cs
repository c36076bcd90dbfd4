/*
 * Declares five exception types, each with only a parameterless constructor, so none of them
 * carries a message or an inner exception.
 */
using System;

namespace peltazo.tools.service
{
    public class PortException : Exception
    {
        public PortException() : base() { }
    }
    public class IntervalException : Exception
    {
        public IntervalException() : base() { }
    }
    public class DbException : Exception
    {
        public DbException() : base() { }
    }
    public class MELNETRAServiceException : Exception
    {
        public MELNETRAServiceException() : base() { }
    }
    public class NetworkException : Exception
    {
        public NetworkException() : base() { }
    }
}
