// Stand-in for the Unity engine (UnityEngine, 4.x API): only the members the project calls.
// Nothing is drawn; Time.RunFrame, this stand-in's own call, runs one frame of the scripts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name;

		public static void Destroy(Object obj)
		{
			GameObject go = obj as GameObject;
			go.transform.parent = null;
			go.Destroyed();
		}

		internal static void Call(object target, string method)
		{
			MethodInfo info = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if(info != null)
				info.Invoke(target, null);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }

		public T GetComponent<T>() where T : Component
		{
			return gameObject.GetComponent<T>();
		}

		internal Component Copy()
		{
			return (Component)MemberwiseClone();
		}
	}

	public class MonoBehaviour : Component
	{
	}

	public class GameObject : Object
	{
		internal static List<GameObject> s_live = new List<GameObject>();
		internal List<Component> m_components = new List<Component>();
		public int layer;
		public bool activeSelf { get; private set; }
		public Transform transform { get; private set; }

		public GameObject(string name)
		{
			this.name = name;
			activeSelf = true;
			transform = Attach(new Transform());
			s_live.Add(this);
		}

		/// <summary>
		/// Adds the component and runs its Awake at once, as the engine does.
		/// </summary>
		public T AddComponent<T>() where T : Component, new()
		{
			T component = Attach(new T());
			Call(component, "Awake");
			return component;
		}

		internal T Attach<T>(T component) where T : Component
		{
			component.gameObject = this;
			m_components.Add(component);
			return component;
		}

		public T GetComponent<T>() where T : Component
		{
			return m_components.OfType<T>().FirstOrDefault();
		}

		public void SetActive(bool value)
		{
			activeSelf = value;
		}

		internal bool activeInHierarchy
		{
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		internal GameObject Copy()
		{
			GameObject go = new GameObject(name);
			go.layer = layer;
			go.activeSelf = activeSelf;
			foreach(Component component in m_components.Skip(1))
				go.Attach(component.Copy());
			foreach(Transform child in m_transformChildren)
				child.gameObject.Copy().transform.parent = go.transform;
			return go;
		}

		private List<Transform> m_transformChildren { get { return transform.m_children.ToList(); } }

		internal void Destroyed()
		{
			s_live.Remove(this);
			foreach(Component component in m_components)
				Call(component, "OnDestroy");
			foreach(Transform child in m_transformChildren)
				child.gameObject.Destroyed();
		}

		internal static void RunFrame()
		{
			foreach(GameObject go in s_live.ToList())
			{
				if(s_live.Contains(go) && go.activeInHierarchy)
				{
					foreach(Component component in go.m_components.ToList())
						Call(component, "Update");
				}
			}
		}
	}

	public class Transform : Component
	{
		private Transform m_parent;
		internal List<Transform> m_children = new List<Transform>();
		public Vector3 localPosition;

		public Transform parent
		{
			get { return m_parent; }
			set
			{
				if(m_parent != null)
					m_parent.m_children.Remove(this);
				m_parent = value;
				if(value != null)
					value.m_children.Add(this);
			}
		}

		/// <summary>
		/// Finds a descendant by a slash path of child names, or null.
		/// </summary>
		public Transform Find(string path)
		{
			Transform found = this;
			foreach(string part in path.Split('/'))
			{
				found = found == null ? null : found.m_children.FirstOrDefault(c => c.gameObject.name == part);
			}
			return found;
		}
	}

	public enum CameraClearFlags
	{
		Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4
	}

	public class Camera : Component
	{
		public float depth;
		public CameraClearFlags clearFlags;
		public bool orthographic;
		public float orthographicSize;
		public float nearClipPlane;
		public float farClipPlane;
		public int cullingMask;
		public int eventMask;
	}

	public static class LayerMask
	{
		// The engine's built-in layers; every other name is -1.
		private static string[] s_layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

		public static int NameToLayer(string layerName)
		{
			return Array.IndexOf(s_layers, layerName);
		}
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z)
		{
			this.x = x; this.y = y; this.z = z;
		}
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r; this.g = g; this.b = b; this.a = a;
		}
	}

	public static class Time
	{
		public static float deltaTime;

		/// <summary>
		/// The stand-in's own call: one frame, calling Update on each component of each live
		/// GameObject that is active in its hierarchy.
		/// </summary>
		public static void RunFrame(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			GameObject.RunFrame();
		}
	}

	public enum RuntimePlatform
	{
		LinuxPlayer, WindowsPlayer, IPhonePlayer, Android
	}

	public static class Application
	{
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
		public static string streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		public static string persistentDataPath = Path.Combine(AppContext.BaseDirectory, "PersistentData");
	}

	public static class Screen
	{
		public static int width = 1280;
		public static int height = 720;
	}

	public class Texture : Object
	{
	}

	public class Texture2D : Texture
	{
		private byte[] m_data;

		public Texture2D(int width, int height)
		{
		}

		/// <summary>
		/// Keeps the encoded image; nothing is decoded, as nothing is drawn.
		/// </summary>
		public bool LoadImage(byte[] data)
		{
			m_data = data;
			return data.Length > 0;
		}
	}

	public class Font : Object
	{
	}

	/// <summary>
	/// A bundle file here is text, one line a part: "path TypeName". The path's first part names
	/// the asset and the rest its children; a component type gives a GameObject holding it.
	/// </summary>
	public class AssetBundle : Object
	{
		private List<Object> m_assets = new List<Object>();

		public Object mainAsset { get { return m_assets.FirstOrDefault(); } }

		public static AssetBundle CreateFromFile(string path)
		{
			if(!File.Exists(path))
				return null;
			AssetBundle bundle = new AssetBundle();
			int liveCount = GameObject.s_live.Count;
			foreach(string line in File.ReadAllLines(path).Where(l => l.Trim() != ""))
			{
				string[] parts = line.Trim().Split(' ');
				bundle.AddPart(parts[0].Split('/'), typeof(AssetBundle).Assembly.GetTypes().First(t => t.Name == parts[1]));
			}
			// The bundle's GameObjects are prefabs, not objects of the scene's frame loop.
			GameObject.s_live.RemoveRange(liveCount, GameObject.s_live.Count - liveCount);
			return bundle;
		}

		private void AddPart(string[] path, Type type)
		{
			if(!typeof(Component).IsAssignableFrom(type))
			{
				Object asset = (Object)Activator.CreateInstance(type);
				asset.name = path[0];
				m_assets.Add(asset);
				return;
			}
			GameObject go = Load(path[0]) as GameObject;
			if(go == null)
			{
				go = new GameObject(path[0]);
				m_assets.Add(go);
			}
			foreach(string part in path.Skip(1))
			{
				Transform child = go.transform.Find(part);
				if(child == null)
				{
					child = new GameObject(part).transform;
					child.parent = go.transform;
				}
				go = child.gameObject;
			}
			go.Attach((Component)Activator.CreateInstance(type));
		}

		public Object Load(string name)
		{
			return m_assets.FirstOrDefault(a => a.name == name);
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			if(unloadAllLoadedObjects)
				m_assets.OfType<GameObject>().ToList().ForEach(Destroy);
			m_assets.Clear();
		}
	}

	public static class Resources
	{
		/// <summary>
		/// Nothing is cached by this stand-in, so there is nothing to free.
		/// </summary>
		public static void UnloadUnusedAssets()
		{
		}
	}
}
