/// <summary>
/// Immutable pair of a count and an IDecorator, both fixed by the constructor.
/// </summary>
public class DecoratorsPerChunk
{
	public DecoratorsPerChunk(int count, IDecorator decorator)
	{
		Count = count;
		Decorator = decorator;
	}

	public int Count { get; private set; }
    
	public IDecorator Decorator { get; private set; }

}
