using System;
using System.Collections.Generic;
using UnityEngine;

namespace Moon
{
	public enum UpdateCategory
	{
		Normal,
		Physics,
	}

	/// <summary>Phase of the frame a handler is updated in, in this order.</summary>
	public enum UpdateType
	{
		Tick,
		Progress,
		LateProgress,
	}

	[Flags]
	public enum SuspendableMask
	{
		None = 0,
		Paused = 1 << 0,
		Gameplay = 1 << 1,
		/// <summary>
		/// ~0 is -1, so every bit is set and All also covers flags that have no name.
		/// </summary>
		All = ~0,
	}

	public interface ISuspendable
	{
		bool IsSuspended { get; set; }
		SuspendableMask Mask { get; set; }
	}

	public interface IUpdateHandlerBase
	{
	}

	public interface IUpdateHandler : IUpdateHandlerBase
	{
		UpdateType UpdateType { get; }

		void OnUpdate(float deltaTime);

		bool CanUpdate() => true;
	}

	public interface IUpdateHandlerWithExecutionOrderOffset : IUpdateHandler
	{
		/// <summary>Order among the handlers of the same <see cref="UpdateType"/> (lower first).</summary>
		int ExecutionOrderOffset { get; }
	}

	/// <summary>
	/// Calls <see cref="IUpdateHandler.OnUpdate"/> once a frame on the registered handlers that can update and aren't suspended.
	/// Driven by a "MoonUpdateManager" object it creates in the scene on the first registration (and again if it was destroyed).
	/// </summary>
	public static class MoonUpdateManagerD
	{
		private sealed class Driver : MonoBehaviour
		{
			/// <summary>
			/// Every handler, Tick phase included, runs from Unity's LateUpdate, so after the
			/// Update of every script in the frame.
			/// </summary>
			private void LateUpdate()
			{
				MoonUpdateManagerD.Update(Time.deltaTime);
			}
		}

		private static readonly List<IUpdateHandlerBase> s_handlers = new List<IUpdateHandlerBase>();
		private static readonly HashSet<IUpdateHandlerBase> s_registered = new HashSet<IUpdateHandlerBase>();
		private static readonly List<(IUpdateHandler handler, int order)> s_snapshot = new List<(IUpdateHandler, int)>();
		private static Driver s_driver;
		private static bool s_updating;

		public static int HandlerCount => s_handlers.Count;

		public static void RegisterUpdateHandler(IUpdateHandlerBase handler)
		{
			// A handler that is already registered is ignored, so it sits in the list once and
			// runs once a frame.
			if (handler == null || !s_registered.Add(handler))
				return;
			s_handlers.Add(handler);
			// Unity's == makes a destroyed driver equal null, so the next registration creates a
			// new one.
			if (s_driver == null)
				s_driver = new GameObject("MoonUpdateManager").AddComponent<Driver>();
		}

		public static void UnregisterUpdateHandler(IUpdateHandlerBase handler)
		{
			if (handler != null && s_registered.Remove(handler))
				s_handlers.Remove(handler);
		}

		/// <summary>One frame: Tick, then Progress, then LateProgress handlers, each phase by execution order offset.</summary>
		public static void Update(float deltaTime)
		{
			// A handler that calls Update from its OnUpdate gets an immediate return instead of a
			// nested frame.
			if (s_updating)
				return;
			s_updating = true;
			try
			{
				// Handlers run from a copy, so they may register or unregister during the frame; a
				// handler registered now first runs next frame.
				s_snapshot.Clear();
				for (int i = 0; i < s_handlers.Count; i++)
				{
					if (s_handlers[i] is IUpdateHandler handler)
						s_snapshot.Add((handler, i));
				}
				s_snapshot.Sort(CompareHandlers);

				foreach (var (handler, _) in s_snapshot)
				{
					// Skips a handler unregistered earlier in this frame by a handler that ran
					// before it.
					if (!s_registered.Contains(handler))
						continue;
					// Unity's == makes a destroyed Unity object equal null; such a handler is
					// unregistered instead of called.
					if (handler is UnityEngine.Object unityObject && unityObject == null)
					{
						UnregisterUpdateHandler(handler);
						continue;
					}
					if (handler is ISuspendable suspendable && suspendable.IsSuspended)
						continue;
					if (!handler.CanUpdate())
						continue;
					// An exception is logged against the handler's object, and the remaining
					// handlers still run.
					try
					{
						handler.OnUpdate(deltaTime);
					}
					catch (Exception exception)
					{
						Debug.LogException(exception, handler as UnityEngine.Object);
					}
				}
			}
			finally
			{
				// The finally clears the flag even if sorting throws; otherwise every later Update
				// would return at once.
				s_snapshot.Clear();
				s_updating = false;
			}
		}

		private static int CompareHandlers((IUpdateHandler handler, int order) x, (IUpdateHandler handler, int order) y)
		{
			// Enum order: Tick before Progress before LateProgress.
			int c = x.handler.UpdateType.CompareTo(y.handler.UpdateType);
			if (c != 0)
				return c;
			c = ExecutionOrderOf(x.handler).CompareTo(ExecutionOrderOf(y.handler));
			// Ties fall back to the registration index because List.Sort is unstable: two Progress
			// handlers with offset 0 at indices 2 and 5 keep that order.
			return c != 0 ? c : x.order.CompareTo(y.order);
		}

		private static int ExecutionOrderOf(IUpdateHandler handler)
		{
			return handler is IUpdateHandlerWithExecutionOrderOffset withOffset ? withOffset.ExecutionOrderOffset : 0;
		}
	}

	/// <summary>Timeline settings shared by the whole application.</summary>
	public class MoonTimelineSettings
	{
		private static MoonTimelineSettings s_instance;

		public static MoonTimelineSettings Instance => s_instance ??= new MoonTimelineSettings();

		/// <summary>Whether entities show their sampled values while a timeline is sampled.</summary>
		public bool ShowSampledValues { get; set; }
	}
}
