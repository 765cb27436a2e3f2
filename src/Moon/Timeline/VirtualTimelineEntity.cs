/*
 * A timeline scope with no object of its own that stores its children as records in a list where
 * each child's EntityId equals its index. Adding appends a record and writes the id and parent
 * back onto the child. Removing nulls the slot instead of shrinking the list, so the ids of the
 * remaining children stay valid, and every lookup and scan skips null slots. PostEvent drives
 * children whose constraints wait on an event: IDriven children get ShouldUpdate set, nested
 * virtual timelines are posted to recursively, and when nothing is driven the event is passed on
 * to the enclosing scope. Time, progress and address are read through PlaybackHandle, so it must
 * be set before those are used.
 */
using System;
using System.Collections.Generic;
using Moon.Timeline;
using Moon.Timeline.Constraints;
using UnityEngine;
using Random = System.Random;

namespace Moon.Timeline
{
    public class VirtualMoonTimeline : PlaybackScope, ITimelineScope, IItemsProvider<ITimelineItemRecord>,ITimelineItemWithBallsOfSteel
    {
        #region Data

        private bool expandedByDefault;
        public bool ExpandedByDefault
        {
            get => expandedByDefault;
            set => expandedByDefault = value;
        }
        
        /// <summary>
        /// Set by AddVirtualTimeline; Name and the debug full name both return this value as is.
        /// </summary>
        [SerializeField] protected string             m_name = default;

        /// <summary>
        /// ConstrainedEntitiesCount reports this list's size, not the number of child records.
        /// </summary>
        private readonly List<ConstraintsMetaData> constraintMetaDatas = new();
        public List<ConstraintsMetaData> ConstraintMetaDatas => constraintMetaDatas;

        /// <summary>
        /// Indexed by EntityId.Id; a removed child leaves a null entry, so the list's count also
        /// includes removed slots.
        /// </summary>
        private readonly List<TimelineItemRecord> entityRecords = new();
        public List<TimelineItemRecord> EntityRecords => entityRecords;

        /// <summary>
        /// Read by OnBeforeRemoveChild: WontAllow makes RemoveChild do nothing, and
        /// AllowWithCustomHandling runs the custom removal steps before the normal one.
        /// </summary>
        public EntityOperationPermit RemoveChildPermit = EntityOperationPermit.Allowed;

        /// <summary>
        /// CustomCallback will be called FIRST before clean up hapens
        /// </summary>
        public Action<EntityId, ITimelineItem> OnChildRemoveCustomHandling;

        private bool shouldHideHeader;

        /// <summary>
        /// The current time of the timeline instance
        /// The timeline instance is frog leaped based on tick transition
        /// </summary>
        public float           CurrentTime => PlaybackHandle.normalizedTime;

        /// <summary>
        /// Null when there is no parent; otherwise the parent is asked for its constraint on this
        /// timeline's own id. EndConstraint below works the same way.
        /// </summary>
        public IConstraint StartConstraint => ITimelineEntityParent?.GetConstraintForEntity(EntityId, Constraint.Start);

        public IConstraint EndConstraint => ITimelineEntityParent?.GetConstraintForEntity(EntityId, Constraint.End);

        public ITimelineItem TimelineItem => this;

        /// <summary>This timeline's id in the scope that holds it (<see cref="EntityId.Nothing"/> when none does).</summary>
        public EntityId EntityId { get; set; } = EntityId.NewNull;

        public EntityId Id => EntityId;

        /// <summary>The scope holding this timeline as a child.</summary>
        public ITimelineScope ITimelineEntityParent { get; set; }

        /// <summary>A virtual timeline has no object of its own: it lives on its parent's.</summary>
        public object ScopeData => ITimelineEntityParent?.ScopeData;

        public int ConstrainedEntitiesCount => constraintMetaDatas.Count;
        
        /// <summary>
        /// Normalized Progress
        /// </summary>
        public float                   Progress    => PlaybackHandle.normalizedTime;

        public bool ShouldHideHeader
        {
            get => shouldHideHeader;
            set => shouldHideHeader = value;
        }

