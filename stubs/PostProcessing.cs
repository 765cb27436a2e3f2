// Stand-in for Unity's post-processing package (UnityEngine.Rendering.PostProcessing): only the types the runtime names,
// and the game's RadialBlur effect settings (an effect made on that package), as plain data.
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    /// <summary>A post-processing volume in the scene.</summary>
    public class PostProcessVolume : MonoBehaviour
    {
        public bool isGlobal;
        public float weight = 1f;
        public PostProcessProfile profile = new PostProcessProfile();
    }

    /// <summary>The effect settings a volume applies.</summary>
    public class PostProcessProfile
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = settings.Find(s => s is T) as T;
            return outSetting != null;
        }
    }

    /// <summary>Base of the post-processing effect settings.</summary>
    public class PostProcessEffectSettings : Object
    {
        public bool active = true;
    }

    public class FloatParameter
    {
        public float value;
    }

    /// <summary>The game's radial blur effect.</summary>
    public class RadialBlur : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter();
    }
}
