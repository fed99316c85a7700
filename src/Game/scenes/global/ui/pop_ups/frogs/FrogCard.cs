/*
 * Shows one frog as a card with its name, rarity, level, growth XP, quality bonuses, sell price
 * and income, plus buttons to sell, move, lock, take control or select it for breeding. Frog and
 * HideButtons must be set after instantiation but before the card enters the tree, because _Ready
 * reads them. _Notification wires nodes and subscribes to global and breeding events when the
 * scene is instantiated, and it removes those subscriptions on predelete. A baby frog shows masked
 * values and follows its growth timer in GlobalFrogManager.FrogTimers. When the frog finishes
 * growing, the card switches to adult values.
 */
using Game.data;
using Game.scenes.entities;
using Game.scenes.global.ui.shared;
using Godot;
using GodotUtilities;
using ZallaRo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.scenes.global.ui.pop_ups.frogs;

public partial class FrogCard : BlobPanelContainer
{
	// Scenes
	private PackedScene MoveFrogPopupScene = ResourceLoader.Load<PackedScene>("res://scenes/global/ui/pop-ups/frogs/MoveFrogPopup.tscn");
	/// <summary>
	/// Each quality line is a separate instance of this scene, created as a RichTextLabel and added
	/// to QualityBonusContainer.
	/// </summary>
	private PackedScene QualityBonusScene = ResourceLoader.Load<PackedScene>("res://scenes/global/ui/pop-ups/frogs/FrogCardQualityBonus.tscn");

	// Public
	public FrogEntity Frog;
	/// <summary>
	/// Read in _Ready and whenever the action buttons are restored, so a card built with this set
	/// never shows sell, lock, move or froggy-mode buttons.
	/// </summary>
	public bool HideButtons = false;

	// Nodes
	[Node]
	private Button SellButton;
	[Node]
	private RichTextLabel SellPrice;
	[Node]
	private Button MoveButton;
	[Node]
	private Button FroggyModeButton;
	[Node]
	private Button LockButton;
	[Node]
	private Button SelectForBreedingButton;
	[Node]
	private TextureRect FrogTexture;
	[Node]
	private RichTextLabel FrogName;
	[Node]
	private RichTextLabel Rarity;
	[Node]
	private RichTextLabel Quality;
	[Node]
	private RichTextLabel IncomePerDay;
	[Node]
	private ProgressBar ExperienceBar;
	[Node]
	private RichTextLabel ExperienceText;
	[Node]
	private RichTextLabel BreedingText;
	[Node]
	private RichTextLabel MatedText;
	[Node]
	private RichTextLabel FrogLevelText;
	[Node]
	private VBoxContainer QualityBonusContainer;

	// Private
	private bool FirstSellClick = false;
	private SceneTreeTimer SellTimer;
	/// <summary>
	/// Holds only the masked placeholder labels, so that a refresh or growing up can free them; the
	/// labels SetAdultValues adds are not tracked here.
	/// </summary>
	private List<RichTextLabel> BabyQualities = new List<RichTextLabel>();
	private SceneTreeTimer BreedingTimer;

