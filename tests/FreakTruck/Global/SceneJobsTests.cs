/*
 * Checks the jobs GameManager does across scenes, each driven by Boot, Restart and frame stepping.
 * These are the loading screen during ChangeScene, the first-launch intro and its screen
 * orientation, volume sliders saved to PlayerPrefs, the menu playlist and short UI effects, and
 * locale texts and images. GiveMenuMusic is passed to Boot to replace the menu's playlist with
 * clips of chosen lengths, so the tests can time the switches.
 */
using System.Collections.Generic;
using System.Linq;
using Alnolix.Utils;
using FreakTruck;
using FreakTruck.Garage;
using FreakTruck.MainScene;
using FreakTruck.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;
using static FreakTruck.MainScene.MainSceneManager;

namespace Tests.FreakTruck.Global
{
    /// <summary>Scene change, first-launch intro, volumes, music and sounds, localisation.</summary>
    public class SceneJobsTests : GlobalTest
    {
        [Fact]
        public void ChangeSceneShowsTheLoadingScreenWithATipForAtLeastItsMinimumTime()
        {
            Assert.True(Boot("Main"));
            float start = Time.time;

            // One frame after ChangeScene the change is already under way, and the loading canvas
            // is showing one of three tips.
            GameManager.ChangeScene("Garage");
            Player.Frame();

            Assert.True(Game.ChangeSceneInProcess);
            Assert.True(Game.loadingCanvas.gameObject.activeSelf);
            Assert.Contains(Text(Game.tipsText), new[] { "Tip: smash heavy cars for more money.", "Tip: power-ups get stronger when you upgrade them in the garage.", "Tip: complete daily missions to win crates." });
            Assert.True(Player.RunUntil(() => !Game.ChangeSceneInProcess, 1000));
            // The switch ends only after at least loadingMinTime has passed since the call. Then
            // the garage's manager is current and the main scene's manager is gone.
            Assert.True(Time.time - start >= Game.loadingMinTime);
            Assert.Equal("Garage", SceneManager.GetActiveScene().name);
            Assert.True(GarageManager.Current != null);
            Assert.True(MainSceneManager.Current == null);
            Assert.False(Game.loadingCanvas.gameObject.activeSelf);
        }
    

        [Fact]
        public void TheIntroPlaysOnTheFirstStartOnly()
        {
            const string played = "The Video playback is now completed.";
            Assert.True(Boot("Main"));

            // On the first launch the intro video plays once, and firstStartIntro is saved as
            // done. Meanwhile the screen auto-rotates with portrait allowed and landscape-left
            // not.
            Assert.Equal("done", PlayerPrefs.GetString("firstStartIntro", ""));
            Assert.Single(Player.Log, e => e.message == played);
            Assert.Equal(ScreenOrientation.AutoRotation, Screen.orientation);
            Assert.True(Screen.autorotateToPortrait && !Screen.autorotateToLandscapeLeft);

            // On the next launch the saved flag skips the video, and the screen is fixed to
            // portrait.
            Restart();
            Assert.True(Boot("Main"));
            Assert.DoesNotContain(Player.Log, e => e.message == played);
            Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);
        }

        /// <summary>The menu's playlist, as the scene holds it: clips of the given lengths in one group.</summary>
        static AudioClip[] GiveMenuMusic(params float[] lengths)
        {
            // Builds clips that have only a length set, so each track's playing time is
            // controlled, and puts all of them into one music group.
            AudioClip[] clips = lengths.Select(l => new AudioClip { length = l }).ToArray();
            MainSceneManager.Current.sceneMusics = new List<MusicGroup> { new MusicGroup { musics = clips.ToList() } };
            return clips;
        }

