namespace CyneRa.Legacy
{
    /// <summary>
    /// An item of a paged, searchable list (designs, challenges, comments, meshes, notifications): the infinite
    /// scrolls compare items by id and hand the value to their cells.
    /// </summary>
    public interface ISearchable
    {
        string GetId();

        object GetValue();
    }
}
