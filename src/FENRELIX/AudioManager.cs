/*
 * Wraps an XACT-style audio engine as a single game component that plays named cues, tracks every
 * live sound as a channel, and drives music, narration and game volume fades. Static entry points
 * forward to one private instance that Initialize creates, and each of them returns quietly or
 * returns NOT_PLAYING_ID when that instance is absent. Playing a cue runs prePlay (enable check
 * and per-cue instance slots), wraps the cue in a 2D or 3D channel, and hooks narration ducking
 * and subtitles to the channel's done event. Each frame, Update advances the channels, releases
 * finished ones and their slots, and pushes fade values into the engine's categories and global
 * variables.
 */
using Microsoft.Xna.Framework;
using Valvanix.MonoGame.Audio;
using System;
using System.Collections.Generic;
using System.IO;

using FENRELIX.Code.Players;
using FENRELIX.Code.Things;
using FENRELIX.Code;

namespace FENRELIX
{
  public class AudioManager : GameComponent
  {
    /// <summary>
    /// The single instance behind every static method; it stays null until Initialize runs.
    /// </summary>
    private static AudioManager audioManager = null;
    /// <summary>
    /// Name and channel id of the current music cue, shared by playMusic, stopMusic, pauseMusic and
    /// Reset so that music survives a reset.
    /// </summary>
    private static string m_musicName = null;
    private static int m_musicId = NOT_PLAYING_ID;

    private static Tweakable<float> m_musicVolume = 1f;
    public static Tweakable<float> MusicVolume
    {
      get { return m_musicVolume; }
      // Clamps to the range 0 to 2, so assigning 3 stores 2 and assigning -1 stores 0.
      set { m_musicVolume = MathHelper.Clamp(value, 0, 2); }
    }

    public static Action<string> HideSubtitle { get; set; }
    public static Action<string> ShowSubtitle { get; set; }

    private readonly string CONTENT_PATH = "Content\\Audio";

    private const int MAX_SOUND_CHANNELS = 24;
    public const int NOT_PLAYING_ID = 0;
    private static readonly string[] GameCategories = new string[] { "Default", "ImpactsAndDeath" };

    private AudioEngine audioEngine;
    private SoundBank soundBank;
    private WaveBank waveBank;
    private WaveBank levelWaveBank;
    private WaveBank streamingBank;

    /// <summary>
    /// Every live channel, in start order; ids are looked up by linear search over this list.
    /// </summary>
    private List<IAudioChannel> m_channels;
    /// <summary>
    /// Scratch list that Update fills while iterating m_channels and empties after releasing,
    /// because releasing removes from m_channels, which cannot change during the foreach.
    /// </summary>
    private List<IAudioChannel> m_finished;
    /// <summary>
    /// Starts at 1 and increases only after a successful play, so 0 stays free to mean
    /// NOT_PLAYING_ID.
    /// </summary>
    private int nextId;

    private TransitionHelper m_narrationFadeTransition;
    /// <summary>
    /// Number of narration channels still sounding; the narration fade rises only on the first and
    /// falls only when this returns to 0.
    /// </summary>
    private int m_narrationCount;
    private TransitionHelper m_gameVolumeTransition;
    private TransitionHelper m_musicFadeTransition;

    /// <summary>
    /// Per-cue instance slots: the low byte (LIMIT_MASK) holds the slots still free, and a cue
    /// absent from the map has no limit.
    /// </summary>
    private Dictionary<string, int> m_instanceLimits;
    private const int LIMIT_MASK = 255;
    private const int LIMIT_SHIFT = 8;
    /// <summary>
    /// Each limit puts the same count in both bytes, for example 1285 is 5 * 256 + 5, so prePlay
    /// can decrement the whole value and still change only the low byte while it is above zero.
    /// </summary>
    private const int LIMIT_10 = 2570;
    private const int LIMIT_5 = 1285;
    private const int LIMIT_4 = 1028;
    private const int LIMIT_3 = 771;
    private const int LIMIT_2 = 514;
    private const int LIMIT_1 = 257;

    /// <summary>
    /// Screen time at which paused music resumes; -1 means no timed pause is pending.
    /// </summary>
    private float m_pauseMusicUntilTime = -1;

