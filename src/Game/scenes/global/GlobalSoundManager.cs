/*
 * Plays game sounds by instancing short-lived audio player scenes and parenting them under the
 * Audio node of the Game node at /root/Game. Scenes and streams are loaded once into static
 * fields. Each static method picks a scene, sets its stream or pitch, volume and position, then
 * adds the node. The methods are static but reach the tree through Instance, so the manager must
 * be instantiated first. A shared counter of live frog sounds quiets crowded ambient sounds and
 * caps uncontrolled croaks, jumps and tongue sounds.
 */
using Game.scenes.global.audio;
using Game.scenes.global.audio.frog;
using Godot;

namespace Game.scenes.global
{
	public partial class GlobalSoundManager : Node
	{
		/// <summary>
		/// Loaded with CacheMode.Reuse when the class is first touched, so every call instantiates
		/// from the same PackedScene rather than reloading the file.
		/// </summary>
		static PackedScene UIAudioPlayerScene = (PackedScene)ResourceLoader.Load("res://scenes/global/audio/UIAudioPlayer.tscn", null, ResourceLoader.CacheMode.Reuse);

		static PackedScene FlyHitAudioPlayerScene = (PackedScene)ResourceLoader.Load("res://scenes/global/audio/flies/FlyHitAudioPlayer.tscn", null, ResourceLoader.CacheMode.Reuse);
		static PackedScene FlySpawnedAudioPlayerScene = (PackedScene)ResourceLoader.Load("res://scenes/global/audio/flies/FlySpawnedAudioPlayer.tscn", null, ResourceLoader.CacheMode.Reuse);

		static PackedScene FrogTongueAudioPlayerScene = (PackedScene)ResourceLoader.Load("res://scenes/global/audio/frog/FrogTongueAudioPlayer.tscn", null, ResourceLoader.CacheMode.Reuse);
		static PackedScene FrogScreamAudioPlayerScene = (PackedScene)ResourceLoader.Load("res://scenes/global/audio/frog/FrogScreamAudioPlayer.tscn", null, ResourceLoader.CacheMode.Reuse);
		static PackedScene FrogBurpAudioPlayerScene = (PackedScene)ResourceLoader.Load("res://scenes/global/audio/frog/FrogBurpAudioPlayer.tscn", null, ResourceLoader.CacheMode.Reuse);

		/// <summary>
		/// Each UI call hands one of these streams to a fresh UIAudioPlayer; the volume offset is
		/// chosen per method below.
		/// </summary>
		static AudioStream HoverButtonAudioStream = (AudioStream)ResourceLoader.Load("res://assets/sound/ui/Pop sound 5.wav", null, ResourceLoader.CacheMode.Reuse);
		static AudioStream ClickedButtonAudioStream = (AudioStream)ResourceLoader.Load("res://assets/sound/ui/Pop sound 1.wav", null, ResourceLoader.CacheMode.Reuse);
		static AudioStream PurchaseAudioStream = (AudioStream)ResourceLoader.Load("res://assets/sound/ui/Coins 8.wav", null, ResourceLoader.CacheMode.Reuse);
		static AudioStream SellAudioStream = (AudioStream)ResourceLoader.Load("res://assets/sound/ui/Coins 16.wav", null, ResourceLoader.CacheMode.Reuse);
		static AudioStream FrogSelectedAudioStream = (AudioStream)ResourceLoader.Load("res://assets/sound/ui/Special Click Sound 6.wav", null, ResourceLoader.CacheMode.Reuse);

		/// <summary>
		/// Number of frog sounds still playing. Croak, jump, scream and burp calls raise it, and
		/// CroakComplete lowers it when a player's Completed event fires. It is compared against
		/// CroakDensity from the settings to cap and quieten ambient sounds.
		/// </summary>
		static int CurrentCroakTotal = 0;

		/// <summary>
		/// Set from the scene instance, not a constructor; every Play method dereferences it, so
		/// calling one before the manager scene is instantiated throws a NullReferenceException.
		/// </summary>
		public static GlobalSoundManager Instance;


		public override void _Notification(int what)
		{
			// Captures the node as soon as its scene is instantiated rather than waiting for
			// _Ready.
			if (what == NotificationSceneInstantiated)
			{
				Instance = this;
			}
		}


