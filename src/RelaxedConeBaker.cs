/*
 * Bakes a relief texture by drawing it through the Preprocessor material once per frame, each pass
 * with a new sample offset. After each pass the camera's pixels are read back into g_ResultTex,
 * which the next pass gets as ResultSampler. Start sets everything up and sets g_RunMode to 1.
 * FixedUpdate then starts one OnFrameRender coroutine at a time, gated by Busy. Once every offset
 * has been drawn, Export_Now makes FixedUpdate swap in ChannelReorder and run Export, which writes
 * the final PNG into _output.
 */
using UnityEngine;
using System.Collections;
using System;

[Serializable]
public class RelaxedConeBaker : MonoBehaviour
{
	Texture2D 	g_ResultTex;
	int 		g_ReliefSizeX;
	int 		g_ReliefSizeY;
	int 		g_OffsetX;
	int 		g_OffsetY;
	
	int 		g_SamplingGroupX;
	int 		g_SamplingGroupY;
	int 		g_SamplingGroupPos;
	int 		g_SamplingGroupSize = 8;
	/// <summary>
	/// Indexed by g_SamplingGroupPos: each entry's %8 and /8 give the column and row inside an 8x8
	/// pixel group.
	/// </summary>
	int[] 		g_SamplingOrder = new int [] {
		0	,36	,4	,32	,18	,54	,22	,50
	,	2	,38	,6	,34	,16	,52	,20	,48
	,	9	,45	,13	,41	,27	,63	,31	,59
	,	11	,47	,15	,43	,25	,61	,29	,57
	,	1	,37	,5	,33	,19	,55	,23	,51
	,	3	,39	,7	,35	,17	,53	,21	,49
	,	8	,44	,12	,40	,26	,62	,30	,58
	,	10	,46	,14	,42	,24	,60	,28	,56
	};

	int 		g_RunMode;
	int 		g_RenderMode;
	bool 		Busy = false;
	int 		Pass = 0;
	string 		Progress;
	bool 		Export_Now = false;

	public string 		OuputFile = string.Empty;
	public Material 	Preprocessor;
	public Material 	ChannelReorder;
	
	public bool 		ExportTempFiles = false;
	public int 			_export_per_frame = 32;
	
	
	public bool HalfSizeRender=false;
	
	void Start ()
	{
		System.IO.Directory.CreateDirectory ("_output");
		if(ExportTempFiles)
			System.IO.Directory.CreateDirectory ("_process_"+OuputFile);
		
		if (Preprocessor)
		{
			renderer.material = Preprocessor;
			
			Texture relief = renderer.material.GetTexture ("ReliefSampler");
			if (relief)
			{
				relief.filterMode = FilterMode.Point;
				relief.wrapMode = TextureWrapMode.Repeat;
				g_ReliefSizeX = relief.width;
				g_ReliefSizeY = relief.height;
				
				if(HalfSizeRender==true)
				{
					// Integer halving, so an odd size rounds down, e.g. 1023 becomes 511.
					g_ReliefSizeX/=2;
					g_ReliefSizeY/=2;
				}
				
				g_ResultTex = new Texture2D (g_ReliefSizeX, g_ReliefSizeY, TextureFormat.ARGB32, false);
				g_ResultTex.filterMode = FilterMode.Point;

				// A 1x1 white texture stands in as ResultSampler for pass 0, before any result has
				// been read back.
				Texture2D texture = new Texture2D(1, 1);
				texture.SetPixel(0, 0, Color.white);
				texture.Apply();

				renderer.material.SetTexture ("ResultSampler", texture);
				
				if (ChannelReorder)
				{
					ChannelReorder.SetTexture ("ReliefSampler", relief);
					ChannelReorder.SetTexture ("ResultSampler", g_ResultTex);
				}
				
				Camera.main.transform.rotation = new Quaternion (1, 0, 0, 1);
				// The viewport matches the relief size, so each read-back pixel maps to one result
				// texel.
				Camera.main.pixelRect = new Rect (0, 0, g_ReliefSizeX, g_ReliefSizeY);
				g_RunMode = 1;
			}
		}
	}
		
	void FixedUpdate ()
	{
		// Export starts only once g_RunMode is 0 and the last pass is read back, so the
		// ChannelReorder material is never swapped in mid-run.
		if (g_RunMode>0 && Busy==false)
			StartCoroutine (OnFrameRender ());
		else if (Export_Now==true && Busy==false)
		{
			Export_Now=false;
			
			if (ChannelReorder)
				renderer.material = ChannelReorder;
			StartCoroutine (Export ());
		}
	}
	
