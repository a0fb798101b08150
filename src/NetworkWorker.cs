/*
 * Exchanges game events with the server over a non-blocking TCP socket, driven entirely by
 * coroutines. Read appends incoming bytes to a buffer and parses frames made of two int32 header
 * values, the second being the payload size, followed by the payload. Write serialises queued
 * outgoing events into the same frame form. ProcessReadEvents hands the incoming queue to
 * EventsReceived while ProcessEvents is on, and PingCoroutine watches for unanswered pings.
 * Failures go through OnConnectionLost, which either starts ReconnectCoroutine or raises
 * ConnectionLost. Connect must run before Send, because it creates the queues, the writer and the
 * reader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Assets.Scripts.Enums;
using UnityEngine;
using System.Linq;

public class NetworkWorker : MonoBehaviour
{
    /// <summary>
    /// Seconds after the last useful event beyond which a lost link is reported instead of being
    /// reconnected.
    /// </summary>
    private const int MaxIdleTime = 120;
    private const string PingCoroutineName = "PingCoroutine";
    private static NetworkWorker _instance;
    private Queue<ClientGameEvent> _incoming;
    private Queue<ClientGameEvent> _outgoing;
    private MemoryStream _readBuffer;
    private BEBinaryReader _reader;
    private TcpClient _socket;
    /// <summary>
    /// Send timeout in milliseconds, compared with Environment.TickCount in Write.
    /// </summary>
    private int _timeout;
    private BEBinaryWriter _writer;
    /// <summary>
    /// True while events wait in _outgoing; DisconnectCoroutine waits up to 3 seconds for it to
    /// clear.
    /// </summary>
    private bool _sending = false;
    private string _host;
    private int _port;
    private int _recvTimeout;
    /// <summary>
    /// Counts reconnect attempts since the last fully written event; Write resets it to 0.
    /// </summary>
    private int _connectionCount;
    /// <summary>
    /// Time.time of the last Send or StartPing, which sets when the next ping is due.
    /// </summary>
    private float _lastSendTime;
    private bool _pingResponseReceived;
    private float _lastUsefulEvSendTime;
    private bool _reconnecting;

    /// <summary>
    /// Scratch space for a single Receive call; its bytes are then copied into _readBuffer.
    /// </summary>
    private readonly byte[] _byteBuffer = new byte[8096];
    private bool _canReconnect = true;
    private bool _processEvents = true;

    public event Action<Queue<ClientGameEvent>> EventsReceived;
    public event Action ConnectionLost;
    public event Action Reconnected;

    public bool IsConnected { get; private set; }
    public int ReadEventsCount { get { return _incoming.Count; } }

    public bool CanReconnect
    {
        get
        {
            // The count is checked before Reconnect increments it, so attempts 1 to 4 run (counts
            // 0 to 3 pass), and a fifth is refused. _canReconnect is whatever the last
            // HardDisconnect stored.
            return _canReconnect &&
                   !string.IsNullOrEmpty(Multiplayer.Instance.JoinedRoomName) &&
                   _connectionCount <= 3 &&
                   Globals.IsGameMode;
        }
    }

    public bool HasUsefullGameEventsDueIdleTime
    {
        // For example, a useful event at t=100 keeps reconnects allowed until t=220. Before any
        // such send the field is 0, so only the first 120 seconds of play qualify.
        get { return Time.time - _lastUsefulEvSendTime < MaxIdleTime; }
    }

    public Queue<ClientGameEvent> Incoming
    {
        get { return _incoming; }
    }

    public bool ProcessEvents
    {
        get { return _processEvents; }
        set { _processEvents = value; }
    }

    private void DoEventReceived()
    {
        if (EventsReceived != null)
        {
            EventsReceived(_incoming);
        }
    }

    protected virtual void OnConnectionLost(bool withReconnect = false)
    {
        // A call with withReconnect false while connected makes HardDisconnect store false in
        // _canReconnect. CanReconnect then fails and ConnectionLost is raised, which is what a
        // ping timeout does. A reconnect already running is not started again.
        Logger.Log("OnConnectionLost ", withReconnect.ToString());

        if (IsConnected)
            HardDisconnect(withReconnect);

        if (CanReconnect && HasUsefullGameEventsDueIdleTime)
        {
            if (!_reconnecting)
                Reconnect();
        }
        else if (ConnectionLost != null)
            ConnectionLost();
    }

    private void Awake()
    {
        // Keeps a single instance across scene loads; a later copy destroys its own GameObject.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

  /// <summary>
  /// Count of valid bytes in _readBuffer. New data is written from here, and parsing stops here.
  /// </summary>
  public int BufferEnd { get; private set; }

  private void Ping()
    {
        // Without a player id nothing is sent and _pingResponseReceived keeps its value, so no
        // timeout is armed.
        if (Multiplayer.Instance.PlayerId == -1) return;

        _pingResponseReceived = false;
        Send(EventFactory.Ping(Multiplayer.Instance.PlayerId));
        Logger.Log(Logger.LogComponents.NetworkWorker, "Ping send");
    }

    /// <summary>
    /// Seconds between pings, and seconds an unanswered ping may wait before the link counts as
    /// lost.
    /// </summary>
    public static int PingTimeout = 30;
    public static int ConnectTimeout = 40;

    #region Public

    /// <summary>
    /// Only the first address DNS returns is tried. The socket gets up to 5 seconds to connect, and
    /// any failure closes it and is rethrown as TcpSocketException. Timeouts are in milliseconds.
    /// </summary>
    public void Connect(string host, int port = 12530, int recvTimeout = 2000, int timeout = 2000)
    {
        if (string.IsNullOrEmpty(host))
            throw new ArgumentNullException("host");
        _host = host;
        _port = port;
        _recvTimeout = recvTimeout;

        var socket = new TcpClient { ReceiveTimeout = recvTimeout, SendTimeout = timeout, NoDelay = true };

        try
        {
            string address = Dns.GetHostAddresses(_host)[0].ToString();
            IAsyncResult connResult = socket.BeginConnect(address, _port, null, null);
            // WaitOne's result is not checked; success is judged by socket.Connected alone.
            connResult.AsyncWaitHandle.WaitOne(5000, true); //5 sec waiting
            if (!socket.Connected)
            {
                socket.Close();
                throw new Exception("Failed to connect server.");
            }
        }
        catch (Exception ex)
        {
            socket.Close();
            throw new TcpSocketException(LangResources.Errors.ErrorConnection, ex);
        }

        // Non-blocking mode lets the Read and Write coroutines poll each frame without stalling
        // the game.
        socket.Client.Blocking = false;
        IsConnected = true;
        _socket = socket;
        _timeout = timeout;
        // A reconnect keeps both queues, so the events still waiting survive it.
        _outgoing = _reconnecting ? _outgoing : new Queue<ClientGameEvent>();
        // A fresh 5000-byte stream for each connection; strings are written as big-endian UTF-16.
        _writer = new BEBinaryWriter(new MemoryStream(5000), Encoding.BigEndianUnicode);

        _incoming = _reconnecting ? _incoming : new Queue<ClientGameEvent>();
        _readBuffer = new MemoryStream();
        _reader = new BEBinaryReader(_readBuffer);

        // No ping is outstanding on a new link, so the next one is governed by PingTimeout.
        _pingResponseReceived = true;

        StartCoroutine(Read());
        StartCoroutine(Write());

        StartPing();
    }

    public void StartPing()
    {
        _lastSendTime = Time.time;
        // Started by name so StopPing can stop it by the same name.
        _pingResponseReceived = true;
        StartCoroutine(PingCoroutineName);
    }

    public void StopPing()
    {
        StopCoroutine(PingCoroutineName);
    }
    
    private IEnumerator PingCoroutine()
    {
        while (IsConnected)
        {
            // A new ping is sent only after the last one was answered and PingTimeout passed since
            // any send; an unanswered ping older than ConnectTimeout counts as a lost link. Without
            // a player id Ping sends nothing, so no answer is awaited.
            if (_pingResponseReceived && Time.time - _lastSendTime > PingTimeout)
            {
                Ping();
            }
            else if (!_pingResponseReceived && Time.time - _lastSendTime > ConnectTimeout)
            {
                OnConnectionLost();
            }
            yield return new WaitForSeconds(1f);
        }
    }

    public void Disconnect()
    {
        // Cancels a pending reconnect, then waits up to 3 seconds for queued sends before
        // disconnecting hard.
        StopCoroutine("ReconnectCoroutine");
        StartCoroutine(DisconnectCoroutine());
    }

    public void HardDisconnect(bool canReconnect = false)
    {
        // Stops every coroutine on this component, including read, write, ping and reconnect.
        StopAllCoroutines();

        // Queues are emptied only for a final disconnect; a disconnect with reconnect keeps them
        // so pending events survive.
        if (!canReconnect)
        {
            if (_outgoing != null)
                _outgoing.Clear();
            if (_incoming != null)
                _incoming.Clear();
        }
        if (_reader != null)
            _reader.Close();
        if (_writer != null)
            _writer.Close();

        GC.Collect();

        // Stored for CanReconnect; a later disconnect without reconnect thereby refuses further
        // attempts.
        _canReconnect = canReconnect;
        IsConnected = false;
        try
        {
            if (_socket != null)
                _socket.Close();
        }
        catch (Exception ex)
        {
            Logger.Log(Logger.LogComponents.NetworkWorker, ex.ToString());
            // IsConnected is already false when a close error is logged and rethrown.
            throw;
        }
    }
  
    private IEnumerator DisconnectCoroutine()
    {
        var beginTime = Time.time;
        while (_sending && Time.time - beginTime < 3)
        {
            yield return new WaitForSeconds(0.05f);
        }
        HardDisconnect();
    }
  
    private IEnumerator ProcessReadEvents()
    {
        while (IsConnected)
        {
            // The whole queue is passed to EventsReceived every 0.1 seconds; nothing is dequeued
            // here, so consuming it is up to the handlers.
            if (ProcessEvents && _incoming.Count > 0)
            {
                DoEventReceived();
            }
            yield return new WaitForSeconds(0.1f);
        }
    }

    public Dictionary<int, PlayerInfo> PlayerInfos { get; set; }

    private IEnumerator Read()
    {
        int eventSize = 0;
        bool isHeader = false;
        BufferEnd = 0;

        // Delivery runs alongside this loop and stops with it once IsConnected turns false.
        StartCoroutine(ProcessReadEvents());

        while (IsConnected)
        {
            try
            {
                if (_socket.Available > 0)
                {
                    // New bytes are appended at BufferEnd, while the read position stays where
                    // parsing stopped, so a partly received frame is kept.
                    long readPos = _readBuffer.Position;
                    while (_socket.Available > 0)
                    {
                        int bytesRead = _socket.Client.Receive(_byteBuffer);
                        if (bytesRead == -1)
                        {
                            throw new InvalidOperationException("Socket.Receive() received -1 bytes");
                        }
                        _readBuffer.Position = BufferEnd;
                        _readBuffer.Write(_byteBuffer, 0, bytesRead);

                        BufferEnd += bytesRead;
                    }
                    _readBuffer.Position = readPos;

                }
            }
            catch (Exception)
            {
                OnConnectionLost(true);
            }

            // Up to 10 frames are parsed per frame before yielding. Parsing stops when the header
            // or payload is not fully buffered.
            bool needMoreData = false;
            while (!needMoreData)
            {
                for (int i = 0; i < 10; i++)
                {
                    if (!isHeader)
                    {
                        if (BufferEnd - _readBuffer.Position >= 8)
                        {
                            // The first header value is read only to advance past it; the second
                            // gives the payload size.
                            int header = _reader.ReadInt32();
                            eventSize = _reader.ReadInt32();
                            // A size of zero or less is logged and skipped, and the following 8
                            // bytes are read as a new header.
                            if (eventSize > 0)
                                isHeader = true;
                            else
                            {
                                Logger.LogWarning("Zero size event! readBuffer pos ", _readBuffer.Position.ToString(), ", read buffer length ", _readBuffer.Length.ToString(), ", buf length ", BufferEnd.ToString());
                            }
                        }
                        else
                        {
                            needMoreData = true;
                            break;
                        }
                    }
                    if (isHeader)
                    {
                        // For example, a 20-byte payload with 12 bytes buffered sets needMoreData,
                        // and the payload is retried after more data arrives.
                        if (BufferEnd - _readBuffer.Position >= eventSize)
                        {
                            ClientGameEvent ev;
                            try
                            {
                                ev = EventParser.Parse(_reader);
                            }
                            catch
                            {
                                Logger.Log((BufferEnd - _readBuffer.Position).ToString(), " >= ", eventSize.ToString());
                                throw;
                            }
                            if (ev != null)
                            {
                                // Ping responses are consumed here and never queued. While
                                // ProcessEvents is off, joins, leaves and full player lists only
                                // update PlayerInfos, and block changes are still queued. Other
                                // event types are dropped.
                                if (ev is PingResponseEvent)
                                {
                                    _pingResponseReceived = true;
                                    Logger.Log("Ping response");
                                }
                                else if (ProcessEvents)
                                    _incoming.Enqueue(ev);
                                else
                                    switch (ev.EventType)
                                    {
                                        case (int)Messages.ADD_PLAYER_IN_MAP:
                                        {
                                            var joined = ((PlayerJoinedRoomEvent)ev).Player;
                                            if (PlayerInfos == null)
                                                PlayerInfos = new Dictionary<int, PlayerInfo>();
                                            PlayerInfos[joined.Id] = joined;
                                        }
                                            break;
                                        case (int)Messages.PLAYER_DISCONNECTED:
                                        {
                                            int playerDisconnected = ((PlayerDisconnectedEvent)ev).getEnemyId();
                                            if (PlayerInfos != null && PlayerInfos.ContainsKey(playerDisconnected))
                                            {
                                                PlayerInfos.Remove(playerDisconnected);
                                            }
                                        }
                                            break;
                                        case (int)Messages.MODIFIED_BLOCK:
                                        {
                                            _incoming.Enqueue(ev);
                                        }
                                            break;
                                        case (int)Messages.ALL_PLAYERS_INFO:
                                        {
                                            var playersInfo = ((PlayersInfoEvent)ev).PlayersInfo;
                                            if (PlayerInfos == null)
                                            {
                                                // The first full list builds the dictionary. Later
                                                // lists add or overwrite entries by id, and players
                                                // absent from the list are kept.
                                                PlayerInfos = playersInfo.ToDictionary(pl => pl.Id);
                                            }
                                            else
                                            {
                                                for (int j = 0; j < playersInfo.Count; j++)
                                                {
                                                    if (PlayerInfos.ContainsKey(playersInfo[j].Id))
                                                        PlayerInfos[playersInfo[j].Id] = playersInfo[j];
                                                    else
                                                        PlayerInfos.Add(playersInfo[j].Id, playersInfo[j]);
                                                }
                                            }
                                        }
                                            break;
                                    }
                                isHeader = false;
                            }
                        }
                        else
                        {
                            needMoreData = true;
                            break;
                        }
                    }
                }
                yield return null;
            }
            
            // Once every buffered byte has been parsed, the buffer rewinds, so new data is written
            // from offset 0 again.
            if (_readBuffer != null && BufferEnd!=0 && _readBuffer.Position == BufferEnd)
            {
                _readBuffer.Position = BufferEnd = 0;
            }

            yield return null;
        }
    }

    public void Send(ClientGameEvent @event)
    {
        if (@event == null)
        {
            throw new ArgumentNullException("event");
        }

        // A send while disconnected and not reconnecting first runs the connection-lost path; the
        // event is still queued afterwards.
        if (!IsConnected && !_reconnecting)
        {
            OnConnectionLost();
        }
        _lastSendTime = Time.time;

        // Events in UsefullGameEvents extend the idle window that allows reconnecting.
        if (UsefullGameEvents.Contains(@event))
        {
            _lastUsefulEvSendTime = Time.time;
        }

        _outgoing.Enqueue(@event);
        _sending = true;
    }

    /// <summary>
    /// Sends one event at a time: it stays at the queue head until every byte is out. Writes are
    /// spaced 0.1 seconds apart, and the loop checks again every 0.2 seconds when the queue is
    /// empty.
    /// </summary>
    private IEnumerator Write()
    {
        while (IsConnected)
        {
            while (_outgoing.Count > 0)
            {
                var outEvent = _outgoing.Peek();

                _writer.BaseStream.Position = 0;
                // Frame layout: the int 2, a payload-size placeholder, then the payload; the
                // placeholder is overwritten once the payload size is known.
                _writer.Write(2);
                long sizePos = _writer.BaseStream.Position;
                _writer.Write(0);
                int payloadSize = outEvent.Write(_writer);
                long writeLength = _writer.BaseStream.Position;
                _writer.BaseStream.Position = sizePos;
                _writer.Write(payloadSize);
                _writer.BaseStream.Position = 0;
                long nbytes = 0;

                // Frames over 512 bytes are logged but still sent.
                if (writeLength > 512)
                    Logger.LogError(Logger.LogComponents.NetworkWorker, "PACKET IS TOO BIG!!!");

                int startTime = System.Environment.TickCount;
                while (nbytes != writeLength && IsConnected)
                {
                    try
                    {
                        // Exceeding _timeout milliseconds closes the socket, and the catch below
                        // reports a loss with reconnect.
                        if (System.Environment.TickCount - startTime > _timeout)
                        {
                            _socket.Close();
                            throw new TimeoutException();
                        }
                        // Only the bytes not yet sent, so a partial send goes on where it stopped.
                        var buffer = new byte[writeLength - nbytes];
                        _writer.BaseStream.Position = nbytes;
                        _writer.BaseStream.Read(buffer, 0, buffer.Length);
                        int send = _socket.Client.Send(buffer, (int)buffer.Length, SocketFlags.None);

                        if ((send <= 0) && (buffer.Length != 0))
                        {
                            OnConnectionLost(true);
                        }
                        else
                        {
                            nbytes += send;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Something doesn't want to write properly.  Boot this session.
                        Logger.Log(Logger.LogComponents.NetworkWorker, ex.ToString());
                        OnConnectionLost(true);
                    }
                    if (nbytes != writeLength)
                        yield return null; // give Unity a moment
                }
                // A fully written event shows the link works, so the reconnect attempt count
                // starts over.
                if (_connectionCount > 0)
                    _connectionCount = 0;
                _outgoing.Dequeue();
                if (_outgoing.Count > 0)
                {
                    yield return new WaitForSeconds(0.1f);
                }
                else
                {
                    _sending = false;
                }
            }
            yield return new WaitForSeconds(0.2f);
        }
    }

    #endregion Public

    #region Private

    private void Reconnect()
    {
        _connectionCount++;
        Logger.Log("Reconnect: ", _connectionCount.ToString());
        // Stops read, write and ping loops before the attempt. The coroutine is started by name,
        // so Disconnect can cancel it.
        StopAllCoroutines();
        StartCoroutine("ReconnectCoroutine");
    }
    
    private IEnumerator ReconnectCoroutine()
    {
        // While this is true, OnConnectionLost does not start another Reconnect, and Send does not
        // trigger the lost-connection path.
        _reconnecting = true;

        yield return new WaitForSeconds(3);

        try
        {
            if (!IsConnected)
            {
                var result = Multiplayer.Instance.Connect("game-server.example", _port, _recvTimeout);
                if (result)
                    OnReconnected();
            }
        }

        catch (TcpSocketException ex)
        {
            Logger.Log(ex.Message);
            // _reconnecting is still true here, so this call neither reconnects nor raises
            // ConnectionLost; the retry comes from the check after finally.
            OnConnectionLost(true);
		}
        finally
        {
            // Cleared before the check below, so the OnConnectionLost call there can start the
            // next attempt or give up.
            _reconnecting = false;
            Logger.Log(_reconnecting.ToString());
        }
        // A failed attempt (Connect reports it by returning false) retries until CanReconnect fails.
        if (!IsConnected)
            OnConnectionLost(true);
    }
  
    private void OnReconnected()
    {
        if (Reconnected != null)
        {
            Reconnected();
        }
    }

    #endregion Private
}
