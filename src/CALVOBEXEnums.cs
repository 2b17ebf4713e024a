/// <summary>
/// Asset categories numbered from one and customise sub-menus numbered from zero.
/// </summary>
public enum AssetCategory
{
    Dance = 1,
    Track = 2,
    Character = 3,
    Background = 4,
    Text = 5,
    All = 6,
}

public enum CustomiseSubMenu
{
    Character = 0,
    Background = 1,
    Song = 2,
    Dance = 3,
    Unknown = 4
}
