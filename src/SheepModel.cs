/*
 * Swaps the skinned mesh between the original mesh and ShavedMesh. Awake caches the original mesh.
 * The IsShaved setter reassigns sharedMesh on every call, even when the value does not change.
 */
using UnityEngine;

public class SheepModel : ImportedModel
{
    bool _isShaved;

    SkinnedMeshRenderer _renderer;

    [SerializeField]
    private Mesh ShavedMesh;
    Mesh _originalMesh;

    public SheepModel()
    {
    }

    protected override void Awake()
    {
        base.Awake();

        _renderer = RenderersContainer.GetComponentInChildren<SkinnedMeshRenderer>();

        _isShaved = false;
        _originalMesh = _renderer.sharedMesh;
    }

    public bool IsShaved
    {
        get { return _isShaved; }
        set
        {
            Mesh mesh = value ? ShavedMesh : _originalMesh;
            _renderer.sharedMesh = mesh;
            _isShaved = value;
        }
    }
}
