/*
 * Each numeric overload gets the value's bytes from BitConverter, reverses them, and writes them
 * raw through Write(byte[]). For example, on a little-endian host (short)258 gives 02 01, which is
 * reversed and written as 01 02. The reversal mirrors what BEBinaryReader undoes on the way in.
 */
using System;
using System.IO;
using System.Text;

/// <summary>
/// Big endian binary writer: wtites big endian ordered date to underlying stream
/// </summary>
public class BEBinaryWriter : BinaryWriter
{
	/// <summary>
	/// BinaryWriter's parameterless constructor sends output to Stream.Null, so anything written
	/// through this instance is discarded.
	/// </summary>
	public BEBinaryWriter() { }
	public BEBinaryWriter(Stream output) : base(output) { }
	public BEBinaryWriter(Stream output, Encoding encoding) : base(output, encoding) { }

	public override void Write(short value)
	{
		var temp = BitConverter.GetBytes(value);
		Array.Reverse(temp, 0, sizeof(short));
		// This is the byte[] overload of the base class, which writes the array as-is with no
		// length prefix.
		Write(temp);
	}

	public override void Write(ushort value)
	{
		var temp = BitConverter.GetBytes(value);
		Array.Reverse(temp, 0, sizeof(ushort));
		Write(temp);
	}

	public override void Write(int value)
	{
		var temp = BitConverter.GetBytes(value);
		Array.Reverse(temp, 0, sizeof(int));
		Write(temp);
	}

	public override void Write(uint value)
	{
		var temp = BitConverter.GetBytes(value);
		Array.Reverse(temp, 0, sizeof(uint));
		Write(temp);
	}

	public override void Write(long value)
	{
		var temp = BitConverter.GetBytes(value);
		Array.Reverse(temp, 0, sizeof(long));
		Write(temp);
	}

	public override void Write(ulong value)
	{
		var temp = BitConverter.GetBytes(value);
		Array.Reverse(temp, 0, sizeof(ulong));
		Write(temp);
	}

	public override void Write(float value)
	{
		var temp = BitConverter.GetBytes(value);
		Array.Reverse(temp, 0, sizeof(float));
		Write(temp);
	}

	public override void Write(double value)
	{
		var temp = BitConverter.GetBytes(value);
		Array.Reverse(temp, 0, sizeof(double));
		Write(temp);
	}

	public override void Write(string value)
	{
		// Strings are left to BinaryWriter, which writes a 7-bit encoded length prefix and then
		// the encoded text. This is a different layout from the short-length format that
		// BufferUtils uses.
		base.Write(value);
	}
}
