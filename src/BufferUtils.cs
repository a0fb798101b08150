/*
 * Static helpers for the length-prefixed strings and byte arrays used in event payloads. They work
 * over the big-endian reader and writer, and they cross-check array lengths against what is left
 * in a packet.
 */
using System;
using System.IO;

public class BufferUtils
{
	/// <summary>
	/// Each char is cast to one byte, so only characters below 256 keep their value. For example,
	/// "ab" with a prefix is written as 00 02 61 62. A null string with a prefix writes a zero
	/// length.
	/// </summary>
	public static void writeStr(BEBinaryWriter targetBuffer, string str, bool prependLength)
	{
		if (str == null)
		{
			if (prependLength)
			{
				targetBuffer.Write((short)0);
			}

			return;
		}

		var length = str.Length;

		if (prependLength)
		{
			targetBuffer.Write((short)length);
		}

		for (var i = 0; i < length; i++)
		{
			targetBuffer.Write((byte)str[i]);
		}
	}

	public static string ReadStr(BEBinaryReader sourceBuffer)
	{
		var length = sourceBuffer.ReadInt16();

		// A zero or negative length returns null, so an empty string and a null string both read
		// back as null.
		if (length <= 0)
		{
			return null;
		}

		var chars = new char[length];

		try 
		{
			sourceBuffer.Read(chars, 0, length);
		} 
		catch (ArgumentException)
		{
			Logger.Log("buf size ", length.ToString(), ", stream lenght ", (sourceBuffer.BaseStream.Length - sourceBuffer.BaseStream.Position).ToString());
			throw;
		}
		
		return new string(chars);
	}

	public static string byteBufferToString(BEBinaryReader sourceBuffer)
	{
		var length = sourceBuffer.BaseStream.Length - sourceBuffer.BaseStream.Position;

		if (length <= 0)
		{
			return null;
		}

		var chars = new char[length];
		sourceBuffer.Read(chars, 0, (int)length);

		return new string(chars);
	}

	public static void writeByteArray(BEBinaryWriter targetBuffer, byte[] byteArray)
	{
		if (byteArray == null)
		{
			// The literal 0 selects the int overload, which writes four zero bytes and matches the
			// Int32 length that readByteArray expects.
			targetBuffer.Write(0);
			return;
		}

		targetBuffer.Write(byteArray.Length);
		targetBuffer.Write(byteArray);
	}

	public static byte[] readByteArray(BEBinaryReader sourceBuffer)
	{
		var length = sourceBuffer.ReadInt32();

		if (length == 0)
		{
			return null;
		}

		// The length is rejected before the buffer is allocated. This way a corrupt prefix such as
		// 2,000,000,000 cannot demand a huge array.
		if (length < 0 || length > GetRemainingLength(sourceBuffer))
		{
			throw new InvalidDataException("Invalid byte array length " + length);
		}

		var arrayBuffer = new byte[length];
		sourceBuffer.Read(arrayBuffer, 0, length);

		return arrayBuffer;
	}

	/// <summary>
	/// Prefers the parser's remaining package budget. If there is none, it uses the bytes left in a
	/// seekable stream. If the stream cannot seek, it allows any length up to int.MaxValue.
	/// </summary>
	private static long GetRemainingLength(BEBinaryReader sourceBuffer)
	{
		var parser = sourceBuffer as BEBinaryParser;

		if (parser != null)
		{
			return parser.PackageLength - parser.CurrentIndex;
		}

		var stream = sourceBuffer.BaseStream;
		return stream.CanSeek ? stream.Length - stream.Position : int.MaxValue;
	}
}
