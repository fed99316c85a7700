/*
 * Builds a shop popup that moves the player between a main page and the frog pack, tank, upgrade
 * and prestige pages. When the scene is instantiated, it wires its nodes, makes itself the input
 * handler, hooks up the button signals and fills the option containers from global data. It then
 * subscribes to frog discovery so the discovered count and the prestige lock stay current.
 * OpenPage handles all page changes, and back either returns to the main page or closes the popup.
 * Showing and closing are both tweened, and closing hands input back to the world's main input
 * manager and emits Closed.
 */
using Godot;
using GodotUtilities;
using Game.scenes.global.ui.pop_ups.shop;
using ZallaRo;
using Game.scripts;
using System.Linq;
using Game.data;
using Game.scenes.global.ui.shared;

namespace Game.scenes.global.ui.pop_ups;

/// <summary>
/// Shop menu to allow users to buy frogs, tanks, upgrades and to prestige.
/// </summary>

public partial class ShopPopup : MarginContainer, IInputHandler
{
	/// <summary>
	/// These scenes are loaded when each popup is constructed, and every option instantiated below
	/// comes from one of these three templates.
	/// </summary>
	private PackedScene FrogPackOptionScene = ResourceLoader.Load<PackedScene>("res://scenes/global/ui/pop-ups/shop/ShopFrogPackOption.tscn");
	private PackedScene ShopTankPurchaseOptionScene = ResourceLoader.Load<PackedScene>("res://scenes/global/ui/pop-ups/shop/ShopTankPurchaseOption.tscn");
	private PackedScene UpgradeOptionScene = ResourceLoader.Load<PackedScene>("res://scenes/global/ui/pop-ups/shop/ShopUpgradeOption.tscn");

	public bool IsStart { get; set; } = false;

	[Node] private Button FrogButton;
	[Node] private Button UpgradeButton;
	[Node] private Button NewTanksButton;
	[Node] private Button BackButton;
	[Node] private HBoxContainer FrogPackContainer;
	[Node] private HBoxContainer TankPurchaseContainer;
	[Node] private GridContainer UpgradeContainer;



	/// Pages
	[Node] private MarginContainer MainPage;
	[Node] private GridContainer MainPageHolder;
	[Node] private MarginContainer FrogPage;
	[Node] private MarginContainer TankPurchasePage;
	[Node] private MarginContainer UpgradesPage;

	/// <summary>
	/// Holds the page last passed to OpenPage, and HandleBackTriggered compares it with MainPage to
	/// choose between closing the popup and going back.
	/// </summary>
	private MarginContainer CurrentPage;
	[Node] private RichTextLabel Subtitle;

	/// Tutorial nodes
	[Node] public Control TutorialBackButtonArrow;
	[Node] public Control TutorialFrogButtonArrow;

	[Node] public RichTextLabel TotalDiscoveredFrogs;

	/// Prestige
	[Node] private Button PrestigeButton;
	[Node] private MarginContainer PrestigePage;
	[Node] private BlobPanelContainer PrestigePanel;
	[Node] private RichTextLabel PrestigeFrogCount;
	[Node] private MarginContainer PrestigeLock;
	[Node] private Button PrestigeYesButton;
	/// <summary>
	/// Only UpdatePrestigeButton sets this flag. While it is true, NewFrogDiscovered keeps
	/// refreshing the remaining count and PrestigeButtonPressed ignores presses.
	/// </summary>
	private bool IsPrestigeDiscoveredFrogsLocked = false;

	[Node] private RichTextLabel VarietyPackText;

	public override void _Notification(int what)
	{
		if (what == NotificationSceneInstantiated)
		{
			// WireNodes has to run first, because the lines below use the [Node] fields straight
			// away.
			this.WireNodes();
			GlobalInputManager.SetInputHandler(this);

			BackButton.ButtonUp += BackButtonPressed;
			FrogButton.ButtonUp += FrogButtonPressed;
			UpgradeButton.ButtonUp += UpgradeButtonPressed;
			NewTanksButton.ButtonUp += NewTanksButtonPressed;
			PrestigeButton.ButtonUp += PrestigeButtonPressed;
			PrestigeYesButton.ButtonUp += PrestigeYesButtonPressed;

			PopulateFrogPacks();
			PopulateTankPurchases();
			PopulateUpgrades();

			GlobalFrogManager.Instance.NewFrogType += NewFrogDiscovered;
			// One call with an empty id fills the discovered-frog label without waiting for a
			// discovery. The handler never reads the id.
			NewFrogDiscovered(string.Empty);
		}

		if (what == NotificationExitTree)
		{
			// Unsubscribing when leaving the tree stops the global manager from calling into a
			// freed node.
			GlobalFrogManager.Instance.NewFrogType -= NewFrogDiscovered;
		}
	}