    private AudioManager(Game game, string settingsFile, string waveBankFile, string streamingBankFile, string soundBankFile) : base(game)
    {
      nextId = 1;
      levelWaveBank = null;

      // Missing audio hardware or an invalid engine state leaves the engine and all banks null
      // rather than failing, so isEnabled reports false and engine-guarded methods return early;
      // any other exception is rethrown.
      try
      {
        audioEngine = new AudioEngine(settingsFile);
        waveBank = new WaveBank(audioEngine, waveBankFile);
        // Opened with the streaming constructor, offset 0 and packet size 16, rather than loaded
        // into memory like the main wave bank.
        streamingBank = new WaveBank(audioEngine, streamingBankFile, 0, 16);
        soundBank = new SoundBank(audioEngine, soundBankFile);
        audioEngine.Update();
      }
      catch(Exception e)
      {
        if(e is NoAudioHardwareException || e is InvalidOperationException)
        {
          audioEngine = null;
          waveBank = null;
          streamingBank = null;
          soundBank = null;
        }
        else
        {
          throw;
        }
      }
      m_channels = new List<IAudioChannel>(MAX_SOUND_CHANNELS);
      m_finished = new List<IAudioChannel>(MAX_SOUND_CHANNELS);

      m_narrationFadeTransition = new TransitionHelper(0, 0, 0);

      m_narrationCount = 0;

      m_gameVolumeTransition = new TransitionHelper(0, 0, 0);
      // The game and music fades run on screen time, while the narration fade keeps the default
      // timing.
      m_gameVolumeTransition.useScreenTime();

      m_musicFadeTransition = new TransitionHelper(0, 0, 0);
      m_musicFadeTransition.useScreenTime();

      m_instanceLimits = new Dictionary<string, int>()
      {
        { "PillarRise", LIMIT_5 },
        { "SpineWeedFire", LIMIT_4 },
        { "Ricochet", LIMIT_4 },
        { "1-1MapAssemble", LIMIT_3 },
        { "MapAssemble", LIMIT_3 },
        { "IndestructibleImpact", LIMIT_2 },
        { "OrganicImpact", LIMIT_4 },
        { "MetalImpact", LIMIT_4 },
        { "ObjectFall", LIMIT_3 },
        { "ScrapPickup2", LIMIT_10 },
        { "CravenFlap", LIMIT_4 },
        { "FlameHit", LIMIT_1 },
        { "FlameThrower", LIMIT_1 },
        { "FlameAttack", LIMIT_1 },
        { "PerfectDeflect", LIMIT_3 },
        { "GrenadeBounce", LIMIT_4 },
        { "Drop", LIMIT_4 },
        { "WeaponChargeFull", LIMIT_1 },
        { "PlantHit", LIMIT_4 },
        { "WoodHit", LIMIT_4 },
        { "BoneStoneImpact", LIMIT_4 },
        { "IceHit", LIMIT_4 },
        { "HumanoidHit", LIMIT_4 },
        { "ShieldDeflect", LIMIT_2 },
        { "GenericEnemyGettingHit", LIMIT_4 },
        { "FootstepsHard", LIMIT_2 },
        { "FootstepsWet", LIMIT_2 },
        { "CarbineAttack", LIMIT_2 },
        { "CarbineAttackUra", LIMIT_4 },
        { "CarbineReload", LIMIT_1 },
        { "MolotovExplode", LIMIT_2 },
        { "MolotovRelease", LIMIT_2 },
        { "SquirtAttack", LIMIT_1 },
        { "SquirtDeath", LIMIT_4 },
        { "SquirtSpawn", LIMIT_3 },
        { "TurtleCharge", LIMIT_2 },
        { "TurtleRelease", LIMIT_1 },
        { "UraF1Hit", LIMIT_1 },
        { "UraF1TargetAcquired", LIMIT_1 },
        { "UraF2Hit", LIMIT_1 },
        { "UraF2TargetAcquired", LIMIT_1 },
        { "UraM1Hit", LIMIT_1 },
        { "UraM1TargetAcquired", LIMIT_1 },
        { "UraM2Hit", LIMIT_1 },
        { "UraM2TargetAcquired", LIMIT_1 },
        { "UraPunch", LIMIT_1 },
        { "DebrisFallHitSHORT", LIMIT_3 },
        { "DebrisFallHitLOUD", LIMIT_3 },
        { "DebrisFallHit", LIMIT_3 },
        { "RepeaterFire", LIMIT_3 },
      };
    }
    /// <summary>
    /// Replaces every backslash with the platform's separator, so "Content\Audio\x.xwb" becomes
    /// "Content/Audio/x.xwb" on systems whose separator is a slash and is left as it is on Windows.
    /// </summary>
    internal static string convertWinPath(string path)
    {
      if (path.IndexOf('\\') >= 0)
      {// convert windows file path to mac path
        return path.Replace('\\', Path.DirectorySeparatorChar);
      }
      return path;
    }

