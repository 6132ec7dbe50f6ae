/*
 * Copies a terrain's heights and splat weights out of and back into a TerrainData. SaveData takes
 * the full arrays; LoadData restores resolutions from their sizes and, when the terrain's splat
 * prototype count differs from the saved layer count, copies the shared layers into an array sized
 * for the prototypes. PruneSplatPalette drops unused layers and keeps prototypes, alpha map and
 * TerrainSurface sound materials aligned index for index.
 */
using System;
using UnityEngine;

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
		if (data.splatPrototypes.Length != alphaMap.GetLength(2))
		{
			float[,,] array = new float[alphaMap.GetLength(0), alphaMap.GetLength(1), data.splatPrototypes.Length];
			for (int i = 0; i < array.GetLength(0); i++)
			{
				for (int j = 0; j < array.GetLength(1); j++)
				{
					// Copies only layers present in both; with fewer saved layers the extra ones
					// stay 0, with more the surplus is dropped.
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

	public void PruneSplatPalette(TerrainData data)
	{
		try
		{
			float usedThreshold = 0.1f;
			bool[] layerUsed = new bool[alphaMap.GetLength(2)];
			// Layer 0 is always kept, so at least one layer survives.
			layerUsed[0] = true;
			for (int i = 0; i < alphaMap.GetLength(0); i++)
			{
				for (int j = 0; j < alphaMap.GetLength(1); j++)
				{
					for (int k = 0; k < alphaMap.GetLength(2); k++)
					{
						// A layer counts as used if any cell weights it at 0.1 or more; a layer
						// below that everywhere is dropped along with its weights.
						if (alphaMap[i, j, k] >= usedThreshold)
						{
							layerUsed[k] = true;
						}
					}
				}
			}
			int keptCount = 0;
			System.Collections.Generic.List<int> keptLayerList = new System.Collections.Generic.List<int>(layerUsed.Length);
			for (int l = 0; l < layerUsed.Length; l++)
			{
				if (layerUsed[l])
				{
					keptCount++;
					keptLayerList.Add(l);
				}
			}
			// Maps each new layer index to its old one; e.g. used flags true, false, true give 0,
			// 2.
			int[] keptLayers = keptLayerList.ToArray();
			SplatPrototype[] splatPrototypes = data.splatPrototypes;
			SplatPrototype[] newPrototypes = new SplatPrototype[keptCount];
			for (int m = 0; m < keptCount; m++)
			{
				newPrototypes[m] = splatPrototypes[keptLayers[m]];
			}
			float[,,] newAlphaMap = new float[alphaMap.GetLength(0), alphaMap.GetLength(1), keptCount];
			for (int i = 0; i < alphaMap.GetLength(0); i++)
			{
				for (int j = 0; j < alphaMap.GetLength(1); j++)
				{
					for (int layer = 0; layer < keptCount; layer++)
					{
						newAlphaMap[i, j, layer] = alphaMap[i, j, keptLayers[layer]];
					}
				}
			}
			data.splatPrototypes = newPrototypes;
			data.SetAlphamaps(0, 0, newAlphaMap);
			// Sound materials are remapped with the same indices; any exception is logged rather
			// than rethrown, and changes already made to data stay in place.
			SurfaceType[] splatSoundMaterials = TerrainSurface.GetInstance().splatSoundMaterials;
			SurfaceType[] newSoundMaterials = new SurfaceType[keptCount];
			for (int i = 0; i < keptCount; i++)
			{
				newSoundMaterials[i] = splatSoundMaterials[keptLayers[i]];
			}
			TerrainSurface.GetInstance().splatSoundMaterials = newSoundMaterials;
		}
		catch (Exception exception)
		{
			UnityEngine.Debug.LogException(exception);
		}
	}
}