	public override void _Notification(int what)
	{
		if (what == NotificationSceneInstantiated)
		{
			// Fills the [Node] fields, so this must run before any of the button or label accesses
			// below.
			this.WireNodes();

			SelectForBreedingButton.Visible = false;
			BreedingText.Visible = false;
			MatedText.Visible = false;

			LockButton.ButtonUp += LockButtonPressed;
			SellButton.ButtonUp += SellButtonPressed;
			MoveButton.ButtonUp += MoveButtonPressed;
			FroggyModeButton.ButtonUp += FroggyModeButtonPressed;
			SelectForBreedingButton.ButtonUp += SelectForBreedingButtonPressed;

			// The listener key is this node's instance id, so every card registers separately and
			// the matching Ignore calls on predelete remove only this card.
			GlobalEventManager.Listen("FROG_SELL_MULTI", GetInstanceId().ToString(), SellPriceChanged);
			GlobalEventManager.Listen("FROG_INCOME", GetInstanceId().ToString(), SellPriceChanged);
			GlobalEventManager.Listen("SELECT_FROG_BREEDING", GetInstanceId().ToString(), FrogBreedingSelectionStarted);
			GlobalEventManager.Listen("DESELECT_FROG_BREEDING", GetInstanceId().ToString(), FrogBreedingSelectionFinished);

			// These are plain C# events on a singleton, so they are removed on predelete to stop
			// the singleton from calling handlers on a freed card.
			GlobalCurrentRunManager.Instance.BreedingStarted += BreedingStarted;
			GlobalCurrentRunManager.Instance.BreedingCompleted += BreedingCompleted;

		}
		else if (what == NotificationPredelete)
		{
			// Only baby cards subscribed in _Ready, and the entry may be gone by now. Removing a
			// handler that is not attached does nothing, so a frog that already grew is also
			// handled.
			if (GlobalFrogManager.FrogTimers.ContainsKey(Frog.FrogSaveData.Id))
			{
				GlobalFrogManager.FrogTimers[Frog.FrogSaveData.Id].TimeComplete -= FrogFullyGrown;
				GlobalFrogManager.FrogTimers[Frog.FrogSaveData.Id].ElapsedTime -= ElapsedTime;
			}

			GlobalEventManager.Ignore("FROG_SELL_MULTI", GetInstanceId().ToString());
			GlobalEventManager.Ignore("FROG_INCOME", GetInstanceId().ToString());
			GlobalEventManager.Ignore("SELECT_FROG_BREEDING", GetInstanceId().ToString());
			GlobalEventManager.Ignore("DESELECT_FROG_BREEDING", GetInstanceId().ToString());

			GlobalTimerFactory.DisposeProperly(SellTimer);
			GlobalTimerFactory.DisposeProperly(BreedingTimer);

			GlobalCurrentRunManager.Instance.BreedingStarted -= BreedingStarted;
			GlobalCurrentRunManager.Instance.BreedingCompleted -= BreedingCompleted;
		}
	}

	private void BreedingStarted(string breedingId)
	{
		BreedingSaveData breedingSaveData = GlobalCurrentRunManager.SaveData.Breedings[breedingId];

		// Reacts only when this frog is one of the two parents of the new breeding.
		if (breedingSaveData.FrogSaveOneId == Frog.FrogSaveData.Id || breedingSaveData.FrogSaveTwoId == Frog.FrogSaveData.Id)
		{
			HideButtonsIfBreeding();
		}
	}

	private void BreedingCompleted(string breedingId)
	{
		// Matches on the frog's stored BreedingId. Sell, lock and move come back unless
		// HideButtons is set, and the froggy-mode button is left as it was.
		if (Frog.FrogSaveData.BreedingId == breedingId)
		{
			BreedingText.Visible = false;
			MatedText.Visible = true;

			SellButton.Visible = !HideButtons;
			LockButton.Visible = !HideButtons;
			MoveButton.Visible = !HideButtons;
		}
	}

	private void FrogBreedingSelectionStarted(IGameEvent @event)
	{
		// Every open card hides its actions while a breeding partner is chosen.
		SellButton.Visible = false;
		LockButton.Visible = false;
		MoveButton.Visible = false;
		FroggyModeButton.Visible = false;

		// The select button is offered only to a frog that is not already selected, has never bred
		// and is fully grown.
		if (Frog.FrogSaveData.SelectedForBreeding == false
			&& Frog.FrogSaveData.HasBreed == false
			&& Frog.FrogSaveData.TimeLeftUntilGrown <= 0)
		{
			SelectForBreedingButton.Visible = true;
		}
	}

	private void FrogBreedingSelectionFinished(IGameEvent @event)
	{
		// Had to add a delay for some reason
		// Was showing sell button when trying to select otherwise
		BreedingTimer = GlobalTimerFactory.CreateTimer(0.2f);
		BreedingTimer.Timeout += FrogBreedingSelectionFinishedCompleted;
	}
	
	private void FrogBreedingSelectionFinishedCompleted()
	{
		// The timer is also disposed on predelete in case the card is freed before it fires.
		GlobalTimerFactory.DisposeProperly(BreedingTimer);
		
		// Sell, lock and move stay hidden while the frog is in a breeding. Froggy mode depends
		// only on HideButtons.
		if (!HideButtons && string.IsNullOrEmpty(Frog.FrogSaveData.BreedingId))
		{
			SellButton.Visible = true;
			LockButton.Visible = true;
			MoveButton.Visible = true;
		}

		if (!HideButtons)
		{
			FroggyModeButton.Visible = true;
		}

		SelectForBreedingButton.Visible = false;
	}

