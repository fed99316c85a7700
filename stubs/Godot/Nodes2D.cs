// Stand-in for the Godot engine's C# API (GodotSharp): canvas items, 2D nodes, bodies, areas,
// audio players, animation players and timers. There is no renderer, physics or audio device:
// areas never overlap, bodies move by their velocity and are never on a floor, sounds play
// silently and end at once, and an animation the scenes would define is blank (it ends on the
// next frame).
using System;
using System.Collections.Generic;

namespace Godot
{
    public partial class CanvasItem : Node
    {
        public bool Visible { get; set; } = true;
        public Color Modulate { get; set; } = new(1, 1, 1);
        public Color SelfModulate { get; set; } = new(1, 1, 1);
        private Material material;

        /// <summary>
        /// The material a missing scene would give this item is missing art: it reads as a blank
        /// placeholder ShaderMaterial.
        /// </summary>
        public Material Material
        {
            get => material ??= FromMissingScene ? new ShaderMaterial { IsPlaceholder = true } : null;
            set => material = value;
        }

        /// <summary>
        /// This returns Input.MousePosition without applying any canvas or camera transform,
        /// whereas Godot converts the mouse position into this item's canvas coordinates.
        /// </summary>
        public Vector2 GetGlobalMousePosition() => Input.MousePosition;

        public bool IsVisibleInTree()
        {
            for (Node n = this; n != null; n = n.GetParent())
                if (n is CanvasItem item && !item.Visible)
                    return false;
            return IsInsideTree();
        }
    }

    public partial class CanvasLayer : Node
    {
        public bool Visible { get; set; } = true;
    }

    public partial class Node2D : CanvasItem
    {
        public Vector2 Position { get; set; }
        public float Rotation { get; set; }
        public Vector2 Scale { get; set; } = Vector2.One;

        public Vector2 GlobalPosition
        {
            // Only the parents' positions are summed here, so a rotated or scaled parent gives a
            // different global position than in Godot, which applies the parent's full transform
            // (and the setter has the same limit).
            get => Parent2D() is { } p ? p.GlobalPosition + Position : Position;
            set => Position = Parent2D() is { } p ? value - p.GlobalPosition : value;
        }

        public float GlobalRotation
        {
            get => Parent2D() is { } p ? p.GlobalRotation + Rotation : Rotation;
            set => Rotation = Parent2D() is { } p ? value - p.GlobalRotation : value;
        }

        private Node2D Parent2D() => GetParent() as Node2D;
    }

    public partial class CanvasGroup : Node2D { }

    public partial class Camera2D : Node2D
    {
        public Vector2 Zoom { get; set; } = Vector2.One;
    }

    public partial class Sprite2D : Node2D
    {
        public Texture2D Texture { get; set; }
        public int Frame { get; set; }
    }

    public partial class Line2D : Node2D
    {
        private readonly List<Vector2> points = new();

        /// <summary>
        /// An index past the end pads the list with zero points, unlike Godot, which reports an
        /// index error and leaves the line unchanged.
        /// </summary>
        public void SetPointPosition(int index, Vector2 position)
        {
            while (points.Count <= index)
                points.Add(Vector2.Zero);
            points[index] = position;
        }
    }

    public partial class GpuParticles2D : Node2D
    {
        public bool Emitting { get; set; }
        public int Amount { get; set; } = 8;
        public float AmountRatio { get; set; } = 1;
    }

    public partial class CollisionShape2D : Node2D
    {
        public bool Disabled { get; set; }
    }

    public partial class CollisionObject2D : Node2D
    {
        public new class SignalName : Node2D.SignalName
        {
            public static readonly StringName InputEvent = "input_event";
        }

        public delegate void InputEventEventHandler(Node viewport, InputEvent @event, long shapeIdx);

        public event InputEventEventHandler InputEvent
        {
            add => AddSignalHandler(SignalName.InputEvent, value);
            remove => RemoveSignalHandler(SignalName.InputEvent, value);
        }

        public uint CollisionMask { get; set; } = 1;

        /// <summary>
        /// There is no range check here. Godot rejects layer numbers outside 1 to 32 with an error.
        /// Here C# masks the shift count, so layer 0 sets bit 31.
        /// </summary>
        public void SetCollisionMaskValue(int layerNumber, bool value)
        {
            uint bit = 1u << (layerNumber - 1);
            CollisionMask = value ? CollisionMask | bit : CollisionMask & ~bit;
        }
    }

    public partial class Area2D : CollisionObject2D
    {
        public new class SignalName : CollisionObject2D.SignalName
        {
            public static readonly StringName AreaEntered = "area_entered";
            public static readonly StringName AreaExited = "area_exited";
        }

        public delegate void AreaEnteredEventHandler(Area2D area);
        public delegate void AreaExitedEventHandler(Area2D area);

