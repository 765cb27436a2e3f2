/*
 * Fills members of a timeline creation listener from the Unity objects it offers as creation
 * targets. AutoFill calls ProcessClass, which walks the listener's instance properties and fields.
 * For each member marked with AutoFillOnCreationAttribute, GetFilteredTargets supplies a filtered
 * target list. The attribute's FindObjectOfType then picks a matching object, first among the
 * targets and then among their child components. Targets that implement timeline framework
 * interfaces are dropped before the search.
 */
using System;
using System.Linq;
using System.Reflection;

using UnityEngine;

using Moon.Diagnostics;

namespace Moon.Timeline
{
    using Object = UnityEngine.Object;

    public static class TimelineCreationListenerExtensions
    {
        /// <summary>
        /// Any target assignable to one of these types is removed from the creation targets.
        /// </summary>
        private static Type[] m_creatingListenersObjectBlacklist = new[]
        {
            // TimelineView に Persistent Component をアタッチさせるとき、
            // 同じオブジェクトのMonoBehaviourはクリエイティングリスナとして認識させたくないためのブラックリスト
            typeof(ITimelineController),
            typeof(ITimelineScope),
            typeof(ITimelineItem),
            typeof(ITimelineEntity),
            typeof(ITimelineStreamBehaviour),
            typeof(ITimelinePlayer),
            typeof(ITimelineItemCreationListener),
        };

        public static System.Collections.Generic.List<Object> GetFilteredTargets(this ITimelineItemCreationListener listener)
        {
            // The list comes from a pool and belongs to the caller; ProcessField hands it back
            // with Release when done.
            var list = ListPool<Object>.Rent();

            foreach (var target in listener.TimelineCreationTargets)
                if (!IsTypeOnBlacklist(target.GetType()))
                    list!.Add(target);

            return list;
        }

        private static bool IsTypeOnBlacklist(Type type)
        {
            foreach (var blacklisted in m_creatingListenersObjectBlacklist)
                if (blacklisted.IsAssignableFrom(type))
                    return true;

            return false;
        }

        /// <summary>
        /// <see cref="AutoFillOnCreationAttribute"/> を検索して自動詰めを行います。
        /// </summary>
        public static void AutoFill(this ITimelineItemCreationListener listener)
        {
            AutoFillOnCreationAttribute.ProcessClass(listener);
        }
    }

    /// <summary>
    /// ITimelineItemCreationListener をAddItem直後に自動で，同じライフサイクルのMonoBehaviourから探索・参照を埋めるときに使う
    /// </summary>
    [AttributeUsage(AttributeTargets.Field,
        Inherited = false,
        AllowMultiple = false)]
    public class AutoFillOnCreationAttribute : Attribute
    {
        public enum ResolveConflict
        {
            /// <summary>
            /// 先に見つけたものを採用
            /// </summary>
            PickFirst,
            /// <summary>
            /// 後で見つけたものを採用
            /// </summary>
            PickLast,
        }

        /// <summary>
        /// PickLast is the default when the attribute is used without arguments.
        /// </summary>
        private ResolveConflict m_resolveConflict = ResolveConflict.PickLast;

        public AutoFillOnCreationAttribute() { }

        public AutoFillOnCreationAttribute(ResolveConflict resolveConflict)
        {
            m_resolveConflict = resolveConflict;
        }

        /// <summary>
        /// 引数の Object 配列内の OwnerType のインスタンスを取得します (なかったら null)
        /// </summary>
        public object FindObjectOfType(System.Collections.Generic.List<Object> objects, Type findType)
        {
            var found = default(object);

            foreach (var obj in objects)
            {
                if (findType.IsInstanceOfType(obj))
                {
                    // With PickLast each later match overwrites the earlier one, and with
                    // PickFirst the first stays. For targets [A:Foo, B, C:Foo], the result is C or
                    // A.
                    if (found is null || m_resolveConflict == ResolveConflict.PickLast)
                    {
                        found = obj;
                    }
                }
            }

            if (found is not null)
                return found;

            // Child components are searched only when no target matched directly.
            // GetComponentsInChildren also returns components on the target's own GameObject, and
            // the same conflict rule applies.
            foreach (var child in objects.OfType<Component>())
            {
                foreach (var result in child.GetComponentsInChildren(findType))
                {
                    if(found is null || m_resolveConflict == ResolveConflict.PickLast)
                    {
                        found = result;
                    }
                }
            }

            return found;
        }

        public static void ProcessField(ITimelineItemCreationListener owner, FieldInfo field)
        {
            // Fields without the attribute return before any list is rented.
            var attr = field.GetCustomAttribute<AutoFillOnCreationAttribute>();
            if (attr == null)
                return;

            var objects = owner.GetFilteredTargets()!;
            // MoonReference<T> fields are filled with a reference to the T found
            var isReference = field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(MoonReference<>);
            // For a MoonReference<T> field the search looks for T, and the match is wrapped by
            // calling the field type's constructor with it.
            var value = attr.FindObjectOfType(objects, isReference ? field.FieldType.GetGenericArguments()[0] : field.FieldType);
            // A miss is logged with the owner's GameObject path, which casts the owner to
            // MonoBehaviour; an empty target list adds a hint to the message.
            if (value is not null)
                field.SetValue(owner, isReference ? Activator.CreateInstance(field.FieldType, value) : value);
            else
                Log.Error($"{owner.GetType().Name} ({ ((MonoBehaviour)owner).gameObject.ExpensiveFullName() }) に対して、 AutoFillOnCreation の要求を満たせませんでした。{(objects.Count == 0 ? " TimelinePreview をアタッチし直してから、やり直してください" : "")}");

            objects.Release();
        }

        public static void ProcessClass<TClass>(TClass c) where TClass : ITimelineItemCreationListener
        {
            // A property match is assigned and a miss is skipped silently, unlike fields, which
            // log.
            foreach (var prop in c.GetType().GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                var attr = prop.GetCustomAttribute<AutoFillOnCreationAttribute>();
                if (attr == null)
                    continue;

                var value = attr.FindObjectOfType(c.GetFilteredTargets()!, prop.PropertyType);
                if (value != null)
                    prop.SetValue(c, value);
            }

            // Every instance field is passed on; ProcessField itself skips those without the
            // attribute.
            foreach (var field in c.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                ProcessField(c, field);
            }
        }
    }
}