	private void SelectForBreedingButtonPressed()
	{
		Frog.FrogSaveData.SelectedForBreeding = true;
		// Records the choice both on the save data and as the run's current pick, then closes the
		// frogs popup.
		GlobalCurrentRunManager.CurrentlySelectedFrogToBreed = Frog.FrogSaveData;

		GlobalPopupManager.CurrentFrogsPopup.StartDestroy();
	}

	private void HideButtonsIfBreeding()
	{
		// An active breeding hides the actions and shows the breeding label. A frog that has bred
		// before only gets the mated label, and a frog that has never bred is left unchanged.
		if (!string.IsNullOrEmpty(Frog.FrogSaveData.BreedingId))
		{
			SellButton.Visible = false;
			LockButton.Visible = false;
			MoveButton.Visible = false;
			SelectForBreedingButton.Visible = false;

			BreedingText.Visible = true;
		}
		else if (Frog.FrogSaveData.HasBreed)
		{
			MatedText.Visible = true;
		} 
	}

	private async void SellPriceChanged(IGameEvent gameEvent)
	{
		// Defers the refresh to the next process frame before reading the save data.
		await ToSignal(GetTree(), "process_frame");

		if (Frog.FrogSaveData.TimeLeftUntilGrown <= 0)
		{
			SellPrice.Text = $"${GlobalDoubleFormatter.DisplayFormat(Frog.FrogSaveData.SellPrice)}";
			// Base income is scaled by the FROG_INCOME stat as a percentage: base 10 with a stat
			// of 25 gives 10 × 1.25 = 12.5.
			IncomePerDay.Text = $"[center]${GlobalDoubleFormatter.DisplayFormat(GlobalCurrentRunManager.GetIncomeOverTime(Frog.FrogSaveData) * (1 + GlobalCurrentRunManager.SaveData.Stats["FROG_INCOME"] / 100d))} per minute[/center]";
		}
		else
		{
			// A baby frog's real values stay hidden, so its placeholders are rebuilt instead.
			SetBabyValues();
		}
	}

	private void MoveButtonPressed()
	{
		MoveFrogPopup moveScene = MoveFrogPopupScene.Instantiate<MoveFrogPopup>();
		moveScene.Frog = Frog;
		
		GlobalCurrentRunManager.UI.PopupUI.AddChild(moveScene);
	}

	private void FroggyModeButtonPressed()
	{
		// Until the objective is complete, pressing the button does nothing.
		if (!GlobalObjectiveManager.IsObjectiveComplete("FROGGY_MODE_UNLOCKED"))
		{
			return;
		}
		
		GlobalPopupManager.SelectedFrogToControl = Frog.FrogSaveData;
		GlobalPopupManager.CurrentFrogsPopup.StartDestroy();
	}

	private void SellButtonPressed()
	{
		if (!FirstSellClick)
		{
			// Multiplying by 1.2 brightens the tint that marks the button as armed.
			SellButton.Modulate = new Color("d74646") * 1.2f;
			FirstSellClick = true;

			SellTimer = GlobalTimerFactory.CreateTimer(3f);
			SellTimer.Timeout += SellTimerRanOut;
		}
		else
		{
			GlobalSoundManager.PlaySold();
			GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(GlobalDataManager.GetRarityByFrogSave(Frog.FrogSaveData).Color);

			// The gold effect shows the baby price while the frog is still growing, and the adult
			// price otherwise.
			if (Frog.FrogSaveData.TimeLeftUntilGrown > 0)
			{
				GlobalPopupManager.CreateGoldAdjustmentEffect(Frog.FrogSaveData.BabySellPrice);
			}
			else
			{
				GlobalPopupManager.CreateGoldAdjustmentEffect(Frog.FrogSaveData.SellPrice);
			}

			GlobalFrogManager.SellFrog(Frog.FrogSaveData);

		}
	}

	private void SellTimerRanOut()
	{
		SellButton.Modulate = new Color(1f, 1f, 1f, 1f);
		FirstSellClick = false;
	}

