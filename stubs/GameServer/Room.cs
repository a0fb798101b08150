// Stand-in for the game server: a room, its players, votes and the block edits made in it.
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public class Room
    {
        public const short MaxUsers = 16;

        public int Id;
        public string Name;
        public string Password;
        public bool ReadOnly;
        public string OwnerKey;
        public string Token;
        public bool Uploaded;
        public int Entrances;
        public readonly List<Session> Players = new List<Session>();
        public readonly List<byte[]> Blocks = new List<byte[]>();
        private readonly Dictionary<string, int> _votes = new Dictionary<string, int>();

        public int Rating
        {
            get { return _votes.Values.Sum(); }
        }

        public bool HasPassword
        {
            get { return !string.IsNullOrEmpty(Password); }
        }

        // One vote a player: +1 like, -1 dislike; a new vote replaces the old one.
        public void Vote(string key, int vote)
        {
            _votes[key] = vote;
        }

        // A 12-byte block record; a later edit of the same block replaces the earlier one.
        public void SetBlock(byte[] record)
        {
            Blocks.RemoveAll(b => b.Take(10).SequenceEqual(record.Take(10)));
            Blocks.Add(record);
        }

        // The room record of a room list (ObjectCodec.DecodeRoomsPacket).
        public void Write(BEBinaryWriter w)
        {
            w.Write(Id);
            BufferUtils.writeStr(w, Name, true);
            w.Write((byte)(HasPassword ? 1 : 0));
            w.Write((short)Players.Count);
            w.Write(MaxUsers);
            w.Write(Entrances);
            w.Write(Rating);
            w.Write((byte)(ReadOnly ? 1 : 0));
        }
    }
}
