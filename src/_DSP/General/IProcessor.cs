/// <summary>
/// Takes what it can from a buffer; returns the number of items consumed.
/// </summary>
public interface IProcessor
{
    int Process(IReadableBuffer input);
}
