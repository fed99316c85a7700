/*
 * Shows the player's frog cards in a grid, lets them re-sort the cards, and lets them sell frogs
 * in bulk. Cards are created by AddFrog and registered in GlobalFrogManager.FrogCards, which every
 * sort and sell handler reads back. The frog count label is set in _Ready and refreshed whenever
 * the manager reports a frog added, removed or moved. StartDisplay animates the popup in and takes
 * over input; StartDestroy animates it out, hands input back and ends in Destroy. DestroyAndClear
 * also detaches from the manager and frees the node.
 */
using Game.scenes.entities;
using Game.scenes.@global.ui.pop_ups.frogs;
using Godot;
using GodotUtilities;
using ZallaRo;
using System.Linq;

namespace Game.scenes.@global.ui.pop_ups;

public partial class CurrentFrogsPopup : MarginContainer, IInputHandler
{
    [Node] private Button BackButton;
    [Node] private Button SellAllAdultFrogsButton;
    [Node] private Button SellAllBabyFrogsButton;
    [Node] private Button SellAllFrogsButton;
    [Node] private Button SortRarityButton;
    [Node] private Button SortQualityButton;
    [Node] private Button SortIncomePerDayButton;
    [Node] private Button SortSellValueButton;
    [Node] private Button SortBonusTypeButton;
    [Node] private GridContainer FrogHolder;
    [Node] private RichTextLabel TotalFrogsText;
    [Node] private MarginContainer SellingContainer;
    [Node] private HBoxContainer MainContent;
    
    [Signal]
    public delegate void ClosedEventHandler();
    
    private PackedScene FrogCardScene = ResourceLoader.Load<PackedScene>("res://scenes/global/ui/pop-ups/frogs/FrogCard.tscn");

    private bool SellAllClick;
    private SceneTreeTimer SellAllTimer;
    private bool SellAllBabyClick;
    private SceneTreeTimer SellAllBabyTimer;
    private bool SellAllAdultClick;
    private SceneTreeTimer SellAllAdultTimer;
    private IInputHandler PreviousInputHandler;
    
    private Tween Tween;
    
    [Node] protected PanelContainer Background;
    [Node] protected MarginContainer TweenContainer;
    
    public override void _Notification(int what)
    {
        if(what == NotificationSceneInstantiated)
        {
            // WireNodes fills the [Node] fields, so every subscription below must come after it or
            // the buttons would still be null.
            this.WireNodes();
            
            BackButton.ButtonUp += BackButtonPressed;
            SellAllFrogsButton.ButtonUp += SellAllFrogsButtonPressed;
            SellAllAdultFrogsButton.ButtonUp += SellAllAdultFrogsButtonPressed;
            SellAllBabyFrogsButton.ButtonUp += SellAllBabyFrogsButtonPressed;
            SortRarityButton.ButtonUp += SortRarityButtonPressed;
            SortQualityButton.ButtonUp += SortQualityButtonPressed;
            SortIncomePerDayButton.ButtonUp += SortIncomeButtonPressed;
            SortSellValueButton.ButtonUp += SortSellButtonPressed;
            SortBonusTypeButton.ButtonUp += SortBonusTypePressed; 
            
            // These manager subscriptions stay active while the popup is hidden; they are removed
            // only in DestroyAndClear.
            GlobalFrogManager.Instance.FrogAdded += FrogAmountChanged;
            GlobalFrogManager.Instance.FrogRemoved += FrogAmountChanged;
            GlobalFrogManager.Instance.FrogMoved += FrogAmountChanged;
        }
    }
    
    private void SortBonusTypePressed()
    {
        GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(new Color(1,1,1,1)); 
        
        // Every sort works on a snapshot of all registered cards, orders it, then moves each card
        // to its rank index in FrogHolder, so the grid order matches the sorted list.
        var frogCards = GlobalFrogManager.FrogCards.Values.ToList();
        var qualityOrderedFrogs = frogCards.OrderByDescending(p =>
        {
            // A frog with no qualities yields null, which the default comparer ranks below any
            // value, so descending order puts those frogs last.
            return p.Frog.FrogSaveData.Qualities.FirstOrDefault()?.QualityType;
        }).ToList();

        for (int i = 0; i < qualityOrderedFrogs.Count; i++)
        {
            FrogHolder.MoveChild(qualityOrderedFrogs[i], i);
        }       
    }

