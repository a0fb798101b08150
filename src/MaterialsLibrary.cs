using UnityEngine;
 
public class MaterialsLibrary : MonoBehaviour
{
	#region Static

	public static MaterialsLibrary Instance { get; private set; }

	#endregion

	#region Fields

	public Material[] Cat;
	public Material[] Horse;
	public Material[] Turkey;
    public Material[] Chicken;
    public Material[] Chick;
    public Material[] Pig;
    public Material[] Dog;
    public Material[] Cow;
    public Material[] Sheep;
    public Material[] Wolf;
    public Material[] Zombie;
    public Material[] Spider;
    public Material[] PumpkinHead;

	#endregion

	#region Methods

	/// <summary>
	/// The first instance wins; a later one leaves Instance untouched, also when it is destroyed.
	/// </summary>
	private void Awake()
	{
        if (Instance == null)
		    Instance = this;
	}

	private void OnDestroy()
	{
		if (Instance == this)
			Instance = null;
	}

	#endregion
}