    /// <summary>
    /// Must run before the other static methods do anything; with a null game the instance is built
    /// but not registered, so its Update is never called by the game.
    /// </summary>
    public static void Initialize(Game game, string settingsFile, string waveBankFile, string streamingBankFile, string soundBankFile)
    {
      settingsFile = convertWinPath(settingsFile);

      waveBankFile = convertWinPath(waveBankFile);
      streamingBankFile = convertWinPath(streamingBankFile);
      soundBankFile = convertWinPath(soundBankFile);

      audioManager = new AudioManager(game, settingsFile, waveBankFile, streamingBankFile, soundBankFile);
      if(game != null)
      {
        game.Components.Add(audioManager);
      }
    }

    public static void Reset()
    {
      if(audioManager == null)
      {
        return;
      }
      // Passes the music id so the current track keeps playing while other sounds stop.
      audioManager.reset(m_musicId);
      AudioChannel2D.logPoolStats();
      AudioChannel3D.logPoolStats();
    }

    public static void LoadLevelSounds(string mapName)
    {
      if(audioManager == null)
      {
        return;
      }
      audioManager.loadLevelSounds(mapName);
    }

    /// <summary>
    /// Sets the game filter and the menu filter to the same intensity; SetGameFilterIntensity
    /// changes only the game one.
    /// </summary>
    public static void SetMenuFilterIntensity(float intensity)
    {
      if(audioManager == null)
        return;
      
      audioManager.setGameFilterIntensity(intensity);
      audioManager.setMenuFilterIntensity(intensity);
    }

    public static void SetGameFilterIntensity(float intensity)
    {
      if(audioManager == null)
        return;

      audioManager.setGameFilterIntensity(intensity);
    }

    public static int PlayCue(string cueName)
    {
      return PlayCue(cueName, null);
    }

    public static int PlayCue(string cueName, Action<string> onDone)
    {
      if(audioManager == null)
        return NOT_PLAYING_ID;

      return audioManager.play2D(cueName, onDone);
    }

    public static int PlayCue3D(string cueName, Thing source)
    {
      return PlayCue3D(cueName, source, null);
    }

    /// <summary>
    /// With no player unit nothing plays; a sound from the player itself or from no source plays
    /// flat in 2D, and any other source is positioned relative to the player.
    /// </summary>
    public static int PlayCue3D(string cueName, Thing source, Action<string> onDone)
    {
      if(audioManager == null)
        return NOT_PLAYING_ID;

      var player = PlayerManager.getFirstPlayerUnit();
      if(player == null)
      {
        return NOT_PLAYING_ID;
      }
      else if(source == player || source == null)
      {
        return audioManager.play2D(cueName, onDone);
      }
      return audioManager.play3D(cueName, source, player, onDone);
    }

    /// <summary>
    /// Returns NOT_PLAYING_ID without playing if a channel with this name is sounding, judged by
    /// the first channel found with that name; unlike the other entry points it reads the instance
    /// without a null check.
    /// </summary>
    public static int PlaySingleInstance(string cueName)
    {
      if(audioManager.isPlaying(cueName))
      {
        return NOT_PLAYING_ID;
      }
      return PlayCue(cueName);
    }

    public static void StopOnOwner(Thing source)
    {
      if(audioManager == null)
      {
        return;
      }
      audioManager.stopOnOwner(source);
    }

    public static void StopCue(int id)
    {
      if(audioManager == null)
        return;

      audioManager.stop(id);
    }

    public static void StopCue(string name)
    {
      if(audioManager == null)
        return;

      audioManager.stop(name);
    }

    public static bool IsPlayingCue(string name)
    {
      if(audioManager == null)
        return false;

      return audioManager.isPlaying(name);
    }

