/*
 * Builds a tire mesh each frame from a blob's ring of vertices. A fixed triangle and UV layout is
 * computed once in Start. Update fills in positions for two rings offset in z plus a center vertex
 * at each end, and places one edge object per pair of ring vertices. A WheelVisual with a
 * meshSource skips this and copies that source's mesh and edge transforms.
 */
using UnityEngine;

public class WheelVisual : MonoBehaviour {

	public Blob blob;
	public WheelVisual meshSource;
	public GameObject axisSphere;
	public GameObject[] edges;
	private Vector2[] uvs;
	private int[] triangles;

	void Start() {
		recalculateTrianglesAndUVs();
		// One edge object per two ring vertices; Update moves edge i to even ring vertex 2i.
		edges = new GameObject[blob.vertices.Count/2];
		for(var i=0; i < edges.Length;i++) {
			edges[i] = Instantiate(Resources.Load("TireEdge") as GameObject, transform);
		}
	}

	int nbLat = 2;

	public void recalculateTrianglesAndUVs() {
		// Index 0 is the front center, then nbLat rings of circlesInBody+1 vertices, whose last
		// entry repeats the first so u can reach 1, then the back center; with circlesInBody 16
		// that is 17*2+2 = 36.
		int nVert = (blob.circlesInBody+1)*nbLat+2;

		uvs = new Vector2[nVert];
		uvs[0] = Vector2.up;
		uvs[uvs.Length-1] = Vector2.zero;
		for(int lat=0;lat<nbLat;lat++)
			for(int lon=0;lon<=blob.circlesInBody;lon++)
				uvs[lon+lat*(blob.circlesInBody+1) + 1] = new Vector2((float)lon/blob.circlesInBody, 1f - (float)(lat+1)/(nbLat+1));

		int nbFaces = nVert*2*3;
		triangles = new int[nbFaces];
		int t = 0;
		// Front cap: a fan from center vertex 0 to consecutive vertices of the first ring.
		for(int i=0;i<blob.circlesInBody;i++)
		{
			triangles[t++] = (i+1);
			triangles[t++] = (i+2);
			triangles[t++] = 0;
		}
		// Joins ring lat to ring lat+1 with two triangles per segment; with nbLat 2 this runs
		// once.
		for (int lat = 0; lat < nbLat-1; lat++) {
			for (int lon = 0; lon < blob.circlesInBody; lon++) {
				int current = lon + lat * (blob.circlesInBody + 1) +1;
				int next = current + blob.circlesInBody + 1;

				triangles[t++] = current + 1;
				triangles[t++] = current;
				triangles[t++] = next + 1;
				triangles[t++] = current;
				triangles[t++] = next;
				triangles[t++] = next + 1;
			}
		}

		// Back cap: a fan from the last vertex to the second ring, walked backward so its winding
		// faces the opposite way.
		for(int i=0;i<blob.circlesInBody;i++)
		{
			triangles[t++] = nVert-1;
			triangles[t++] = nVert-(i+1)-1;
			triangles[t++] = nVert-(i+2)-1;
		}
	}

	void Update() {
		if (blob == null) {
			return;
		}

		if (axisSphere) {
			axisSphere.transform.position = transform.position;
		}

		// The copy shares the source's mesh, and this edges array must be at least as long as the
		// source's.
		if(meshSource) {
			transform.gameObject.GetComponent<MeshFilter>().mesh = meshSource.transform.gameObject.GetComponent<MeshFilter>().mesh;

			for(int i = 0; i < meshSource.edges.Length; i++) {
				edges[i].transform.localPosition = meshSource.edges[i].transform.localPosition;
				edges[i].transform.rotation = meshSource.edges[i].transform.rotation;
			}

			return;
		}

		var wheelBlobs = blob.vertices;

		Mesh mesh = transform.gameObject.GetComponent<MeshFilter>().mesh;
		mesh.Clear();

		int size = (blob.circlesInBody+1)*nbLat+2;

		Vector3[] vertices = new Vector3[size];

		vertices[0] = blob.centerVertex.transform.position;

		for(int lat = 0; lat < nbLat; lat++) {
			for (int lon = 0; lon <=blob.circlesInBody; lon++) {
				int vertexIndex = lon;
				if (vertexIndex >= blob.circlesInBody) {
					vertexIndex -= blob.circlesInBody;
				}
				if (vertexIndex < 0) {
					vertexIndex += blob.circlesInBody;
				}

				// With nbLat 2 the rings sit at z 0.5 and -0.5, and the net offset is (0.025 -
				// 0.15) times the vector to the center, moving each point outward by 12.5% of its
				// radius.
				float distanceToSide = Mathf.Pow(((nbLat-1) / 2f - lat), 2)/10;
				Vector3 directionToCenterVertex = blob.centerVertex.transform.position - wheelBlobs[vertexIndex].transform.position;

				vertices[lon + lat * (blob.circlesInBody + 1) + 1] = new Vector3(wheelBlobs[vertexIndex].transform.position.x, wheelBlobs[vertexIndex].transform.position.y, (nbLat-1)/2f - lat) + directionToCenterVertex * distanceToSide - directionToCenterVertex * 0.15f;

				// Only even ring vertices carry an edge, which is rotated to face the center
				// vertex.
				if(vertexIndex % 2 == 0) {
					edges[vertexIndex/2].transform.position = new Vector3(wheelBlobs[vertexIndex].transform.position.x, wheelBlobs[vertexIndex].transform.position.y, transform.position.z);
					edges[vertexIndex/2].transform.rotation = Quaternion.LookRotation(directionToCenterVertex);
				}
			}
		}

		vertices[vertices.Length-1] = blob.centerVertex.transform.position;

		mesh.vertices = vertices;
		mesh.uv = uvs;
		mesh.triangles = triangles;
		mesh.RecalculateNormals();
	}
}
