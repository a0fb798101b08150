using System;
using System.Collections.Generic;
using System.Linq;
using static Assets.Scripts.Enums.LangResources;
using UnityEngine;

public class Multiplayer : Client
{
    public readonly Dictionary<int, PlayerInfo> Enemies = new Dictionary<int, PlayerInfo>();

    private readonly List<BlockInfo> _blocks = new List<BlockInfo>();

    private readonly List<RoomPack> _roomsSearch = new List<RoomPack>();
    private readonly List<RoomPack> _roomsByPlayerNumber = new List<RoomPack>();
    private readonly List<RoomPack> _roomsByRating = new List<RoomPack>();
    private readonly List<RoomPack> _roomsReadOnly = new List<RoomPack>();

    private int _getBlockPacketCount;
    private int _receivedRoomByPlayerNumberPackets;
    private int _receivedRoomReadOnlyPackets;
    private int _receivedRoomByRatingPackets;
    private int _receivedRoomSearchPackets;
    private string _name;
    private short _skin;
    private string _clientVersion;
    private string _deviceId;

    private string _joinedRoomPass;

    private bool _reconnecting;

    private Multiplayer()
    {
        PlayerId = -1;
    }

    static Multiplayer()
    {
        if (Instance == null)
        {
            Instance = new Multiplayer();
        }
    }

    public event Action<int> LoginOk;
    public event Action<sbyte, string> LoginFail;
    public event Action CheckVersionOk;
    public event Action<sbyte, string> CheckVersionFail;

    public event Action<RoomType, List<RoomPack>> RoomListed;
    public event Action<List<RoomPack>> SearchRoomListed;

    public event Action RoomJoined;
    public event Action<sbyte, string> RoomJoinFailed;

    public event Action<string> CreateRoomOk;
    public event Action<sbyte> CreateRoomFailed;

    public event Action<string> ChatMsgReceived;

    public event Action<List<PlayerInfo>> PlayersListReceived;

    public event Action<MultiplayerCamera> EnemyMoved;
    public event Action<PlayerAction> EnemyActioned;

    public event Action<PlayerInfo> PlayerJoinedRoom;
    public event Action<int> PlayerLeftRoom;

    public event Action PlayerMovedResponse;

    public event Action<List<BlockInfo>> ModifiedBlocks;
    public event Action<BlockInfo> ModifiedBlock;

    public event Action ConnectionLost;
    public event Action<String> PopupMessage;
    public event Action GraphicsInitializedResponse;

    public static Multiplayer Instance { get; private set; }

    public int PlayerId { get; private set; }
    public string JoinedRoomName { get; private set; }

    public bool IsReadOnly { get; private set; }
    public bool IsOwner { get; private set; }

    public bool GraphicsInnited { get; private set; }

    public override bool Connect(string host, int port = 12530, int recvTimeout = 2000)
    {
        // A new link has no reconnection login pending, even when the last link was cut while one
        // was, or that login failed.
        _reconnecting = false;
        LoginOk -= OnReconnectionLoginOk;
        try
        {
            return base.Connect(host, port, recvTimeout);
        }
        catch (TcpSocketException)
        {
            DoLoginFail(-100, null);
            return false;
        }
    }

    public override void Disconnect()
    {
        Enemies.Clear();
        base.Disconnect();
        GraphicsInnited = false;

        RoomJoined -= OnReconnectionRoomJoined;
        LoginOk -= OnReconnectionLoginOk;
    }

    public override void HardDisconnect()
    {
        Enemies.Clear();
        base.HardDisconnect();
        GraphicsInnited = false;

        RoomJoined -= OnReconnectionRoomJoined;
        LoginOk -= OnReconnectionLoginOk;
    }

    public void CheckVersion(string marketName, int clientBuildVersion)
    {
        ClientGameEvent e = EventFactory.CheckVersion(marketName, clientBuildVersion);
        Send(e);
    }

    public void Login(string name, short skin, string clientVersion, string deviceId)
    {
        _name = name;
        _skin = skin;
        _clientVersion = clientVersion;
        _deviceId = deviceId;
        Login();
    }

    private void Login()
    {
        string systemOs = SystemInfo.operatingSystem;

#if UNITY_IOS
        systemOs = "IPHONE";
#endif

        ClientGameEvent e = EventFactory.Login(_name, _skin, _clientVersion, _deviceId, SystemInfo.deviceModel, systemOs,
            string.Format("Unity {0}", 8));
        Send(e);
    }

