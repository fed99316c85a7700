/*
 * Builds and runs one tank scene. When the scene is instantiated it wires its child nodes,
 * registers itself as the current world and subscribes to run, input and frog-manager events. On
 * ready it collects spawn points, spawns the saved frogs for the viewed world and then signals
 * that loading is complete. Flies come from input presses, from a timed queue drained in _Process,
 * or from outside callers of CreateFlyAtPosition. Frogs are kept by save id in FrogEntities so
 * later events can remove or upgrade them, and Clear undoes the global subscriptions before the
 * node is freed.
 */
using Game.data.frog_config;
using Game.data.frogs;
using Game.scenes.@global;
using Game.scenes.entities;
using Game.scenes.main.managers;
using Game.scenes.objects;
using Godot;
using GodotUtilities;
using System;
using System.Collections.Generic;

namespace Game.scenes.main.entities;

public partial class World : Node2D
{
    [Signal]

    public delegate void FlySpawnedEventHandler();

    [Signal]

    public delegate void WorldLoadCompleteEventHandler();

    [Node("Managers/MainGameInputManager")]

    public MainGameInputManager MainGameInputManager;

    [Node("Managers/MainEffectsManager")]

    public MainEffectsManager MainEffectsManager;

    [Node]

    public Node2D Objects;

    [Node]

    public Node2D EffectsLayer;

    [Node]

    public CameraControl CameraControl;

    [Node]

    public Node2D SpawnPointsHolder;

    /// <summary>
    /// Filled in _Ready from the children of SpawnPointsHolder; GetRandomSpawnPoint needs at least
    /// one entry, since indexing an empty list throws.
    /// </summary>
    List<Vector2> SpawnPoints = new List<Vector2>();

    PackedScene FlyEntityScene = ResourceLoader.Load<PackedScene>("res://scenes/main/entities/FlyEntity/FlyEntity.tscn");

    PackedScene FroggyModeFlyEntityScene = ResourceLoader.Load<PackedScene>("res://scenes/main/entities/FroggyModeFlyEntity/FroggyModeFlyEntity.tscn");

    PackedScene FrogEntityScene = ResourceLoader.Load<PackedScene>("res://scenes/main/entities/FrogEntity/FrogEntity.tscn");

    Random Random = new Random();

    public Dictionary<string, FrogEntity> FrogEntities = new Dictionary<string, FrogEntity>();

    /// <summary>
    /// Cap on tracked flies; once a new fly pushes the count past this, the oldest one is
    /// destroyed.
    /// </summary>
    readonly int MAX_FLIES = 50;

    /// <summary>
    /// Number of flies still waiting to be spawned; _Process spawns at most one per frame and
    /// decrements this.
    /// </summary>
    public int FliesInQueue = 0;

    /// <summary>
    /// Seconds between queued spawns; CurrentSpawnFlyTime counts down from this value and is reset
    /// to it after each spawn.
    /// </summary>
    public double MaxSpawnFlyMaxTime = 0.15f;

    public double CurrentSpawnFlyTime = 0.15f;

    /// <summary>
    /// Kept in insertion order, so index 0 is always the oldest tracked fly. Froggy mode flies are
    /// not added here.
    /// </summary>
    List<FlyEntity> FlyEntities = new List<FlyEntity>();

    public override void _Notification(int what)
    {
        // This notification arrives before _Ready, so the wired nodes, SpawnPointsHolder among
        // them, are already set when _Ready runs.
        if (what == NotificationSceneInstantiated)
        {
            this.WireNodes();
            GlobalCurrentRunManager.CurrentWorld = this;
            GlobalCurrentRunManager.Instance.FroggyModeStarted += FroggyModeStarted;
            MainGameInputManager.CreateFlyPressed += CreateFlyPressed;
            GlobalFrogManager.Instance.FrogAdded += FrogAdded;
            GlobalFrogManager.Instance.FrogRemoved += RemoveFrog;
            // A moved frog leaves this tank, so it is handled the same way as a removed one.
            GlobalFrogManager.Instance.FrogMoved += RemoveFrog;
        }
    }

    private void FroggyModeStarted()
    {
        FroggyModeFlyEntity flyEntity = FroggyModeFlyEntityScene.Instantiate<FroggyModeFlyEntity>();
        flyEntity.GlobalPosition = GetRandomFlySpawn();
        Objects.AddChild(flyEntity);
        // Each froggy mode fly spawns a replacement when it dies, so one stays in play for the
        // rest of the run.
        flyEntity.Died += FroggyModeStarted;
    }

    private void FrogAdded(string frogId)
    {
        SpawnFrog(GlobalCurrentRunManager.SaveData.Frogs.Find(p => p.Id == frogId), true);
    }

    public override void _Ready()
    {
        SetSpawnPoints();
        AddFrogsForCurrentTank();
        EmitLoadComplete();
    }

    public override void _Process(double delta)
    {
        // Example with delta 0.1: the timer goes 0.15, then 0.05, then -0.05, at which point one
        // fly spawns and the timer resets to 0.15.
        if (FliesInQueue > 0)
        {
            CurrentSpawnFlyTime -= delta;
            if (CurrentSpawnFlyTime < 0)
            {
                CurrentSpawnFlyTime = MaxSpawnFlyMaxTime;
                SpawnRandomFly();
                FliesInQueue--;
            }
        }
    }

    private void EmitLoadComplete()
    {
        EmitSignal(SignalName.WorldLoadComplete);
    }

