/*
 * Exception type whose two constructors append one space to the message, so "x" is stored as "x ".
 */
using System;

namespace dormetro.tds.VSS
{
    public class VCSException : Exception
    {
        public VCSException(string msg)
            : base(msg + " ")
        {
        }

        public VCSException(string msg, Exception innerEx)
            : base(msg + " ", innerEx)
        {
        }
    }
}
