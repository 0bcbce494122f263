// Stand-in for Unity's UnityEngine.
using System.Reflection;

namespace UnityEngine;

public struct Vector3(float x, float y, float z)
{
	public float x = x, y = y, z = z;

	public static float Distance(Vector3 a, Vector3 b) => (float)Math.Sqrt(Math.Pow(a.x - b.x, 2) + Math.Pow(a.y - b.y, 2) + Math.Pow(a.z - b.z, 2));
}

public class Object
{
	public string name { get; set; } = "";
}

public class Transform
{
	public Vector3 position { get; set; }
}

public class Component : Object
{
	public GameObject gameObject { get; internal set; } = null!;
	public Transform transform => gameObject.transform;

	public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class MonoBehaviour : Component
{
}

public sealed class GameObject : Object
{
	private readonly List<Component> components = new();

	public GameObject(string name) => this.name = name;

	public Transform transform { get; } = new();

	public T AddComponent<T>() where T : Component
	{
		T component = Activator.CreateInstance<T>();
		component.gameObject = this;
		components.Add(component);
		typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
		return component;
	}

	public T GetComponent<T>() => components.OfType<T>().FirstOrDefault()!;

	/// <summary>
	/// Searches only this object's own components, while Unity also searches its children.
	/// </summary>
	public T[] GetComponentsInChildren<T>() => components.OfType<T>().ToArray();
}

public static class Debug
{
	public static void Log(object message) => Console.WriteLine(message);
}