	public override void _Ready()
	{
		base._Ready();

		// This runs before HideButtonsIfBreeding, so either check can hide the buttons and neither
		// one shows them again.
		if (HideButtons)
		{
			SellButton.Visible = false;
			LockButton.Visible = false;
			MoveButton.Visible = false;
			FroggyModeButton.Visible = false;
		}

		HideButtonsIfBreeding();

		// Set frog values
		FrogTexture.Texture = GlobalDataManager.GetFrogDataFromFrogSave(Frog.FrogSaveData).FrogTexture;

		// A frog whose species has no discovery entry keeps a masked name.
		if (GlobalCurrentRunManager.SaveData.DiscoveredFrogs[Frog.FrogSaveData.FrogDataId] == null)
		{
			FrogName.Text = $"[center]?????[/center]";
		}
		else
		{
			FrogName.Text = $"[center]{GlobalDataManager.GetFrogDataFromFrogSave(Frog.FrogSaveData).Name}[/center]";
		}
				
		Rarity.Text = $"[center]{GlobalDataManager.GetRarityByFrogSave(Frog.FrogSaveData).Name}[/center]";
		Rarity.Modulate = GlobalDataManager.GetRarityByFrogSave(Frog.FrogSaveData).Color * 1.2f;

		ChangeColor(GlobalDataManager.GetRarityByFrogSave(Frog.FrogSaveData).Color);

		FrogLevelText.Text = $"[center]lvl {GlobalDataManager.GetFrogPackDataFromFrogSave(Frog.FrogSaveData).FrogLevel}[/center]";
		
		// The pack's growth time for this frog becomes the XP bar's maximum, and ElapsedTime fills
		// in the bar's value.
		var maxValue = GlobalDataManager.ShopFrogPackDataRaw[Frog.FrogSaveData.PackPurchasedFrom].GetGrowthTime(Frog.FrogSaveData);

		ExperienceBar.MaxValue = maxValue;

		ApplyLockState(Frog.FrogSaveData.Locked);

		// If the frog is an adult use the normal values, otherwise use the ones that we don't know for the baby frog
		if (Frog.FrogSaveData.TimeLeftUntilGrown <= 0)
		{
			SetAdultValues();
		}
		else
		{
			SetBabyValues();

			// Assumes a growth timer exists for every baby frog. The indexer throws if the id is
			// missing.
			GlobalFrogManager.FrogTimers[Frog.FrogSaveData.Id].TimeComplete += FrogFullyGrown;
			GlobalFrogManager.FrogTimers[Frog.FrogSaveData.Id].ElapsedTime += ElapsedTime;
		}
	}

	private void SetBabyValues()
	{
		// Frees the earlier placeholders so that repeated calls from SellPriceChanged do not stack
		// labels.
		foreach (RichTextLabel oldLabel in BabyQualities)
		{
			oldLabel.QueueFree();
		}

		BabyQualities.Clear();

		IncomePerDay.Text = "[center]-[/center]";

		// Each pending quality gets a label coloured by its quality tier, with the amount masked
		// in the format of its stat: currency, percent or plain. With no pending qualities, one
		// bare "???" label is shown.
		if (Frog.FrogSaveData.PendingQualities.Count > 0)
		{
			foreach (FrogSaveQuality qualitySave in Frog.FrogSaveData.PendingQualities)
			{
				RichTextLabel qualityLabel = QualityBonusScene.Instantiate<RichTextLabel>();

				qualityLabel.Text = "[center]???[/center]";

				QualityStatData stat = GlobalDataManager.QualityStatDataRaw[qualitySave.QualityType];
				QualityData quality = GlobalDataManager.QualityDataRaw[qualitySave.QualityId];

				qualityLabel.Modulate = quality.Color * 1.2f;

				if (stat.IsCurrency)
				{
					qualityLabel.Text = $"[center]+$??? {stat.Name}[/center]";
				}
				else if (stat.IsPercent)
				{
					qualityLabel.Text = $"[center]+???% {stat.Name}[/center]";
				}
				else
				{
					qualityLabel.Text = $"[center]+??? {stat.Name}[/center]";
				}

				QualityBonusContainer.AddChild(qualityLabel);
				BabyQualities.Add(qualityLabel);
			}

		}
		else
		{
			RichTextLabel qualityLabel = QualityBonusScene.Instantiate<RichTextLabel>();

			qualityLabel.Text = "[center]???[/center]";
			QualityBonusContainer.AddChild(qualityLabel);
			
			BabyQualities.Add(qualityLabel);
		}

		SellPrice.Text = $"${GlobalDoubleFormatter.DisplayFormat(Frog.FrogSaveData.BabySellPrice)}";
	}