    private void SortRarityButtonPressed()
    {
        GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(new Color(1,1,1,1)); 
        
        var frogCards = GlobalFrogManager.FrogCards.Values.ToList();        
        
        var rarityOrderedFrogs = frogCards.OrderByDescending(p =>
        {
            // Rarity decides first, and highest quality only breaks ties: a rare frog with a low
            // quality still ranks above a common frog with a high quality.
            return GlobalDataManager.GetRarityByFrogSave(p.Frog.FrogSaveData).Order;
        }).ThenByDescending(p =>
        {
            var quality = GlobalDataManager.GetHighestQualityByFrogSave(p.Frog.FrogSaveData);
            return quality.Order;
        }).ToList();

        for (int i = 0; i < rarityOrderedFrogs.Count; i++)
        {
            FrogHolder.MoveChild(rarityOrderedFrogs[i], i);
        }       
    }
    
    private void SortQualityButtonPressed()
    {
        GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(new Color(1,1,1,1)); 
        
        var frogCards = GlobalFrogManager.FrogCards.Values.ToList();        
        
        var qualityOrderedFrogs = frogCards.OrderByDescending(p =>
        {
            // This is the same pair of keys as the rarity sort in the opposite priority: quality
            // first, then rarity among equal qualities.
            var quality = GlobalDataManager.GetHighestQualityByFrogSave(p.Frog.FrogSaveData);
            return quality.Order;
        }).ThenByDescending(p =>
        {
            return GlobalDataManager.GetRarityByFrogSave(p.Frog.FrogSaveData).Order;
        }).ToList();

        for (int i = 0; i < qualityOrderedFrogs.Count; i++)
        {
            FrogHolder.MoveChild(qualityOrderedFrogs[i], i);
        }       
    }
    
    private void SortIncomeButtonPressed()
    {
        GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(new Color(1,1,1,1)); 
        
        var frogCards = GlobalFrogManager.FrogCards.Values.ToList();        
        var ordedFrogs = frogCards.OrderByDescending(p =>
        {
            // Growing frogs score 0 rather than their projected income, so they rank at or behind
            // every adult whose income is positive.
            if(p.Frog.FrogSaveData.TimeLeftUntilGrown > 0)
                return 0d;
            else
                return GlobalCurrentRunManager.GetIncomeOverTime(p.Frog.FrogSaveData);
        }).ToList();

        for (int i = 0; i < ordedFrogs.Count; i++)
        {
            FrogHolder.MoveChild(ordedFrogs[i], i);
        }       
    }
    
    private void SortSellButtonPressed()
    {
        GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(new Color(1,1,1,1)); 
        
        var frogCards = GlobalFrogManager.FrogCards.Values.ToList();        
        var ordedFrogs = frogCards.OrderByDescending(p =>
            {
                // SellPrice ranks first, and BabySellPrice only orders frogs whose SellPrice is
                // equal.
                return p.Frog.FrogSaveData.SellPrice;
        }).ThenByDescending(p =>
        {
            return p.Frog.FrogSaveData.BabySellPrice;
        }).ToList();
        
        for (int i = 0; i < ordedFrogs.Count; i++)
        {
            FrogHolder.MoveChild(ordedFrogs[i], i);
        }       
    }
    
    public override void _Ready()
    {
    	// This sets the starting count; the manager events wired earlier keep it current
    	// afterwards.
    	SetFrogAmountText();
    }
    
    public void AddFrog(FrogEntity frogEntity)
    {
        var frogCard = FrogCardScene.Instantiate<FrogCard>();
        // Frog is assigned before AddChild so the card already has its entity when it enters the
        // tree.
        frogCard.Frog = frogEntity;
        
        FrogHolder.AddChild(frogCard);
        // The card is keyed by the frog's save Id, which is how the sort and sell handlers find it
        // again.
        GlobalFrogManager.FrogCards.Add(frogEntity.FrogSaveData.Id, frogCard);
    }

    private void FrogAmountChanged(string frogId)
    {
        // The frog id is ignored because the label shows only totals.
        SetFrogAmountText();
    }

    private void SetFrogAmountText()
    {
         // The label shows the current tank total over the MAX_FROGS stat, e.g. "(12/20)".
         TotalFrogsText.Text = $"({GlobalFrogManager.CurrentTankFrogTotal}/{GlobalCurrentRunManager.SaveData.Stats["MAX_FROGS"]})";
    }
    /// <summary>
    /// This is called only while this popup is the installed input handler. It checks the Back
    /// action through the global Input singleton, not through the passed event.
    /// </summary>
    public void HandleInputEvent(InputEvent input)
    {
        if (Input.IsActionJustReleased(InputEventType.Back.Value))
        {
            StartDestroy();
        }
    }
    
    private void BackButtonPressed()
    {
        GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(new Color(1,1,1,1)); 

        StartDestroy();
    }

