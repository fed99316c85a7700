/*
 * Gives each panel its own copy of a dissolve shader material with a randomly seeded noise
 * texture, then tints the shader's color for a button's hover and press states. _Ready duplicates
 * the material, texture and noise so that reseeding or recoloring one panel leaves others sharing
 * those resources untouched. DefaultColor is the base that the hover and press shades are scaled
 * from.
 */
using Godot;
using System;

namespace Game.scenes.@global.ui.shared;

public partial class BlobPanelContainer : PanelContainer
{
    private Color DefaultColor;
    public override void _Ready()
    {
        this.Material = (ShaderMaterial)this.Material.Duplicate();
        DefaultColor = (Color)((ShaderMaterial)this.Material).GetShaderParameter("color");
        var texture = (NoiseTexture2D)((ShaderMaterial)this.Material).GetShaderParameter("dissolve_texture");
        var localTexture = (NoiseTexture2D)texture.Duplicate();
        var localNoise = (FastNoiseLite)localTexture.Noise;
        localNoise = (FastNoiseLite)localNoise.Duplicate();

        // The seed falls in 0 to 9999.
        localNoise.Seed = new Random().Next(10000);
        localTexture.Noise = localNoise;

        ((ShaderMaterial)this.Material).SetShaderParameter("dissolve_texture", localTexture);

        texture.Dispose();
        localTexture.Dispose();
    }
    public void ChangeColor(Color color)
    {
        this.DefaultColor = color;
        this.UpdateColor(this.DefaultColor);
    }
    public void Hovered()
    {
        // Godot scales every channel, alpha included, so a red of 0.5 becomes 0.55.
        var newColor = this.DefaultColor * 1.1f;
        this.UpdateColor(newColor);
    }
    public void Pressed()
    {
        var newColor = this.DefaultColor * 0.9f;
        this.UpdateColor(newColor);
    }
    public void Unhovered()
    {
        this.UpdateColor(this.DefaultColor);
    }
    public void Unpressed()
    {
        // Releasing the button goes back to the hovered shade rather than the default.
        this.Hovered();
    }
    private void UpdateColor(Color color)
    {
        ((ShaderMaterial)this.Material).SetShaderParameter("color", color);
    }
    /// <summary>
    /// Connects the four button events so the panel tracks that button's state.
    /// </summary>
    public void WireButton(Button button)
    {
        button.MouseEntered += this.Hovered;
        button.MouseExited += this.Unhovered;
        button.ButtonDown += this.Pressed;
        button.ButtonUp += this.Unpressed;
    }
}
