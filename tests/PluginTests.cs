using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using DapMeUp;
using DapMeUpFix;
using HarmonyLib;
using UnityEngine;
using Xunit;

// One class, so the tests, which share Harmony, the loader, Clips and Time, run one at a time.
public class PluginTests
{
    private static readonly string DapMeUpFile = typeof(DapMeUpPlugin).Assembly.Location;
    private readonly StringWriter log = new StringWriter();

    public PluginTests()
    {
        // With no id, UnpatchAll removes every owner's patches on every method, so patches left by
        // DapMeUp, the fix and "other" in an earlier test are gone.
        new Harmony("tests").UnpatchAll();
        Chainloader.PluginInfos.Clear();
        // Clips is static and would otherwise keep the sounds loaded by an earlier test.
        DapMeUpFixPlugin.Clips = Array.Empty<AudioClip>();
        Character.localCharacter = new GameObject("Player").AddComponent<Character>();
        // Each test gets its own writer, so Count sees only that test's output.
        Console.SetOut(log);
    }

    /// <summary>
    /// Harmony returns null for a method that was never patched, which is turned into an empty
    /// array; PluginTests has no namespace, so its full name is just "PluginTests".
    /// </summary>
    private static string[] GraspPostfixes() =>
        Harmony.GetPatchInfo(typeof(GUIManager).GetMethod("Grasp"))?.Postfixes.Select(p => p.PatchMethod.DeclaringType.FullName).ToArray() ?? Array.Empty<string>();

    private static void LoadFix() => Chainloader.LoadPlugin<DapMeUpFixPlugin>(typeof(DapMeUpFixPlugin).Assembly.Location);

    /// <summary>
    /// Splitting gives one more piece than there are matches, so "a x a" split on "a" gives 3
    /// pieces, a count of 2.
    /// </summary>
    private int Count(string text) => log.ToString().Split(text).Length - 1;

    // Grabs on the given frames of 0.1 s, then runs frames until 1.5 s past the last one.
    private static void Grab(params int[] frames)
    {
        GUIManager gui = new GameObject("GUIManager").AddComponent<GUIManager>();
        // Grab(0, 8, 20) runs frames 0 to 35. Each grasp comes before that frame's RunFrame, so
        // the grasp is seen by the Update of the same frame. An empty frames list makes Max throw.
        for (int frame = 0; frame <= frames.Max() + 15; frame++)
        {
            if (frames.Contains(frame))
            {
                gui.Grasp();
            }
            Time.RunFrame(0.1f);
        }
    }

    private static string DapMeUpFolder(bool withAssets)
    {
        // The returned DapMeUp.dll path is never created; only its folder differs from the real
        // assembly's folder.
        string folder = Directory.CreateTempSubdirectory().FullName;
        if (withAssets)
        {
            Directory.CreateDirectory(Path.Combine(folder, "assets"));
            foreach (string clip in Directory.GetFiles(Path.Combine(Path.GetDirectoryName(DapMeUpFile), "assets")))
            {
                File.Copy(clip, Path.Combine(folder, "assets", Path.GetFileName(clip)));
            }
            // Text that is not Vorbis, so decoding it fails.
            File.WriteAllText(Path.Combine(folder, "assets", "bad.ogg"), "not ogg");
        }
        return Path.Combine(folder, "DapMeUp.dll");
    }

    public static void OtherPostfix()
    {
    }