    public void ListRooms(RoomType type, int fromIndex)
    {
        if (PlayerId == -1)
        {
            throw new InvalidOperationException();
        }

        ClientGameEvent e = EventFactory.RoomList(PlayerId, (byte) type, fromIndex);
        Send(e);
    }

    public void JoinRoom(string roomName, string password)
    {
        JoinedRoomName = roomName;
        _joinedRoomPass = password;
        JoinRoom();
    }

    private void JoinRoom()
    {
        if (PlayerId == -1)
        {
            throw new InvalidOperationException();
        }

        ClientGameEvent e = EventFactory.JoinRoom(PlayerId, JoinedRoomName, _joinedRoomPass);
        Send(e);
    }

    public void SendChatMessage(string message)
    {
        if (PlayerId == -1)
        {
            throw new InvalidOperationException();
        }

        ClientGameEvent e = EventFactory.Chat(PlayerId, message);
        Send(e);
    }

    public void GraphicsInitialized(Vector3 at, Vector3 eye, Vector3 up)
    {
        if (PlayerId == -1)
        {
            throw new InvalidOperationException();
        }

        ClientGameEvent e = EventFactory.GraphicsInited(PlayerId, at, eye, up);
        Send(e);
        GraphicsInnited = true;
    }

    public void MyLocationChanged(Vector3 at, Vector3 eye)
    {
        if (PlayerId == -1)
        {
            throw new InvalidOperationException();
        }

        ClientGameEvent e = EventFactory.Move(PlayerId, at, eye, Vector3.up);
        Send(e);
    }

    public void ActionPerform(ActionType actionType)
    {
        if (PlayerId == -1)
        {
            throw new InvalidOperationException();
        }

        ClientGameEvent e = EventFactory.Action(PlayerId, (byte) actionType);
        Send(e);
    }

    public void SetBlock(Vector3i cursorPosition, byte blockId, byte prevBlockId, byte blockData, byte prevBlockData)
    {
        if (PlayerId == -1)
        {
            throw new InvalidOperationException();
        }

        var localPosition = Chunklet.ToLocalPosition(cursorPosition);
        localPosition.y = cursorPosition.y;
        Vector3i chunkletPosition = Chunklet.ToChunkletPosition(cursorPosition);

        ClientGameEvent e = EventFactory.BlockType(PlayerId,
            localPosition.x,
            localPosition.y,
            localPosition.z,
            chunkletPosition.x,
            chunkletPosition.z,
            blockId,
            prevBlockId,
            blockData,
            prevBlockData);
        Send(e);
    }

    public void RoomSearch(string searchText, int fromIndex)
    {
        if (PlayerId == -1)
        {
            throw new InvalidOperationException();
        }

        Send(EventFactory.RoomSearch(PlayerId, searchText, fromIndex));
    }

    public void CreateRoom(string roomName, string password, bool isReadOnly)
    {
        if (PlayerId == -1)
        {
            throw new InvalidOperationException();
        }

        IsReadOnly = isReadOnly;
        IsOwner = true;
        JoinedRoomName = roomName;
        _joinedRoomPass = password;
        Send(EventFactory.CreateRoom(PlayerId, roomName, password, isReadOnly));
    }

    public void Like()
    {
        if (PlayerId == -1)
        {
            throw new InvalidOperationException();
        }

        Send(EventFactory.Like(PlayerId));
    }

    public void Dislike()
    {
        if (PlayerId == -1)
        {
            throw new InvalidOperationException();
        }

        Send(EventFactory.Dislike(PlayerId));
    }

    public void ReportAbuse(int enemyId, string abuseText)
    {
        if (PlayerId == -1)
        {
            throw new InvalidOperationException();
        }

        Send(EventFactory.ReportAbuse(PlayerId, enemyId, abuseText));
    }

    private void DoLoginOk(int playerId)
    {
        if (LoginOk != null) LoginOk(playerId);
    }

    private void DoLoginFail(sbyte errorId, string message)
    {
        if (LoginFail != null) LoginFail(errorId, message);
    }

    private void DoCheckVersionOk()
    {
        if (CheckVersionOk != null) CheckVersionOk();
    }

    private void DoCheckVersionFail(sbyte errorId, string clientMessage)
    {
        if (CheckVersionFail != null) CheckVersionFail(errorId, clientMessage);
    }


    private void DoRoomListed(RoomType type, List<RoomPack> rooms)
    {
        switch (type)
        {
            case RoomType.RoomsByPlayerNumber:
            case RoomType.RoomsByRating:
            case RoomType.RoomsReadOnly:
                if (RoomListed != null) RoomListed(type, rooms);
                break;
            case RoomType.RoomsSearch:
                if (SearchRoomListed != null) SearchRoomListed(rooms);
                break;
            default:
                throw new ArgumentOutOfRangeException("type");
        }
    }

