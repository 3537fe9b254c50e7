// Stand-in for the Unity engine's Terrain, TerrainData and TreeInstance: holders of what the host sets. The ground
// is flat unless heights are given (normalised, [y, x], as Unity's SetHeights takes them); alphamaps keep what is set.
using System;

namespace UnityEngine
{
    public class Terrain : Behaviour
    {
        public TerrainData terrainData;
    }

    public struct TreeInstance
    {
        public Vector3 position;
    }

    public class TerrainData : Object
    {
        public Vector3 size;
        public int heightmapWidth, heightmapHeight, alphamapWidth, alphamapHeight, alphamapLayers;
        public float[,] heights;
        public TreeInstance[] treeInstances = new TreeInstance[0];
        float[,,] alphamaps;

        public float GetHeight(int x, int y)
        {
            if (heights == null) return 0f;
            return heights[Math.Clamp(y, 0, heights.GetLength(0) - 1), Math.Clamp(x, 0, heights.GetLength(1) - 1)] * size.y;
        }

        public Vector3 GetInterpolatedNormal(float x, float y)
        {
            if (heights == null) return Vector3.up;
            // This stub rounds to the nearest sample and takes a central difference there, while
            // Unity's GetInterpolatedNormal blends between neighbouring samples, so normals here
            // change in steps.
            int w = heights.GetLength(1), h = heights.GetLength(0), ix = (int)Math.Round(x * (w - 1)), iy = (int)Math.Round(y * (h - 1));
            float dx = (GetHeight(ix + 1, iy) - GetHeight(ix - 1, iy)) / (2f * size.x / Math.Max(w - 1, 1));
            float dz = (GetHeight(ix, iy + 1) - GetHeight(ix, iy - 1)) / (2f * size.z / Math.Max(h - 1, 1));
            return new Vector3(-dx, 1f, -dz).normalized;
        }

        public float GetSteepness(float x, float y) { return Mathf.Acos(GetInterpolatedNormal(x, y).y) * Mathf.Rad2Deg; }

        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            if (alphamaps == null) alphamaps = new float[alphamapHeight, alphamapWidth, alphamapLayers];
            for (int i = 0; i < map.GetLength(0); i++)
                for (int j = 0; j < map.GetLength(1); j++)
                    for (int k = 0; k < map.GetLength(2); k++) alphamaps[y + i, x + j, k] = map[i, j, k];
        }
    }
}
