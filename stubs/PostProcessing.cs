// Stand-in for Unity's post-processing package (UnityEngine.Rendering.PostProcessing): only the types the runtime names.
namespace UnityEngine.Rendering.PostProcessing
{
    /// <summary>A post-processing volume in the scene.</summary>
    public class PostProcessVolume : MonoBehaviour
    {
        public bool isGlobal;
        public float weight = 1f;
    }

    /// <summary>Base of the post-processing effect settings.</summary>
    public class PostProcessEffectSettings : Object { }
}
