// Stand-in for UnityEngine: Renderer, MeshRenderer, SkinnedMeshRenderer, MeshFilter (holders; nothing is drawn).
namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private Material[] _materials = new Material[0];
        private bool _instanced;
        public bool enabled = true;

        public Material sharedMaterial
        {
            get { return _materials.Length > 0 ? _materials[0] : null; }
            set
            {
                _materials = new[] { value };
                _instanced = false;
            }
        }

        public Material[] sharedMaterials { get { return _materials; } set { _materials = value ?? new Material[0]; } }

        public Material material
        {
            get
            {
                if (!_instanced && _materials.Length > 0 && _materials[0] != null)
                {
                    _materials[0] = new Material(_materials[0]) { name = _materials[0].name + " (Instance)" };
                    _instanced = true;
                }
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                _instanced = true;
            }
        }

        public virtual Bounds bounds
        {
            get
            {
                Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh == null)
                    return new Bounds(transform.position, Vector3.zero);
                Bounds local = mesh.bounds;
                var b = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(new Vector3(
                        (i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z)));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;

        public void BakeMesh(Mesh mesh)
        {
            mesh.Clear();
            if (sharedMesh == null)
                return;
            mesh.vertices = (Vector3[])sharedMesh.vertices.Clone();
            mesh.triangles = (int[])sharedMesh.triangles.Clone();
            mesh.uv = (Vector2[])sharedMesh.uv.Clone();
            mesh.normals = (Vector3[])sharedMesh.normals.Clone();
            mesh.colors32 = (Color32[])sharedMesh.colors32.Clone();
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;

        public Mesh mesh
        {
            get { return sharedMesh ?? (sharedMesh = new Mesh()); }
            set { sharedMesh = value; }
        }
    }
}
