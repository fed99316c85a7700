/*
 * Drives life in the shared game's current tank: flies spawned by the CreateFly action and by the
 * fly queue, a frog licking flies for gold and growth, the AI choosing and pacing tasks, and
 * froggy mode handing input to one frog. The tests do not wait for physics contacts. Instead they
 * emit AreaEntered on the detection and tongue components themselves, and only once the tongue's
 * collision shape is enabled, as the engine would. New frogs are bought from FROG_PACK_1 and given
 * eat-fly and scream tasks by hand. Gold checks allow for the income that keeps arriving as frames
 * run.
 */
using System;
using System.Linq;
using Game.scenes.components;
using Game.scenes.entities;
using Game.scenes.global;
using Game.scenes.global.ui.pop_ups.froggy_mode;
using Game.scenes.main.components;
using Game.scenes.main.entities;
using Godot;
using Xunit;
using ZallaRo;

namespace FrogTanks.Tests;

[Collection("game")]
public class TankLifeTests
{
    /// <summary>
    /// Reads the current world on every access, so it follows tank reloads.
    /// </summary>
    private static World World => GlobalCurrentRunManager.CurrentWorld;

    /// <summary>The flies living in the tank (under its Objects node), oldest first.</summary>
    private static System.Collections.Generic.List<FlyEntity> Flies() =>
        World.GetNode("Objects").GetChildren().OfType<FlyEntity>().Where(f => !f.IsQueuedForDeletion()).ToList();

    /// <summary>
    /// Presses and releases CreateFly at the point for a few frames, then takes the last live fly
    /// as the new one. This relies on new flies being added after existing ones under Objects.
    /// </summary>
    private static FlyEntity SpawnFlyAt(Vector2 position)
    {
        Input.WarpMouse(position);
        Input.ActionPress("CreateFly");
        TheGame.Frames(2);
        Input.ActionRelease("CreateFly");
        TheGame.Frames(1);
        return Flies().Last();
    }

    private static CollisionShape2D TongueShape(FrogEntity frog) =>
        frog.GetNode<CollisionShape2D>("FrogVisualComponent/TongueComponent/TongueEnd/CollisionShape2D");

    /// <summary>As the engine reports an area touching the tongue: only while the tongue's shape is enabled.</summary>
    private static void TongueTouches(FrogEntity frog, Area2D area)
    {
        // Waits up to 300 frames for the tongue to reach out.
        for (int i = 0; i < 300 && TongueShape(frog).Disabled; i++)
            TheGame.Frames(1);
        Assert.False(TongueShape(frog).Disabled, "the tongue never reached out");
        // Emits the contact signal directly on the tongue end's DamageGiverComponent rather than
        // waiting for a physics overlap.
        frog.GetNode<DamageGiverComponent>("FrogVisualComponent/TongueComponent/TongueEnd").EmitSignal(Area2D.SignalName.AreaEntered, area);
        TheGame.Frames(1);
    }

    private static AITaskData Task(string id, string strategy, string runner) => new()
    {
        Id = id,
        Strategy = ResourceLoader.Load<PackedScene>($"res://ai/{strategy}.tscn"),
        Runner = ResourceLoader.Load<PackedScene>($"res://ai/{runner}.tscn"),
    };

    /// <summary>
    /// A new baby frog from a pack, given the AI tasks its scene would list: the game's own
    /// eat-fly and scream strategies and runners.
    /// </summary>
    private static FrogEntity NewFrogThatEatsAndScreams()
    {
        // The 10 extra gold covers the pack, and the second Settle opens the bought frog into the
        // tank.
        Player.Settle();
        Player.Save.CurrentGold += 10;
        Player.BuyPack("FROG_PACK_1");
        Player.Settle();
        // The bought frog is the last one in the save; it is matched to its entity through its
        // save data.
        var frog = TheGame.All<FrogEntity>().Single(f => f.FrogSaveData == Player.Save.Frogs.Last());
        frog.AIComponent.AddTask(Task("EAT_FLY", "EatFlyAITaskStrategy", "EatFlyAITaskRunner"));
        frog.AIComponent.AddTask(Task("SCREAM", "ScreamAITaskStrategy", "ScreamAITaskRunner"));
        return frog;
    }

