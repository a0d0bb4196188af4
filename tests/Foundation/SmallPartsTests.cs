/*
 * Covers the ObservableDictionary's events and its serialized backing list, and the
 * ColorToggleVisual's colour changes. Private fields are read and written through the
 * SceneBuilder's Get and Set.
 */
using System.Collections.Generic;
using Custom.ColorToggleVisual;
using Custom.Observables;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Player.SceneBuilder;

namespace Tests.Foundation
{
    public class SmallPartsTests
    {
        [Fact]
        public void ObservableDictionaryRaisesItsEventsAndKeepsTheSerializedList()
        {
            var dictionary = new ObservableDictionary<string, int>();
            var events = new List<string>();
            dictionary.ItemAdded += kv => events.Add("added " + kv.Key);
            dictionary.ItemUpdated += e => events.Add("updated " + e.Key + " " + e.OldValue + "->" + e.NewValue);
            dictionary.ItemRemoved += k => events.Add("removed " + k);
            dictionary.ItemsCleared += n => events.Add("cleared " + n);
            dictionary.ItemsAddedBulk += items => events.Add("bulk " + items.Count);

            dictionary.Add("a", 1);
            dictionary["a"] = 2;
            // "a" already exists, so it is reported as an update from 2 to 3, and the bulk event
            // counts only the two new keys.
            dictionary.AddRange(new[] { new KeyValuePair<string, int>("a", 3), new KeyValuePair<string, int>("b", 4), new KeyValuePair<string, int>("c", 5) });
            Assert.True(dictionary.Remove("b"));
            Assert.False(dictionary.Remove("b"));
            // After removing "b", the serialized list mirrors the dictionary with "a" and "c",
            // which is 2 entries; Clear then reports that same count.
            var list = (System.Collections.IList)Get(dictionary, "_serializedList");
            Assert.Equal(2, list.Count);
            dictionary.Clear();

            Assert.Equal(new[] { "added a", "updated a 1->2", "updated a 2->3", "bulk 2", "removed b", "cleared 2" }, events);
        }

        [Fact]
        public void ObservableDictionaryRebuildsFromItsSerializedListFirstEntryWinning()
        {
            var dictionary = new ObservableDictionary<string, int>();
            var list = (List<SerializableKeyValuePair<string, int>>)Get(dictionary, "_serializedList");
            // Entries are added straight to the serialized list with a duplicate key. Reading the
            // dictionary rebuilds it from the list, keeping the first "k" and dropping the second.
            list.Add(new SerializableKeyValuePair<string, int>("k", 1));
            list.Add(new SerializableKeyValuePair<string, int>("k", 2));
            Assert.Equal(1, dictionary["k"]);
            Assert.Equal(1, dictionary.Count);
        }

        [Fact]
        public void ColorToggleVisualFollowsTheToggle()
        {
            UnityEngine.EngineLoop.Reset();
            var go = new GameObject("Toggle");
            // The object is inactive while its components are added, so the private references are
            // set before the visual activates.
            go.SetActive(false);
            var toggle = go.AddComponent<Toggle>();
            var background = go.AddComponent<Image>();
            var label = new GameObject("Label").AddComponent<TextMeshProUGUI>();
            var visual = go.AddComponent<ColorToggleVisual>();
            Set(visual, "_background", background);
            Set(visual, "_label", label);
            go.SetActive(true);

            var inactive = (Color)Get(visual, "_inactiveBackgroundColor");
            // Before any toggle change the background already shows the inactive colour.
            Assert.Equal(inactive, background.color);
            toggle.isOn = true;
            Assert.Equal((Color)Get(visual, "_selectedBackgroundColor"), background.color);
            Assert.Equal((Color)Get(visual, "_selectedTextColor"), label.color);
            visual.enabled = false;
            toggle.isOn = false;
            // With the visual disabled, turning the toggle off no longer repaints, so the
            // background keeps the selected colour.
            Assert.Equal((Color)Get(visual, "_selectedBackgroundColor"), background.color);
        }
    }
}