        /// <summary>
        /// Uses GetHashCode, so unless that is overridden the hash follows object identity.
        /// </summary>
        public int Hash => GetHashCode();
        
        private PlaybackHandle playbackHandle;
        /// <summary>
        /// CurrentTime, Progress and FullAddress dereference this handle, so reading them before it
        /// is assigned throws.
        /// </summary>
        public PlaybackHandle PlaybackHandle { get => playbackHandle; set => playbackHandle = value; }

        private readonly string identifier;

        public string Name => m_name;

        public string VeryExpensiveFullNameDontUseForAnythingOtherThanDebugPlease => m_name;
        #endregion

        /// <summary>
        /// A virtual timeline performs no action itself.
        /// </summary>
        public void Do(EntityAction action) { }

        /// <summary>
        /// Builds no timeline of its own; children are added through AddChild and
        /// AddVirtualTimeline instead.
        /// </summary>
        public void MakeTimeline(ClipIndex self, ref ConstraintsTreeBuilder fn, ref ContextNode ctx)
        {
        }

        public bool HasEntity(EntityId entityId)
        {
            // The unsigned comparison rejects an out-of-range id in a single test, and an in-range
            // slot emptied by RemoveChild still counts as absent.
            return (uint)entityId.Id < (uint)entityRecords.Count && entityRecords[entityId.Id] != null;
        }

        public bool HasFinished(int eventId)
        {
            // Reports every event id as finished.
            return true;
        }

        public void RecursivelySetupExecutionOrder(int order)
        {
        }
        
        /// <summary>
        /// Adding containers with constraints
        /// and nesting containers into this container
        /// should do exactly the same thing
        /// (container will just be added directly if it doesn't have
        /// a custom start constraint.
        /// </summary>
        #region Source Generated Methods
        protected virtual EntityOperationPermit OnBeforeAddChild(ITimelineItem timelineItem) { return EntityOperationPermit.Allowed; }
        protected virtual EntityId CustomAddChild(ITimelineItem timelineItem) { return EntityId.NewNull; }
        public EntityId AddChild(ITimelineItem timelineItem)
        {
            // Neither OnBeforeAddChild nor CustomAddChild is consulted here; every item is
            // appended through AddChildNormally.
            return AddChildNormally(timelineItem);
        }

        /// <summary>
        /// Registers an entity as a child of this timeline
        /// </summary>
        /// <param name="timelineItem"></param>
        protected EntityId AddChildNormally(ITimelineItem timelineItem)
        {
            // The new id is the list's count before the append, null slots included: with three
            // entries, one of them removed, the child gets id 3.
            var record = new TimelineItemRecord(timelineItem, this);
            
            // And the order it happened
            record.EntityId = new EntityId((ushort)entityRecords.Count);
            // The child stores its id and this scope as parent, so its StartConstraint and
            // EndConstraint queries can be answered by this scope.
            timelineItem.EntityId = record.EntityId;
            timelineItem.ITimelineEntityParent = this;

            // This is technically the only "valid" source of entity id
            entityRecords.Add(record);
            
            // The append comes after the id is computed, which keeps the id equal to the record's
            // index.
            return record.EntityId;
        }
        
        public VirtualMoonTimeline AddVirtualTimeline(string name)
        {
            // Passes a null start entity to the two-argument overload.
            return AddVirtualTimeline(null, name);
        }
        
        public VirtualMoonTimeline AddVirtualTimeline(ITimelineItem entityToContraintStartTo, string name)
        {
            // The name is set and the instance is added as a child before ContainerBuilder builds
            // it, so the instance already has its id and parent at build time.
            var instance = new VirtualMoonTimeline();

            instance.m_name = name;
            AddChild(instance);
            ContainerBuilder<VirtualMoonTimeline>.Build(entityToContraintStartTo, instance);
            return instance;
        }
        
        /// <summary>
        /// Appends without assigning EntityId or parent, so the caller must keep the record's id
        /// equal to its index.
        /// </summary>
        public void AddEntityRecordUnsafe(TimelineItemRecord record)
        {
            EntityRecords.Add(record);
        }

