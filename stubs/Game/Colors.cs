// Stand-in for the game's colours: the player's selected colour scheme (PlayerDataModel, app-wide;
// the host's part may select another) and a level's ColorManager, which colours each saber from the
// scheme the level started with.
using UnityEngine;

public class ColorScheme
{
    public ColorScheme(Color saberAColor, Color saberBColor)
    {
        this.saberAColor = saberAColor;
        this.saberBColor = saberBColor;
    }

    public Color saberAColor { get; }
    public Color saberBColor { get; }
}

public class ColorSchemesSettings
{
    /// <summary>
    /// Stand-in only: the scheme the player selected.
    /// </summary>
    public ColorScheme selectedColorScheme { get; set; } = new ColorScheme(new Color(0.78f, 0.08f, 0.08f), new Color(0.16f, 0.55f, 0.82f));

    public ColorScheme GetSelectedColorScheme() => selectedColorScheme;
}

public class PlayerData
{
    public ColorSchemesSettings colorSchemesSettings { get; } = new ColorSchemesSettings();
}

public class PlayerDataModel
{
    public PlayerData playerData { get; } = new PlayerData();
}

public class ColorManager
{
    private readonly ColorScheme _colorScheme;

    public ColorManager(ColorScheme colorScheme)
    {
        _colorScheme = colorScheme;
    }

    public Color ColorForSaberType(SaberType type) => type == SaberType.SaberA ? _colorScheme.saberAColor : _colorScheme.saberBColor;
}