		public static void PlayUIHovered()
		{
			// A new player per call lets overlapping UI sounds play together; StreamToPlay is
			// assigned before the node joins the tree.
			UIAudioPlayer Audio = UIAudioPlayerScene.Instantiate<UIAudioPlayer>();
			Audio.StreamToPlay = HoverButtonAudioStream;

			// Resolved by absolute path through Instance, so Instance must be inside the tree that
			// holds /root/Game.
			Instance.GetNode<Game>("/root/Game").Audio.AddChild(Audio);
		}
		public static void PlayUIClicked()
		{
			UIAudioPlayer Audio = UIAudioPlayerScene.Instantiate<UIAudioPlayer>();
			Audio.StreamToPlay = ClickedButtonAudioStream;

			Instance.GetNode<Game>("/root/Game").Audio.AddChild(Audio);
		}
		public static void PlayClickedFrog()
		{
			UIAudioPlayer Audio = UIAudioPlayerScene.Instantiate<UIAudioPlayer>();
			Audio.StreamToPlay = FrogSelectedAudioStream;
			// The offsets are 1.3 dB here, 2.3 dB for a purchase and 3.0 dB for a sale, while
			// hover and click keep the scene's own volume.
			Audio.VolumeDb = 1.3f;

			Instance.GetNode<Game>("/root/Game").Audio.AddChild(Audio);
		}
		public static void PlayPurchased()
		{
			UIAudioPlayer Audio = UIAudioPlayerScene.Instantiate<UIAudioPlayer>();
			Audio.StreamToPlay = PurchaseAudioStream;
			Audio.VolumeDb = 2.3f;

			Instance.GetNode<Game>("/root/Game").Audio.AddChild(Audio);
		}
		public static void PlaySold()
		{
			UIAudioPlayer Audio = UIAudioPlayerScene.Instantiate<UIAudioPlayer>();
			Audio.StreamToPlay = SellAudioStream;
			Audio.VolumeDb = 3.0f;
			Instance.GetNode<Game>("/root/Game").Audio.AddChild(Audio);
		}

		public static void PlayFrogSound(FrogSaveData frogSaveData, Vector2 globalPosition, bool isPlayerControlled = false)
		{
			// Uncontrolled sounds are dropped once the live count reaches three times
			// CroakDensity. With a density of 4 the limit is 12, so the thirteenth overlapping
			// sound is skipped. Player-controlled sounds always bypass this cap.
			if(!isPlayerControlled && CurrentCroakTotal >= GlobalCurrentRunManager.SettingsSaveData.CroakDensity * 3.0f)
			{
				return;
			}

			// pitchScale is always replaced below; volumeDb starts at -5 dB for a normal ambient
			// croak.
			float pitchScale = 0.0f;
			float volumeDb = -5.0f;

			// Above half the cap the croak is quieted: with CroakDensity 4 the threshold is 6, so
			// once seven or more sounds are live, new ones play at -20 dB.
			if (CurrentCroakTotal > GlobalCurrentRunManager.SettingsSaveData.CroakDensity * 1.5f)
			{
				volumeDb = -20.0f;
			}

			bool shouldEmitCompletedSignal = true;

			// Counted before the player exists; the matching decrement only arrives through
			// CroakComplete when Completed fires.
			CurrentCroakTotal++;
			if (isPlayerControlled)
			{
				// Applied after the crowding check, so the player's own frog is heard at 2.5 dB
				// however many sounds are live.
				volumeDb = 2.5f;
			}
			PackedScene toLoad;
			// A positive TimeLeftUntilGrown marks a baby, which supplies its own scene and pitch;
			// zero or below uses the adult data.
			if (frogSaveData.TimeLeftUntilGrown > 0)
			{
				toLoad = GlobalDataManager.GetFrogDataFromFrogSave(frogSaveData).BabyCroakData.CroakAudioPlayer;
				pitchScale = GlobalDataManager.GetFrogDataFromFrogSave(frogSaveData).BabyCroakData.PitchScale;
			}
			else
			{
				toLoad = GlobalDataManager.GetFrogDataFromFrogSave(frogSaveData).AdultCroakData.CroakAudioPlayer;
				pitchScale = GlobalDataManager.GetFrogDataFromFrogSave(frogSaveData).AdultCroakData.PitchScale;
			}

			FrogAudioPlayer Audio = toLoad.Instantiate<FrogAudioPlayer>();

			Audio.PitchScale = pitchScale;
			Audio.VolumeDb = volumeDb;

			Audio.GlobalPosition = globalPosition;
			Instance.GetNode<Game>("/root/Game").Audio.AddChild(Audio);
			if(shouldEmitCompletedSignal)
			{
				// Subscribed through Instance so the shared counter drops when this sound
				// finishes.
				Audio.Completed += Instance.CroakComplete;
			}			
		}
	
