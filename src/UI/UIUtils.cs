/*
 * Static helpers for UI setup: skewing an image, adjusting a scroll view's layout, and creating a
 * floating screen that hosts a view controller.
 */
using System;
using BeatSaberMarkupLanguage.FloatingScreen;
using HMUI;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BelbeVo.UI
{
	internal static class UIUtils
	{
		public static void ApplySkew(this ImageView image, float skew = 0.18f)
		{
			// A null image is ignored, so callers may pass a component that was not found.
			if (image == null)
				return;
			
			image._skew = skew;
		}

		public static void InitializeScrollView(ScrollView scrollView)
		{
			// Expects child 0 to be the viewport, whose first two children each hold a mask, and
			// child 1 to be the scrollbar; any other layout throws on GetChild or on the cast.
			scrollView._pageStepNormalizedSize = 0.5f;
			RectTransform viewport = (RectTransform)scrollView.transform.GetChild(0);
			RectTransform viewportTopMask = (RectTransform)viewport.GetChild(0).GetChild(0);
			RectTransform viewportBottomMask = (RectTransform)viewport.GetChild(1).GetChild(0);
			viewport.sizeDelta = new Vector2(4, 0);
			viewportTopMask.anchoredPosition = new Vector2(-2, -4);
			viewportBottomMask.anchoredPosition = new Vector2(-2, 4);
			viewport.ForceUpdateRectTransforms();
			RectTransform scrollbar = (RectTransform)scrollView.transform.GetChild(1);
			// Zero offsets stretch the scrollbar to fill its anchors.
			scrollbar.offsetMin = Vector2.zero;
			scrollbar.offsetMax = Vector2.zero;
		}

		public static void CreateFloatingScreen(ViewController viewController, Vector2 canvasSize, out FloatingScreen floatingScreen, out Canvas canvas, out FloatingScreenHandle handle)
		{
			// The true argument asks BSML for a handle, and the FloatingScreenHandle component is
			// then added to that handle.
			floatingScreen = FloatingScreen.CreateFloatingScreen(canvasSize, true, new Vector3(0, 1, 1), Quaternion.identity);
			floatingScreen.SetRootViewController(viewController, ViewController.AnimationType.None);
			floatingScreen.gameObject.AddComponent<FloatingScreenBehavior>();
			canvas = floatingScreen.GetComponentInChildren<Canvas>();
			handle = floatingScreen.handle.AddComponent<FloatingScreenHandle>();
		}
	}
}