	private void LockButtonPressed()
	{
		Frog.FrogSaveData.Locked = !Frog.FrogSaveData.Locked;
		ApplyLockState(Frog.FrogSaveData.Locked);
	}

	/// <summary>
	/// Locking disables only sell and move. The lock button stays active so the frog can be
	/// unlocked.
	/// </summary>
	private void ApplyLockState(bool locked)
	{
		SellButton.Disabled = locked;
		MoveButton.Disabled = locked;

		if (locked)
		{
			LockButton.Text = "Unlock";
		}
		else
		{
			LockButton.Text = "Lock";
		}
	}

	private void ElapsedTime(int time)
	{
		// The value is elapsed XP: 30 out of a maximum of 120 shows "30/120 xp".
		ExperienceBar.Value = time;

		ExperienceText.Text = $"[center]{GlobalDoubleFormatter.DisplayFormat(time)}/{GlobalDoubleFormatter.DisplayFormat(ExperienceBar.MaxValue)} xp[/center]";
	}

	private async void FrogFullyGrown(FrogSaveData saveData)
	{
		// Unsubscribes first so the switch to adult happens only once, then waits one frame before
		// rebuilding.
		GlobalFrogManager.FrogTimers[Frog.FrogSaveData.Id].TimeComplete -= FrogFullyGrown;
		GlobalFrogManager.FrogTimers[Frog.FrogSaveData.Id].ElapsedTime -= ElapsedTime;

		await ToSignal(GetTree(), "process_frame");
		SetAdultValues();
	}

	private void SetAdultValues()
	{
		if (BabyQualities.Count > 0)
		{
			// Iterates over a copy of the list before it is cleared.
			foreach (RichTextLabel qualityLabel in BabyQualities.ToList())
			{
				qualityLabel.QueueFree();
			}

			BabyQualities.Clear();
		}

		FrogName.Text = $"[center]{GlobalDataManager.GetFrogDataFromFrogSave(Frog.FrogSaveData).Name}[/center]";

		foreach (FrogSaveQuality qualitySave in Frog.FrogSaveData.Qualities)
		{
			QualityData quality = GlobalDataManager.QualityDataRaw[qualitySave.QualityId];

			RichTextLabel qualityLabel = QualityBonusScene.Instantiate<RichTextLabel>();

			qualityLabel.Text = $"[center]{quality.Name}[/center]";
			qualityLabel.Modulate = quality.Color * 1.2f;		

			QualityStatData stat = GlobalDataManager.QualityStatDataRaw[qualitySave.QualityType];

			if (stat.IsCurrency)
			{
				qualityLabel.Text = $"[center]+${GlobalDoubleFormatter.DisplayFormat(qualitySave.QualityValue)} {stat.Name}[/center]";
			}
			else if (stat.IsPercent)
			{
				// Percent and plain values are truncated, so 12.7 shows as "+12%", while currency
				// values go through the formatter.
				qualityLabel.Text = $"[center]+{(int)qualitySave.QualityValue}% {stat.Name}[/center]";
			}
			else
			{
				qualityLabel.Text = $"[center]+{(int)qualitySave.QualityValue} {stat.Name}[/center]";
			}

			QualityBonusContainer.AddChild(qualityLabel);
		}

		IncomePerDay.Text = $"[center]${GlobalDoubleFormatter.DisplayFormat(GlobalCurrentRunManager.GetIncomeOverTime(Frog.FrogSaveData) * (1 + GlobalCurrentRunManager.SaveData.Stats["FROG_INCOME"] / 100d))} per minute[/center]";

		// A grown frog no longer needs the XP bar.
		ExperienceBar.Visible = false;

		SellPrice.Text = $"${GlobalDoubleFormatter.DisplayFormat(Frog.FrogSaveData.SellPrice)}";
	}
}
