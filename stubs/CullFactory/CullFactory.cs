// Stand-in for CullFactory, the interior culling mod: a small working replacement of the per-camera
// options that the plug-in sets; nothing is culled here.
namespace CullFactory.Behaviours.API;

public class CameraCullingOptions : UnityEngine.MonoBehaviour
{
    /// <summary>True shows every room to this camera.</summary>
    public bool DisableCulling;
}
