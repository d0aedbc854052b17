/*
 * Credits dialog: each link button opens an external web page with Unity's Application.OpenURL,
 * and the close button dismisses the dialog. Every handler is bound by name from the BSML layout
 * through its UIAction attribute, which is why UsedImplicitly marks them.
 */
using BeatSaberMarkupLanguage.Attributes;
using UnityEngine;
using HMUI;
using JetBrains.Annotations;

namespace BelbeVo.UI.Dialogs;

public class CreditsDialog : AbstractSolvarenDialog<object>
{
    /// <summary>
    /// The UIAction string must match the click action named in the layout; renaming it unbinds the
    /// button.
    /// </summary>
    [UIAction("SolvarenDiscordOnClick"), UsedImplicitly]
    private void SolvarenDiscordOnClick()
    {
        Application.OpenURL("https://discord.gg/ExampleServer1");
    }

    [UIAction("SolvarenDonateOnClick"), UsedImplicitly]
    private void SolvarenDonateOnClick()
    {
        Application.OpenURL("https://www.donationalerts.com/r/example_author");
    }
    
    /// <summary>
    /// The method name differs in case from its action id; only the attribute string is matched.
    /// </summary>
    [UIAction("GuestYoutubeOnClick"), UsedImplicitly]
    private void GuestYouTubeOnClick()
    {
        Application.OpenURL("https://www.youtube.com/@example_creator");
    }
    
    [UIAction("GuestTwitchOnClick"), UsedImplicitly]
    private void GuestTwitchOnClick()
    {
        Application.OpenURL("https://www.twitch.tv/example_creator");
    }
    
    [UIAction("BLDiscordOnClick"), UsedImplicitly]
    private void BLDiscordOnClick()
    {
        Application.OpenURL("https://discord.gg/ExampleServer2");
    }
    
    [UIAction("HelperWebsiteOnClick"), UsedImplicitly]
    private void HelperWebsiteOnClick()
    {
        Application.OpenURL("https://example-website.example/");
    }

    [UIAction("CloseOnClick"), UsedImplicitly]
    private void CloseOnClick()
    {
        // Close is inherited from the base dialog.
        Close();
    }
}
