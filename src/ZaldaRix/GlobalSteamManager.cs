/*
 * Starts the Steamworks API when this Godot node is constructed, pumps Steam callbacks each frame
 * once connected, and shuts the API down when the node is about to be deleted. Start and shutdown
 * are skipped unless GlobalFeatureManager.IsSteam() returns true. The most recently constructed
 * instance, the connection flag and the app's game ID are kept in static fields, and the Connected
 * signal is emitted only after a successful init.
 */
using Godot;
using Steamworks;
using System;
using ZallaRo;
namespace ZaldaRix;
public partial class GlobalSteamManager : Node
{
    [Signal] public delegate void ConnectedEventHandler();
    [Signal] public delegate void DisconnectedEventHandler();
    public static GlobalSteamManager Instance;
    public static bool IsConnectedToSteam = false;
    public static CGameID GameID;
    public override void _Notification(int what) {
		if (what == NotificationPostinitialize) 
        {
			Instance = this;
            if(!GlobalFeatureManager.IsSteam()){
                return;
            }
            ConnectToSteam();
		}
        else if (what == NotificationPredelete)
        {
            if(!GlobalFeatureManager.IsSteam()){
                return;
            }
            ExitSteam();
        }
	}
    public override void _Process(double delta){
        if(!IsConnectedToSteam){
            return;
        }
        // Queued Steam callbacks are dispatched here on the frame thread, only after Init has
        // succeeded.
        SteamAPI.RunCallbacks();
    }
    private void ExitSteam(){
        SteamAPI.Shutdown();
    }
    private void ConnectToSteam(){
        GD.Print("Steamworks: attempting initialization...");
        // Any exception from Steamworks is logged instead of propagated, leaving
        // IsConnectedToSteam false.
        try {
            GD.Print("Is Steam running: " + SteamAPI.IsSteamRunning());
            if(SteamAPI.Init()){
                GD.Print("Steamworks initializated");
                IsConnectedToSteam = true;
                GameID = new CGameID(SteamUtils.GetAppID());
                EmitSignal(SignalName.Connected);
            } else {
                GD.Print("Steamworks failed to initialize");
            }
        }
        catch(Exception e){
            GD.Print("Steamworks initialization threw an exception");
            GD.Print(e);
        }
    }
}