    [Fact]
    public void HoldingCreateFlySpawnsAFlyEvery015SecondsUpToFiftyAndQueuedFliesFollow()
    {
        Player.Settle();
        int spawned = 0;
        // Counts FlySpawned events; the handler is removed before the final asserts.
        World.FlySpawnedEventHandler counter = () => spawned++;
        World.FlySpawned += counter;
        Input.WarpMouse(new Vector2(100, 100));
        Input.ActionPress("CreateFly");
        // At one fly per 0.15 s, 1.5 s gives 10 flies; the range 9 to 11 allows for frame timing.
        TheGame.Seconds(1.5);
        Assert.InRange(spawned, 9, 11);
        // Each new fly must appear within 215 units of the cursor.
        Assert.All(Flies().TakeLast(spawned), f => Assert.True(f.GlobalPosition.DistanceTo(new Vector2(100, 100)) < 215));
        // Holding for 10.5 s at that rate would make 70 flies, so a count of 50 shows the cap.
        TheGame.Seconds(9);
        Input.ActionRelease("CreateFly");
        TheGame.Frames(1);
        Assert.Equal(50, Flies().Count);

        spawned = 0;
        // Queued flies spawn even with 50 flies already in the tank. The counter label shows the
        // queue size while it is non-zero.
        World.FliesInQueue = 4;
        TheGame.Frames(2);
        Assert.True(TheGame.Node<Control>("/root/Game/UI/QueuedFlyContainer").Visible);
        Assert.Equal("4", TheGame.Node<RichTextLabel>("/root/Game/UI/QueuedFlyCounter").Text);
        TheGame.Seconds(1);
        World.FlySpawned -= counter;
        // All four spawn within a second and the queue empties, which hides the container.
        Assert.Equal(4, spawned);
        Assert.Equal(0, World.FliesInQueue);
        Assert.False(TheGame.Node<Control>("/root/Game/UI/QueuedFlyContainer").Visible);
    }

    [Fact]
    public void AFrogWithAFlyInRangeLicksItForGoldAndGrowthAndBurpedFliesPayMore()
    {
        var frog = NewFrogThatEatsAndScreams();
        var stats = Player.Save.Stats;

        // Runs the same lick twice: once for a plain fly and once for a burped fly.
        foreach (bool burped in new[] { false, true })
        {
            FlyEntity fly;
            if (burped)
            {
                // Burped flies are made with CreateFlyAtPosition, not with the input action.
                World.CreateFlyAtPosition(frog.GlobalPosition + new Vector2(30, -30), burped: true);
                fly = Flies().Last();
            }
            else
                fly = SpawnFlyAt(frog.GlobalPosition + new Vector2(30, -30));
            // The fly enters the frog's detection range, as the engine reports an overlapping area.
            frog.EnemyDetectionComponent.EmitSignal(Area2D.SignalName.AreaEntered, fly);
            // Growth time is read from the frog's timer before the lick, to measure how much
            // eating cuts it.
            double timeLeft = GlobalFrogManager.FrogTimers[frog.FrogSaveData.Id].TimeLeft;
            double gold = Player.Save.CurrentGold;
            int frames = 0;
            // Counts the frames until the tongue is out, up to 400, to size the income earned
            // meanwhile.
            for (; frames < 400 && TongueShape(frog).Disabled; frames++)
                TheGame.Frames(1);
            // Takes income per minute, raised by FROG_INCOME percent, turns it into income per
            // second, and multiplies by the seconds run at 60 fps. Example: CURRENT_INCOME 6,
            // FROG_INCOME 0 and 58 frames give 6 / 60 × 60 / 60 = 0.1 gold.
            double income = stats["CURRENT_INCOME"] * (1 + stats["FROG_INCOME"] / 100) / 60 * (frames + 2) / 60.0;
            TongueTouches(frog, fly);
            // A burped fly pays FLY_VALUE raised by BURPED_FLY_VALUE percent; a plain fly pays
            // FLY_VALUE.
            double value = stats["FLY_VALUE"] * (burped ? 1 + stats["BURPED_FLY_VALUE"] / 100 : 1);
            Assert.InRange(Player.Save.CurrentGold - gold - income, value - 0.01, value + 0.01);
            TheGame.Frames(1);
            Assert.DoesNotContain(fly, Flies());
            double newTimeLeft = GlobalFrogManager.FrogTimers[frog.FrogSaveData.Id].TimeLeft;
            // The timer must drop by FLY_XP, plus the time that passed, plus up to one second of
            // slack.
            Assert.InRange(timeLeft - newTimeLeft, stats["FLY_XP"], stats["FLY_XP"] + (frames + 2) / 60.0 + 1);
            Assert.NotEmpty(TheGame.All<Game.scenes.effects.HitEffect>());
            // Lets the frog finish before the next fly.
            TheGame.Seconds(3);
        }
        Player.Settle();
    }

