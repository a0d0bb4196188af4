/*
 * Tags which of six JSON kinds a value holds.
 */
namespace Boomlagoon.TextFx.JSON
{
    public enum tfxJSONValueType { String, Number, Object, Array, Boolean, Null }
}
