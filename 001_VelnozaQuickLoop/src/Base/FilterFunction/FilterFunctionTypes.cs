namespace Velnoza.Base.FilterFunction
{
    /// <summary>
    /// How a tag-list row came to be; the names are stored in the tag list.
    /// </summary>
    public enum DefinitionType
    {
        UserDefined,
        Filter,
        MatchedByFilter,
    }

    /// <summary>
    /// Which part of Channel.Device.Tag a filter leaves open: C.*.T is Channel, *.D.T Device and
    /// *.*.T Tag.
    /// </summary>
    public enum FilterTypes
    {
        None,
        Channel,
        Device,
        Tag,
    }
}
