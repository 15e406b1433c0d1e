// Stand-in for Unity (UnityEngine) and BepInEx: the members that are called.
global using UnityEngine;

namespace UnityEngine {
  public record struct Vector2(float x, float y) {
    public static Vector2 zero => default;
    public Vector2 normalized => x == 0 && y == 0 ? zero : this / (float)Math.Sqrt(x * x + y * y);
    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
    public static Vector2 operator *(Vector2 a, float f) => new(a.x * f, a.y * f);
    public static Vector2 operator *(float f, Vector2 a) => a * f;
    public static Vector2 operator /(Vector2 a, float f) => new(a.x / f, a.y / f);
    public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => a + (b - a) * Mathf.Clamp(t, 0, 1);
    public static Vector2 Perpendicular(Vector2 v) => new(-v.y, v.x);
    public override string ToString() => $"({x}, {y})";
  }

  /// <summary>
  /// There is no alpha channel, unlike Unity's Color, so equality compares only r, g and b.
  /// </summary>
  public record struct Color(float r, float g, float b) {
    public static Color blue => new(0, 0, 1);
    public static Color cyan => new(0, 1, 1);
    public static Color white => new(1, 1, 1);
    /// <summary>
    /// t is not clamped here, while Unity's Color.Lerp clamps it to the range 0 to 1.
    /// </summary>
    public static Color Lerp(Color a, Color b, float t) => new(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t);
  }

  public static class Mathf {
    public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
    public static float Abs(float f) => Math.Abs(f);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0, 1);
    public static float InverseLerp(float a, float b, float value) => a == b ? 0 : Clamp((value - a) / (b - a), 0, 1);
  }

  public static class Debug {
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogError(object message) => Console.WriteLine(message);
    public static void LogException(Exception exception) => Console.WriteLine(exception);
  }

  public class Object { public string name; }
  public class Shader : Object { }
  public class Texture2D : Object { }
  public class MonoBehaviour : Object { }
  public class MeshRenderer { public Material material = new(); }

  public class Material {
    private Dictionary<string, object> values = new();
    public void SetTexture(string name, Texture2D value) => values[name] = value;
    public void SetFloat(string name, float value) => values[name] = value;
    public float GetFloat(string name) => (float)values[name];
  }

  public class AssetBundle {
    private string[] names;
    public static AssetBundle LoadFromFile(string path) => File.Exists(path) ? new() { names = File.ReadAllLines(path) } : null;
    public T LoadAsset<T>(string name) where T : Object, new() => names.Contains(name) ? new T { name = name } : null;
  }
}

namespace BepInEx {
  public class BepInPlugin : Attribute {
    public BepInPlugin(string GUID, string Name, string Version) { }
  }

  public class BaseUnityPlugin : UnityEngine.MonoBehaviour { }
}
