/*
 * Minimal dialog with one text component and two buttons: the test button does nothing, the close
 * button closes the dialog, and the lifecycle overrides only call their base versions.
 */
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.Components;
using JetBrains.Annotations;
using TMPro;
using BelbeVo.UI.Dialogs;

namespace BelbeVo.UI
{
	public class TestPanel : AbstractSolvarenDialog<object>
	{
		[UIComponent("TextComponent")]
		[UsedImplicitly]
		private TextMeshProUGUI _textComponent;

		protected override void OnInitialize()
		{
			base.OnInitialize();
		}

		protected override void OnDispose()
		{
			base.OnDispose();
		}

		[UIAction("TestOnClick")]
		[UsedImplicitly]
		private void TestOnClick()
		{
		}
		
		[UIAction("CloseOnClick")]
		[UsedImplicitly]
		private void CloseOnClick()
		{
			Close();
		}
	}
}
