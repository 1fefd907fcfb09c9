// Stand-in for Unity's built-in components (Camera, Light, Renderer, SkinnedMeshRenderer, BoxCollider,
// RectTransform) and Physics.Raycast against BoxCollider walls: a plain stand-in, not a rebuild.
namespace UnityEngine;

public enum LightType
{
    Spot,
    Directional,
    Point
}

public enum LightShadows
{
    None,
    Hard,
    Soft
}

public enum QueryTriggerInteraction
{
    UseGlobal,
    Ignore,
    Collide
}

public class Camera : Behaviour;

public class Light : Behaviour
{
    public LightType type { get; set; } = LightType.Point;
    public LightShadows shadows { get; set; }
    public float intensity { get; set; } = 1f;
}

public class Renderer : Component
{
    public bool enabled { get; set; } = true;
    public bool forceRenderingOff { get; set; }
}

public class SkinnedMeshRenderer : Renderer;

public class RectTransform
{
    public Vector2 anchoredPosition { get; set; }
}

/// <summary>A box aligned with the world axes, centred on center; it takes no part of the transform.</summary>
public class BoxCollider : Component
{
    public Vector3 center { get; set; }
    public Vector3 size { get; set; } = new(1f, 1f, 1f);
}

public static class Physics
{
    /// <summary>The nearest BoxCollider that the ray meets within maxDistance; layers are not modelled.</summary>
    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask,
        QueryTriggerInteraction queryTriggerInteraction)
    {
        hitInfo = default;
        var nearest = float.PositiveInfinity;
        foreach (var box in Object.FindObjectsOfType<BoxCollider>())
        {
            if (Enter(ray, box) is { } distance && distance <= maxDistance && distance < nearest)
                nearest = distance;
        }

        if (float.IsPositiveInfinity(nearest))
            return false;

        hitInfo = new RaycastHit { distance = nearest, point = ray.GetPoint(nearest) };
        return true;
    }

    /// <summary>Slab test: the distance at which the ray enters the box, or null if it misses.</summary>
    private static float? Enter(Ray ray, BoxCollider box)
    {
        float[] origin = [ray.origin.x, ray.origin.y, ray.origin.z];
        float[] direction = [ray.direction.x, ray.direction.y, ray.direction.z];
        float[] min = [box.center.x - box.size.x / 2, box.center.y - box.size.y / 2, box.center.z - box.size.z / 2];
        float[] max = [box.center.x + box.size.x / 2, box.center.y + box.size.y / 2, box.center.z + box.size.z / 2];
        float near = 0f, far = float.PositiveInfinity;
        for (var axis = 0; axis < 3; axis++)
        {
            if (MathF.Abs(direction[axis]) < 1e-8f)
            {
                if (origin[axis] < min[axis] || origin[axis] > max[axis])
                    return null;
                continue;
            }

            var t1 = (min[axis] - origin[axis]) / direction[axis];
            var t2 = (max[axis] - origin[axis]) / direction[axis];
            near = MathF.Max(near, MathF.Min(t1, t2));
            far = MathF.Min(far, MathF.Max(t1, t2));
            if (near > far)
                return null;
        }

        return near;
    }
}