    public static void playMusic(string name)
    {
      playMusic(name, null);
    }

    /// <summary>
    /// Requests for no name, for "None", or made while music is turned off in the options are
    /// ignored. Asking for the track already held with a live id only restarts its fade-in, so it
    /// is not restarted from the beginning; a failed earlier play left the id at 0, so the same
    /// name is tried again.
    /// </summary>
    public static void playMusic(string name, Thing source)
    {
      if(string.IsNullOrEmpty(name) || name == "None" || !ConfigOptions.Music)
      {
        return;
      }
      if(name == m_musicName && m_musicId != NOT_PLAYING_ID)
      {
        MusicFadeIn(.1f);
        return;
      }

      m_musicName = name;

      // The old track is stopped before the new id is stored, since stopMusic works on m_musicId
      // and then zeroes it.
      stopMusic();

      if(source != null)
      {
        m_musicId = PlayCue3D(name, source);
      }
      else
      {
        m_musicId = PlayCue(m_musicName);
      }
      MusicFadeIn(.1f);
    }

    public static string getMusicName()
    {
      return m_musicName;
    }



    public static void pauseMusicForDuration(float duration)
    {
      if(audioManager == null)
      {
        return;
      }
      audioManager.pauseMusic(duration);
    }

    public static void mute()
    {
      if(audioManager != null)
      {
        audioManager.muteMusic();
      }
    }

    public static void unmute()
    {
      if(audioManager != null)
      {
        audioManager.unmuteMusic();
      }
    }

    public static void stopMusic()
    {
      if(audioManager == null)
        return;

      audioManager.stop(m_musicId);
      m_musicId = NOT_PLAYING_ID;
    }

    public static void MusicFadeOut(float duration)
    {
      if(audioManager == null)
        return;

      audioManager.musicFadeOut(duration);
    }

    public static void MusicFadeIn(float duration)
    {
      if(audioManager == null)
        return;

      audioManager.musicFadeIn(duration);
    }

    public static void fadeOut(float duration)
    {
      if(audioManager != null)
      {
        audioManager.gameFadeOut(duration);
      }
    }

    public static void fadeIn(float duration)
    {
      if(audioManager != null)
      {
        audioManager.gameFadeIn(duration);
      }
    }

    /// <summary>
    /// Sets the music goal with zero duration as well as the category volume, because
    /// updateMusicFade rewrites the category volume from the transition every frame. As in the
    /// other engine calls here, any failure disposes the whole component, which nulls the engine so
    /// later calls return early.
    /// </summary>
    public void muteMusic()
    {
      if(audioEngine == null) { return; }
      try
      {
        audioEngine.GetCategory("Music").SetVolume(0);
        m_musicFadeTransition.setNewGoal(0, 0);
      }
      catch
      {
        Dispose();
      }
    }

    public void unmuteMusic()
    {
      if(audioEngine == null) { return; }
      try
      {
        audioEngine.GetCategory("Music").SetVolume(MusicVolume);
        m_musicFadeTransition.setNewGoal(MusicVolume, 0);
      }
      catch
      {
        Dispose();
      }
    }

    public static void pauseAll()
    {
      if(audioManager == null)
      {
        return;
      }
      audioManager.pause();
    }
    public static void resumeAll()
    {
      if(audioManager == null)
      {
        return;
      }
      audioManager.resume();
    }
    List<IAudioChannel> m_wasPaused = new List<IAudioChannel>();
    /// <summary>
    /// Channels that are not playing at this point are recorded, so resume leaves them as they were
    /// and only restarts what this call paused.
    /// </summary>
    public void pause()
    {
      m_wasPaused.Clear();

      foreach(IAudioChannel channel in m_channels)
      {
        if(channel.IsPlaying)
        {
          channel.pause();
        }
        else
        {
          m_wasPaused.Add(channel);
        }
      }
    }
    public void resume()
    {
      foreach(IAudioChannel channel in m_channels)
      {
        if(!m_wasPaused.Contains(channel))
        {
          channel.resume();
        }
      }
      m_wasPaused.Clear();
    }

    //pauses music for duration in seconds, gradually resume
    public void pauseMusic(float duration)
    {
      var channel = findChannel(m_musicId);
      if(channel != null)
      {
        m_pauseMusicUntilTime = ScreenManager.getElapsedTime() + duration;
        channel.pause();
      }
    }

