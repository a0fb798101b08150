using UnityEngine;

/// <summary>
/// Axis-aligned box in Unity coordinates.
/// </summary>
public class AABB
{
    public readonly float MinX, MinY, MinZ, MaxX, MaxY, MaxZ;

    public AABB(float minX, float minY, float minZ, float maxX, float maxY, float maxZ)
    {
        MinX = minX;
        MinY = minY;
        MinZ = minZ;
        MaxX = maxX;
        MaxY = maxY;
        MaxZ = maxZ;
    }

    public AABB(Vector3 min, Vector3 max) : this(min.x, min.y, min.z, max.x, max.y, max.z)
    {
    }

    public Vector3 Center
    {
        get { return new Vector3((MinX + MaxX) * 0.5f, (MinY + MaxY) * 0.5f, (MinZ + MaxZ) * 0.5f); }
    }

    public Vector3 Size
    {
        get { return new Vector3(MaxX - MinX, MaxY - MinY, MaxZ - MinZ); }
    }

    public AABB Offset(float x, float y, float z)
    {
        return new AABB(MinX + x, MinY + y, MinZ + z, MaxX + x, MaxY + y, MaxZ + z);
    }

    /// <summary>
    /// The box stretched in the direction of the vector, as swept by a move.
    /// </summary>
    public AABB AddCoord(float x, float y, float z)
    {
        return new AABB(MinX + Mathf.Min(x, 0), MinY + Mathf.Min(y, 0), MinZ + Mathf.Min(z, 0),
            MaxX + Mathf.Max(x, 0), MaxY + Mathf.Max(y, 0), MaxZ + Mathf.Max(z, 0));
    }

    /// <summary>
    /// The box grown by the amounts on both sides of each axis.
    /// </summary>
    public AABB Expand(float x, float y, float z)
    {
        return new AABB(MinX - x, MinY - y, MinZ - z, MaxX + x, MaxY + y, MaxZ + z);
    }

    /// <summary>
    /// A box of the same size standing with its bottom centre on the position.
    /// </summary>
    public AABB TranslateEntityBB(Vector3 position)
    {
        float halfX = (MaxX - MinX) * 0.5f, halfZ = (MaxZ - MinZ) * 0.5f;
        return new AABB(position.x - halfX, position.y, position.z - halfZ,
            position.x + halfX, position.y + MaxY - MinY, position.z + halfZ);
    }

    public bool IntersectWith(AABB other)
    {
        return other.MaxX > MinX && other.MinX < MaxX && other.MaxY > MinY && other.MinY < MaxY &&
            other.MaxZ > MinZ && other.MinZ < MaxZ;
    }

    public bool IsVec3Inside(Vector3 v)
    {
        return v.x > MinX && v.x < MaxX && v.y > MinY && v.y < MaxY && v.z > MinZ && v.z < MaxZ;
    }

    /// <summary>
    /// How far the other box may move along x, up to dx, before it touches this box.
    /// </summary>
    public float CalculateXOffset(AABB other, float dx)
    {
        if (other.MaxY <= MinY || other.MinY >= MaxY || other.MaxZ <= MinZ || other.MinZ >= MaxZ)
        {
            return dx;
        }
        if (dx > 0 && other.MaxX <= MinX)
        {
            return Mathf.Min(dx, MinX - other.MaxX);
        }
        if (dx < 0 && other.MinX >= MaxX)
        {
            return Mathf.Max(dx, MaxX - other.MinX);
        }
        return dx;
    }

    public float CalculateYOffset(AABB other, float dy)
    {
        if (other.MaxX <= MinX || other.MinX >= MaxX || other.MaxZ <= MinZ || other.MinZ >= MaxZ)
        {
            return dy;
        }
        if (dy > 0 && other.MaxY <= MinY)
        {
            return Mathf.Min(dy, MinY - other.MaxY);
        }
        if (dy < 0 && other.MinY >= MaxY)
        {
            return Mathf.Max(dy, MaxY - other.MinY);
        }
        return dy;
    }

    public float CalculateZOffset(AABB other, float dz)
    {
        if (other.MaxX <= MinX || other.MinX >= MaxX || other.MaxY <= MinY || other.MinY >= MaxY)
        {
            return dz;
        }
        if (dz > 0 && other.MaxZ <= MinZ)
        {
            return Mathf.Min(dz, MinZ - other.MaxZ);
        }
        if (dz < 0 && other.MinZ >= MaxZ)
        {
            return Mathf.Max(dz, MaxZ - other.MinZ);
        }
        return dz;
    }

    public override string ToString()
    {
        return string.Format("[{0}, {1}, {2} - {3}, {4}, {5}]", MinX, MinY, MinZ, MaxX, MaxY, MaxZ);
    }
}
