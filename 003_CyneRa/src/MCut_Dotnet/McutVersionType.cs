namespace MCut_Dotnet
{
    /// <summary>
    /// None is -1, so the default value 0 means Original, not None.
    /// </summary>
    public enum McutVersionType
    {
        None = -1,

        ///
        /// @brief Original method (no debug triangles, not mapped to origin, no fast detection)
        ///
        Original = 0,

        ///
        /// @brief No debug triangles, not mapped to origin, but slower (extra geometry processing) and better dete
        /// ction
        ///
        OrderedResults = 1,

        /// 
        /// @brief Original method + fast detection
        /// 
        ImprovedV1 = 2,
    };
}