        public event AreaEnteredEventHandler AreaEntered
        {
            add => AddSignalHandler(SignalName.AreaEntered, value);
            remove => RemoveSignalHandler(SignalName.AreaEntered, value);
        }

        public event AreaExitedEventHandler AreaExited
        {
            add => AddSignalHandler(SignalName.AreaExited, value);
            remove => RemoveSignalHandler(SignalName.AreaExited, value);
        }
    }

    public partial class PhysicsBody2D : CollisionObject2D { }

    public partial class CharacterBody2D : PhysicsBody2D
    {
        public Vector2 Velocity { get; set; }

        /// <summary>
        /// This moves by Velocity times the physics delta, with no collision or sliding, and always
        /// reports no collision. Godot also slides along surfaces and can change Velocity.
        /// </summary>
        public bool MoveAndSlide()
        {
            Position += Velocity * (float)GetPhysicsProcessDeltaTime();
            return false;
        }

        public bool IsOnFloor() => false;

        public Vector2 GetFloorNormal() => Vector2.Zero;
    }

    public partial class RigidBody2D : PhysicsBody2D
    {
        public Vector2 LinearVelocity { get; set; }

        /// <summary>
        /// This applies no gravity, damping or collisions, unlike Godot's rigid body.
        /// </summary>
        internal override void InternalPhysicsProcess(double delta) => Position += LinearVelocity * (float)delta;
    }

    public partial class AudioStreamPlayer : Node
    {
        public new class SignalName : Node.SignalName
        {
            public static readonly StringName Finished = "finished";
        }

        public event Action Finished
        {
            add => AddSignalHandler(SignalName.Finished, value);
            remove => RemoveSignalHandler(SignalName.Finished, value);
        }

        public AudioStream Stream { get; set; }
        public float VolumeDb { get; set; }
        public float PitchScale { get; set; } = 1;

        /// <summary>No audio device: the sound plays silently and ends at once.</summary>
        public void Play(float fromPosition = 0) => Engine.Defer(this, () => EmitSignal(SignalName.Finished));
    }

    public partial class AudioStreamPlayer2D : Node2D
    {
        public new class SignalName : Node2D.SignalName
        {
            public static readonly StringName Finished = "finished";
        }

        public event Action Finished
        {
            add => AddSignalHandler(SignalName.Finished, value);
            remove => RemoveSignalHandler(SignalName.Finished, value);
        }

        public AudioStream Stream { get; set; }
        public float VolumeDb { get; set; }
        public float PitchScale { get; set; } = 1;

        /// <summary>No audio device: the sound plays silently and ends at once.</summary>
        public void Play(float fromPosition = 0) => Engine.Defer(this, () => EmitSignal(SignalName.Finished));
    }

    public partial class AnimationMixer : Node
    {
        public new class SignalName : Node.SignalName
        {
            public static readonly StringName AnimationFinished = "animation_finished";
        }

        public delegate void AnimationFinishedEventHandler(StringName animName);

        public event AnimationFinishedEventHandler AnimationFinished
        {
            add => AddSignalHandler(SignalName.AnimationFinished, value);
            remove => RemoveSignalHandler(SignalName.AnimationFinished, value);
        }
    }

    public partial class AnimationPlayer : AnimationMixer
    {
        private StringName playing;

        public float SpeedScale { get; set; } = 1;

        /// <summary>The scenes' animations are not here: a blank animation ends on the next frame.</summary>
        public void Play(StringName name = null, double customBlend = -1, float customSpeed = 1, bool fromEnd = false) =>
            playing = name ?? "";

        internal override void InternalProcess(double delta)
        {
            if (playing == null)
                return;
            var finished = playing;
            playing = null;
            EmitSignal(SignalName.AnimationFinished, finished);
        }
    }

    public partial class Timer : Node
    {
        public new class SignalName : Node.SignalName
        {
            public static readonly StringName Timeout = "timeout";
        }

        public event Action Timeout
        {
            add => AddSignalHandler(SignalName.Timeout, value);
            remove => RemoveSignalHandler(SignalName.Timeout, value);
        }

        private bool running;

        public double WaitTime { get; set; } = 1;
        public bool OneShot { get; set; }
        public bool Autostart { get; set; }
        public double TimeLeft { get; private set; }

        public void Start(double timeSec = -1)
        {
            if (timeSec > 0)
                WaitTime = timeSec;
            TimeLeft = WaitTime;
            running = true;
        }

        public void Stop()
        {
            running = false;
            TimeLeft = 0;
        }

        internal override void OnReadyInternal()
        {
            if (Autostart)
                Start();
        }

        internal override void InternalProcess(double delta)
        {
            if (!running)
                return;
            TimeLeft -= delta;
            if (TimeLeft > 0)
                return;
            if (OneShot)
                Stop();
            else
                TimeLeft += WaitTime;
            EmitSignal(SignalName.Timeout);
        }
    }
}
