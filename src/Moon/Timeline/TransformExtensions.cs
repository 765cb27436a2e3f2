/*
 * Finds a shared ancestor component of two MonoBehaviours of the same type by walking up immediate
 * parent transforms that carry that component. A pooled HashSet from SharedHandles records
 * left-side ancestors seen during the recursive search. It is cleared and returned in finally,
 * even when the search throws.
 */
using System.Collections.Generic;
using Moon;
using UnityEngine;

namespace Moon.Timeline
{
	public static class TransformExtensions
	{
		public static TComponent GetCommonParent<TComponent>(TComponent left, TComponent right) where TComponent : MonoBehaviour
		{
			HashSet<TComponent> foundParents = SharedHandles.Get<HashSet<TComponent>>();
			try
			{
				TComponent commonParent;
				if (TransformExtensions.GetCommonParentRecursive<TComponent>(left, right, ref foundParents, out commonParent))
				{
					return commonParent;
				}
			}
			finally
			{
				foundParents.Clear();
				SharedHandles.Return<HashSet<TComponent>>(foundParents);
			}
			// Default means no common parent was found.
			return default(TComponent);
		}

		/// <summary>
		/// Only the direct parent transform is checked. A parent without TComponent counts as no
		/// parent, which ends that branch.
		/// </summary>
		private static bool GetCommonParentRecursive<TComponent>(TComponent left, TComponent right, ref HashSet<TComponent> foundParents, out TComponent foundParent) where TComponent : MonoBehaviour
		{
			if (left == right)
			{
				foundParent = left;
				return true;
			}
			Transform leftParentTransform = left.transform.parent;
			Transform rightParentTransform = right.transform.parent;
			TComponent leftParent = ((leftParentTransform != null) ? leftParentTransform.GetComponent<TComponent>() : default(TComponent));
			TComponent rightParent = ((rightParentTransform != null) ? rightParentTransform.GetComponent<TComponent>() : default(TComponent));
			bool hasLeftParent = leftParent != null;
			bool hasRightParent = rightParent != null;
			// A left parent with no right parent yields false at once.
			if (!hasRightParent && hasLeftParent)
			{
				foundParent = default(TComponent);
				return false;
			}
			if (hasLeftParent)
			{
				// Add fails when leftParent was already recorded on an earlier branch, so it is
				// returned as the shared ancestor.
				if (!foundParents.Add(leftParent))
				{
					foundParent = leftParent;
					return true;
				}
				if (TransformExtensions.GetCommonParentRecursive<TComponent>(leftParent, rightParent, ref foundParents, out foundParent))
				{
					return true;
				}
			}
			if (hasRightParent && TransformExtensions.GetCommonParentRecursive<TComponent>(left, rightParent, ref foundParents, out foundParent))
			{
				return true;
			}
			foundParent = default(TComponent);
			return hasLeftParent && rightParent != null && TransformExtensions.GetCommonParentRecursive<TComponent>(leftParent, rightParent, ref foundParents, out foundParent);
		}
	}
}
