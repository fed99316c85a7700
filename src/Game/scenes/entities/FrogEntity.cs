/*
 * Runs one frog as a Godot character node. When the scene is instantiated it wires its child
 * nodes, seeds its own stats and subscribes to tongue hits and input. In _Ready it queues the
 * default AI tasks, starts the AI and adds quality, pack-sparkle and breeding visuals from its
 * save data. Growing up and breeding completion arrive as timer events from GlobalFrogManager,
 * looked up by the save's Id and BreedingId, and each of those handlers unsubscribes itself. A
 * click can hand the frog from AI to player control: TakeControl waits for the AI to stop,
 * AITurnedOff then adds the control component, and ReleaseControl reverses this.
 */
using Godot; using Game.data;
using Game.scenes.effects;
using System.Collections.Generic;
using System.Linq;
using Game.data.frogs;
using Game.scenes.components;
using Game.scenes.global;
using Game.scenes.main.components;
using Game.scenes.main.effects;
using Game.scenes.main.entities;
using GodotUtilities;
using ZallaRo;

namespace Game.scenes.entities
{
	public partial class FrogEntity : CharacterBody2D
	{
		public FrogSaveData FrogSaveData;
		/// <summary>
		/// Per-frog stat values keyed by quality type. This starts with BURPED_FLY_CHANCE_STAT at
		/// 0, and SetupQuality overwrites entries for qualities that are local to the frog.
		/// </summary>
		public Dictionary<string, double> Stats = new();
		/// <summary>
		/// Read only in _Ready, so it must be set before the node enters the tree.
		/// </summary>
		public bool JustSpawnedFromPack = false;

		// Components
		[Node] public VelocityComponent VelocityComponent;
		[Node] public AIComponent AIComponent;
		[Node] public AITaskRunnerComponent AITaskRunnerComponent;
		[Node] public FrogCollisionStateComponent FrogCollisionStateComponent;
		[Node] public FrogMovementComponent FrogMovementComponent;
		[Node] public FrogVisualComponent FrogVisualComponent;
		[Node] public EnemyDetectionComponent EnemyDetectionComponent;
		/// <summary>
		/// Not wired by a [Node] attribute. AddGrownCollision frees whichever shape this holds and
		/// stores the adult shape in its place.
		/// </summary>
		public CollisionShape2D FrogCollisionShapeComponent;
		/// <summary>
		/// Exists only while the player controls the frog. AITurnedOff creates it and
		/// ReleaseControl destroys it and clears it.
		/// </summary>
		public FrogControlComponent FrogControlComponent;
		[Node("FrogVisualComponent/TongueComponent")] public TongueComponent TongueComponent;

		/// <summary>
		/// These load when each instance is constructed. CacheMode.Reuse lets every frog share the
		/// cached scene resources.
		/// </summary>
		private PackedScene FrogControlComponentScene = ResourceLoader.Load<PackedScene>("res://scenes/main/components/FrogControlComponent.tscn", null, ResourceLoader.CacheMode.Reuse);
		private PackedScene SparkleEffectScene = ResourceLoader.Load<PackedScene>("res://scenes/main/effects/sparkle-effect/SparkleEffect.tscn", null, ResourceLoader.CacheMode.Reuse);
		private PackedScene BreedingEffectScene = ResourceLoader.Load<PackedScene>("res://scenes/main/effects/breeding-effect/BreedingEffect.tscn", null, ResourceLoader.CacheMode.Reuse);

		[Export]
		public Godot.Collections.Array<AITaskData> DefaultTasks;

		/// <summary>
		/// Makes SetupQuality run once, so stats and sparkle effects are not added twice.
		/// </summary>
		private bool AddedQuality;
		private bool CurrentlyBreeding = false;
		private BreedingEffect BreedingEffect;

		public override void _Notification(int what)
		{
			// This notification arrives after the scene's children exist and before _Ready. That
			// lets WireNodes fill the [Node] fields before TongueComponent is subscribed to.
			if (what == NotificationSceneInstantiated)
			{
				this.WireNodes();
				Stats.Add("BURPED_FLY_CHANCE_STAT", 0);

				TongueComponent.FrogHitEnemy += HitEnemy;
				TongueComponent.FroggyModeHitEnemy += FroggyModeHitEnemy;

				InputEvent += InputEventCaptured;
			} else if (what == NotificationExitTree)
			{
				// Only a breeding frog is subscribed. Without this, the timer would keep a handler
				// pointing at a node that has left the tree.
				if (CurrentlyBreeding)
				{
					GlobalFrogManager.BreedingTimers[FrogSaveData.BreedingId].TimeComplete -= BreedingCompleted;
				}
			}
		}

