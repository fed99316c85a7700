/*
 * Runs the pause or start menu popup: five pages (main, options, graphics, audio, reset) share one
 * panel, and only one page is visible at a time. Node fields are filled and every button and
 * slider handler is attached when the scene is instantiated, before _Ready. _Ready slides the
 * panel in and loads the saved settings into the controls. Each control writes straight into
 * GlobalCurrentRunManager.SettingsSaveData and asks GlobalSettingsManager to apply it. Closing
 * saves the settings, slides the panel out, hands input back to the world and frees the node once
 * the animation ends.
 */
using Godot;
using GodotUtilities;
using ZallaRo;

namespace Game.scenes.global.ui.pop_ups
{
	public partial class OptionsPopup : MarginContainer, IInputHandler
	{
		/// <summary>
		/// Emitted as soon as closing starts, not after the node is freed.
		/// </summary>
		[Signal]
		public delegate void ClosedEventHandler();

		/// <summary>
		/// Read only in _Ready, so it must be set before the popup enters the tree for the button
		/// label to match.
		/// </summary>
		public bool IsStart {get; set;}

		[Node]
		private Button StartButton;
		[Node]
		private Button OptionsButton;
		[Node]
		private Button WishlistButton;
		[Node]
		private Button DiscordButton;
		[Node]
		private Button ExitButton;
		[Node]
		private Button AudioButton;
		[Node]
		private Button GraphicsButton;
		[Node]
		private Button ResetPageButton;
		[Node]
		private Button OptionsBackButton;
		[Node]
		private Button GraphicsBackButton;
		[Node]
		private CheckButton FullscreenButton;
		[Node]
		private CheckButton BorderlessButton;
		[Node]
		private CheckButton VSyncButton;
		[Node]
		private MarginContainer WindowSizeControls;
		[Node]
		private Button WindowSizeSmallerButton;
		[Node]
		private Button WindowSizeLargerButton;
		[Node]
		private Button AudioBackButton;
		[Node]
		private HSlider MasterVolumeSlider;
		[Node]
		private HSlider SoundEffectsSlider;
		[Node]
		private HSlider UIVolumeSlider;
		[Node]
		private HSlider MusicVolumeSlider;
		[Node]
		private HSlider CroakingVolumeSlider;
		[Node]
		private HSlider CroakDensitySlider;
		[Node]
		private Button ResetPageYesButton;
		[Node]
		private Button ResetPageBackButton;
		[Node]
		private MarginContainer MainPage;
		[Node]
		private MarginContainer OptionsPage;
		[Node]
		private MarginContainer GraphicsPage;
		[Node]
		private MarginContainer AudioPage;
		[Node]
		private MarginContainer GameResetPage;
		private MarginContainer CurrentPage;
		private Tween Tween;
		[Node]
		protected PanelContainer Background;
		[Node]
		protected MarginContainer TweenContainer;
		/// <summary>
		/// Instantiation happens before _Ready, so WireNodes must fill the [Node] fields here,
		/// before any subscription below touches them. Registering as the input handler here means
		/// Back closes this popup rather than reaching the game.
		/// </summary>
		public override void _Notification(int what)
		{
			if (what == NotificationSceneInstantiated)
			{
				this.WireNodes();
				GlobalInputManager.SetInputHandler(this);
				StartButton.ButtonUp += StartButtonPressed;
				ExitButton.ButtonUp += ExitPressed;
				OptionsButton.ButtonUp += OptionsButtonPressed;
				WishlistButton.Pressed += WishlistButtonPressed;
				DiscordButton.Pressed += DiscordButtonPressed;

				// The wishlist link is offered only in the demo build.
				if(!GlobalFeatureManager.IsDemo())
				{
					WishlistButton.Visible = false;
				}

				OptionsBackButton.ButtonUp += OptionsBackButtonPressed;
				GraphicsButton.ButtonUp += GraphicsButtonPressed;
				AudioButton.ButtonUp += AudioButtonPressed;
				ResetPageButton.ButtonUp += ResetPageButtonPressed;

				GraphicsBackButton.ButtonUp += GraphicsBackButtonPressed;
				FullscreenButton.ButtonUp += FullscreenButtonPressed;
				BorderlessButton.ButtonUp += BorderlessButtonPressed;
				VSyncButton.ButtonUp += VSyncButtonPressed;
				WindowSizeLargerButton.ButtonUp += WindowSizeBiggerPressed;
				WindowSizeSmallerButton.ButtonUp += WindowSizeSmallerPressed;

				AudioBackButton.ButtonUp += AudioBackButtonPressed;
				
				MasterVolumeSlider.ValueChanged += MasterVolumeSliderValueChanged;
				SoundEffectsSlider.ValueChanged += SoundEffectsSliderValueChanged;
				UIVolumeSlider.ValueChanged += UIVolumeSliderValueChanged;
				MusicVolumeSlider.ValueChanged += MusicVolumeSliderValueChanged;
				CroakingVolumeSlider.ValueChanged += CroakingVolumeSliderValueChanged;
				CroakDensitySlider.ValueChanged += CroakDensitySliderValueChanged;

				ResetPageBackButton.ButtonUp += ResetPageBackButtonPressed;
				ResetPageYesButton.ButtonUp += ResetYesButtonPressed;
				
			}
		}

