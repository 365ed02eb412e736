/*
 * Compresses and decompresses data with gzip. Each compressed buffer starts with a 4-byte prefix
 * that holds the uncompressed length in BitConverter's machine byte order. Decompress reads that
 * prefix to cap its output. The string overloads add UTF-8 encoding and Base64 on top of the byte
 * overloads.
 */
using System;
using System.IO;
using System.Text;
using NUtility.Shared;
using Unity.IO.Compression;

public class UnityGZipCompression : INCompressionProvider
{
    public string Compress(string text)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        byte[] output = Compress(bytes, bytes.Length);
        return Convert.ToBase64String(output);
    }

    public string Decompress(string compressedText)
    {
        byte[] bytes = Convert.FromBase64String(compressedText);
        byte[] output = Decompress(bytes, bytes.Length);
        return Encoding.UTF8.GetString(output);
    }

    public byte[] Compress(byte[] data)
    {
        return Compress(data, data.Length);
    }

    public byte[] Compress(byte[] data, int dataLength)
    {
        byte[] compressedData;
        using (var compressedStream = new MemoryStream())
        {
            // leaveOpen is true, so the MemoryStream survives when the GZipStream is disposed.
            // That disposal writes out the final gzip block, which has to happen before the bytes
            // are copied out.
            using (var zipStream = new GZipStream(compressedStream, CompressionMode.Compress, true))
            {
                zipStream.Write(data, 0, dataLength);
            }

            compressedStream.Position = 0;
            compressedData = new byte[compressedStream.Length];
            compressedStream.Read(compressedData, 0, compressedData.Length);
        }

        byte[] result;
        var gzBuffer = new byte[compressedData.Length + 4];
        System.Buffer.BlockCopy(compressedData, 0, gzBuffer, 4, compressedData.Length);
        // The prefix fills bytes 0–3. For 1800 input bytes the result is 4 plus the gzip length,
        // with 1800 stored at the front.
        System.Buffer.BlockCopy(BitConverter.GetBytes(dataLength), 0, gzBuffer, 0, 4);
        result = gzBuffer;
        return result;
    }

    public byte[] Decompress(byte[] compressedData)
    {
        return Decompress(compressedData, compressedData.Length);
    }

    public byte[] Decompress(byte[] compressedData, int dataLength)
    {
        // dataLength counts the bytes of compressedData to use, prefix included, so it must be at
        // least 4 and must fit in the array.
        if (dataLength < 4 || dataLength > compressedData.Length)
        {
            throw new InvalidDataException("Compressed data length is out of range.");
        }

        byte[] result;
        using (var stream = new MemoryStream())
        {
            var dataLengthFromBuffer = BitConverter.ToInt32(compressedData, 0);
            if (dataLengthFromBuffer < 0)
            {
                throw new InvalidDataException("Decompressed data length is invalid.");
            }

            // The prefix is skipped; only the gzip bytes after it are fed to the decompressor.
            stream.Write(compressedData, 4, dataLength - 4);
            stream.Position = 0;
            using (var gZipStream = new GZipStream(stream, CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                var chunk = new byte[4096];
                int remaining = dataLengthFromBuffer;
                int read;
                // Reading stops when the declared length is reached or the stream ends. With a
                // prefix of 1800, a single read asks for min(4096, 1800) = 1800 bytes. If the gzip
                // data ends early, the result is shorter than the prefix says.
                while (remaining > 0 && (read = gZipStream.Read(chunk, 0, Math.Min(chunk.Length, remaining))) > 0)
                {
                    output.Write(chunk, 0, read);
                    remaining -= read;
                }

                result = output.ToArray();
            }
        }

        return result;
    }
}