	// Update total discovered frogs with each new frog discovered
	private void NewFrogDiscovered(string frogId)
	{
		// Only non-null values are counted, so keys that hold null are not treated as discovered.
		int totalDiscoveredFrogs = GlobalCurrentRunManager.SaveData.DiscoveredFrogs.Values.Where(p => p != null).Count();
		TotalDiscoveredFrogs.Text = $"{totalDiscoveredFrogs} - frogs discovered";

		if (IsPrestigeDiscoveredFrogsLocked)
		{
			// For example, if 20 frogs are needed and 17 are discovered, this shows "Discover 3
			// more frogs".
			PrestigeFrogCount.Text = $"[center]Discover {GlobalDataManager.SetupDataRaw.PrestigeNeededFrogsDiscovered - totalDiscoveredFrogs} more frogs[/center]";

			// When the count reaches the threshold, UpdatePrestigeButton clears the lock flag, so
			// this unlock notice fires only on the discovery that crosses it.
			if (GlobalCurrentRunManager.SaveData.DiscoveredFrogs.Values.Where(p => p != null).Count() >= GlobalDataManager.SetupDataRaw.PrestigeNeededFrogsDiscovered)
			{
				GlobalObjectiveManager.DisplayPrestigeUnlocked();
				UpdatePrestigeButton();
			}
		}

		// Display variety pack text if the player has enough discovered frogs
		if (GlobalDataManager.ShopFrogPackDataRaw["ALL_FROGS_PACK"].LevelUnlocked <= totalDiscoveredFrogs)
		{
			// Nothing here hides the text again, so once it is shown it stays visible.
			VarietyPackText.Visible = true;
		}
	}

	public override void _Ready()
	{
		// Really hacky, but works for now
		((BlobPanelContainer)FrogButton.GetParent().GetParent().GetParent()).WireButton(FrogButton);
		((BlobPanelContainer)UpgradeButton.GetParent().GetParent().GetParent()).WireButton(UpgradeButton);
		((BlobPanelContainer)NewTanksButton.GetParent().GetParent().GetParent()).WireButton(NewTanksButton);
		((BlobPanelContainer)PrestigeButton.GetParent().GetParent().GetParent()).WireButton(PrestigeButton);

		// Sets the first prestige lock state from the current save data. Until this runs, the flag
		// is false.
		UpdatePrestigeButton();

		OpenPage(MainPage);
	}

	// Add the max frogs upgrade option if it is enabled
	private void PopulateUpgrades()
	{
		UpgradeData upgradeData = GlobalDataManager.UpgradeDataRaw["MAX_FROGS_UPGRADE"];

		if (!upgradeData.Enabled)
		{
			return;
		}

		ShopUpgradeOption shopUpgradeOption = UpgradeOptionScene.Instantiate<ShopUpgradeOption>();
		shopUpgradeOption.UpgradeData = upgradeData;

		MainPageHolder.AddChild(shopUpgradeOption);
		// AddChild puts the option last, so this moves it to index 1, making it the second child
		// of MainPageHolder.
		MainPageHolder.MoveChild(shopUpgradeOption, 1);
	}

	// Add all tank purchase options
	private void PopulateTankPurchases()
	{
		// Adds one option per tank entry, in the dictionary's enumeration order.
		foreach (TankData tankDataRaw in GlobalDataManager.TankDataRaw.Values)
		{
			ShopTankPurchaseOption shopTankPurchaseOption = ShopTankPurchaseOptionScene.Instantiate<ShopTankPurchaseOption>();
			shopTankPurchaseOption.TankData = tankDataRaw;
			TankPurchaseContainer.AddChild(shopTankPurchaseOption);
		}
	}

	private void OpenPage(MarginContainer page)
	{
		// The subtitle is cleared here and callers set their own text after OpenPage returns, so
		// that order has to be kept. The main page is left without one.
		Subtitle.Text = string.Empty;
		MainPage.Visible = false;
		FrogPage.Visible = false;
		TankPurchasePage.Visible = false;
		UpgradesPage.Visible = false;
		PrestigePage.Visible = false;
		page.Visible = true;
		CurrentPage = page;
	}

	private void PopulateFrogPacks()
	{
		// Packs are sorted by ascending price so the cheapest comes first. The variety pack is
		// always appended after them, whatever its price.
		foreach (FrogPack pack in GlobalDataManager.Packs.Values.OrderBy(p => p.FrogPackData.Price).ToList())
		{
			ShopFrogPackOption shopFrogPackOption = FrogPackOptionScene.Instantiate<ShopFrogPackOption>();
			shopFrogPackOption.Pack = pack;
			FrogPackContainer.AddChild(shopFrogPackOption);
		}

		// Add unique variety frog pack option
		ShopFrogPackOption shopFrogPackVarietyOption = FrogPackOptionScene.Instantiate<ShopFrogPackOption>();
		shopFrogPackVarietyOption.Pack = GlobalDataManager.AllFrogsPack;
		FrogPackContainer.AddChild(shopFrogPackVarietyOption);
	}

	private void NewTanksButtonPressed()
	{
		OpenPage(TankPurchasePage);
		Subtitle.Text = "[center]Buy tanks[/center]";
	}

	private void UpgradeButtonPressed()
	{
		GD.Print("show upgrades page");
		OpenPage(UpgradesPage);
		Subtitle.Text = "[center]Upgrades[/center]";
	}

	private void FrogButtonPressed()
	{
		OpenPage(FrogPage);
		Subtitle.Text = "[center]Buy frogs[/center]";
	}

