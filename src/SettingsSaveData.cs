/// <summary>
/// Plain settings record of integer volume and display values plus boolean toggles, with no
/// defaults or range checks.
/// </summary>
public class SettingsSaveData{
    public int MasterVolume;
    public int CroakVolume;
    public int UISoundEffectsVolume;
    public int SoundEffectsVolume;
    public int MusicVolume;
    public int CroakDensity;
    public bool VsyncEnabled;
    public bool FullscreenEnabled;
    public int WindowSize;
    public bool BorderlessEnabled;
}