	IEnumerator OnFrameRender ()
	{
		Busy=true;
		
		if (Pass > 0)
		{
			renderer.material.SetTexture ("ResultSampler", g_ResultTex);
		}
		// For example, group X 3 and order entry 36 give 3*8 + 36%8 = 28.
		int OffsetX = g_SamplingGroupX * g_SamplingGroupSize + g_SamplingOrder[g_SamplingGroupPos]%g_SamplingGroupSize;
		int OffsetY = g_SamplingGroupY * g_SamplingGroupSize + g_SamplingOrder[g_SamplingGroupPos]/g_SamplingGroupSize;
		
		// Converts the pixel to a centred texel offset: with width 512 and OffsetX 28,
		// (28-256)/512 + 0.5/512 = -0.4443359375.
		Vector3 Offset = new Vector3
			(
				(OffsetX - g_ReliefSizeX/2)/(float)g_ReliefSizeX + 0.5f/g_ReliefSizeX
				,
				(OffsetY - g_ReliefSizeY/2)/(float)g_ReliefSizeY + 0.5f/g_ReliefSizeY
				,
				0
			);
		
		// Steps X first, then Y, then the position in the order table. For 512x512 this gives
		// 64*64*64 = 262144 passes before g_RunMode returns to 0.
		g_SamplingGroupX++;
		if (g_SamplingGroupX>=g_ReliefSizeX/g_SamplingGroupSize)
		{
			g_SamplingGroupX=0;
			
			int s2 = g_SamplingGroupSize*g_SamplingGroupSize;
			int sx = g_ReliefSizeX/g_SamplingGroupSize;
			int sy = g_ReliefSizeY/g_SamplingGroupSize;
			
			float progress1 = 100f*g_SamplingGroupPos/s2;
			float progress2 = 100f/s2*(g_SamplingGroupX+g_SamplingGroupY*sx)/(sx*sy);
			
			Progress = "Progress: "+(progress1+progress2)+"%, ("+(g_SamplingGroupPos+1)+", "+s2+")";
			g_SamplingGroupY++;
			if (g_SamplingGroupY>=g_ReliefSizeY/g_SamplingGroupSize)
			{
				g_SamplingGroupY=0;	
				
				g_SamplingGroupPos++;
				if(g_SamplingGroupPos>=s2)
				{
					g_SamplingGroupPos=0;
					
					g_RunMode=0;	//End Progress
					Progress="Progress: 100%";
					Export_Now=true;
				}	
			}
				
		}
		
		renderer.material.SetVector ("g_Offset", Offset);
		
	
		Camera.main.pixelRect = new Rect (0, 0, g_ReliefSizeX, g_ReliefSizeY);
		// Reading before end of frame would capture an incomplete render.
		yield return new WaitForEndOfFrame ();
		g_ResultTex.ReadPixels (Camera.main.pixelRect, 0, 0);
		g_ResultTex.Apply ();
		if (ExportTempFiles) {
			// With _export_per_frame 32, passes 31, 63, ... write snapshots numbered 1, 2, ...
			if (_export_per_frame != 0 && Pass % _export_per_frame == _export_per_frame - 1) {
				var output = String.Format("{0}/{1}_{2:D07}.png", "_process_" + OuputFile, OuputFile, Pass / _export_per_frame + 1);
				System.IO.File.WriteAllBytes (output, g_ResultTex.EncodeToPNG ());
			}
		}
		Pass++;
		Busy=false;

	}
	
	IEnumerator Export ()
	{
		
		// An empty OuputFile falls back to a fixed default name.
		string str = OuputFile == string.Empty ? "_relaxed_cone_ouput" : "_relaxed_cone_" + OuputFile;
		string output = String.Format("{0}/result_{1}.png", "_output", str);
		// Waits one frame so the ChannelReorder material set in FixedUpdate has been drawn before
		// the read-back.
		yield return new WaitForEndOfFrame ();
		g_ResultTex.ReadPixels (Camera.main.pixelRect, 0, 0);
		g_ResultTex.Apply ();
		System.IO.File.WriteAllBytes (output, g_ResultTex.EncodeToPNG ());
	}
	
	void OnGUI ()
	{
		GUI.Box (new Rect (0, Screen.height-g_ReliefSizeY-25,256, 24), Progress+" : "+Pass);
	}
}
