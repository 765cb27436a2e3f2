/*
 * Defines the integer ids of entity events and a small value type that wraps one id. Ids below
 * SectionEventIdsStart are the fixed standard events named by EntityEventId, and ids from 100 up
 * are section events. EventId.GetName and EntityEvent.ToString turn either kind into a display
 * name.
 */
namespace Moon.Timeline
{
    public static class EventId
    {
        /// <summary>
        /// エンティティ開始時に飛来するイベント。
        /// </summary>
        public const int EntityStart = 0;
        /// <summary>
        /// エンティティ終了時に飛来するイベント。
        /// </summary>
        public const int EntityStop = 1;
        /// <summary>
        /// 親エンティティの終了時に飛来するイベント。
        /// </summary>
        public const int ParentEnd = 2;
        /// <summary>
        /// 親エンティティの全ての指示の終了時に飛来するイベント。
        /// </summary>
        public const int LastChildStop = 3;
        /// <summary>
        /// 親エンティティのメインシーケンスの終了時に飛来するイベント。
        /// </summary>
        /// <remarks>
        /// EntityStart(0) と ParentEnd(2)の中間に位置する順序を保証するイベントは他にないため
        /// 文脈としては ContentEnd なのだが "LastChildStop" とも同値であるため、イベントIDとしてはそちらを使ってください。
        /// 本IDはエイリアスです。
        /// </remarks>
        public const int ContentEnd = 3;
        /// <summary>
        /// RootScopeStopCallback が呼ばれるタイミングで飛ばされるイベント
        /// 選択した要素のライブ編集のためにその時点まで巻き戻す際に必要など
        /// </summary>
        public const int RequireRootScopeStopCallback = 25;

        /// <summary>
        /// エンティティ終了（フレーム終了, イベントでない）時に飛来するイベント。
        /// </summary>
        public const int EntityFinish = 4;

        /// <summary>
        /// セクションライン上の選択区間を始点とするイベント用に用意されたイベントIDの始まり
        /// </summary>
        public const int SectionEventIdsStart = 100;

        /// <summary>
        /// Ids 100 to 199 are set aside for section events, so free ids start at 200;
        /// IsSectionEvent still returns true for these, since it only checks the lower bound.
        /// </summary>
        public const int FirstAvailableEventId = SectionEventIdsStart + 100;

        /// <summary>
        /// ContentEnd is left out because it has the same value as LastChildStop.
        /// </summary>
        public static int[] StandardEvents = new[] { EntityStart, EntityStop, ParentEnd, LastChildStop, EntityFinish, RequireRootScopeStopCallback };

        public static bool IsSectionEvent(int evtKey) => evtKey >= SectionEventIdsStart;

        public static string GetName(int evtKey)
        {
            // Standard ids print through the enum, so 3 prints as LastChildStop because the enum
            // has no ContentEnd member. An id with no member, such as 5, prints as its number, and
            // 150 becomes Event150.
            if (evtKey < SectionEventIdsStart)
                return ((EntityEventId)evtKey).ToString();
            else
                return "Event" + evtKey;
        }
    }
}

namespace Moon.Timeline
{
    /// <summary>
    /// Names of the standard event ids below <see cref="EventId.SectionEventIdsStart"/>.
    /// </summary>
    public enum EntityEventId
    {
        EntityStart = EventId.EntityStart,
        EntityStop = EventId.EntityStop,
        ParentEnd = EventId.ParentEnd,
        LastChildStop = EventId.LastChildStop,
        EntityFinish = EventId.EntityFinish,
        RequireRootScopeStopCallback = EventId.RequireRootScopeStopCallback
    }

    /// <summary>
    /// An event of an entity, by its event id (see <see cref="EventId"/>).
    /// </summary>
    [System.Serializable]
    public readonly struct EntityEvent : System.IEquatable<EntityEvent>
    {
        /// <summary>
        /// The raw event id; equality and the hash code use only this value.
        /// </summary>
        public readonly int Value;

        public EntityEvent(int eventId) => Value = eventId;

        public static EntityEvent Start => new(EventId.EntityStart);
        public static EntityEvent End => new(EventId.EntityStop);
        /// <summary>
        /// Same value as LastChildStop, so ContentEnd == new EntityEvent(EventId.LastChildStop) is
        /// true.
        /// </summary>
        public static EntityEvent ContentEnd => new(EventId.ContentEnd);

        /// <summary>
        /// Reinterprets the event id as an entity id with the same number, so Start gives EntityId
        /// 0.
        /// </summary>
        public EntityId Id => new(Value);

        public bool Equals(EntityEvent other) => Value == other.Value;
        public override bool Equals(object obj) => obj is EntityEvent other && Equals(other);
        public override int GetHashCode() => Value;
        public override string ToString() => EventId.GetName(Value);

        public static bool operator ==(EntityEvent lhs, EntityEvent rhs) => lhs.Value == rhs.Value;
        public static bool operator !=(EntityEvent lhs, EntityEvent rhs) => lhs.Value != rhs.Value;
    }
}
