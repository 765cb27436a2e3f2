/*
 * Class-only, non-inherited attribute that holds a clip's topic, default title, icon and color as
 * read-only fields.
 */
using System;
using UnityEngine;

namespace Moon.Timeline;

[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class ClipMetaAttribute : Attribute
{
    public readonly ClipTopic Topic;
    public readonly string DefaultTitle;
    public readonly string Icon;
    public readonly Color Color;

    public static (Color, string) FromTopic(ClipTopic topic)
    {
        return default;
    }
}