        #endregion


        public EntityId GetEntityConstrainedTo(EntityId entityId, Constraint constraint)
        {
            // Goes through the logging lookup; a missing record or no constraint of that kind both
            // give a null id, and the first matching constraint wins.
            var record = GetTimelineItemRecordForSafe(entityId);
            if (record == null)
                return EntityId.NewNull;
            var constraints = record.Constraints;
            for (int i = 0, length = constraints.Count; i < length; ++i)
            {
                var entry = constraints[i];
                if (entry.Key != constraint)
                    continue;
                
                return entry.Value.ConstraitedToEntityId;
            }

            return EntityId.NewNull;
        }
        
        /// <summary>
        /// Returns -1 when the record is missing or has no constraint of that kind.
        /// </summary>
        public int GetEventId(EntityId entityId, Constraint constraint)
        {
            var record = GetTimelineItemRecordFor(entityId);
            if (record == null)
                return -1;
            var constraints = record.Constraints;
            for (int i = 0, length = constraints.Count; i < length; ++i)
            {
                var entry = constraints[i];
                if (entry.Key != constraint)
                    continue;
                
                return entry.Value.EventId;
            }
            return -1;
        }
        
        /// <summary>
        /// Returns NaN on either miss; this method's own error log fires only when the record
        /// exists but lacks the constraint.
        /// </summary>
        public float GetTimeOffset(EntityId entityId, Constraint constraint)
        {
            var record = GetTimelineItemRecordFor(entityId);
            if (record == null)
                return float.NaN;
            var constraints = record.Constraints;
            for (int i = 0, length = constraints.Count; i < length; ++i)
            {
                var entry = constraints[i];
                if (entry.Key != constraint)
                    continue;
                
                return entry.Value.TimeOffset;
            }
            Debug.LogError($"Couldn't find entityId {entityId} from timeline {Name}");
            return float.NaN;
        }
        
        #region Child Entities

        public ITimelineScope GetITimelineEntityParent => ITimelineEntityParent;


        #endregion


        #region Removing Child or Completely Destroying Parent
        
        /// <summary>
        /// Called from RemoveChildPermit
        /// </summary>
        protected virtual EntityOperationPermit OnBeforeRemoveChild(ITimelineItem timelineItem) { return RemoveChildPermit; }
        
        protected virtual void CustomRemoveChild(EntityId id, ITimelineItem timelineItem) { }

        /// <summary>Removes a child as <see cref="OnBeforeRemoveChild"/> permits: not at all, normally, or after the custom handling.</summary>
        public void RemoveChild(EntityId id)
        {
            // For a missing id the item is null, but the permit is still computed on it before the
            // early return.
            var timelineItem = GetTimelineItemRecordForSafe(id)?.Entity;
            var permit = OnBeforeRemoveChild(timelineItem);
            if (timelineItem == null || permit == EntityOperationPermit.WontAllow)
                return;

            // With custom handling the delegate runs first, then the overridable
            // CustomRemoveChild, and then the normal removal below still runs; with Allowed only
            // the normal removal runs.
            if (permit == EntityOperationPermit.AllowWithCustomHandling)
            {
                OnChildRemoveCustomHandling?.Invoke(id, timelineItem);
                CustomRemoveChild(id, timelineItem);
            }
            RemoveChildNormally(id);
        }
        
        /// <summary>
        /// Common logic to both source generated and custom remove logics:
        /// Actual logic that occurs when removing a child from a timeline
        ///
        /// - Entity can't be removed by default
        /// - But if permission is given by the user, we do remove it, perform the cleanup
        ///
        /// </summary>
        /// <param name="id"></param>
        protected void RemoveChildNormally(EntityId id)
        {
            // Removing by setting to null for now so it isn't erased from the pool or the indices
            var record = entityRecords[id.Id];
            // A slot already emptied by an earlier removal lands here and is only logged.
            if (record == null)
            {
                Debug.LogError("Couldn't find child " + id);
                return;
            }

            var timelineItem = record.Entity;
            // Detaching the child clears its parent and id so that it no longer resolves
            // constraints through this scope.
            timelineItem.ITimelineEntityParent = null;
            timelineItem.EntityId = EntityId.NewNull;

            // The slot is nulled rather than removed, so the indices of all later children still
            // match their ids.
            entityRecords[id.Id] = null;
        }
        #endregion


