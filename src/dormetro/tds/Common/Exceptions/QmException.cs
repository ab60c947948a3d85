/*
 * Application exception type. The message constructors add one trailing space to the text, so
 * "Load failed" is stored as "Load failed ". The serialization constructor rebuilds an instance
 * from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace dormetro.tds.Common.Exceptions
{
    public class QmException : Exception
    {
        public QmException()
        { 
        
        }

        public QmException(string msg)
            : base(msg + " ")
        {
        }
        public QmException(string msg, Exception innerEx)
            : base(msg + " ", innerEx)
        {
        }

        public QmException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
