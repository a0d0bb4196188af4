/*
 * Defines a MonoBehaviour whose click handler does nothing and a ScriptableObject asset type
 * holding one string field.
 */
using UnityEngine;

namespace Custom.CustomTextSearcher.Example
{
    public class SearchExample:MonoBehaviour
    {

        public void DummyClickEvent(){
        }

    }

    [CreateAssetMenu(fileName = "SearchExampleScriptable", menuName = "CyneRa/TextSearcher/SearchExampleScriptable", order = 1)]
    public class SearchExampleScriptable : ScriptableObject
    {
        public string exampleSearchField;
        

    }


}
