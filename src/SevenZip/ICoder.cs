using System;
using System.IO;

namespace SevenZip
{
    /// <summary>
    /// Running totals are 64-bit, so sizes beyond the 32-bit range still report.
    /// </summary>
    public interface ICodeProgress
    {
        /// <summary>
        /// Callback progress fuction.
        /// </summary>
        /// <param name="inSize">Processed input size.</param>
        /// <param name="outSize">Processed output size.</param>
        void SetProgress(Int64 inSize, Int64 outSize);
    }

    public interface ISetCoderProperties
    {
        /// <summary>
        /// propIDs and properties are parallel arrays matched by index.
        /// </summary>
        void SetCoderProperties(CoderPropID[] propIDs, object[] properties);
    }

    public interface IWriteCoderProperties
    {
        void WriteCoderProperties(Stream outStream);
    }

    public interface ISetDecoderProperties
    {
        void SetDecoderProperties(byte[] properties);
    }
}
