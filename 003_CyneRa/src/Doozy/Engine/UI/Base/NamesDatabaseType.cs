namespace Doozy.Engine.UI.Base
{
    /// <summary> Database Type, required by the DatabaseName class to specify the database to use</summary>
    public enum NamesDatabaseType { UIButton, UICanvas, UIView, UIDrawer }
}
