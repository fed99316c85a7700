/*
 * A shop card for one upgrade that shows the upgrade's next value, purchase count and price, and
 * buys it when the button is released. CalculateCurrentOption sets what is visible and caches the
 * price and stat increase that BuyButtonPressed later spends. It runs on ready, after each
 * purchase, and whenever the SELL_FROG objective completes, so the card moves from locked to
 * buyable without being rebuilt. IsLocked is set while SELL_FROG is incomplete and makes purchases
 * do nothing.
 */
using System;
using Game.data;
using Game.scenes.@global.ui.shared;
using Godot;
using GodotUtilities;
using ZallaRo;

namespace Game.scenes.@global.ui.pop_ups.shop;

public partial class ShopUpgradeOption : BlobPanelContainer
{
    public UpgradeData UpgradeData;

    [Node] private RichTextLabel TimesPurchased;
    [Node] private RichTextLabel Description;
    [Node] private RichTextLabel Price;
    [Node] private ColorExplosionButton BuyButton;
    [Node] private HBoxContainer Purchased;
    [Node] private HBoxContainer Locked;

    private double PriceToPurchase;
    private double NewValueForStat;
    private bool IsLocked = false;
    /// <summary>
    /// Node wiring and subscriptions happen at instantiation, before _Ready. The objective handler
    /// is removed on tree exit because the global manager's event would otherwise keep a reference
    /// to this card.
    /// </summary>
    public override void _Notification(int what)
    {
        if (what == NotificationSceneInstantiated)
        {
            this.WireNodes();
            BuyButton.ButtonUp += BuyButtonPressed;
            GlobalObjectiveManager.Instance.ObjectiveComplete += ObjectiveCompleted;
        }
        else if (what == NotificationExitTree)
        {
            GlobalObjectiveManager.Instance.ObjectiveComplete -= ObjectiveCompleted;
        }
    }

    /// <summary>
    /// Only SELL_FROG completion changes this card's state, so other objectives are ignored.
    /// </summary>
    private void ObjectiveCompleted(string objectiveID)
    {
        if (objectiveID == "SELL_FROG")
        {
            CalculateCurrentOption();
        }
    }

    public override void _Ready()
    {
        base._Ready();

        ChangeColor(UpgradeData.Color);
        WireButton(BuyButton);

        BuyButton.ExplosionColor = UpgradeData.Color;
        CalculateCurrentOption();
    }

