/*
 * A module UI controller that is set up from a module config.
 */
namespace BelbeVo
{
    public interface IModuleUIController
    {
        void InitializeInternal(IModuleConfig moduleConfig);
    }
}
