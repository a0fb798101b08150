/*
 * Shows the player's position, in-game time, chunk and file coordinates on a debug label,
 * refreshed once a second by a coroutine started in Start. Non-debug builds destroy the label's
 * panel instead.
 */
using UnityEngine;
using System.Collections;

[RequireComponent (typeof (UILabel))]
public class PlayerDebug : MonoBehaviour {

	#region Private fields
	UILabel _label;
	Player _player;
	Vector3i _oldPos;
	#endregion
	
	private void Awake () {
	}
	
	void Start () {
		_label = GetComponent<UILabel>();
		
		if (!Debug.isDebugBuild) {
			Destroy (_label.panel.gameObject);
			return;
		}

		// The panel's visibility is kept in PlayerPrefs, and a missing key means it is shown.
		if (PlayerPrefs.GetInt("DEBUG_INFO", 1) == 0) {
			_label.panel.enabled = false;
		}
		
		_player = Player.Instance;
		
		StartCoroutine (UpdateLabel ());
	}

	IEnumerator UpdateLabel () {
		while (true) {
			// Tab is checked only once per second, so holding it flips the panel once on each
			// pass.
			if (Input.GetKey (KeyCode.Tab)) {
				_label.panel.enabled = !_label.panel.enabled;
				PlayerPrefs.SetInt("DEBUG_INFO", _label.panel.enabled ? 1 : 0);
			}
			
			Vector2i coords = FileBase.GetFileCoords (new Vector2i (_player.Chunk.Position.X, _player.Chunk.Position.Z));
			_label.text = string.Format ("Pos: {0}, {1}, {2}, time: {3}\r\nChnk:{4},{5}, fl:{6},{7}",
				_player.Position3i.x, _player.Position3i.y, _player.Position3i.z, TimeController.Instance.Now.ToShortTimeString(),
				_player.Chunk.Position.X, _player.Chunk.Position.Z, coords.X, coords.Z);
			
			_oldPos = _player.Position3i;
			
			yield return new WaitForSeconds (1.0f);
		}
	}
}
