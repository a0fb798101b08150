/*
 * Reads multi-byte numbers stored in big-endian order. Each method reads the raw bytes, reverses
 * their order, and converts them with BitConverter. Because the bytes come through the virtual
 * Read, a BEBinaryParser subclass counts them against its package budget.
 */
using System;
using System.IO;
using System.Text;

public class BEBinaryReader : BinaryReader
{
	#region CONSTRUCTOR

	public BEBinaryReader(Stream stream)
		: base(stream)
	{
	}

	public BEBinaryReader(Stream input, Encoding encoding)
		: base(input, encoding)
	{
	}

	#endregion

	 #region OVERRIDE/IMPLEMENTED MEMBERS

	public override short ReadInt16()
	{
		// Read is virtual here, so a BEBinaryParser instance routes these bytes through its own
		// counting override.
		var bytes = new byte[sizeof(short)];
		Read(bytes, 0, sizeof(short));
		var temp = bytes[0];
		bytes[0] = bytes[1];
		bytes[1] = temp;

		return BitConverter.ToInt16(bytes, 0);
	}

	public override ushort ReadUInt16()
	{
		var bytes = new byte[sizeof(ushort)];
		Read(bytes, 0, sizeof(ushort));
		var temp = bytes[0];
		bytes[0] = bytes[1];
		bytes[1] = temp;

		return BitConverter.ToUInt16(bytes, 0);
	}

	public override int ReadInt32()
	{
		var bytes = new byte[sizeof(int)];
		Read(bytes, 0, sizeof(int));
		// Swapping the outer pair and then the inner pair reverses all four bytes. For example,
		// wire bytes 00 00 01 02 become 02 01 00 00, which BitConverter on a little-endian host
		// reads as 258.
		var temp = bytes[0];
		bytes[0] = bytes[3];
		bytes[3] = temp;
		temp = bytes[1];
		bytes[1] = bytes[2];
		bytes[2] = temp;

		return BitConverter.ToInt32(bytes, 0);
	}

	public override uint ReadUInt32()
	{
		var bytes = new byte[sizeof(uint)];
		Read(bytes, 0, sizeof(uint));

		var temp = bytes[0];
		bytes[0] = bytes[3];
		bytes[3] = temp;
		temp = bytes[1];
		bytes[1] = bytes[2];
		bytes[2] = temp;

		return BitConverter.ToUInt32(bytes, 0);
	}

	public override long ReadInt64()
	{
		var bytes = new byte[sizeof(long)];
		Read(bytes, 0, sizeof(long));

		// For eight bytes, Array.Reverse does the same reordering that the hand swaps do for two
		// and four bytes.
		Array.Reverse(bytes);

		return BitConverter.ToInt64(bytes, 0);
	}

	public override ulong ReadUInt64()
	{
		var bytes = new byte[sizeof(ulong)];
		Read(bytes, 0, sizeof(ulong));

		Array.Reverse(bytes);

		return BitConverter.ToUInt64(bytes, 0);
	}

	public override float ReadSingle()
	{
		var bytes = new byte[sizeof(float)];
		Read(bytes, 0, sizeof(float));

		var temp = bytes[0];
		bytes[0] = bytes[3];
		bytes[3] = temp;
		temp = bytes[1];
		bytes[1] = bytes[2];
		bytes[2] = temp;

		return BitConverter.ToSingle(bytes, 0);
	}

	public override double ReadDouble()
	{
		var bytes = new byte[sizeof(double)];
		Read(bytes, 0, sizeof(double));

		Array.Reverse(bytes);

		return BitConverter.ToDouble(bytes, 0);
	}

	#endregion
}
