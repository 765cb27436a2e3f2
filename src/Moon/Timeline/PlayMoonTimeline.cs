/*
 * Starts playback of the serialized timeline as soon as the component awakes.
 */
using UnityEngine;

namespace Moon.Timeline {
	public class PlayMoonTimeline : MonoBehaviour {
		[SerializeField] private MoonTimeline m_timeline;

		private void Awake() {
			m_timeline.StartPlayback();
		}
	}
}
