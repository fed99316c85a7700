/*
 * One row in the tank-switching pop-up shows a tank's name and a marker if it was the last tank
 * viewed. Its buy button closes the pop-up and loads that tank's world. TankData and
 * SwitchTanksPopup must be set before the node is ready or pressed.
 */
using Godot;
using GodotUtilities;
using Game.data;
using Game.scenes.global.ui.shared;

namespace Game.scenes.global.ui.pop_ups.switch_tank
{
    public partial class SwitchTankOption : BlobPanelContainer
    {
        public TankData TankData;
        public SwitchTankPopup SwitchTanksPopup;

        [Node]
        RichTextLabel Title;
        [Node]
        RichTextLabel CurrentTank;
        [Node]
        Button BuyButton;

        public override void _Notification(int what)
        {
            if (what == NotificationSceneInstantiated)
            {
                this.WireNodes();

                BuyButton.ButtonUp += ButtonPressed;
            }
        }

        private void ButtonPressed() {
            // Pressing the tank already being viewed does nothing, not even the click effect.
            if (GlobalCurrentRunManager.CurrentlyViewedWorld == TankData.Id)
            {
                return;
            }
            GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(TankData.Color);
            // The pop-up starts closing before Game.InitWorld loads the chosen tank.
            SwitchTanksPopup.StartDestroy();
            GetNode<Game>("/root/Game").InitWorld(TankData.Id);
        }

        public override void _Ready()
        {
            base._Ready();

            Title.Text = "[center]" + TankData.Name + "[/center]";

            CurrentTank.Visible = false;
            // The marker compares against the saved LastTankViewed, while the press check compares
            // against CurrentlyViewedWorld.
            if (TankData.Id == GlobalCurrentRunManager.SaveData.LastTankViewed) {
                CurrentTank.Visible = true;
            }

            ChangeColor(TankData.Color);
            WireButton(BuyButton);
        }
    }
}
