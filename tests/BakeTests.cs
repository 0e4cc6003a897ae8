/*
 * Runs the start end to end with RelaxedConeBaker settings given as Name=value arguments and
 * checks the PNG files it writes: their names, their sizes, their pixels and when snapshots
 * appear. The tests run one at a time because each one changes the process's working directory and
 * console output.
 */
using System;
using System.IO;
using System.Linq;
using BigGustave;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

public class BakeTests
{
	// Runs the start in a new working directory on a 32×16 relief of distinct pixels; returns its output.
	static string Run (params string[] settings)
	{
		Directory.SetCurrentDirectory (Directory.CreateTempSubdirectory ().FullName);
		PngBuilder relief = PngBuilder.Create (32, 16, false);
		for (int i = 0; i < 512; i++)
			relief.SetPixel ((byte)(i % 32 * 8), (byte)(i / 32 * 16), 100, i % 32, i / 32);
		File.WriteAllBytes ("relief.png", relief.Save ());
		StringWriter console = new StringWriter ();
		Console.SetOut (console);
		Program.Main (["relief.png", .. settings]);
		return console.ToString ();
	}

	static Png Open (string path) => Png.Open (File.ReadAllBytes (path));

	[Fact]
	public void BakeWritesTheReliefUnderItsOutputName ()
	{
		// 512 is one pass for each pixel of the 32×16 relief.
		Assert.Contains ("Progress: 100% : 512\n", Run ("OuputFile=rock"));
		Png relief = Open ("relief.png"), result = Open ("_output/result__relaxed_cone_rock.png");
		Assert.Equal ((32, 16), (result.Width, result.Height));
		for (int i = 0; i < 512; i++)
			Assert.Equal (relief.GetPixel (i % 32, i / 32), result.GetPixel (i % 32, i / 32));

		Run ();
		Assert.True (File.Exists ("_output/result__relaxed_cone_ouput.png"));
	}

	[Fact]
	public void HalfSizeRenderBakesAtHalfSize ()
	{
		// 128 passes is 16×8, one for each pixel of the half-size render.
		Assert.Contains ("Progress: 100% : 128\n", Run ("OuputFile=rock", "HalfSizeRender=true"));
		Png result = Open ("_output/result__relaxed_cone_rock.png");
		Assert.Equal ((16, 8), (result.Width, result.Height));
	}

	[Fact]
	public void SnapshotsComeEveryExportPerFramePasses ()
	{
		Run ("OuputFile=s", "ExportTempFiles=true", "_export_per_frame=32");
		// 512 passes with a snapshot every 32 passes gives 16 files, numbered from 1 and padded to
		// seven digits.
		var expected = Enumerable.Range (1, 16).Select (i => $"s_{i:D7}.png");
		Assert.Equal (expected, Directory.GetFiles ("_process_s").Select (Path.GetFileName).Order ());

		Run ("OuputFile=s", "ExportTempFiles=true", "_export_per_frame=0");
		Assert.Empty (Directory.GetFiles ("_process_s"));
		Assert.True (File.Exists ("_output/result__relaxed_cone_s.png"));
	}
}