		public void FrogGrownComplete(FrogSaveData saveData)
		{
			// Detach first so this handler does not stay attached to the timer after the frog has
			// grown.
			GlobalFrogManager.FrogTimers[saveData.Id].TimeComplete -= FrogGrownComplete;
			// The adult config supplies the collision scene and visual offsets. The collision swap
			// is deferred to idle time because shapes should not be added or freed while physics
			// is processing.
			FrogData frogData = GlobalDataManager.GetFrogDataFromFrogSave(FrogSaveData);

			// Change the Components
			CallDeferred("AddGrownCollision");

			TongueComponent.SetTongueOffset(frogData.AdultConfig.TongueOffset);
			FrogVisualComponent.SetTextureOffset(frogData.AdultConfig.TextureOffset);
			FrogVisualComponent.SetScale(frogData.AdultConfig.Scale);
		}

		public void AddGrownCollision()
		{
			// Remove old Collision box
			FrogCollisionShapeComponent.QueueFree();
			// QueueFree only removes the old shape at the end of the frame, so the field is
			// pointed at the new child right away.
			FrogCollisionShapeComponent = null;
			
			CollisionShape2D comp = GlobalDataManager.GetFrogDataFromFrogSave(FrogSaveData).AdultConfig.CollisionComponent.Instantiate<CollisionShape2D>();
			AddChild(comp);
			FrogCollisionShapeComponent = comp;
		}

		public override void _Ready()
		{
			// Tasks are queued before Start so the AI begins with them.
			foreach (AITaskData task in DefaultTasks)
			{
				AIComponent.AddTask(task);
			}
			
			AIComponent.Start();

			if (JustSpawnedFromPack)
			{
				FrogVisualComponent.BeginSpawnFalling();
			}

			if (FrogSaveData.Qualities.Count > 0)
			{
				SetupQuality();
			}

			FrogData frogData = GlobalDataManager.GetFrogDataFromFrogSave(FrogSaveData);

			// Frogs from pack 8 get a golden sparkle and frogs from pack 9 a diamond sparkle.
			if (frogData.ShopPackDataId == "FROG_PACK_8")
			{
				SparkleEffect sparkleEffect = SparkleEffectScene.Instantiate<SparkleEffect>();
				sparkleEffect.SetupGolden();
				AddChild(sparkleEffect);
			} else if (frogData.ShopPackDataId == "FROG_PACK_9")
			{
				SparkleEffect sparkleEffect = SparkleEffectScene.Instantiate<SparkleEffect>();
				sparkleEffect.SetupDiamond();
				AddChild(sparkleEffect);
			}

			if (FrogSaveData.BreedingId != null)
			{
				SetupBreeding();
			}
		}

		public void SetupBreeding()
		{
			// Returns when there is no breeding id, when the frog is already subscribed (this
			// blocks a double subscription), or when no timer exists for that id.
			if (FrogSaveData.BreedingId == null || CurrentlyBreeding || !GlobalFrogManager.BreedingTimers.ContainsKey(FrogSaveData.BreedingId))
			{
				return;
			}

			CurrentlyBreeding = true;
			GlobalFrogManager.BreedingTimers[FrogSaveData.BreedingId].TimeComplete += BreedingCompleted;

			BreedingEffect = BreedingEffectScene.Instantiate<BreedingEffect>();
			AddChild(BreedingEffect);
		}

		private void BreedingCompleted(BreedingSaveData saveData)
		{
			CurrentlyBreeding = false;
			// BreedingId is still used as the key here, so it must stay set until this handler
			// runs.
			GlobalFrogManager.BreedingTimers[FrogSaveData.BreedingId].TimeComplete -= BreedingCompleted;

			if (BreedingEffect != null)
			{
				BreedingEffect.QueueFree();
				BreedingEffect = null;
			}
		}

		public void SetupQuality()
		{
			if (AddedQuality)
			{
				return;
			}

			AddedQuality = true;

			foreach (FrogSaveQuality frogQuality in FrogSaveData.Qualities)
			{
				// The dictionary indexer throws KeyNotFoundException if this quality type has no
				// stat data.
				QualityStatData qualityStat = GlobalDataManager.QualityStatDataRaw[frogQuality.QualityType];
				// Only qualities that have an id and are marked local to the frog write into
				// Stats. All other qualities leave it unchanged.
				if (frogQuality.QualityId != null && qualityStat.LocalToFrog)
				{
					Stats[frogQuality.QualityType] = frogQuality.QualityValue;
				}
			}

			// A RARE, EPIC or LEGENDARY quality adds one sparkle, always built from RARE's data.
			// EPIC and LEGENDARY also add shine below.
			if (FrogSaveData.Qualities.Any(p => p.QualityId == "EPIC" || p.QualityId == "LEGENDARY" || p.QualityId == "RARE"))
			{
				SparkleEffect sparkleEffect = SparkleEffectScene.Instantiate<SparkleEffect>();
				sparkleEffect.Setup(GlobalDataManager.QualityDataRaw["RARE"]);
				AddChild(sparkleEffect);
			}

			if (FrogSaveData.Qualities.Any(p => p.QualityId == "EPIC" || p.QualityId == "LEGENDARY"))
			{
				FrogVisualComponent.AddShine();
			}
		}

		public void InvokeJump(JumpDirection jumpDirection, Vector2 velocity)
		{
			FrogMovementComponent.Jump(jumpDirection, velocity);
			FrogVisualComponent.Jump(jumpDirection);
		}