        #region This Field is for Testing

        /// <summary>
        /// Collects children of type T in id order, skipping removed slots and children of other
        /// types.
        /// </summary>
        public List<T> GetAnimators<T>() where T: class
        {
            var animators = new List<T>();
            for (int i = 0, length = EntityRecords.Count; i < length; ++i)
            {
                if (EntityRecords[i] == null)
                    continue;

                var item = EntityRecords[i].Entity;
                T animator = item as T;
                if (animator == null)
                    continue;
                
                animators.Add(animator);
            }
            return animators;
        }
        #endregion

        /// <summary>
        /// Linear search by reference; it logs an error and returns null when the item is not a
        /// current child.
        /// </summary>
        public EntityId? GetEtityId(ITimelineItem timelineItem)
        {
            for (var i = 0; i < entityRecords.Count; i++)
            {
                TimelineItemRecord itemRecord = entityRecords[i];
                if (itemRecord == null)
                    continue;
                
                if (itemRecord.Entity == timelineItem)
                    return itemRecord.EntityId;
            }

            Debug.LogError("Couldn't find timeline item " + timelineItem.Name);
            return null;
        }


        #region IList
        /// <summary>
        /// This container should be read only
        /// </summary>
        public bool IsReadOnly => true;

        /// <summary>
        /// Appends this timeline's name to the address of the handle's timeline, e.g. "Main" and
        /// "Bloop" give "Main.Bloop".
        /// </summary>
        public string FullAddress => PlaybackHandle.Timeline.FullAddress + "." + Name;

        /// <summary>
        /// Includes null slots left by removed children, so it can exceed the number of live
        /// children.
        /// </summary>
        public int Count => EntityRecords.Count;

        public ITimelineItemRecord this[int i]
        {
            get => EntityRecords[i];
            // The assigned value is cast to TimelineItemRecord, so any other ITimelineItemRecord
            // throws InvalidCastException.
            set => EntityRecords[i] = (TimelineItemRecord)value;
        }
        #endregion


        /// <summary>Drives the children waiting on event <paramref name="eventId"/> of entity <paramref name="id"/>; true when one was driven.</summary>
        public bool PostEvent(ITimelineScope scope, EntityId id, int eventId)
        {
            // Filled only when an IDriven child is driven, mapping the event id to the index of
            // the record that was driven.
            var entityIdMap = new Dictionary<int, EntityId>();
            var entityRecords = EntityRecords;
            var attemptsCounter = 0;
            while (true)
            {
                if (attemptsCounter++ > 100)
                {
                    return false;
                }

                var somethingWasPosted = false;
                for (int i = 0; i < entityRecords.Count; i++)
                {
                    var itemRecord = entityRecords[i];
                    if (itemRecord == null)
                        continue;

                    // Built from the loop index, which matches the record's EntityId as long as
                    // ids stay equal to indices.
                    var sourceEntityId = new EntityId((ushort)i);
                    {
                        var enumerator = itemRecord.Constraints.GetEnumerator();
                        while (enumerator.MoveNext())
                        {
                            var current = enumerator.Current;
                            // A constraint matches only when its key waits on this event and its
                            // target is the posting entity id.
                            if (current.Key.EventId != eventId)
                                continue;

                            if (id != current.Value.ConstraitedToEntityId)
                                continue;

                            var entityId = itemRecord.EntityId;
                            var entity = itemRecord.Entity;
                            // A driven child only gets its flag set; scanning continues with its
                            // remaining constraints.
                            if (entity is IDriven driven)
                            {
                                driven.ShouldUpdate = true;
                                somethingWasPosted = true;
                                entityIdMap[eventId] = sourceEntityId;
                                continue;
                            }

                            // A nested virtual timeline is not driven directly; the event is
                            // translated into its parent's start or stop, depending on the matched
                            // constraint's kind, and posted into it.
                            if (entity is VirtualMoonTimeline nestedTimeline)
                            {
                                // its children wait on its start or stop (as their parent's), which this event fires
                                somethingWasPosted |= nestedTimeline.PostEvent(scope, EntityId.Parent, current.Key.Kind == Constraint.Start ? EventId.EntityStart : EventId.EntityStop);
                            }
                        }

                        enumerator.Dispose();
                    }
                }

                // if something was posted - this is the recursive end
                if (somethingWasPosted)
                {
                    // True as soon as any child in this scope or in a nested timeline was driven.
                    return true;
                }

                // on the way out
                if (entityIdMap.TryGetValue(eventId, out var mappedEntityId))
                    eventId = mappedEntityId.Id;
                // When nothing was driven, the error is logged, the event id is handed to the
                // enclosing scope's PostEvent(int), and false is returned.
                Debug.LogError("Entity's parent went invisible, transitioning to parent " + scope.Name);
                // Down Into Parent
                scope.PostEvent(eventId);
                return false;
            }
        }

