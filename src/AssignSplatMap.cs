/*
 * Paints the terrain's alphamap once at Start from its shape. For each alphamap cell it samples
 * height, normal and steepness at normalised coordinates and sets up to four layer weights: a
 * constant base, a low-ground weight, a flatness weight and height scaled by the normal's z. It
 * then divides them by their sum over the layers the terrain has and writes the whole map at
 * offset (0,0).
 */
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

public class AssignSplatMap : MonoBehaviour
{
    private void Start()
    {
		Terrain terrain 	= GetComponent <Terrain> ();
		
		TerrainData terrainData = terrain.terrainData;
        float[,,] splatmapData = new float[terrainData.alphamapWidth, terrainData.alphamapHeight, terrainData.alphamapLayers];

        for (int y = 0; y < terrainData.alphamapHeight; y++)
        {
            for (int x = 0; x < terrainData.alphamapWidth; x++)
            {
                float y_01 = (float)y / terrainData.alphamapHeight;
                float x_01 = (float)x / terrainData.alphamapWidth;
                float height = terrainData.GetHeight(Mathf.RoundToInt(y_01 * terrainData.heightmapHeight), Mathf.RoundToInt(x_01 * terrainData.heightmapWidth));
                Vector3 normal = terrainData.GetInterpolatedNormal(y_01, x_01);
                float steepness = terrainData.GetSteepness(y_01, x_01);
                // Four weights are worked out; a terrain with fewer layers keeps only its own.
                float[] splatWeights = new float[Mathf.Max(4, terrainData.alphamapLayers)];

                splatWeights[0] = 0.5f;
                splatWeights[1] = Mathf.Clamp01(terrainData.heightmapHeight - height);
                // For example, with a heightmapHeight of 513 the divisor is 102.6, so a steepness
                // of 10 degrees gives 100/102.6 ≈ 0.97 and a weight of about 0.03; steeper ground
                // clamps to 0.
                splatWeights[2] = 1.0f - Mathf.Clamp01(steepness * steepness / (terrainData.heightmapHeight / 5.0f));
                splatWeights[3] = height * Mathf.Clamp01(normal.z);

                // Dividing by this sum makes a cell's weights add up to 1 across the layers that
                // exist.
                float weight = splatWeights.Take(terrainData.alphamapLayers).Sum();
                for (int i = 0; i < terrainData.alphamapLayers; i++)
                {
                    splatWeights[i] /= weight;
                    splatmapData[x, y, i] = splatWeights[i];
                }
            }
        }
        terrainData.SetAlphamaps(0, 0, splatmapData);
    }
}