    /// <summary>
    /// Selling needs two clicks. The first click turns the button red and starts a timer created
    /// with 3. A second click before that timer fires sells; if it fires first, the button goes
    /// back to normal.
    /// </summary>
    private void SellAllFrogsButtonPressed()
    {
        if (!SellAllClick)
        {
            // Apply red tint
            SellAllFrogsButton.Modulate = new Color("d74646") * 1.2f;
            SellAllClick = true;
            SellAllTimer = GlobalTimerFactory.CreateTimer(3);
            SellAllTimer.Timeout += ResetSellAllTimer;
        }
        else
        {
            // Resetting first clears the tint and disposes the pending timer, so it cannot fire
            // later against a state that has already been used.
            GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(new Color(1,1,1,1)); 
            ResetSellAllTimer();
            
            double gold = 0;
            
            // The loop walks a ToList copy, so it can keep going if SellFrog changes FrogCards
            // while the loop runs.
            foreach (var frogCard in GlobalFrogManager.FrogCards.Values.ToList())
            {
                // Locked frogs and frogs with a BreedingId are never sold by any bulk sell.
                if(!frogCard.Frog.FrogSaveData.Locked && frogCard.Frog.FrogSaveData.BreedingId == null)
                {
                    if(frogCard.Frog.FrogSaveData.TimeLeftUntilGrown > 0)
                    {
                        // Each frog adds its own price: the baby price while it is still growing,
                        // otherwise the adult price. For example, one baby at 5 and one adult at
                        // 20 gives 25.
                        gold += frogCard.Frog.FrogSaveData.BabySellPrice;
                    }
                    else
                    {
                        gold += frogCard.Frog.FrogSaveData.SellPrice;
                    }
                        
                    GlobalFrogManager.SellFrog(frogCard.Frog.FrogSaveData); 
                }   
            }
            
            GlobalSoundManager.PlaySold();
            // The summed gold goes to the popup effect. The sound and the effect also run when
            // nothing qualified and gold is 0.
            GlobalPopupManager.CreateGoldAdjustmentEffect(gold);
        }
    }
    
    /// <summary>
    /// This runs either from the timer timing out or from the confirming click. The handler is
    /// removed before the timer is disposed.
    /// </summary>
    private void ResetSellAllTimer()
    {
        SellAllFrogsButton.Modulate = new Color(1, 1, 1, 1);
        SellAllClick = false;
        SellAllTimer.Timeout -= ResetSellAllTimer;
        GlobalTimerFactory.DisposeProperly(SellAllTimer); 
    }
    
    /// <summary>
    /// This uses the same two-click confirmation as sell-all, with its own flag and timer, so
    /// arming one button never arms another.
    /// </summary>
    private void SellAllAdultFrogsButtonPressed()
    {
        if (!SellAllAdultClick)
        {
            // Apply red tint
            SellAllAdultFrogsButton.Modulate = new Color("d74646") * 1.2f;
            SellAllAdultClick = true;
            SellAllAdultTimer = GlobalTimerFactory.CreateTimer(3);
            SellAllAdultTimer.Timeout += ResetSellAllAdultTimer;
        }
        else
        {
            GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(new Color(1,1,1,1)); 
            ResetSellAllAdultTimer();
            
            double gold = 0;
            
            foreach (var frogCard in GlobalFrogManager.FrogCards.Values.ToList())
            {
                // Only frogs that are fully grown (TimeLeftUntilGrown <= 0) pass this filter, so
                // every frog sold here adds its SellPrice.
                if(!frogCard.Frog.FrogSaveData.Locked 
                   && frogCard.Frog.FrogSaveData.TimeLeftUntilGrown <= 0 && frogCard.Frog.FrogSaveData.BreedingId == null)
                {
                    if(frogCard.Frog.FrogSaveData.TimeLeftUntilGrown > 0)
                    {
                        gold += frogCard.Frog.FrogSaveData.BabySellPrice;
                    }
                    else
                    {
                        gold += frogCard.Frog.FrogSaveData.SellPrice;
                    }
                        
                    GlobalFrogManager.SellFrog(frogCard.Frog.FrogSaveData); 
                }   
            } 
            
            GlobalSoundManager.PlaySold();
            GlobalPopupManager.CreateGoldAdjustmentEffect(gold);
        }
    }
    
    private void ResetSellAllAdultTimer()
    {
        SellAllAdultFrogsButton.Modulate = new Color(1, 1, 1, 1);
        SellAllAdultClick = false;
        SellAllAdultTimer.Timeout -= ResetSellAllAdultTimer;
        GlobalTimerFactory.DisposeProperly(SellAllAdultTimer); 
    }
    
