using UnityEngine;

public class BottomItemLoader : MonoBehaviour
{
    private Loader _loader;

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="BottomItemLoader"/> is enabled.
    /// </summary>
    /// <value>
    ///   <c>true</c> if enabled; otherwise, <c>false</c>.
    /// </value>
    public bool Enabled
    {
        get { return gameObject.activeSelf; }
        // Activates the object first, then syncs the loader. A loader that is already on is left
        // alone when enabling, so its Enabled setter is not called again.
        set
        {
            gameObject.SetActive(value);
            if (_loader == null) return;
            if (_loader.Enabled && value) return;
            _loader.Enabled = value;
        }
    }

    /// <summary>
    /// Awakes this instance.
    /// </summary>
    private void Awake()
    {
        // Resolved in Awake so the Enabled setter can use it even before Start runs.
        _loader = transform.GetComponentInChildren<Loader>();
    }

    /// <summary>
    /// Starts this instance.
    /// </summary>
    void Start()
    {
        // Throws if no Loader exists among the children.
        _loader.Enabled = true;
    }
}
