/*
 * Tutorial objective completed by buying a pack. Starting tracking shows the objective display,
 * shop indicator and frog button arrow, and listens for PACK_PURCHASED. The first event hides them
 * again and emits Completed.
 */
using Game.scenes.main;
using Game.scenes.@global;
using Godot;

namespace Game.data
{
	public partial class TutorialPurchaseFrogPackObjectiveData : ObjectiveData
	{
		public override void CheckIfAchievedOnStartup()
		{
		}

		public override void StartTracking()
		{
			GlobalCurrentRunManager.UI.ObjectiveDisplay.Visible = true;

			// The instance id is the listener key, so the callback's Ignore must use the same key.
			GlobalEventManager.Listen("PACK_PURCHASED", GetInstanceId().ToString(), EventCallBack);
			GlobalCurrentRunManager.UI.ShowShopIndicator();
			GlobalPopupManager.ShopPopup.TutorialFrogButtonArrow.Visible = true;
		}

		private void EventCallBack(IGameEvent obj)
		{
			GlobalEventManager.Ignore("PACK_PURCHASED", GetInstanceId().ToString());
			GlobalCurrentRunManager.UI.HideShopIndicator();
			GlobalPopupManager.ShopPopup.TutorialFrogButtonArrow.Visible = false;

			EmitSignal(ObjectiveData.SignalName.Completed, this);
		}
	}
}
