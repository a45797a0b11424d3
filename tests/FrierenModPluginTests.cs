// Drives the plug-in as its hosts do, through the example's Host; the plug-in starts once.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using FrierenMod;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

public class FrierenModPluginTests
{
    /// <summary>
    /// Made with new, so Awake doesn't run on its null arrays.
    /// </summary>
    static readonly SkinDef defaultSkin = new SkinDef();
    static readonly UnlockableDef unlockable = new UnlockableDef { cachedName = "Frieren" };
    static readonly GameObject mage = Host.Body("MageBody", defaultSkin);
    static readonly SkinDef[] catalogSkins;

    /// <summary>
    /// Runs once, so the plug-in is added once for every test; the unlockable named Frieren sits
    /// second, after one with no name, and the skin must still get it.
    /// </summary>
    static FrierenModPluginTests()
    {
        ContentManager.unlockableDefs = new[] { new UnlockableDef(), unlockable };
        Host.Start(mage, Host.Body("CommandoBody"));
        // Row 0 is Mage, the first body given to Start, saved before the last test replaces the
        // catalog.
        catalogSkins = BodyCatalog.skins[0];
    }

    [Fact]
    public void StartGivesTheMaterialTheGameShader()
    {
        // assetBundle is a private static field, so it is read by reflection.
        var bundle = (AssetBundle)typeof(FrierenModPlugin).GetField("assetBundle", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        Assert.Same(Addressables.content["RoR2/Base/Shaders/HGStandard.shader"], bundle.LoadAsset<Material>("Assets/Resources/Frieren.mat").shader);
    }

    [Fact]
    public void LoadedLanguageNamesTheSkin()
    {
        // A fresh Language still names the skin, so its text is set after LoadStrings clears the
        // table.
        var language = new Language();
        language.LoadStrings();
        Assert.Equal("Frieren", language.GetStringByToken("QUABEZA_SKIN_FRIERENSKIN_NAME"));
    }

    [Fact]
    public void CatalogListsTheSkinAfterTheDefault()
    {
        var model = mage.GetComponent<ModelLocator>().modelTransform.gameObject;
        var renderers = model.GetComponentsInChildren<Renderer>(true);
        var skins = model.GetComponent<ModelSkinController>().skins;
        // Same, not Equal: the controller and the catalog row must be one array, not two with
        // equal contents.
        Assert.Same(skins, catalogSkins);
        var skin = skins[1];
        Assert.Equal(new[] { defaultSkin, skin }, skins);
        Assert.Equal("FrierenSkin", skin.name);
        Assert.Equal("QUABEZA_SKIN_FRIERENSKIN_NAME", skin.nameToken);
        Assert.Equal(@"Assets\SkinMods\FrierenMod\Icons\FrierenSkinIcon.png", skin.icon.name);
        Assert.Equal(new[] { defaultSkin }, skin.baseSkins);
        Assert.Same(unlockable, skin.unlockableDef);
        var info = Assert.Single(skin.rendererInfos);
        // Host.Body adds eight renderers in order, so index 7 is Part8 and index 6 is Part7.
        Assert.Same(renderers[7], info.renderer);
        Assert.Equal("Assets/Resources/Frieren.mat", info.defaultMaterial.name);
        // Part7's replacement has no mesh, so its pair carries a null name.
        Assert.Equal(new[] { (renderers[6], null), (renderers[7], @"Assets\SkinMods\FrierenMod\Meshes\Frieren_mesh.mesh") },
            skin.meshReplacements.Select(replacement => (replacement.renderer, replacement.mesh?.name)));
    }

    [Fact]
    public void SkinDefAwakeRunsAgainOnceTheSkinIsBuilt()
    {
        // CreateInstance runs Awake while the arrays are still null, so the length sum throws.
        Assert.ThrowsAny<Exception>(() => ScriptableObject.CreateInstance<SkinDef>());
    }

    [Fact]
    public void BodyLackingAPartIsLeftAloneWithAWarning()
    {
        var noController = new GameObject("MageBody");
        noController.AddComponent<ModelLocator>().modelTransform = new GameObject("Model").transform;
        var noSkins = Host.Body("MageBody");
        var output = new StringWriter();
        Console.SetOut(output);
        // The cases lack one link each: no MageBody, no ModelLocator, no ModelSkinController, then
        // a controller with an empty skin list.
        foreach (var (body, warning) in new[]
        {
            (Host.Body("CommandoBody"), "\"MageBody\" doesn't exist"),
            (new GameObject("MageBody"), "doesn't have \"ModelLocator\" component"),
            (noController, "doesn't have \"ModelSkinController\" component"),
            (noSkins, "Field causing issue: Base Skins")
        })
        {
            // Cleared each round, so each warning is matched only against its own run.
            output.GetStringBuilder().Clear();
            BodyCatalog.SetBodyPrefabs(new[] { body });
            typeof(FrierenModPlugin).GetMethod("BodyCatalogInit", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            Assert.Contains(warning, output.ToString());
        }
        // Only the last body, noSkins, remains in the catalog, and its row stays empty.
        Assert.Empty(BodyCatalog.skins[0]);
    }
}
