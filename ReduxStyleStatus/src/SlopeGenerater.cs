/*
 * Builds a flat strip mesh for a route's elevation profile, with x following the sample index and
 * z giving the scaled height.
 */
using UnityEngine;

public class SlopeGenerater : MonoBehaviour {
	
	public CatmullRomSpline route;
	
	public float yLenghFactor;
	public float baseLengthFactor;
	public int skip = 1;
	
	
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	public void CreateSlopMesh()
	{
		MeshFilter mf = GetComponent<MeshFilter>();
		
		float[] elevations = route.elevations;
		
		float min = route.minElevation;
		float max = route.maxElevation;
		
		Mesh mesh = new Mesh();
		
		int vLength = elevations.Length;
		
		float lenFac = yLenghFactor * vLength;
		float baseLen = baseLengthFactor * vLength;
		
		Vector3[] vertices = new Vector3[vLength * 2];
		Vector2[] uv = new Vector2[vLength * 2];
		int[] triangles = new int[ 6 * (vLength - 1)];
		
		// Every skip-th sample becomes a bottom vertex at z 0 and a top vertex at an odd index,
		// which PointerAdjustScript reads. Each sample after the first adds two triangles joining
		// it to the previous pair.
		for (int i = 0; i < elevations.Length; )
		{
			int ci = i / skip;
			
			vertices[ci * 2] = new Vector3(i, 0, 0);
			uv[ci * 2] = new Vector2((i/elevations.Length), 0);
				
			// With min 100, max 300, elevation 200 and lenFac 50, h is 25 plus baseLen.
			float h = (elevations[i] - min) / ( max - min)* lenFac + baseLen;
			vertices[ci * 2 + 1] = new Vector3(i, 0, h);
			
			uv[ci * 2 + 1] = new Vector2((i/elevations.Length),1);
				
			if ( ci > 0 )
			{
				triangles[ci * 6 - 6] = ci * 2 - 2;
				triangles[ci * 6 - 5] = ci * 2 - 1;
				triangles[ci * 6 - 4] = ci * 2 + 1;
				
				triangles[ci * 6 - 3] = ci * 2 + 1;
				triangles[ci * 6 - 2] = ci * 2 ;
				triangles[ci * 6 - 1] = ci * 2 - 2;
			}
			
			i += skip;
		}
		
		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mesh.uv = uv;
		
		mf.mesh = mesh;
	}
	
	
}
