// Stand-in for UnityEngine: Mesh (keeps the geometry set on it; bounds and normals are computed).
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];
        public Vector2[] uv2 = new Vector2[0];
        public Color[] colors = new Color[0];
        /// <summary>
        /// Kept as a separate array from colors, unlike Unity, where colors and colors32 are two
        /// views of the same vertex colours.
        /// </summary>
        public Color32[] colors32 = new Color32[0];
        public Vector3[] normals = new Vector3[0];
        public Bounds bounds;

        public Vector3[] vertices
        {
            // Hands out the stored array itself, so writing into it changes the mesh in place,
            // unlike Unity, which returns a copy that must be assigned back.
            get { return _vertices; }
            set
            {
                _vertices = value ?? new Vector3[0];
                RecalculateBounds();
            }
        }

        public int vertexCount => _vertices.Length;

        public void Clear()
        {
            _vertices = new Vector3[0];
            triangles = new int[0];
            uv = uv2 = new Vector2[0];
            colors = new Color[0];
            colors32 = new Color32[0];
            normals = new Vector3[0];
            bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            var b = new Bounds(_vertices[0], Vector3.zero);
            foreach (Vector3 v in _vertices)
                b.Encapsulate(v);
            bounds = b;
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                Vector3 a = _vertices[triangles[i]], b = _vertices[triangles[i + 1]], c = _vertices[triangles[i + 2]];
                Vector3 f = Vector3.Cross(b - a, c - a);
                n[triangles[i]] += f;
                n[triangles[i + 1]] += f;
                n[triangles[i + 2]] += f;
            }
            for (int i = 0; i < n.Length; i++)
                n[i] = n[i].normalized;
            normals = n;
        }
    }
}
