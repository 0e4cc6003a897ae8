using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SceneTests
{
	[Fact]
	public void Rotation1TurnsItsObjectEachFrame ()
	{
		Scene.New ();
		GameObject spinner = new GameObject ();
		spinner.AddComponent<Rotation1> ();
		Assert.Equal (1, spinner.transform.rotation.w);

		for (int i = 0; i < 10; i++)
			Scene.Frame ();
		// A frame turns 1.5°, 3° and 2° a second about x, y and z for 1/60 s: about 0.065° in all.
		double step = Math.Sqrt (1.5 * 1.5 + 3 * 3 + 2 * 2) / 60;
		Assert.Equal (10 * step, 2 * Math.Acos (spinner.transform.rotation.w) * 180 / Math.PI, 0.01);
	}

	// Sets up RelaxedConeBaker as the start does, in a new working directory.
	static void Bake (Material preprocessor)
	{
		Directory.SetCurrentDirectory (Directory.CreateTempSubdirectory ().FullName);
		Scene.New ();
		new GameObject ().AddComponent<Camera> ();
		new GameObject ().AddComponent<RelaxedConeBaker> ().Preprocessor = preprocessor;
	}

	[Fact]
	public void OneCycleSamplesEveryPixelOnce ()
	{
		Material preprocessor = new Material ();
		preprocessor.SetTexture ("ReliefSampler", new Texture2D (16, 16));
		Bake (preprocessor);
		HashSet<(int, int)> sampled = new HashSet<(int, int)> ();
		for (int pass = 0; pass < 256; pass++)
		{
			Scene.Frame (2);
			Vector3 offset = preprocessor.GetVector ("g_Offset");
			sampled.Add (((int)MathF.Floor (offset.x * 16 + 8), (int)MathF.Floor (offset.y * 16 + 8)));
		}
		Assert.True (sampled.SetEquals (Enumerable.Range (0, 256).Select (i => (i % 16, i / 16))));
		// With two fixed updates a frame, the export still waits for the last pass's readback.
		Assert.Empty (Directory.GetFiles ("_output"));
	}

	[Fact]
	public void WithoutAReliefNothingRuns ()
	{
		Bake (new Material ());
		Assert.False (Scene.Frame ());
		Assert.Empty (Directory.GetFiles ("_output"));
	}
}
