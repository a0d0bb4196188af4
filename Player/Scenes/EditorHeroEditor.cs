using System;
using UnityEngine;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>
    /// The hero editor's panels (HeroEditor): the finish panel and its button, the skin colour swatches, the five
    /// colour presets, the hair colours, and the part price input with its not-for-sale mark.
    /// </summary>
    public static class EditorHeroEditor
    {
        public static void Build(Transform held)
        {
            var heroType = Find("CyneRa.Legacy.HeroEditor");
            var hero = heroType != null ? (Component)UnityEngine.Object.FindObjectOfType(heroType) : null;
            if (hero == null) return;

            var finish = MakeUI("HeroFinishPanel", hero.transform, false);
            MakeUI("FinishButton", finish.transform).AddComponent<UIButton>();
            TrySet(hero, "heroFinishPanel", finish);

            var skins = MakeUI("SkinButtons", hero.transform).transform;
            for (int i = 0; i < 6; i++) MakeUI("Skin" + i, MakeUI("SkinButton" + i, skins).transform).AddComponent<UISprite>();
            TrySet(hero, "skinButtonParent", skins);
            TrySet(hero, "hairColours", new[] { new Color(0.2f, 0.12f, 0.05f), new Color(0.9f, 0.75f, 0.4f), new Color(0.6f, 0.2f, 0.1f), Color.black, new Color(0.8f, 0.8f, 0.8f) });

            var presetType = Find("CyneRa.Legacy.ColourPreset");
            if (presetType != null)
            {
                var presets = Array.CreateInstance(presetType, 5);
                for (int i = 0; i < 5; i++)
                {
                    var preset = MakeUI("ColourPreset" + i, hero.transform).AddComponent(presetType);
                    TrySet(preset, "sprites", new[] { MakeUI("Top", preset.transform).AddComponent<UISprite>(), MakeUI("Bottom", preset.transform).AddComponent<UISprite>() });
                    SceneReferences.Fill(preset, 1);
                    presets.SetValue(preset, i);
                }
                TrySet(hero, "presetColourButtons", presets);
            }

            var price = MakeUI("MeshPriceInput", hero.transform).AddComponent<UIInput>();
            price.label = MakeUI("Label", price.transform).AddComponent<UILabel>();
            price.value = "0";
            TrySet(hero, "meshPriceInput", price);
        }
    }
}