		private void InputEventCaptured(Node viewport, InputEvent @event, long shapeIdx)
		{
			if (Input.IsActionJustReleased(InputEventType.Select.Value))
			{
				// Clicks are ignored while another frog is controlled or while a popup is open.
				if (GlobalCurrentRunManager.CurrentControlledFrog != null || GlobalPopupManager.CurrentlyHasPopup)
				{
					return;
				}
				
				GD.Print("left click captured on frog");
				TakeControl();
			}
		}

		public void TakeControl()
		{
			if (!GlobalObjectiveManager.IsObjectiveComplete("FROGGY_MODE_UNLOCKED"))
			{
				return;
			}

			// Subscribe before asking the AI to stop, so the TasksStopped event raised when the
			// current task ends is not missed.
			AIComponent.TasksStopped += AITurnedOff;
			AIComponent.StopAfterCurrentTask();
			TongueComponent.Controlled();

			GlobalCurrentRunManager.StartControlOfFrog(this);
			GlobalEventManager.Raise("ENTERED_FROGGY_MODE", new FroggyModeEnteredEvent{FrogEntity = this});
		}

		public void ReleaseControl()
		{
			FrogControlComponent.Destroy();
			FrogControlComponent = null;
			TongueComponent.Release();

			GlobalCurrentRunManager.ReleaseControlOfFrog();
			AIComponent.Start();
		}

		private void AITurnedOff()
		{
			AIComponent.TasksStopped -= AITurnedOff;
			FrogControlComponent = FrogControlComponentScene.Instantiate<FrogControlComponent>();
			FrogControlComponent.FrogEntity = this;
			AddChild(FrogControlComponent);
		}

		private void HitEnemy(FlyEntity enemy)
		{
			// Gold
			double gold = GlobalCurrentRunManager.SaveData.Stats["FLY_VALUE"];

			// Burped
			if (enemy.Burped)
			{
				// BURPED_FLY_VALUE is a percentage bonus. For example, FLY_VALUE 10 with a bonus
				// of 50 gives 10 * (50/100 + 1) = 15.
				gold *= (GlobalCurrentRunManager.SaveData.Stats["BURPED_FLY_VALUE"] / 100 + 1);
			}

			// Xp
			if (FrogSaveData.TimeLeftUntilGrown > 0)
			{
				// Only a frog that is still growing gains time. The cast to int cuts off any
				// fraction of FLY_XP.
				GlobalFrogManager.FrogTimers[FrogSaveData.Id].SubtractTime((int)GlobalCurrentRunManager.SaveData.Stats["FLY_XP"]);
			}

			GlobalCurrentRunManager.AddGoldAndExperience(gold);
			GlobalPopupManager.CreateGoldAdjustmentEffect(gold);

			// Visuals
			GlobalCurrentRunManager.CurrentWorld.MainEffectsManager.CreateHitEffect(enemy.GlobalPosition);

			// Remove the Fly
			GlobalCurrentRunManager.CurrentWorld.RemoveFly(enemy);
		}
		
		private void FroggyModeHitEnemy(FroggyModeFlyEntity enemy)
		{
			// Xp
			if (FrogSaveData.TimeLeftUntilGrown > 0)
			{
				// The cast comes before the multiplication, so a FLY_XP of 3.7 gives 3 * 5 = 15
				// seconds.
				GlobalFrogManager.FrogTimers[FrogSaveData.Id].SubtractTime((int)GlobalCurrentRunManager.SaveData.Stats["FLY_XP"] * 5);
			}

			GlobalCurrentRunManager.AddGoldAndExperience(GlobalCurrentRunManager.SaveData.Stats["FROGGY_MODE_VALUE"]);
			GlobalPopupManager.CreateGoldAdjustmentEffect(GlobalCurrentRunManager.SaveData.Stats["FROGGY_MODE_VALUE"]);

			// Visuals
			GlobalCurrentRunManager.CurrentWorld.MainEffectsManager.CreateHitEffect(enemy.GlobalPosition);

			// Gets Golden Fly
			GlobalCurrentRunManager.CurrentWorld.FliesInQueue += (int)GlobalCurrentRunManager.SaveData.Stats["GOLDEN_FLY_FLY_SPAWN"]; // Spawns more flys
			GlobalEventManager.Raise("EAT_GOLDEN_FLY", new EatGoldenFlyEvent());
		}

		public void Destroy()
		{
			FrogVisualComponent.Destroy();
			TongueComponent.Destroy();

			// Only a frog that is still growing is subscribed, because FrogGrownComplete already
			// detached itself once the frog grew.
			if (FrogSaveData.TimeLeftUntilGrown > 0)
			{
				GlobalFrogManager.FrogTimers[FrogSaveData.Id].TimeComplete -= FrogGrownComplete;
			}
			
			// Clears the breeding selection in the save so a removed frog is not left selected.
			FrogSaveData.SelectedForBreeding = false;

			AIComponent.StopForcably();
			QueueFree();
		}
	}
}
