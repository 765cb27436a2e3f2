/*
 * Kinds of tree node; Max comes after Regular and Marker.
 */
namespace Moon.Timeline
{
    public enum TimelineNodeType
    {
        Regular,
        Marker,
        Max
    }
}
