using System;
using UnityEngine;

namespace Moon.Timeline
{
	/// <summary>
	/// Euler xyz rotation animator.
	/// </summary>
	public class EulerXYZRotationAnimatorEntity : TransformAnimatorEntity, ITransformTargetOwner, ITargetOwner, ISupportAutokeys, ITimelineItemCreationListener, ITargetProvider
	{
		public MoonReference<Transform> TargetTransform;
		public MoonQuaternion LocalStartRotation;
		public bool EnabledX;
		public bool EnabledY;
		public bool EnabledZ;
		public AnimationCurve RotationX;
		public AnimationCurve RotationY;
		public AnimationCurve RotationZ;
		public Space Space;
		public bool Loop;

		protected Quaternion m_currentLocalStartRotation;
		protected float m_time;

		[SerializeField, HideInInspector]
		private int m_fromStateGuid;
		[SerializeField, HideInInspector]
		private int m_toStateGuid;

		/// <summary>The entity's local time in its playback, in seconds (0 outside a playback).</summary>
		public float Time => Math.Max(0f, (float)PlaybackHandle.GetLocalTime());

		/// <summary>
		/// The keyed portion of a rotation curve: the time of its first key and the span to its last key, which a
		/// normalized value maps onto. False when the curve has no span (null, fewer than two keys).
		/// </summary>
		public static bool fix_angle_portion(AnimationCurve curve, ref float timeStart, ref float timeEnd)
		{
			if (curve == null || curve.length < 2)
			{
				return false;
			}

			Keyframe[] keys = curve.keys;
			timeStart = keys[0].time;
			timeEnd = keys[keys.Length - 1].time - timeStart;
			return timeEnd > 0f;
		}

		public override Transform TransformTarget
		{
			get { return TargetTransform; }
		}

		public GameObject ExternalTarget
		{
			get { return null; }
		}

		public override Transform EffectiveTransform
		{
			get
			{
				if (Application.isPlaying)
				{
					return TransformTarget;
				}
				else
				{
					return TransformTarget;
				}
			}
		}

		/// <inheritdoc />
		protected override void OnStartPlayback()
		{
			base.OnStartPlayback();
			SetupInitialValues();
			m_time = 0f;
		}

		private void SetupInitialValues()
		{
            if (EffectiveTransform != null)
            {
                m_currentLocalStartRotation = EffectiveTransform.localRotation;
                LocalStartRotation = new MoonQuaternion(EffectiveTransform.localRotation);
            }
		}

		/// <inheritdoc />
		public override bool CanUpdate()
		{
			return true;
		}

		/// <inheritdoc />
		public override void OnUpdateEntity(float deltaTime)
		{
			if (!m_canUpdate || EffectiveTransform == null)
			{
				return;
			}

			// The value is the local time in seconds (as when sampled in the editor): 0 to 1 spans the curves' keyed portion, which Loop repeats.
			m_time += deltaTime;
			OnTimelineSample(Loop ? m_time % 1f : m_time);
		}

		public void OnStartTimelineSample()
		{
			if (!Application.isPlaying)
			{
				SetupInitialValues();
				m_time = Time;
#if UNITY_EDITOR
				UnityEditor.EditorApplication.delayCall += () => { OnTimelineSample(m_time); };
#endif
			}
		}

		public void OnEndTimelineSample()
		{
			if (!Application.isPlaying && EffectiveTransform != null)
			{
				EffectiveTransform.localRotation = m_currentLocalStartRotation;
			}
		}

		/// <inheritdoc />
		public virtual void OnTimelineSample(float value)
		{
			Vector3 rotationOffset = GetRotationOffsetAtValue(value);
			if (Space == Space.Self)
			{
				EffectiveTransform.localRotation = m_currentLocalStartRotation * Quaternion.Euler(rotationOffset);
			}
			else
			{
				EffectiveTransform.localRotation = m_currentLocalStartRotation;
				EffectiveTransform.Rotate(rotationOffset, Space.World);
			}
		}

		public float GetAnimationCurveDuration()
		{
			bool found = false;
			float duration = 0;
			Vector3 value = Vector3.zero;

			if (EnabledX)
			{
				found = true;
				float timeStart = 0;
				float timeEnd = 0;
				if (fix_angle_portion(RotationX, ref timeStart, ref timeEnd))
				{
					value.x = RotationX.Evaluate(timeStart);
				}
				else
				{
					value.x = RotationX.Evaluate(0);
				}

				duration = timeEnd;
			}

			if (EnabledY)
			{
				found = true;
				float timeStart = 0;
				float timeEnd = 0;
				if (fix_angle_portion(RotationY, ref timeStart, ref timeEnd))
				{
					value.y = RotationY.Evaluate(timeStart);
				}
				else
				{
					value.y = RotationY.Evaluate(0);
				}
				duration = timeEnd;
			}

			if (EnabledZ)
			{
				found = true;
				float timeStart = 0;
				float timeEnd = 0;
				if (fix_angle_portion(RotationZ, ref timeStart, ref timeEnd))
				{
					value.z = RotationZ.Evaluate(timeStart);
				}
				else
				{
					value.z = RotationZ.Evaluate(0);
				}
				duration = timeEnd;
			}

			if (!found)
			{
				Debug.LogWarning("Trying to compute the duration of a curves for a CurveAnimator but no curves are enabled!");
				value = Vector3.zero;
				duration = 0;
			}

			return duration;
		}

