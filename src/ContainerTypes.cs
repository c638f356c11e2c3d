/// <summary>
/// The kinds of pile, as Solitaire's scoring and undo test them.
/// </summary>
public static class ContainerTypes
{
	public const int TOP = -2;
	public const int DECK = -3;
	public const int COLUMN = -4;
}
