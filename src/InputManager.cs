/*
 * Turns Unity touches into begin, move, tap, double-tap and swipe callbacks, following one finger
 * at a time. The five-callback UpdateTouchControls does the work, and the other overloads and
 * UpdateSwipe fill in empty callbacks for the events they ignore, so callers run it once per
 * frame. When a PacketManager is given, each tap or swipe is also screen-normalized, serialized to
 * JSON through the nested Packet types and sent.
 */
using System;
using UnityEngine;
using LitJson;

[System.Serializable]
public class InputManager {

	public class TapInfo
	{
		public class Packet
		{
			public SerializedVec pos;
			public bool isDoubleTap;
		}

		public Vector3 pos;
		public bool isDoubleTap;

		public Packet Serialize ()
		{
			return new Packet
			{
				pos = new SerializedVec(pos),
				isDoubleTap = isDoubleTap
			};
		}

		public static TapInfo Unserialize(Packet packet)
		{
			return new TapInfo
			{
				pos = packet.pos.ToVec(),
				isDoubleTap = packet.isDoubleTap
			};
		}
	}

	public class SwipeInfo
	{
		public class Packet
		{
			public SerializedVec start;
			public SerializedVec end;
			public SerializedVec delta;
			public double startTime;
		}

		public Vector3 start;
		public Vector3 end;
		public Vector3 delta;
		public float startTime;

		public Packet Serialize ()
		{
			return new Packet
			{
				start = new SerializedVec(start),
				end = new SerializedVec(end),
				delta = new SerializedVec(delta),
				startTime = startTime
			};
		}

		public static SwipeInfo Unserialize(Packet packet)
		{
			return new SwipeInfo
			{
				start = packet.start.ToVec(),
				end = packet.end.ToVec(),
				delta = packet.delta.ToVec(),
				startTime = (float)packet.startTime
			};
		}
	}

	/// <summary>
	/// Holds vector components as doubles for the packets sent as JSON, and ToVec casts them back
	/// to float.
	/// </summary>
	public struct SerializedVec
	{
		public double x;
		public double y;
		public double z;

		public SerializedVec(Vector3 vector)
		{
			x = vector.x;
			y = vector.y;
			z = vector.z;
		}

		public Vector3 ToVec()
		{
			return new Vector3((float)x, (float)y, (float)z);
		}
	}

	public delegate bool WasHit(Vector2 pos);

	public WasHit				ValidateHit;
	public float				swipeThreshold = 45.0f;
	/// <summary>
	/// -1 means no finger is tracked; otherwise it holds the fingerId of the touch that began the
	/// current gesture.
	/// </summary>
	private int					_lastId = -1;
	private bool				_fingerMoved;
	private float				_time;
	private float				_lastTapTime;
	/// <summary>
	/// Seconds allowed between two tap ends for the second tap to count as a double tap.
	/// </summary>
	private float				_doubleTapThreshold = 0.6f;
	private Vector3				_startPos;
	private Vector3				_prevPos;
	private PacketManager		_packetMgr;

	public float doubleTapThreshold
	{
		get { return _doubleTapThreshold; }
	}

	public InputManager(PacketManager packetManager)
	{
		_packetMgr = packetManager;
	}

	public InputManager()
	{
		_packetMgr = null;
	}

	public void ResetLastId()
	{
		_lastId = -1;
	}

	public void Reset()
	{
		ResetLastId();
		_lastTapTime = 0;
		_time = 0;
		_startPos = new Vector3 ();
		_prevPos = new Vector3 ();
	}

	public void ResetDoubleTap()
	{
		_lastTapTime = 0.0f;
	}

	/// <summary>
	/// With no ValidateHit delegate, every touch may start a gesture.
	/// </summary>
	private bool CanInteract(Vector2 pos)
	{
		if (ValidateHit == null)
			return true;
		return ValidateHit (pos);
	}

	/// <summary>
	/// Calls onSwipe(true) for a rightward swipe and onSwipe(false) for a leftward one, but only
	/// when horizontal travel exceeds xLimit and vertical travel stays under yLimit; taps are
	/// ignored.
	/// </summary>
	public void UpdateSwipe(Action<bool> onSwipe, float xLimit, float yLimit)
	{
		UpdateTouchControls ((swipeInfo) => {

			if (Mathf.Abs(swipeInfo.delta.y) < yLimit && 
				Mathf.Abs(swipeInfo.delta.x) > xLimit) 
			{
				onSwipe (swipeInfo.delta.x > 0);
			}

		}, (tapInfo) => {	});
	}