    public void musicFadeIn(float duration)
    {
      m_musicFadeTransition.setNewGoal(MusicVolume, duration);
    }

    public void musicFadeOut(float duration)
    {
      m_musicFadeTransition.setNewGoal(0, duration);
    }

    public void gameFadeIn(float duration)
    {
      m_gameVolumeTransition.setNewGoal(1, duration);
    }

    public void gameFadeOut(float duration)
    {
      m_gameVolumeTransition.setNewGoal(0, duration);
    }

    /// <summary>
    /// Any cue name containing an underscore is treated as narration as well as names containing
    /// "Narration".
    /// </summary>
    private bool isNarration(string cueName)
    {
      return cueName.Contains("Narration") || cueName.Contains("_");
    }

    /// <summary>
    /// Stops every channel except the excluded id and narration, with the authored stop, so
    /// channels leave m_channels only later, when Update sees that they have finished.
    /// </summary>
    public void reset(int excludeId)
    {
      foreach(IAudioChannel channel in m_channels)
      {
        if(channel.Id != excludeId && !isNarration(channel.Name))
        {
          channel.stop(AudioStopOptions.AsAuthored);
        }
      }
      AudioHelper.Reset();
    }

    /// <summary>
    /// Builds Content\Audio\&lt;level&gt;WaveBank.xwb. The previous level bank is disposed first,
    /// so a level with no bank file is left with no level bank at all.
    /// </summary>
    public void loadLevelSounds(string levelName)
    {
      if(audioEngine == null) { return; }
      string wb = Path.Combine(CONTENT_PATH, levelName + "WaveBank.xwb");
      wb = convertWinPath(wb);
      if(levelWaveBank != null)
      {
        levelWaveBank.Dispose();
        levelWaveBank = null;
      }
      if(File.Exists(wb))
      {
        levelWaveBank = new WaveBank(audioEngine, wb);
      }
    }

    private bool isEnabled()
    {
      if(!ConfigOptions.SoundFX)
      {
        return false;
      }

      return audioEngine != null && soundBank != null && waveBank != null;
    }

    /// <summary>
    /// For two overlapping narrations the count goes 1 (fade to 1), then 2 (no change); when the
    /// first ends it drops to 1 (no change), and when the second ends it reaches 0 and fades back
    /// to 0.
    /// </summary>
    private void addNarrationFade(string cueName, IAudioChannel channel)
    {
      if(!isNarration(cueName))
      {
        return;
      }
      m_narrationCount++;
      channel.OnSoundDone += removeNarrationFade;
      if(m_narrationCount > 1)
      {
        return;
      }
      m_narrationFadeTransition.setNewGoal(1, (float)ConfigOptions.NarrationFadeTime);
    }

    private void removeNarrationFade(string cue)
    {
      m_narrationCount--;
      if(m_narrationCount > 0)
      {
        return;
      }
      m_narrationFadeTransition.setNewGoal(0, (float)ConfigOptions.NarrationFadeTime);
    }

    /// <summary>
    /// Returns true only with a cue in hand. A limited cue with no free slot is refused before the
    /// sound bank is asked, and the slot is taken before GetCue; an exception from GetCue is
    /// treated as a missing cue.
    /// </summary>
    private bool prePlay(string cueName, out Cue cue)
    {
      using(var marker = new PerfMarker(PerfTimerManager.AudioPrePlay))
      {
        cue = null;
        if(!isEnabled())
        {
          return false;
        }
        if(string.IsNullOrEmpty(cueName) || cueName.Equals("None"))
        {
          return false;
        }
        int instanceLimits;
        if(m_instanceLimits.TryGetValue(cueName, out instanceLimits))
        {
          // With LIMIT_2 (514), the first two plays leave 513 and then 512, whose low byte is 0,
          // so a third play is refused until a channel is released.
          if((instanceLimits & LIMIT_MASK) == 0)
          {
            return false;
          }
          m_instanceLimits[cueName] = instanceLimits - 1;
        }

        try
        {
          cue = soundBank.GetCue(cueName);
        }
        catch(Exception)
        {
          cue = null;
        }

        return cue != null;
      }
    }

