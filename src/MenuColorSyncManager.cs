/*
 * Every frame, reads the selected color scheme from the player data and publishes its two saber
 * colors, converted to linear space, as the left and right note colors.
 */
using JetBrains.Annotations;
using SiraUtil.Zenject;
using UnityEngine;
using Zenject;

namespace BelbeVo;

public class MenuColorSyncManager : MonoBehaviour
{
    [UsedImplicitly, Inject]
    private PlayerDataModel _playerDataModel = null!;

    private void Update()
    {
        var colorScheme = _playerDataModel.playerData.colorSchemesSettings.GetSelectedColorScheme();

        PluginState.LeftNotesColor.SetValue(colorScheme.saberAColor.linear, this);
        PluginState.RightNotesColor.SetValue(colorScheme.saberBColor.linear, this);
    }
}