    [Fact]
    public void TheAIRunsTheBestScoringTaskWaitsBetweenTasksAndStopsAfterTheCurrentOne()
    {
        var frog = NewFrogThatEatsAndScreams();
        var fly = SpawnFlyAt(frog.GlobalPosition + new Vector2(40, -40));
        frog.EnemyDetectionComponent.EmitSignal(Area2D.SignalName.AreaEntered, fly);
        var runners = frog.GetNode("AITaskRunnerComponent");
        // A scream chosen before the fly came into range runs out first.
        while (runners.GetChildren().OfType<AITaskRunner>().Any(r => !r.IsQueuedForDeletion()))
            TheGame.Frames(1);

        // With the fly in range (and never touched), eating (80-99) always beats screaming (0-14).
        var started = new System.Collections.Generic.List<(int Frame, string Runner)>();
        // ended[i-1] is the frame on which the task before started[i] finished, because every
        // runner change after the first records an end.
        var ended = new System.Collections.Generic.List<int>();
        AITaskRunner current = null;
        // Samples the live runner every frame for 12 s at 60 fps. A start is recorded whenever a
        // new runner appears and an end whenever the old one goes.
        for (int frame = 0; frame < 60 * 12; frame++)
        {
            TheGame.Frames(1);
            var now = runners.GetChildren().OfType<AITaskRunner>().FirstOrDefault(r => !r.IsQueuedForDeletion());
            if (now != current)
            {
                if (current != null)
                    ended.Add(frame);
                if (now != null)
                    started.Add((frame, now.GetType().Name));
                current = now;
            }
        }
        Assert.True(started.Count >= 2, "the frog should have licked more than once");
        Assert.All(started, s => Assert.Equal("EatFlyAITaskRunner", s.Runner));
        // After a task the AI waits at least TimeAfterCompletingTaskToWait (0.7 s) before the next.
        for (int i = 1; i < started.Count; i++)
            Assert.True(started[i].Frame - ended[i - 1] >= 0.7 * 60 - 1, "no wait between tasks");

        // Asked to stop mid-task: TasksStopped comes once the current task ends, and no task follows.
        while (runners.GetChildren().OfType<AITaskRunner>().All(r => r.IsQueuedForDeletion()))
            TheGame.Frames(1);
        // Before stopping, the test waits until a runner is live, so the stop really lands
        // mid-task.
        bool stopped = false;
        AIComponent.TasksStoppedEventHandler onStopped = () => stopped = true;
        frog.AIComponent.TasksStopped += onStopped;
        frog.AIComponent.StopAfterCurrentTask();
        // Stopping waits for the running task to end, so no event fires at once.
        Assert.False(stopped);
        TheGame.Seconds(2);
        Assert.True(stopped);
        TheGame.Seconds(3);
        // Three more seconds pass with no live runner, so nothing started after the stop.
        Assert.DoesNotContain(runners.GetChildren().OfType<AITaskRunner>(), r => !r.IsQueuedForDeletion());
        frog.AIComponent.TasksStopped -= onStopped;
        // Restarts the AI so the frog keeps acting in the shared game for later tests.
        frog.AIComponent.Start();
        Player.Settle();
    }

