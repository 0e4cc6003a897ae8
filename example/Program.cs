using System;
using System.IO;
using System.Linq;
using UnityEngine;

// The start: builds the scene and runs its frames until one runs no coroutine.
// Usage: relief.png [Name=value ...], each Name a public field of RelaxedConeBaker.
public static class Program
{
	public static void Main (string[] args)
	{
		Scene.New ();
		new GameObject ().AddComponent<Camera> ();

		Texture2D relief = new Texture2D (1, 1);
		relief.LoadImage (File.ReadAllBytes (args[0]));
		Material preprocessor = new Material ();
		preprocessor.SetTexture ("ReliefSampler", relief);

		GameObject quad = new GameObject ();
		quad.renderer.material = preprocessor;
		RelaxedConeBaker bake = quad.AddComponent<RelaxedConeBaker> ();
		bake.Preprocessor = preprocessor;
		bake.ChannelReorder = new Material ();
		foreach (string arg in args.Skip (1))
		{
			string[] pair = arg.Split ('=', 2);
			var field = typeof (RelaxedConeBaker).GetField (pair[0]);
			field.SetValue (bake, Convert.ChangeType (pair[1], field.FieldType));
		}

		GameObject spinner = new GameObject ();
		spinner.AddComponent<Rotation1> ();
		spinner.AddComponent<PatColo1> ();

		while (Scene.Frame ()) {}
		Console.WriteLine ("\nRotation: " + spinner.transform.rotation);
	}
}
