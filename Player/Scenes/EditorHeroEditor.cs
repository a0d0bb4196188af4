using System;
using UnityEngine;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>
    /// The hero editor's panels (HeroEditor): the finish panel and its button, the skin colour swatches, the five
    /// colour presets, the hair colours, the list of the open slot's parts, and the part price input with its not-for-sale mark.
    /// </summary>
    public static class EditorHeroEditor
    {
        public static void Build(Transform held)
        {
            var heroType = Find("CyneRa.Legacy.HeroEditor");
            var hero = heroType != null ? (Component)UnityEngine.Object.FindObjectOfType(heroType) : null;
            if (hero == null || Get(hero, "heroFinishPanel") != null) return; // (built already, with the home scene)

            // (Active: HeroEditor.Awake takes its button with GetComponentInChildren, which skips inactive objects.)
            var finish = MakeUI("HeroFinishPanel", hero.transform);
            MakeUI("FinishButton", finish.transform).AddComponent<UIButton>();
            TrySet(hero, "heroFinishPanel", finish);

            var skins = MakeUI("SkinButtons", hero.transform).transform;
            // Six skin tones, each swatch's sprite in its colour.
            var tones = new[] { new Color(1f, 0.87f, 0.77f), new Color(0.94f, 0.76f, 0.62f), new Color(0.8f, 0.6f, 0.45f), new Color(0.63f, 0.44f, 0.3f), new Color(0.45f, 0.3f, 0.2f), new Color(0.3f, 0.2f, 0.13f) };
            for (int i = 0; i < 6; i++) MakeUI("Skin" + i, MakeUI("SkinButton" + i, skins).transform).AddComponent<UISprite>().color = tones[i];
            TrySet(hero, "skinButtonParent", skins);
            TrySet(hero, "hairColours", new[] { new Color(0.2f, 0.12f, 0.05f), new Color(0.9f, 0.75f, 0.4f), new Color(0.6f, 0.2f, 0.1f), Color.black, new Color(0.8f, 0.8f, 0.8f) });

            var presetType = Find("CyneRa.Legacy.ColourPreset");
            if (presetType != null)
            {
                var presets = Array.CreateInstance(presetType, 5);
                for (int i = 0; i < 5; i++)
                {
                    var preset = MakeUI("ColourPreset" + i, hero.transform).AddComponent(presetType);
                    // Each preset is a button (ColourPreset enables and disables it).
                    preset.gameObject.AddComponent<UIButton>();
                    TrySet(preset, "sprites", new[] { MakeUI("Top", preset.transform).AddComponent<UISprite>(), MakeUI("Bottom", preset.transform).AddComponent<UISprite>() });
                    SceneReferences.Fill(preset, 1);
                    presets.SetValue(preset, i);
                }
                TrySet(hero, "presetColourButtons", presets);
            }

            // The open slot's parts: a scroll view whose grid is the paged list, its cells the part buttons (a border
            // first, then the picture and its spinner); a press on one wears its part.
            var scrollerType = Find("CyneRa.Legacy.InfiniteScrollHero");
            var cellType = Find("CyneRa.Legacy.HeroPartButton");
            if (scrollerType != null && cellType != null)
            {
                var view = MakeUI("PartScrollView", hero.transform);
                var grid = MakeUI("Grid", view.transform);
                var scroller = grid.AddComponent(scrollerType);
                TrySet(scroller, "scrollView", view.AddComponent<UIScrollView>());
                TrySet(scroller, "wrapContent", grid.AddComponent<UIWrapContent>());
                for (int i = 0; i < 8; i++)
                {
                    var cell = MakeUI("PartButton" + i, grid.transform);
                    MakeUI("Border", cell.transform).AddComponent<UISprite>();
                    var part = cell.AddComponent(cellType);
                    cell.AddComponent<UIButton>().onClick.Add(new EventDelegate((MonoBehaviour)part, "SelectPart"));
                    SceneReferences.Fill(part, 0);
                    // (The button shown as selected is one of the cells, the first one until a part is worn.)
                    if (i == 0) TrySet(hero, "selectedPartButton", cell);
                }
                // Its search input, clear button and indicators sit beside the grid (the grid holds only cells).
                var search = MakeUI("SearchInput", view.transform).AddComponent<UIInput>();
                search.label = MakeUI("Label", search.transform).AddComponent<UILabel>();
                TrySet(scroller, "searchInput", search);
                TrySet(scroller, "searchClearButton", MakeUI("SearchClearButton", view.transform).AddComponent<UIButton>());
                foreach (var indicator in new[] { "loadingIndicator", "noResultsObject", "offlineIndicator" })
                    TrySet(scroller, indicator, MakeUI(indicator, view.transform, false));
                TrySet(hero, "partScroller", scroller);
            }

            var price = MakeUI("MeshPriceInput", hero.transform).AddComponent<UIInput>();
            price.label = MakeUI("Label", price.transform).AddComponent<UILabel>();
            price.value = "0";
            TrySet(hero, "meshPriceInput", price);
        }
    }
}