    private void DoRoomJoined()
    {
        if (RoomJoined != null) RoomJoined();
    }

    private void DoRoomJoinFailed(sbyte error, string message)
    {
        if (RoomJoinFailed != null) RoomJoinFailed(error, message);
    }

    protected virtual void DoCreateRoomOk(string uploadToken)
    {
        if (CreateRoomOk != null) CreateRoomOk(uploadToken);
    }

    protected virtual void DoCreateRoomFailed(sbyte error)
    {
        if (CreateRoomFailed != null) CreateRoomFailed(error);
    }

    private void OnChatMsgReceived(string msg)
    {
        if (ChatMsgReceived != null) ChatMsgReceived(msg);
    }

    private void DoPlayersListReceived(List<PlayerInfo> players)
    {
        if (PlayersListReceived != null) PlayersListReceived(players);
    }

    private void DoEnemyMoved(MultiplayerCamera position)
    {
        if (EnemyMoved != null) EnemyMoved(position);
    }

    public void OnPlayerActioned(PlayerAction enemyAction)
    {
        if (EnemyActioned != null) EnemyActioned(enemyAction);
    }

    private void DoPlayerJoinedRoom(PlayerInfo player)
    {
        if (PlayerJoinedRoom != null) PlayerJoinedRoom(player);
    }

    private void DoPlayerLeftRoom(int playerId)
    {
        if (PlayerLeftRoom != null) PlayerLeftRoom(playerId);
    }

    public void OnPlayerMovedResponse()
    {
        if (PlayerMovedResponse != null) PlayerMovedResponse();
    }

    private void RoomListResponse(RoomlistEvent e)
    {
        RoomsPacket roompack = e.GetRoomsPacket();
        switch (roompack.sortType)
        {
            case RoomlistRequest.ROOMLIST_SEARCH_RESULT:
                _roomsSearch.AddRange(roompack.rooms);
                _receivedRoomSearchPackets++;
                if (_receivedRoomSearchPackets == roompack.packetCount || roompack.packetCount == 0)
                    _receivedRoomSearchPackets = 0;
                break;
            case RoomlistRequest.ROOMLIST_TYPE_ACTIVE_PLAYERS:
                _roomsByPlayerNumber.AddRange(roompack.rooms);
                _receivedRoomByPlayerNumberPackets++;
                if (_receivedRoomByPlayerNumberPackets == roompack.packetCount || roompack.packetCount == 0)
                    _receivedRoomByPlayerNumberPackets = 0;
                break;
            case RoomlistRequest.ROOMLIST_TYPE_READONLY:
                _roomsReadOnly.AddRange(roompack.rooms);
                _receivedRoomReadOnlyPackets++;
                if (_receivedRoomReadOnlyPackets == roompack.packetCount || roompack.packetCount == 0)
                    _receivedRoomReadOnlyPackets = 0;
                break;
            case RoomlistRequest.ROOMLIST_TYPE_RATING:
                _roomsByRating.AddRange(roompack.rooms);
                _receivedRoomByRatingPackets++;
                if (_receivedRoomByRatingPackets == roompack.packetCount || roompack.packetCount == 0)
                    _receivedRoomByRatingPackets = 0;
                break;
        }

        if (_receivedRoomSearchPackets == 0 && _receivedRoomReadOnlyPackets == 0
            && _receivedRoomByPlayerNumberPackets == 0 && _receivedRoomByRatingPackets == 0)
        {
            DoRoomListed(RoomType.RoomsSearch, _roomsSearch);
            _roomsSearch.Clear();

            if (_roomsReadOnly.Count > 0)
            {
                _roomsReadOnly.Sort(new RoomPack.RoomComparatorByEntranceCount());
                DoRoomListed(RoomType.RoomsReadOnly, _roomsReadOnly);
                _roomsReadOnly.Clear();
            }
            if (_roomsByPlayerNumber.Count > 0)
            {
                _roomsByPlayerNumber.Sort(new RoomPack.RoomComparatorByUsers());
                DoRoomListed(RoomType.RoomsByPlayerNumber, _roomsByPlayerNumber);
                _roomsByPlayerNumber.Clear();
            }
            if (_roomsByRating.Count > 0)
            {
                _roomsByRating.Sort(new RoomPack.RoomComparatorByRaiting());
                DoRoomListed(RoomType.RoomsByRating, _roomsByRating);
                _roomsByRating.Clear();
            }
        }
    }

