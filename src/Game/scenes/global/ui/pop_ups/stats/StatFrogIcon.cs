/*
 * A button in the stats pop-up shows one frog and styles itself from that frog's rarity color and
 * from the quality recorded for it in the run's save data. The caller must set FrogData before the
 * node enters the tree, because _Ready reads it. On instantiation the node wires its child nodes,
 * hooks its own press and subscribes to "FROG_GROWN" under its instance id; the same key removes
 * the subscription on exit. A grow event for the matching frog re-runs UpdateDisplay. A press
 * opens a StatFrogSelected pop-up unless the quality Id is "NO".
 */
using Godot;
using GodotUtilities;
using Game.data;
using Game.data.frogs;

namespace Game.scenes.global.ui.pop_ups.stats
{
    public partial class StatFrogIcon : GameButton
    {
        public FrogData FrogData;
        /// <summary>
        /// Overwritten from save data on every UpdateDisplay, so a value set by the caller does not
        /// last past _Ready.
        /// </summary>
        public QualityData QualityData;

        [Node]
        TextureRect FrogTexture;

        PackedScene StatFrogSelectedScene = ResourceLoader.Load<PackedScene>("res://scenes/global/ui/pop-ups/stats/StatFrogSelected.tscn");

        public override void _Notification(int what)
        {
            if (what == NotificationSceneInstantiated)
            {
                this.WireNodes();
                this.ButtonUp += FrogPressed;
                // The instance id is the listener key, so each icon gets its own entry and the
                // Ignore call below removes only this one.
                GlobalEventManager.Listen("FROG_GROWN", GetInstanceId().ToString(), FrogGrownCallBack);
            }
            if (what == NotificationExitTree)
            {
                GlobalEventManager.Ignore("FROG_GROWN", GetInstanceId().ToString());
            }
        }

        private void FrogGrownCallBack(IGameEvent obj)
        {
            FrogGrownEvent gameEvent = obj as FrogGrownEvent;
            // Events for other frogs are ignored, so only the icon showing the grown frog restyles
            // itself.
            if (gameEvent.FrogSaveData.FrogDataId == FrogData.Id)
            {
                UpdateDisplay();
            }
        }

        private void FrogPressed() {
            // The click explosion is spawned before the quality check, so it plays even when no
            // pop-up follows.
            GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(
                GlobalDataManager.GetRarityByFrogData(FrogData).Color
            );

            if (QualityData.Id == "NO") {
                return;
            }
            // The new pop-up is given the same FrogData and QualityData this icon currently holds,
            // before it is added to the tree.
            var statFrogSelected = StatFrogSelectedScene.Instantiate<StatFrogSelected>();
            statFrogSelected.FrogData = FrogData;
            statFrogSelected.QualityData = QualityData;
            GlobalCurrentRunManager.UI.PopupUI.AddChild(statFrogSelected);
        }

        public override void _Ready()
        {
            base._Ready();
            FrogTexture.Texture = FrogData.FrogTexture;

            UpdateDisplay();
        }

        /// <summary>
        /// Reads the frog's quality id from DiscoveredFrogs, then recolors the normal, hover and
        /// pressed style boxes and re-applies them as overrides.
        /// </summary>
        void UpdateDisplay()
        {
            QualityData = GlobalDataManager.GetQualityByQualityId(GlobalCurrentRunManager.SaveData.DiscoveredFrogs[FrogData.Id]);

            Color rarityColor = GlobalDataManager.GetRarityByFrogData(FrogData).Color;
            Color qualityColor = QualityData.Color;

            // Color multiplication scales every channel, so a rarity channel of 0.5 becomes 0.6 on
            // hover and 0.4 when pressed.
            StyleBoxFlat normalStyleBox = (StyleBoxFlat)GetThemeStylebox("normal");
            normalStyleBox.BgColor = rarityColor;
            normalStyleBox.BorderColor = qualityColor * 1.3f;
            StyleBoxFlat hoverStyleBox = (StyleBoxFlat)GetThemeStylebox("hover");
            hoverStyleBox.BgColor = rarityColor * 1.2f;
            hoverStyleBox.BorderColor = qualityColor * 1.4f;
            StyleBoxFlat pressedStyleBox = (StyleBoxFlat)GetThemeStylebox("pressed");
            pressedStyleBox.BgColor = rarityColor * 0.8f;
            pressedStyleBox.BorderColor = qualityColor * 1.1f;

            // Quality "NO" removes all borders and gives the texture a different modulate color;
            // any other quality gets 8-pixel borders on all four sides.
            if (QualityData.Id == "NO")
            {
                normalStyleBox.BorderWidthBottom = 0;
                normalStyleBox.BorderWidthLeft = 0;
                normalStyleBox.BorderWidthRight = 0;
                normalStyleBox.BorderWidthTop = 0;

                hoverStyleBox.BorderWidthBottom = 0;
                hoverStyleBox.BorderWidthLeft = 0;
                hoverStyleBox.BorderWidthRight = 0;
                hoverStyleBox.BorderWidthTop = 0;

                pressedStyleBox.BorderWidthBottom = 0;
                pressedStyleBox.BorderWidthLeft = 0;
                pressedStyleBox.BorderWidthRight = 0;
                pressedStyleBox.BorderWidthTop = 0;

                FrogTexture.Modulate = new Color("000000bc");
            }
            else
            {
                normalStyleBox.BorderWidthBottom = 8;
                normalStyleBox.BorderWidthLeft = 8;
                normalStyleBox.BorderWidthRight = 8;
                normalStyleBox.BorderWidthTop = 8;

                hoverStyleBox.BorderWidthBottom = 8;
                hoverStyleBox.BorderWidthLeft = 8;
                hoverStyleBox.BorderWidthRight = 8;
                hoverStyleBox.BorderWidthTop = 8;

                pressedStyleBox.BorderWidthBottom = 8;
                pressedStyleBox.BorderWidthLeft = 8;
                pressedStyleBox.BorderWidthRight = 8;
                pressedStyleBox.BorderWidthTop = 8;

                FrogTexture.Modulate = new Color("ffffffff");
            }

            AddThemeStyleboxOverride("normal", normalStyleBox);
            AddThemeStyleboxOverride("hover", hoverStyleBox);
            AddThemeStyleboxOverride("pressed", pressedStyleBox);
        }
    }
}
