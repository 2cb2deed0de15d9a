/// <summary>
/// Sound and music switches, kept in the saved game state. Setting musicOn tells onMusicSet.
/// </summary>
public static class AudioOption {

	public static System.Action<bool> onMusicSet;

	public static bool soundOn {
		get { return UserSession.Instance.GameState.soundOn; }
		set { UserSession.Instance.GameState.soundOn = value; }
	}

	public static bool musicOn {
		get { return UserSession.Instance.GameState.musicOn; }
		set {
			UserSession.Instance.GameState.musicOn = value;
			if(onMusicSet != null) onMusicSet(value);
		}
	}
}
