// A plain stand-in for the Unity engine, written from its callers, with a scene and frame loop. No
// shader runs: the camera draws the first texture set on a renderer's material.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using BigGustave;

namespace UnityEngine
{
	public enum FilterMode { Point }
	public enum TextureWrapMode { Repeat }
	public enum TextureFormat { ARGB32 }

	public struct Vector3 (float x, float y, float z) { public float x = x, y = y, z = z; }
	public struct Rect (float x, float y, float width, float height) { public float x = x, y = y, width = width, height = height; }

	public struct Quaternion (float x, float y, float z, float w)
	{
		public float x = x, y = y, z = z, w = w;
		public override string ToString () => $"({x}, {y}, {z}, {w})";
	}

	public struct Color (float r, float g, float b, float a)
	{
		public float r = r, g = g, b = b, a = a;
		public static Color white => new Color (1, 1, 1, 1);
	}

	/// <summary>
	/// Here only null counts as false, unlike Unity, where a destroyed object also tests false.
	/// </summary>
	public class Object { public static implicit operator bool (Object o) => o is not null; }

	public class Texture : Object
	{
		public int width, height;
		public FilterMode filterMode;
		public TextureWrapMode wrapMode;
	}

	public class Texture2D : Texture
	{
		internal static Texture2D s_Screen;	// what the camera drew last
		Color[] m_Pixels;

		public Texture2D (int width, int height) { Resize (width, height); }
		public Texture2D (int width, int height, TextureFormat format, bool mipmap) : this (width, height) {}

		void Resize (int w, int h) { width = w; height = h; m_Pixels = new Color [w * h]; }
		public Color GetPixel (int x, int y) => m_Pixels[y * width + x];
		public void SetPixel (int x, int y, Color color) => m_Pixels[y * width + x] = color;
		/// <summary>
		/// This does nothing in this stub, unlike Unity, which uploads the pixel changes to the
		/// GPU.
		/// </summary>
		public void Apply () {}

		public void ReadPixels (Rect source, int destX, int destY)
		{
			for (int y = 0; y < source.height; y++)
				for (int x = 0; x < source.width; x++)
					SetPixel (destX + x, destY + y, s_Screen.GetPixel ((int)source.x + x, (int)source.y + y));
		}

		// PNG rows run top down, texture rows bottom up.
		public bool LoadImage (byte[] data)
		{
			Png png = Png.Open (data);
			Resize (png.Width, png.Height);
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					Pixel p = png.GetPixel (x, height - 1 - y);
					SetPixel (x, y, new Color (p.R / 255f, p.G / 255f, p.B / 255f, p.A / 255f));
				}
			return true;
		}

		public byte[] EncodeToPNG ()
		{
			PngBuilder png = PngBuilder.Create (width, height, true);
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					Color c = GetPixel (x, height - 1 - y);
					png.SetPixel (new Pixel (Byte (c.r), Byte (c.g), Byte (c.b), Byte (c.a), false), x, y);
				}
			return png.Save ();
		}

		static byte Byte (float f) => (byte)(f * 255 + 0.5f);
	}

	public class Material : Object
	{
		Dictionary<string, Texture> m_Textures = new ();
		Dictionary<string, Vector3> m_Vectors = new ();
		internal Texture m_First;

		public Texture GetTexture (string name) => m_Textures.GetValueOrDefault (name);
		public void SetTexture (string name, Texture value) { m_First ??= value; m_Textures[name] = value; }
		public Vector3 GetVector (string name) => m_Vectors[name];
		public void SetVector (string name, Vector3 value) => m_Vectors[name] = value;
	}

	public class Renderer { public Material material; }

	public class Transform
	{
		public Quaternion rotation = new Quaternion (0, 0, 0, 1);

		// Turns about the object's own axes: z, then x, then y, in degrees.
		public void Rotate (float x, float y, float z)
		{
			const float d = System.MathF.PI / 180;
			var q = new System.Numerics.Quaternion (rotation.x, rotation.y, rotation.z, rotation.w)
				* System.Numerics.Quaternion.CreateFromYawPitchRoll (y * d, x * d, z * d);
			rotation = new Quaternion (q.X, q.Y, q.Z, q.W);
		}
	}

	public class GameObject : Object
	{
		public Transform transform = new Transform ();
		public Renderer renderer = new Renderer ();

		public T AddComponent<T> () where T : Component, new()
		{
			T c = new T () { gameObject = this };
			Scene.s_Components.Add (c);
			return c;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform => gameObject.transform;
		public Renderer renderer => gameObject.renderer;
	}

	public class MonoBehaviour : Component
	{
		public void StartCoroutine (IEnumerator routine) => Scene.Resume (routine);
	}

	public class Camera : Component
	{
		public static Camera main { get; internal set; }
		public Rect pixelRect;

		/// <summary>
		/// The first camera built becomes main here, unlike Unity, which picks a camera tagged
		/// MainCamera.
		/// </summary>
		public Camera () { main ??= this; }

		internal void Draw ()
		{
			Texture2D shown = null;
			foreach (Component c in Scene.s_Components)
				shown ??= c.renderer.material?.m_First as Texture2D;
			int w = (int)pixelRect.width, h = (int)pixelRect.height;
			Texture2D.s_Screen = new Texture2D (w, h);
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
					Texture2D.s_Screen.SetPixel (x, y, shown ? shown.GetPixel (x * shown.width / w, y * shown.height / h) : default);
		}
	}

	public class WaitForEndOfFrame {}

	/// <summary>
	/// This writes the text to the console, overwriting the line, unlike Unity, which draws a box
	/// on screen.
	/// </summary>
	public static class GUI { public static void Box (Rect position, string text) => System.Console.Write ("\r" + text); }
	/// <summary>
	/// This is fixed at 600 here, unlike Unity, which gives the real screen height.
	/// </summary>
	public static class Screen { public static int height => 600; }
	/// <summary>
	/// Every frame is 1/60 s here, unlike Unity, which gives the measured frame time.
	/// </summary>
	public static class Time { public static float deltaTime => 1 / 60f; }

	// The host's part: the scene's components and the frame loop that sends them their messages.
	public static class Scene
	{
		internal static List<Component> s_Components = new ();
		static int s_Started;
		static List<IEnumerator> s_Waiting = new ();
		static bool s_Ran;

		public static void New ()
		{
			s_Components.Clear ();
			s_Started = 0;
			s_Waiting.Clear ();
			Camera.main = null;
		}

		// Runs one frame with fixedSteps fixed updates; returns whether any coroutine ran in it.
		public static bool Frame (int fixedSteps = 1)
		{
			s_Ran = false;
			Send (s_Components.GetRange (s_Started, s_Components.Count - s_Started), "Start");
			s_Started = s_Components.Count;
			for (int i = 0; i < fixedSteps; i++)
				Send (s_Components, "FixedUpdate");
			Send (s_Components, "Update");
			Camera.main?.Draw ();
			Send (s_Components, "OnGUI");
			IEnumerator[] waiting = s_Waiting.ToArray ();
			s_Waiting.Clear ();
			foreach (IEnumerator routine in waiting)
				Resume (routine);
			return s_Ran;
		}

		// Runs a coroutine up to its next yield; every yield waits for the end of the frame.
		internal static void Resume (IEnumerator routine)
		{
			s_Ran = true;
			if (routine.MoveNext ())
				s_Waiting.Add (routine);
		}

		static void Send (List<Component> components, string message)
		{
			foreach (Component c in components.ToArray ())
				c.GetType ().GetMethod (message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke (c, null);
		}
	}
}
