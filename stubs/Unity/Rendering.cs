// Stand-in for Unity's render pipeline components (Volume, HDAdditionalLightData): a plain stand-in that
// only holds the values the plug-in sets; nothing is rendered.
namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
        public float weight = 1f;
    }
}

namespace UnityEngine.Rendering.HighDefinition
{
    public class HDAdditionalLightData : MonoBehaviour
    {
        public bool affectsVolumetric = true;
    }
}
