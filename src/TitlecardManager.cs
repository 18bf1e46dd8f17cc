/*
 * Drives title UI from game events: the first player spawn slides the title card up and fades the
 * start prompt. A game-completed event sets the result text and slides it down into place. Start
 * records the text's resting spot before moving it off-screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class TitlecardManager : MonoBehaviour {

	public Image TitleCard;

	public Text StartPrompt;

	public Text GameCompletedText;

	public Text SubText;

	public float PanSpeed = 5.0f;

	public bool DEBUG;

	/// <summary>
	/// Once set, these flags are never cleared, so each slide keeps easing every frame.
	/// </summary>
	private bool _doStartTransition;
	private bool _doCompleteTransition;
	private Vector2 _gameCompletedFinalPosition;

	private void OnDestroy () {
		Events.instance.RemoveListener<PlayerCharacterSpawnedEvent> (player_joined_handler);
		Events.instance.RemoveListener<GameCompletedEvent> (game_completed_handler);
	}

	private void Start () {
		Events.instance.AddListener<PlayerCharacterSpawnedEvent> (player_joined_handler);
		Events.instance.AddListener<GameCompletedEvent> (game_completed_handler);
		// Captured before the move, since this layout position is the target the completion slide
		// eases back to.
		_gameCompletedFinalPosition = GameCompletedText.rectTransform.anchoredPosition;
		GameCompletedText.rectTransform.anchoredPosition
			= new Vector2 (_gameCompletedFinalPosition.x, GameCompletedText.rectTransform.rect.height * 1.5f);
	}

	private void Update () {
		if (_doStartTransition) {
			update_transition ();
		}
		if (_doCompleteTransition) {
			update_completed_transition ();
		}
		if (DEBUG && Input.GetKeyDown (KeyCode.W)) {
			Events.instance.Raise (new GameCompletedEvent (true));
		}
		if (DEBUG && Input.GetKeyDown (KeyCode.L)) {
			Events.instance.Raise (new GameCompletedEvent (false));
		}
	}

	private void update_transition () {
		Vector2 pos = TitleCard.rectTransform.anchoredPosition;
		// Moves PanSpeed * deltaTime of the remaining distance each frame; PanSpeed 5 at 0.02 s
		// covers 10%, nearing the target without exactly reaching it.
		pos.y = Mathf.Lerp (pos.y, TitleCard.rectTransform.rect.height * 1.5f, PanSpeed * Time.deltaTime);
		TitleCard.rectTransform.anchoredPosition = pos;
	}

	private void update_completed_transition () {
		Vector2 pos = GameCompletedText.rectTransform.anchoredPosition;
		pos.y = Mathf.Lerp (pos.y, _gameCompletedFinalPosition.y, PanSpeed * Time.deltaTime);
		GameCompletedText.rectTransform.anchoredPosition = pos;
	}

	private void player_joined_handler (PlayerCharacterSpawnedEvent e) {
		// Later spawns are ignored, so the fade starts only once.
		if (_doStartTransition == false) {
			_doStartTransition = true;
			// Fades to alpha 0 over PanSpeed seconds, ignoring time scale.
			StartPrompt.CrossFadeAlpha (0, PanSpeed, true);
		}
	}

	/// <summary>
	/// With DEBUG set, W and L can raise this repeatedly, so the text may switch results after the
	/// slide has started.
	/// </summary>
	private void game_completed_handler (GameCompletedEvent e) {
		if (e.GameWon) {
			Debug.Log ("Won");
			GameCompletedText.text = "YOU WIN";
			SubText.text = "YOU WIN";
		} else {
			Debug.Log ("Lost");
			GameCompletedText.text = "YOU LOSE";
			SubText.text = "YOU LOSE";
		}
		_doCompleteTransition = true;
	}
}
