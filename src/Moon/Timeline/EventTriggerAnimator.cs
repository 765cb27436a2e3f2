using System;
using Moon;
using UnityEngine;
using UnityEngine.Serialization;

namespace Moon.Timeline
{
	/// <summary>
	/// Triggers Events when they are hit by the timeline marker.
	/// </summary>
	public class EventTriggerAnimator : TimelineEntity, ISwitch, ICondition
	{
		/// <summary>
		/// Every callback starts as a no-op. The setters accept null, which is why each invoke uses
		/// ?.
		/// </summary>
		private Action<EventTriggerAnimator> m_eventStartWithTriggerInfo = (animator) => { };
		private Action m_eventStart = () => { };
		private Action m_eventStay = () => { };
		private Action m_eventEnd = () => { };

		/// <summary>
		/// Keeps values that were saved under the field's old name, Duration.
		/// </summary>
		[SerializeField]
		[FormerlySerializedAs("Duration")]
		private float m_duration;
		private float m_time;
		private bool m_playing;

		public bool IsPlaying()
		{
			return m_playing;
		}

		/// <summary>
		/// This event is gets invoked once when the timeline marker hits the animator while the
		/// timeline playback is running.
		/// </summary>
		public Action<EventTriggerAnimator> EventStartWithTriggerInfo
		{
			get { return m_eventStartWithTriggerInfo; }
			set { m_eventStartWithTriggerInfo = value; }
		}

		/// <inheritdoc />
		public bool IsOn
		{
			// True by default, because the field starts as a no-op. False only after
			// EventStartWithTriggerInfo is set to null.
			get { return m_eventStartWithTriggerInfo != null; }
		}

		/// <summary>
		/// Duration of the event.
		/// </summary>
		public float Duration
		{
			get { return m_duration; }
			set { m_duration = value; }
		}

		/// <summary>
		/// This event is gets invoked once when the timeline marker hits the animator while the
		/// timeline playback is running.
		/// </summary>
		public Action EventStart
		{
			get { return m_eventStart; }
			set { m_eventStart = value; }
		}

		/// <summary>
		/// This event is continiously invoked as soon as the animator has hit the timeline marker and
		/// as long as the timeline is running or as long as the duration of the animation has not reached.
		/// </summary>
		public Action EventStay
		{
			get { return m_eventStay; }
			set { m_eventStay = value; }
		}

		/// <summary>
		/// This event is called as soon as the animator lost the connection to the timeline. This happens
		/// when the timeline has ended or when the animator duration has completed.
		/// </summary>
		/// <value>The event end.</value>
		public Action EventEnd
		{
			get { return m_eventEnd; }
			set { m_eventEnd = value; } 
		}

		/// <inheritdoc />
		protected override void OnStartPlayback()
		{
			m_time = 0f;
			// Set before the callbacks run, so IsPlaying and Validate already report true inside
			// them.
			m_playing = true;
			m_eventStart?.Invoke();
			m_eventStartWithTriggerInfo?.Invoke(this);
		}

		/// <inheritdoc />
		protected override void OnStopPlayback()
		{
			// Fires EventEnd only if the duration has not already ended it.
			End();
		}

		/// <inheritdoc />
		public override void OnUpdateEntity(float deltaTime)
		{
			if (!m_playing)
				return;
			// Example: duration 0.5 with updates of 0.2 gives Stay at 0.2 and 0.4, then End at 0.6
			// with no Stay. A duration of 0 or less runs until stop.
			m_time += deltaTime;
			// a positive duration ends it before its clip does
			if (m_duration > 0f && m_time >= m_duration)
				End();
			else
				m_eventStay?.Invoke();
		}

		private void End()
		{
			// The guard makes EventEnd fire once per playback, whichever of duration or stop comes
			// first.
			if (!m_playing)
				return;
			m_playing = false;
			m_eventEnd?.Invoke();
		}

		/// <inheritdoc />
		public bool Validate(ContextNode context)
		{
			// The condition holds only while the trigger is playing.
			return IsPlaying();
		}
	}
}
