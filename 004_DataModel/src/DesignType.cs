namespace DataModel
{
	/// <summary>
	/// Kind of design; HeroEditor names it by an alias and uses none of its members.
	/// </summary>
	public enum DesignType
	{
	}
}
