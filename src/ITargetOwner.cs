/// <summary>
/// An entity that acts on a target object (see <see cref="IGameObjectTargetOwner"/> and <see cref="ITransformTargetOwner"/>).
/// </summary>
public interface ITargetOwner
{
}
