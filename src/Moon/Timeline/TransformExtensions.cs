using System.Collections.Generic;
using Moon;
using UnityEngine;

namespace Moon.Timeline
{
	public static class TransformExtensions
	{
		public static TComponent GetCommonParent<TComponent>(TComponent left, TComponent right) where TComponent : MonoBehaviour
		{
			HashSet<TComponent> hashSet = SharedHandles.Get<HashSet<TComponent>>();
			try
			{
				TComponent tcomponent;
				if (TransformExtensions.GetCommonParentRecursive<TComponent>(left, right, ref hashSet, out tcomponent))
				{
					return tcomponent;
				}
			}
			finally
			{
				hashSet.Clear();
				SharedHandles.Return<HashSet<TComponent>>(hashSet);
			}
			return default(TComponent);
		}

		private static bool GetCommonParentRecursive<TComponent>(TComponent left, TComponent right, ref HashSet<TComponent> foundParents, out TComponent foundParent) where TComponent : MonoBehaviour
		{
			if (left == right)
			{
				foundParent = left;
				return true;
			}
			Transform parent = left.transform.parent;
			Transform parent2 = right.transform.parent;
			TComponent tcomponent = ((parent != null) ? parent.GetComponent<TComponent>() : default(TComponent));
			TComponent tcomponent2 = ((parent2 != null) ? parent2.GetComponent<TComponent>() : default(TComponent));
			bool flag = tcomponent != null;
			bool flag2 = tcomponent2 != null;
			if (!flag2 && flag)
			{
				foundParent = default(TComponent);
				return false;
			}
			if (flag)
			{
				if (!foundParents.Add(tcomponent))
				{
					foundParent = tcomponent;
					return true;
				}
				if (TransformExtensions.GetCommonParentRecursive<TComponent>(tcomponent, tcomponent2, ref foundParents, out foundParent))
				{
					return true;
				}
			}
			if (flag2 && TransformExtensions.GetCommonParentRecursive<TComponent>(left, tcomponent2, ref foundParents, out foundParent))
			{
				return true;
			}
			foundParent = default(TComponent);
			return flag && tcomponent2 != null && TransformExtensions.GetCommonParentRecursive<TComponent>(tcomponent, tcomponent2, ref foundParents, out foundParent);
		}
	}
}