    /// <summary>
    /// This uses the same confirmation pattern again, but only frogs that are still growing
    /// qualify.
    /// </summary>
    private void SellAllBabyFrogsButtonPressed()
    {
        if (!SellAllBabyClick)
        {
            // Apply red tint
            SellAllBabyFrogsButton.Modulate = new Color("d74646") * 1.2f;
            SellAllBabyClick = true;
            SellAllBabyTimer = GlobalTimerFactory.CreateTimer(3);
            SellAllBabyTimer.Timeout += ResetSellAllBabyTimer;
        }
        else
        {
            GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(new Color(1,1,1,1)); 
            ResetSellAllBabyTimer();
            
            double gold = 0;
            
            foreach (var frogCard in GlobalFrogManager.FrogCards.Values.ToList())
            {
                // A positive TimeLeftUntilGrown is required, so every frog sold here adds its
                // BabySellPrice.
                if(!frogCard.Frog.FrogSaveData.Locked 
                   && frogCard.Frog.FrogSaveData.TimeLeftUntilGrown > 0
                   && frogCard.Frog.FrogSaveData.BreedingId == null)
                {
                    
                    if(frogCard.Frog.FrogSaveData.TimeLeftUntilGrown > 0)
                    {
                        gold += frogCard.Frog.FrogSaveData.BabySellPrice;
                    }
                    else
                    {
                        gold += frogCard.Frog.FrogSaveData.SellPrice;
                    }
                    
                    GlobalFrogManager.SellFrog(frogCard.Frog.FrogSaveData); 
                }   
            }  
            
            GlobalSoundManager.PlaySold();
            GlobalPopupManager.CreateGoldAdjustmentEffect(gold);
        }
    }
    
    private void ResetSellAllBabyTimer()
    {
        SellAllBabyFrogsButton.Modulate = new Color(1, 1, 1, 1);
        SellAllBabyClick = false;
        SellAllBabyTimer.Timeout -= ResetSellAllBabyTimer;
        GlobalTimerFactory.DisposeProperly(SellAllBabyTimer); 
    }

    /// <summary>
    /// Selling controls are hidden when the popup is opened for breeding, so no bulk sell is
    /// reachable then.
    /// </summary>
    public void StartDisplay(bool IsForBreeding)
	{
        SellingContainer.Visible = !IsForBreeding;
        
        Visible = true;
        
        // The current handler is saved so StartDestroy can give input back to it.
        PreviousInputHandler = GlobalInputManager.InputHandler;
        GlobalInputManager.SetInputHandler(this);
		
        // Any earlier tween, such as a close animation still running, is disposed before a new one
        // is built.
        GlobalTweenFactory.DisposeProperly(Tween);
        Tween = GlobalTweenFactory.Create();
        
		// The content starts 700 units lower and fully transparent, then slides and fades to its
		// resting place. The background fades from whatever modulate it already has, such as
		// transparent after an earlier close.
		TweenContainer.AddThemeConstantOverride("margin_top", 700);
		TweenContainer.Modulate = new Color(1,1,1, 0);
             
		// The three tweens run together: the content fades in 0.3, slides in 0.4, and the
		// background fades in 0.5.
		Tween.SetParallel(true);
		Tween.TweenProperty(Background, "modulate", new Color(1, 1, 1, 1), 0.5);             
		Tween.TweenProperty(TweenContainer, "modulate", new Color(1, 1, 1, 1), 0.3f);
              Tween.TweenProperty(TweenContainer, "theme_override_constants/margin_top", 0, 0.4f)
              .SetTrans(Tween.TransitionType.Quart);   		
	}

	public void StartDestroy()
	{
        GlobalTweenFactory.DisposeProperly(Tween);
        Tween = GlobalTweenFactory.Create();
        
		Tween.SetParallel(true);	
		Tween.TweenProperty(Background, "modulate", new Color(1, 1, 1, 0), 0.5);
		Tween.TweenProperty(TweenContainer, "modulate", new Color(1, 1, 1, 0), 0.3f);
		// These reverse the opening animation: fade out, and slide back down to 700.
		Tween.TweenProperty(TweenContainer, "theme_override_constants/margin_top", 700, 0.4f)
             .SetTrans(Tween.TransitionType.Quart);
             
		// Turning parallel off makes the callback wait until the parallel group ends, so Destroy
		// runs about 0.5 after this call.
		Tween.SetParallel(false);
		Tween.TweenCallback(Callable.From(Destroy));

        // Input is restored and Closed is emitted at once, before the closing animation finishes.
        GlobalInputManager.SetInputHandler(PreviousInputHandler);
        
        EmitSignal(SignalName.Closed);
	}
	
	public void Destroy()
	{
        // This is reached as the close tween's callback, so it disposes the tween that called it
        // before hiding the popup.
        GlobalTweenFactory.DisposeProperly(Tween);
		Visible = false;	
	}

    internal void DestroyAndClear()
    {
        Destroy();

        // Detaching from the manager before QueueFree stops later frog events from reaching a
        // freed node.
        GlobalFrogManager.Instance.FrogAdded -= FrogAmountChanged;
        GlobalFrogManager.Instance.FrogRemoved -= FrogAmountChanged;
        GlobalFrogManager.Instance.FrogMoved -= FrogAmountChanged;
        QueueFree();
    }
}
