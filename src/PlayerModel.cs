using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's model in first person: no body to draw, only the hand with the current item, which
/// the HUD shows.
/// </summary>
public class PlayerModel : ModelBase
{
    public ItemGO ItemGo { get; set; }

    public override Material Skin { get; set; }

    public override IEnumerable<Tuple<Transform, Mesh>> Mesh
    {
        get { return new List<Tuple<Transform, Mesh>>(); }
    }
}
