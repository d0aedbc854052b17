namespace BelbeVo.UI
{
    /// <summary>
    /// The name of a controller input feature.
    /// </summary>
    public class InputFeatureContext : InputContext<string>
    {
    }
}
