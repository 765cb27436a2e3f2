/*
 * Each method first replaces a null value with a new default instance through the ref parameter,
 * so the caller's field is filled as well. It then stores the value as invariant-culture text in
 * the record's Data string dictionary, overwriting any earlier entry under the same key.
 */
using System.Globalization;
using UnityEngine;

namespace Moon.Timeline
{
	/// <summary>
	/// Writes an entity's values into the data of its pad record (one entry per constraint kind and value id), creating the value when it is missing.
	/// </summary>
	public static class TimelineUtil
	{
		public static void AddPadMoonFloat(MoonTimeline timeline, TimelineItemRecord record, ref MoonFloat value)
		{
			value ??= new MoonFloat();
			record.Data["Float"] = value.Value.ToString(CultureInfo.InvariantCulture);
		}

		public static void AddPadMoonReferenceById<T>(MoonTimeline timeline, TimelineItemRecord record, ref MoonReference<T> value, int id, Constraint type)
		{
			value ??= new MoonReference<T>();
			// Only a live GameObject or Component yields a Transform; a destroyed Unity object
			// tests false, and any other object gives null, which is stored as "-".
			Transform target = value.Object switch
			{
				GameObject gameObject => gameObject ? gameObject.transform : null,
				Component component => component ? component.transform : null,
				_ => null
			};
			record.Data[PadKey(type, "Reference", id)] = target == null ? "-" : timeline.GetObjectReferenceIdForPad(target, type);
		}

		public static void AddPadMoonVector3(MoonTimeline timeline, TimelineItemRecord record, ref MoonVector3 value, int id, TimelineItemSnapPoints snapPoints, Constraint type)
		{
			value ??= new MoonVector3();
			Vector3 v = value.Value;
			// For example, (1.5, 0, -2) is stored as "1.5,0,-2"; the invariant culture keeps the
			// decimal separator from turning into a comma.
			record.Data[PadKey(type, "Vector3", id)] = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", v.x, v.y, v.z);
			record.Data[PadKey(type, "SnapPoints", id)] = snapPoints.ToString();
		}

		/// <summary>
		/// The enum formats as its member name and the id is appended directly, so kind "Vector3"
		/// with id 2 ends in ".Vector32".
		/// </summary>
		private static string PadKey(Constraint type, string kind, int id) => $"{type}.{kind}{id}";
	}
}
