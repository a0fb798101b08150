/*
 * Mirrors a multiplayer session in the local scene. Remote players appear as pooled Enemy objects,
 * server block changes are applied to the Map, and local moves, block edits and build or dig
 * actions are forwarded to Multiplayer.Instance. Awake sets up the singleton and the pool. Start
 * subscribes to HUD, Multiplayer, PlayerInput, Map and MapOptimizer events, and OnDestroy removes
 * the Multiplayer subscriptions and drops the link. The graphics-ready message is sent only after
 * the map optimizer finishes its first build, and that step also turns event delivery on. The
 * chat, report-abuse and popup windows each lock controls when opened and restore them in their
 * Closed handler.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Enums;
using Assets.Scripts.Tools;
using UnityEngine;
using System.Linq;

public class MultiplayerGame : MonoBehaviour
{
	/// <summary>
	/// Seconds after which a new position is sent even though the previous one has not been
	/// answered yet.
	/// </summary>
	private const int MoveTimeout = 5;
	public Enemy EnemyPrefab;
	private HUD _hud;
	public Map Map;
	public PlayerInput UserInput;
	public MapOptimizer MapOptimizer;
	/// <summary>
	/// Time.time of the last MyLocationChanged call. Together with _moveRespReceived, it limits
	/// position updates to one outstanding message.
	/// </summary>
	private float _lastMoveTimeSent;
	/// <summary>
	/// Starts true so the first changed position can be sent at once.
	/// </summary>
	private bool _moveRespReceived = true;
  private bool _chatWndIsShowing;
    private bool _reportAbuseIsShowing;
    /// <summary>
    /// Supplies Enemy objects created under the "Enemies" panel made in Awake; RemoveEnemy hands
    /// objects back to it.
    /// </summary>
    private GameObjectPool<Enemy> _enemiesCache;

	/// <summary>
	/// Remote players currently shown, keyed by player id.
	/// </summary>
	public Dictionary<int, Enemy> Enemies { get; private set; }

	public static MultiplayerGame Instance { get; private set; }

	private void Awake()
	{
		// Outside multiplayer mode the component removes itself, so Instance stays null and Start
		// never subscribes anything.
		if (!Globals.IsMultiplayerMode)
		{
			Destroy(this);
			return;
		}

		// A second live instance throws. OnDestroy resets Instance to null, so a later scene can
		// create a new one.
		if (Instance == null)
			Instance = this;
		else
			throw new InvalidOperationException("Duplicate MultiplayerGame");

		// These drive NetworkWorker's ping loop: a ping every 30 seconds, and a lost link after 30
		// seconds without an answer.
		NetworkWorker.PingTimeout = 30;
		NetworkWorker.ConnectTimeout = 30;

		Enemies = new Dictionary<int, Enemy>();

		var enemiesPanel = new GameObject("Enemies", typeof(UIPanel));
		_enemiesCache = new GameObjectPool<Enemy>(EnemyPrefab.gameObject, enemiesPanel, 0, 40);
	}

	private void OnDestroy()
	{
		// Leaves event delivery switched on for whatever runs after this scene.
		if (Globals.IsMultiplayerMode)
			Multiplayer.Instance.ProcessEvents = true;

		ChatHistory.Clear();
		// Removes each Multiplayer handler that Start added, including both chat handlers.
		Multiplayer.Instance.ChatMsgReceived -= ShowChatMessage;
		Multiplayer.Instance.ChatMsgReceived -= ChatHistory.Add;
		Multiplayer.Instance.PlayerMovedResponse -= InstancePlayerMovedResponse;
		Multiplayer.Instance.PopupMessage -= MultiplayerOnPopupMessage;
		Multiplayer.Instance.PlayersListReceived -= InstanceOnPlayersListReceived;
		Multiplayer.Instance.EnemyMoved -= InstanceOnEnemyMoved;
		Multiplayer.Instance.EnemyActioned -= InstanceOnEnemyActioned;
		Multiplayer.Instance.PlayerJoinedRoom -= InstanceOnPlayerJoinedRoom;
		Multiplayer.Instance.PlayerLeftRoom -= InstanceOnPlayerLeftRoom;
		Multiplayer.Instance.ModifiedBlocks -= InstanceOnModifiedBlocks;
		Multiplayer.Instance.ModifiedBlock -= InstanceOnModifiedBlock;
		Multiplayer.Instance.GraphicsInitializedResponse -= MultiplayerOnGraphicsInitializedResponse;
		Multiplayer.Instance.ConnectionLost -= MultiplayerOnConnectionLost;
		if (Multiplayer.Instance.IsConnected)
			Multiplayer.Instance.HardDisconnect();

		Instance = null;
	}

	private void Start()
	{
        MapOptimizer.InitialBuildCompleted += MapOptimizerInitialBuildCompleted;

        HUD.Instance.ReportAbuseBtnClick += ShowAbuseWindow;
        HUD.Instance.ChatBtnClick += NewMessageWndShow;

        Multiplayer.Instance.ChatMsgReceived += ShowChatMessage;
        Multiplayer.Instance.ChatMsgReceived += ChatHistory.Add;      
    Multiplayer.Instance.PlayerMovedResponse += InstancePlayerMovedResponse;
		Multiplayer.Instance.PopupMessage += MultiplayerOnPopupMessage;
		Multiplayer.Instance.PlayersListReceived += InstanceOnPlayersListReceived;
		Multiplayer.Instance.EnemyMoved += InstanceOnEnemyMoved;
		Multiplayer.Instance.EnemyActioned += InstanceOnEnemyActioned;
		Multiplayer.Instance.PlayerJoinedRoom += InstanceOnPlayerJoinedRoom;
		Multiplayer.Instance.PlayerLeftRoom += InstanceOnPlayerLeftRoom;
		Multiplayer.Instance.ModifiedBlocks += InstanceOnModifiedBlocks;
		Multiplayer.Instance.ModifiedBlock += InstanceOnModifiedBlock;
		Multiplayer.Instance.GraphicsInitializedResponse += MultiplayerOnGraphicsInitializedResponse;
		Multiplayer.Instance.ConnectionLost += MultiplayerOnConnectionLost;

		UserInput.Build += UserInputBuild;
		UserInput.DigStart += UserInputDigStart;
		UserInput.DigStop += UserInputDigStop;

		Map.SetBlockEvent += InstanceSetBlock;

		// add existed enemies
		RefreshEnemies();

		// _hud is assigned only here, so handlers that use _hud rely on Start having run first.
		_hud = HUD.Instance;
	}

  private void ShowChatMessage(string message)
  {
    HUD.Instance.ChatWnd.Add(message);
  }

  private void MapOptimizerInitialBuildCompleted()
  {
    // Unsubscribes at once, so the graphics-ready handshake is sent a single time.
    MapOptimizer.InitialBuildCompleted -= MapOptimizerInitialBuildCompleted;

    Vector3 position;
    float rotationX;
    // Only the position is used here; the changed flag and the rotation are ignored.
    Player.Instance.GetCurrentPositionAndRotation(out position, out rotationX);

    // graphics prepared
    Multiplayer.Instance.GraphicsInitialized(position, Vector3.one, Vector3.up);
    // Network events reach the handlers below only from this point, once the map has been built.
    Multiplayer.Instance.ProcessEvents = true;
  }

  private void Update()
	{
		// A send is allowed after the previous move was answered or after MoveTimeout seconds. For
		// example, an unanswered send at t=10 allows the next one after t=15. Nothing is sent
		// unless graphics are initialised and the position or rotation changed.
		if (_moveRespReceived || Time.time - _lastMoveTimeSent > MoveTimeout)
		{
			Vector3 pos;
			float rotX;
			var changed = Player.Instance.GetCurrentPositionAndRotation(out pos, out rotX);

			if (changed && Multiplayer.Instance.GraphicsInnited)
			{
				Multiplayer.Instance.MyLocationChanged(pos, Angles.GetAt(rotX));
				_lastMoveTimeSent = Time.time;
				// Blocks further sends until InstancePlayerMovedResponse sets the flag again.
				_moveRespReceived = false;
			}
		}
	}

	private void AddEnemy(PlayerInfo enemyInfo)
	{
		// A repeated join for a known id keeps the existing Enemy and its old Info.
		if (Enemies.ContainsKey(enemyInfo.Id))
			return;

	  var enemy = _enemiesCache.Get();
    enemy.Info = enemyInfo;
		Enemies.Add(enemyInfo.Id, enemy);
	}

	/// <summary>
	/// Unknown ids are ignored. The player's chat history is removed by name before the Enemy goes
	/// back to the pool and leaves the dictionary.
	/// </summary>
	private void RemoveEnemy(int id)
	{
	  Enemy enemy;
    if (Enemies.TryGetValue(id, out enemy))
    {
      ChatHistory.Remove(enemy.Info.Name);
      _enemiesCache.Put(enemy);
      Enemies.Remove(id);
    }
	}

	/// <summary>
	/// Undoes what NewMessageWndShow set up: unsubscribes itself, restores the HUD and input, and
	/// unlocks UserInput. Only the left button sends the message, and only when it is not empty.
	/// The right button just closes, and any other result throws.
	/// </summary>
	private void ChatInputWndOnClosed(DefaultWnd.Result result, string message = null)
	{
    _chatWndIsShowing = false;
		_hud.InputWnd.Closed -= ChatInputWndOnClosed;
		SetControlsState(true);
		UserInput.Lock = false;
		switch (result)
		{
			case DefaultWnd.Result.RightButton:
				break;
			case DefaultWnd.Result.LeftButton:
				if (!string.IsNullOrEmpty(message))
				{
					Logger.LogWarning("SendNewChatMessage: ", message);
					Multiplayer.Instance.SendChatMessage(message);
				}
				break;
			default:
				throw new ArgumentOutOfRangeException("result");
		}
	}

	private void SetControlsState(bool state)
	{
		HUD.Instance.Enabled = state;
		SetinputState(state);
	}

	private void SetinputState(bool state)
	{
		// Enabling waits 0.05 seconds through DelayedStart. Disabling is immediate and also zeroes
		// strafing and forward movement, so the player stops while input is off.
		if (state)
			this.DelayedStart(() => UserInput.Enabled = true, 0.05f);
		else
		{
			UserInput.Enabled = false;
			Player.Instance.SetStrafingAndForward(0f, 0f);
		}
	}

	private void InstanceOnEnemyActioned(PlayerAction enemyAction)
	{
	  Enemy enemy;
    if (Enemies.TryGetValue(enemyAction.playerId, out enemy))
			enemy.Action(enemyAction.action);
	}

	/// <summary>
	/// The received camera replaces the stored one before Move(true) is called. Moves for ids not
	/// in Enemies are dropped.
	/// </summary>
	private void InstanceOnEnemyMoved(MultiplayerCamera multiplayerCamera)
	{
	  Enemy enemy;
    if (Enemies.TryGetValue(multiplayerCamera.playerId, out enemy))
	  {
	    enemy.Info.Camera = multiplayerCamera;
      enemy.Move(true);
	  }
	}

	private void InstanceOnPlayerLeftRoom(int id)
	{
		RemoveEnemy(id);
	}

	private void InstanceOnPlayersListReceived(List<PlayerInfo> playerInfos)
	{
    // The received list is not read; RefreshEnemies rebuilds from Multiplayer.Instance.Enemies
    // instead.
    RefreshEnemies();
	}

	private void InstanceOnModifiedBlock(BlockInfo blockInfo)
	{
		// The server sends a chunk x/z plus a position inside that chunk; Chunk.ToWorldPosition
		// combines them into one map position.
		var point = Chunk.ToWorldPosition(new Vector2i(blockInfo.chunkX, blockInfo.chunkZ),
			new Vector3i((int)blockInfo.x, (int)blockInfo.y, (int)blockInfo.z));

		// Block type 0 removes the block; any other type places it with the received block data.
		if (blockInfo.blockType != 0)
		{
			var data = new BlockData(blockInfo.blockType, blockInfo.BlockData, 1, 1);
			Map.SetBlockAndRecompute(data, point, true);
		}
		else
		{
			Map.RemoveBlock(point);
		}

		CheckPlayerOverlapped(point);
	}

	private void CheckPlayerOverlapped(Vector3i point)
	{
		if (Vector3i.Unity2MapPosition(Player.Instance.Position) == point)
			return;
		if (Vector3i.Unity2MapPosition(Player.Instance.Position + Vector3.up) == point)
		{
		}
	}

	private void InstanceOnModifiedBlocks(List<BlockInfo> blockInfos)
	{
		// Changes are applied in list order, so a later entry for the same block wins.
		for (var i = 0; i < blockInfos.Count; i++)
			InstanceOnModifiedBlock(blockInfos[i]);
	}

	private void InstanceOnPlayerJoinedRoom(PlayerInfo playerInfo)
	{
		AddEnemy(playerInfo);
	}

	private void InstancePlayerMovedResponse()
	{
		_moveRespReceived = true;
	}

	private void InstanceSetBlock(Vector3i cursorPos, byte blockId, byte prevBlockId, byte blockData, byte prevBlockData)
	{
		// Each local map edit is forwarded with both the new and the previous block id and data.
		Multiplayer.Instance.SetBlock(cursorPos, blockId, prevBlockId, blockData, prevBlockData);
	}

	private void MultiplayerOnPopupMessage(string message)
	{
		// Open menu and player-list windows are closed first, so the warning is the only window.
		// Controls stay off until PopupWndOnClosed.
		if (GameMenuWnd.IsShowing)
			_hud.GameMenuWnd.Close();

		if (PlayersListWnd.IsShowing)
			_hud.PlayersListWnd.Close();
    
    HUD.Instance.MessageWnd.Show(LangResources.Messages.Warning, message);
    HUD.Instance.MessageWnd.Closed += PopupWndOnClosed;
		SetControlsState(false);
		Player.Instance.SetStrafingAndForward(0f, 0f);
	}

	private void MultiplayerOnGraphicsInitializedResponse()
	{
		Multiplayer.Instance.StartPing();
	}

	private void MultiplayerOnConnectionLost()
	{
		// Unsubscribes itself, so a lost connection is handled once per scene.
		Multiplayer.Instance.ConnectionLost -= MultiplayerOnConnectionLost;
    
    if (ReportAbuseWnd.IsShowing)
			_hud.ReportAbuseWnd.Close(ReportAbuseWnd.Result.Cancel);
	}

	private void NewMessageWndShow()
	{
        _chatWndIsShowing = true;
        // Caps the message so that name plus message fit in 48 characters. For example, a
        // 10-character name leaves 38.
        int maxLength = 48 - OptionsStorage.PlayerName.Length;
        string msgHeader = Language.Get("MultiplayerGame_YOUR_MESSAGE");
        string hintText = Language.Get("MultiplayerGame_ENTER_MESSAGE");
        _hud.InputWnd.Show(msgHeader, null, hintText, false, LangResources.Windows.Ok, LangResources.Windows.Cancel, maxLength,
            UIInput.KeyboardType.Default, false, true, false, true, true);
		_hud.InputWnd.Closed += ChatInputWndOnClosed;
	  // The window is positioned a few frames later by SetChatWndPos.
	  StartCoroutine(SetChatWndPos());

		UserInput.Lock = true;
		// XOR removes Chat from All, so every HUD part except chat is disabled.
		_hud.SetEnabled(HUD.HUDComponents.All ^ HUD.HUDComponents.Chat, false);
		SetinputState(false);
	}

  private System.Collections.IEnumerator SetChatWndPos()
  {
    // Waits three frames before reading the window position and background height.
    yield return null;
    yield return null;
    yield return null;
    Vector3 pos = HUD.Instance.InputWnd.Position;
    // Half the screen height minus half the background and a margin. For example, 720 high, a 200
    // background and a 10 margin give 360 - 100 - 10 = 250.
    pos.y = Tools.NGUIScreenResolution.y * 0.5f - HUD.Instance.InputWnd.Background.height * 0.5f - Tools.SmallMargin;
    HUD.Instance.InputWnd.Position = pos;
  }

	private void PopupWndOnClosed(DefaultWnd.Result result)
	{
		HUD.Instance.MessageWnd.Closed -= PopupWndOnClosed;
		SetControlsState(true);
	}

	private void RefreshEnemies()
	{
		// Ids not yet shown get a new Enemy; known ids get fresh Info and Move(false). Ids missing
		// from Multiplayer.Instance.Enemies are left in place.
		foreach (var info in Multiplayer.Instance.Enemies)
		{
		  Enemy enemy;
      Enemies.TryGetValue(info.Key, out enemy);
      if (enemy == null)
				AddEnemy(info.Value);
      else
      {
        enemy.Info = info.Value;
        enemy.Move(false);
      }
		}
	}

	private void ReportAbuseWndOnClosed(ReportAbuseWnd.Result result)
	{
        _reportAbuseIsShowing = false;

		HUD.Instance.ReportAbuseWnd.Closed -= ReportAbuseWndOnClosed;
		SetControlsState(true);
		UserInput.Lock = false;

		// Report sends the selected player's id with the typed text, Cancel only restores
		// controls, and any other value throws.
		switch (result)
		{
			case ReportAbuseWnd.Result.Cancel:
				break;
			case ReportAbuseWnd.Result.Report:
			{
				var playerId = _hud.ReportAbuseWnd.SelectedItem.GetValue<PlayerInfo>().Id;
				var abuse = _hud.ReportAbuseWnd.Input.value;
				Multiplayer.Instance.ReportAbuse(playerId, abuse);
				break;
			}
			default:
				throw new ArgumentOutOfRangeException("result");
		}
	}

	private void ShowAbuseWindow()
	{
        _reportAbuseIsShowing = true;

        Player.Instance.SetStrafingAndForward(0f, 0f);
		// The window lists every remote player known to Multiplayer.Instance, not only the ones
		// shown in Enemies.
		HUD.Instance.ReportAbuseWnd.Show(Multiplayer.Instance.Enemies.Select(x => x.Value).ToList());
		HUD.Instance.ReportAbuseWnd.Closed += ReportAbuseWndOnClosed;
		SetControlsState(false);
		UserInput.Lock = true;
	}

	private void UserInputBuild(Ray ray)
	{
		// Only the action kind goes to the server: build sends Click, dig start sends HoldStart,
		// dig stop sends HoldFinish.
		Multiplayer.Instance.ActionPerform(ActionType.Click);
	}

	private void UserInputDigStart(Ray ray)
	{
		Multiplayer.Instance.ActionPerform(ActionType.HoldStart);
	}

	private void UserInputDigStop(Ray? ray)
	{
		Multiplayer.Instance.ActionPerform(ActionType.HoldFinish);
	}

	public void DestroyEnemies()
	{
		for (var i = 0; i < Enemies.Values.Count; i++)
			Destroy(Enemies.Values.ToList()[i].gameObject);
	}
}