    /// <summary>
    /// Registers the channel and its done handlers before play, so the narration count, subtitle
    /// hide and caller callback all fire when the channel ends.
    /// </summary>
    public int play2D(string cueName, Action<string> onDone)
    {
      Cue cue;
      if(!prePlay(cueName, out cue))
      {
        return NOT_PLAYING_ID;
      }

      var channel = AudioChannel2D.create(cue, nextId);

      m_channels.Add(channel);

      addNarrationFade(cueName, channel);
      addSubtitle(cueName, channel);

      if(onDone != null)
      {
        channel.OnSoundDone += onDone;
      }
      channel.play();

      nextId++;
      return channel.Id;
    }

    public int play3D(string cueName, Thing source, Thing dest, Action<string> onDone)
    {
      Cue cue;
      if(!prePlay(cueName, out cue)) { return NOT_PLAYING_ID; }
      // The returned value is discarded.
      source.getMapThing();
      var channel = AudioChannel3D.create(cue, source, dest, nextId);

      addNarrationFade(cueName, channel);
      addSubtitle(cueName, channel);

      m_channels.Add(channel);

      if(onDone != null)
      {
        channel.OnSoundDone += onDone;
      }
      channel.play();

      nextId++;
      return channel.Id;
    }

    /// <summary>
    /// Shows the subtitle at once and subscribes HideSubtitle to the channel's end, passing the
    /// hide handler the cue name that the done event supplies.
    /// </summary>
    private void addSubtitle(string cueName, IAudioChannel channel)
    {
      if(!ConfigOptions.Subtitles)
      {
        return;
      }
      var text = Subtitles.getLine(cueName);
      if(text == null)
      {
        return;
      }
      ShowSubtitle(text);

      channel.OnSoundDone += HideSubtitle;
    }


    private IAudioChannel findChannel(int id)
    {
      if(id == NOT_PLAYING_ID)
      {
        return null;
      }

      foreach(IAudioChannel channel in m_channels)
      {
        if(channel.Id == id)
        {
          return channel;
        }
      }

      return null;
    }

    /// <summary>
    /// Returns one slot to a limited cue by incrementing only the low byte and keeping the high
    /// bits, so 512 goes back to 513; the channel is then stopped immediately, disposed and dropped
    /// from m_channels.
    /// </summary>
    private void releaseChannel(IAudioChannel channel)
    {
      string cueName = channel.Name;
      int instanceLimits;
      if(m_instanceLimits.TryGetValue(cueName, out instanceLimits))
      {
        m_instanceLimits[cueName] = (instanceLimits & ~LIMIT_MASK) | ((instanceLimits + 1) & LIMIT_MASK);
      }
      channel.stop(AudioStopOptions.Immediate);
      channel.Dispose();
      m_channels.Remove(channel);
    }

    /// <summary>
    /// Uses the authored stop, so the channel finishes its release and stays in m_channels until
    /// Update releases it.
    /// </summary>
    public void stop(int id)
    {
      IAudioChannel channel = findChannel(id);

      if(channel != null)
      {
        channel.stop(AudioStopOptions.AsAuthored);
      }
    }

    public void stop(string cueName)
    {
      foreach(IAudioChannel channel in m_channels)
      {
        if(channel.Name.Equals(cueName))
        {
          channel.stop(AudioStopOptions.AsAuthored);
        }
      }
    }

    /// <summary>
    /// Only 3D channels carry a source, so 2D sounds are never stopped here; matches are cut off
    /// immediately rather than as authored.
    /// </summary>
    public void stopOnOwner(Thing source)
    {
      foreach(IAudioChannel channel in m_channels)
      {
        if(channel is AudioChannel3D)
        {
          AudioChannel3D chan = (AudioChannel3D)channel;
          if(chan.Source == source)
          {
            chan.stop(AudioStopOptions.Immediate);
          }
        }
      }
    }

    /// <summary>
    /// Only the first channel with this name is checked, so a finished earlier instance can hide a
    /// later one that is still playing.
    /// </summary>
    public bool isPlaying(string cueName)
    {
      foreach(IAudioChannel channel in m_channels)
      {
        if(channel.Name.Equals(cueName))
        {
          return channel.IsPlaying;
        }
      }
      return false;
    }

