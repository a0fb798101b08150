/*
 * Reads one event's payload in big-endian order while counting the bytes it consumes against
 * PackageLength, so a parser cannot read into the next event. CurrentIndex is advanced before each
 * check. Once the budget is exceeded, reads return zero or null without touching the stream. Check
 * then reports whether exactly PackageLength bytes were consumed.
 */
using System.IO;
using System.Text;

public class BEBinaryParser : BEBinaryReader
{
	public BEBinaryParser(Stream stream)
		: base(stream)
	{
	}

	public BEBinaryParser(Stream input, Encoding encoding)
		: base(input, encoding)
	{
	}

	public int PackageLength { get; set; }
	public int CurrentIndex { get; set; }

	public override byte ReadByte()
	{
		CurrentIndex++;

		if (PackageLength - CurrentIndex >= 0)
		{
			return base.ReadByte();
		}

		return 0;
	}

	public override int Read(char[] buffer, int index, int count)
	{
		CurrentIndex += count;

		if (PackageLength - CurrentIndex >= 0)
		{
			return base.Read(buffer, index, count);
		}

		return 0;
	}

	public override int Read(byte[] buffer, int index, int count)
	{
		CurrentIndex += count;

		if (PackageLength - CurrentIndex >= 0)
		{
			return base.Read(buffer, index, count);
		}

		return 0;
	}

	public override byte[] ReadBytes(int count)
	{
		CurrentIndex += count;

		if (PackageLength - CurrentIndex >= 0)
		{
			return base.ReadBytes(count);
		}

		// A read that crosses the end is cut short: with PackageLength 10, CurrentIndex 8 and
		// count 4, the index becomes 12, 10-12+4 = 2, and only 2 bytes are read.
		if (PackageLength - CurrentIndex + count > 0)
		{
			return base.ReadBytes(PackageLength - CurrentIndex + count);
		}

		return null;
	}

	public bool Check()
	{
		return PackageLength == CurrentIndex;
	}
}
