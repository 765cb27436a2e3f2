/*
 * Moves a target GameObject's local position from a start point to an end point at a speed during
 * timeline playback, and describes that motion to the timeline editor and its constraint builder.
 * At playback start the endpoints are read through the handover modes and, if a target exists, a
 * move-towards tween is started. Each update writes the tween's value, then records the resulting
 * local position and the normalized progress. SynchronizeData caches the timeline and the item's
 * start and end times, which ApproximateEvent later reads, and resets both endpoints to the
 * target's current local position.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Moon.Timeline
{
	public class PositionTweenAnimator : TransformAnimatorEntity, IIndeterminateLengthTimelineEntity, IGameObjectTargetOwner, ITargetOwner, ITweenLerpInputProvider, ITimelineItemCreationListener, IDynamicGraphicHierarchyTarget, ITargetProvider
	{
		public override Transform TransformTarget
		{
			get
			{
				if (Target.Exists())
				{
					return Target.Value.transform;
				}

				return null;
			}
		}

		public GameObject ExternalTarget
		{
			get
			{
				return Target;
			}
		}

		public override Transform EffectiveTransform
		{
			get
			{
				// Falls back to this component's own transform when no target resolves.
				if (TransformTarget == null)
				{
					return transform;
				}
				return TransformTarget;
			}
		}

		[AutoFillOnCreation(AutoFillOnCreationAttribute.ResolveConflict.PickFirst)]
		public MoonReference<GameObject> Target;
		public MoonVector3 LocalStartPosition;
		public MoonVector3 LocalEndPosition;
		public MoonFloat Speed;

		[FormerlySerializedAs("Handover")]
		public HandoverMode HandoverWrite = HandoverMode.Fill;
		[FormerlySerializedAs("HandoverRead")]
		public HandoverMode HandoverReadStart = HandoverMode.Fill;
		public HandoverMode HandoverReadEnd = HandoverMode.Fill;
		protected Vector3 m_currentStartPos;
		protected Vector3 m_currentEndPos;

		/// <summary>
		/// Set by SetupInitialValues and cleared again in OnStartPlayback when there is no target;
		/// OnUpdateEntity returns early while it is false, so it never touches a missing transform.
		/// </summary>
		protected bool m_hasStarted = false;
		protected readonly MoveTowardsVector3Tweenable m_tweenPosition = new MoveTowardsVector3Tweenable();

		/// <summary>
		/// Local position and normalized tween progress as of the last update; playback start
		/// resets them to the target's current local position and 0.
		/// </summary>
		protected Vector3 m_lastCurrentPostTweenProvider;
		protected float m_lastTweenProviderValue;

		/// <summary>The timeline and the item's start and end times in it, as of the last data synchronization.</summary>
		protected MoonTimeline m_timeline;
		protected (float StartTime, float EndTime) m_dataSource;

		public Transform TargetTransform => TransformTarget;

		protected override void OnStartPlayback()
		{
			base.OnStartPlayback();
			SetupInitialValues();
			// SetupInitialValues has just set m_hasStarted, so it must be cleared here, or updates
			// would run against a null target.
			if (TransformTarget == null)
			{
				m_hasStarted = false;
				return;
			}

			m_lastCurrentPostTweenProvider = TransformTarget.localPosition;
			m_lastTweenProviderValue = 0f;

			m_tweenPosition.StartTweening(m_currentStartPos, m_currentEndPos, Speed);
		}

		private void SetupInitialValues()
		{
			var animationContext = Context?.AnimationContext ?? GraphicUpdateSkipContext.EmptyInstance;
			m_currentStartPos = LocalStartPosition.GetValueOrExogenous(HandoverReadStart, animationContext);
			m_currentEndPos = LocalEndPosition.GetValueOrExogenous(HandoverReadEnd, animationContext);

			m_hasStarted = true;
		}

		public override bool CanUpdate()
		{
			return true;
		}

		public override void OnUpdateEntity(float deltaTime)
		{
			if (!m_canUpdate)
			{
				return;
			}

			if (!m_hasStarted)
			{
				return;
			}

			AnimationUtils.SetPosition(TargetTransform, AlterPosition, m_tweenPosition.UpdateTween(deltaTime));

			// Read back from the transform after the write, so it holds the position SetPosition
			// actually applied.
			m_lastCurrentPostTweenProvider = TargetTransform.localPosition;
			m_lastTweenProviderValue = GetTweenNormalizedValue();
		}

		public MoonReference<GameObject> GetGameObjectTarget()
		{
			return Target;
		}

		public float GetTweenNormalizedValue()
		{
			return m_tweenPosition.GetTweenNormalizedValue();
		}

		public override void SynchronizeData(MoonTimeline timeline, TimelineItemRecord record)
		{
			base.SynchronizeData(timeline, record);
			m_timeline = timeline;
			m_dataSource = (timeline.GetTimelineItemStartTime(this), timeline.GetTimelineItemEndTime(this));

			// A Unity object converts to false when null or destroyed. Both endpoints get the same
			// current position, so a freshly synchronized item describes a zero-distance move
			// until edited.
			if (TargetTransform)
			{
				LocalStartPosition.Value = TargetTransform.localPosition;
				LocalEndPosition.Value = TargetTransform.localPosition;
			}
		}

		public override void SynchronizePad(MoonTimeline timeline, TimelineItemRecord record, TimelineEntity entity, Constraint type)
		{
			var snapPoint = TimelineItemSnapPoints.Edge | TimelineItemSnapPoints.CenterCenter | TimelineItemSnapPoints.CenterTop | TimelineItemSnapPoints.CenterBottom;

			// Pad indices 0 and 1 tell the start and end position pads apart; both use the same
			// snap points.
			TimelineUtil.AddPadMoonReferenceById(timeline, record, ref Target, 0, type);
			TimelineUtil.AddPadMoonVector3(timeline, record, ref LocalStartPosition, 0, snapPoint, type);
			TimelineUtil.AddPadMoonVector3(timeline, record, ref LocalEndPosition, 1, snapPoint, type);
			TimelineUtil.AddPadMoonFloat(timeline, record, ref Speed);
		}

		public void OnEntityCreated()
		{
		}

		public GameObject GetDynamicGraphicTarget()
		{
			return Target.Value;
		}

		public bool ApproximateEvent(int evt, out float time)
		{
			var start = m_dataSource.StartTime;
			var end = m_dataSource.EndTime;

			// Only events at the timeline's edges are answered. Example: for an item from 0 to 2
			// in a 5-second timeline, START_EVENT returns true with time 0, and END_EVENT returns
			// false with time -1.
			if (evt == TimelineEntityConstants.START_EVENT && start <= 0)
			{
				time = start;
				return true;
			}
			// m_timeline is only set by SynchronizeData, so that must run before this check.
			if (evt == TimelineEntityConstants.END_EVENT && end >= m_timeline.Duration)
			{
				time = end;
				return true;
			}
			time = -1;
			return false;
		}
			
		public override void MakeTimeline(ClipIndex self, ref ConstraintsTreeBuilder fn, ref ContextNode ctx)
		{
			// Position and default functions consume their parameters; velocity and acceleration
			// push a zero distance; any other function type is reported as unsupported.
			switch (fn.Type)
			{
				case Function.DefaultImplementation:
				case Function.FinitePosition:
					fn.ConsumeAllNonEventParameters();
					break;

				case Function.FiniteVelocity:
					fn.Push(0f); // distance is zero
					break;

				case Function.FiniteAcceleration:
					fn.Push(0f); // distance is zero
					break;

				default:
					fn.Unsupported();
					break;
			}
		}
	}
}