    public void setMenuFilterIntensity(float intensity)
    {
      if(audioEngine != null)
      {
        try
        {
          // The value is clamped to 0..1 before it reaches the engine.
          audioEngine.SetGlobalVariable("MenuFilterIntensity", MathHelper.Clamp(intensity, 0, 1));
        }
        catch
        {
          Dispose();
        }
      }
    }

    public void setGameFilterIntensity(float intensity)
    {
      if(audioEngine != null)
      {
        try
        {
          audioEngine.SetGlobalVariable("GameFilterIntensity", MathHelper.Clamp(intensity, 0, 1));
        }
        catch
        {
          Dispose();
        }
      }
    }

    /// <summary>
    /// Channels are advanced before audioEngine.Update, and channels whose update returns false are
    /// released only after the engine has updated. The volume and fade methods then run every
    /// frame, so category volumes always follow the current transition values.
    /// </summary>
    public override void Update(GameTime gameTime)
    {
      if(audioEngine == null) { return; }

      foreach(IAudioChannel channel in m_channels)
      {
        if(!channel.update(gameTime))
        {
          m_finished.Add(channel);
        }
      }

      audioEngine.Update();

      foreach(IAudioChannel channel in m_finished)
      {
        releaseChannel(channel);
      }
      m_finished.Clear();

      updateNarrationVolume();
      updateNarrationFade();
      updateMusicFade();
      updateGameVolumeFade();

      // The time is positive only while a pauseMusic request is pending; it is reset to -1 after
      // resuming so the music fades in just once.
      if(m_pauseMusicUntilTime > 0 && ScreenManager.isTimePast(m_pauseMusicUntilTime))
      {
        var channel = findChannel(m_musicId);
        if(channel != null)
        {
          channel.resume();
        }
        MusicFadeIn(1);
        m_pauseMusicUntilTime = -1;
      }
      base.Update(gameTime);
    }

    private void updateGameVolumeFade()
    {
      if(audioEngine == null) { return; }
      try
      {
        foreach(string category in GameCategories)
        {
          // The Default and ImpactsAndDeath categories follow the game fade times the effects
          // option; UI uses the option alone, so menu sounds stay audible during a game fade-out.
          audioEngine.GetCategory(category).SetVolume(m_gameVolumeTransition.getCurrentValue() * ConfigOptions.FxVolume);
        }
        audioEngine.GetCategory("UI").SetVolume(ConfigOptions.FxVolume);
      }
      catch
      {
        Dispose();
      }
    }

    private void updateMusicFade()
    {
      if(audioEngine == null) { return; }

      try
      {
        // For example, a transition value of 0.5 with a music option of 0.8 sets the category to
        // 0.4.
        audioEngine.GetCategory("Music").SetVolume(m_musicFadeTransition.getCurrentValue() * ConfigOptions.MusicVolume);
      }
      catch
      {
        Dispose();
      }
    }

    private void updateNarrationFade()
    {
      if(audioEngine == null) { return; }
      try
      {
        audioEngine.SetGlobalVariable("NarrationIntensity", m_narrationFadeTransition.getCurrentValue());
      }
      catch
      {
        Dispose();
      }
    }

    private void updateNarrationVolume()
    {
      if(audioEngine == null) { return; }

      try
      {
        audioEngine.GetCategory("Narration").SetVolume(ConfigOptions.DialogueVolume);
        audioEngine.GetCategory("UniqueNarration").SetVolume(ConfigOptions.DialogueVolume);
      }
      catch
      {
        Dispose();
      }
    }

    /// <summary>
    /// The banks are disposed before the engine they were created from, and every remaining channel
    /// is disposed; base.Dispose runs in finally even if one of these throws.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      try
      {
        if(disposing)
        {
          if(soundBank != null)
          {
            soundBank.Dispose();
            soundBank = null;
          }
          if(waveBank != null)
          {
            waveBank.Dispose();
            waveBank = null;
          }
          if(levelWaveBank != null)
          {
            levelWaveBank.Dispose();
            levelWaveBank = null;
          }
          if(streamingBank != null)
          {
            streamingBank.Dispose();
            streamingBank = null;
          }
          if(audioEngine != null)
          {
            audioEngine.Dispose();
            audioEngine = null;
          }
          foreach(IAudioChannel channel in m_channels)
          {
            channel.Dispose();
          }
          m_channels.Clear();
        }
      }
      finally
      {
        base.Dispose(disposing);
      }
    }
  }
}