		public Vector3 GetRotationOffsetAtValue(float value)
		{
			Vector3 rotationOffset = Vector3.zero;

			if (EnabledX)
			{
				float timeStart = 0;
				float timeEnd = 0;
				if (fix_angle_portion(RotationX, ref timeStart, ref timeEnd))
				{
					rotationOffset.x = RotationX.Evaluate(timeStart + timeEnd * value);
				}
				else
				{
					rotationOffset.x = RotationX.Evaluate(value);
				}
			}

			if (EnabledY)
			{
				float timeStart = 0;
				float timeEnd = 0;
				if (fix_angle_portion(RotationY, ref timeStart, ref timeEnd))
				{
					rotationOffset.y = RotationY.Evaluate(timeStart + timeEnd * value);
				}
				else
				{
					rotationOffset.y = RotationY.Evaluate(value);
				}
			}

			if (EnabledZ)
			{
				float timeStart = 0;
				float timeEnd = 0;
				if (fix_angle_portion(RotationZ, ref timeStart, ref timeEnd))
				{
					rotationOffset.z = RotationZ.Evaluate(timeStart + timeEnd * value);
				}
				else
				{
					rotationOffset.z = RotationZ.Evaluate(value);
				}
			}

			return rotationOffset;
		}

		private void OnDrawGizmos()
		{
			if (EffectiveTransform != null)
			{
				Gizmos.color = Color.gray;

				if (Space == Space.World)
				{
					Gizmos.matrix = Matrix4x4.TRS(EffectiveTransform.position, Quaternion.identity, Vector3.one);
				}
				else
				{
					Gizmos.matrix = EffectiveTransform.localToWorldMatrix;
				}

				float scale = EffectiveTransform.GetParentScaleIndependentOfOwnScale().magnitude * 0.1f;
				Gizmos.DrawLine(Vector3.zero, scale * Vector3.right);
				Gizmos.DrawLine(Vector3.zero, scale * Vector3.up);
				Gizmos.DrawLine(Vector3.zero, scale * Vector3.forward);
			}
		}

		public MoonReference<Transform> GetTransformTarget()
		{
			return TargetTransform;
		}

		public AssociatedCurveValue? GetCurrentValueAssociatedWithCurve(string curve)
		{
			AssociatedCurveValue? result = null;
			switch (curve)
			{
				case "RotationY":
				result = new AssociatedCurveValue(EffectiveTransform.localRotation.eulerAngles.y, true);
				break;

				case "RotationX":
				result = new AssociatedCurveValue(EffectiveTransform.localRotation.eulerAngles.x, false);
				break;

				case "RotationZ":
				result = new AssociatedCurveValue(EffectiveTransform.localRotation.eulerAngles.z, false);
				break;
			}
			return result;
		}

		/// <inheritdoc />
		public override void SynchronizePad(MoonTimeline timeline, TimelineItemRecord record, TimelineEntity entity, Constraint type)
		{
			switch (type)
			{
				case Constraint.Animation:
				{
					record.Data["Rotation x"] = new MoonQuaternion(Quaternion.Euler(LocalStartRotation.Value.eulerAngles.x, 0, 0)).ToInvariantString();
					record.Data["Rotation y"] = new MoonQuaternion(Quaternion.Euler(0, LocalStartRotation.Value.eulerAngles.y, 0)).ToInvariantString();
					record.Data["Rotation z"] = new MoonQuaternion(Quaternion.Euler(0, 0, LocalStartRotation.Value.eulerAngles.z)).ToInvariantString();
				}
				break;

				case Constraint.Position:
				{
					record.Data["TransformTarget"] = TransformTarget == null ? "-" : timeline.GetObjectReferenceIdForPad(TransformTarget, Constraint.Position);
				}
				break;

				case Constraint.Multimedia:
				break;

				case Constraint.Shader:
				break;

				case Constraint.Gameplay:
				break;

				default:
				throw new ArgumentOutOfRangeException();
			}
		}

		public void OnEntityCreated()
		{
		}

		public GameObject ObservedTarget
		{
			get { return gameObject; }
		}

		public int FromStateGuid
		{
			get { return m_fromStateGuid; }
			set { m_fromStateGuid = value; }
		}

		public int ToStateGuid
		{
			get { return m_toStateGuid; }
			set { m_toStateGuid = value; }
		}
	}

	public struct AssociatedCurveValue
	{
		public bool RequiresAngleFixing;
		public float Value;

		public AssociatedCurveValue(float value, bool requiresAngleFixing)
		{
			Value = value;
			RequiresAngleFixing = requiresAngleFixing;
		}
	}
}