		/// <summary>
		/// Tries the app's own link scheme first and falls back to the web address only when the
		/// shell call does not return Ok.
		/// </summary>
		private void DiscordButtonPressed()
		{
			if(OS.ShellOpen("discord://discord.com/invite/INVITE_CODE") != Error.Ok)
			{
				OS.ShellOpen("https://discord.gg/INVITE_CODE");
			}
		}

		/// <summary>
		/// Same fallback as the Discord button: app link first, web page if that fails.
		/// </summary>
		private void WishlistButtonPressed()
		{
			if(OS.ShellOpen("steam://advertise/STEAM_APP_ID") != Error.Ok)
			{
				OS.ShellOpen("https://store.steampowered.com/app/STEAM_APP_ID/Croakoloco");
			}
		}
		/// <summary>
		/// Loading values after the entry tween starts is harmless, since SetCurrentValues uses the
		/// NoSignal setters.
		/// </summary>
		public override void _Ready()
		{
			StartDisplay();
			SetCurrentValues();
			OpenPage(MainPage);

			if(IsStart)
			{
				StartButton.Text = "Start";
			}
			else
			{
				StartButton.Text = "Continue";
			}
		}
		/// <summary>
		/// The NoSignal setters keep the ValueChanged and toggle handlers from firing, so loading
		/// saved values does not write them back or reapply them. Window size controls are hidden
		/// while fullscreen, matching FullscreenButtonPressed.
		/// </summary>
		private void SetCurrentValues()
		{
			var data = GlobalCurrentRunManager.SettingsSaveData;
			
			MasterVolumeSlider.SetValueNoSignal(data.MasterVolume);
			SoundEffectsSlider.SetValueNoSignal(data.SoundEffectsVolume);
			UIVolumeSlider.SetValueNoSignal(data.UISoundEffectsVolume);
			MusicVolumeSlider.SetValueNoSignal(data.MusicVolume);
			CroakingVolumeSlider.SetValueNoSignal(data.CroakVolume);
			CroakDensitySlider.SetValueNoSignal(data.CroakDensity);

			FullscreenButton.SetPressedNoSignal(data.FullscreenEnabled);
			BorderlessButton.SetPressedNoSignal(data.BorderlessEnabled);
			VSyncButton.SetPressedNoSignal(data.VsyncEnabled);

			WindowSizeControls.Visible = !data.FullscreenEnabled;
		}

		private void ResetPageBackButtonPressed()
		{
			OpenPage(OptionsPage);
		}

		private void AudioBackButtonPressed()
		{
			OpenPage(OptionsPage);
		}

		private void GraphicsBackButtonPressed()
		{
			OpenPage(OptionsPage);
		}

		private void AudioButtonPressed()
		{
			OpenPage(AudioPage);
		}
		
		private void GraphicsButtonPressed()
		{
			OpenPage(GraphicsPage);
		}
		
		private void OptionsBackButtonPressed()
		{
			OpenPage(MainPage);
		}
		
		private void OptionsButtonPressed()
		{
			OpenPage(OptionsPage);
		}

		private void ResetPageButtonPressed()
		{
			OpenPage(GameResetPage);
		}

		/// <summary>
		/// Every page is hidden first, so exactly one page stays visible whichever page was open
		/// before.
		/// </summary>
		private void OpenPage(MarginContainer page)
		{
			MainPage.Visible = false;
			OptionsPage.Visible = false;
			GraphicsPage.Visible = false;
			AudioPage.Visible = false;
			GameResetPage.Visible = false;

			page.Visible = true;
			CurrentPage = page;
		}

		/// <summary>
		/// Saves before quitting, because the tree is torn down right after.
		/// </summary>
		private void ExitPressed()
		{
			GlobalSaveManager.SaveGame();
			GetTree().Quit();
		}

		private void StartButtonPressed()
		{
			GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(new Color(1,1,1,1f));
			StartDestroy();
		}


		/// <summary>
		/// Each toggle stores the new state in the shared settings data, then asks the settings
		/// manager to apply it; the order matters because the apply call is given no argument.
		/// </summary>
		private void VSyncButtonPressed()
		{
			GlobalCurrentRunManager.SettingsSaveData.VsyncEnabled = VSyncButton.ButtonPressed;
			GlobalSettingsManager.ApplyVsync();
		}
		
		private void BorderlessButtonPressed()
		{
			GlobalCurrentRunManager.SettingsSaveData.BorderlessEnabled = BorderlessButton.ButtonPressed;
			GlobalSettingsManager.ApplyBorderless();
		}

		/// <summary>
		/// WindowSize is reset to 0 on every fullscreen toggle, both on and off. The size buttons
		/// are then hidden while fullscreen is on.
		/// </summary>
		private void FullscreenButtonPressed()
		{
			GlobalCurrentRunManager.SettingsSaveData.FullscreenEnabled = FullscreenButton.ButtonPressed;
			GlobalCurrentRunManager.SettingsSaveData.WindowSize = 0;
			GlobalSettingsManager.ApplyFullscreen();
			WindowSizeControls.Visible = !GlobalCurrentRunManager.SettingsSaveData.FullscreenEnabled;
		}

