/*
 * Event names for fog setup, fog setting changes and fog colour changes. Each value repeats its
 * constant name, so a literal and the constant always agree.
 */
#region

using DG.Tweening;
using FishNet.Object;
using FishNet.Connection;
using Newtonsoft.Json;
using Obvious.Soap;
using UnityEngine;

#endregion


namespace CyneRa.PlanetCollabScene.Fog
{
    public static class PlanetCollab_FogConstants
    {
        public const string PlanetCollab_FogSettingChange = "PlanetCollab_FogSettingChange";
        public const string PlanetCollab_FogColourChange = "PlanetCollab_FogColourChange";
        public const string PlanetCollab_FogSetUp = "PlanetCollab_FogSetUp";
    }
}