		public static void PlayTongueSound(FrogSaveData frogSaveData, Vector2 globalPosition, bool isPlayerControlled = false)
		{
			// Uses a strict greater-than, so with density 4 a tongue sound still plays at 12 live
			// sounds, where PlayFrogSound would stop. It reads the counter but never changes it or
			// subscribes to Completed.
			if (!isPlayerControlled && CurrentCroakTotal > GlobalCurrentRunManager.SettingsSaveData.CroakDensity * 3.0f)
			{
				return;
			}

			float volumeDb = 1.0f;

			if (CurrentCroakTotal > GlobalCurrentRunManager.SettingsSaveData.CroakDensity * 1.5f)
			{
				volumeDb = -20.0f;
			}
			
			if (isPlayerControlled)
			{
				volumeDb = 2.5f;
			}
			FrogAudioPlayer Audio = FrogTongueAudioPlayerScene.Instantiate<FrogAudioPlayer>();

			if (frogSaveData.TimeLeftUntilGrown > 0)
			{
				// One tongue scene serves all frogs; pitch sits 0.25 above the croak pitch, so a
				// baby pitch of 1.2 gives 1.45.
				Audio.PitchScale = GlobalDataManager.GetFrogDataFromFrogSave(frogSaveData).BabyCroakData.PitchScale + 0.25f;
			}
			else
			{
				Audio.PitchScale = GlobalDataManager.GetFrogDataFromFrogSave(frogSaveData).AdultCroakData.PitchScale + 0.25f;
			}
			Audio.VolumeDb = volumeDb;
			Audio.GlobalPosition = globalPosition;
			Instance.GetNode<Game>("/root/Game").Audio.AddChild(Audio);
		}

		
		public static void PlayFrogJumpSound(FrogSaveData frogSaveData, Vector2 globalPosition, bool isPlayerControlled = false)
		{
			// Same counting as a croak, but with a strict greater-than cap, the frog data's
			// JumpAudioPlayer, and -22 dB when crowded.
			if (!isPlayerControlled && CurrentCroakTotal > GlobalCurrentRunManager.SettingsSaveData.CroakDensity * 3.0f)
			{
				return;
			}

			float pitchScale = 0.0f;
			float volumeDb = -5.0f;

			if (CurrentCroakTotal > GlobalCurrentRunManager.SettingsSaveData.CroakDensity * 1.5f)
			{
				volumeDb = -22.0f;
			}

			bool shouldEmitCompletedSignal = true;

			CurrentCroakTotal++;
			if (isPlayerControlled)
			{
				volumeDb = 2.5f;
			}
			PackedScene toLoad;
			if (frogSaveData.TimeLeftUntilGrown > 0)
			{
				toLoad = GlobalDataManager.GetFrogDataFromFrogSave(frogSaveData).BabyCroakData.JumpAudioPlayer;
				pitchScale = GlobalDataManager.GetFrogDataFromFrogSave(frogSaveData).BabyCroakData.PitchScale;
			}
			else
			{
				toLoad = GlobalDataManager.GetFrogDataFromFrogSave(frogSaveData).AdultCroakData.JumpAudioPlayer;
				pitchScale = GlobalDataManager.GetFrogDataFromFrogSave(frogSaveData).AdultCroakData.PitchScale;
			}

			FrogAudioPlayer Audio = toLoad.Instantiate<FrogAudioPlayer>();

			Audio.PitchScale = pitchScale;
			Audio.VolumeDb = volumeDb;
			Audio.GlobalPosition = globalPosition;
			Instance.GetNode<Game>("/root/Game").Audio.AddChild(Audio);
			if (shouldEmitCompletedSignal)
			{
				Audio.Completed += Instance.CroakComplete;
			}
		}
		public static void PlayFrogScreamSound(FrogSaveData frogSaveData, Vector2 globalPosition, bool isPlayerControlled = false)
		{
			// There is no cap here: a scream plays even past three times CroakDensity, yet still
			// adds to the counter. The 1.5 start is always overwritten.
			float pitchScale = 1.5f;
			float volumeDb = 5.0f;

			if (CurrentCroakTotal > GlobalCurrentRunManager.SettingsSaveData.CroakDensity * 1.5f)
			{
				volumeDb = -2.0f;
			}

			bool shouldEmitCompletedSignal = true;

			CurrentCroakTotal++;
			if (isPlayerControlled)
			{
				volumeDb = 2.5f;
			}
			PackedScene toLoad;
			if (frogSaveData.TimeLeftUntilGrown > 0)
			{
				toLoad = GlobalDataManager.GetFrogDataFromFrogSave(frogSaveData).BabyCroakData.CroakAudioPlayer;
				pitchScale = GlobalDataManager.GetFrogDataFromFrogSave(frogSaveData).BabyCroakData.PitchScale;
			}
			else
			{
				toLoad = GlobalDataManager.GetFrogDataFromFrogSave(frogSaveData).AdultCroakData.CroakAudioPlayer;
				pitchScale = GlobalDataManager.GetFrogDataFromFrogSave(frogSaveData).AdultCroakData.PitchScale;
			}

			// Clamped to at least 1.0, so a croak pitch of 0.8 screams at 1.0 while 1.3 stays 1.3.
			if(pitchScale < 1.0f)
			{
				pitchScale = 1.0f;	
			}

			FrogAudioPlayer Audio = FrogScreamAudioPlayerScene.Instantiate<FrogAudioPlayer>();

			Audio.PitchScale = pitchScale;
			Audio.VolumeDb = volumeDb;
			Audio.GlobalPosition = globalPosition;
			Instance.GetNode<Game>("/root/Game").Audio.AddChild(Audio);
			if (shouldEmitCompletedSignal)
			{
				Audio.Completed += Instance.CroakComplete;
			}
		}
		public static void PlayFrogBurpSound(FrogSaveData frogSaveData, Vector2 globalPosition, bool isPlayerControlled = false)
		{
			float pitchScale = 1.5f;
			// Starts at 10 dB, louder than the scream, and drops to -2 dB once more than 1.5 times
			// CroakDensity sounds are live.
			float volumeDb = 10.0f;

			if (CurrentCroakTotal > GlobalCurrentRunManager.SettingsSaveData.CroakDensity * 1.5f)
			{
				volumeDb = -2.0f;
			}

			bool shouldEmitCompletedSignal = true;

			CurrentCroakTotal++;
			if (isPlayerControlled)
			{
				volumeDb = 2.5f;
			}
			PackedScene toLoad;
			if (frogSaveData.TimeLeftUntilGrown > 0)
			{
				toLoad = GlobalDataManager.GetFrogDataFromFrogSave(frogSaveData).BabyCroakData.CroakAudioPlayer;
				pitchScale = GlobalDataManager.GetFrogDataFromFrogSave(frogSaveData).BabyCroakData.PitchScale;
			}
			else
			{
				toLoad = GlobalDataManager.GetFrogDataFromFrogSave(frogSaveData).AdultCroakData.CroakAudioPlayer;
				pitchScale = GlobalDataManager.GetFrogDataFromFrogSave(frogSaveData).AdultCroakData.PitchScale;
			}

			// Same floor of 1.0 as the scream.
			if (pitchScale < 1.0f)
			{
				pitchScale = 1.0f;
			}

			FrogAudioPlayer Audio = FrogBurpAudioPlayerScene.Instantiate<FrogAudioPlayer>();

			Audio.PitchScale = pitchScale;
			Audio.VolumeDb = volumeDb;
			Audio.GlobalPosition = globalPosition;
			Instance.GetNode<Game>("/root/Game").Audio.AddChild(Audio);
			if (shouldEmitCompletedSignal)
			{
				Audio.Completed += Instance.CroakComplete;
			}
		}
		public static void PlayHitFly(Vector2 globalPosition)
		{
			// Fly sounds use FrogAudioPlayer for positioned playback but are never counted, capped
			// or subscribed.
			FrogAudioPlayer Audio = FlyHitAudioPlayerScene.Instantiate<FrogAudioPlayer>();

			Audio.GlobalPosition = globalPosition;
			Instance.GetNode<Game>("/root/Game").Audio.AddChild(Audio);
		}
		public static void PlaySpawnedFly(Vector2 globalPosition)
		{
			FrogAudioPlayer Audio = FlySpawnedAudioPlayerScene.Instantiate<FrogAudioPlayer>();

			Audio.GlobalPosition = globalPosition;
			Instance.GetNode<Game>("/root/Game").Audio.AddChild(Audio);
		}
		/// <summary>
		/// Handles Completed from counted frog sounds, lowering the counter by one per finished
		/// sound.
		/// </summary>
		private void CroakComplete()
		{
			CurrentCroakTotal--;
		}
	}
}
