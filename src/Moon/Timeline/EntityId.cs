/*
 * Identifies an entity by a serialized int, where the negative constants are relative references
 * to the parent, nothing, self or the parent's end. Equality, hashing and the int conversion all
 * use Id alone.
 */
using System;

namespace Moon.Timeline
{
    [Serializable]
    public struct EntityId : IEquatable<EntityId>
    {
        [UnityEngine.SerializeField]
        public int Id;

        /// <summary>
        /// 相対参照用定数
        /// </summary>
        public const int ParentConst = -1;
        /// <summary>
        /// 相対参照用定数
        /// </summary>
        public const int NothingConst = -2;
        /// <summary>
        /// 相対参照用定数
        /// </summary>
        public const int SelfConst = -3;
        /// <summary>
        /// The end of the parent entity (see NodeIndex.NodeEntity_ParentEnd)
        /// </summary>
        public const int ParentEndConst = -4;

        public EntityId(int id)
        {
            Id = id;
        }

        public readonly int Value => Id;

        /// <summary>
        /// True only for Id -1, the parent reference; no other value, including SelfConst, counts
        /// as root.
        /// </summary>
        public readonly bool IsRoot => this == Parent;

        public readonly bool Equals(EntityId other)
        {
            return Id == other.Id;
        }

        public readonly override bool Equals(object obj)
        {
            if (!(obj is EntityId))
                return false;

            var other = (EntityId)obj;

            return this == other;
        }

        /// <summary>
        /// The id itself serves as the hash, so distinct ids always get distinct hash codes.
        /// </summary>
        public readonly override int GetHashCode()
        {
            return Id;
        }

        public static bool operator ==(EntityId lhs, EntityId rhs)
        {
            return lhs.Id == rhs.Id;
        }
        public static bool operator !=(EntityId lhs, EntityId rhs)
        {
            return lhs.Id != rhs.Id;
        }

        public static explicit operator int(EntityId id)
        {
            return id.Id;
        }

        /// <summary>
        /// 親エンティティを指すエンティティID
        /// </summary>
        public static EntityId Parent => new(ParentConst);
        /// <summary>
        /// どのエンティティも指さないエンティティID
        /// </summary>
        public static EntityId Nothing => new(NothingConst);
        /// <summary>
        /// 処理対象のエンティティを指すエンティティID
        /// </summary>
        public static EntityId Self => new(SelfConst);

        /// <summary>
        /// Both aliases have the same value as Nothing (-2), so Invalid == NewNull == Nothing.
        /// </summary>
        public static EntityId Invalid => Nothing;
        public static EntityId NewNull => Nothing;

        public static EntityId From(int id)
        {
            return new(id);
        }

        public readonly override string ToString()
        {
            switch (Id)
            {
                case ParentConst: return "<parent-1>";
                case NothingConst: return "<none-2>";
                case SelfConst: return "<self-3>";
                case ParentEndConst: return "<parent-end-4>";
                default: return Id.ToString();
            }
        }
    }
}
