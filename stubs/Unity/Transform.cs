// Stand-in for UnityEngine.Transform: a plain stand-in, not a rebuild. Position and angles are world
// values (no parent-relative space); the parent only orders the hierarchy for Find and GetChild. Angles
// are pitch (x), yaw (y) and roll (z) in degrees, kept in 0-360, with Unity's axes (y up, z forward).
namespace UnityEngine;

public enum Space
{
    World,
    Self
}

public class Transform : Component
{
    internal readonly List<Transform> children = [];
    private Vector3 _eulerAngles;

    public Vector3 position { get; set; }

    public Transform? parent { get; private set; }

    public int childCount => children.Count;

    public Vector3 eulerAngles
    {
        get => _eulerAngles;
        set => _eulerAngles = new Vector3(Wrap(value.x), Wrap(value.y), Wrap(value.z));
    }

    public Quaternion rotation
    {
        get => new() { eulerAngles = _eulerAngles };
        set => eulerAngles = value.eulerAngles;
    }

    public Vector3 forward
    {
        get
        {
            var (pitch, yaw) = (Rad(_eulerAngles.x), Rad(_eulerAngles.y));
            return new Vector3(MathF.Sin(yaw) * MathF.Cos(pitch), -MathF.Sin(pitch), MathF.Cos(yaw) * MathF.Cos(pitch));
        }
    }

    public Vector3 right
    {
        get
        {
            var (pitch, yaw, roll) = (Rad(_eulerAngles.x), Rad(_eulerAngles.y), Rad(_eulerAngles.z));
            return new Vector3(
                MathF.Cos(roll) * MathF.Cos(yaw) + MathF.Sin(roll) * MathF.Sin(pitch) * MathF.Sin(yaw),
                MathF.Sin(roll) * MathF.Cos(pitch),
                -MathF.Cos(roll) * MathF.Sin(yaw) + MathF.Sin(roll) * MathF.Sin(pitch) * MathF.Cos(yaw));
        }
    }

    public void SetParent(Transform? newParent)
    {
        parent?.children.Remove(this);
        parent = newParent;
        newParent?.children.Add(this);
    }

    public Transform GetChild(int index) => children[index];

    /// <summary>Follows a path of child names such as "a/b/c"; null when a name is missing.</summary>
    public Transform? Find(string path)
    {
        Transform? node = this;
        foreach (var name in path.Split('/'))
            node = node?.children.FirstOrDefault(child => child.gameObject.name == name);
        return node;
    }

    public void SetPositionAndRotation(Vector3 newPosition, Quaternion newRotation)
    {
        position = newPosition;
        rotation = newRotation;
    }

    public void GetPositionAndRotation(out Vector3 outPosition, out Quaternion outRotation)
    {
        outPosition = position;
        outRotation = rotation;
    }

    /// <summary>Turns to face the target, with no roll.</summary>
    public void LookAt(Transform target)
    {
        var d = target.position - position;
        var pitch = -MathF.Atan2(d.y, MathF.Sqrt(d.x * d.x + d.z * d.z));
        eulerAngles = new Vector3(Deg(pitch), Deg(MathF.Atan2(d.x, d.z)), 0f);
    }

    /// <summary>Adds the angles to pitch, yaw and roll.</summary>
    public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) =>
        eulerAngles = _eulerAngles + new Vector3(xAngle, yAngle, zAngle);

    private static float Wrap(float angle) => (angle % 360f + 360f) % 360f;

    private static float Rad(float degrees) => degrees * MathF.PI / 180f;

    private static float Deg(float radians) => radians * 180f / MathF.PI;
}
