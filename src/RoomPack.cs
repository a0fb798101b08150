/*
 * Describes one room as the server lists it. Equality and the default ordering use only Name, and
 * the nested comparers sort by entrances, rating or user count.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// A packet, which holds all information about a room
/// It is sent in packets of a certain size, so it cna be used even in underperforming devices(like phone)
/// </summary>
public class RoomPack : IComparable<RoomPack>
{
    public RoomPack() { }

    public int EntrancesNumber { get; set; }

    public bool HasPassword { get; set; }

    public int Id { get; set; }

    public short MaxUserCount { get; set; }

    public string Name { get; set; }

    public string Password { get; set; }

    public int Rating { get; set; }

    public short UserCount { get; set; }

    public bool IsReadOnly { get; set; }

    /// <summary>
    /// Compare rooms by Name.
    /// </summary>
    public int CompareTo(RoomPack o)
    {
        // A null other sorts this room after it; names compare with string.Compare, which is
        // culture-sensitive and case-sensitive, unlike the nested comparers.
        if (o == null) return 1;
        if (this == null) return -1;
        return string.Compare(Name, o.Name);
    }

    public override bool Equals(object obj)
    {
        if (obj == null || !(obj is RoomPack))
            return false;
        RoomPack that = (RoomPack)obj;
        // Rooms with the same Name are equal whatever their Id or counts, and two null names are
        // equal; GetHashCode follows the same rule, so hashed collections agree.
        return (Name == null && that.Name == null) || (Name != null && Name.Equals(that.Name));
    }

    public override int GetHashCode()
    {
        return Name == null ? 0 : Name.GetHashCode();
    }

    public class RoomComparatorByEntranceCount : IComparer<RoomPack>
    {
        public int Compare(RoomPack o1, RoomPack o2)
        {
            // The higher entrance count comes first; ties fall back to the name, ignoring case, so
            // "alpha" comes before "Beta".
            if (o1.EntrancesNumber > o2.EntrancesNumber) return -1;
            else if (o1.EntrancesNumber < o2.EntrancesNumber) return 1;
            return string.Compare(o1.Name, o2.Name, StringComparison.OrdinalIgnoreCase);
        }
    }

    public class RoomComparatorByRaiting : IComparer<RoomPack>
    {
        public int Compare(RoomPack o1, RoomPack o2)
        {
            // The same descending rule on Rating, so 5 comes before 3.
            if (o1.Rating > o2.Rating) return -1;
            else if (o1.Rating < o2.Rating) return 1;
            return string.Compare(o1.Name, o2.Name, StringComparison.OrdinalIgnoreCase);
        }
    }

    public class RoomComparatorByUsers : IComparer<RoomPack>
    {
        public int Compare(RoomPack o1, RoomPack o2)
        {
            if (o1.UserCount > o2.UserCount) return -1;
            else if (o1.UserCount < o2.UserCount) return 1;
            return string.Compare(o1.Name, o2.Name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
