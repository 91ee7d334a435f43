/*
 * Defines an attribute, allowed once per field, that attaches a short and a long description
 * string; both are set only through its constructor and are read-only afterward.
 */
using System;

namespace DaldeLio
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class ErrorCodeMetadataAttribute : Attribute
    {
        public string ShortDescription { get; }
        public string LongDescription { get; }

        public ErrorCodeMetadataAttribute(string shortDescription, string longDescription)
        {
            ShortDescription = shortDescription;
            LongDescription = longDescription;
        }
    }
}