	private void HandleBackTriggered()
	{
		// If we are on the main page, close the popup
		if (CurrentPage == MainPage)
		{
			StartDestroy();
			return;
		}

		// Otherwise go back to the main page
		OpenPage(MainPage);
	}

	private void UpdatePrestigeButton()
	{
		if (GlobalFeatureManager.IsDemo())
		{
			// In the demo, the handler is detached so presses do nothing, and
			// PrestigeButtonPressed checks IsDemo as well.
			PrestigeButton.ButtonUp -= PrestigeButtonPressed;
			PrestigeFrogCount.Text = "[center]Locked for demo![/center]";
			return;
		}

		int totalDiscoveredFrogs = GlobalCurrentRunManager.SaveData.DiscoveredFrogs.Values.Where(p => p != null).Count();
		int totalNeededFrogsDiscovered = GlobalDataManager.SetupDataRaw.PrestigeNeededFrogsDiscovered;

		// For example, with 20 needed and 20 discovered, the else branch runs and hides both the
		// count and the lock overlay.
		if (totalNeededFrogsDiscovered > totalDiscoveredFrogs)
		{
			PrestigeFrogCount.Text = $"[center]Discover {totalNeededFrogsDiscovered - totalDiscoveredFrogs} more frogs[/center]";
			IsPrestigeDiscoveredFrogsLocked = true;
		} else
		{
			PrestigeFrogCount.Visible = false;
			PrestigeLock.Visible = false;
			IsPrestigeDiscoveredFrogsLocked = false;
		}
	}

	private void PrestigeButtonPressed()
	{
		if (IsPrestigeDiscoveredFrogsLocked || GlobalFeatureManager.IsDemo())
		{
			return;
		}

		OpenPage(PrestigePage);
		Subtitle.Text = "[center]Prestige[/center]";
	}

	private void PrestigeYesButtonPressed()
	{
		// Looks up the Game node by absolute path and calls StartCompleteReset(true) on it, then
		// closes the popup.
		Game game = GetNode<Game>("/root/Game");
		game.StartCompleteReset(true);
		StartDestroy();
	}

	private void BackButtonPressed()
	{
		GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(new Color(1, 1, 1, 1));
		HandleBackTriggered();
	}

	public void HandleInputEvent(InputEvent input)
	{
		// Reads the global Input state for the Back action rather than inspecting the event that
		// was passed in.
		if (Input.IsActionJustReleased(InputEventType.Back.Value))
		{
			HandleBackTriggered();
		}
	}

	[Signal] public delegate void ClosedEventHandler();

	private Tween Tween;
	[Node] protected PanelContainer Background;
	[Node] protected MarginContainer TweenContainer;

	public void StartDisplay()
	{
		Visible = true;
		GlobalInputManager.SetInputHandler(this);

		Tween = GlobalTweenFactory.Create();
		// The content starts pushed down by a top margin of 700 and fully transparent. In
		// parallel, the background fades in over 0.5s, the content fades in over 0.3s, and the
		// margin slides to 0 over 0.4s with Quart easing.
		TweenContainer.AddThemeConstantOverride("margin_top", 700);
		TweenContainer.Modulate = new Color(1, 1, 1, 0);

		Tween.SetParallel(true);
		Tween.TweenProperty(Background, "modulate", new Color(1, 1, 1, 1), .5F);
		Tween.TweenProperty(TweenContainer, "modulate", new Color(1, 1, 1, 1), .3F);
		Tween.TweenProperty(TweenContainer, "theme_override_constants/margin_top", 0, .4F).SetTrans(Tween.TransitionType.Quart);
	}

	protected void StartDestroy()
	{
		// Any display tween still running is disposed first, so the open and close animations
		// don't both drive the same properties.
		GlobalTweenFactory.DisposeProperly(Tween);

		Tween = GlobalTweenFactory.Create();
		Tween.SetParallel(true);
		Tween.TweenProperty(Background, "modulate", new Color(1, 1, 1, 0), .5F);
		Tween.TweenProperty(TweenContainer, "modulate", new Color(1, 1, 1, 0), .3F);
		Tween.TweenProperty(TweenContainer, "theme_override_constants/margin_top", 700, .4F).SetTrans(Tween.TransitionType.Quart);
		// Turning parallel off queues the Destroy callback after the parallel tweens, which means
		// it runs once the longest one (0.5s) has finished.
		Tween.SetParallel(false);
		Tween.TweenCallback(Callable.From(Destroy));

		// Input is handed back and Closed is emitted right away, before the closing animation
		// ends.
		GlobalInputManager.SetInputHandler(GlobalCurrentRunManager.CurrentWorld.MainGameInputManager);
		EmitSignal(SignalName.Closed);
	}

	public void Destroy()
	{
		GlobalTweenFactory.DisposeProperly(Tween);
		// Destroy only hides the popup and leaves it in the tree so StartDisplay can show it
		// again. DestroyAndClear also queues it to be freed.
		Visible = false;
	}

	internal void DestroyAndClear()
	{
		Destroy();
		QueueFree();
	}
}
