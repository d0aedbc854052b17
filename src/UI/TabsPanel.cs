/*
 * Segmented tab strip bound to the shared EditorState.SelectedTab value. SetTabs and ClearTabs
 * replace the tab names, and a click on a cell sets SelectedTab, whose listener reports back here.
 * Each change only marks the visuals dirty; the next Update then rebuilds the texts, the width and
 * the highlighted cell once.
 */
using System;
using System.Linq;
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.Components;
using HMUI;
using IPA.Utilities;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace BelbeVo.UI
{
	public class TabsPanel : SolvarenUIComponentV2
	{
		[UIComponent("TabSelector")]
		[UsedImplicitly]
		private TextSegmentedControl _tabSelector;

		/// <summary>
		/// _root and _bg bind two components of the same Root object: its layout width and its
		/// background image.
		/// </summary>
		[UIComponent("Root")]
		[UsedImplicitly]
		private LayoutElement _root;
		
		[UIComponent("Root")]
		[UsedImplicitly]
		private ImageView _bg;

		protected override void OnInitialize()
		{
			// Sets the control's private _hideCellBackground to false through reflection.
			_tabSelector.SetField("_hideCellBackground", false);
			UIUtils.ApplySkew(_bg, 0.18f);
			EditorState.SelectedTab.AddStateListener(OnSelectedTabChanged, this);
		}
		
		protected override void OnDispose()
		{
			EditorState.SelectedTab.RemoveStateListener(OnSelectedTabChanged);
		}

		private string[] _tabs = Array.Empty<string>();

		private readonly Range _tabsCountRange = new Range(2, 6);
		private readonly Range _rootWidthRange = new Range(40, 120);
		
		private bool _visualsDirty = true;

		private void Update()
		{
			UpdateVisualsIfDirty();
		}

		public void SetTabs(string[] tabs)
		{
			_tabs = tabs;
			
			// if selected tab is not within new list of tabs, select first one
			if (!_tabs.Contains(EditorState.SelectedTab.Value))
			{
				// When the selected tab is missing, the first tab is chosen, except that a leading
				// Module tab is skipped if another follows; for example Module, Colors, Shape
				// selects Colors.
				int firstTabIndex = _tabs.Length > 1 && _tabs[0].Equals("Module") ? 1 : 0;
				EditorState.SelectedTab.SetValue(_tabs[firstTabIndex], this);
			}
			
			MarkVisualsDirty();
		}

		public void ClearTabs()
		{
			_tabs = Array.Empty<string>();
			MarkVisualsDirty();
		}

		private void OnSelectedTabChanged(string value, ObservableValueState state)
		{
			MarkVisualsDirty();
		}
		
		[UIAction("OnSelectCell")]
		[UsedImplicitly]
		private void OnDidSelectCell(SegmentedControl segmentedControl, int i)
		{
			EditorState.SelectedTab.SetValue(_tabs[i], this);
		}

		private void MarkVisualsDirty()
		{
			_visualsDirty = true;
		}

		private void UpdateVisualsIfDirty()
		{
			if (!_visualsDirty)
				return;
			
			// The flag is cleared first; if no tab matches the selected value, the loop below
			// selects no cell.
			_visualsDirty = false;
			
			_root.preferredWidth = _rootWidthRange.GetValue(_tabsCountRange.GetRatioClamped(_tabs.Length));
			_tabSelector.SetTexts(_tabs);
			
			for (int i = 0; i < _tabs.Length; i++)
			{
				if (_tabs[i] != EditorState.SelectedTab.Value)
					continue;
				_tabSelector.SelectCellWithNumber(i);
				return;
			}
		}
	}
}
