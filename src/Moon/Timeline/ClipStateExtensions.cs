/*
 * Keeps a doubly linked list of playing clips inside a span of ClipState. Each clip's
 * NextPlayingClip and PrevPlayingClip hold indexes into the same span, and the caller owns the
 * head index, passed by ref. SetClipPlaying pushes a clip to the front, unlinking it first if it
 * is already in the list. SetClipNotPlaying splices a clip out and moves the head on when that
 * clip was the head.
 */
using System;

namespace Moon.Timeline
{
    public static class ClipStateExtensions
    {
        public static void SetClipPlaying(this Span<ClipState> states, ClipIndex index, ref ClipIndex head)
        {
            ref var state = ref states[index];
            // Only the head lacks a valid previous link, so this test catches every linked clip.
            if (state.PrevPlayingClip.IsValid || head == index) // already linked: unlink it first
                states.SetClipNotPlaying(index, ref head);
            // Read after the unlink, because unlinking the current head moves head to its next
            // clip.
            var next = head;

            state.IsActive = true;
            state.PrevPlayingClip = ClipIndex.Invalid;
            state.NextPlayingClip = next;
            state.Status = AnimatorPlayState.Unknown;

            if (next.IsValid)
                states[next].PrevPlayingClip = index;

            head = index;
        }

        public static void SetClipNotPlaying(this Span<ClipState> states, ClipIndex index, ref ClipIndex head)
        {
            ref var state = ref states[index];
            var next = state.NextPlayingClip;
            var prev = state.PrevPlayingClip;

            state.IsActive = false;
            state.PrevPlayingClip = ClipIndex.Invalid;
            state.NextPlayingClip = ClipIndex.Invalid;

            if (next.IsValid)
                states[next].PrevPlayingClip = prev;

            if(prev.IsValid)
                states[prev].NextPlayingClip = next;

            if(head == index)
                head = next;
        }
    }

    public struct ClipState
    {
        /// <summary>
        /// can be null if this is a multi-clip entity
        /// </summary>
        public ITimelineEntity Entity;
        public int Value;
        public int ValueDelta;
        public ClipIndex NextPlayingClip;
        public ClipIndex PrevPlayingClip;
        public bool IsActive;
        public AnimatorPlayState Status;
        public ClipData Data;
        public object Node;
        /// <summary>Next clip in the solution's list of playing clips.</summary>
        public ClipIndex PlayingIndex;
    }
}