    [Fact]
    public void FroggyModeTakesControlSpawnsAGoldenFlyAndBackReleasesIt()
    {
        Player.Settle();
        // The tutorial test, which runs first, unlocks froggy mode.
        Assert.True(GlobalObjectiveManager.IsObjectiveComplete("FROGGY_MODE_UNLOCKED"));
        // Makes sure the tank holds at least one grown frog to click.
        if (!Player.TankFrogs.Any(f => f.TimeLeftUntilGrown <= 0))
            Player.AddAdultFrogs(1);
        var frog = TheGame.All<FrogEntity>().First(f => f.FrogSaveData.TimeLeftUntilGrown <= 0 && !f.IsQueuedForDeletion());
        Player.ClickFrog(frog);
        TheGame.Seconds(1);
        Assert.Same(frog, GlobalCurrentRunManager.CurrentControlledFrog);
        var control = frog.GetChildren().OfType<FrogControlComponent>().Single();
        // While a frog is controlled, its FrogControlComponent receives input in place of the
        // world's input manager.
        Assert.Same(control, GlobalInputManager.InputHandler);
        Assert.NotNull(Player.Popup<FroggyModePopup>());
        // Exactly one golden fly is live once froggy mode opens.
        var golden = TheGame.All<FroggyModeFlyEntity>().Single(f => !f.IsQueuedForDeletion());

        // Lick the golden fly: aim with the mouse, tap Tongue, the tongue touches it.
        double gold = Player.Save.CurrentGold;
        int eaten = Player.Save.GoldenFliesEaten;
        int queued = World.FliesInQueue;
        Input.WarpMouse(golden.GlobalPosition);
        // Tapping Tongue aims at the warped mouse position, and TongueTouches then reports the
        // contact.
        TheGame.Tap("Tongue");
        TongueTouches(frog, golden);
        TheGame.Frames(2);
        var stats = Player.Save.Stats;
        // Gold must rise by FROGGY_MODE_VALUE, with 2 gold of slack for income earned meanwhile.
        Assert.InRange(Player.Save.CurrentGold - gold, stats["FROGGY_MODE_VALUE"], stats["FROGGY_MODE_VALUE"] + 2);
        Assert.Equal(eaten + 1, Player.Save.GoldenFliesEaten);
        Assert.True(Player.Save.Achievements["GOLDEN_FLY_1"]);
        // Eating the golden fly also adds flies to the queue.
        Assert.True(World.FliesInQueue > queued);
        var respawned = TheGame.All<FroggyModeFlyEntity>().Where(f => !f.IsQueuedForDeletion()).ToList();
        Assert.Single(respawned);
        // A new golden fly replaces the eaten one.
        Assert.NotSame(golden, respawned[0]);

        TheGame.Tap("Back");
        TheGame.Seconds(1);
        Assert.Null(GlobalCurrentRunManager.CurrentControlledFrog);
        // Leaving removes the control component and every live golden fly, and input returns to
        // the world's MainGameInputManager.
        Assert.Empty(frog.GetChildren().OfType<FrogControlComponent>());
        Assert.DoesNotContain(TheGame.All<FroggyModeFlyEntity>(), f => !f.IsQueuedForDeletion());
        Assert.Same(World.MainGameInputManager, GlobalInputManager.InputHandler);
        Player.Settle();
    }
}
