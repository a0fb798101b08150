/// <summary>
/// An item with the probability (0..1) of choosing it.
/// </summary>
public class ProbabilityItemF<T>
{
    public ProbabilityItemF(T item, float probability)
    {
        Item = item;
        Probability = probability;
    }

    public T Item { get; private set; }
    public float Probability { get; private set; }
}