    [Fact]
    public void StartupFixRemovesOnlyDapMeUpsPatches()
    {
        Chainloader.LoadPlugin<DapMeUpPlugin>(DapMeUpFile);
        // A postfix from a second owner, to show that only DapMeUp's patch is removed.
        new Harmony("other").Patch(typeof(GUIManager).GetMethod("Grasp"), postfix: new HarmonyMethod(typeof(PluginTests), "OtherPostfix"));
        LoadFix();

        Assert.Equal(new[] { "PluginTests", "DapMeUpFix.DapMeUpFixPlugin+GraspPatch" }, GraspPostfixes());
        Assert.Contains("removed 1 DapMeUp patch(es), 2 sound(s), DapMeUp 1.0.0", log.ToString());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void WithoutInstanceDapMeUpsAssemblyIsFoundByLocation(bool locationMatches)
    {
        PluginInfo dap = Chainloader.LoadPlugin<DapMeUpPlugin>(DapMeUpFile);
        // With no instance, the fix can reach DapMeUp only through the recorded Location; pointing
        // it at the temp folder makes the lookup fail.
        dap.Instance = null;
        if (!locationMatches)
        {
            dap.Location = DapMeUpFolder(withAssets: false);
        }
        LoadFix();

        Assert.Equal(!locationMatches, GraspPostfixes().Contains("DapMeUp.DapMeUpPlugin+GraspPatch"));
        Assert.Equal(locationMatches ? 0 : 1, Count("DapMeUp's assembly was not found; its patches stay in place."));
    }

    [Fact]
    public void SoundLoadingSkipsAFileThatIsNotOgg()
    {
        Chainloader.LoadPlugin<DapMeUpPlugin>(DapMeUpFolder(withAssets: true));
        LoadFix();

        Assert.Contains("[Warning:DapMeUp_Fix] Skipped bad.ogg: ", log.ToString());
        Assert.Contains("2 sound(s)", log.ToString());
    }

    [Fact]
    public void WithoutAssetsFolderAGrabPlaysNothing()
    {
        Chainloader.LoadPlugin<DapMeUpPlugin>(DapMeUpFolder(withAssets: false));
        LoadFix();
        Grab(0);

        Assert.Equal(1, Count("[Error:DapMeUp_Fix] DapMeUp's assets folder was not found: "));
        Assert.Equal(0, Count("[SFX]"));
    }

    [Fact]
    public void WithoutDapMeUpNothingIsPatched()
    {
        LoadFix();

        Assert.Contains("[Error:DapMeUp_Fix] DapMeUp is not loaded", log.ToString());
        Assert.Empty(GraspPostfixes());
    }

    [Fact]
    public void DapPlaysAtTheStartOfEachBurstOfGrabs()
    {
        Chainloader.LoadPlugin<DapMeUpPlugin>(DapMeUpFile);
        LoadFix();
        // The grabs are 0.8 s and then 1.2 s apart. Two dap plays are expected, with the sound
        // component added to Player once. DapMeUp's own line is expected to be absent because its
        // patch was removed.
        Grab(0, 8, 20);

        Assert.Equal(1, Count("Dap sound added to Player"));
        Assert.Equal(2, Count("[SFX] Played dap"));
        Assert.Equal(0, Count("[DapMeUp]"));
    }

    [Fact]
    public void WithoutLocalCharacterAGrabPlaysNothing()
    {
        Chainloader.LoadPlugin<DapMeUpPlugin>(DapMeUpFile);
        LoadFix();
        Character.localCharacter = null;
        Time.RunFrame(6f);
        Grab(0);

        Assert.Equal(0, Count("[SFX]"));
        Assert.Equal(0, Count("Dap failed"));
    }

    [Fact]
    public void GrabErrorsAreLoggedAtMostOnceEveryFiveSeconds()
    {
        Chainloader.LoadPlugin<DapMeUpPlugin>(DapMeUpFile);
        LoadFix();
        // A Character built without AddComponent has no gameObject, so Component.GetComponent
        // throws NullReferenceException.
        Character.localCharacter = new Character();
        Time.RunFrame(6f);

        // The grab at frame 10 comes 1.0 s after the first error, so only one error is logged.
        // That call runs 26 frames (2.6 s), so the grab at frame 40 comes 6.6 s after the first
        // error and is logged.
        Grab(0, 10);
        Assert.Equal(1, Count("[Error:DapMeUp_Fix] Dap failed: System.NullReferenceException"));
        Grab(40);
        Assert.Equal(2, Count("Dap failed"));
    }
}
