using Moon;
using UnityEngine;

/// <summary>
/// The actual type is filled in at generation
///
/// Like:
/// interface IGameObjectTargetOwner : ITargetOwner => MoonReference of GameObject
/// interface ITransformTargetOwner : ITargetOwner => MoonReference of Transform
///
/// class Foo : IGameObjectTargetOwner => MoonReference of GameObject
/// class Foo : ITransformTargetOwner => MoonReference of Transform
///
/// </summary>
public partial interface IGameObjectTargetOwner : ITargetOwner
{
    /// <summary>
    /// The GameObject this owner acts on, given as a reference that may be unset.
    /// </summary>
    MoonReference<GameObject> GetGameObjectTarget();
}
