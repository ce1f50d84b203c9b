/*
 * Creates an ITaggedData from a 16-bit tag and a slice of a byte array.
 */
using System;
using ICSharpCode.SharpZipLib.Zip;

namespace ZipExtraData
{
    internal interface ITaggedDataFactory
    {
        ITaggedData Create(Int16 tag, Byte[] data, Int32 offset, Int32 count);
    }
}
