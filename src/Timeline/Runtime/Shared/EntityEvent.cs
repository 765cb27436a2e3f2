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

        public const int FirstAvailableEventId = SectionEventIdsStart + 100;

        public static int[] StandardEvents = new[] { EntityStart, EntityStop, ParentEnd, LastChildStop, EntityFinish, RequireRootScopeStopCallback };

        public static bool IsSectionEvent(int evtKey) => evtKey >= SectionEventIdsStart;

        public static string GetName(int evtKey)
        {
            if (evtKey < SectionEventIdsStart)
                return ((EntityEventId)evtKey).ToString();
            else
                return "Event" + evtKey;
        }
    }
}
