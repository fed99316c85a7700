/*
 * Builds one shop entry for a tank, showing a demo lock, a "discover more frogs" lock, or the
 * tank's name and price, and buying the tank when its button is released. Nodes are wired and the
 * button and new-frog-type events are subscribed on scene instantiation, before _Ready fills in
 * text, visibility and color. While discovery-locked, each new frog type recounts discovered frogs
 * and reruns UpdateButton once the threshold is met, which also unsubscribes the frog event.
 */
using Godot;
using GodotUtilities;
using ZallaRo;
using System.Linq;
using Game.data; using Game.scenes.global.ui.shared;
using static Game.scenes.global.GlobalCurrentRunManager;

namespace Game.scenes.global.ui.pop_ups.shop;
public partial class ShopTankPurchaseOption : BlobPanelContainer
{
    public TankData TankData { get; set; }
	[Node] private RichTextLabel Title;
	[Node] private RichTextLabel Price;
	[Node] private HBoxContainer Purchased;
	[Node] private Button BuyButton;
	[Node] private HBoxContainer Locked;
    bool IsDiscoveredFrogsLocked = false;
	public override void _Notification(int what)
	{
		if (what == NotificationSceneInstantiated)
		{
			this.WireNodes();
			BuyButton.ButtonUp += BuyButtonPressed;
			GlobalFrogManager.Instance.NewFrogType += NewFrogDiscovered;
		}
		else if (what == NotificationExitTree && IsDiscoveredFrogsLocked)
		{
			// The frog event is only detached on exit while still locked, because UpdateButton
			// already detaches it once the tank becomes available or is locked for demo.
			GlobalFrogManager.Instance.NewFrogType -= NewFrogDiscovered;
		}
	}
	public override void _Ready()
	{
		base._Ready();
		UpdateButton();
		SetPurchase();
		ChangeColor(TankData.Color);
		WireButton(BuyButton);
	}
	void NewFrogDiscovered(string frogId)
	{
		if (IsDiscoveredFrogsLocked)
		{
			// Only non-null discovery entries count: with FrogsDiscovered 10 and 7 non-null
			// entries the title reads "Discover 3 more frogs", and at 10 the tank unlocks.
			int count = GlobalCurrentRunManager.SaveData.DiscoveredFrogs.Values.Where(p => p is not null).Count();
			Title.Text = $"[center]Discover {TankData.FrogsDiscovered - count} more frogs[/center]";
			if (count >= TankData.FrogsDiscovered)
			{
				GlobalObjectiveManager.DisplayTankUnlocked();
				UpdateButton();
			}
		}
	}
	void UpdateButton()
	{
		if (GlobalFeatureManager.IsDemo() && TankData.LockForDemo)
		{
			// Removing the handler makes the button inert; IsDiscoveredFrogsLocked stays false, so
			// the exit-tree branch does not detach again.
			BuyButton.ButtonUp -= BuyButtonPressed;
			GlobalFrogManager.Instance.NewFrogType -= NewFrogDiscovered;
			Title.Text = "[center]Locked for demo![/center]";
			Price.Text = string.Empty;
			Locked.Visible = true;
			return;
		}

		int count = GlobalCurrentRunManager.SaveData.DiscoveredFrogs.Values.Where(p => p is not null).Count();
		if (TankData.FrogsDiscovered > count
			&& !SaveData.TanksUnlocked[TankData.Id])
		{
			Title.Text = $"[center]Discover {TankData.FrogsDiscovered - count} more frogs[/center]";
			Price.Text = string.Empty;
			Locked.Visible = true;
			IsDiscoveredFrogsLocked = true;
		}
		else
		{
			Locked.Visible = false;
			IsDiscoveredFrogsLocked = false;
			GlobalFrogManager.Instance.NewFrogType -= NewFrogDiscovered;
			Title.Text = "[center]" + TankData.Name + "[/center]";
			Price.Text = "[center]$" + ZallaRo.GlobalDoubleFormatter.DisplayFormat(TankData.Price) + "[/center]";
		}
	}
	void BuyButtonPressed()
    {
		if (IsDiscoveredFrogsLocked)
		{
			return;
		}
		// An owned tank is never charged again, since the handler stays attached after a purchase.
		if (SaveData.TanksUnlocked[TankData.Id]) { return; }
        // When MakePurchase returns false only the feed text is shown and save data is left
        // unchanged.
        if (!MakePurchase(TankData.Price, true)) { GlobalPopupManager.DisplayFeedText("Not enough money to make purchase!"); return; }
		SaveData.TanksUnlocked[TankData.Id] = true;
        GlobalPopupManager.DisplayFeedText("Purchased " + TankData.Name + "!");
        GlobalSoundManager.PlayPurchased();
        GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(TankData.Color);
		GlobalPopupManager.CreateGoldAdjustmentEffect(-TankData.Price);
		PurchasedTank(TankData.Id);
        SetPurchase();
    }

    void SetPurchase()
    {
        if (SaveData.TanksUnlocked[TankData.Id])
        {
            Price.Visible = false;
            Purchased.Visible = true;
        }
        else
        {
            Price.Visible = true;
            Purchased.Visible = false;
        }
    }
}
