// Stand-in for the game's saber types (global namespace, as in the game).
public enum SaberType
{
    SaberA,
    SaberB
}
