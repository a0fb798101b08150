/// <summary>
/// The table of the game's lists: rows get zero-padded names, so NGUI's name order is their order.
/// </summary>
public class UITablePositioned : UITable
{
}