    private void AddFrogsForCurrentTank()
    {
        // Only frogs belonging to the currently viewed world and not marked pending are spawned
        // here.
        List<FrogSaveData> frogSaves = GlobalCurrentRunManager.SaveData.Frogs.FindAll(p => p.WorldId == GlobalCurrentRunManager.CurrentlyViewedWorld && !p.Pending);
        foreach (FrogSaveData frogSave in frogSaves)
        {
            SpawnFrog(frogSave, false);
        }
    }

    private void SetSpawnPoints()
    {
        SpawnPoints.Clear();
        foreach (Node2D node in SpawnPointsHolder.GetChildren(false))
        {
            SpawnPoints.Add(node.GlobalPosition);
        }
    }

    private void SpawnRandomFly()
    {
        CreateFlyAtPosition(GetRandomFlySpawn());
    }

    private Vector2 GetRandomFlySpawn()
    {
        int minX = -2100;
        int maxX = 2100;
        int minY = -800;
        int maxY = 800;
        // Random.Next excludes its upper bound, so x falls in -2100..2099 and y in -800..799.
        int x = Random.Next(minX, maxX);
        int y = Random.Next(minY, maxY);
        return new Vector2(x, y);
    }

    private void CreateFlyPressed(Vector2 position)
    {
        GlobalSoundManager.PlaySpawnedFly(position);
        CreateFlyAtPosition(position);
    }

    public void CreateFlyAtPosition(Vector2 position, bool burped = false)
    {
        FlyEntity flyEntity = FlyEntityScene.Instantiate<FlyEntity>();
        flyEntity.GlobalPosition = position;
        flyEntity.Burped = burped;
        Objects.AddChild(flyEntity);
        FlyEntities.Add(flyEntity);
        // Example: the 51st fly makes the count 51, so the fly at index 0 is removed from the list
        // and destroyed, leaving 50.
        if (FlyEntities.Count > MAX_FLIES)
        {
            FlyEntity oldestFly = FlyEntities[0];
            FlyEntities.RemoveAt(0);
            oldestFly.Destroy();
        }
        EmitSignal(SignalName.FlySpawned);
    }

    public Vector2 GetRandomSpawnPoint()
    {
        return SpawnPoints[Random.Next(SpawnPoints.Count)];
    }

    public void SpawnFrog(FrogSaveData frogSaveData, bool spawnedFromPack)
    {
        FrogData frogData = GlobalDataManager.GetFrogDataFromFrogSave(frogSaveData);
        FrogEntity frog = FrogEntityScene.Instantiate<FrogEntity>();
        frog.FrogSaveData = frogSaveData;
        frog.FrogVisualComponent.AddTexture(frogData.FrogTexture);
        // Frogs from a pack keep their default position and are only flagged; other frogs are
        // placed at a random spawn point.
        if (!spawnedFromPack)
        {
            frog.GlobalPosition = GetRandomSpawnPoint();
        }
        else
        {
            frog.JustSpawnedFromPack = true;
        }
        // A frog with no time left is set up as an adult. Otherwise it gets the baby config and
        // listens for its grow timer to complete.
        if (frogSaveData.TimeLeftUntilGrown <= 0)
        {
            SetFrogConfigs(frog, frogData, frogData.AdultConfig);
            frog.SetupQuality();
        }
        else
        {
            SetFrogConfigs(frog, frogData, frogData.BabyConfig);
            GlobalFrogManager.FrogTimers[frogSaveData.Id].TimeComplete += frog.FrogGrownComplete;
        }
        Objects.AddChild(frog);
        // Dictionary.Add throws if this id is already present, so each save id can be spawned only
        // once per world.
        FrogEntities.Add(frogSaveData.Id, frog);
        GlobalPopupManager.CurrentFrogsPopup.AddFrog(frog);
    }

    public void FrogQualityAdded(FrogSaveData frogSaveData)
    {
        if (FrogEntities.ContainsKey(frogSaveData.Id))
        {
            FrogEntities[frogSaveData.Id].SetupQuality();
        }
    }

    private void SetFrogConfigs(FrogEntity frog, FrogData frogData, FrogConfigData config)
    {
        // Each config supplies its own collision shape, so a baby and an adult get different
        // shapes.
        CollisionShape2D collisionShape = config.CollisionComponent.Instantiate<CollisionShape2D>();
        frog.AddChild(collisionShape);
        frog.FrogCollisionShapeComponent = collisionShape;
        frog.TongueComponent.SetTongueOffset(config.TongueOffset);
        frog.TongueComponent.SetTongueColor(frogData.TongueColor);
        frog.FrogVisualComponent.SetTextureOffset(config.TextureOffset);
        frog.FrogVisualComponent.SetScale(config.Scale);
    }

    internal void Clear()
    {
        MainGameInputManager.CreateFlyPressed -= CreateFlyPressed;
        GlobalCurrentRunManager.Instance.FroggyModeStarted -= FroggyModeStarted;
        GlobalFrogManager.Instance.FrogAdded -= FrogAdded;
        GlobalFrogManager.Instance.FrogRemoved -= RemoveFrog;
        GlobalFrogManager.Instance.FrogMoved -= RemoveFrog;
        // The frogs are destroyed before the dictionary is emptied, and then the world itself is
        // queued for freeing.
        foreach (FrogEntity frog in FrogEntities.Values)
        {
            frog.Destroy();
        }
        FrogEntities.Clear();
        QueueFree();
    }

    internal void RemoveFrog(string id)
    {
        // The indexer throws KeyNotFoundException if no frog with this id exists in this world.
        FrogEntity frog = FrogEntities[id];
        frog.Destroy();
        FrogEntities.Remove(id);
    }

    internal void RemoveFly(FlyEntity enemy)
    {
        // The fly is removed from the list first so the count used for the cap stays accurate.
        FlyEntities.Remove(enemy);
        enemy.Destroy();
    }
}
