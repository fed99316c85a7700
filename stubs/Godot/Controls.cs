// Stand-in for the Godot engine's C# API (GodotSharp): GUI controls. No layout or drawing; the
// state the scripts set and read is kept, and buttons and ranges emit Godot's signals. A player's
// button press is the button's "button_up" signal (and "pressed").
using System;
using System.Collections.Generic;

namespace Godot
{
    public partial class Control : CanvasItem
    {
        public new class SignalName : CanvasItem.SignalName
        {
            public static readonly StringName MouseEntered = "mouse_entered";
            public static readonly StringName MouseExited = "mouse_exited";
        }

        /// <summary>
        /// Nothing here emits mouse_entered or mouse_exited, whereas in Godot the engine emits them
        /// as the pointer enters and leaves the control.
        /// </summary>
        public event Action MouseEntered
        {
            add => AddSignalHandler(SignalName.MouseEntered, value);
            remove => RemoveSignalHandler(SignalName.MouseEntered, value);
        }

        public event Action MouseExited
        {
            add => AddSignalHandler(SignalName.MouseExited, value);
            remove => RemoveSignalHandler(SignalName.MouseExited, value);
        }

        private readonly Dictionary<string, int> constantOverrides = new();
        private readonly Dictionary<string, StyleBox> styleboxOverrides = new();

        /// <summary>
        /// These are plain stored values: unlike Godot, no container ever moves or sizes a child
        /// here.
        /// </summary>
        public Vector2 Position { get; set; }
        public Vector2 Scale { get; set; } = Vector2.One;

        public void AddThemeConstantOverride(StringName name, int constant) => constantOverrides[name] = constant;

        /// <summary>
        /// A constant with no override reads as 0 here, whereas Godot falls back to the theme's
        /// value.
        /// </summary>
        public int GetThemeConstant(StringName name, StringName themeType = null) =>
            constantOverrides.TryGetValue(name, out int value) ? value : 0;

        public void AddThemeStyleboxOverride(StringName name, StyleBox stylebox) => styleboxOverrides[name] = stylebox;

        /// <summary>The theme the scenes would give is absent: a control's stylebox is a blank flat one.</summary>
        public StyleBox GetThemeStylebox(StringName name, StringName themeType = null)
        {
            if (!styleboxOverrides.TryGetValue(name, out var box))
                styleboxOverrides[name] = box = new StyleBoxFlat();
            return box;
        }

        internal override void SetIndexed(string path, Variant value)
        {
            const string prefix = "theme_override_constants/";
            if (path.StartsWith(prefix))
                AddThemeConstantOverride(path.Substring(prefix.Length), value.As<int>());
            else
                base.SetIndexed(path, value);
        }

        internal override Variant GetIndexed(string path)
        {
            const string prefix = "theme_override_constants/";
            return path.StartsWith(prefix) ? GetThemeConstant(path.Substring(prefix.Length)) : base.GetIndexed(path);
        }
    }

    public partial class Container : Control { }
    public partial class BoxContainer : Container { }
    public partial class HBoxContainer : BoxContainer { }
    public partial class VBoxContainer : BoxContainer { }
    public partial class GridContainer : Container { }
    public partial class MarginContainer : Container { }
    public partial class PanelContainer : Container { }

    public partial class RichTextLabel : Control
    {
        public string Text { get; set; } = "";
        public float VisibleRatio { get; set; } = 1;
    }

    public partial class TextureRect : Control
    {
        public Texture2D Texture { get; set; }
    }

    public partial class BaseButton : Control
    {
        public new class SignalName : Control.SignalName
        {
            public static readonly StringName ButtonDown = "button_down";
            public static readonly StringName ButtonUp = "button_up";
            public static readonly StringName Pressed = "pressed";
            public static readonly StringName Toggled = "toggled";
        }

        public event Action ButtonDown
        {
            add => AddSignalHandler(SignalName.ButtonDown, value);
            remove => RemoveSignalHandler(SignalName.ButtonDown, value);
        }

        public event Action ButtonUp
        {
            add => AddSignalHandler(SignalName.ButtonUp, value);
            remove => RemoveSignalHandler(SignalName.ButtonUp, value);
        }

        public event Action Pressed
        {
            add => AddSignalHandler(SignalName.Pressed, value);
            remove => RemoveSignalHandler(SignalName.Pressed, value);
        }

        public bool Disabled { get; set; }
        public bool ToggleMode { get; set; }
        /// <summary>
        /// Setting this emits nothing here, whereas in Godot setting it on a toggle button emits
        /// toggled, so SetPressedNoSignal below acts the same as a plain set.
        /// </summary>
        public bool ButtonPressed { get; set; }

        public void SetPressedNoSignal(bool pressed) => ButtonPressed = pressed;

        /// <summary>
        /// What a player's click does (stand-in for the input the engine would route to the
        /// button): a disabled or hidden button ignores it; otherwise button_down, the toggle,
        /// pressed, then button_up.
        /// </summary>
        public void Click()
        {
            if (Disabled || !IsVisibleInTree())
                return;
            EmitSignal(SignalName.ButtonDown);
            if (ToggleMode)
            {
                ButtonPressed = !ButtonPressed;
                EmitSignal(SignalName.Toggled, ButtonPressed);
            }
            EmitSignal(SignalName.Pressed);
            EmitSignal(SignalName.ButtonUp);
        }
    }

    public partial class Button : BaseButton
    {
        public string Text { get; set; } = "";
        public Texture2D Icon { get; set; }
    }

    public partial class CheckButton : Button
    {
        public CheckButton() { ToggleMode = true; }
    }

    public partial class Range : Control
    {
        public new class SignalName : Control.SignalName
        {
            public static readonly StringName ValueChanged = "value_changed";
        }

        public delegate void ValueChangedEventHandler(double value);

        public event ValueChangedEventHandler ValueChanged
        {
            add => AddSignalHandler(SignalName.ValueChanged, value);
            remove => RemoveSignalHandler(SignalName.ValueChanged, value);
        }

        private double value;

        public double MaxValue { get; set; } = 100;

        /// <summary>Setting a new value emits value_changed. The limits a scene would give are absent, so nothing is clamped.</summary>
        public double Value
        {
            get => value;
            set
            {
                if (value == this.value)
                    return;
                this.value = value;
                EmitSignal(SignalName.ValueChanged, value);
            }
        }

        public void SetValueNoSignal(double newValue) => value = newValue;
    }

    public partial class ProgressBar : Range { }
    public partial class Slider : Range { }
    public partial class HSlider : Slider { }
}