    private void CalculateCurrentOption()
    {
        // Computed before any early return so the description always shows the next value. "(x)"
        // is formatted to at most two decimals, so 1.50 shows "1.5" and 2.0 shows "2".
        NewValueForStat = UpgradeData.CalculateValue();
        Description.Text = "[center]" + UpgradeData.Description.Replace("(x)", NewValueForStat.ToString("0.##")) +
                           "[/center]";

        // A demo upgrade with zero allowed purchases detaches the buy handler, so clicks do
        // nothing, and skips the price entirely.
        if (GlobalFeatureManager.IsDemo() && UpgradeData.MaxDemoUpgrade == 0)
        {
            Description.Text = "[center]Locked for demo![/center]";
            Locked.Visible = true;
            TimesPurchased.Visible = false;
            BuyButton.ButtonUp -= BuyButtonPressed;
            Price.Visible = false;
            
            return;
        }

        // A missing key and a false value both count as the tutorial not being done.
        if (!GlobalCurrentRunManager.SaveData.Objectives.ContainsKey("SELL_FROG") ||
            !GlobalCurrentRunManager.SaveData.Objectives["SELL_FROG"])
        {
            DisplayAsLocked();
            return;
        }
        
        IsLocked = false;
        TimesPurchased.Visible = true;
        
        // The displayed and enforced cap is MaxDemoUpgrade in the demo and TotalCanBePurchased
        // otherwise; at the cap the card shows as purchased and no price is computed.
        if (GlobalFeatureManager.IsDemo())
        {
            TimesPurchased.Text =
                $"[center]({GlobalCurrentRunManager.SaveData.Upgrades[UpgradeData.Id]}/{UpgradeData.MaxDemoUpgrade})[/center]";
            if (GlobalCurrentRunManager.SaveData.Upgrades[UpgradeData.Id] >= UpgradeData.MaxDemoUpgrade)
            {
                Price.Visible = false;
                Purchased.Visible = true;
                return;
            }
        }
        else
        {
            TimesPurchased.Text =
                $"[center]({GlobalCurrentRunManager.SaveData.Upgrades[UpgradeData.Id]}/{UpgradeData.TotalCanBePurchased})[/center]";
            if (GlobalCurrentRunManager.SaveData.Upgrades[UpgradeData.Id] >= UpgradeData.TotalCanBePurchased)
            {
                Price.Visible = false;
                Purchased.Visible = true;
                return;
            }
        }
        
        Locked.Visible = false;
        Purchased.Visible = false;
        Price.Visible = true;

        var purchaseCount = GlobalCurrentRunManager.SaveData.Upgrades[UpgradeData.Id];
        var basePrice = UpgradeData.Price;
        var priceMultiplier = UpgradeData.PriceIncreasePerPurchase;

        // Price grows geometrically with purchases, e.g. base 100, multiplier 1.5, 2 purchases
        // gives 100 * 1.5^2 = 225. The ValueFormat result is what MakePurchase is charged.
        PriceToPurchase = basePrice * Math.Pow(priceMultiplier, purchaseCount);
        PriceToPurchase = GlobalDoubleFormatter.ValueFormat(PriceToPurchase);

        Price.Text = "[center]$" + GlobalDoubleFormatter.DisplayFormat(PriceToPurchase) + "[/center]";
    }

    private void DisplayAsLocked()
    {
        IsLocked = true;
        
        Purchased.Visible = false;
        Price.Visible = false;
        TimesPurchased.Visible = false;
        Locked.Visible = true;

        Description.Text = "[center]Complete the tutorial to unlock![/center]";
    }


    private void BuyButtonPressed()
    {
        // The caps are rechecked here because at the cap CalculateCurrentOption returns without
        // updating PriceToPurchase, so the cached price may be stale.
        if (IsLocked) return;

        // Player has reached the max count for this demo
        if (GlobalFeatureManager.IsDemo() &&
            GlobalCurrentRunManager.SaveData.Upgrades[UpgradeData.Id] >= UpgradeData.MaxDemoUpgrade)
        {
            return;
        }

        if (GlobalCurrentRunManager.SaveData.Upgrades[UpgradeData.Id] >= UpgradeData.TotalCanBePurchased)
        {
            return;
        }
        
        // If this fails, no count, stat or event is changed.
        if (!GlobalCurrentRunManager.MakePurchase(PriceToPurchase, true))
        {
            GlobalPopupManager.DisplayFeedText("Not enough money to make purchase!");
            return;
        }

        GlobalSoundManager.PlayPurchased();
        
        GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(UpgradeData.Color);
        GlobalPopupManager.CreateGoldAdjustmentEffect(-PriceToPurchase);

        // The count rises before the recalculation, so the next price uses it, e.g. 225 becomes
        // 100 * 1.5^3 = 337.5. The stat gains the cached NewValueForStat, and the event carries
        // the new total.
        GlobalCurrentRunManager.SaveData.Upgrades[UpgradeData.Id]++;
        GlobalCurrentRunManager.SaveData.Stats[UpgradeData.StatId] += NewValueForStat;
        GlobalEventManager.Raise(UpgradeData.StatId, new StatChangedEvent
        {
            NewValue = GlobalCurrentRunManager.SaveData.Stats[UpgradeData.StatId]
        });
        GlobalCurrentRunManager.PurchasedUpgrade(UpgradeData.Id);

        CalculateCurrentOption();
    }
}