    private void DoModifiedBlocks(List<BlockInfo> blocks)
    {
        if (ModifiedBlocks != null) ModifiedBlocks(blocks);
    }

    private void DoModifiedBlock(BlockInfo block)
    {
        if (ModifiedBlock != null) ModifiedBlock(block);
    }

    private void OnConnectionLost()
    {
        LoginOk -= OnReconnectionLoginOk;
        RoomJoined -= OnReconnectionRoomJoined;

        if (ConnectionLost != null) ConnectionLost();
    }

    private void OnPopupMessage(string message)
    {
        if (PopupMessage != null) PopupMessage(message);
    }

    private void OnGraphicsInitializedResponse()
    {
        if (GraphicsInitializedResponse != null) GraphicsInitializedResponse();
    }

    protected override void OnReceived(ClientGameEvent e)
    {
        base.OnReceived(e);
        switch (e.EventType)
        {
            case NetworkUserEvent.CheckVersionResponse:
                {
                    var ev = (CheckVersionResponseEvent) e;
                    if (e.GetError() == 0)
                    {
                        DoCheckVersionOk();
                    }
                    else
                    {
                        string message = ev.getClientMessage();
                        sbyte errorCode = e.GetError();
                        DoCheckVersionFail(errorCode, message);
                    }
                }
                break;
            case NetworkUserEvent.LoginResponse:
                {
                    var ev = (LoginResponseEvent)e;
                    if (e.GetError() == 0)
                    {
                        PlayerId = ev.LoginId;

                        if(ev.PlayerName != OptionsStorage.PlayerName)
                        {
                            OptionsStorage.SetPlayerName(ev.PlayerName);
                        }
                        DoLoginOk(PlayerId);
                    }
                    else
                    {
                        DoLoginFail(e.GetError(), ev.Message);
                    }
                }
                break;
            case NetworkUserEvent.RoomListResponse:
                RoomListResponse((RoomlistEvent) e);
                break;

            case NetworkUserEvent.JoinRoomResponse:
                if (e.GetError() == 0)
                {
                    var ev = (JoinRoomResponseEvent) e;
                    IsReadOnly = ev.IsReadOnly;
                    IsOwner = ev.IsOwner;
                    DoRoomJoined();
                }
                else
                {
                    DoRoomJoinFailed(e.GetError(), ((JoinRoomResponseEvent) e).Message);
                }
                break;

            case NetworkUserEvent.ChatEvent:
                OnChatMsgReceived(((ChatEvent) e).getChatMessage());
                break;
            case NetworkUserEvent.PlayersListResponse:
                List<PlayerInfo> players = ((PlayersInfoEvent) e).PlayersInfo;
                RefreshEnemies(players);
                DoPlayersListReceived(players);
                break;

            case NetworkUserEvent.PlayerMoved:
                MultiplayerCamera position = ((PlayerMoveEvent) e).getCamera();
                if (Enemies.ContainsKey(position.playerId))
                {
                    Enemies[position.playerId].Camera = position;
                }
                DoEnemyMoved(position);
                break;

            case NetworkUserEvent.PlayerAction:
                PlayerAction enemyAction = ((PlayerActionEvent) e).getPlayerAction();
                OnPlayerActioned(enemyAction);
                break;

            case NetworkUserEvent.PlayerJoinedRoom:
                var joinedRoomEvent = (PlayerJoinedRoomEvent) e;
                if (!Enemies.ContainsKey(joinedRoomEvent.Player.Id))
                {
                    Enemies.Add(joinedRoomEvent.Player.Id, joinedRoomEvent.Player);
                }
                DoPlayerJoinedRoom(joinedRoomEvent.Player);
                break;

            case NetworkUserEvent.PlayerDisconnected:
                Enemies.Remove(((PlayerDisconnectedEvent)e).getEnemyId());
                DoPlayerLeftRoom(((PlayerDisconnectedEvent)e).getEnemyId());
                break;
            case NetworkUserEvent.CreateRoomResponse:
                if (e.GetError() == 0)
                {
                    DoCreateRoomOk(((CreateRoomResponseEvent) e).getUploadToken());
                }
                else
                {
                    DoCreateRoomFailed(e.GetError());
                }
                break;
            case NetworkUserEvent.ModifiedBlocksResponse:
                GetModifiedBlocks((ModifiedBlocksEvent) e);
                break;
            case NetworkUserEvent.SetBlockTypeResponse:
                DoModifiedBlock(((SetBlockTypeEvent) e).BlockInfo);
                break;
            case NetworkUserEvent.PlayerMovedResponse:
                OnPlayerMovedResponse();
                break;
            case NetworkUserEvent.ServerPopupMessage:
                var popupMessageEvent = e as PopupMessageEvent;
                if (popupMessageEvent != null)
                    OnPopupMessage(popupMessageEvent.Message);
                break;
            case NetworkUserEvent.GraphicsInitializedResponse:
                OnGraphicsInitializedResponse();
                break;
        }
    }

