using System;
using UnityEngine;

/// <summary>
/// A snapshot of terrain heights and paint weights that can be restored onto TerrainData.
/// </summary>
[Serializable]
public class TerrainDataHolder
{
	internal float[,] heightMap;

	internal float[,,] alphaMap;

	public void SaveData(TerrainData source)
	{
		heightMap = source.GetHeights(0, 0, source.heightmapWidth, source.heightmapHeight);
		alphaMap = source.GetAlphamaps(0, 0, source.alphamapWidth, source.alphamapHeight);
	}

	public void LoadData(TerrainData data)
	{
		// GetHeights returns rows equal to the heightmap resolution, so the row count is the
		// resolution to restore.
		data.heightmapResolution = heightMap.GetLength(0);
		data.SetHeights(0, 0, heightMap);
		data.alphamapResolution = alphaMap.GetLength(0);
		// If the number of paint layers changed since saving, extra layers are dropped or
		// zero-filled and each cell is renormalised.
		if (data.splatPrototypes.Length != alphaMap.GetLength(2))
		{
			float[,,] array = new float[alphaMap.GetLength(0), alphaMap.GetLength(1), data.splatPrototypes.Length];
			for (int i = 0; i < array.GetLength(0); i++)
			{
				for (int j = 0; j < array.GetLength(1); j++)
				{
					for (int k = 0; k < array.GetLength(2) && k < alphaMap.GetLength(2); k++)
					{
						array[i, j, k] = alphaMap[i, j, k];
					}
					MapEditorGUI.Normalize(i, j, 1, array);
				}
			}
			alphaMap = array;
		}
		data.SetAlphamaps(0, 0, alphaMap);
	}

	/// <summary>
	/// Removes paint layers whose weight never reaches 0.1 anywhere and remaps the splat
	/// prototypes, alpha maps and sound materials to match. Layer 0 is always kept. For example,
	/// with layers 0–3 where only layer 2 is used, layers 0 and 2 remain as the new 0 and 1.
	/// </summary>
	public void PruneSplatPalette(TerrainData data)
	{
		try
		{
			float num = 0.1f;
			bool[] array = new bool[alphaMap.GetLength(2)];
			array[0] = true;
			for (int i = 0; i < alphaMap.GetLength(0); i++)
			{
				for (int j = 0; j < alphaMap.GetLength(1); j++)
				{
					for (int k = 0; k < alphaMap.GetLength(2); k++)
					{
						if (alphaMap[i, j, k] >= num)
						{
							array[k] = true;
						}
					}
				}
			}
			int num2 = 0;
			System.Collections.Generic.List<int> list = new System.Collections.Generic.List<int>(array.Length);
			for (int l = 0; l < array.Length; l++)
			{
				if (array[l])
				{
					num2++;
					list.Add(l);
				}
			}
			int[] array2 = list.ToArray();
			SplatPrototype[] splatPrototypes = data.splatPrototypes;
			SplatPrototype[] array3 = new SplatPrototype[num2];
			for (int m = 0; m < num2; m++)
			{
				array3[m] = splatPrototypes[array2[m]];
			}
			float[,,] array4 = new float[alphaMap.GetLength(0), alphaMap.GetLength(1), num2];
			for (int n = 0; n < alphaMap.GetLength(0); n++)
			{
				for (int num3 = 0; num3 < alphaMap.GetLength(1); num3++)
				{
					for (int num4 = 0; num4 < num2; num4++)
					{
						array4[n, num3, num4] = alphaMap[n, num3, array2[num4]];
					}
				}
			}
			data.splatPrototypes = array3;
			data.SetAlphamaps(0, 0, array4);
			SurfaceType[] splatSoundMaterials = TerrainSurface.GetInstance().splatSoundMaterials;
			SurfaceType[] array5 = new SurfaceType[num2];
			for (int num5 = 0; num5 < num2; num5++)
			{
				array5[num5] = splatSoundMaterials[array2[num5]];
			}
			TerrainSurface.GetInstance().splatSoundMaterials = array5;
		}
		catch (Exception exception)
		{
			// Any failure is only logged, so the terrain may be left partly changed.
			UnityEngine.Debug.LogException(exception);
		}
	}
}