        [Fact]
        public void VolumeSlidersRelevelTheMusicAndAreSaved()
        {
            Assert.True(Boot("Main", () => GiveMenuMusic(30f)));
            MainSceneManager menu = MainSceneManager.Current;
            Press(menu.settingsButton);
            Assert.True(WaitWindow(Game.settingsCanvas));
            // Waits until the music has faded up to at least 0.5, so the slider change below is
            // not overwritten by the fade.
            Assert.True(Player.RunUntil(() => menu.currentMusic != null && menu.currentMusic.volume >= 0.5f, 200));
            Player.Frame();

            // Moving a slider sets the playing music's volume and saves the value at once, before
            // the settings window is closed.
            Game.musicSlider.value = 0.25f;
            Game.soundsSlider.value = 0.4f;
            Assert.Equal(0.25f, menu.currentMusic.volume);
            Assert.Equal(0.25f, PlayerPrefs.GetFloat("musicVolume", 0f));
            Assert.Equal(0.4f, PlayerPrefs.GetFloat("effectsVolume", 0f));
            Press(Game.closeSettingsButton2);
            Assert.True(WaitWindow(Game.settingsCanvas, false));

            Restart();
            Assert.True(Boot("Main"));
            Assert.Equal(0.25f, Game.musicSlider.value);
            Assert.Equal(0.4f, Game.soundsSlider.value);
            // After a restart the sliders come back from the saved values, and a new UI effect
            // plays at the saved effects volume, 0.4.
            Assert.Equal(0.4f, Game.PlayUISoundEffect(Game.buttonClick).volume);
        }

        [Fact]
        public void TheMenuPlaylistChainsItsClipsAndAnEffectEndsByItself()
        {
            AudioClip[] clips = null;
            // A 1 s clip followed by a 0.5 s clip, so both switches happen within a few dozen
            // frames.
            Assert.True(Boot("Main", () => clips = GiveMenuMusic(1f, 0.5f)));
            MainSceneManager menu = MainSceneManager.Current;
            Assert.True(Player.RunUntil(() => menu.currentMusic != null, 50));
            var first = menu.currentMusic;
            Assert.Same(clips[0], first.AudioSrc.clip);
            Assert.True(first.AudioSrc.isPlaying);

            // When the first clip ends the next one takes over, and the old music object is
            // destroyed. That is why it compares equal to null.
            Assert.True(Player.RunUntil(() => menu.currentMusic.AudioSrc.clip == clips[1], 60));
            Assert.True(first == null);
            // After the last clip the playlist wraps back to the first one.
            Assert.True(Player.RunUntil(() => menu.currentMusic.AudioSrc.clip == clips[0], 30));
            Assert.True(Game.IsThisCurrentMusic(menu.currentMusic));

            // A 0.1 s click lets its effect object destroy itself within 10 frames.
            Game.buttonClick.length = 0.1f;
            var click = Game.PlayUISoundEffect(Game.buttonClick);
            GameObject source = click.gameObject;
            Assert.True(click.AudioSrc.isPlaying);
            Player.Run(10);
            Assert.True(click == null && source == null);
        }

        [Fact]
        public void TextsOfTheLocaleFileShowOnceLoadedAndAMissingImageIsReported()
        {
            Prefab.infoTextField.textVarName = "serviceNeedNet";
            LocalizedImage imagePrefab = Resources.Load<LocalizedImage>("Parts/LocalizedImage");
            imagePrefab.textureName = "title.png";
            // The info field is set to read serviceNeedNet, and an image asks for title.png,
            // before the scene starts.
            Assert.True(Boot("Main", () => Object.Instantiate(imagePrefab)));

            Assert.Equal("This needs an internet connection.", Text(Game.infoTextField));
            // A text created after loading gets its text one frame later, so late objects are
            // filled too.
            FakeShadowedText later = Object.Instantiate(Resources.Load<FakeShadowedText>("Parts/FakeShadowedText"));
            later.textVarName = "goals";
            Player.Frame();
            Assert.Equal("Goals", Text(later));
            Assert.Equal("Drive {0} km", Variables.GetTextVar("main", "daily1"));

            LocalizedImage image = Object.FindObjectOfType<LocalizedImage>();
            Assert.True(image.image.enabled);
            // The missing image logs a single download error naming its path under Locale/en_us,
            // and the image component stays enabled.
            Assert.Single(Player.Log, e => e.type == LogType.Error && e.message.StartsWith("Download: file://") && e.message.EndsWith("Locale/en_us/title.png"));

            MissionSketch sketch = new GameObject("sketch").AddComponent<MissionSketch>();
            var field = new MissionSketch.LocalizedTextField { field = Object.Instantiate(Resources.Load<FakeShadowedText>("Parts/FakeShadowedText")) };
            // A sketch field holds texts for several lang values. The entry with lang 10 is the
            // one expected after InitSketch.
            JsonUtility.FromJsonOverwrite("{\"texts\":[{\"lang\":30,\"text\":\"Ru\"},{\"lang\":10,\"text\":\"Smash it\"}]}", field);
            sketch.textFields = new[] { field };
            sketch.InitSketch();
            Assert.Equal("Smash it", Text(field.field));
        }
    }
}
