namespace Bratetia
{
	/// <summary>
	/// What a layer's query is for: the labels drawn, the references shown or the attributes listed.
	/// </summary>
	public enum QueryType
	{
		Labels,
		References,
		Attributes
	}
}
