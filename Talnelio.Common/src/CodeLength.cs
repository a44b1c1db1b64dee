/// <summary>
/// Holds one alphabet entry's code length and its assigned code value.
/// </summary>
internal struct CodeLength
{
	public int Code;
	public int Length;
}
