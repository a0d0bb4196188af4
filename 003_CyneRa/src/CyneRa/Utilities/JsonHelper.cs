/*
 * Lets Unity's JsonUtility handle arrays, which it cannot serialize as a bare top-level value, by
 * wrapping them in an object with a single meshes field. addWrapper and removeWrapper apply the
 * same wrapping to raw JSON text.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace CyneRa.Utilities
{
    public static class JsonHelper
    {
        public static T[] FromJson<T>(string json)
        {
            Wrapper<T> wrapper = UnityEngine.JsonUtility.FromJson<Wrapper<T>>(json);
            return wrapper.meshes;
        }

        public static string ToJson<T>(T[] array)
        {
            Wrapper<T> wrapper = new Wrapper<T>();
            wrapper.meshes = array;
            return UnityEngine.JsonUtility.ToJson(wrapper);
        }

        public static string ToJson<T>(T[] array, bool prettyPrint)
        {
            Wrapper<T> wrapper = new Wrapper<T>();
            wrapper.meshes = array;
            return UnityEngine.JsonUtility.ToJson(wrapper, prettyPrint);
        }

        public static string addWrapper(string value)
        {
            string wrapper = "{\"meshes\":" + value;
            wrapper += "}";
            return wrapper;
        }




        /// <summary>
        /// Cuts the 10 characters of {"meshes": and the final }, so it expects compact text as made
        /// by addWrapper or by ToJson without pretty printing: {"meshes":[1]} returns [1].
        /// </summary>
        public static string removeWrapper(string value)
        {

            //remove the first 10 charecters e.g.

            //{ "meshes":[]}      - only one open and one closing

            value = value.Substring(10);

            value = value.Substring(0, value.Length - 1);

            return value;
        }



        [Serializable]
        private class Wrapper<T>
        {
            public T[] meshes;
        }

    }

   

}
