/*
 * Maps a timeline item to its backing Unity object, or null.
 */
using UnityEngine;

namespace Moon.Timeline
{
    public static class ITimelineItemExtensions
    {
        /// <summary>
        /// エンティティ・スコープ・アプリケーショントラックからUnityObjectを取り出す。そうでない場合はnull
        /// </summary>
        public static Object AsUnityObject(this ITimelineItem item)
        {
            // Cases match in order, so an item that is both a scope and an entity yields its scope
            // data.
            switch (item)
            {
                case ITimelineScope scope: return scope.ScopeData as Object;
                case ITimelineEntity entity: return entity.Component;
                case ApplicationTrack app: return app;
                default: return null;
            }
        }
    }
}