    protected override void WorkerOnConnectionLost()
    {
        OnConnectionLost();
    }

    protected override void WorkerOnReconnected()
    {
        if (_reconnecting)
        {
            return;
        }

        _reconnecting = true;

        foreach (int key in Enemies.Keys.ToList())
        {
            Enemies.Remove(key);
            DoPlayerLeftRoom(key);
        }

        Logger.LogError(Logger.LogComponents.Network, "LoginOk += OnReconnectionLoginOk");
        LoginOk += OnReconnectionLoginOk;

        Login();
    }

    private void OnReconnectionLoginOk(int playerId)
    {
        _reconnecting = false;
        Logger.LogError(Logger.LogComponents.Network, "LoginOk -= OnReconnectionLoginOk");
        LoginOk -= OnReconnectionLoginOk;

        Logger.LogError(Logger.LogComponents.Network, "RoomJoined += OnReconnectionRoomJoined");
        RoomJoined += OnReconnectionRoomJoined;

        PlayerId = playerId;
        JoinRoom();
    }

    private void OnReconnectionRoomJoined()
    {
        Logger.LogError(Logger.LogComponents.Network, "RoomJoined -= OnReconnectionRoomJoined");
        RoomJoined -= OnReconnectionRoomJoined;

        Vector3 position;
        float rotation;
        Player.Instance.GetCurrentPositionAndRotation(out position, out rotation);

        GraphicsInitialized(position, Vector3.one, Vector3.up);
    }

    private void GetModifiedBlocks(ModifiedBlocksEvent ev)
    {
        ModifiedBlockPack blocks = ev.Blocks;
        _blocks.AddRange(blocks.Blocks);
        if (++_getBlockPacketCount == ev.Blocks.PacketCount)
        {
            DoModifiedBlocks(_blocks);
            _blocks.Clear();
            _getBlockPacketCount = 0;
        }
    }

    private void RefreshEnemies(List<PlayerInfo> playerList)
    {
        for (int i = 0; i < playerList.Count; i++)
        {
            PlayerInfo player = playerList[i];
            //someone or somebody with weird network parameters can make own player appear in the near list
            if (player.Id == PlayerId)
            {
                continue;
            }
            if (!Enemies.ContainsKey(player.Id))
            {
                Enemies.Add(player.Id, player);
            }
        }
    }

    public static string GetErrorLoginMessage(sbyte errorCode)
    {
        switch (errorCode)
        {
            case ResultCodes.ERROR_BLACK_LIST_IN_IP:
                return Errors.ErrorLoginIpBlacklisted;
            case ResultCodes.ERROR_BLACK_LIST_IN_DEVID:
                return Errors.ErrorLoginDeviceIdBlacklisted;
            case ResultCodes.ERROR_BAD_WORD:
                return Errors.ErrorLoginBadWord;
            case ResultCodes.ERROR_BAD_LOGIN_NAME:
                return Errors.ErrorLoginTooLong;
            case ResultCodes.ERROR_BLACK_LIST_IN_NAME:
                return Errors.ErrorLoginNameForbidden;
            case ResultCodes.ERROR_NULL_PLAYER_NAME:
                return Errors.ErrorLoginNullPlayerName;
            case -100:
                return Errors.ErrorConnection;
        }
        return Errors.ErrorLoginUnknownError;
    }

    public static string GetErrorJoinRoomMessage(sbyte errorCode)
    {
        switch (errorCode)
        {
            case -3:
                return Errors.EnterRoomFailedWrongPassword;
        }
        return Errors.EnterRoomFailed;
    }

    public static string GetErrorCreateRoomMessage(sbyte errorCode)
    {
        switch (errorCode)
        {
            case -3:
                return Errors.CreateRoomFailedExist;
            case -6:
                return Errors.CreateRoomFailedNameContainsBadWord;
            case -7:
                return Errors.CreateRoomFailedNameIsTooLong;
            case -8:
                return Errors.CreateRoomFailedNameContainsForbiddenCharacters;
            case -5:
            case -4:
            case -2:
            case -1:
                return Errors.CreateRoomFailed;
        }
        return Errors.CreateRoomFailed;
    }
}

public class MultiplayerCamera
{
    public int playerId;
    public Vector3 eye;
    public Vector3 at;
}