        /// <summary>
        /// Unlike the scoped overload, every IDriven child with any constraint on this event id is
        /// flagged, whatever entity the constraint targets, and nested timelines are not entered.
        /// </summary>
        public void PostEvent(int eventId)
        {
            var entityRecords = EntityRecords;
            for (int i = 0, length = EntityRecords.Count; i < length; i++)
            {
                var itemRecord = entityRecords[i];
                if (itemRecord == null)
                    continue;

                var enumerator = itemRecord.Constraints.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var current = enumerator.Current;
                    if (current.Key.EventId != eventId)
                    {
                        continue;
                    }

                    var entity = itemRecord.Entity;
                    if (entity is IDriven driven)
                    {
                        driven.ShouldUpdate = true;
                    }
                }

                // The enumerator is disposed after every constraint of the record has been read.
                enumerator.Dispose();
            }
        }

        public void PostRequest(int eventId, TimelineEntity entity)
        {
            // The requesting entity is ignored; this behaves exactly like PostEvent(int).
            PostEvent(eventId);
        }

        /// <summary>
        /// Calls Clear on children that are IAnimator and leaves the others alone; all records stay
        /// in place, unlike with RemoveChild.
        /// </summary>
        public void ClearAllEntities()
        {
            var entityRecords = EntityRecords;
            for (int i = 0, length = entityRecords.Count; i < length; ++i)
            {
                var itemRecord = entityRecords[i];
                if (itemRecord == null)
                    continue;

                if (itemRecord.Entity is IAnimator animator)
                {
                    animator.Clear();
                    continue;
                }
            }
        }

        #region IList
        /// <summary>
        /// Routes the base lookup through the logging variant, so misses are logged here too.
        /// </summary>
        public override TimelineItemRecord GetTimelineItemRecordFor(EntityId entityId)
        {
            return GetTimelineItemRecordForSafe(entityId);
        }

        public TimelineItemRecord GetTimelineItemRecordForSafe(EntityId entityId)
        {
            // Uses the same unsigned bound check as HasEntity; an out-of-range id or a removed
            // slot is logged and gives null.
            var item = (uint)entityId.Id < (uint)entityRecords.Count ? entityRecords[entityId.Id] : null;
            if (item == null)
            {
                Debug.LogError("Couldn't find entity record " + entityId);
            }

            return item;
        }

        /// <summary>
        /// Linear search by reference over live records; it logs an error and returns null when the
        /// item is not found.
        /// </summary>
        public TimelineItemRecord GetTimelineItemRecordFor(ITimelineItem timelineItem)
        {
            var length = entityRecords.Count;
            for (int i = 0; i < length; ++i)
            {
                var record = entityRecords[i];
                if (record == null)
                    continue;

                if (record.Entity == timelineItem)
                    return record;
            }
            
            Debug.LogError("Couldn't find timeline item " + timelineItem.Name);
            return null;
        }

        #endregion
    }
}