		/// <summary>
		/// Window size is not stored here; GlobalSettingsManager handles the step.
		/// </summary>
		private void WindowSizeBiggerPressed()
		{
			GlobalSettingsManager.ApplyWindowBigger();
		}
		
		private void WindowSizeSmallerPressed()
		{
			GlobalSettingsManager.ApplyWindowSmaller();
		}


		/// <summary>
		/// Slider values are cut down to ints by the cast, so 42.7 is stored as 42. Croak density
		/// is only stored here, with no apply call.
		/// </summary>
		private void CroakDensitySliderValueChanged(double value)
		{
			GlobalCurrentRunManager.SettingsSaveData.CroakDensity = (int)value;
		}
		
		private void CroakingVolumeSliderValueChanged(double value)
		{
			GlobalCurrentRunManager.SettingsSaveData.CroakVolume = (int)value;
			GlobalSettingsManager.SetCroakVolume();
		}
		
		private void MusicVolumeSliderValueChanged(double value)
		{
			GlobalCurrentRunManager.SettingsSaveData.MusicVolume = (int)value;
			GlobalSettingsManager.SetMusicVolume();
		}
		
		private void UIVolumeSliderValueChanged(double value)
		{
			GlobalCurrentRunManager.SettingsSaveData.UISoundEffectsVolume = (int)value;
			GlobalSettingsManager.SetUISoundEffectsVolume();
		}
		
		private void SoundEffectsSliderValueChanged(double value)
		{
			GlobalCurrentRunManager.SettingsSaveData.SoundEffectsVolume = (int)value;
			GlobalSettingsManager.SetSoundEffectsVolume();
		}
		
		private void MasterVolumeSliderValueChanged(double value)
		{
			GlobalCurrentRunManager.SettingsSaveData.MasterVolume = (int)value;
			GlobalSettingsManager.SetMasterVolume();
		}

		/// <summary>
		/// Starts the reset on the Game node at the tree root, then returns to the main page
		/// without closing the popup.
		/// </summary>
		private void ResetYesButtonPressed()
		{
			GetNode<Game>("/root/Game").StartCompleteReset(false);
			OpenPage(MainPage);
		}


		/// <summary>
		/// Fires on release rather than press, and closes the popup the same way as Continue.
		/// </summary>
		public void HandleInputEvent(InputEvent input)
		{
			if(Input.IsActionJustReleased(InputEventType.Back.Value))
			{
				StartDestroy();
			}		
		}

		/// <summary>
		/// Starts the container 700 pixels down and transparent, then tweens in parallel: the
		/// background fades in over 0.5s, the container fades in over 0.3s, and its top margin
		/// eases to 0 over 0.4s.
		/// </summary>
		protected void StartDisplay()
		{
			Tween = GlobalTweenFactory.Create();

			TweenContainer.AddThemeConstantOverride("margin_top", 700);
			TweenContainer.Modulate = new Color(1,1,1,0f);

			Tween.SetParallel();
			Tween.TweenProperty(Background, "modulate", new Color(1,1,1,1f), 0.5f);
			Tween.TweenProperty(TweenContainer, "modulate", new Color(1,1,1,1f), 0.3f);
			Tween.TweenProperty(TweenContainer, "theme_override_constants/margin_top", 0, 0.4f).SetTrans(Tween.TransitionType.Quart);
		}

		/// <summary>
		/// The old tween is disposed first so a close during the entry animation does not leave two
		/// tweens fighting over the same properties. The three exit tweens run in parallel.
		/// SetParallel(false) makes the Destroy callback a following step, so it waits for the
		/// longest tween, 0.5s. Input goes back to the world and Closed is emitted at once, before
		/// the fade ends.
		/// </summary>
		protected void StartDestroy()
		{
			GlobalSaveManager.SaveSettings();

			GlobalTweenFactory.DisposeProperly(Tween);
			Tween = GlobalTweenFactory.Create();
			Tween.SetParallel();
			Tween.TweenProperty(Background, "modulate", new Color(1,1,1,0f), 0.5f);
			Tween.TweenProperty(TweenContainer, "modulate", new Color(1,1,1,0f), 0.3f);
			Tween.TweenProperty(TweenContainer, "theme_override_constants/margin_top", 700, 0.4f).SetTrans(Tween.TransitionType.Quart);
			Tween.SetParallel(false);
			Tween.TweenCallback(Callable.From(Destroy));
			
			GlobalInputManager.SetInputHandler(GlobalCurrentRunManager.CurrentWorld.MainGameInputManager);
			EmitSignal(SignalName.Closed);
		}
	
	
		/// <summary>
		/// Called by the exit tween's callback; it disposes that same tween before freeing the
		/// node.
		/// </summary>
		public void Destroy()
		{
			GlobalTweenFactory.DisposeProperly(Tween);
			QueueFree();
		}
	}
}