	// Update the input. Pass 3 delgates: stuff to do when a touch begins, when the finger moves and when it ends.
	public void UpdateTouchControls (Action<TapInfo> OnBegan, Action<TapInfo> OnMove, Action<TapInfo> OnEnded)
	{
		UpdateTouchControls (
			(swipeInfo) => {}, 
			(TapInfo) => {},
			OnBegan,
			OnMove,
			OnEnded);
	}

	public void UpdateTouchControls (Action<SwipeInfo> OnSwipe, Action<TapInfo> OnTap)
	{
		UpdateTouchControls (
			OnSwipe,
			OnTap,
			(tapinfo) => {},
			(tapinfo) => {},
			(tapInfo) => {});
	}

	// Another version of it - this one allows for drags and gestures to be handled separately.
	public void UpdateTouchControls (Action<SwipeInfo> OnSwipe, Action<TapInfo> OnTap,
		Action<TapInfo> OnBegan, Action<TapInfo> OnMove, Action<TapInfo> OnEnded)
	{
		// Handles at most one relevant touch per call: each branch that acts returns, so later
		// touches in this frame are skipped.
		foreach (Touch touch in Input.touches)
		{
			if (touch.phase == TouchPhase.Stationary) {
				
			} else if (touch.phase == TouchPhase.Moved) {

				_fingerMoved = true;

				if (_lastId != -1) {
					if (touch.fingerId == _lastId) {
						// Move reports the frame's deltaPosition, not the absolute position.
						var tapinfo = new TapInfo(){ pos = touch.deltaPosition };
						OnMove (tapinfo);
						return;
					}
				}
			} else if (touch.phase == TouchPhase.Began) {

				// A new Began is ignored while another finger is being tracked.
				if (_lastId == -1) {
					if (CanInteract(touch.position)) {
						_lastId = touch.fingerId;

						_startPos = touch.position;
						_time = Time.realtimeSinceStartup;

						_fingerMoved = false;


						var tapinfo = new TapInfo(){ pos = _startPos };

						OnBegan (tapinfo);
						return;
					}
				}
			} else if (touch.phase == TouchPhase.Ended) {


				if (_lastId != -1) {
					if (touch.fingerId == _lastId) {

						var delta = touch.position - new Vector2(_startPos.x, _startPos.y);

						var swipe = false;
							
						// Distance is scaled by GameUtil.Ratio before it is compared with
						// swipeThreshold; below the threshold the release counts as a tap.
						if (delta.magnitude * GameUtil.Ratio < swipeThreshold) {
							swipe = false;
						} else {
							swipe = true;
						}

						if (!swipe) {
							// After a double tap, _lastTapTime is zeroed so a third quick tap
							// starts a new pair: taps ending at 1.0 s and 1.4 s make a double tap,
							// and one at 1.7 s is single.
							var doubleTap = (Time.realtimeSinceStartup - _lastTapTime) < _doubleTapThreshold;

							if (doubleTap) {
								_lastTapTime = 0;
							} else {
								_lastTapTime = Time.realtimeSinceStartup;
							}

							var tapInfo = new TapInfo(){pos = touch.position, isDoubleTap = doubleTap};
							OnTap(tapInfo);

							// Local callbacks get raw screen coordinates; only the sent copy is
							// normalized, after OnTap has run.
							if (_packetMgr != null)
							{
								tapInfo.pos = GameUtil.ScreenNormalizeVector(tapInfo.pos);
								tapInfo.isDoubleTap = doubleTap;
								_packetMgr.SendPacket("OnTap", JsonMapper.ToJson(tapInfo.Serialize()));
							}

							
						} else if (swipe) {

							// startTime is filled with the gesture's duration in seconds since
							// Began, not a timestamp.
							var swipeInfo = new SwipeInfo(){ 
								start = _startPos, 
								end = touch.position, 
								delta = delta,
								startTime = (Time.realtimeSinceStartup - _time),
							};

							OnSwipe(swipeInfo);

							if (_packetMgr != null)
							{
								swipeInfo.delta = GameUtil.ScreenNormalizeVector(swipeInfo.delta);
								swipeInfo.start = GameUtil.ScreenNormalizeVector(swipeInfo.start);
								swipeInfo.end = GameUtil.ScreenNormalizeVector(swipeInfo.end);
								_packetMgr.SendPacket("OnSwipe", JsonMapper.ToJson(swipeInfo.Serialize()));
							}

						}

						var tapinfo = new TapInfo(){ pos = touch.position };
						OnEnded (tapinfo);

						// Clearing _lastId lets the next Began start a new gesture.
						_fingerMoved = false;
						_lastId = -1;
						return;
										
					}
				}
			} else if (touch.phase == TouchPhase.Canceled && touch.fingerId == _lastId) {

				// A cancelled touch makes no tap or swipe, but frees tracking for the next Began.
				_fingerMoved = false;
				_lastId = -1;
				return;
			}
		}
	}
}
