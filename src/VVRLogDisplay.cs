/*
 * Debug overlay. When the persisted panel type is Log, every Unity log message is collected,
 * repeats are merged and the whole list is redrawn as colored rich text, with stack traces for
 * errors and exceptions. While activated it also shows a smoothed frame time and FPS. The touch
 * drag delta adds to the scroll view's velocity every frame.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class VVRLogDisplay : MonoBehaviour {
	/// <summary>
	/// Filled with frame time and rounded FPS, for example 16.7 msf and 60 FPS on two lines.
	/// </summary>
	const string DISPLAY_TEXT_FORMAT = "{0} msf\n({1} FPS)";

	/// <summary>
	/// One optional decimal: 16.666 shows as 16.7, and values below 1 lose the leading zero.
	/// </summary>
	const string MSF_FORMAT = "#.#";

	const float MS_PER_SEC = 1000f;

	[System.Serializable]
	public class Log {
		public string message;
		public string stackTrace;
		public LogType logType;
		/// <summary>
		/// Counts the identical messages merged into this entry.
		/// </summary>
		public int repeatCount = 1;

		public Log( string messageIn, string stackTraceIn, LogType logTypeIn ) {
			message = messageIn;
			stackTrace = stackTraceIn;
			logType = logTypeIn;
			repeatCount = 1;
		}
	}

	[SerializeField]
	private CanvasGroup globalVisibilityCanvas;
	[SerializeField]
	private Text logTextField;
	[SerializeField]
	private Text fpsTextField;

	[SerializeField]
	private ScrollRect logTextScroller;

	[SerializeField]
	private float scrollSensitivity = 80f;

	bool activated = false;

	List<Log> logs;

	// Update is called once per frame
	void Update () {
		// Scrolling is applied even while the panel is hidden.
		Vector2 scroll = Vector2.up * scrollSensitivity * EagerTouch.delta.y;
		logTextScroller.velocity += scroll;

		if( activated ) {
			updateFPS( );
		}
	}

	// Use this for initialization
	void Awake() {
		logs = new List<Log>();
		if( PersistentDataManager.GetDebugPanelType( ) == DebugPanelType.Log ) {
			// Only the Log panel type subscribes to log messages; with any other type the list
			// stays empty.
			Application.logMessageReceived += handleLog;
		}
		else if( PersistentDataManager.GetDebugPanelType( ) == DebugPanelType.Fps ) {

		}
		// The panel starts hidden.
		Activate( false );
	}

	void OnDestroy() {
		// Removing a handler that was never added has no effect on a C# event.
		Application.logMessageReceived -= handleLog;
	}

	public void ToggleActive() {
		Activate( !activated );
	}

	public void Activate( bool activeIn ) {
		activated = activeIn;
		globalVisibilityCanvas.gameObject.SetActive( activated );
		SetVisibility( activated );
	}

	public void ClearLogs() {
		logs = new List<Log>( );
		displayLogs( );
	}

	public void SetVisibility( bool newVis ) {
		globalVisibilityCanvas.alpha = ( newVis ? 1.0f : 0.0f );
	}

	float fps = 60f;

	void addMessage( Log newMessage ) {
		for( int i = 0; i < logs.Count; i++ ) {
			// Two logs merge when their message and stack trace match, whatever their type.
			if( newMessage.message == logs[ i ].message && newMessage.stackTrace == logs[ i ].stackTrace ) {
				logs[ i ].repeatCount++;
				return;
			}
		}

		logs.Add( newMessage );
	}

	void handleLog( string message, string stackTrace, LogType type ) {
		addMessage( new Log( message, stackTrace, type ) );
		displayLogs( );
	}

	void displayLogs() {
		logTextField.text = string.Empty;
		for( int i = 0; i < logs.Count; i++ ) {
			string entryColor = "<color=#828282FF>";
			string colorClose = "</color>";
			string stackTraceText = string.Empty;
			switch( logs[ i ].logType ) {
				case LogType.Log:
					entryColor = "<color=#727272FF>L: ";
					break;
				case LogType.Warning:
					entryColor = "<color=#F0D43AFF>W:";
					break;
				case LogType.Error:
					entryColor = "<color=#E25130FF>E:";
					// Only errors and exceptions show their stack trace, in dark red on the next
					// line; Assert keeps the default gray with no prefix.
					stackTraceText = ( "<color=#440000FF>\n" + logs[ i ].stackTrace + "</color>" );
					break;
				case LogType.Exception:
					entryColor = "<color=#E25130FF>E:";
					stackTraceText = ( "<color=#440000FF>\n" + logs[ i ].stackTrace + "</color>" );
					break;
			}

			logTextField.text = logTextField.text + entryColor + logs[ i ].message + " (" + logs[ i ].repeatCount + ")" + colorClose + stackTraceText + '\n';
		}
	}

	void updateFPS() {
		float dt = Time.unscaledDeltaTime;
		// Exponential smoothing with about half a second of memory: at 60 FPS dt is 0.0167, so
		// each frame moves the estimate about 3% toward the new value.
		float interpolationConstant = dt / ( 0.5f + dt );
		float newFps = 1.0f / dt;
		fps = Mathf.Lerp( fps, newFps, interpolationConstant );

		// Frame time in milliseconds from the smoothed rate: 60 FPS gives 16.7.
		float msf = ( MS_PER_SEC / fps );
		fpsTextField.text = string.Format( DISPLAY_TEXT_FORMAT, msf.ToString( MSF_FORMAT ), Mathf.RoundToInt( fps ) );
	}
}
