// Plays the hosts' part (the game, Unity and BepInEx) and prints Mage's skins.
using System;
using FrierenMod;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

// Mage starts with one skin of its own, made with new, so Awake doesn't run and its arrays stay
// null.
var mage = Host.Body("MageBody", new SkinDef { name = "MageDefault", nameToken = "MAGE_DEFAULT_SKIN_NAME" });
var language = Host.Start(mage, Host.Body("CommandoBody"));
foreach (var skin in BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(mage)])
{
    Console.WriteLine($"{skin.name}: \"{language.GetStringByToken(skin.nameToken)}\", icon {skin.icon?.name ?? "none"}");
    foreach (var info in skin.rendererInfos ?? [])
    {
        Console.WriteLine($"  renderer {info.renderer.gameObject.name}: {info.defaultMaterial.name}, shader {info.defaultMaterial.shader?.name}");
    }
    foreach (var replacement in skin.meshReplacements ?? [])
    {
        Console.WriteLine($"  mesh on {replacement.renderer.gameObject.name}: {replacement.mesh?.name ?? "none"}");
    }
}

public static class Host
{
    /// <summary>
    /// The eight parts come back from GetComponentsInChildren as Part1 to Part8, so the tests'
    /// renderer indexes 6 and 7 mean Part7 and Part8.
    /// </summary>
    public static GameObject Body(string name, params SkinDef[] skins)
    {
        var model = new GameObject(name + "Model");
        for (int i = 1; i <= 8; i++)
        {
            var part = new GameObject("Part" + i);
            part.AddComponent<Renderer>();
            part.transform.SetParent(model.transform);
        }
        model.AddComponent<ModelSkinController>().skins = skins;
        var body = new GameObject(name);
        // The catalog reaches the skins only through ModelLocator and then the model's
        // ModelSkinController, so both links are needed.
        body.AddComponent<ModelLocator>().modelTransform = model.transform;
        return body;
    }

    public static Language Start(params GameObject[] bodies)
    {
        // The shader is registered before the plug-in is added, since AddComponent runs its Awake
        // and Start at once and the tests expect its material to get this shader.
        Addressables.content["RoR2/Base/Shaders/HGStandard.shader"] = new Shader { name = "HGStandard" };
        new GameObject("BepInEx").AddComponent<FrierenModPlugin>();
        // Setting the prefabs also runs any callbacks waiting on BodyCatalog.availability.
        BodyCatalog.SetBodyPrefabs(bodies);
        var language = new Language();
        language.LoadStrings();
        return language;
    }
}
