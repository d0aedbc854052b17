namespace BelbeVo.UI
{
    /// <summary>
    /// The mod's name in a corner of the editor screen.
    /// </summary>
    public class Signature : SolvarenUIComponentV2
    {
    }
}
