/*
 * Serializes Unity Color values to JSON as eight-digit RGBA hex strings without a leading '#', and
 * reads them back by adding the '#' that Unity's HTML colour parser expects.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

public class ColorJsonConverter : JsonConverter<Color>
{
    public override void WriteJson(JsonWriter writer, Color value, JsonSerializer serializer)
    {
        // For example, opaque red is written as FF0000FF.
        writer.WriteValue(ColorUtility.ToHtmlStringRGBA(value));
    }

    public override Color ReadJson(JsonReader reader, Type objectType, Color existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        var rawColorStr = (string)reader.Value;
        return ParseColor(rawColorStr);
    }

    public Color ParseColor(string rawColorStr)
    {
        Color color = Color.black;
        ColorUtility.TryParseHtmlString("#" + rawColorStr, out color);
        return color;
    }
}
